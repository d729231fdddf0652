/*
 * Harmony prefix on Settings.Update: it skips the game's Update for stale Settings instances, and
 * re-enables camera depth of field when the toggle is on but the effect is off.
 */
using HarmonyLib;
using UnityEngine;

namespace VikingsDoSwim.Patches
{
    [HarmonyPatch]
    internal class SettingsPatch
    {
        [HarmonyPatch(typeof(Settings), "Update")]
        public class SettingsUpdatePatch
        {
            private static bool Prefix(Settings __instance)
            {
                if (Settings.m_instance != __instance)
                {
                    // Returning false stops Harmony from running the original Update for this
                    // instance.
                    return false;
                }

                if (__instance.m_dofToggle.isOn && !CameraEffects.m_instance.m_postProcessing.profile.depthOfField.enabled)
                {
                    CameraEffects.m_instance.m_postProcessing.profile.depthOfField.enabled = true;
                }

                // Returning true lets the original Update run afterward.
                return true;
            }
        }
    }
}
