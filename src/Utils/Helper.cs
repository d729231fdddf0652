/*
 * Small shared helpers: a truncating float formatter, an environment gate for the dive features,
 * insert-or-replace registration for prefabs, items and recipes, and readiness checks.
 */
using System;
using UnityEngine;


namespace VikingsDoSwim.Utils
{
    public static class Helper
    {
        /// <summary>
        /// Cuts digits toward zero instead of rounding: 1.2399 with 2 digits gives 123.99,
        /// truncated to 123, which is 1.23. Likewise -1.239 gives -1.23.
        /// </summary>
        public static float tFloat(this float value, int digits)
        {
            var multiplier = Math.Pow(10, digits);
            return (float)Math.Truncate(multiplier * value) / (float)multiplier;
        }

        /// <summary>
        /// Compares against the name the camera patch copies from EnvMan, so it turns dive and
        /// camera logic off only in that one environment.
        /// </summary>
        public static bool IsEnvAllowed()
        {
            if (Plugin._EnvName == "SunkenCrypt")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Matches by prefab name and its stable hash. With overWrite false an existing prefab is
        /// kept, and otherwise it is removed from both the list and the lookup so the Add calls
        /// cannot hit a duplicate key.
        /// </summary>
        public static void AddClonedObject(this ZNetScene zNetScene, GameObject gameObject, bool overWrite = true)
        {
            if (zNetScene.GetPrefab(gameObject.name) is { } prefab && prefab != null)
            {
                if (!overWrite) return;
                zNetScene.m_prefabs.Remove(prefab);
                zNetScene.m_namedPrefabs.Remove(gameObject.name.GetStableHashCode());
            }

            zNetScene.m_prefabs.Add(gameObject);
            zNetScene.m_namedPrefabs.Add(gameObject.name.GetStableHashCode(), gameObject);
        }

        public static void AddClonedObject(this ObjectDB objectDB, GameObject gameObject, bool overWrite = true)
        {
            if (objectDB.GetItemPrefab(gameObject.name) is { } prefab && prefab != null)
            {
                if (!overWrite) return;
                objectDB.m_items.Remove(prefab);
                objectDB.m_itemByHash.Remove(gameObject.name.GetStableHashCode());
            }

            objectDB.m_items.Add(gameObject);
            objectDB.m_itemByHash.Add(gameObject.name.GetStableHashCode(), gameObject);
        }

        public static void AddRecipe(this ObjectDB objectDB, Recipe recipe, bool overWrite = true)
        {
            if (objectDB.GetRecipe(recipe.m_item.m_itemData) is { } rpe && rpe != null)
            {
                if (!overWrite) return;
                objectDB.m_recipes.Remove(rpe);
            }

            objectDB.m_recipes.Add(recipe);
        }

        /// <summary>
        /// Ready only once the database has items and a known prefab resolves.
        /// </summary>
        public static bool ObjectDBAwake()
        {
            return ObjectDB.instance && ObjectDB.instance.m_items.Count != 0 &&
                   ObjectDB.instance.GetItemPrefab("Wood");
        }

        public static bool ZNetSceneAwake()
        {
            return ZNetScene.instance && ZNetScene.instance.m_prefabs.Count != 0 &&
                   ZNetScene.instance.GetPrefab("piece_workbench");
        }
    }
}
