using HarmonyLib;
using UnityEngine;
using VikingsDoSwim.Utils;

namespace VikingsDoSwim.Patches
{

    // The Vanilla function for "Swimming" of the Character;
    // was taking the Y position of the player into account and adding depth to it;
    // this was the default, as the Player was just *inside* the surface of the water;
    // When combined with changing the "m_swimDepth" variable, it was causing an issue;
    // when the Player would go deeper into the water,
    // as the dive mechanic was increasing the position of the player *and* m_swimDepth;
    // during the dive mechanic. I needed a function lacking the swim factoring in Y position.
    // So I modified the Player_UpdateSwimming code and patched it to Character_Update Swimming.

    [HarmonyPatch]
    internal class CharacterPatch
    {
        /// <summary>
        /// Runs before the game's Awake, so the player starts at the 1.5 base depth the dive code
        /// clamps to.
        /// </summary>
        [HarmonyPatch(typeof(Character), nameof(Character.Awake))]
        public class CharacterAwakePatch
        {
            public static void Prefix(Character __instance)
            {
                if (__instance.IsPlayer())
                {
                    __instance.m_swimDepth = 1.5f;
                    Plugin._PlayerDistance = __instance.m_swimDepth;
                }
            }
        }

        [HarmonyPatch(typeof(Character), nameof(Character.CustomFixedUpdate))]
        public class CharacterFixedUpdatePatch
        {
            public static void Prefix(Character __instance, ref Vector3 ___m_lookDir)
            {
                if (!__instance.IsPlayer() || !Helper.IsEnvAllowed()) return;
                
                // Comes after IsPlayer has already been called on the instance, so it only guards
                // the later uses.
                if (__instance == null) return;

                // Out of the water, depth resets to 1.4, which is below the 2.2 dive threshold, so
                // leaving the water always ends a dive.
                if (!__instance.InWater()) __instance.m_swimDepth = 1.4f;

                if (Input.GetKey(Plugin._diveHotkey.Value) && __instance.InWater() &&
                    !__instance.IsOnGround() && __instance.IsSwimming())
                {
                    // Depth above 2.2 counts as diving throughout these files. Here it adds one
                    // swim skill raise per second spent under it.
                    if (__instance.m_swimDepth > 2.2f)
                    {
                        // Character swimming depth instead of camera exp gain up to 100 swim
                        Player localPlayer = Player.m_localPlayer;
                        localPlayer.m_swimSkillImproveTimer += Time.deltaTime;
                        if (localPlayer.m_swimSkillImproveTimer > 1.0)
                        {
                            localPlayer.m_swimSkillImproveTimer = 0.0f;
                            localPlayer.RaiseSkill(Skills.SkillType.Swim);
                        }
                    }

                    Plugin._CharacterPosition = __instance.transform.position;
                    Plugin._CharacterSwimDepth = __instance.m_swimDepth;

                    // A hysteresis band: looking below -0.25 starts descending, looking above 0.15
                    // starts ascending, and in between the last direction is kept.
                    if (___m_lookDir.y < -0.25f)
                        Plugin._DiveAxis = 1f;

                    if (___m_lookDir.y > 0.15)
                        Plugin._DiveAxis = 0f;

                    // The step grows with the square of the look pitch and is capped at 0.025 per
                    // step. Example: y=-0.3 gives 0.0225; y=-0.5 gives 0.0625, which is capped to
                    // 0.025.
                    var depthStep = ___m_lookDir.y * ___m_lookDir.y * 0.25f;
                    if (depthStep > 0.025f)
                        depthStep = 0.025f;

                    float localY = ___m_lookDir.y;
                    // Inside the dead band the depth holds still even though the direction is
                    // kept.
                    if (localY > -0.25f && localY < 0.15f) 
                        depthStep = 0f;

                    // Exact float comparison works here because _DiveAxis is only ever assigned
                    // the literal 1 or 0.
                    switch (Plugin._DiveAxis)
                    {
                        case 1f:
                            __instance.m_swimDepth += depthStep;
                            break;
                        case 0.0f:
                        {
                            if (__instance.m_swimDepth > 1.5f)
                                __instance.m_swimDepth -= depthStep;
                            // Ascending never brings the depth below the 1.5 surface swim depth.
                            if (__instance.m_swimDepth < 1.5f)
                                __instance.m_swimDepth = 1.5f;
                            break;
                        }
                    }

                    // Once submerged, the move direction follows the full look vector, pitch
                    // included.
                    if (__instance.m_swimDepth > 2.2f)
                        __instance.SetMoveDir(___m_lookDir);
                }
                else
                {
                    // When not diving, depth returns to 1.5, unless _RestInWater is set.
                    if (__instance.IsOnGround() || !Plugin._IsDiving)
                    {
                        // Dirty fix for OnLand on water, to limit water depth to > 1.5f
                        if (!Plugin._RestInWater) 
                            __instance.m_swimDepth = 1.5f;
                    }
                }
            }
        }

        [HarmonyPatch(typeof(Character), nameof(Character.UpdateMotion))]
        public class CharacterUpdateMotionPatch
        {
            public static void Prefix(Character __instance,
                ref float ___m_lastGroundTouch, ref float ___m_swimTimer)
            {
                if (!__instance.IsPlayer() || !Helper.IsEnvAllowed()) return;
                
                // While diving, lastGroundTouch and swimTimer are overwritten every step, which
                // keeps the swim state active while deep.
                if (__instance.m_swimDepth > 2.2f)
                {
                    Plugin._IsDiving = true;
                    Plugin._RestInWater = false;
                    ___m_lastGroundTouch = 0.3f;
                    ___m_swimTimer = 0f;
                }
                else
                {
                    Plugin._IsDiving = false;
                }

                // Published so the next camera update sees the depth from this motion step.
                Plugin._PlayerDistance = __instance.m_swimDepth;
            }
        }

        // The Vanilla function for "Swimming" of the Character;
        // was taking the Y position of the player into account and adding depth to it;
        // this was the default, as the Player was just *inside* the surface of the water;
        // When combining with changing the "m_swimDepth" variable, it was causing an issue;
        // when the Player would go deeper into the water,
        // as the dive mechanic was increasing the position of the player *and* m_swimDepth;
        // during the dive mechanic. I needed a function lacking the swim factoring in Y position.
        // So I modified the Player_UpdateSwimming code and patched it to Character_Update Swimming.

        [HarmonyPatch(typeof(Character), nameof(Character.UpdateSwimming))]
        [HarmonyPrefix]
        public static bool UpdateSwimming_Prefix(float dt, ref Character __instance)
        {
            // Only players get the rewritten swim code. Returning true runs the game's method for
            // any other character.
            Player player = __instance as Player;
            if (player == null) return true;
            
            bool isOnGround = player.IsOnGround();
            Vector3 position = player.transform.position;
            float maxAirAltitude = player.m_maxAirAltitude - position.y;
            if (Mathf.Max(0.0f, maxAirAltitude) > 0.5f && player.m_onLand != null)
                player.m_onLand(new Vector3(position.x, player.m_waterLevel, position.z));
            player.m_maxAirAltitude = position.y;
            float factorizedSkill = player.m_skills.GetSkillFactor(Skills.SkillType.Swim);
            // Speed rises with skill from base up to base + (max - 1), then is multiplied by 1 to
            // 1.5. Example: skill factor 1, base 2, max 4 gives (2+3)*1.5 = 7.5 before mods.
            float speed = ((player.m_swimSpeed + factorizedSkill * (Plugin._maxSwimSpeed.Value - 1f)) * player.GetAttackSpeedFactorMovement());
            float swimStrength = Mathf.Lerp(1f, 1.5f, factorizedSkill);
            speed *= swimStrength;
            if (Plugin._SprintKeyHeld && player.HaveStamina())
                speed *= 2f;
            if (Plugin._IsDiving && player.m_swimDepth > 2.2f)
                speed /= 1.4f;
            if (player.InMinorAction())
                speed = 0.0f;
            player.m_seman.ApplyStatusEffectSpeedMods(ref speed);
            Vector3 targetVelocity = player.m_moveDir * speed;

            if (targetVelocity.magnitude > 0.0f && player.IsOnGround())
                targetVelocity = Vector3.ProjectOnPlane(targetVelocity, player.m_lastGroundNormal).normalized * targetVelocity.magnitude;
            player.m_currentVel = Vector3.Lerp(player.m_currentVel, targetVelocity, player.m_swimAcceleration);
            if (targetVelocity.magnitude > 0.1f)
                player.AddNoise(15f);
            player.AddPushbackForce(ref player.m_currentVel);
            Vector3 velocityChange = player.m_currentVel - player.m_body.velocity;
            velocityChange.y = 0.0f;
            // Horizontal velocity change per step is capped at 20.
            if (velocityChange.magnitude > 20.0f)
                velocityChange = velocityChange.normalized * 20f;
            player.m_body.AddForce(velocityChange, ForceMode.VelocityChange);
            // The target height is measured from the water level only, never from the current Y,
            // so deeper m_swimDepth pulls the body straight down.
            float targetHeight = player.m_waterLevel - player.m_swimDepth;
            if (player.transform.position.y < targetHeight)
            {
                // Below the target, upward speed eases from 0 to 10 over the first 2 metres of
                // error. Above it, sinking speed reaches 10 within 1 metre.
                float correction = Mathf.Clamp01((targetHeight - player.transform.position.y) / 2f);
                float verticalSpeed = Mathf.Lerp(0.0f, 10f, correction);
                var velocity = player.m_body.velocity;
                velocity.y = Mathf.MoveTowards(velocity.y, verticalSpeed, 50f * dt);
                player.m_body.velocity = velocity;
            }
            else
            {
                float correction = Mathf.Clamp01((0.0f - (targetHeight - player.transform.position.y)) / 1f);
                float verticalSpeed = Mathf.Lerp(0.0f, 10f, correction);
                var velocity = player.m_body.velocity;
                velocity.y = Mathf.MoveTowards(velocity.y, -verticalSpeed, 30f * dt);
                player.m_body.velocity = velocity;
            }

            float turnVelocity = 0.0f;
            if (player.m_moveDir.magnitude > 0.1f || player.AlwaysRotateCamera())
            {
                float turnSpeed = player.m_swimTurnSpeed;
                player.m_seman.ApplyStatusEffectSpeedMods(ref turnSpeed);
                turnVelocity = player.UpdateRotation(turnSpeed, dt, true);
            }

            player.m_body.angularVelocity = Vector3.zero;
            player.UpdateEyeRotation();
            player.m_body.useGravity = true;
            Vector3 forward = player.transform.forward;
            float forwardSpeed = Vector3.Dot(player.m_currentVel, forward);
            float sidewaySpeed = Vector3.Dot(player.m_currentVel, player.transform.right);
            float bodyForwardSpeed = Vector3.Dot(player.m_body.velocity, forward);
            player.m_currentTurnVel = Mathf.SmoothDamp(player.m_currentTurnVel, turnVelocity, ref player.m_currentTurnVelChange, 0.5f, 99f);
            // The animator flags are set to swimming states; onGround is always false here.
            player.m_zanim.SetFloat(Plugin._forwardSpeed, player.IsPlayer() ? forwardSpeed : bodyForwardSpeed);
            player.m_zanim.SetFloat(Plugin._sidewaySpeed, sidewaySpeed);
            player.m_zanim.SetFloat(Plugin._turnSpeed, player.m_currentTurnVel);
            player.m_zanim.SetBool(Plugin._inWater, !isOnGround);
            player.m_zanim.SetBool(Plugin._onGround, false);
            player.m_zanim.SetBool(Plugin._encumbered, false);
            player.m_zanim.SetBool(Plugin._flying, false);
            // Returning false skips the game's method; OnSwimming runs only when the player is not
            // standing on ground.
            if (isOnGround)
                return false;
            player.OnSwimming(targetVelocity, dt);
            return false;
        }
    }
}
