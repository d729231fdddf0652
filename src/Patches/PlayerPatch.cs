/*
 * Replaces the game's swimming stamina logic and tracks dive state for the local player. The
 * Update prefix reads keys and sets the shared Plugin flags _IsDiving, _IsSwimming and
 * _RestInWater. The OnSwimming prefix reads those flags on each swim tick to choose between
 * regaining stamina, draining it or dealing drown damage. The Awake postfix copies the configured
 * drain rates onto each player and keeps them in step when the config changes. Because the flags
 * are global, OnSwimming applies them to whichever player it runs for.
 */
using HarmonyLib;
using UnityEngine;
using VikingsDoSwim.Functions;

namespace VikingsDoSwim.Patches
{
    [HarmonyPatch]
    internal class PlayerPatch
    {
        [HarmonyPostfix]
        [HarmonyPatch(typeof(Player), "Awake")]
        private static void Awake_Postfix(Player __instance)
        {
            if (__instance == null)
                return;

            // Each new Player adds its own handlers here; once that player is destroyed, its
            // handlers take themselves off at the next change.
            System.EventHandler minSkillChanged = null, maxSkillChanged = null;
            // Assigning inside the += lets the lambda reach its own delegate so it can
            // unsubscribe. A destroyed Unity object compares equal to null, which is the signal to
            // detach.
            Plugin._swimStaminaDrainMinSkill.SettingChanged += minSkillChanged = (sender, args) =>
            {
                if (__instance == null)
                {
                    Plugin._swimStaminaDrainMinSkill.SettingChanged -= minSkillChanged;
                    return;
                }
                __instance.m_swimStaminaDrainMinSkill = Plugin._swimStaminaDrainMinSkill.Value;
            };
            // The value is also applied once right away, since the handler fires only on later
            // changes.
            __instance.m_swimStaminaDrainMinSkill = Plugin._swimStaminaDrainMinSkill.Value;

            Plugin._swimStaminaDrainMaxSkill.SettingChanged += maxSkillChanged = (sender, args) =>
            {
                if (__instance == null)
                {
                    Plugin._swimStaminaDrainMaxSkill.SettingChanged -= maxSkillChanged;
                    return;
                }
                __instance.m_swimStaminaDrainMaxSkill = Plugin._swimStaminaDrainMaxSkill.Value;
            };
            __instance.m_swimStaminaDrainMaxSkill = Plugin._swimStaminaDrainMaxSkill.Value;
        }

        [HarmonyPatch(typeof(Player), "OnSwimming")]
        public class OnSwimmingPatch
        {
            /// <summary>
            /// Every path returns false, so the game's own OnSwimming never runs and this method
            /// alone decides stamina and drowning while swimming.
            /// </summary>
            public static bool Prefix(Vector3 targetVel, float dt, Player __instance)
            {
                bool isLocalPlayer = (__instance == Player.m_localPlayer);
                float swimSkillFactor = __instance.m_skills.GetSkillFactor(Skills.SkillType.Swim);

                // With almost no movement input, stamina regenerates when not diving and at depth
                // 2.2 or less. The second branch does the same when diving deeper than 2.2 with
                // the oxygen bubble on. The third drains 1.5 per second when diving that deep
                // without the bubble and not resting.
                if (targetVel.magnitude <= 0.1f && !Plugin._IsDiving && __instance.m_swimDepth <= 2.2f)
                {
                    float maxStamina = __instance.GetMaxStamina();
                    // Regen is the base rate plus a bonus that grows as stamina falls, scaled by
                    // status effects and then by swim skill. For example, regen 6, time multiplier
                    // 1 and 50 of 100 stamina give 6 + 0.5 * 6 = 9. At skill factor 0.5 the Lerp
                    // gives 0.6, so the rate is 5.4 per second before status modifiers.
                    float regenRate = __instance.m_staminaRegen + (1f - __instance.m_stamina / maxStamina) * __instance.m_staminaRegen * __instance.m_staminaRegenTimeMultiplier;
                    float mod = 1f;
                    __instance.m_seman.ModifyStaminaRegen(ref mod);
                    regenRate *= mod;
                    // The regen delay timer counts down here, and stamina rises only once it
                    // reaches zero. The result is capped at max stamina.
                    __instance.m_staminaRegenTimer -= dt;
                    float regenMult = Mathf.Lerp(0.3f, 0.9f, swimSkillFactor);
                    regenRate *= regenMult;
                    if (__instance.m_stamina < maxStamina && __instance.m_staminaRegenTimer <= 0f)
                    {
                        __instance.m_stamina = Mathf.Min(maxStamina, __instance.m_stamina + regenRate * dt);
                    }
                    // The new value is stored in the player's ZDO under the key "stamina".
                    __instance.m_nview.GetZDO().Set("stamina", __instance.m_stamina);
                    Plugin._RestInWater = true;
                }
                else if (targetVel.magnitude <= 0.1f && Plugin._IsDiving && __instance.m_swimDepth > 2.2f
                    && __instance.GetSEMan().HaveStatusEffect("vds_oxygenbuble"))
                {
                    float maxStamina = __instance.GetMaxStamina();
                    float regenRate = __instance.m_staminaRegen + (1f - __instance.m_stamina / maxStamina) * __instance.m_staminaRegen * __instance.m_staminaRegenTimeMultiplier;
                    float mod = 1f;
                    __instance.m_seman.ModifyStaminaRegen(ref mod);
                    regenRate *= mod;
                    __instance.m_staminaRegenTimer -= dt;
                    float regenMult = Mathf.Lerp(0.3f, 0.9f, swimSkillFactor);
                    regenRate *= regenMult;
                    if (__instance.m_stamina < maxStamina && __instance.m_staminaRegenTimer <= 0f)
                    {
                        __instance.m_stamina = Mathf.Min(maxStamina, __instance.m_stamina + regenRate * dt);
                    }
                    __instance.m_nview.GetZDO().Set("stamina", __instance.m_stamina);
                    Plugin._RestInWater = true;
                }
                else if (targetVel.magnitude <= 0.1f && Plugin._IsDiving && __instance.m_swimDepth > 2.2f 
                    && !Plugin._RestInWater && !__instance.GetSEMan().HaveStatusEffect("vds_oxygenbuble"))
                {
                    __instance.UseStamina(dt * 1.5f);
                    Plugin._RestInWater = false;
                }

                if (targetVel.magnitude > 0.1f)
                {
                    // Moving drains stamina at a rate interpolated between the min-skill and
                    // max-skill values by swim skill. For example, min 5, max 2 and factor 0.5
                    // give 3.5 per second, tripled to 10.5 while the local player holds sprint.
                    float swimStaminaDrainAmount = Mathf.Lerp(__instance.m_swimStaminaDrainMinSkill, __instance.m_swimStaminaDrainMaxSkill, swimSkillFactor);
                    if (isLocalPlayer && Plugin._SprintKeyHeld)
                    {
                        swimStaminaDrainAmount *= 3f;
                    }
                    __instance.UseStamina(dt * swimStaminaDrainAmount);
                    __instance.m_swimSkillImproveTimer += dt;
                    // Each full second of movement raises swim skill once and resets the timer.
                    if (__instance.m_swimSkillImproveTimer > 1f)
                    {
                        __instance.m_swimSkillImproveTimer = 0f;
                        __instance.RaiseSkill(Skills.SkillType.Swim, 1f);
                    }
                    Plugin._RestInWater = false;
                }
                // With stamina left the method ends here, so only an empty bar leads to drowning.
                if (__instance.HaveStamina())
                {
                    return false;
                }
                __instance.m_drownDamageTimer += dt;
                if (__instance.m_drownDamageTimer > 1f)
                {
                    __instance.m_drownDamageTimer = 0f;
                    // Drowning deals one twentieth of max health, rounded up, once per second. For
                    // example, 105 max health gives 6 damage.
                    float damage = Mathf.Ceil(__instance.GetMaxHealth() / 20f);
                    HitData hitData = new HitData();
                    hitData.m_damage.m_damage = damage;
                    hitData.m_point = __instance.GetCenterPoint();
                    hitData.m_dir = Vector3.down;
                    hitData.m_pushForce = 10f;
                    __instance.Damage(hitData);
                    Transform transform = __instance.transform;
                    Vector3 effectPosition = transform.position;
                    // The drown effect is placed at the player's water level height rather than at
                    // the body.
                    effectPosition.y = __instance.m_waterLevel;
                    __instance.m_drownEffects.Create(effectPosition, transform.rotation, null, 1f);
                }
                return false;
            }
        }

        [HarmonyPatch(typeof(Player), "Update")]
        public class PlayerUpdatePatch
        {
            /// <summary>
            /// Reads the keyboard and the global flags, so it only acts for the local player.
            /// </summary>
            public static void Prefix(Player __instance)
            {
                if (!Player.m_localPlayer || __instance != Player.m_localPlayer)
                    return;
                
                // While swimming without diving, the flag is cleared every frame, so it stays true
                // only if OnSwimming sets it again that tick.
                if (!Plugin._IsDiving && Player.m_localPlayer.IsSwimming())
                    Plugin._RestInWater = false;
                if (Input.GetKeyDown(Plugin._diveHotkey.Value))
                {
                    // The dive hotkey only turns diving on; this method never sets it back to
                    // false.
                    Plugin._IsDiving = true;
                    Plugin._RestInWater = false;
                }
                // Any movement key or the dive hotkey pressed this frame ends the rest.
                if (Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.D) ||
                    (Input.GetKeyDown(KeyCode.A) || Input.GetKeyDown(Plugin._diveHotkey.Value)))
                {
                    Plugin._RestInWater = false;
                }

                if (Plugin._IsSwimming != Player.m_localPlayer.IsSwimming())
                    Plugin._IsSwimming = Player.m_localPlayer.IsSwimming();

                // The ascend hotkey raises the dive target by one unit per press and stops at 1.5.
                // For example, depth 2.2 becomes 1.5 after one press instead of 1.2.
                if (Plugin._IsDiving && Plugin._IsSwimming)
                {
                    Plugin._LastActivity = "diving";

                    Plugin._CameFromDiving = true;

                    if (Input.GetKeyDown(Plugin._ascendHotkey.Value))
                    {
                        //No stamina for this
                        __instance.SetMoveDir(__instance.transform.forward);
                        __instance.m_swimDepth--;
                        if (__instance.m_swimDepth < 1.5f)
                        {
                            __instance.m_swimDepth = 1.5f;
                            return;
                        }
                    }
                }
                else
                {
                    // When not diving, the last activity switches to swimming on the frame a
                    // movement key or the dive key is pressed.
                    if (Player.m_localPlayer.IsSwimming())
                    {
                        if ((Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.A) || Input.GetKey(Plugin._diveHotkey.Value))
                             &&
                            (Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.D) ||
                           (Input.GetKeyDown(KeyCode.A) || Input.GetKeyDown(Plugin._diveHotkey.Value))))
                        {
                            Plugin._CameFromDiving = false;
                            Plugin._LastActivity = "swimming";
                        }
                    }
                }
            }
        }
    }
}
