/*
 * Binds the crown recipe's enable switch and four ingredient entries through
 * Plugin._Instance.config, grouped under a section titled by the localized crown name, so Init
 * needs Localization.instance to exist. ItemSetup.RegisterRecipeToObjectDB reads these entries
 * when it builds the recipe.
 */
using BepInEx;
using BepInEx.Configuration;
namespace VikingsDoSwim.Functions
{
    public static class ConfigSetup
    {
        public static ConfigEntry<bool> _crownEnable;
        public static ConfigEntry<string> _crownMat1;
        public static ConfigEntry<string> _crownMat2;
        public static ConfigEntry<string> _crownMat3;
        public static ConfigEntry<string> _crownMat4;

        public static void Init()
        {
            string recipeSection = Localization.instance.Localize("$vds_atlantian_crown").Trim();

            _crownEnable = Plugin._Instance.config(recipeSection, "Recipe", true, new ConfigDescription("Enable/Disables recipe. (Needs logout)"));
            // Each material value is read later as a name and an amount. Spaces also split it, so
            // "Silver : 10" yields the same two parts as "Silver:10".
            _crownMat1 = Plugin._Instance.config(recipeSection, "Required Material 1", "Ruby:1", new ConfigDescription("Item name : amount (Needs logout)"));
            _crownMat2 = Plugin._Instance.config(recipeSection, "Required Material 2", "Silver:10", new ConfigDescription("Item name : amount (Needs logout)"));
            _crownMat3 = Plugin._Instance.config(recipeSection, "Required Material 3", "Iron:10", new ConfigDescription("Item name : amount (Needs logout)"));
            _crownMat4 = Plugin._Instance.config(recipeSection, "Required Material 4", "Bronze:10", new ConfigDescription("Item name : amount (Needs logout)"));

        }
    }
}
