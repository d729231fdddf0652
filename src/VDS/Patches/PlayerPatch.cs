using System.Linq;
using HarmonyLib;
using UnityEngine;
using static VDSPlugin;

namespace VikingsDoSwim.VDS.Patches
{
    [HarmonyPatch]
    internal class PlayerPatch
    {
        [HarmonyPatch(typeof(Player), nameof(Player.OnSwiming))]
        public class OnSwimmingPatch
        {
            /// <summary>
            /// Returning false below skips vanilla OnSwiming entirely, so stamina drain, skill
            /// gain, resting regen and drowning all come only from this prefix.
            /// </summary>
            public static bool Prefix(Vector3 targetVel, float dt, Player __instance)
            {
                // Breakdown the target velocity vector
                float targetVelMag = targetVel.magnitude;
                // First, there's technically two "swimming" states: Swimming and diving
                // We need a way to separate these two
                // Get the skill factor for swimming
                float level = __instance.m_skills.GetSkillFactor(Skills.SkillType.Swim);

                void HandleRestInWater()
                {
                    // Vanilla only generates stamina inside OnSwimming() when the player is idle
                    // So we need to do it here separately
                    float takingRest = __instance.GetMaxStamina();
                    // Regen grows as stamina empties: at 0 of 100 max it is regen plus regen times
                    // the multiplier, at full it is plain regen.
                    float takingRestStaminaRegen = __instance.m_staminaRegen + (1f - (__instance.m_stamina / takingRest)) * __instance.m_staminaRegen * __instance.m_staminaRegenTimeMultiplier;
                    float takingRestStaminaMod = 1f;
                    __instance.m_seman.ModifyStaminaRegen(ref takingRestStaminaMod);
                    takingRestStaminaRegen *= takingRestStaminaMod;
                    // The timer still counts down while resting, so regen waits out any delay set
                    // after stamina was last used.
                    __instance.m_staminaRegenTimer -= dt;
                    // At skill factor 0 resting regen is cut to 30%, at factor 1 to 90%, and at
                    // 0.5 to 60%.
                    float waterExhaustion = Mathf.Lerp(0.3f, 0.9f, level); // Less exhaustion as swim skill increases
                    takingRestStaminaRegen *= waterExhaustion;

                    // No regen at full stamina or before the timer runs out; Min keeps stamina
                    // from passing its maximum.
                    if (__instance.m_stamina < takingRest && __instance.m_staminaRegenTimer <= 0f)
                        __instance.m_stamina = Mathf.Min(takingRest, __instance.m_stamina + (takingRestStaminaRegen * dt));
                    // Originally stamina sync was only happening in Character.OnSwiming and was used to sleep properly in beds
                    // Enough time passed and this doesn't work anymore
                    __instance.m_nview.GetZDO().Set("stamina", __instance.m_stamina);

                    // This flag is shared plugin state, cleared again by swimming or by the Update
                    // patch.
                    isTakingRestInWater = true;
                }
                void IncreaseSwimExp()
                {
                    // When the player actively swims
                    // Decrease stamina based on their swim level
                    float stam = Mathf.Lerp(__instance.m_swimStaminaDrainMinSkill, __instance.m_swimStaminaDrainMaxSkill, level);
                    __instance.UseStamina(dt * stam);
                    // Track for how long
                    // After 1s we increase the skill by 1 (vanilla is 2s)
                    __instance.m_swimSkillImproveTimer += dt;
                    // Checking against 1s here gives one skill raise per second of active
                    // swimming, and the timer restarts from zero, not from the remainder.
                    if (__instance.m_swimSkillImproveTimer > 1f)
                    {
                        __instance.m_swimSkillImproveTimer = 0f;
                        // This call goes through Skills.RaiseSkill, so the experience multiplier
                        // patch applies to it.
                        __instance.RaiseSkill(Skills.SkillType.Swim, 1f);
                    }

                    isTakingRestInWater = false;
                }
                // The 0.1 threshold splits movement from idling; both branches use the same
                // cutoff, so only one of them runs each frame.
                if (targetVelMag > 0.1f)
                {
                    IncreaseSwimExp();
                }
                // Resting only counts when not diving and no deeper than 2.2, so a player held
                // underwater gets no regen.
                if (targetVelMag <= 0.1f && !isDiving && __instance.m_swimDepth <= 2.2f)
                {
                    // This part executes when the player is taking a rest in the water
                    HandleRestInWater();
                }
                // Below is a mostly vanilla behavior

                // If the player don't have enough stamina
                if (!__instance.HaveStamina(0f))
                {
                    // Increase the drown timer
                    // If it reaches 1 second we damage the player
                    __instance.m_drownDamageTimer += dt;
                    if (__instance.m_drownDamageTimer > 1f)
                    {
                        __instance.m_drownDamageTimer = 0f;
                        // Each drowning tick deals one twentieth of max health, rounded up: 150
                        // max health gives 8 damage per second.
                        float totalHealth = Mathf.Ceil(__instance.GetMaxHealth() / 20f);
                        HitData hitData = new HitData();
                        hitData.m_damage.m_damage = totalHealth;
                        hitData.m_point = __instance.GetCenterPoint();
                        hitData.m_dir = Vector3.down;
                        hitData.m_pushForce = 10f;
                        __instance.Damage(hitData);
                        Vector3 position = __instance.transform.position;
                        // The drown effect is placed at the water surface above the player, not at
                        // the player's depth.
                        position.y = __instance.m_waterLevel;
                        __instance.m_drownEffects.Create(position, __instance.transform.rotation, null, 1f);
                    }
                }

                // Take over the original patch to inject our own variables and allow diving instead of swimming
                return false;
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.Update))]
        public class PlayerUpdatePatch
        {
            public static void Prefix(Player __instance)
            {
                // Everything below reads or writes local player state, so it acts only for the
                // local player.
                if (!Player.m_localPlayer || __instance != Player.m_localPlayer)
                    return;

                if (!isDiving && Player.m_localPlayer.IsSwiming())
                {
                    isTakingRestInWater = false;
                }

                // Allow to move in the same direction when diving
                if (Input.GetKeyDown(diveHotkey.Value))
                {
                    isDiving = true;

                    __instance.SetMoveDir(__instance.transform.forward);
                    // Each dive key press sinks the player one unit deeper, with no lower limit
                    // here.
                    __instance.m_swimDepth += 1;

                }
                // Any movement key or the dive hotkey pressed this frame ends the rest.
                if (Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.D) || (Input.GetKeyDown(KeyCode.A) || Input.GetKeyDown(diveHotkey.Value)))
                {
                    isTakingRestInWater = false;
                }

                if (isSwimming != Player.m_localPlayer.IsSwiming())
                // Each time the IsSwiming changes it updates the variable
                // This optimise performances compare to a GetComponent on each frame
                {
                    isSwimming = Player.m_localPlayer.IsSwiming();
                }

                if (isDiving && isSwimming)
                {
                    lastActivity = "diving";
                    cameFromDiving = true;


                    if (Input.GetKeyDown(ascendHotkey.Value))
                    {
                        __instance.SetMoveDir(__instance.transform.forward);
                        __instance.m_swimDepth -= 1;
                        // Rising is capped at a depth of 1.4, so the ascend key can never push the
                        // player above that swim depth.
                        if (__instance.m_swimDepth < 1.4f)
                        {
                            __instance.m_swimDepth = 1.4f;
                        }
                    }
                }
                else // If the player press forward, we teleport him at the surface if he's not already
                {
                    if (Player.m_localPlayer.IsSwiming())
                    {
                        // The outer check uses held keys and the inner one uses key-down, so the
                        // activity only switches to swimming on the frame a key is first pressed.
                        if (
                        Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.A) || Input.GetKey(diveHotkey.Value)
                        )
                        {
                            if (
                                Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.D) || (Input.GetKeyDown(KeyCode.A) || Input.GetKeyDown(diveHotkey.Value))
                                )
                            {
                                cameFromDiving = false;
                                lastActivity = "swimming";
                            }
                        }
                    }
                }
            }
        }
    }
}
