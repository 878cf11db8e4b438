// Stand-in for the game Valheim (HitData): lets the plug-in run here; not the game.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class HitData
{
    public enum HitType { Undefined, EnemyHit, PlayerHit, Fall, Drowning, Burning, Freezing, Poisoned, Water, Smoke, EdgeOfWorld, Impact, Self }

    [System.Flags]
    public enum DamageType { Damage = 1, Blunt = 2, Slash = 4, Pierce = 8, Chop = 16, Pickaxe = 32, Fire = 64, Frost = 128, Lightning = 256, Poison = 512, Spirit = 1024 }

    public enum DamageModifier { Normal, Resistant, Weak, Immune, Ignore, VeryResistant, VeryWeak, SlightlyResistant, SlightlyWeak }

    public struct DamageModPair
    {
        public DamageType m_type;
        public DamageModifier m_modifier;
    }

    public struct DamageModifiers
    {
        public DamageModifier m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;

        // Each pair sets the modifier of its types; a stronger one already set is kept.
        public void Apply(List<DamageModPair> modifiers)
        {
            if (modifiers == null) return;
            foreach (DamageModPair pair in modifiers)
            {
                if (pair.m_type.HasFlag(DamageType.Blunt)) ApplyIfBetter(ref m_blunt, pair.m_modifier);
                if (pair.m_type.HasFlag(DamageType.Slash)) ApplyIfBetter(ref m_slash, pair.m_modifier);
                if (pair.m_type.HasFlag(DamageType.Pierce)) ApplyIfBetter(ref m_pierce, pair.m_modifier);
                if (pair.m_type.HasFlag(DamageType.Chop)) ApplyIfBetter(ref m_chop, pair.m_modifier);
                if (pair.m_type.HasFlag(DamageType.Pickaxe)) ApplyIfBetter(ref m_pickaxe, pair.m_modifier);
                if (pair.m_type.HasFlag(DamageType.Fire)) ApplyIfBetter(ref m_fire, pair.m_modifier);
                if (pair.m_type.HasFlag(DamageType.Frost)) ApplyIfBetter(ref m_frost, pair.m_modifier);
                if (pair.m_type.HasFlag(DamageType.Lightning)) ApplyIfBetter(ref m_lightning, pair.m_modifier);
                if (pair.m_type.HasFlag(DamageType.Poison)) ApplyIfBetter(ref m_poison, pair.m_modifier);
                if (pair.m_type.HasFlag(DamageType.Spirit)) ApplyIfBetter(ref m_spirit, pair.m_modifier);
            }
        }

        private static void ApplyIfBetter(ref DamageModifier current, DamageModifier modifier)
        {
            if (modifier == DamageModifier.Ignore || current == DamageModifier.Immune) return;
            if (current == DamageModifier.Normal || Factor(modifier) < Factor(current)) current = modifier;
        }

        public DamageModifier GetModifier(DamageType type) => type switch
        {
            DamageType.Blunt => m_blunt, DamageType.Slash => m_slash, DamageType.Pierce => m_pierce,
            DamageType.Chop => m_chop, DamageType.Pickaxe => m_pickaxe, DamageType.Fire => m_fire,
            DamageType.Frost => m_frost, DamageType.Lightning => m_lightning, DamageType.Poison => m_poison,
            DamageType.Spirit => m_spirit, _ => DamageModifier.Normal,
        };

        public static float Factor(DamageModifier modifier) => modifier switch
        {
            DamageModifier.Resistant => 0.5f, DamageModifier.VeryResistant => 0.25f, DamageModifier.SlightlyResistant => 0.75f,
            DamageModifier.Weak => 1.5f, DamageModifier.VeryWeak => 2f, DamageModifier.SlightlyWeak => 1.25f,
            DamageModifier.Immune => 0f, _ => 1f,
        };
    }

    public struct DamageTypes
    {
        public float m_damage, m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;
        // Damage only creatures take (players ignore it).
        public float m_nonPlayer;

        public DamageTypes Clone() => this;

        public float GetTotalBlockableDamage() => m_blunt + m_slash + m_pierce + m_fire + m_frost + m_lightning + m_poison + m_spirit;
        public float GetTotalDamage() => m_damage + m_chop + m_pickaxe + m_nonPlayer + GetTotalBlockableDamage();
        public float GetTotalStaggerDamage() => m_blunt + m_slash + m_pierce + m_lightning;

        public void Modify(float multiplier)
        {
            m_damage *= multiplier; m_blunt *= multiplier; m_slash *= multiplier; m_pierce *= multiplier;
            m_chop *= multiplier; m_pickaxe *= multiplier; m_fire *= multiplier; m_frost *= multiplier;
            m_lightning *= multiplier; m_poison *= multiplier; m_spirit *= multiplier; m_nonPlayer *= multiplier;
        }

        public void Add(DamageTypes other, int multiplier = 1)
        {
            m_damage += other.m_damage * multiplier; m_blunt += other.m_blunt * multiplier; m_slash += other.m_slash * multiplier;
            m_pierce += other.m_pierce * multiplier; m_chop += other.m_chop * multiplier; m_pickaxe += other.m_pickaxe * multiplier;
            m_fire += other.m_fire * multiplier; m_frost += other.m_frost * multiplier; m_lightning += other.m_lightning * multiplier;
            m_poison += other.m_poison * multiplier; m_spirit += other.m_spirit * multiplier; m_nonPlayer += other.m_nonPlayer * multiplier;
        }

        // Armor takes the whole hit while it is small against the armor, and a shrinking share as the hit grows.
        public static float ApplyArmor(float dmg, float ac)
        {
            float result = ac < dmg / 2f ? dmg - ac : dmg * dmg / (4f * ac);
            return Mathf.Clamp(result, 0f, dmg);
        }

        // Spreads the armor over the blockable types in proportion to each.
        public void ApplyArmor(float ac)
        {
            if (ac <= 0f) return;
            float total = GetTotalBlockableDamage();
            if (total <= 0f) return;
            float keep = ApplyArmor(total, ac) / total;
            m_blunt *= keep; m_slash *= keep; m_pierce *= keep; m_fire *= keep;
            m_frost *= keep; m_lightning *= keep; m_poison *= keep; m_spirit *= keep;
        }

        public string GetTooltipString(Skills.SkillType skillType = Skills.SkillType.None)
        {
            Player player = Player.m_localPlayer;
            float min = 1f, max = 1f;
            if (player != null) player.GetSkills().GetRandomSkillRange(out min, out max, skillType);
            var text = new StringBuilder();
            void Line(string token, float value)
            {
                if (value > 0f) text.AppendFormat("\n{0}: <color=orange>{1}</color> <color=yellow>({2}-{3})</color>", token,
                    Mathf.RoundToInt(value), Mathf.RoundToInt(value * min), Mathf.RoundToInt(value * max));
            }
            Line("$inventory_damage", m_damage); Line("$inventory_blunt", m_blunt); Line("$inventory_slash", m_slash);
            Line("$inventory_pierce", m_pierce); Line("$inventory_fire", m_fire); Line("$inventory_frost", m_frost);
            Line("$inventory_lightning", m_lightning); Line("$inventory_poison", m_poison); Line("$inventory_spirit", m_spirit);
            return text.ToString();
        }
    }

    public DamageTypes m_damage;
    public Vector3 m_point = Vector3.zero;
    public Vector3 m_dir = Vector3.zero;
    public float m_pushForce;
    public float m_backstabBonus = 1f;
    public float m_staggerMultiplier = 1f;
    public float m_radius;
    public float m_healthReturn;
    public float m_skillRaiseAmount = 1f;
    public short m_toolTier;
    public bool m_dodgeable;
    public bool m_blockable;
    public bool m_ranged;
    public Skills.SkillType m_skill;
    public HitType m_hitType;
    public ZDOID m_attacker = ZDOID.None;

    public HitData Clone() => (HitData)MemberwiseClone();

    public float GetTotalDamage() => m_damage.GetTotalDamage();
    public float GetTotalBlockableDamage() => m_damage.GetTotalBlockableDamage();

    public void ApplyModifier(float multiplier) => m_damage.Modify(multiplier);

    // Takes the blocked amount off the blockable damage, each type in proportion.
    public void BlockDamage(float damage)
    {
        float total = GetTotalBlockableDamage();
        if (total <= 0f) return;
        float keep = Mathf.Max(0f, total - damage) / total;
        m_damage.m_blunt *= keep; m_damage.m_slash *= keep; m_damage.m_pierce *= keep; m_damage.m_fire *= keep;
        m_damage.m_frost *= keep; m_damage.m_lightning *= keep; m_damage.m_poison *= keep; m_damage.m_spirit *= keep;
    }

    // Scales each damage type by its modifier; the result names the most telling modifier met.
    public void ApplyResistance(DamageModifiers modifiers, out DamageModifier significantModifier)
    {
        significantModifier = DamageModifier.Normal;
        float best = 1f;
        void Scale(ref float value, DamageModifier modifier, ref DamageModifier significant)
        {
            if (value <= 0f) return;
            float factor = DamageModifiers.Factor(modifier);
            value *= factor;
            if (modifier != DamageModifier.Ignore && Mathf.Abs(factor - 1f) > Mathf.Abs(best - 1f)) { best = factor; significant = modifier; }
        }
        Scale(ref m_damage.m_blunt, modifiers.m_blunt, ref significantModifier);
        Scale(ref m_damage.m_slash, modifiers.m_slash, ref significantModifier);
        Scale(ref m_damage.m_pierce, modifiers.m_pierce, ref significantModifier);
        Scale(ref m_damage.m_chop, modifiers.m_chop, ref significantModifier);
        Scale(ref m_damage.m_pickaxe, modifiers.m_pickaxe, ref significantModifier);
        Scale(ref m_damage.m_fire, modifiers.m_fire, ref significantModifier);
        Scale(ref m_damage.m_frost, modifiers.m_frost, ref significantModifier);
        Scale(ref m_damage.m_lightning, modifiers.m_lightning, ref significantModifier);
        Scale(ref m_damage.m_poison, modifiers.m_poison, ref significantModifier);
        Scale(ref m_damage.m_spirit, modifiers.m_spirit, ref significantModifier);
    }

    public void SetAttacker(Character attacker) => m_attacker = attacker != null ? attacker.GetZDOID() : ZDOID.None;

    public bool HaveAttacker() => !m_attacker.IsNone();

    public Character GetAttacker()
    {
        if (m_attacker.IsNone() || ZNetScene.instance == null) return null;
        GameObject go = ZNetScene.instance.FindInstance(m_attacker);
        return go != null ? go.GetComponent<Character>() : null;
    }
}
