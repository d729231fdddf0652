using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Host;
using UnityEngine;
using Xunit;

// Harmony's patches and the plug-in's statics are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VikingsDoSwim.Tests;

/// <summary>The plug-in, loaded once by the Chainloader into a temporary config folder.</summary>
public static class Loaded
{
    public static readonly string ConfigFile;

    static Loaded()
    {
        string folder = Directory.CreateTempSubdirectory("vds-config").FullName;
        World.Start(folder);
        ConfigFile = Path.Combine(folder, "seltetor.VikingsDoSwim.cfg");
    }

    public static World NewWorld() => new();

    /// <summary>Holds the dive key, looking and moving down, for this many frames.</summary>
    public static void Dive(World world, int frames)
    {
        Input.Press(KeyCode.LeftAlt);
        world.Look = world.Move = new Vector3(0f, -0.6f, 0.8f);
        world.Frames(frames);
    }

    public static readonly Vector3 LookUp = new(0f, 0.6f, 0.8f);

    /// <summary>What the action prints; it may read that as it runs.</summary>
    public static string Output(Action<StringWriter> action)
    {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action(output);
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    /// <summary>Runs frames, a little apart, until done or five seconds went by.</summary>
    public static bool RunUntil(World world, Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        while (!done())
        {
            if (clock.Elapsed > TimeSpan.FromSeconds(5)) return false;
            Thread.Sleep(10);
            world.Frame();
        }
        return true;
    }
}
