/*
 * Harmony patches that let the local player dive by moving the character's m_swimDepth, where 1.4
 * is the surface depth. Awake sets that start depth, and FixedUpdate changes it with the look
 * direction while the dive key is held, or resets it otherwise. UpdateMotion turns the depth into
 * the shared isDiving flag. The rewritten UpdateSwiming reads that flag to pick a deep or a
 * surface speed bonus. The patches share their state only through VDSPlugin's static fields, so
 * the flag GetSwimSpeed sees is the one from the most recent UpdateMotion.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using JetBrains.Annotations;
using UnityEngine;
using VikingsDoSwim.VDS.Utils;

namespace VikingsDoSwim.VDS.Patches;

[HarmonyPatch]
internal class CharacterPatch
{
    [HarmonyPatch(typeof(Character), nameof(Character.UpdateSwiming))]
    public static class UpdateSwimmingPatch
    {
        /// <summary>
        /// Resolved once when the class is initialised; the transpiler matches field loads against
        /// this FieldInfo.
        /// </summary>
        static readonly FieldInfo field_Character_m_swimSpeed = AccessTools.Field(typeof(Character), nameof(Character.m_swimSpeed));
        static readonly MethodInfo method_GetSwimSpeed = AccessTools.Method(typeof(UpdateSwimmingPatch), nameof(GetSwimSpeed));
        [UsedImplicitly]
        [HarmonyTranspiler]
        public static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            // Turning the instructions into a list lets them be edited in place and returned in
            // their original order.
            var code = instructions.ToList();
            // Every read of m_swimSpeed becomes a static call. ldfld pops the Character and pushes
            // a float, and GetSwimSpeed takes that same Character and returns a float, so the
            // stack stays balanced.
            foreach (CodeInstruction instruction in code.Where(t => t.LoadsField(field_Character_m_swimSpeed)))
            {
                instruction.opcode = OpCodes.Call;
                instruction.operand = method_GetSwimSpeed;
            }

            return code.AsEnumerable();
        }
        
        /// <summary>
        /// Returns the value UpdateSwiming uses in place of m_swimSpeed. Encumbered characters,
        /// grounded characters and characters whose name lacks "Human" get the plain field value.
        /// </summary>
        public static float GetSwimSpeed(Character __instance)
        {
            if (__instance.IsEncumbered() || __instance.IsOnGround() || !__instance.m_name.Contains("Human")) return __instance.m_swimSpeed;
            
            // The deep speed applies only past depth 2.2 while isDiving is set, and UpdateMotion
            // sets that flag above 1.6.
            if (VDSPlugin.isDiving && __instance.m_swimDepth > 2.2f)
            {
                float baseSwimSpeed = __instance.m_swimSpeed;
                // The deep bonus is the configured maximum divided by 1.4, scaled by swim skill
                // and floored to a whole number: max 5 and skill factor 0.5 give 5 / 1.4 * 0.5 ≈
                // 1.79, floored to 1.
                float deepSwimBonus = VDSPlugin.maxSwimSpeed.Value / 1.4f * __instance.GetSkillFactor(Skills.SkillType.Swim);
                return baseSwimSpeed + Mathf.FloorToInt(deepSwimBonus);
            }
            
            float baseSurfaceSwimSpeed = __instance.m_swimSpeed;
            // Near the surface the full maximum is scaled with no flooring, so max 5 and factor
            // 0.5 give a bonus of 2.5.
            float surfaceSwimBonus = VDSPlugin.maxSwimSpeed.Value * __instance.GetSkillFactor(Skills.SkillType.Swim);
            return baseSurfaceSwimSpeed + surfaceSwimBonus;
        }
    }

    [HarmonyPatch(typeof(Character), "Awake")]
    public class CharacterAwakePatch
    {
        [UsedImplicitly]
        public static void Prefix(ref Character __instance)
        {
            // player only
            if (!__instance.IsPlayer()) return;
            
            // 1.4 is the surface depth that the other patches reset to and clamp against, and
            // playerDistance mirrors it from the start.
            __instance.m_swimDepth = 1.4f;
            VDSPlugin.playerDistance = __instance.m_swimDepth;
        }
    }

    [HarmonyPatch(typeof(Character), "FixedUpdate")]
    public class CharacterFixedUpdatePatch
    {
        [UsedImplicitly]
        public static void Prefix(ref Character __instance, ref Vector3 ___m_lookDir)
        {
            // player & environment config only
            if (!__instance.IsPlayer() || !VDSHelper.IsEnvAllowed()) return;
            
            if (__instance == null) return;
            // Once the player's height plus 1.3 rises above the water level, the depth snaps back
            // to the surface value.
            if (__instance.transform.position.y + 1.3f > VDSPlugin.waterLevelCamera)
                __instance.m_swimDepth = 1.4f;
            
            // dive mechanics
            if (Input.GetKey(VDSPlugin.diveHotkey.Value) && __instance.InWater() && !__instance.IsOnGround() && __instance.IsSwiming())
            {
                // Time held below 2.2 adds up on the local player's swim timer and raises the Swim
                // skill once per second. Resetting the timer keeps the skill raise from firing
                // every step.
                if (__instance.m_swimDepth > 2.2f)
                {
                    Player player = Player.m_localPlayer;
                    player.m_swimSkillImproveTimer += Time.deltaTime;
                    if (player.m_swimSkillImproveTimer > 1f)
                    {
                        player.m_swimSkillImproveTimer = 0f;
                        player.RaiseSkill(Skills.SkillType.Swim);
                    }
                }

                // store values for harmony patches
                VDSPlugin.characterPosition = __instance.transform.position;
                VDSPlugin.characterSwimDepth = __instance.m_swimDepth;

                float speed = 0;
                // diveAxis remembers the last clear direction: for a look between -0.25 and 0.15
                // neither branch runs, so the previous axis stays.
                if (___m_lookDir.y < -0.25) // looking down
                    VDSPlugin.diveAxis = 1;
                if (___m_lookDir.y > 0.15) // looking up
                    VDSPlugin.diveAxis = 0;

                // calculate speed of diving/ surfacing
                speed = ___m_lookDir.y * ___m_lookDir.y * 0.25f;
                // Speed grows with the square of the vertical look and is capped at 0.025 per
                // fixed step. y = -0.3 gives 0.09 * 0.25 = 0.0225, and y = -0.5 gives 0.0625,
                // which is capped to 0.025.
                if (speed > 0.025f)
                    speed = 0.025f;
                // reset to 0 in horizontal position
                if (___m_lookDir.y is > -0.25f and < 0.15f)
                    speed = 0;

                // control diving / surfacing
                switch (VDSPlugin.diveAxis)
                {
                    // looking down - dive
                    case 1: __instance.m_swimDepth += speed; break;
                    // looking up - surface
                    case 0: { if (__instance.m_swimDepth > 1.4f) __instance.m_swimDepth -= speed; if (__instance.m_swimDepth < 1.4f) __instance.m_swimDepth = 1.4f; } break;
                }
            
                // Only below 2.2 is the move direction set to the full look direction, including
                // its vertical part.
                if (__instance.m_swimDepth > 2.2f)
                    __instance.SetMoveDir(___m_lookDir);
            } 
            else if ((__instance.IsOnGround() || !VDSPlugin.isDiving) && !VDSPlugin.isTakingRestInWater)
            {
                // reset swimDepth when exiting water
                __instance.m_swimDepth = 1.4f;
            }
        }
    }

    [HarmonyPatch(typeof(Character), "UpdateMotion")]
    public class CharacterUpdateMotionPatch
    {
        [UsedImplicitly]
        public static void Prefix(ref Character __instance, ref float ___m_lastGroundTouch, ref float ___m_swimTimer)
        {
            // player & environment config only
            if (!__instance.IsPlayer() || !VDSHelper.IsEnvAllowed()) return;
            
            // set isDiving flag and keep swim animation active
            if (__instance.m_swimDepth > 1.6f)
            {
                // Above 1.6 the player counts as diving; GetSwimSpeed and the camera patch both
                // read this flag.
                VDSPlugin.isDiving = true;
                ___m_lastGroundTouch = 0.3f;
                ___m_swimTimer = 0f;
            }
            else
            {
                VDSPlugin.isDiving = false;
            }
            // playerDistance follows the depth on every motion step, whether diving or not.
            VDSPlugin.playerDistance = __instance.m_swimDepth;
        }
    }
}
