/*
 * Covers the Atlantian Crown: its prefab registration, the recipe built from config, and the
 * Oxygen Bubble it grants when equipped. It also covers how config changes and an ObjectDB without
 * the expected items affect registration.
 */
using Host;
using UnityEngine;
using VikingsDoSwim.Functions;
using Xunit;

namespace VikingsDoSwim.Tests;

public class CrownTests
{
    [Fact]
    public void TheCrownAndItsRecipeAreRegisteredAndItsBubbleLetsADiverRegainStaminaDeepDown()
    {
        World world = Loaded.NewWorld();
        Assert.NotNull(world.ObjectDB.GetItemPrefab("VDS_AtlantianCrown"));
        Assert.NotNull(world.ZNetScene.GetPrefab("VDS_AtlantianCrown"));
        // The expected text gives the recipe's output, station, materials read from config, and
        // enabled state.
        Assert.Equal("recipe Recipe_VDS_AtlantianCrown: VDS_AtlantianCrown x1 at piece_workbench, " +
                     "from Ruby 1, Silver 10, Iron 10, Bronze 10 (enabled)", world.Recipes());

        StatusEffect bubble = world.Equip();
        Assert.Equal("Oxygen Bubble", bubble.m_name);
        Assert.Equal("vfx_StaffShield", bubble.m_startEffects.m_effectPrefabs[0].m_prefab.name);
        // After the dive the key is let go and movement stopped, so any stamina gained comes from
        // floating still underwater inside the bubble.
        Loaded.Dive(world, 100);
        Input.Release(KeyCode.LeftAlt);
        world.Move = Vector3.zero;
        world.Player.m_stamina = 50f;
        world.Frames(50);
        Assert.True(world.Player.m_stamina > 50f);
    }

    [Fact]
    public void MaterialsParseWithASpaceRecipeOffDisablesItAndAnObjectDBWithoutWoodGetsNothing()
    {
        // Reading the field runs Loaded's static constructor, which starts the plug-in before its
        // config entries are touched.
        _ = Loaded.ConfigFile;
        ConfigSetup._crownMat1.Value = "Ruby 1";
        ConfigSetup._crownEnable.Value = false;
        try
        {
            Assert.EndsWith("from Ruby 1, Silver 10, Iron 10, Bronze 10 (disabled)", Loaded.NewWorld().Recipes());
        }
        finally
        {
            ConfigSetup._crownMat1.Value = "Ruby:1";
            ConfigSetup._crownEnable.Value = true;
        }

        // The ObjectDB stays inactive while its item list gets only a Ruby, so whatever runs on
        // activation finds no Wood and adds neither the crown nor a recipe.
        var gameObject = new GameObject("_ObjectDB");
        gameObject.SetActive(false);
        var objectDB = gameObject.AddComponent<ObjectDB>();
        objectDB.m_items.Add(new GameObject("Ruby").AddComponent<ItemDrop>().gameObject);
        gameObject.SetActive(true);
        Assert.Null(objectDB.GetItemPrefab("VDS_AtlantianCrown"));
        Assert.Empty(objectDB.m_recipes);
    }
}
