/*
 * xUnit tests for mannequin rules that drive a game harness by text commands and check the
 * results. Each test starts from Game.Fresh(). It then reads the outcome back from the screen text
 * that Game.Run returns, from Game.Shown for a ZDO slot value, and from Game.Inventory. The rules
 * covered are slot fit, refusal messages, gear-set swaps, wheel handling, names, eye tint and ward
 * access.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using ItemType = ItemDrop.ItemData.ItemType;

namespace ValheimMannequins.Tests;

/// <summary>The rules and error paths the jobs rest on.</summary>
public class RuleTests
{
    /// <summary>
    /// Adds Club clones until GetEmptySlots reports zero, so later steps hit the inventory-full
    /// path.
    /// </summary>
    private static void FillInventory()
    {
        var club = Game.Item("Club");
        while (Game.Player.GetInventory().GetEmptySlots() > 0)
            Game.Player.GetInventory().AddItem(club.Clone());
    }

    [Fact]
    public void Slots_FitByTypeAndAttachPoint_RefuseWhenOccupied_KeepItemWhenInventoryIsFull()
    {
        var figure = Game.Fresh();
        // The chest is given the club's drop prefab, and slot 1 must still accept it.
        var noAttachPoint = Game.Item("Club").m_dropPrefab;
        var chest = Game.Item("ArmorBronzeChest").Clone();
        chest.m_dropPrefab = noAttachPoint;
        Assert.True(figure.CanAttach(1, chest));
        Assert.False(figure.CanAttach(5, Game.Item("Club")));
        var sword = Game.Item("SwordBronze");
        Assert.True(figure.CanAttach(5, sword));
        Assert.False(figure.CanAttach(0, sword));
        var torch = Game.Item("Torch").Clone();
        // Replacing the shared data sets the torch's attach override to Helmet. The torch then
        // fits slot 0 and not slot 5, so the override decides the slot rather than the Torch type.
        torch.m_shared = new ItemDrop.ItemData.SharedData { m_itemType = ItemType.Torch, m_attachOverride = ItemType.Helmet };
        Assert.True(figure.CanAttach(0, torch));
        Assert.False(figure.CanAttach(5, torch));

        // The test expects slot 0 to be filled after this key, so the TryEquip below is refused.
        // Each refusal message is read from the screen of the following "aim on" command.
        Game.Run("key Alpha6");
        Assert.False(figure.TryEquip(0, Game.Player, torch));
        Assert.Contains("message: That slot is already occupied.", Game.Run("aim on"));
        Assert.False(figure.TryEquip(2, Game.Player, sword));
        Assert.Contains("message: That item does not fit this slot.", Game.Run("aim on"));

        // With no free slot, Take is refused, the helmet stays shown on the mannequin and never
        // reaches the inventory.
        FillInventory();
        var screen = Game.Run("key E", "click Take");
        Assert.Contains("message: Your inventory is full", screen);
        Assert.Equal("HelmetBronze", Game.Shown(ZDOVars.s_helmetItem));
        Assert.DoesNotContain("HelmetBronze", Game.Inventory);
    }

    [Fact]
    public void Swap_SaysWhyAndChangesNothing_WithoutSetOrAnythingToSwapOrRoom()
    {
        Game.Fresh();
        Game.Run("key Alpha1");
        // Asking for a fourth set reports the count of 3 and leaves the player's chest equipped.
        Assert.Contains("message: This mannequin has 3 gear set(s).", Game.Run("key LeftAlt+Alpha4"));
        Assert.True(Game.Player.IsItemEquiped(Game.Item("ArmorBronzeChest")));

        // With chest and legs unequipped, the swap to set 2 has nothing to move.
        Game.Player.UnequipItem(Game.Item("ArmorBronzeChest"));
        Game.Player.UnequipItem(Game.Item("ArmorBronzeLegs"));
        Assert.Contains("message: Nothing to swap.", Game.Run("key LeftAlt+Alpha2"));

        FillInventory();
        // A refused swap keeps the sword on the mannequin and uses no inventory slot.
        Assert.Contains("message: Your inventory is full", Game.Run("key LeftAlt+Alpha1"));
        Assert.Equal("SwordBronze", Game.Shown(ZDOVars.s_rightItem));
        Assert.Equal(0, Game.Player.GetInventory().GetEmptySlots());
    }

    [Fact]
    public void Swap_HandsOutBackPiecesAndTakesThemBackOnTheNextSwap()
    {
        Game.Fresh();
        Game.Run("key Alpha1", "key Alpha2", "key Alpha5");
        Assert.Equal("Torch", Game.Shown(ZDOVars.s_rightBackItem));

        // The first swap clears the right back slot without equipping the torch on the player.
        Game.Run("key LeftAlt+Alpha1");
        Assert.Null(Game.Shown(ZDOVars.s_rightBackItem));
        Assert.False(Game.Player.IsItemEquiped(Game.Item("Torch")));

        // The second swap puts the torch back and removes it from the inventory.
        Game.Run("key LeftAlt+Alpha1");
        Assert.Equal("Torch", Game.Shown(ZDOVars.s_rightBackItem));
        Assert.DoesNotContain("Torch", Game.Inventory);
    }

    [Fact]
    public void Wheel_DoesNotZoomTheCameraOnlyWhileAMannequinIsHovered()
    {
        var figure = Game.Fresh();
        // While a mannequin is hovered, the scroll reads as 0 and the frame moves the active set
        // to 1. With aim off, the scroll passes through and the set stays 1.
        Input.Scroll(1f);
        Assert.Equal(0f, ZInput.GetMouseScrollWheel());
        Engine.Frame(Host.FrameTime);
        Assert.Equal(1, figure.ActiveSet);

        Game.Run("aim off");
        Input.Scroll(1f);
        Assert.Equal(1f, ZInput.GetMouseScrollWheel());
        Engine.Frame(Host.FrameTime);
        Assert.Equal(1, figure.ActiveSet);
    }

    [Fact]
    public void Names_AreCleaned_AndARenamedInactiveSetLeavesTheNameplate()
    {
        var figure = Game.Fresh();
        // The brackets are stripped, the edge spaces are trimmed, and the result is cut to 40
        // characters, ending at "of t".
        var screen = Game.Run("key E", "click Rename", "type  <Sigurd> the very long-named wanderer of the north ");
        Assert.Contains("nameplate \"Sigurd the very long-named wanderer of t\"", screen);

        Game.Run("key E", "click Rename");
        // Rename opened on set 0, so the typed name goes there even after set 1 is selected. The
        // nameplate shows the active set's name and stays empty until set 0 is selected again.
        figure.SelectSet(1);
        screen = Game.Run("type Ragnar");
        Assert.Equal("Ragnar", figure.GetSetName(0));
        Assert.Contains("nameplate \"\"", screen);
        Assert.Contains("hover: Mannequin  (set 2/3)", screen);
        figure.SelectSet(0);
        Assert.Contains("nameplate \"Ragnar\"", Game.Run("aim on"));
    }

    [Fact]
    public void Look_UnknownHairShowsNone_EyeTintTouchesOnlyIrisPixelsInThePatch()
    {
        var figure = Game.Fresh();
        figure.Zdo.Set(ZDOVars.s_hairItem, "HairFromAMissingMod".GetStableHashCode());
        Assert.Equal("None", figure.HairName);

        Game.Run("key E", "click Look", "click > 6");
        var baked = (Texture2D)figure.GetComponent<VisEquipment>().m_models[0].m_baseMaterial.GetTexture("_MainTex");
        var before = baked.GetPixels32();
        var after = ((Texture2D)figure.GetComponent<VisEquipment>().m_bodyModel.materials[0].GetTexture("_MainTex")).GetPixels32();
        // Treats the texture as 256 wide with its rows flipped. For example, index 236*256+120
        // gives x 120 and row 19, which lies inside the 112–127 by 16–27 patch.
        bool InPatch(int i) => i % 256 >= 112 && i % 256 < 128 && 255 - i / 256 >= 16 && 255 - i / 256 < 28;
        var iris = Enumerable.Range(0, before.Length).Where(i => InPatch(i) && before[i].b > before[i].r + 10);
        var changed = Enumerable.Range(0, before.Length).Where(i => !before[i].Equals(after[i]));
        // Exactly the patch pixels whose blue exceeds red by more than 10 must change, and at
        // least one must.
        Assert.Equal(iris, changed);
        Assert.NotEmpty(changed);
    }

    [Fact]
    public void Ward_WithoutPermission_GivesNoAccessAndRefusesThePanel()
    {
        Game.Fresh();
        // The test expects a bare PrivateArea to deny access, so E shows the notice and opens no
        // panel.
        new GameObject("Ward", typeof(PrivateArea));
        var screen = Game.Run("key E");
        Assert.Contains("hover: Mannequin | You have no access here", screen);
        Assert.DoesNotContain("panel:", screen);
    }
}
