/*
 * Drives each feature of the plugin through the host's text inputs and checks both the printed
 * screen and the state behind it: ZDO slots, inventory, animator pose, and the config and icon
 * files. Every fact starts with Game.Fresh, so each gets a new player with the starter gear and a
 * new mannequin under aim, while the plugin stays loaded across facts. Hotbar keys name inventory
 * slots in starter order: Alpha1 is the sword, Alpha2 the axe, Alpha6 the helmet and Alpha8 the
 * club.
 */
using System.IO;
using System.Linq;
using BepInEx;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace ValheimMannequins.Tests;

/// <summary>One short test for each job, started where a user starts it.</summary>
public class JobTests
{
    [Fact]
    public void Load_AddsTheMannequinToTheHammerWithSettingsPatchesAndIcon()
    {
        Game.Fresh();
        var piece = PieceManager.Instance.GetPiece(MannequinPrefab.PrefabName);
        Assert.Equal("Hammer", piece.PieceTable);
        Assert.Equal("Mannequin", piece.Piece.m_name);
        Assert.Equal(Piece.PieceCategory.Furniture, piece.Piece.m_category);
        Assert.Equal(400f, piece.PiecePrefab.GetComponent<WearNTear>().m_health);
        var prefab = piece.PiecePrefab;
        // The Visual animator must carry the armour stand's pose controller, which the stub
        // content puts on ArmorStand_Male under new/pose.
        Assert.Equal("ArmorStandPoses", prefab.transform.Find("Visual").GetComponent<Animator>().runtimeAnimatorController.name);
        Assert.NotNull(prefab.GetComponent<Mannequin>());
        // Every component that lets a player move, talk, learn skills or simulate physics must be
        // gone from the figure, inactive children included.
        Assert.DoesNotContain(prefab.GetComponentsInChildren<Component>(true), c => c is Player || c is PlayerController
            || c is FootStep || c is Talker || c is Skills || c is ZSyncAnimation || c is ZSyncTransform || c is Rigidbody
            || c is CharacterAnimEvent || c is ParticleSystem);
        Assert.Null(prefab.transform.Find("Visual/DevEffects"));
        // Harmony returns patch info only for patched methods, so non-null here means the hotbar,
        // scroll-wheel and base-model patches are applied.
        Assert.All(new[] { AccessTools.Method(typeof(Player), "UseHotbarItem"), AccessTools.Method(typeof(ZInput), "GetMouseScrollWheel"),
            AccessTools.Method(typeof(VisEquipment), "UpdateBaseModel") }, m => Assert.NotNull(Harmony.GetPatchInfo(m)));

        var config = File.ReadAllText(Path.Combine(Paths.ConfigPath, "ValheimMannequins.cfg"));
        Assert.All(new[] { "SetCount = 3", "DefaultPose = 0", "ScrollSwitchesSet = True", "PanelScale = 1", "Modifier = LeftAlt" },
            line => Assert.Contains(line, config));

        var iconFile = Path.Combine(Paths.ConfigPath, "ValheimMannequins_icon.png");
        Assert.Equal(256, piece.Piece.m_icon.texture.width);
        Assert.True(File.Exists(iconFile));
        // After the saved icon is overwritten with a 16 px PNG, applying again must give a 16 px
        // icon, so Apply uses the file on disk when it exists.
        File.WriteAllBytes(iconFile, new Texture2D(16, 16).EncodeToPNG());
        MannequinIcon.Apply(prefab);
        Assert.Equal(16, piece.Piece.m_icon.texture.width);
    }

    [Fact]
    public void BuildAndHover_ShowsNameSetAndKeysWithTheDefaultPose()
    {
        var figure = Game.Fresh(defaultPose: 4);
        Assert.True(figure.GetComponent<ZNetView>().IsValid());
        // The figure takes DefaultPose when built: 4 here, against the 0 that every other fact
        // passes.
        Assert.Equal(4, Game.Pose);
        Assert.Equal(LayerMask.NameToLayer("piece"), figure.transform.Find("Hitbox").gameObject.layer);
        var screen = Game.Run("aim on");
        Assert.Contains("hover: Mannequin  (set 1/3)", screen);
        // The range 1-3 follows SetCount, which Fresh resets to 3, and LeftAlt is the Modifier
        // default.
        Assert.Contains("[<color=yellow><b>LeftAlt+1-3</b></color>] Swap gear set with mine", screen);
    }

    [Fact]
    public void HotbarUse_MovesItemsIntoFreeFittingSlotsAndRefusesTheRest()
    {
        Game.Fresh();
        var screen = Game.Run("key Alpha1");
        Assert.Equal("SwordBronze", Game.Shown(ZDOVars.s_rightItem));
        Assert.Contains("items [SwordBronze]", screen);
        Assert.DoesNotContain("SwordBronze", Game.Inventory);

        // The club, the only starter item built without an attach child, is refused and stays in
        // the inventory.
        Assert.Contains("message: That can't be used there", Game.Run("key Alpha8"));
        Assert.Contains("Club", Game.Inventory);

        Game.Run("key Alpha2", "key Alpha5", "key Alpha4");
        Assert.Equal("Bow", Game.Shown(ZDOVars.s_leftBackItem));
        // After the axe, torch and bow, every slot a shield may take is filled, so the shield on
        // Alpha3 stays with the player.
        Assert.Contains("message: All matching slots are occupied.", Game.Run("key Alpha3"));
        Assert.Contains("ShieldWood", Game.Inventory);
    }

    [Fact]
    public void Panel_EquipsTakesAndCloses()
    {
        Game.Fresh();
        var screen = Game.Run("key E");
        Assert.Contains("panel: Mannequin | > Set 1 < | Set 2 | Set 3", screen);
        Assert.Contains("Your items for:  Helmet", screen);
        Assert.Contains("Bronze helmet", screen);

        // Clicking an inventory entry equips it into the selected Helmet slot, which then blocks
        // other items until Take empties it.
        screen = Game.Run("click Bronze helmet");
        Assert.Equal("HelmetBronze", Game.Shown(ZDOVars.s_helmetItem));
        Assert.Contains("> Helmet:  Bronze helmet", screen);
        Assert.Contains("This slot is occupied. Take the item first.", screen);

        Game.Run("click Take");
        Assert.Null(Game.Shown(ZDOVars.s_helmetItem));
        Assert.Contains("HelmetBronze", Game.Inventory);

        // The panel closes by Close and by Escape, and is gone after the player stands 12 m from
        // the figure (built at z = 2) with aim off.
        Assert.DoesNotContain("panel:", Game.Run("click Close"));
        Assert.DoesNotContain("panel:", Game.Run("key E", "key Escape"));
        Assert.Contains("panel:", Game.Run("key E"));
        Game.Player.transform.position = new Vector3(0f, 0f, -10f);
        Assert.DoesNotContain("panel:", Game.Run("aim off"));
    }

    [Fact]
    public void Sets_SwitchByButtonAndWheelAndKeepTheirOwnItems()
    {
        var figure = Game.Fresh();
        Game.Run("key Alpha1", "key E");
        // Sets are zero-based; index 5 holds the sword, the only item placed, in set 0, while set
        // 1 and slot 7 stay empty.
        Assert.False(figure.IsEmpty(0, 5));
        Assert.True(figure.IsEmpty(1, 5));
        Assert.True(figure.IsEmpty(0, 7));

        var screen = Game.Run("click Set 2");
        Assert.Equal(1, figure.ActiveSet);
        Assert.Contains("items []", screen);
        Assert.Null(Game.Shown(ZDOVars.s_rightItem));
        Game.Run("click Close", "key Alpha2");
        Assert.Equal("AxeBronze", Game.Shown(ZDOVars.s_rightItem));

        // The wheel steps by one and wraps: from set 2 to 3, then back to 1, where the sword shows
        // again while the axe stays in set index 1.
        Assert.Contains("(set 3/3)", Game.Run("scroll 1"));
        Assert.Contains("(set 1/3)", Game.Run("scroll 1"));
        Assert.Equal("SwordBronze", Game.Shown(ZDOVars.s_rightItem));
        Assert.Equal("AxeBronze", figure.LoadItem(1, 5).m_dropPrefab.name);
        Assert.Contains("(set 3/3)", Game.Run("scroll -1"));

        // SetCount is capped at 8, so 20 shows as /8 while the active set stays the third.
        Plugin.SetCount.Value = 20;
        Assert.Contains("(set 3/8)", Game.Run("aim on"));
    }

    [Fact]
    public void Swap_ExchangesWornGearWithTheSetOfTheHotbarKey()
    {
        Game.Fresh();
        Game.Run("key Alpha1");
        // LeftAlt+Alpha1 swaps with set 1, which holds only the sword: the sword comes back worn
        // and the player's worn cuirass and leggings go onto the figure.
        var screen = Game.Run("key LeftAlt+Alpha1");
        Assert.True(Game.Player.IsItemEquiped(Game.Item("SwordBronze")));
        Assert.DoesNotContain("ArmorBronzeChest", Game.Inventory);
        Assert.Equal("ArmorBronzeChest", Game.Shown(ZDOVars.s_chestItem));
        Assert.Equal("ArmorBronzeLegs", Game.Shown(ZDOVars.s_legItem));
        Assert.Contains("items [ArmorBronzeChest, ArmorBronzeLegs]", screen);
    }

    [Fact]
    public void Pose_StepsAndWrapsThroughFifteen()
    {
        Game.Fresh();
        // Pose is stored zero-based and shown one-based: '>' from 0 gives 1, shown 2/15; two '<'
        // steps go to 0, then wrap to 14, shown 15/15.
        var screen = Game.Run("key E", "click >");
        Assert.Equal(1, Game.Pose);
        Assert.Contains("Pose 2/15", screen);
        Assert.Contains("Pose 15/15", Game.Run("click <", "click <"));
        Assert.Equal(14, Game.Pose);
    }

    [Fact]
    public void Name_ShowsOnTheNameplateAndAsHoverName()
    {
        var figure = Game.Fresh();
        var screen = Game.Run("key E", "click Rename");
        Assert.Contains("text input: Name of set 1 (empty = none) []", screen);
        screen = Game.Run("type Ragnar");
        Assert.Contains("nameplate \"Ragnar\"", screen);
        Assert.Contains("hover: Ragnar  (set 1/3)", screen);
        Assert.Equal("Ragnar", figure.GetSetName(0));
    }

    [Fact]
    public void Look_StepsBodyHairColoursBeardAndEyes()
    {
        Game.Fresh();
        // No label contains '> 1', so Host.Click reads the trailing number as n and clicks the
        // n-th '>' button from the top; these clicks step the first six '>' rows once each.
        var screen = Game.Run("key E", "click Look", "click > 1", "click > 2", "click > 3", "click > 4", "click > 5", "click > 6");
        Assert.Contains("| Female |", screen);
        Assert.Contains("| Style 1 |", screen);
        Assert.Contains("| Brown |", screen);
        Assert.Contains("| Rosy |", screen);
        Assert.Contains("body female, hair Hair1, beard Beard1", screen);
        Assert.Equal("PM_Eyes", Game.BodyTexture);

        // Two steps back on the sixth row pass its starting value; after the body goes back to
        // male and that row steps forward once, the plain male texture returns.
        screen = Game.Run("click < 6", "click < 6");
        Assert.Contains("| Red |", screen);
        Assert.Contains("| Male |", Game.Run("click < 1", "click > 6"));
        Assert.Equal("body_m", Game.BodyTexture);
    }

    [Fact]
    public void Remove_DropsEveryStoredItemOfEverySet()
    {
        Game.Fresh();
        // The sword and helmet go into set 1, the wheel moves to set 2 and the axe goes there, so
        // removal must also drop items from an inactive set.
        Game.Run("key Alpha1", "key Alpha6", "scroll 1", "key Alpha2");
        var screen = Game.Run("remove");
        Assert.Contains("figure: removed", screen);
        // Drop order is not fixed, so names are sorted before comparing.
        var dropped = Object.FindObjectsOfType<ItemDrop>().Select(d => d.m_itemData.m_dropPrefab.name).OrderBy(n => n);
        Assert.Equal(new[] { "AxeBronze", "HelmetBronze", "SwordBronze" }, dropped);
    }
}
