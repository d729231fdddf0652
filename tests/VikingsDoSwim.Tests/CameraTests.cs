/*
 * Checks the plug-in's underwater effects on a world built fresh by Loaded.NewWorld. After
 * Loaded.Dive the camera is below the water with a shorter maximum distance, darker fog at the
 * configured minimum density and depth of field on, and looking up for 300 frames restores each of
 * these. The plug-in's config entries and RenderSettings are static, so a test that changes a
 * config entry puts it back in finally.
 */
using Host;
using UnityEngine;
using UnityEngine.PostProcessing;
using Xunit;

namespace VikingsDoSwim.Tests;

public class CameraTests
{
    [Fact]
    public void DivingDeepTakesTheCameraUnderWithDarkerFogAndSurfacingGivesItAllBack()
    {
        World world = Loaded.NewWorld();
        // Read before diving so that the asserts after surfacing compare against the fog the world
        // started with.
        Color environmentFog = RenderSettings.fogColor;
        // The same model object is held, so each check reads what the plug-in last wrote to it.
        DepthOfFieldModel depthOfField = CameraEffects.m_instance.m_postProcessing.profile.depthOfField;
        Loaded.Dive(world, 150);

        Assert.True(world.Camera.transform.position.y < World.WaterHeight);
        Assert.Equal(4f, world.Camera.m_maxDistance);
        Assert.True(RenderSettings.fogColor.g < environmentFog.g);
        Assert.Equal(Plugin._minFogDensity.Value, RenderSettings.fogDensity);
        Assert.True(depthOfField.enabled);
        world.Look = Loaded.LookUp;
        world.Frames(300);
        Assert.True(world.Camera.transform.position.y > World.WaterHeight);
        Assert.Equal(6f, world.Camera.m_maxDistance);
        Assert.Equal(environmentFog, RenderSettings.fogColor);
        // 0.01 is the fogDensityDay that World gives its EnvMan, so the density returns to the
        // environment's own value.
        Assert.Equal(0.01f, RenderSettings.fogDensity);
        Assert.False(depthOfField.enabled);
    }

    [Fact]
    public void WithBrightnessFactorZeroTheFogDeepDownKeepsTheEnvironmentsColour()
    {
        World world = Loaded.NewWorld();
        Color environmentFog = RenderSettings.fogColor;
        float factor = Plugin._colorBrightnessFactor.Value;
        // Config values are shared by every test, so the factor is restored even if the dive
        // throws.
        Plugin._colorBrightnessFactor.Value = 0f;
        try
        {
            Loaded.Dive(world, 150);
        }
        finally
        {
            Plugin._colorBrightnessFactor.Value = factor;
        }
        Assert.Equal(Plugin._minFogDensity.Value, RenderSettings.fogDensity);
        Assert.Equal(environmentFog, RenderSettings.fogColor);
    }

    [Fact]
    public void TheSurfaceTurnsOverOnceAtTheCamerasWaterLevelWhileTheCameraIsUnderAndBackAbove()
    {
        World world = Loaded.NewWorld();
        // Puts the water volume 0.5 above its surface mesh, which stays at WaterHeight, so the
        // asserts can tell the two heights apart.
        world.Water.transform.position = new Vector3(0f, World.WaterHeight + 0.5f, 0f);
        Transform surface = world.Water.m_waterSurface.transform;
        Loaded.Dive(world, 150);
        Assert.Equal(180f, surface.rotation.eulerAngles.y);
        world.Frame();
        // It still reads 180 after another frame: a half turn applied on every frame would bring
        // it back to 0 after two.
        Assert.Equal(180f, surface.rotation.eulerAngles.y);
        Assert.Equal(World.WaterHeight + 0.5f, surface.position.y);

        world.Look = Loaded.LookUp;
        world.Frames(300);
        Assert.Equal(0f, surface.rotation.eulerAngles.y);
        Assert.Equal(World.WaterHeight, surface.position.y);
    }

    [Fact]
    public void WithTheSettingsMenuOpenAndItsToggleOnDepthOfFieldStaysOn()
    {
        World world = Loaded.NewWorld();
        DepthOfFieldModel depthOfField = CameraEffects.m_instance.m_postProcessing.profile.depthOfField;
        world.ToggleSettings();
        try
        {
            depthOfField.enabled = false;
            world.Frame();
            Assert.True(depthOfField.enabled);
        }
        finally
        {
            // Closes the menu again so that later frames in other tests run without a Settings
            // update.
            world.ToggleSettings();
        }
    }
}
