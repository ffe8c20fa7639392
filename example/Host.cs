// The host's part: loads the plug-in as the BepInEx mod loader would, and builds a player and a
// camera and runs camera frames as the game would.
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public static class Host
{
    public static Player LocalPlayer;
    public static GameObject CameraObject;
    public static DepthOfField Dof;
    public static CameraEffects Effects;
    public static GameCamera Game;
    private static bool _started;

    /// <summary>Like the mod loader: the [BepInPlugin] type goes on a new GameObject, once.</summary>
    public static void Start()
    {
        if (_started)
            return;
        _started = true;
        var plugin = Assembly.Load("DalsaLia").GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
        new GameObject("BepInEx_Manager").AddComponent(plugin);
    }

    /// <summary>Like the game: a player at the origin and a camera object looking along +z.</summary>
    public static void Build()
    {
        Physics.Spheres.Clear();
        LocalPlayer = Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
        CameraObject = new GameObject("Main Camera");
        CameraObject.AddComponent<Camera>();
        Dof = CameraObject.AddComponent<DepthOfField>();
        Effects = CameraObject.AddComponent<CameraEffects>();
        Game = CameraObject.AddComponent<GameCamera>();
        Effects.SetDof(true);
    }

    /// <summary>One game frame: the camera is placed, the focus updated and the frame rendered.</summary>
    public static void Frame(float dt)
    {
        Time.frameCount++;
        Time.unscaledDeltaTime = dt;
        Time.unscaledTime += dt;
        Graphics.Blits.Clear();
        Game.GetCameraPosition(dt, out var pos, out var rot);
        CameraObject.transform.position = pos;
        CameraObject.transform.rotation = rot;
        CameraObject.SendMessage("UpdateDOF");
        CameraObject.GetComponent<Camera>().Render();
    }

    /// <summary>The camera's distance from the player's eye.</summary>
    public static float Distance => Vector3.Distance(CameraObject.transform.position, LocalPlayer.GetCenterPoint());
}
