namespace Talents.Cultist.Effects
{
    /// <summary>
    /// A horde creature's copy of the leader's movement and attack-speed bonuses. It has no timer and
    /// stays with the creature.
    /// </summary>
    public class SE_CultistHordeHaste : SE_Stats
    {
        public const string EffectName = "TT_Cultist_HordeHaste";

        public static int Hash => EffectName.GetStableHashCode();
        /// <summary>How many of these are alive, so per-frame checks can skip scanning while none exist.</summary>
        public static int ActiveCount { get; private set; }
        /// <summary>The attack-speed share, from SetLevel's skillLevel.</summary>
        public float AttackSpeed { get; private set; }
        private bool m_counted;

        public override void Setup(Character character)
        {
            // A ttl of 0 means the effect has no timer.
            m_ttl = 0f;
            // The count rises on every Setup, and ActiveCount checks elsewhere skip their scans
            // while it is zero.
            ActiveCount++;
            m_counted = true;
            base.Setup(character);
        }

        public override void SetLevel(int itemLevel, float skillLevel)
        {
            base.SetLevel(itemLevel, skillLevel);
            // itemLevel is a whole percent: 15 becomes a 0.15 speed modifier.
            m_speedModifier = itemLevel / 100f;
            // For example, 0.25 speeds attack animations by 1.25 and cuts the AI attack interval
            // to 1/1.25 of its length.
            AttackSpeed = skillLevel;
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
    }
}
