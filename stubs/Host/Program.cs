// Stand-in for the game's executable: loads the plug-in, wakes the world, then runs the commands
// typed on standard input, one a line, and prints what the game would show.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using Host;
using UnityEngine;
using Object = UnityEngine.Object;

World.Start(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config"));
var world = new World();
Console.WriteLine("items: " + string.Join(", ", world.ObjectDB.m_items.Select(item => item.name)));
Console.WriteLine(world.Recipes());

for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0 || words[0].StartsWith('#')) continue;
    try
    {
        switch (words[0])
        {
            case "hold":
                Input.Press(Enum.Parse<KeyCode>(words[1]));
                break;
            case "release":
                Input.Release(Enum.Parse<KeyCode>(words[1]));
                break;
            case "look":
                world.Look = Vector(words);
                break;
            case "move":
                world.Move = Vector(words);
                break;
            case "frames":
                world.Frames(int.Parse(words[1]));
                Console.WriteLine(world.State());
                break;
            case "env":
                world.EnvMan.m_currentEnv.m_name = words[1];
                break;
            case "equip":
                StatusEffect effect = world.Equip();
                Console.WriteLine($"wearing {effect.m_name}, start effects: " +
                                  string.Join(", ", effect.m_startEffects.m_effectPrefabs.Select(e => e.m_prefab.name)));
                break;
            case "settings":
                Console.WriteLine(world.ToggleSettings() ? "settings menu open, depth of field toggle on" : "settings menu closed");
                break;
            case "connect":
                ZNetPeer peer = world.Connect(words.ElementAtOrDefault(1));
                string error = string.Join(", ", peer.m_rpc.m_sent.Where(call => call.Key == "Error")
                    .Select(call => (ZNet.ConnectionStatus)(int)call.Value[0]));
                Console.WriteLine($"peer info taken: {world.ZNet.m_joined.Contains(peer.m_rpc)}; error sent to the client: {(error == "" ? "none" : error)}");
                break;
            case "join":
                Console.WriteLine(world.Join(words[1]) is { } failure ? "connection failed: " + failure : "joined");
                break;
            default:
                Console.WriteLine($"unknown command: {words[0]}");
                break;
        }
    }
    catch (Exception e) when (e is FormatException or IndexOutOfRangeException or ArgumentException)
    {
        Console.WriteLine($"error in '{line}': {e.Message}");
    }
}
Object.Destroy(Chainloader.ManagerObject);

static Vector3 Vector(string[] words) => new(Number(words[1]), Number(words[2]), Number(words[3]));
static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);
