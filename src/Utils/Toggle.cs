namespace VikingsDoSwim.Utils;

/// <summary>
/// An on/off setting, written by name in the config file.
/// </summary>
public enum Toggle
{
    On = 1,
    Off = 0
}
