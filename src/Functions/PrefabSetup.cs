/*
 * Loads the asset bundle embedded in this assembly's resources and pulls the crown prefab into
 * static fields that ItemSetup later registers. Init must run before any ItemSetup call, since
 * those calls read _diveCrown.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace VikingsDoSwim.Functions
{
    /// <summary>
    /// Prefab setup for lodaing asset bundle for unity
    /// also registering new prefabs from bundle
    /// </summary>
    public static class PrefabSetup
    {
        //BUNDLE
        public static AssetBundle _vdsBundle;

        //BUNDLE OBJECTS
        public static GameObject _diveCrown;

        public static void Init()
        {
            _vdsBundle = GetAssetBundleFromResources("vdsbundle");
            //ASSETS
            _diveCrown = _vdsBundle.LoadAsset<GameObject>("VDS_AtlantianCrown");
        }

        private static AssetBundle GetAssetBundleFromResources(string filename)
        {
            var execAssembly = Assembly.GetExecutingAssembly();
            // Single throws unless exactly one resource name ends with the filename, so a missing
            // or duplicated bundle fails here.
            var resourceName = execAssembly.GetManifestResourceNames().Single(str => str.EndsWith(filename));

            using (var stream = execAssembly.GetManifestResourceStream(resourceName))
            {
                return AssetBundle.LoadFromStream(stream);
            }
        }
    }
}
