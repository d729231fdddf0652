/*
 * After ZNetScene wakes, this registers the crown prefab through ItemSetup.RegisterToZNetScene.
 */
using HarmonyLib;
using VikingsDoSwim.Functions;

namespace VikingsDoSwim.Patches
{
    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    public class ZNetScenePatch
    {
        public static void Postfix()
        {
            ItemSetup.RegisterToZNetScene();
        }
    }
}
