using System;
using System.Linq;
using System.Reflection;
using DalsaLia;
using HarmonyLib;
using UnityEngine;
using Xunit;

// Harmony patches, settings and engine state are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
    private const float Dt = 1f / 30f;
    // 1.5 m behind the player, between the eye and the camera at 4 m.
    private static readonly (Vector3, float) Rock = (new Vector3(0f, 0f, -2f), 0.5f);
    // 9 m ahead of the camera at 4 m behind the player.
    private static readonly (Vector3, float) Wall = (new Vector3(0f, 0f, 6f), 1f);

    public JobTests()
    {
        Host.Start();
        ModConfig.SmoothZoomEnabled.Value = true;
        ModConfig.CollisionAutoZoomEnabled.Value = true;
        ModConfig.DofEnabled.Value = true;
        ModConfig.DofQuality.Value = ModConfig.DofMode.LensBlur;
        ModConfig.WideLensEnabled.Value = false;
        Host.Build();
    }

    private static int[] Passes() => Graphics.Blits.Select(b => b.pass).ToArray();
    private static float Float(string name) => Graphics.Blits[0].material.GetFloat(Shader.PropertyToID(name));
    private static float Focal => Host.Dof.focalLength;

    [Fact]
    public void StartBindsTheSettingsAndPatchesAllFiveTargets()
    {
        Assert.All(typeof(ModConfig).GetFields(BindingFlags.Static | BindingFlags.NonPublic), f => Assert.NotNull(f.GetValue(null)));
        Assert.Equal(
            new[] { "CameraEffects.Awake", "CameraEffects.SetDof", "CameraEffects.UpdateDOF", "GameCamera.CollideRay2", "GameCamera.GetCameraPosition" },
            Harmony.GetAllPatchedMethods().Select(m => $"{m.DeclaringType.Name}.{m.Name}").OrderBy(n => n));
    }

    [Fact]
    public void SmoothZoomEasesTowardTheRequestAndKeepsTheGamesDistance()
    {
        Host.Frame(Dt);
        Host.Game.m_distance = 10f;
        Host.Frame(Dt);
        Assert.InRange(Host.Distance, 4.1f, 9.9f);
        Assert.Equal(10f, Host.Game.m_distance);
        for (var i = 0; i < 20; i++)
            Host.Frame(Dt);
        Assert.Equal(10f, Host.Distance, 0.001f);
    }

    [Fact]
    public void SmoothZoomRules()
    {
        void JumpsStraightToTheRequest(Action setUp)
        {
            Host.Build();
            Host.Frame(Dt);
            setUp();
            Host.Game.m_distance = 10f;
            Host.Frame(Dt);
            Assert.Equal(10f, Host.Distance, 0.001f);
        }
        JumpsStraightToTheRequest(() => Host.LocalPlayer.m_intro = true);
        JumpsStraightToTheRequest(() => Player.m_localPlayer = null);
        JumpsStraightToTheRequest(() => ModConfig.SmoothZoomEnabled.Value = false);
        // Turned back on, it starts from the real distance, not the one it left.
        ModConfig.SmoothZoomEnabled.Value = true;
        Host.Frame(Dt);
        Assert.Equal(10f, Host.Distance, 0.001f);

        Assert.Equal(10f, ZoomEngine.EaseToward(0f, 10f, 0.1f, 10f));
        Assert.Equal(10f, ZoomEngine.EaseToward(9.9985f, 10f, 0.001f, 10f));
    }

    [Fact]
    public void CollisionPullsInAtOnceThenEasesBackOutAndHandsBack()
    {
        ModConfig.SmoothZoomEnabled.Value = false;
        Physics.Spheres.Add(Rock);
        Host.Frame(Dt);
        Assert.Equal(1.5f, Host.Distance, 0.001f);
        Physics.Spheres.Clear();
        var last = Host.Distance;
        for (var i = 0; i < 20; i++)
        {
            Host.Frame(Dt);
            Assert.InRange(Host.Distance, last, 4f);
            Assert.True(i > 0 || Host.Distance < 3.9f);
            last = Host.Distance;
        }
        Assert.Equal(4f, Host.Distance, 0.001f);
        // Handed back: a new request is the game's at once.
        Host.Game.m_distance = 6f;
        Host.Frame(Dt);
        Assert.Equal(6f, Host.Distance, 0.001f);
    }

    [Fact]
    public void CollisionRules()
    {
        void ClearsAfter(Action between, float expected)
        {
            Host.Build();
            Physics.Spheres.Add(Rock);
            Host.Frame(Dt);
            Assert.Equal(1.5f, Host.Distance, 0.001f);
            Physics.Spheres.Clear();
            between();
            Host.Frame(Dt);
            Assert.Equal(expected, Host.Distance, 0.001f);
        }
        ClearsAfter(() => { }, 2.75f);
        // A gap of more than two frames starts over from the game's result.
        ClearsAfter(() => Time.frameCount += 2, 4f);
        // Turned off and on again, it starts over too.
        ClearsAfter(() =>
        {
            ModConfig.CollisionAutoZoomEnabled.Value = false;
            ModConfig.CollisionAutoZoomEnabled.Value = true;
        }, 4f);
        // Off, the game's end is untouched.
        ClearsAfter(() => ModConfig.CollisionAutoZoomEnabled.Value = false, 4f);
    }

    private static float Eased(float from, float to, float tau) =>
        MathF.Exp(MathF.Log(from) + (MathF.Log(to) - MathF.Log(from)) * (1f - MathF.Exp(-3f * Dt / tau)));

    [Fact]
    public void FocusJumpsFirstThenMovesInLogSpace()
    {
        ModConfig.DofQuality.Value = ModConfig.DofMode.Game;
        Physics.Spheres.Add(Wall);
        // After a pause the focus jumps.
        Host.Frame(1f);
        Assert.Equal(9f, Focal, 0.001f);
        Physics.Spheres.Clear();
        Host.Frame(Dt);
        Assert.Equal(Eased(9f, 100f, ModConfig.DofClearTime.Value), Focal, 0.001f);
        var from = Focal;
        Physics.Spheres.Add(Wall);
        Host.Frame(Dt);
        Assert.Equal(Eased(from, 9f, ModConfig.DofBlurInTime.Value), Focal, 0.001f);
    }

    [Fact]
    public void FocusRules()
    {
        ModConfig.DofQuality.Value = ModConfig.DofMode.Game;
        Host.Frame(1f);
        Assert.Equal(100f, Focal, 0.001f);
        // Off, the game's own update jumps.
        ModConfig.DofEnabled.Value = false;
        Physics.Spheres.Add(Wall);
        Host.Frame(Dt);
        Assert.Equal(9f, Focal, 0.001f);
        // Auto-focus off, or the game's depth of field off: the focal length stays.
        ModConfig.DofEnabled.Value = true;
        Physics.Spheres.Clear();
        Host.Effects.m_dofAutoFocus = false;
        Host.Frame(1f);
        Assert.Equal(9f, Focal, 0.001f);
        Host.Effects.m_dofAutoFocus = true;
        Host.Effects.SetDof(false);
        Host.Frame(1f);
        Assert.Equal(9f, Focal, 0.001f);
        // On a ship the target is at least the ship's near limit.
        Host.Effects.SetDof(true);
        Host.LocalPlayer.m_controlledShip = new GameObject().AddComponent<Ship>();
        Physics.Spheres.Add(Wall);
        Host.Frame(1f);
        Assert.Equal(Host.Effects.m_dofMinDistanceShip, Focal, 0.001f);
    }

    [Fact]
    public void LensBlurReplacesTheGamesDepthOfField()
    {
        Host.Frame(Dt);
        Assert.True(Host.CameraObject.GetComponent<LensEffect>().enabled);
        Assert.False(Host.Dof.enabled);
        Assert.Equal(new[] { 0, 1, 2, 3, 4 }, Passes());
        Assert.Equal(1f, Float("_WireKIn"));
        Host.Frame(Dt);
        Assert.Equal(1f - MathF.Exp(-3f * Dt / ModConfig.DofBlurInTime.Value), Float("_WireKIn"), 1e-5f);
        Assert.Equal(1f - MathF.Exp(-3f * Dt / ModConfig.DofClearTime.Value), Float("_WireKOut"), 1e-5f);
    }

    [Fact]
    public void LensRules()
    {
        var effect = Host.CameraObject.GetComponent<LensEffect>();
        // Settings changes refresh the running effect: the game's depth of field back, the wide lens alone.
        ModConfig.DofQuality.Value = ModConfig.DofMode.Game;
        Assert.False(effect.enabled);
        ModConfig.WideLensEnabled.Value = true;
        Host.Frame(Dt);
        Assert.True(Host.Dof.enabled);
        Assert.Equal(new[] { 5 }, Passes());
        Assert.Equal(ModConfig.WideLensBarrel.Value, Float("_WireBarrel"));
        ModConfig.DofQuality.Value = ModConfig.DofMode.LensBlur;
        Host.Frame(Dt);
        Assert.False(Host.Dof.enabled);
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, Passes());
        // On a ship the far blur is capped.
        Host.LocalPlayer.m_controlledShip = new GameObject().AddComponent<Ship>();
        Host.Frame(Dt);
        Assert.Equal(1f / Host.Effects.m_dofMinDistanceShip, Float("_WireFarCap"), 1e-6f);
        // The game turning its depth of field off turns the lens blur off and leaves its own off.
        ModConfig.WideLensEnabled.Value = false;
        Host.Effects.SetDof(false);
        Host.Frame(Dt);
        Assert.False(effect.enabled);
        Assert.False(Host.Dof.enabled);
        Assert.Empty(Passes());
    }
}
