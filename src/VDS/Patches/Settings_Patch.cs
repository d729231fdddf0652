/*
 * Keeps depth of field enabled in the camera's post-processing profile whenever the settings
 * toggle is on, checking this before each settings Update runs.
 */
using HarmonyLib;
using static VDSPlugin;

namespace VikingsDoSwim.VDS.Patches
{
    [HarmonyPatch]
    internal class Settings_Patch
    {
        
        [HarmonyPatch(typeof(Settings), nameof(Settings.Update))]
        public class SettingsUpdatePatch
        {
            static bool Prefix(Settings __instance)
            {

                // A settings object that is not the current instance skips the original Update
                // entirely, because returning false from a Harmony prefix cancels it.
                if (Settings.m_instance != __instance)
                {
                    return false;
                }
                if (__instance.m_dofToggle.isOn && !CameraEffects.m_instance.m_postProcessing.profile.depthOfField.enabled)
                {
                    CameraEffects.m_instance.m_postProcessing.profile.depthOfField.enabled = true;
                }

                return true;
            }
        }
    }
}
