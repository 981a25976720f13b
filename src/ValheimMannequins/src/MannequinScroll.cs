using HarmonyLib;
using UnityEngine;

namespace ValheimMannequins;

/// <summary>
/// Scrolling over a mannequin switches its set instead of zooming the camera, so the
/// scroll value is swallowed while one is hovered.
/// </summary>
[HarmonyPatch(typeof(ZInput), nameof(ZInput.GetMouseScrollWheel))]
internal static class ScrollZoomPatch
{
    private static void Postfix(ref float __result)
    {
        // Zero scroll, or the option turned off, leaves the value untouched and skips the hover
        // lookup.
        if (__result == 0f || !Plugin.ScrollSwitchesSet.Value)
            return;
        if (MannequinScroll.Hovered() != null)
            __result = 0f;
    }
}

internal static class MannequinScroll
{
    /// <summary>The mannequin under the cursor, but only in the plain building state.</summary>
    public static Mannequin Hovered()
    {
        Player player = Player.m_localPlayer;
        // In place mode or when dead, no mannequin counts, so the scroll passes through.
        if (player == null || player.InPlaceMode() || player.IsDead())
            return null;
        // Nothing counts while a menu, text field, console, chat or the panel has the input.
        if (InventoryGui.IsVisible() || Menu.IsVisible() || TextInput.IsVisible()
            || Console.IsVisible() || Chat.instance != null && Chat.instance.HasFocus()
            || MannequinPanel.IsOpen)
            return null;

        GameObject hover = player.GetHoverObject();
        return hover != null ? hover.GetComponentInParent<Mannequin>() : null;
    }
}

/// <summary>
/// The build-menu icon for the mannequin piece, rendered once and cached as a PNG in the
/// config folder.
/// </summary>
internal static class MannequinIcon
{
    private static string FilePath =>
        System.IO.Path.Combine(BepInEx.Paths.ConfigPath, "ValheimMannequins_icon.png");

    /// <summary>
    /// Loads the cached icon if there is one; otherwise renders the prefab, assigns the
    /// result to the piece and saves it. Without a display the placeholder is kept.
    /// </summary>
    public static void Apply(GameObject prefab)
    {
        var piece = prefab.GetComponent<Piece>();
        // Without a display nothing can be rendered, so the placeholder icon stays.
        if (piece == null || Jotunn.Managers.GUIManager.IsHeadless())
            return;

        if (System.IO.File.Exists(FilePath))
        {
            var fromFile = Jotunn.Utils.AssetUtils.LoadSpriteFromFile(FilePath);
            // If the cached file fails to load, a new icon is rendered and overwrites it.
            if (fromFile != null)
            {
                piece.m_icon = fromFile;
                return;
            }
            Jotunn.Logger.LogWarning($"ValheimMannequins: could not load {FilePath}, rendering a new icon.");
        }

        // A temporary copy is placed far below the world with network init suppressed.
        GameObject preview = null;
        // The finally block resets the flag even if Instantiate throws, so later ZNetViews
        // initialise normally.
        ZNetView.m_forceDisableInit = true;
        try
        {
            // The copy is placed 5000 units below the origin.
            preview = Object.Instantiate(prefab, new Vector3(0f, -5000f, 0f), Quaternion.identity);
        }
        finally
        {
            ZNetView.m_forceDisableInit = false;
        }
        try
        {
            var request = new Jotunn.Managers.RenderManager.RenderRequest(preview)
            {
                Width = 256,
                Height = 256,
                Rotation = Quaternion.Euler(0f, 25f, 0f),
                DistanceMultiplier = 1.05f,
                UseCache = false,
            };

            var rendered = Jotunn.Managers.RenderManager.Instance.Render(request);
            if (rendered == null)
            {
                Jotunn.Logger.LogWarning("ValheimMannequins: icon render returned nothing, keeping the placeholder.");
                return;
            }

            piece.m_icon = rendered;

            // A failed write is caught below, but the rendered icon stays assigned for this
            // session.
            System.IO.File.WriteAllBytes(FilePath, rendered.texture.EncodeToPNG());
            Jotunn.Logger.LogInfo($"ValheimMannequins: icon rendered and saved to {FilePath}");
        }
        catch (System.Exception e)
        {
            Jotunn.Logger.LogWarning($"ValheimMannequins: icon render failed, keeping the placeholder: {e.Message}");
        }
        finally
        {
            // The preview is destroyed on every path, including the early return and exceptions.
            if (preview != null)
                Object.Destroy(preview);
        }
    }
}
/// <summary>
/// Tells a mannequin when its body model has been rebuilt so it can reapply its look.
/// </summary>
[HarmonyPatch(typeof(VisEquipment), nameof(VisEquipment.UpdateBaseModel))]
internal static class EyeTexturePatch
{
    private static void Postfix(VisEquipment __instance)
    {
        // UpdateBaseModel runs for every VisEquipment, so this returns early when no mannequin is
        // registered.
        if (Mannequin.ByVis.Count == 0)
            return;
        if (Mannequin.ByVis.TryGetValue(__instance, out Mannequin m))
            m.OnBodyUpdated();
    }
}
