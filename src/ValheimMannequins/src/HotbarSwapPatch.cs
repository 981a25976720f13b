using HarmonyLib;
using UnityEngine;

namespace ValheimMannequins;

/// <summary>
/// With the modifier held and a mannequin under the cursor, a hotbar key swaps the item in
/// that quickslot with the mannequin. Otherwise the key works as usual.
/// </summary>
[HarmonyPatch(typeof(Player), nameof(Player.UseHotbarItem))]
internal static class HotbarSwapPatch
{
    private static bool Prefix(Player __instance, int index)
    {
        // Only the local player's own key presses with the modifier held are taken over. Any other
        // call falls through to the normal hotbar use.
        if (__instance != Player.m_localPlayer || !Plugin.ModifierHeld())
            return true;

        GameObject hover = __instance.GetHoverObject();
        Mannequin mannequin = hover != null ? hover.GetComponentInParent<Mannequin>() : null;
        if (mannequin == null)
            return true;

        // Hotbar keys are numbered from one, inventory columns from zero.
        mannequin.SwapWithPlayer(__instance, index - 1);
        // Returning false skips the game's UseHotbarItem, so the item is not also used.
        return false;
    }
}
