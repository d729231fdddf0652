// Stand-in for the game's skills (the game's assembly, publicized): a skill gains its raise factor in
// its accumulator and goes up a level, up to 100, when that reaches (level + 1) * 10.
using System.Collections.Generic;
using UnityEngine;

public class Skills : MonoBehaviour
{
    public Player m_player;
    private readonly Dictionary<SkillType, Skill> m_skillData = new Dictionary<SkillType, Skill>();

    public void Awake() => m_player = GetComponent<Player>();

    public Skill GetSkill(SkillType skillType)
    {
        if (!m_skillData.TryGetValue(skillType, out Skill skill))
            m_skillData[skillType] = skill = new Skill { m_info = new SkillDef { m_skill = skillType } };
        return skill;
    }

    public float GetSkillLevel(SkillType skillType) => GetSkill(skillType).m_level;
    public float GetSkillFactor(SkillType skillType) => GetSkillLevel(skillType) / 100f;
    public void RaiseSkill(SkillType skillType, float factor = 1f) => GetSkill(skillType).Raise(factor);

    public enum SkillType
    {
        Swim,
        Run
    }

    public class SkillDef
    {
        public SkillType m_skill;
        public Sprite m_icon = new Sprite();
    }

    public class Skill
    {
        public SkillDef m_info;
        public float m_level;
        public float m_accumulator;

        /// <summary>
        /// The game's requirement grows faster than this linear one, so levels here come at other
        /// points than in the game.
        /// </summary>
        public float GetNextLevelRequirement() => (m_level + 1f) * 10f;

        public void Raise(float factor)
        {
            m_accumulator += factor;
            if (m_level >= 100f || m_accumulator < GetNextLevelRequirement()) return;
            m_accumulator -= GetNextLevelRequirement();
            m_level++;
        }
    }
}
