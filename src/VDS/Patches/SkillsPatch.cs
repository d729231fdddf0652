/*
 * Scales experience for the Swim skill by a configured multiplier and, when enabled, shows the
 * skill's progress as a top-left message after each raise. The prefix changes the factor before
 * the game's RaiseSkill runs, and the postfix reads the resulting skill state afterward. Both do
 * nothing unless the multiplier toggle is on and the skill is Swim.
 */
using HarmonyLib;
using VikingsDoSwim.VDS.Utils;
using static VDSPlugin;

namespace VikingsDoSwim.VDS.Patches
{
    [HarmonyPatch]
    internal class SkillsPatch
    {
        [HarmonyPatch(typeof(Skills), nameof(Skills.RaiseSkill))]
        public static class RaiseSkillPatch
        {
            /// <summary>
            /// Because factor is passed by ref, the multiplied value replaces the argument that the
            /// original RaiseSkill receives: with a multiplier of 2, a gain of 1 becomes 2.
            /// </summary>
            private static void Prefix(ref Skills __instance, ref Skills.SkillType skillType, ref float factor)
            {
                // Only affect Swimming skill
                if (enableExpMultiplier.Value != Toggle.On)
                { 
                    return; 
                }

                if (skillType != Skills.SkillType.Swim)
                { 
                    return; 
                }
                // Overrides factor temporarly to apply multiplication after
                factor *= swimExpMultiplier.Value;
            }

            private static void Postfix(Skills __instance, ref Skills.SkillType skillType, float factor = 1f)
            {
                // Messages also need the display toggle, so turning off the multiplier hides them
                // too.
                if (enableExpMultiplier.Value != Toggle.On || displayExpGained.Value != Toggle.On)
                { 
                    return; 
                }
                if (skillType != Skills.SkillType.Swim)
                { 
                    return; 
                }
                try
                {
                    if (__instance.GetSkillLevel(Skills.SkillType.Swim) < 100f)
                    {
                        var skill = __instance.GetSkill(Skills.SkillType.Swim);
                        // Turns the accumulator into a percentage of the next level's requirement:
                        // an accumulator of 3 against a requirement of 12 gives 3 / 0.12 = 25.
                        var currentAccFactor = (skill.m_accumulator / (skill.GetNextLevelRequirement() / 100));
                        // Display message like other skills (upgrade gain) for visual feedback
                        __instance.m_player.Message(MessageHud.MessageType.TopLeft,
                            $"Level {VDSHelper.tFloat(skill.m_level, 0)} {skill.m_info.m_skill.ToString()} " +
                            $"[{VDSHelper.tFloat(skill.m_accumulator, 2)} / " +
                            $"{VDSHelper.tFloat(skill.GetNextLevelRequirement(), 2)}] " +
                            $"({VDSHelper.tFloat(currentAccFactor, 2)}%)",
                            0, skill.m_info.m_icon);
                    }
                    else if (__instance.GetSkillLevel(Skills.SkillType.Swim) >= 100f)
                    {
                        return;
                    }
                }
                catch
                {
                    // An exception while reading the skill or sending the message is swallowed, so
                    // no message appears and nothing propagates to the caller.
                    return;
                }
            }
        }
    }
}
