/*
 * Hooks Skills.RaiseSkill so that, when the Plugin toggle is on, swim experience is scaled before
 * it is added and a progress line is shown afterward. Both hooks leave other skills untouched.
 */
using HarmonyLib;
using VikingsDoSwim.Utils;

namespace VikingsDoSwim.Patches
{
    /// <summary>
    /// Skill patches are the patches that patches your EXP grained in skill tab
    /// is applied on this specific code
    /// this has modification for XPMultiplier for swimming
    /// </summary>
    [HarmonyPatch]
    internal class SkillsPatch
    {
        [HarmonyPatch(typeof(Skills), "RaiseSkill")]
        public static class RaiseSkillPatch
        {
            /// <summary>
            /// The factor is passed by ref, so multiplying it changes the amount the game adds; a
            /// multiplier of 2 doubles each gain.
            /// </summary>
            private static void Prefix(ref Skills.SkillType skillType, ref float factor)
            {
                if (Plugin._enableExpMultiplier.Value != Toggle.On)
                    return;
                if (skillType == Skills.SkillType.Swim)
                    factor = factor * Plugin._swimExpMultiplier.Value;
            }

            private static void Postfix(Skills __instance, ref Skills.SkillType skillType)
            {
                if (Plugin._enableExpMultiplier.Value != Toggle.On
                 || Plugin._displayExpGained.Value != Toggle.On)
                    return;
                if (skillType != Skills.SkillType.Swim)
                    return;
                // Any exception while building the message is caught and ignored, so a failed
                // display never stops the skill gain.
                try
                {
                    // The message is shown only below level 100; at 100 nothing is displayed.
                    if (__instance.GetSkillLevel(Skills.SkillType.Swim) < 100.0f)
                    {
                        var skill = __instance.GetSkill(Skills.SkillType.Swim);
                        // This is accumulated experience as a percent of the next level's
                        // requirement. For example, 15 of 60 gives 15 / 0.6 = 25%.
                        float percentage = skill.m_accumulator / (skill.GetNextLevelRequirement() / 100.0f);

                        __instance.m_player.Message(MessageHud.MessageType.TopLeft,
                           "Level " + Helper.tFloat(skill.m_level, 0) + " " + skill.m_info.m_skill.ToString()
                            + " [" + Helper.tFloat(skill.m_accumulator, 2) + " / " + Helper.tFloat(skill.GetNextLevelRequirement(), 2) + "]"
                            + " (" + Helper.tFloat(percentage, 2) + "%)",
                            0, skill.m_info.m_icon);
                    }
                    else
                        __instance.GetSkillLevel(Skills.SkillType.Swim);
                }
                catch (System.Exception)
                {
                }
            }
        }
    }
}
