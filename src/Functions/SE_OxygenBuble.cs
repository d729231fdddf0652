/*
 * The crown carries this status effect as its equip effect. Its internal name is the key
 * PlayerPatch checks to let a deep diver regain stamina, and on setup it attaches the staff shield
 * visual to the wearer.
 */
using UnityEngine;

namespace VikingsDoSwim.Functions
{
    public class SE_OxygenBuble : StatusEffect
    {
        public void Awake()
        {
            m_name = "Oxygen Bubble";
            name = "vds_oxygenbuble";
            m_tooltip = "";
        }
        public override void Setup(Character character)
        {
            m_startEffects = new EffectList
            {
                m_effectPrefabs = new EffectList.EffectData[]
                {
                    new EffectList.EffectData
                    {
                        m_prefab = ZNetScene.instance.GetPrefab("vfx_StaffShield"),
                        m_enabled = true,
                        m_variant = -1,
                        m_attach = true,
                        m_scale = true
                    }
                }
            };
            base.Setup(character);
        }
    }
}
