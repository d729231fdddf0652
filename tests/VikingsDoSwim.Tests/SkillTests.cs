/*
 * Tests the swim experience multiplier. At multiplier 1, sixty frames of swimming forward give one
 * unit of Swim experience. The gain is scaled only while the multiplier is enabled and only for
 * Swim, and a progress line prints unless display is off. Changed settings are reset in finally
 * blocks because the plug-in's statics are shared by every test.
 */
using Host;
using UnityEngine;
using VikingsDoSwim.Utils;
using Xunit;

namespace VikingsDoSwim.Tests;

public class SkillTests
{
    [Fact]
    public void SwimGainsAreMultipliedByTheExpGainFactorAndShowTheirProgress()
    {
        World world = Loaded.NewWorld();
        Skills.Skill swim = world.Player.m_skills.GetSkill(Skills.SkillType.Swim);
        world.Move = Vector3.forward;
        string shown = Loaded.Output(_ => world.Frames(60));
        Assert.Equal(1f, swim.m_accumulator);
        Assert.Contains("[TopLeft] Level 0 Swim [1 / 10] (10%)", shown);

        Plugin._swimExpMultiplier.Value = 2f;
        try
        {
            world.Frames(60);
        }
        finally
        {
            Plugin._swimExpMultiplier.Value = 1f;
        }
        // 1 from the first 60 frames at multiplier 1, plus 2 from the next 60 frames at multiplier
        // 2.
        Assert.Equal(3f, swim.m_accumulator);
    }

    [Fact]
    public void WithoutTheMultiplierOrForAnotherSkillTheGainStaysAndWithoutDisplayNothingShows()
    {
        World world = Loaded.NewWorld();
        Skills skills = world.Player.m_skills;
        Plugin._swimExpMultiplier.Value = 2f;
        try
        {
            world.Player.RaiseSkill(Skills.SkillType.Run);
            Assert.Equal(1f, skills.GetSkill(Skills.SkillType.Run).m_accumulator);

            world.Move = Vector3.forward;
            Plugin._enableExpMultiplier.Value = Toggle.Off;
            world.Frames(60);
            // With the multiplier off, the factor of 2 is ignored.
            Assert.Equal(1f, skills.GetSkill(Skills.SkillType.Swim).m_accumulator);

            Plugin._enableExpMultiplier.Value = Toggle.On;
            Plugin._displayExpGained.Value = Toggle.Off;
            Assert.DoesNotContain("Level", Loaded.Output(_ => world.Frames(60)));
            // 1 from before, plus 2 now that the multiplier is back on; display being off does not
            // change the gain.
            Assert.Equal(3f, skills.GetSkill(Skills.SkillType.Swim).m_accumulator);
        }
        finally
        {
            Plugin._swimExpMultiplier.Value = 1f;
            Plugin._enableExpMultiplier.Value = Toggle.On;
            Plugin._displayExpGained.Value = Toggle.On;
        }
    }

    [Fact]
    public void TFloatTruncatesTowardZero()
    {
        // Truncation drops the third decimal rather than rounding up to 3.79, and negatives move
        // toward zero.
        Assert.Equal(3.78f, 3.789f.tFloat(2));
        Assert.Equal(-3.78f, (-3.789f).tFloat(2));
    }
}
