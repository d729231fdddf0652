/*
 * Registers the crown prefab loaded by PrefabSetup with the item database and the prefab scene,
 * gives it an oxygen-bubble equip effect, and builds its workbench recipe from the ConfigSetup
 * entries. The ObjectDB patches call RegisterToObjectDB and then RegisterRecipeToObjectDB, and the
 * ZNetScene patch calls RegisterToZNetScene. The recipe step needs both databases awake, because
 * it looks up the workbench in ZNetScene and the ingredient items in ObjectDB.
 */
using System;
using UnityEngine;
using VikingsDoSwim.Utils;

namespace VikingsDoSwim.Functions
{
    /// <summary>
    /// Item setup registers the added items from bundle to the game
    /// </summary>
    public static class ItemSetup
    {
        /// <summary>
        /// These are read through on each access, so they return the current singleton rather than
        /// one captured at load.
        /// </summary>
        private static ZNetScene _zNetScene => ZNetScene.instance;
        private static ObjectDB _objectDB => ObjectDB.instance;

        public static void RegisterToObjectDB()
        {
            if (!Helper.ObjectDBAwake())
                return;

            Helper.AddClonedObject(_objectDB, PrefabSetup._diveCrown, true);

            // Each call creates a fresh status effect and replaces the item's equip effect with
            // it. The item's own icon becomes the buff icon. RegisterStatusEffects then skips
            // adding it if an effect with the same name hash is already listed.
            var se_oxygenbuble = ScriptableObject.CreateInstance<SE_OxygenBuble>();
            var itemDrop = PrefabSetup._diveCrown.GetComponent<ItemDrop>();
            se_oxygenbuble.m_icon = itemDrop.m_itemData.GetIcon();
            itemDrop.m_itemData.m_shared.m_equipStatusEffect = se_oxygenbuble;
            RegisterStatusEffects(itemDrop.m_itemData.m_shared.m_equipStatusEffect);
                        
        }

        public static void RegisterToZNetScene()
        {
            if (!Helper.ZNetSceneAwake())
                return;

            Helper.AddClonedObject(_zNetScene, PrefabSetup._diveCrown, true);
        }
        public static void RegisterRecipeToObjectDB()
        {
            if (!Helper.ObjectDBAwake())
                return;
            if (!Helper.ZNetSceneAwake())
                return;
            Recipe _diveCrownRecipe = ScriptableObject.CreateInstance<Recipe>();
            _diveCrownRecipe.name = "Recipe_VDS_AtlantianCrown";
            _diveCrownRecipe.m_item = PrefabSetup._diveCrown.GetComponent<ItemDrop>();
            _diveCrownRecipe.m_amount = 1;
            // The enable flag is read only when the recipe is built, so a config change takes
            // effect at the next ObjectDB awake or copy.
            _diveCrownRecipe.m_enabled = ConfigSetup._crownEnable.Value;
            _diveCrownRecipe.m_qualityResultAmountMultiplier = 1f;
            // The item is crafted at the workbench prefab taken from ZNetScene, and the same
            // station repairs it, at station level 1 or higher.
            _diveCrownRecipe.m_craftingStation = _zNetScene.GetPrefab("piece_workbench").GetComponent<CraftingStation>();
            _diveCrownRecipe.m_repairStation = _diveCrownRecipe.m_craftingStation;
            _diveCrownRecipe.m_minStationLevel = 1;
            _diveCrownRecipe.m_requireOnlyOneIngredient = false;


            // Each config string splits on colons and spaces with empty parts dropped, so "Ruby:1"
            // gives ["Ruby", "1"]. Index 0 is the ObjectDB prefab name and index 1 goes to
            // int.Parse. A value with fewer than two parts throws IndexOutOfRangeException, and a
            // non-numeric amount makes int.Parse throw.
            string[] _mat1 = ConfigSetup._crownMat1.Value.Split(new char[] { ':', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string[] _mat2 = ConfigSetup._crownMat2.Value.Split(new char[] { ':', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string[] _mat3 = ConfigSetup._crownMat3.Value.Split(new char[] { ':', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string[] _mat4 = ConfigSetup._crownMat4.Value.Split(new char[] { ':', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // There are four requirements in config order, all recoverable. Only the fourth sets
            // m_amountPerLevel to 1, so its count rises with quality level while the others stay
            // fixed.
            _diveCrownRecipe.m_resources = new Piece.Requirement[]
            {
                new Piece.Requirement
                {
                    m_resItem = _objectDB.GetItemPrefab(_mat1[0]).GetComponent<ItemDrop>(),
                    m_amount = int.Parse(_mat1[1]),
                    m_extraAmountOnlyOneIngredient = 0,
                    m_amountPerLevel = 0,
                    m_recover = true
                },
                new Piece.Requirement
                {
                    m_resItem = _objectDB.GetItemPrefab(_mat2[0]).GetComponent<ItemDrop>(),
                    m_amount = int.Parse(_mat2[1]),
                    m_extraAmountOnlyOneIngredient = 0,
                    m_amountPerLevel = 0,
                    m_recover = true
                },
                new Piece.Requirement
                {
                    m_resItem = _objectDB.GetItemPrefab(_mat3[0]).GetComponent<ItemDrop>(),
                    m_amount = int.Parse(_mat3[1]),
                    m_extraAmountOnlyOneIngredient = 0,
                    m_amountPerLevel = 0,
                    m_recover = true
                },
                new Piece.Requirement
                {
                    m_resItem = _objectDB.GetItemPrefab(_mat4[0]).GetComponent<ItemDrop>(),
                    m_amount = int.Parse(_mat4[1]),
                    m_extraAmountOnlyOneIngredient = 0,
                    m_amountPerLevel = 1,
                    m_recover = true
                }
            };
            Helper.AddRecipe(_objectDB, _diveCrownRecipe, true);
        }
        private static void RegisterStatusEffects(StatusEffect statusEffect)
        {
            // The lookup uses the stable hash of the effect's name, which SE_OxygenBuble.Awake
            // sets to "vds_oxygenbuble". This stops repeated ObjectDB awakes or copies from
            // listing the effect twice.
            if (statusEffect != null && !_objectDB.GetStatusEffect(statusEffect.name.GetStableHashCode()))
            {
                _objectDB.m_StatusEffects.Add(statusEffect);
            }
        }
    }
}
