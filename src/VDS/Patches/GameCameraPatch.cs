/*
 * Reshapes the camera and the fog before each UpdateCamera while the local player swims or dives.
 * It tracks the current environment name and puts the plugin's water distance on the camera while
 * swimming or diving. When the camera is below the water level, it darkens the fog colour and
 * thickens the fog with swim depth, then clamps the density. The fog setting handlers capture the
 * current frame's values, so they are detached at the start of every call and reattached only on
 * underwater frames. Above water, a one-time restore gated by renderSettingsUpdateCamera brings
 * back the stored camera distance and turns off depth of field.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.PostProcessing;
using VikingsDoSwim.VDS.Utils;
using Color = UnityEngine.Color;

namespace VikingsDoSwim.VDS.Patches;

[HarmonyPatch]
internal class GameCameraPatch
{
    [HarmonyPatch(typeof(GameCamera), "UpdateCamera")]
    public class GameCameraUpdateCameraPatch
    {
        // The setting handlers of the last underwater frame, replaced each frame rather than added.
        private static System.EventHandler brightnessChanged, fogDensityChanged, minFogDensityChanged, maxFogDensityChanged;

        /// <summary>
        /// Scales RGB toward black for a negative factor and keeps alpha; a factor of zero or above
        /// returns the colour unchanged. With factor -0.048, a red of 0.5 becomes 0.5 - 0.024 =
        /// 0.476. A factor below -1 would push channels negative, and the clamps hold them at 0.
        /// </summary>
        private static Color ChangeColorBrightness(Color color, float correctionFactor)
        {
            float red = color.r;
            float green = color.g;
            float blue = color.b;

            if (correctionFactor < 0)
            {
                correctionFactor *= -1;
                red -= red * correctionFactor;
                if(red < 0)
                {
                    red = 0;
                }
                green -= green * correctionFactor;
                if (green < 0)
                {
                    green = 0;
                }
                blue -= blue * correctionFactor;
                if (blue < 0)
                {
                    blue = 0;
                }

                return new Color(red, green, blue, color.a);
            }
            else
            {
                return new Color(red, green, blue, color.a);
            }
        }

        public static void Prefix(ref GameCamera __instance, ref Camera ___m_camera)
        {
            // check for environment change
            if (VDSPlugin.EnvName != EnvMan.instance.GetCurrentEnvironment().m_name)
            {
                // EnvName is what IsEnvAllowed and IsEnvMisty compare, so it is refreshed before
                // either is used this frame.
                VDSPlugin.EnvName = EnvMan.instance.GetCurrentEnvironment().m_name;
            }

            // The handlers below hold this frame's fog, so the last frame's are detached first.
            VDSPlugin.colorBrightnessFactor.SettingChanged -= brightnessChanged;
            // Removing a null handler leaves an event unchanged, so these lines also work on the
            // first call and after above-water frames.
            VDSPlugin.fogDensityFactor.SettingChanged -= fogDensityChanged;
            VDSPlugin.minFogDensity.SettingChanged -= minFogDensityChanged;
            VDSPlugin.maxFogDensity.SettingChanged -= maxFogDensityChanged;
            
            // to avoid game camera override
            if ((VDSPlugin.isDiving || VDSPlugin.isSwimming) && !VDSPlugin.isTakingRestInWater && VDSHelper.IsEnvAllowed())
            {
                __instance.m_minWaterDistance = VDSPlugin.waterDistance;
            }
            else
            {
                __instance.m_minWaterDistance = 0.3f;
            }

            // store default value
            if (__instance.m_maxDistance != 4f && VDSPlugin.maxDistance == 0f)
            {
                // The game's own max distance is captured once. 4 is the value this patch sets
                // while diving, so it is excluded to keep it from being stored as the default.
                VDSPlugin.maxDistance = __instance.m_maxDistance;
            }

            CameraEffects cameraEffects = __instance.GetComponent<CameraEffects>();
            VDSPlugin.cameraPositionY = ___m_camera.gameObject.transform.position.y;

            // The underwater branch needs all three: camera below the water level, player swimming
            // or diving, and an allowed environment.
            if (___m_camera.gameObject.transform.position.y < VDSPlugin.waterLevelCamera && (VDSPlugin.isSwimming || VDSPlugin.isDiving) && VDSHelper.IsEnvAllowed())
            {
                if (__instance.m_minWaterDistance != VDSPlugin.waterDistance)
                {
                    __instance.m_minWaterDistance = VDSPlugin.waterDistance;
                }

                if (VDSPlugin.isDiving)
                {
                    // Diving pins the camera's max distance to 4, the value the default capture
                    // above skips.
                    __instance.m_maxDistance = 4f;
                }

                // avoid weird fog flickering in misty environment
                // "Misty" | "DeepForest Mist" | "SwampRain"
                if (VDSHelper.IsEnvMisty()) return;

                // underwater effects
                EnvSetup currentEnvironment = EnvMan.instance.GetCurrentEnvironment();
                // Day and night fog colours are picked separately, and alpha is forced to 1.
                Color currenEnvFogColor = !EnvMan.instance.IsNight() ? currentEnvironment.m_fogColorDay : currentEnvironment.m_fogColorNight;
                currenEnvFogColor.a = 1f;


                // The handler captures currenEnvFogColor as a variable, so each brightness setting
                // change darkens the already-corrected colour again and writes it back.
                VDSPlugin.colorBrightnessFactor.SettingChanged += brightnessChanged = (_, _) =>
                {
                    Color correctedColor = ChangeColorBrightness(currenEnvFogColor, VDSPlugin.characterSwimDepth * VDSPlugin.colorBrightnessFactor.Value);
                    RenderSettings.fogColor = correctedColor;
                    currenEnvFogColor = correctedColor;
                };

                // The brightness factor is swim depth times the setting. At depth 2.5 with the
                // default -0.0192 it is -0.048, about 5% darker per channel.
                Color correctedColor1 = ChangeColorBrightness(currenEnvFogColor, VDSPlugin.characterSwimDepth * VDSPlugin.colorBrightnessFactor.Value);
                RenderSettings.fogColor = correctedColor1;
                currenEnvFogColor = correctedColor1;
                
                VDSPlugin.fogDensityFactor.SettingChanged += fogDensityChanged = (_, _) =>
                {
                    float updatedFogDensity = RenderSettings.fogDensity + VDSPlugin.characterSwimDepth * VDSPlugin.fogDensityFactor.Value;
                };
                // Density builds on the current render fog density: depth 2.5 times the default
                // 0.00072 adds 0.0018 before clamping.
                float correctedFogDensity = RenderSettings.fogDensity + VDSPlugin.characterSwimDepth * VDSPlugin.fogDensityFactor.Value;

                VDSPlugin.minFogDensity.SettingChanged += minFogDensityChanged = (_, _) =>
                {
                    if (correctedFogDensity < VDSPlugin.minFogDensity.Value)
                    {
                        correctedFogDensity = VDSPlugin.minFogDensity.Value;
                    }
                };

                // The result is clamped into the minimum and maximum settings. The minimum is
                // applied first, so if the minimum exceeds the maximum, the maximum wins.
                if (correctedFogDensity < VDSPlugin.minFogDensity.Value)
                {
                    correctedFogDensity = VDSPlugin.minFogDensity.Value;
                }
                VDSPlugin.maxFogDensity.SettingChanged += maxFogDensityChanged = (_, _) =>
                {
                    if (correctedFogDensity > VDSPlugin.maxFogDensity.Value)
                    {
                        correctedFogDensity = VDSPlugin.maxFogDensity.Value;
                    }
                };
                
                if (correctedFogDensity > VDSPlugin.maxFogDensity.Value)
                {
                    correctedFogDensity = VDSPlugin.maxFogDensity.Value;
                }
                RenderSettings.fogDensity = correctedFogDensity;
                // False marks that underwater fog was applied, so the above-water branch runs its
                // restore once on the next surfacing.
                VDSPlugin.renderSettingsUpdateCamera = false;
                
                // dive mask DOF effect
                if (VDSPlugin.isDiving && Player.m_localPlayer.m_swimDepth > 1.8f && Player.m_localPlayer.transform.position.y < VDSPlugin.waterLevelCamera)
                {
                    // Depth of field turns on only deeper than 1.8 with the player below the water
                    // level; misty environments returned earlier and never reach this.
                    cameraEffects.m_postProcessing.profile.depthOfField.enabled = true;
                }
            }
            else
            {
                // above water surface
                if (___m_camera.gameObject.transform.position.y > VDSPlugin.waterLevelCamera)
                {
                    // Runs once per return above water: the flag is set true at the end and
                    // cleared again only by an underwater frame.
                    if (!VDSPlugin.renderSettingsUpdateCamera)
                    {
                        if (VDSPlugin.maxDistance != 0f)
                        {
                            __instance.m_maxDistance = VDSPlugin.maxDistance;
                        }
                        // Depth of field stays on only if the player is still diving deeper than
                        // 1.8, off the ground, in water and below the water level.
                        if (!VDSPlugin.isDiving || Player.m_localPlayer.m_swimDepth <= 1.8f
                                                || Player.m_localPlayer.IsOnGround()
                                                || !Player.m_localPlayer.InWater()
                                                || Player.m_localPlayer.transform.position.y > VDSPlugin.waterLevelCamera)
                        {
                            cameraEffects.m_postProcessing.profile.depthOfField.enabled = false;
                        }
                        // The forced environment is set to the current name here. Because
                        // setForceEnv is then true, the block below sets it again with an empty
                        // name in the same call.
                        EnvMan.instance.SetForceEnvironment(EnvMan.instance.GetCurrentEnvironment().m_name);
                        VDSPlugin.renderSettingsUpdateCamera = true;
                        VDSPlugin.setForceEnv = true;
                    }

                    if (VDSPlugin.setForceEnv)
                    {
                        EnvMan.instance.SetForceEnvironment("");
                        VDSPlugin.setForceEnv = false;
                    }
                }
                // reset camera distances to default
                if (!VDSPlugin.isDiving && VDSPlugin.maxDistance != 0f)
                    __instance.m_maxDistance = VDSPlugin.maxDistance;
                // As with the max distance just above, the min water distance is reapplied outside
                // diving only when a nonzero stored value exists.
                if (!VDSPlugin.isDiving && VDSPlugin.minWaterDistance != 0f)
                    __instance.m_minWaterDistance = VDSPlugin.minWaterDistance;
            }
        }
    }
}
