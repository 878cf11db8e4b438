using Core;
using Integration;
using Jotunn.Configs;

namespace Talents.Warcaller.Effects
{
    // Battle March buff — a 2.5s speed-up that also lowers run stamina drain,
    // refreshed by BattleMarchEffect on every player in range.
    public class SE_WarcallerMarchBuff : SE_Stats
    {
        public const string EffectName = "TT_Warcaller_MarchBuff";
        public static int Hash => EffectName.GetStableHashCode();

        public override void Setup(Character character)
        {
            m_name = "$tt_warcaller_battle_march_buff_name";
            m_tooltip = "$tt_warcaller_battle_march_buff_desc";
            // The 2.5s ttl exceeds the 2s march tick, so buffed players keep it while in range.
            m_ttl = 2.5f;
            m_icon = IconRegistry.Get("warcaller.battle_march");
            m_startEffects = StatusEffectVfx.StartEffects("vfx_warcaller_battle_march");
            base.Setup(character);
            HealthBarStatusEffects.SyncActive(character, Hash, true);
        }

        public override void Stop()
        {
            HealthBarStatusEffects.SyncActive(m_character, Hash, false);
            base.Stop();
        }

        // Hide the countdown on the buff icon.
        public override string GetIconText() => "";

        // A zero level leaves the modifiers at their defaults.
        public override void SetLevel(int itemLevel, float skillLevel)
        {
            base.SetLevel(itemLevel, skillLevel);
            if (skillLevel <= 0f) return;
            m_speedModifier = skillLevel;
            // Example: 0.1 gives 10% more speed and 10% less run stamina drain.
            m_runStaminaDrainModifier = -skillLevel;
        }
    }
}
