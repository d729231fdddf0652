/*
 * Drives the player frame by frame in water to test diving, ascending, sprinting, stamina and
 * drowning, each test in a fresh World. Loaded.Dive presses the dive key and points look and move
 * down and forward, leaving the key held for the caller to release.
 */
using Host;
using UnityEngine;
using Xunit;

namespace VikingsDoSwim.Tests;

public class SwimTests
{
    [Fact]
    public void HoldingDiveLookingDownDivesAlongTheLookAndLookingUpComesBack()
    {
        World world = Loaded.NewWorld();
        Loaded.Dive(world, 100);
        world.Move = Vector3.forward;
        // The one extra frame with a flat forward move shows that the move direction follows the
        // look, not the input.
        world.Frame();

        Assert.True(world.Player.m_swimDepth > 2.2f);
        Assert.Equal(world.Look, world.Player.m_moveDir);
        world.Look = Loaded.LookUp;
        world.Frames(200);
        Assert.Equal(1.5f, world.Player.m_swimDepth);
    }

    [Fact]
    public void NoDivingInSunkenCryptTheAscendKeyRisesOneUnitAndOutOfWaterTheDepthResets()
    {
        World world = Loaded.NewWorld();
        world.EnvMan.m_currentEnv.m_name = "SunkenCrypt";
        // In an environment named SunkenCrypt the dive key has no effect, so depth stays at 1.5.
        Loaded.Dive(world, 100);
        Assert.Equal(1.5f, world.Player.m_swimDepth);

        world.EnvMan.m_currentEnv.m_name = "Meadows";
        // The dive key is still held from Dive, so after the environment changes these frames go
        // deeper.
        world.Frames(100);
        Input.Release(KeyCode.LeftAlt);
        float deep = world.Player.m_swimDepth;
        Input.Press(KeyCode.Space);
        world.Frame();
        Assert.Equal(deep - 1f, world.Player.m_swimDepth, 0.001f);

        Input.Press(KeyCode.LeftAlt);
        world.Frames(100);
        // Five units above the water the player is no longer swimming, and one frame resets the
        // depth.
        world.Player.transform.position = new Vector3(0f, World.WaterHeight + 5f, 0f);
        world.Frame();
        Assert.Equal(1.4f, world.Player.m_swimDepth);
    }

    [Fact]
    public void SprintDoublesTheSwimmingSpeedWhileStaminaLasts()
    {
        World world = Loaded.NewWorld();
        world.Move = Vector3.forward;
        world.Frames(100);
        float plain = world.Player.m_body.velocity.z;

        Input.Press(KeyCode.LeftShift);
        world.Frames(100);
        // Speeds are compared as ratios to the unsprinted speed, with a 5% margin either way.
        Assert.InRange(world.Player.m_body.velocity.z / plain, 1.95f, 2.05f);
        world.Player.m_stamina = 0f;
        world.Frames(100);
        Assert.InRange(world.Player.m_body.velocity.z / plain, 0.95f, 1.05f);
    }

    [Fact]
    public void FloatingStillRegainsStaminaMovingDrainsItAndStillDeepDrainsIt()
    {
        World world = Loaded.NewWorld();
        Player player = world.Player;
        player.m_stamina = 50f;
        world.Frames(50);
        Assert.True(player.m_stamina > 50f);

        float before = player.m_stamina;
        world.Move = Vector3.forward;
        world.Frames(50);
        // Over 50 frames, moving forward costs 5 stamina, while floating still below the surface
        // costs 1.5.
        Assert.Equal(before - 5f, player.m_stamina, 0.01f);

        Loaded.Dive(world, 100);
        Input.Release(KeyCode.LeftAlt);
        world.Move = Vector3.zero;
        before = player.m_stamina;
        world.Frames(50);
        Assert.Equal(before - 1.5f, player.m_stamina, 0.01f);
    }

    [Fact]
    public void WithoutStaminaTheSwimmerDrownsEachSecondByMaxHealthOverTwentyRoundedUp()
    {
        World world = Loaded.NewWorld();
        world.Move = Vector3.forward;
        world.Player.m_stamina = 0f;
        world.Frames(60);
        Assert.Equal(118f, world.Player.m_currentHealth);
        world.Frames(50);
        Assert.Equal(111f, world.Player.m_currentHealth);
    }
}
