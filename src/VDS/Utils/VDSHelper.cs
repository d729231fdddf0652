/*
 * Static helpers: one truncates a float toward zero to a given number of decimals (1.239 at 2
 * digits gives 1.23), and the others check the plugin's stored environment name.
 */
using System;

namespace VikingsDoSwim.VDS.Utils;

internal static class VDSHelper
{
    public static float tFloat(this float value, int digits)
    {
        double mult = Math.Pow(10.0, digits);
        double result = Math.Truncate(mult * value) / mult;
        return (float)result;
    }
    public static bool IsEnvAllowed()
    {
        return VDSPlugin.EnvName != "SunkenCrypt";
    }

    public static bool IsEnvMisty()
    {
        return VDSPlugin.EnvName is "Misty" or "DeepForest Mist" or "SwampRain";
    }
}
