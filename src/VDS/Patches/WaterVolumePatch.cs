/*
 * Flips each water volume's surface mesh upside down while the camera is below the water and the
 * player is swimming, and flips it back once that no longer holds. Awake stores the first water
 * surface material it sees in a shared static, and every flip reassigns that material. Each Update
 * first records the water surface height at the camera and at the local player in shared statics.
 * It then compares the stored camera height against the camera's water level. While the camera is
 * submerged, the surface is also moved to that water level every frame.
 */
using HarmonyLib;
using UnityEngine;
using VikingsDoSwim.VDS.Utils;

namespace VikingsDoSwim.VDS.Patches
{
    [HarmonyPatch]
    internal class WaterVolumePatch
    {
        // Using a replica of the vanilla water surface properties
        // We're saving the original water material and applying it again when the surface is flipped
        // It fixes the problem with the particles when the screen is moving starting VDS 1.1.0 and above
        [HarmonyPatch(typeof(WaterVolume), nameof(WaterVolume.Awake))]
        public class WaterVolumeAwakePatch
        {
            public static void Postfix(WaterVolume __instance)
            {
                // Only the first volume to wake supplies the material; later volumes keep the
                // stored one, so all flips share it.
                if (VDSPlugin.defaultWaterSurface == null)
                {
                    VDSPlugin.defaultWaterSurface = __instance.m_waterSurface.material;
                }
            }
        }
       
        [HarmonyPatch(typeof(WaterVolume), nameof(WaterVolume.Update))]
        public class WaterVolumeUpdatePatch
        {
            public static void Prefix(WaterVolume __instance, ref float[] ___m_normalizedDepth)
            {
                #region Calculating the current water height for both the player and the camera

                if (GameCamera.instance)
                {
                    // The height stored here is what the underwater test below compares against
                    // and where the surface is moved to.
                    VDSPlugin.waterLevelCamera = __instance.GetWaterSurface(new Vector3(GameCamera.instance.transform.position.x, GameCamera.instance.transform.position.y, GameCamera.instance.transform.position.z));
                }
                if (Player.m_localPlayer)
                {
                    VDSPlugin.waterLevelPlayer = __instance.GetWaterSurface(new Vector3(Player.m_localPlayer.transform.position.x, Player.m_localPlayer.transform.position.y, Player.m_localPlayer.transform.position.z));
                }
                #endregion

                // This will force the player to move the water surface properly.
                // It will cancel other mods that are causing fog screen but if it's to fix an issue, that will still affect other mods.

                #region When the camera is below a certain level and the player is swimming
                if (VDSPlugin.cameraPositionY < VDSPlugin.waterLevelCamera && VDSPlugin.isSwimming)
                {
                    // Check if it's not rotated
                    if (__instance.m_waterSurface.GetComponent<MeshRenderer>().transform.rotation.eulerAngles.y != 180 && VDSHelper.IsEnvAllowed())
                    {
                        // A y angle other than 180 is treated as the unflipped state, so the 180°
                        // turn about x is applied once rather than every frame, and only when
                        // IsEnvAllowed returns true.
                        __instance.m_waterSurface.transform.Rotate(180f, 0f, 0f);
                        // Each flip is followed by reassigning the saved material, so every
                        // flipped surface renders with the same material.
                        __instance.m_waterSurface.material = VDSPlugin.defaultWaterSurface;
                        // Enabling shadows
                        __instance.m_waterSurface.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided;

                        // A non-negative forced depth overrides the per-volume depths: an
                        // m_forceDepth of 2 sends {2, 2, 2, 2} to the shader's _depth array, while
                        // a negative value sends the volume's own normalized depths.
                        if (__instance.m_forceDepth >= 0f)
                        {
                            __instance.m_waterSurface.material.SetFloatArray(Shader.PropertyToID("_depth"), new float[]
                            {
                            __instance.m_forceDepth,
                            __instance.m_forceDepth,
                            __instance.m_forceDepth,
                            __instance.m_forceDepth
                            });
                        }
                        else
                        {
                            __instance.m_waterSurface.material.SetFloatArray(Shader.PropertyToID("_depth"), ___m_normalizedDepth);
                        }
                        // The volume's wind flag reaches the shader as the float 1 or 0.
                        __instance.m_waterSurface.material.SetFloat(Shader.PropertyToID("_UseGlobalWind"), (float)(__instance.m_useGlobalWind ? 1 : 0));
                    }
                    // Unlike the flip, this runs every frame while submerged and keeps x and z as
                    // they are.
                    __instance.m_waterSurface.transform.position = new Vector3(__instance.m_waterSurface.transform.position.x, VDSPlugin.waterLevelCamera, __instance.m_waterSurface.transform.position.z);
                }
                #endregion
                #region Else
                else
                {
                    // If the camera is not below the water
                    if (__instance.m_waterSurface.GetComponent<MeshRenderer>().transform.rotation.eulerAngles.y == 180 && VDSHelper.IsEnvAllowed())
                    {
                        // Undoes the earlier turn under the same angle and environment checks,
                        // then restores the material and depth values as when flipping down.
                        __instance.m_waterSurface.transform.Rotate(-180f, 0f, 0f);
                        __instance.m_waterSurface.material = VDSPlugin.defaultWaterSurface;
                        if (__instance.m_forceDepth >= 0f)
                        {
                            __instance.m_waterSurface.material.SetFloatArray(Shader.PropertyToID("_depth"), new float[]
                            {
                            __instance.m_forceDepth,
                            __instance.m_forceDepth,
                            __instance.m_forceDepth,
                            __instance.m_forceDepth
                            });
                        }
                        else
                        {
                            __instance.m_waterSurface.material.SetFloatArray(Shader.PropertyToID("_depth"), ___m_normalizedDepth);
                        }
                        // The restored surface goes to a fixed height of 30, replacing the
                        // camera-based height set while submerged.
                        __instance.m_waterSurface.transform.position = new Vector3(__instance.m_waterSurface.transform.position.x, 30f, __instance.m_waterSurface.transform.position.z);

                        __instance.m_waterSurface.material.SetFloat(Shader.PropertyToID("_UseGlobalWind"), (float)(__instance.m_useGlobalWind ? 1 : 0));
                    }
                }
                #endregion
            }
        }
    }
}
