using UnityEngine;
using UnityEngine.UI;

namespace UI;

/// <summary>
/// The shield-shaped node button: the bundled node-shield art, tinted at
/// runtime instead of recoloured into a swarm of asset variants. A face
/// shaded by the node's state, a border in the node's border colour, and a
/// small mark on a learned or planned minor node.
/// </summary>
internal sealed class ShieldNodeGraphic : MaskableGraphic
{
    private const float Seam = 1.0666667f;

    private NodeLook _look = NodeLook.Locked;
    private Color _border = Color.white;
    private bool _lit;
    private NodeShieldStyle _style;
    private int _sector;
    private bool _minor;
    /// <summary>
    /// When set, this mirrors Look, Lit and Faded, but not BorderColor.
    /// </summary>
    internal ShieldBezelGraphic Bezel;
    private bool _faded;

    public Color BorderColor
    {
        get => _border;
        set
        {
            // An unchanged value returns early so the mesh is not rebuilt.
            if (_border == value) return;
            _border = value;
            SetVerticesDirty();
        }
    }

    public NodeLook Look
    {
        get => _look;
        set
        {
            if (_look == value) return;
            _look = value;
            SetVerticesDirty();
            if (Bezel != null) Bezel.Look = value;
        }
    }

    public bool Lit
    {
        get => _lit;
        set
        {
            if (_lit == value) return;
            _lit = value;
            SetVerticesDirty();
            if (Bezel != null) Bezel.Lit = value;
        }
    }

	public void Init(NodeShieldStyle style, int sector, bool minor)
	{
		_style = style;
		_sector = sector;
		_minor = minor;
		// Sector and minor choose the atlas tiles, so everything is marked dirty.
		SetAllDirty();
	}

	public override Texture mainTexture => Atlas(_faded);

	// Swaps this node's art to its translucent atlas, passing the same to its bezel.
	public bool Faded
	{
		get => _faded;
		set
		{
			if (_faded == value) return;
			_faded = value;
			SetMaterialDirty();
			if (Bezel != null) Bezel.Faded = value;
		}
	}

	internal static Texture Atlas(bool faded)
	{
		Texture t = faded ? NodeShieldAtlas.FadedTexture : NodeShieldAtlas.Texture;
		// Falls back to Unity's white texture until the atlas is loaded.
		return t != null ? t : s_WhiteTexture;
	}

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
        // With no atlas, or before Init, the mesh is left empty and nothing draws.
        if (NodeShieldAtlas.Texture == null || _style == null) return;

        var rect = GetPixelAdjustedRect();
        var r = NodeQuads.Scaled(rect, Seam);
        // A locked node is dimmed as a whole unless it is lit.
        float shade = _look == NodeLook.Locked && !_lit ? _style.LockedShade : 1f;
        bool learned = _look == NodeLook.Learned;
        bool planned = _look == NodeLook.Planned;

        // The face is full when learned or lit, MinorAvailableShade for an available minor node,
        // and FaceShade otherwise. It is then multiplied by the locked shade.
        float face = learned || _lit
            ? 1f
            : _minor && _look == NodeLook.Available ? _style.MinorAvailableShade : _style.FaceShade;
        NodeQuads.Add(vh, r, _minor ? NodeShieldAtlas.MinorFace(_sector) : NodeShieldAtlas.Face(_sector),
            NodeQuads.Grey(face * shade) * color);

        Color border = (planned ? _style.PlannedTint : Color.white) * _border;
        // Quads draw in the order added: the face, the border over it, then the mark on top.
        NodeQuads.Add(vh, r, learned ? NodeShieldAtlas.Tile.RimGold : NodeShieldAtlas.Tile.RimIron,
            NodeQuads.Shade(border, shade) * color);

        // The mark takes no locked shade. It only appears on learned or planned nodes, which are
        // never Locked.
        if (_minor && (learned || planned))
            NodeQuads.Add(vh, NodeQuads.Scaled(rect, _style.MinorBossShare * Seam),
                learned ? NodeShieldAtlas.Tile.BossGold : NodeShieldAtlas.Tile.BossIron,
                (learned ? Color.white : _style.PlannedTint) * color);
	}
}
