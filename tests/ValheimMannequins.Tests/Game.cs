using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValheimMannequins.Tests;

/// <summary>
/// Starts the way the example host does: the game content and the plugin once per run, then for each
/// test a fresh local player with the starter gear aiming at a fresh mannequin from the hammer.
/// </summary>
internal static class Game
{
    /// <summary>
    /// The plugin loads once per run. Each test repeats only the per-test reset below.
    /// </summary>
    private static bool _loaded;

    public static Mannequin Figure { get; private set; }

    public static Player Player => Player.m_localPlayer;

    public static Mannequin Fresh(int defaultPose = 0)
    {
        if (!_loaded)
        {
            // The config folder is deleted before the first load so the plugin writes a default
            // config. The load test reads that file back.
            if (Directory.Exists(Paths.ConfigPath))
                Directory.Delete(Paths.ConfigPath, true);
            Host.Load();
            _loaded = true;
        }
        // Clears figures, dropped items and wards left by earlier tests. A leftover ward would
        // deny access, and leftover drops would spoil the count in the Remove test.
        foreach (var old in Object.FindObjectsOfType<Mannequin>().Concat<Component>(Object.FindObjectsOfType<ItemDrop>())
                     .Concat(Object.FindObjectsOfType<PrivateArea>()))
            Object.Destroy(old.gameObject);
        // Reset on every test because the Sets test raises SetCount to 20.
        Plugin.SetCount.Value = 3;
        Plugin.DefaultPose.Value = defaultPose;
        ValheimContent.Start();
        return Figure = Host.Build().GetComponent<Mannequin>();
    }

    /// <summary>Carries out the host's inputs and returns the screen after them.</summary>
    public static string Run(params string[] inputs)
    {
        foreach (var input in inputs)
            Host.Run(input);
        return Host.Screen();
    }

    /// <summary>The item prefab the figure's VisEquipment shows under a ZDOVars key.</summary>
    public static string Shown(int key)
    {
        var prefab = ObjectDB.instance.GetItemPrefab(Figure.Zdo.GetInt(key));
        return prefab ? prefab.name : null;
    }

    public static string[] Inventory => Player.GetInventory().GetAllItems().Select(i => i.m_dropPrefab.name).ToArray();

    public static ItemDrop.ItemData Item(string prefab) => Player.GetInventory().GetAllItems().First(i => i.m_dropPrefab.name == prefab);

    /// <summary>
    /// The flag true also searches inactive children.
    /// </summary>
    public static int Pose => Figure.GetComponentInChildren<Animator>(true).GetInteger("Pose");

    public static string BodyTexture => Figure.GetComponent<VisEquipment>().m_bodyModel.materials[0].GetTexture("_MainTex").name;
}
