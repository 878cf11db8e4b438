/*
 * Applies the demoralize debuff to living non-player creatures the local player hits, with the
 * talent's damage percentage as its value.
 */
using Talents.Warcaller.Effects;

namespace Talents.Warcaller.Patches;

// ### Demoralizing Weaponry ###
public static class WarcallerDemoralizePatch
{
    public static void OnCharacterDamagePrefix(Character instance, HitData hit)
    {
        if (instance == null || instance.IsPlayer() || instance.IsDead()) return;

        if (hit.GetAttacker() is not Player player || player != Player.m_localPlayer) return;

        float pct = Core.TalentRuntimeService.GetValue(player, "warcaller_demoralize_damage_pct", 0f);
        // Zero, the default when the value is unset, skips the debuff.
        if (pct <= 0f) return;

        instance.GetSEMan().AddStatusEffect(SE_WarcallerDemoralize.Hash, false, 0, pct);
    }
}
