using Integration;
using Talents.Shared;
using UnityEngine;

namespace Talents.Valkyrie
{
    /// <summary>
    /// Crippled mark placed on a struck creature for 5s; a re-hit restarts it. Counts the live
    /// marks and carries the configured slow factor.
    /// </summary>
    public class SE_ValkyrieCrippled : SE_HealthBarStats
    {
        public const string EffectName = "TT_Valkyrie_Crippled";
        public const float Duration = 5f;

        public static int Hash => EffectName.GetStableHashCode();

        /// <summary>Number of live Crippled marks.</summary>
        public static int ActiveCount { get; private set; }

        /// <summary>Configured slow level as a fraction.</summary>
        public float SlowFactor { get; private set; }
        private bool m_counted;

        protected override bool RestartOnRefresh => true;

        public override void Setup(Character character)
        {
            m_name = "$tt_valkyrie_crippled_name";
            m_tooltip = "$tt_valkyrie_crippled_desc";
            // A re-hit restarts this 5s timer.
            m_ttl = Duration;
            m_icon = IconRegistry.Get("valkyrie.cripple");
            m_startEffects = Integration.StatusEffectVfx.StartEffects("vfx_valkyrie_crippled");
            ActiveCount++;
            m_counted = true;
            base.Setup(character);
        }

        public override void Stop()
        {
            if (m_counted) { m_counted = false; ActiveCount--; }
            base.Stop();
        }

        public override void OnDestroy()
        {
            if (m_counted) { m_counted = false; ActiveCount--; }
            base.OnDestroy();
        }

        /// <summary>
        /// itemLevel carries the slow level in percent.
        /// </summary>
        public override void SetLevel(int itemLevel, float skillLevel)
        {
            base.SetLevel(itemLevel, skillLevel);
            // Example: itemLevel 40 gives 0.4. Because the value is an integer, only whole
            // percents are possible.
            SlowFactor = itemLevel / 100f;
        }
    }
}
