/*
 * Adjusts the game camera on each UpdateCamera call while the local player swims or dives.
 * Underwater it drops the camera's water clearance, holds zoom at 4 while diving and, below depth
 * 2.2, tints and thickens the fog and turns on depth of field. Once the camera rises above the
 * water level, a one-shot restore undoes this. All shared state lives in Plugin statics also
 * written by the character patches.
 */
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;
using UnityEngine.PostProcessing;
using VikingsDoSwim.Utils;

namespace VikingsDoSwim.Patches;

[HarmonyPatch]
internal class GameCameraPatch
{
	[HarmonyPatch(typeof(GameCamera), nameof(GameCamera.UpdateCamera))]
	public class GameCameraUpdateCameraPatch
	{
		/// <summary>
		/// Only darkens: a factor of zero or more returns the colour as it is, and a negative
		/// factor scales each channel by one plus the factor. With depth 3 and the default -0.0392,
		/// the factor is -0.1176, so each channel keeps 88.24 percent and alpha is untouched.
		/// </summary>
		private static Color ChangeColorBrightness(Color color, float correctionFactor)
		{
			var red = color.r;
			var green = color.g;
			var blue = color.b;

			if (!(correctionFactor < 0)) return new Color(red, green, blue, color.a);

			correctionFactor = -correctionFactor;
			red -= (red * correctionFactor);
			if (red < 0) red = 0;
			green -= (green * correctionFactor);
			if (green < 0) green = 0;
			blue -= (blue * correctionFactor);
			if (blue < 0) blue = 0;
			return new Color(red, green, blue, color.a);
		}
		public static void Prefix(GameCamera __instance,
			Camera ___m_camera)
		{
			if (Player.m_localPlayer == null) return;

			if (Plugin._EnvName != EnvMan.instance.GetCurrentEnvironment().m_name)
				Plugin._EnvName = EnvMan.instance.GetCurrentEnvironment().m_name;

			// The swimming flag is the local player's IsSwimming, copied by PlayerPatch's Update
			// prefix.
			bool diveAndPos = (Plugin._IsDiving || Plugin._IsSwimming) && !Plugin._RestInWater;
			bool isAllowed = Helper.IsEnvAllowed();

			// Uses _WaterDistance (default -5000) as the minimum water clearance so the camera can
			// follow the player down, and 0.3 otherwise.
			__instance.m_minWaterDistance = diveAndPos && isAllowed ? Plugin._WaterDistance : 0.3f;
			
			// Records the camera's own maximum distance once, skipping 4 because that is the value
			// forced while diving, so later restores get the pre-dive distance.
			if (__instance.m_maxDistance != 4f && Plugin._MaxDistance == 0f) Plugin._MaxDistance = __instance.m_maxDistance;

			var effects = __instance.GetComponent<CameraEffects>();
			Plugin._CameraPositionY = ___m_camera.gameObject.transform.position.y;

			if (___m_camera.gameObject.transform.position.y < Plugin._WaterLevelCamera && (Plugin._IsSwimming || Plugin._IsDiving))
			{
				if (isAllowed)
				{
					if (__instance.m_minWaterDistance != Plugin._WaterDistance)
						__instance.m_minWaterDistance = Plugin._WaterDistance;

					if (Plugin._IsDiving)
						__instance.m_maxDistance = 4f;

					// Shallow swimming keeps the distance changes but leaves fog and depth of
					// field alone; 2.2 matches the dive threshold in the character patches.
					if (Player.m_localPlayer.m_swimDepth <= 2.2f) return;

					EnvSetup envSetup = EnvMan.instance.GetCurrentEnvironment();
					Color color = !EnvMan.instance.IsNight() ? envSetup.m_fogColorDay : envSetup.m_fogColorNight;
					color.a = 1f;

					color = ChangeColorBrightness(color,
						Plugin._CharacterSwimDepth * Plugin._colorBrightnessFactor.Value);

					RenderSettings.fogColor = color;

					// Starting from zero, the density is raised to the configured minimum and
					// capped at the maximum, so the defaults of 0.065 and 1.8 give 0.065.
					float fogDensity = 0f;
					if (fogDensity < Plugin._minFogDensity.Value) fogDensity = Plugin._minFogDensity.Value;
						
					if (fogDensity > Plugin._maxFogDensity.Value)
						fogDensity = Plugin._maxFogDensity.Value;
						
					RenderSettings.fogDensity = fogDensity;

					Plugin._RenderSettingsUpdateCamera = false;
					if (Plugin._IsDiving && Player.m_localPlayer.m_swimDepth > 2.2f &&
					    Player.m_localPlayer.transform.position.y < Plugin._WaterLevelCamera)
						effects.m_postProcessing.profile.depthOfField.enabled = true;
					return;
				}
			}
			else if (___m_camera.gameObject.transform.position.y > Plugin._WaterLevelCamera)
			{
				// The false flag set underwater makes this restore run once. Inside it, the
				// environment is forced to its own name and then cleared in the same call, because
				// _SetForceEnv is set just before the check below.
				if (Plugin._RenderSettingsUpdateCamera == false)
				{
					if (Plugin._MaxDistance != 0f) __instance.m_maxDistance = Plugin._MaxDistance;

					if (!Plugin._IsDiving || Player.m_localPlayer.m_swimDepth <= 2.2f ||
					    Player.m_localPlayer.IsOnGround() || !Player.m_localPlayer.InWater() ||
					    Player.m_localPlayer.transform.position.y > Plugin._WaterLevelCamera)
						effects.m_postProcessing.profile.depthOfField.enabled = false;

					EnvMan.instance.SetForceEnvironment(EnvMan.instance.GetCurrentEnvironment().m_name);
					Plugin._RenderSettingsUpdateCamera = true;

					Plugin._SetForceEnv = true;
				}

				if (Plugin._SetForceEnv)
				{
					EnvMan.instance.SetForceEnvironment("");
					Plugin._SetForceEnv = false;
				}
			}

			if (!Plugin._IsDiving && Plugin._MaxDistance != 0f) __instance.m_maxDistance = Plugin._MaxDistance;

			if (!Plugin._IsDiving && Plugin._MinWaterDistance != 0f) __instance.m_minWaterDistance = Plugin._MinWaterDistance;
		}
	}
}
