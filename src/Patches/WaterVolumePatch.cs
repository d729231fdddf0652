/*
 * Runs before each water volume update and flips the water surface when the camera goes below it.
 * It samples the surface height at the camera and at the local player into Plugin fields. When the
 * camera is under that height while swimming, it turns the surface mesh upside down, makes it cast
 * shadows on both sides and moves it to the camera's water height. Once the camera is back above,
 * it flips the mesh back and refreshes the shader's depth and wind values.
 */
using HarmonyLib;
using UnityEngine;
using VikingsDoSwim.Utils;

namespace VikingsDoSwim.Patches
{
    [HarmonyPatch]
    internal class WaterVolumePatch
    {
        [HarmonyPatch(typeof(WaterVolume), "Update2")]
        public class WaterVolumeUpdatePatch
        {
            public static void Prefix(WaterVolume __instance, ref float[] ___m_normalizedDepth)
            {
                if (GameCamera.instance)
                {
                    var pos = GameCamera.instance.transform.position;
                    Plugin._WaterLevelCamera = __instance.GetWaterSurface(pos, 1f);
                }
                if (Player.m_localPlayer)
                {
                    var pos = Player.m_localPlayer.transform.position;
                    Plugin._WaterLevelPlayer = __instance.GetWaterSurface(pos, 1.0f);
                }

                Quaternion rotation;
                Vector3 eulerAngles;
                // _CameraPositionY is shared Plugin state compared against the height just
                // sampled, so the underwater check uses this volume's surface at the camera.
                if (Plugin._CameraPositionY < Plugin._WaterLevelCamera && Plugin._IsSwimming)
                {
                    rotation = __instance.m_waterSurface.GetComponent<MeshRenderer>().transform.rotation;
                    eulerAngles = rotation.eulerAngles;
                    // A y Euler angle of 180 is taken as the sign that the mesh is already
                    // flipped, so the flip and shader refresh run only when it is not.
                    // Helper.IsEnvAllowed also gates the flip.
                    if (!eulerAngles.y.Equals(180f) && Helper.IsEnvAllowed())
                    {
                        __instance.m_waterSurface.transform.Rotate(180f, 0f, 0f);
                        __instance.m_waterSurface.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided;
                        // A non-negative forced depth fills all four _depth entries with that
                        // value. Otherwise the volume's private normalized depths are passed
                        // through. The restore path below makes the same choice.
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
                        __instance.m_waterSurface.material.SetFloat(Shader.PropertyToID("_UseGlobalWind"), __instance.m_useGlobalWind ? 1f : 0f);
                    }
                    // Under water the surface is moved to the sampled camera water height on every
                    // frame, even when no flip happened. The return skips the restore path.
                    Transform transform = __instance.m_waterSurface.transform;
                    Vector3 position = transform.position;
                    position = new Vector3(
                        position.x,
                        Plugin._WaterLevelCamera,
                        position.z);
                    transform.position = position;
                    return;
                }

                rotation = __instance.m_waterSurface.GetComponent<MeshRenderer>().transform.rotation;
                eulerAngles = rotation.eulerAngles;
                // The normal orientation is restored only when the mesh reads as flipped, and the
                // surface height is then set to 30.
                if (eulerAngles.y.Equals(180f) && Helper.IsEnvAllowed())
                {
                    __instance.m_waterSurface.transform.Rotate(-180f, 0f, 0f);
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
                    Transform transform = __instance.m_waterSurface.transform;
                    Vector3 position = transform.position;
                    position = new Vector3(
                        position.x,
                        30f,
                        position.z);
                    transform.position = position;
                    __instance.m_waterSurface.material.SetFloat(Shader.PropertyToID("_UseGlobalWind"), __instance.m_useGlobalWind ? 1f : 0f);
                }
            }
        }
    }
}
