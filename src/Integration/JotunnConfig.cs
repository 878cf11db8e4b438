namespace Integration
{
    /// <summary>
    /// Design values — which effects get which strength is centralized here
    /// so the tuning happens out of the effect classes and can't drift apart.
    /// </summary>
    internal static class JotunnConfig
    {
        // Share of the player's own armor that takes effect.
        public const float PlayerArmorEffectiveness = 0.65f;

        // Bonus damage multiplier against staggered targets (base and maximum).
        public const float StaggerDamageMultiplier = 1.5f;
        /// <summary>
        /// Upper limit for the stagger damage multiplier, above the 1.5 base.
        /// </summary>
        public const float StaggerDamageMultiplierMax = 2f;

        public static readonly bool SkillDamageNerfEnabled = true;
        public static readonly bool CreatureArmorEnabled = true;

        // Weapon block skill factor and creature armor values per biome tier and armor weight.
        public const float WeaponBlockSkillFactor = 0f;
        /// <summary>
        /// Black forest light armor gets no creature armor.
        /// </summary>
        public const float CA_BF_Light = 0f;
        public const float CA_BF_Medium = 0.05f;
        public const float CA_BF_Heavy = 0.1f;
        public const float CA_Swamp_Light = 0.05f;
        public const float CA_Swamp_Medium = 0.15f;
        public const float CA_Swamp_Heavy = 0.25f;
        public const float CA_Mtn_Light = 0.1f;
        public const float CA_Mtn_Medium = 0.25f;
        public const float CA_Mtn_Heavy = 0.35f;
        public const float CA_Late_Light = 0.15f;
        public const float CA_Late_Medium = 0.3f;
        /// <summary>
        /// Values rise per biome tier and armor weight, from 0 up to 0.45.
        /// </summary>
        public const float CA_Late_Heavy = 0.45f;
    }
}
