// Stand-in for the game's characters (the game's assembly, publicized): the fields and methods that
// the plug-in's patches bind by name, with plain rules. A character is in water when the water level
// is above its feet, swims while m_swimTimer < 0.5, and is on ground for 0.2 s after it touched it.
// It never turns by itself: the host sets where it looks and moves.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Character : MonoBehaviour
{
    public float m_swimDepth = 2f;
    public float m_swimSpeed = 2f;
    public float m_swimTurnSpeed = 100f;
    public float m_swimAcceleration = 0.05f;
    public float m_health = 25f;
    public float m_currentHealth;
    public float m_waterLevel = -10000f;
    public float m_swimTimer = 999f;
    public float m_lastGroundTouch = 999f;
    public float m_maxAirAltitude = -10000f;
    public float m_currentTurnVel;
    public float m_currentTurnVelChange;
    public Vector3 m_lookDir = Vector3.forward;
    public Vector3 m_moveDir;
    public Vector3 m_currentVel;
    public Vector3 m_lastGroundNormal = Vector3.up;
    public Action<Vector3> m_onLand;
    public Rigidbody m_body;
    public ZNetView m_nview;
    public ZSyncAnimation m_zanim;
    public SEMan m_seman;

    public virtual void Awake()
    {
        m_currentHealth = m_health;
        m_body = GetComponent<Rigidbody>();
        m_nview = GetComponent<ZNetView>();
        m_zanim = GetComponent<ZSyncAnimation>();
        m_seman = new SEMan(this);
    }

    public void CustomFixedUpdate(float fixedDeltaTime)
    {
        m_swimTimer += fixedDeltaTime;
        if (InWater()) m_swimTimer = 0f;
        UpdateMotion(fixedDeltaTime);
    }

    public void UpdateMotion(float dt)
    {
        m_lastGroundTouch += dt;
        if (IsSwimming()) UpdateSwimming(dt);
    }

    public void UpdateSwimming(float dt) => OnSwimming(m_moveDir * m_swimSpeed, dt);

    public virtual void OnSwimming(Vector3 targetVel, float dt)
    {
    }

    public bool IsPlayer() => this is Player;
    public bool InWater() => m_waterLevel > transform.position.y;
    public bool IsSwimming() => m_swimTimer < 0.5f;
    public bool IsOnGround() => m_lastGroundTouch < 0.2f;
    public void SetMoveDir(Vector3 dir) => m_moveDir = dir;
    public float GetAttackSpeedFactorMovement() => 1f;
    public bool InMinorAction() => false;
    public bool AlwaysRotateCamera() => false;
    public float UpdateRotation(float turnSpeed, float dt, bool smooth) => 0f;
    public SEMan GetSEMan() => m_seman;
    public float GetMaxHealth() => m_health;
    public Vector3 GetCenterPoint() => transform.position + Vector3.up;
    /// <summary>
    /// Takes the raw amount off the health at once. The game's Character.Damage sends the hit over
    /// the network to the character's owner, which applies it.
    /// </summary>
    public void Damage(HitData hit) => m_currentHealth -= hit.m_damage.m_damage;

    public void AddNoise(float range)
    {
    }

    public void AddPushbackForce(ref Vector3 velocity)
    {
    }

    public void UpdateEyeRotation()
    {
    }
}

public class Player : Character
{
    public static Player m_localPlayer;

    public Skills m_skills;
    public float m_stamina = 100f;
    public float m_maxStamina = 100f;
    public float m_staminaRegen = 6f;
    public float m_staminaRegenTimeMultiplier = 1f;
    public float m_staminaRegenTimer;
    public float m_swimStaminaDrainMinSkill;
    public float m_swimStaminaDrainMaxSkill;
    public float m_swimSkillImproveTimer;
    public float m_drownDamageTimer;
    public EffectList m_drownEffects = new EffectList();

    public override void Awake()
    {
        base.Awake();
        m_skills = GetComponent<Skills>();
    }

    public void Update()
    {
    }

    /// <summary>
    /// Only calls the base, which is empty, so swimming here costs no stamina and trains no skill.
    /// The game's Player.OnSwimming uses stamina and raises the swim skill as the player swims.
    /// </summary>
    public override void OnSwimming(Vector3 targetVel, float dt) => base.OnSwimming(targetVel, dt);

    public float GetMaxStamina() => m_maxStamina;
    public bool HaveStamina(float amount = 0f) => m_stamina > amount;
    public void UseStamina(float v) => m_stamina = Mathf.Max(0f, m_stamina - v);
    public void RaiseSkill(Skills.SkillType skill, float value = 1f) => m_skills.RaiseSkill(skill, value);

    /// <summary>Shows a message on the screen: here, a line on the console.</summary>
    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null) =>
        Console.WriteLine($"[{type}] {msg}");
}

public class MessageHud
{
    public enum MessageType
    {
        TopLeft
    }
}

public class HitData
{
    public DamageTypes m_damage;
    public Vector3 m_point;
    public Vector3 m_dir;
    public float m_pushForce;

    public struct DamageTypes
    {
        public float m_damage;
    }
}

public class SEMan
{
    private readonly Character m_character;
    private readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public SEMan(Character character)
    {
        m_character = character;
    }

    public StatusEffect AddStatusEffect(StatusEffect statusEffect)
    {
        // The same effect can be added twice here. The game's SEMan.AddStatusEffect adds nothing
        // when an effect of that name is already present.
        m_statusEffects.Add(statusEffect);
        statusEffect.Setup(m_character);
        return statusEffect;
    }

    public bool HaveStatusEffect(string name) => m_statusEffects.Exists(statusEffect => statusEffect.name == name);

    /// <summary>
    /// Empty, so the speed passed in comes back unchanged. In the game, active status effects can
    /// change it.
    /// </summary>
    public void ApplyStatusEffectSpeedMods(ref float speed)
    {
    }

    public void ModifyStaminaRegen(ref float staminaMultiplier)
    {
    }
}

public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public string m_tooltip = "";
    public Sprite m_icon;
    public EffectList m_startEffects = new EffectList();

    public virtual void Setup(Character character)
    {
    }
}

/// <summary>Visual and sound effects: nothing is drawn or played here.</summary>
public class EffectList
{
    public EffectData[] m_effectPrefabs = new EffectData[0];

    public void Create(Vector3 basePos, Quaternion baseRot, Transform baseParent, float scale)
    {
    }

    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled;
        public int m_variant;
        public bool m_attach;
        public bool m_scale;
    }
}

/// <summary>The network view: its ZDO keeps nothing, as nothing is sent.</summary>
public class ZNetView : MonoBehaviour
{
    private readonly ZDO m_zdo = new ZDO();

    public ZDO GetZDO() => m_zdo;
}

public class ZDO
{
    public void Set(string name, float value)
    {
    }
}

/// <summary>The animator: values set here drive no animation.</summary>
public class ZSyncAnimation : MonoBehaviour
{
    public static int GetHash(string name) => name.GetStableHashCode();

    public void SetFloat(int hash, float value)
    {
    }

    public void SetBool(int hash, bool value)
    {
    }
}
