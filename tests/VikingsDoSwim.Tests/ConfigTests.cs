/*
 * Checks that the plug-in reloads its config file while the game runs. A good edit on disk reaches
 * the player's field within the frames RunUntil allows. A value that cannot be parsed prints a
 * warning and leaves the earlier values in force. The finally block writes the original text back
 * and waits for the player to return to 5, so the next test starts from the unedited file.
 */
using System;
using System.IO;
using System.Threading;
using Host;
using Xunit;

namespace VikingsDoSwim.Tests;

public class ConfigTests
{
    [Fact]
    public void AnEditedValueReachesThePlayerAndAMalformedOneIsLoggedWhileTheGameGoesOn()
    {
        World world = Loaded.NewWorld();
        string original = File.ReadAllText(Loaded.ConfigFile);
        string edited = original.Replace("Swim Stamina Drain Min Skill = 5", "Swim Stamina Drain Min Skill = 7");
        try
        {
            // The game collects garbage as it runs; the edit must still be seen.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            File.WriteAllText(Loaded.ConfigFile, edited);
            // RunUntil returns false after five seconds, so a reload that never arrives fails here
            // instead of hanging.
            Assert.True(Loaded.RunUntil(world, () => world.Player.m_swimStaminaDrainMinSkill == 7f));

            string log = Loaded.Output(output =>
            {
                File.WriteAllText(Loaded.ConfigFile, edited.Replace("Max Swim Speed = 4", "Max Swim Speed = fast"));
                Loaded.RunUntil(world, () => output.ToString().Contains("Please check"));
            });
            Assert.Contains("There was an issue loading your seltetor.VikingsDoSwim.cfg", log);
            Assert.Contains("Please check your config entries for spelling and format!", log);
            // 4 is the value from before the malformed edit.
            Assert.Equal(4f, Plugin._maxSwimSpeed.Value);
            Assert.Equal(7f, world.Player.m_swimStaminaDrainMinSkill);
        }
        finally
        {
            File.WriteAllText(Loaded.ConfigFile, original);
            Loaded.RunUntil(world, () => world.Player.m_swimStaminaDrainMinSkill == 5f);
            // Later events of that write are read now, not in another test.
            Thread.Sleep(200);
            world.Frame();
        }
    }
}
