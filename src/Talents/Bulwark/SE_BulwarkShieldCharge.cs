/*
 * Status effects for the shield charge: the active charge lasts 4 seconds, applies a 0.8 speed
 * modifier and plays a cached voice-line start effect. When it stops it destroys the charge's hit
 * trigger and chains the cooldown effect, which runs 30 seconds; while it is present the charge
 * input check refuses a new charge.
 */
using System.Collections.Generic;
using Integration;
using Talents.Shared;

namespace Talents.Bulwark;

public class SE_BulwarkShieldCharge : SE_Stats
{
    public const string EffectName      = "TT_Bulwark_ShieldCharge";
    public const float ChargeDuration   = 4f;

    /// <summary>
    /// Same name as SE_BulwarkShieldChargeCooldown.EffectName, so it hashes to that effect.
    /// </summary>
    private static readonly int CooldownHash = "TT_Bulwark_ShieldCharge_CD".GetStableHashCode();
    private const float SpeedModifier        = 0.8f;

    private static EffectList? _startEffects;

    public override void Setup(Character character)
    {
        m_name   = "$tt_bulwark_shield_charge_name";
        m_tooltip = "$tt_bulwark_shield_charge_desc";
        m_ttl     = ChargeDuration;
        m_icon    = IconRegistry.Get("bulwark.shield_charge");
        m_speedModifier = SpeedModifier;
        m_startEffects = GetStartEffects();
        base.Setup(character);
    }

    private static EffectList GetStartEffects()
    {
        // The list built on the first call is reused for every later setup, including an empty one
        // if the voice prefab wasn't found.
        if (_startEffects != null) return _startEffects;
        // Make the launch vocal by playing the Dverger's attack voice line at
        // charge start.
        {
            var effects = new List<EffectList.EffectData>();
            var dvergerVoice = ZNetScene.instance?.GetPrefab("sfx_dverger_vo_attack");
            if (dvergerVoice != null)
                effects.Add(new EffectList.EffectData { m_prefab = dvergerVoice, m_enabled = true });

            _startEffects = new EffectList { m_effectPrefabs = [.. effects] };
            return _startEffects;
        }
    }

    public override void Stop()
    {
        // The trigger is destroyed before the base stop, and the cooldown is chained after it.
        BulwarkShieldChargePatch.DestroyHitAoe();
        base.Stop();
        CooldownChain.StartAfter(this, CooldownHash);
    }
}

// Counts down the 30-second shield-charge cooldown that starts when a charge ends.
public class SE_BulwarkShieldChargeCooldown : SE_TalentCooldown
{
    public const string EffectName = "TT_Bulwark_ShieldCharge_CD";
    public const float Cooldown    = 30f;

    protected override string NameKey    => "$tt_bulwark_shield_charge_name";
    protected override string TooltipKey => "$tt_bulwark_shield_charge_desc";
    protected override string IconKey    => "bulwark.shield_charge";
    protected override float  Seconds    => Cooldown;
}
