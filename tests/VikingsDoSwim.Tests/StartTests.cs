/*
 * Checks what loading the plug-in produces: one Plugin component on the Chainloader's manager
 * object, Harmony patches under its id, and 18 config entries. Each entry is written under a
 * section and registered with ServerSync as synced.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using HarmonyLib;
using ServerSync;
using Xunit;

namespace VikingsDoSwim.Tests;

public class StartTests
{
    [Fact]
    public void TheLoaderStartsOnePluginWhoseAwakeWritesEverySettingUnderItsSection()
    {
        string[] lines = File.ReadAllLines(Loaded.ConfigFile);

        Assert.NotNull(Chainloader.ManagerObject.GetComponent<Plugin>());
        Assert.Null(Chainloader.ManagerObject.GetComponent<VDSPlugin>());
        Assert.True(Harmony.HasAnyPatches("seltetor.VikingsDoSwim"));
        var sectionOf = new Dictionary<string, string>();
        string section = "";
        foreach (string line in lines)
        {
            // Each key maps to the last section header seen before it; a repeated key keeps only
            // its last section, so the count below is of distinct keys.
            if (line.StartsWith('[')) section = line.Trim('[', ']');
            else if (line.Contains(" = ")) sectionOf[line.Split(" = ")[0]] = section;
        }
        Assert.Equal(18, sectionOf.Count);
        Assert.Equal(18, lines.Count(line => line.StartsWith("## ") && line.EndsWith(" [Synced with Server]")));
        Assert.Equal("2- General", sectionOf["Ascend Hotkey"]);
        Assert.Equal("Atlantian Crown", sectionOf["Required Material 1"]);
    }

    [Fact]
    public void EverySettingIsSyncedWithTheServerAndTheLockEntryLocks()
    {
        _ = Loaded.ConfigFile;
        // The sync object sits in a private static field read by reflection; if the field is
        // renamed, GetField returns null and this line throws.
        var sync = (ConfigSync)typeof(Plugin).GetField("_configSync", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;

        Assert.Equal(18, sync.Entries.Count);
        Assert.All(sync.Entries, entry => Assert.True(entry.SynchronizedConfig));
        Assert.Equal("Lock Configuration", sync.LockingEntry.Key);
        Assert.Contains(sync.Entries, entry => entry.BaseConfig == sync.LockingEntry);
    }
}
