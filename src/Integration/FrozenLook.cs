using UnityEngine;
using static UnityEngine.Object;

namespace Integration;

/// <summary>
/// Drives a temporary snow coat over a frozen creature, fading it in
/// and restoring the previous coat when disabled.
/// </summary>
internal sealed class FrozenLook : MonoBehaviour
{
    /// <summary>
    /// Cover is the target snow level. FadeIn is the number of seconds to reach it; 0 or less
    /// applies it at once.
    /// </summary>
    public float Cover;
    public float FadeIn;

    private static readonly int SnowCover = Shader.PropertyToID("_SnowCover");

    private Character _character;
    private VisEquipment _equipment;
    private float _before;
    private float _age;
    private bool _covering;
    private bool _covered;

    // Waits without consuming the fade until MaterialMan exists.
    private void Update()
    {
        // Once fully covered, Update does nothing until OnDisable clears the flags.
        if (_covered || !MaterialMan.instance) return;
        if (!_character && !FindCreature()) return;
        // The prior level is captured once, on the first frame that applies cover, so OnDisable
        // can restore the pre-freeze value. Without VisEquipment it is recorded as 0 and not used.
        if (!_covering)
        {
            _covering = true;
            _before = _equipment ? _equipment.SnowLevel : 0f;
        }
        _age += Time.deltaTime;
        // Example: FadeIn 2 s, after 0.5 s, gives alpha 0.25, so the cover is Cover * 0.25.
        float alpha = FadeIn > 0f ? Mathf.Clamp01(_age / FadeIn) : 1f;
        SetCover(Cover * alpha);
        _covered = alpha >= 1f;
    }

    /// <summary>
    /// Restores only if cover was ever applied. The flags and age are then reset, so re-enabling
    /// fades in again from zero.
    /// </summary>
    private void OnDisable()
    {
        if (_covering && _character && MaterialMan.instance)
        {
            if (_equipment) _equipment.SnowLevel = _before;
            else MaterialMan.instance.ResetValue(_character.gameObject, SnowCover);
        }
            _covering = _covered = false;
            _age = 0f;
    }
    
    // Creatures with VisEquipment get the coat through it; other prefabs through the material property.
    private void SetCover(float value)
    {
        if (_equipment) _equipment.SnowLevel = value;
        else MaterialMan.instance.SetValue(_character.gameObject, SnowCover, value);
    }

    /// <summary>
    /// A Character in the parents wins. Otherwise the creature is found through the ZDO's
    /// SyncTransform connection. Returning false makes Update try again next frame.
    /// </summary>
    private bool FindCreature()
    {
        Character character = GetComponentInParent<Character>();
        if (!character)
        {
            ZNetView view = GetComponentInParent<ZNetView>();
            ZDO zdo = view ? view.GetZDO() : null;
            // The creature this object is attached to via its SyncTransform connection
            ZDOID id = zdo != null ? zdo.GetConnectionZDOID(ZDOExtraData.ConnectionType.SyncTransform) : ZDOID.None;
            GameObject creature = !id.IsNone() && ZNetScene.instance ? ZNetScene.instance.FindInstance(id) : null;
            character = creature ? creature.GetComponent<Character>() : null;
        }
        if (!character) return false;
        _character = character;
        _equipment = character.GetComponent<VisEquipment>();
        return true;
    }
}
