/*
 * Reruns crown and recipe registration after ObjectDB wakes and after it copies another database,
 * then calls UpdateItemHashes. The order matters: the recipe looks up the crown prefab, and the
 * hash update comes after both additions.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using VikingsDoSwim.Functions;

namespace VikingsDoSwim.Patches
{
    [HarmonyPatch]
    public class ObjectDBPatch
    {
        [HarmonyPostfix, HarmonyPriority(700), HarmonyPatch(typeof(ObjectDB), "Awake")]
        public static void Awake_Postfix(ObjectDB __instance)
        {
            ItemSetup.RegisterToObjectDB();
            ItemSetup.RegisterRecipeToObjectDB();
            __instance.UpdateItemHashes();
        }

        [HarmonyPriority(700)]
        [HarmonyPostfix]
        [HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.CopyOtherDB))]
        public static void CopyOtherDB_Postfix(ObjectDB __instance)
        {
            ItemSetup.RegisterToObjectDB();
            ItemSetup.RegisterRecipeToObjectDB();
            __instance.UpdateItemHashes();
        }
    }
}
