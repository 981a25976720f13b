using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace ValheimMannequins;

/// <summary>
/// The plugin's start: binds the settings, applies the Harmony patches, adds the mannequin piece
/// to the hammer once the game's prefabs exist, and switches sets by the mouse wheel.
/// </summary>
[BepInPlugin(ModGuid, "Valheim Mannequins", "1.0.0")]
[BepInDependency(Jotunn.Main.ModGuid)]
public class Plugin : BaseUnityPlugin
{
    public const string ModGuid = "ValheimMannequins";

    public static ConfigEntry<int> SetCount;
    public static ConfigEntry<int> DefaultPose;
    public static ConfigEntry<bool> ScrollSwitchesSet;
    public static ConfigEntry<float> PanelScale;
    public static ConfigEntry<KeyCode> Modifier;

    private void Awake()
    {
        SetCount = Config.Bind("General", "SetCount", 3, "Gear sets per mannequin (1-8).");
        DefaultPose = Config.Bind("General", "DefaultPose", 0, "Pose of a newly built mannequin (0-14).");
        ScrollSwitchesSet = Config.Bind("Controls", "ScrollSwitchesSet", true, "The mouse wheel over a mannequin switches its set.");
        PanelScale = Config.Bind("Interface", "PanelScale", 1f, "Scale of the management panel.");
        Modifier = Config.Bind("Controls", "Modifier", KeyCode.LeftAlt, "Held with a hotbar key, swaps your gear with that set.");

        new Harmony(ModGuid).PatchAll(typeof(Plugin).Assembly);
        PrefabManager.OnVanillaPrefabsAvailable += AddPiece;
    }

    private void AddPiece()
    {
        PrefabManager.OnVanillaPrefabsAvailable -= AddPiece;
        var prefab = MannequinPrefab.Build();
        if (prefab == null)
            return;
        MannequinIcon.Apply(prefab);
        PieceManager.Instance.AddPiece(new CustomPiece(prefab, "Hammer", false));
        Jotunn.Logger.LogInfo("ValheimMannequins: mannequin added to the hammer.");
    }

    /// <summary>
    /// Reads Unity's raw wheel value: ScrollZoomPatch zeroes the game's one over a mannequin.
    /// </summary>
    private void Update()
    {
        float wheel = Input.mouseScrollDelta.y;
        if (wheel == 0f || !ScrollSwitchesSet.Value)
            return;
        var mannequin = MannequinScroll.Hovered();
        if (mannequin != null)
            mannequin.StepSet(wheel > 0f ? 1 : -1);
    }

    public static bool ModifierHeld() => Input.GetKey(Modifier.Value);

    public static string ModifierLabel() => Modifier.Value.ToString();
}
