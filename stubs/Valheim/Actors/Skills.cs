// Stand-in for the game Valheim (Skills): lets the plug-in run here; not the game.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps a skill table keyed by type, created on demand, where practice passed through the
/// character's status effects raises a level once it reaches a need that grows with the level; Save
/// and Load use a count followed by type, level and accumulator entries.
/// </summary>
public class Skills : MonoBehaviour
{
    public enum SkillType
    {
        None = 0, Swords = 1, Knives = 2, Clubs = 3, Polearms = 4, Spears = 5, Blocking = 6, Axes = 7, Bows = 8,
        ElementalMagic = 9, BloodMagic = 10, Unarmed = 11, Pickaxes = 12, WoodCutting = 13, Crossbows = 14,
        Jump = 100, Sneak = 101, Run = 102, Swim = 103, Fishing = 104, Cooking = 105, Farming = 106, Crafting = 107,
        Ride = 110, All = 999,
    }

    public class Skill
    {
        public SkillType m_type;
        public float m_level;
        public float m_accumulator;

        // Levels up when the accumulated practice reaches the next level's need.
        public bool Raise(float factor)
        {
            if (m_level >= 100f) return false;
            m_accumulator += factor;
            float need = Mathf.Pow(m_level + 1f, 1.5f) * 0.5f + 0.5f;
            if (m_accumulator < need) return false;
            m_level = Mathf.Clamp(m_level + 1f, 0f, 100f);
            m_accumulator = 0f;
            return true;
        }
    }

    public Player m_player;
    public Dictionary<SkillType, Skill> m_skillData = new Dictionary<SkillType, Skill>();
    // Spread of the random skill roll around the skill factor.
    public float m_randomSkillRange = 0.15f;

    public void Awake() => m_player = GetComponent<Player>();

    public Skill GetSkill(SkillType skillType)
    {
        if (!m_skillData.TryGetValue(skillType, out Skill skill))
            m_skillData[skillType] = skill = new Skill { m_type = skillType };
        return skill;
    }

    public float GetSkillLevel(SkillType skillType) => skillType == SkillType.None ? 0f : GetSkill(skillType).m_level;

    public float GetSkillFactor(SkillType skillType) => skillType == SkillType.None ? 0f : Mathf.Clamp01(GetSkillLevel(skillType) / 100f);

    public void GetRandomSkillRange(out float min, out float max, SkillType skillType)
    {
        float factor = Mathf.Lerp(0.4f, 1f, GetSkillFactor(skillType));
        min = Mathf.Max(0f, factor - m_randomSkillRange);
        max = Mathf.Min(1f, factor + m_randomSkillRange);
    }

    public float GetRandomSkillFactor(SkillType skillType)
    {
        GetRandomSkillRange(out float min, out float max, skillType);
        return Mathf.Lerp(min, max, Random.value);
    }

    public void RaiseSkill(SkillType skillType, float factor = 1f)
    {
        if (skillType == SkillType.None) return;
        if (m_player != null) m_player.GetSEMan().ModifyRaiseSkill(skillType, ref factor);
        Skill skill = GetSkill(skillType);
        if (skill.Raise(factor) && m_player != null)
            m_player.Message(MessageHud.MessageType.TopLeft, "$msg_skillup $skill_" + skillType.ToString().ToLower() + ": " + (int)skill.m_level);
    }

    public void SetSkillLevel(SkillType skillType, float level) => GetSkill(skillType).m_level = Mathf.Clamp(level, 0f, 100f);

    public void Save(ZPackage pkg)
    {
        pkg.Write(m_skillData.Count);
        foreach (Skill skill in m_skillData.Values)
        {
            pkg.Write((int)skill.m_type);
            pkg.Write(skill.m_level);
            pkg.Write(skill.m_accumulator);
        }
    }

    public void Load(ZPackage pkg)
    {
        m_skillData.Clear();
        // Reads the count as the first value, unlike the game, whose saved skill data begins with
        // a version number.
        int count = pkg.ReadInt();
        for (int i = 0; i < count; i++)
        {
            Skill skill = GetSkill((SkillType)pkg.ReadInt());
            skill.m_level = pkg.ReadSingle();
            skill.m_accumulator = pkg.ReadSingle();
        }
    }
}
