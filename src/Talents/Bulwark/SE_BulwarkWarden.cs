/*
 * Warden's status effect runs for 10 seconds after the Warden patch adds it. Each hit taken while
 * the player is blocking heals max health × bulwark_warden_heal_pct and plays a one-shot absorb
 * effect at the hit. On stop it chains the 30-second cooldown, which the activation check looks
 * for before allowing another cast.
 */
using Core;
using Integration;
using Talents.Shared;
using UnityEngine;

namespace Talents.Bulwark;

// Warden: while active, blocked hits heal a share of max health; a cooldown
// follows when it ends. The taunt itself is applied by BulwarkWardenPatch.
public class SE_BulwarkWarden : SE_HealthBarStats
{
    public const string EffectName = "TT_Bulwark_Warden";
    public const float  Duration   = 10f;
    public static int Hash => EffectName.GetStableHashCode();
    private static readonly int CooldownHash = "TT_Bulwark_Warden_CD".GetStableHashCode();

    private EffectList _absorbEffects = new();

    public override void Setup(Character character)
    {
        m_name    = "$tt_bulwark_warden_name";
        m_tooltip = "$tt_bulwark_warden_desc";
        m_ttl     = Duration;
        m_icon    = IconRegistry.Get("bulwark.warden");
        _absorbEffects = StatusEffectVfx.OneShot("vfx_bulwark_warden_absorb", "sfx_metal_shield_blocked");
        m_startEffects = StatusEffectVfx.StartEffects("vfx_bulwark_warden", "sfx_dverger_fireball_rain_shot");
        base.Setup(character);
    }

    public override void OnDamaged(HitData hit, Character attacker)
    {
        // Non-players, and hits taken while not blocking, get no heal and no effect.
        if (m_character is not Player player) return;
        if (!player.IsBlocking()) return;

        var runtime  = TalentRuntimeService.GetCached(player);
        // A missing runtime or value gives 0 and heals nothing; 300 max health at 0.02 heals 6.
        var healPct  = runtime?.Cache.GetFloat("bulwark_warden_heal_pct", 0f) ?? 0f;
        m_character.Heal(m_character.GetMaxHealth() * healPct);

        // Falls back to the centre point when the hit has no point, and turns the effect back
        // along the hit direction when there is one.
        var point  = hit.m_point != Vector3.zero ? hit.m_point : m_character.GetCenterPoint();
        var rot    = hit.m_dir != Vector3.zero ? Quaternion.LookRotation(-hit.m_dir) : Quaternion.identity;
        _absorbEffects.Create(point, rot);
    }

    public override void Stop()
    {
        base.Stop();
        CooldownChain.StartAfter(this, CooldownHash);
    }
}

// Counts down the 30-second Warden cooldown that starts when Warden ends.
public class SE_BulwarkWardenCooldown : SE_TalentCooldown
{
    public const string EffectName = "TT_Bulwark_Warden_CD";
    public const float Cooldown    = 30f;

    protected override string NameKey    => "$tt_bulwark_warden_name";
    protected override string TooltipKey => "$tt_bulwark_warden_desc";
    protected override string IconKey    => "bulwark.warden";
    protected override float  Seconds    => Cooldown;
}
