using UnityEngine;
using UnityEngine.UI;

namespace UI;

/// <summary>
/// The shield's white bezel ring, drawn from the same atlas on its own icon
/// graphic, with a shadow under the icon. Mirrors the shield's look and
/// light colouring.
/// </summary>
internal sealed class ShieldBezelGraphic : MaskableGraphic
{
    private const float Seam = 1.0666667f;

    private NodeLook _look = NodeLook.Locked;
    private bool _lit;
    private NodeShieldStyle _style;
    private int _sector;
    private float _iconShare;
    private bool _faded;

    public NodeLook Look
    {
        get => _look;
        set
        {
            if (_look == value) return;
            _look = value;
            SetVerticesDirty();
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
        }
    }

    public void Init(NodeShieldStyle style, int sector, float iconShare)
    {
        _style = style;
        _sector = sector;
        _iconShare = iconShare;
        SetAllDirty();
    }

	public override Texture mainTexture
		=> ShieldNodeGraphic.Atlas(_faded);

    // Fades this icon's bezel to its translucent art, mirroring
    // ShieldNodeGraphic.Faded, whose setter passes its value on here.
    public bool Faded
    {
        get => _faded;
        set
        {
            if (_faded == value) return;
            _faded = value;
            // Only the texture changes, so the material is marked dirty, not the vertices.
            SetMaterialDirty();
        }
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
        if (NodeShieldAtlas.Texture == null || _style == null) return;

        var rect = GetPixelAdjustedRect();
        float shade = _look == NodeLook.Locked && !_lit ? _style.LockedShade : 1f;

        // The shadow goes first so the bezel draws over it, and it takes no locked shade.
        NodeQuads.Add(vh, NodeQuads.Scaled(rect, _iconShare * Seam), NodeShieldAtlas.Tile.IconShadow, color);
        // Dividing by BezelInner makes the ring larger than the icon. A share of 0.64 over 0.9
        // gives about 0.711 of the rect, then Seam scales it.
        NodeQuads.Add(vh, NodeQuads.Scaled(rect, _iconShare / _style.BezelInner * Seam),
            NodeShieldAtlas.Bezel(_sector), NodeQuads.Grey(shade) * color);
    }
}
