// Stand-in for Valheim's content and start: the prefabs, items and styles the mod uses, built in code,
// and the local player with starter gear.
using System;
using UnityEngine;
using ItemType = ItemDrop.ItemData.ItemType;
using Object = UnityEngine.Object;

public static class ValheimContent
{
    private static GameObject _prefabs;

    /// <summary>Builds the game's content once, then (again on every call) the local player with starter gear.</summary>
    public static void Start()
    {
        if (_prefabs == null) Build();
        if (Player.m_localPlayer) Object.DestroyImmediate(Player.m_localPlayer.gameObject);
        var player = Object.Instantiate(ZNetScene.instance.GetPrefab("Player"), Vector3.zero, Quaternion.identity).GetComponent<Player>();
        Player.m_localPlayer = player;
        foreach (var name in new[] { "SwordBronze", "AxeBronze", "ShieldWood", "Bow", "Torch", "HelmetBronze", "CapeDeerHide", "Club", "BeltStrength", "ArmorBronzeChest", "ArmorBronzeLegs" })
        {
            var prefab = ObjectDB.instance.GetItemPrefab(name.GetStableHashCode());
            var item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
            item.m_dropPrefab = prefab;
            player.GetInventory().AddItem(item);
            if (name.StartsWith("Armor")) player.EquipItem(item);
        }
        TextInput.instance = new TextInput();
        MessageHud.m_center.Clear();
    }

    private static void Build()
    {
        _prefabs = new GameObject("_GamePrefabs");
        _prefabs.SetActive(false);
        ZNetScene.instance = new ZNetScene();
        ObjectDB.instance = new ObjectDB();
        Chat.instance = new Chat();
        Localization.instance = new Localization();
        var words = Localization.instance.m_words;
        // Only the few words the mod's messages need are set; the game's Localization carries full
        // translation tables.
        words["KEY_Use"] = "E";
        words["KEY_HotbarUse"] = "1-8";
        words["piece_noaccess"] = "You have no access here";
        words["msg_inventoryfull"] = "Your inventory is full";
        words["msg_cantuseon"] = "That can't be used there";

        // The player is only these components plus empty Visual, DevEffects, Sparks and body
        // children, with no meshes, unlike the game's player prefab.
        var player = Prefab("Player", typeof(ZNetView), typeof(VisEquipment), typeof(Player), typeof(PlayerController),
            typeof(FootStep), typeof(Talker), typeof(Skills), typeof(ZSyncAnimation), typeof(ZSyncTransform),
            typeof(Rigidbody), typeof(CapsuleCollider));
        var visual = Child(player, "Visual", typeof(Animator), typeof(CharacterAnimEvent));
        Child(visual.gameObject, "DevEffects");
        Child(player, "Sparks", typeof(ParticleSystem));
        var body = Child(visual.gameObject, "body", typeof(SkinnedMeshRenderer)).GetComponent<SkinnedMeshRenderer>();
        var vis = player.GetComponent<VisEquipment>();
        vis.m_bodyModel = body;
        vis.m_models = new[] { Model("body_m", new Color32(205, 160, 130, 255)), Model("body_f", new Color32(215, 170, 145, 255)) };
        vis.m_isPlayer = true;
        vis.m_playerComponent = player.GetComponent<Player>();
        body.sharedMaterials = new[] { new Material(vis.m_models[0].m_baseMaterial) { name = "PlayerMaterial" } };

        // The armour stand is bare: no meshes, only a pose Animator under new whose controller has
        // just a name.
        var stand = Prefab("ArmorStand_Male", typeof(ZNetView), typeof(Piece), typeof(WearNTear));
        var piece = stand.GetComponent<Piece>();
        piece.m_name = "$piece_armorstand";
        piece.m_category = Piece.PieceCategory.Furniture;
        var wear = stand.GetComponent<WearNTear>();
        wear.m_health = 400f;
        wear.m_new = Child(stand, "new").gameObject;
        Child(wear.m_new, "pose", typeof(Animator)).GetComponent<Animator>().runtimeAnimatorController =
            new RuntimeAnimatorController { name = "ArmorStandPoses" };

        Item("SwordBronze", "Bronze sword", ItemType.OneHandedWeapon);
        Item("AxeBronze", "Bronze axe", ItemType.OneHandedWeapon);
        Item("ShieldWood", "Wood shield", ItemType.Shield);
        Item("Bow", "Crude bow", ItemType.Bow);
        Item("Torch", "Torch", ItemType.Torch);
        Item("HelmetBronze", "Bronze helmet", ItemType.Helmet);
        Item("ArmorBronzeChest", "Bronze plate cuirass", ItemType.Chest);
        Item("ArmorBronzeLegs", "Bronze plate leggings", ItemType.Legs);
        Item("CapeDeerHide", "Deer hide cape", ItemType.Shoulder);
        Item("BeltStrength", "Megingjord", ItemType.Utility);
        Item("Club", "Club", ItemType.OneHandedWeapon, false);
        foreach (var style in new[] { "HairNone", "Hair1", "Hair2", "Hair3", "BeardNone", "Beard1", "Beard2" })
            Item(style, style, ItemType.Customization, false);
    }

    private static GameObject Prefab(string name, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.SetParent(_prefabs.transform, false);
        ZNetScene.instance.m_prefabs.Add(go);
        return go;
    }

    private static Transform Child(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.SetParent(parent.transform, false);
        return go.transform;
    }

    private static void Item(string name, string title, ItemType type, bool attach = true)
    {
        var go = Prefab(name, typeof(ItemDrop));
        if (attach) Child(go, "attach");
        var shared = go.GetComponent<ItemDrop>().m_itemData.m_shared;
        shared.m_name = "$item_" + name.ToLowerInvariant();
        shared.m_itemType = type;
        // Every icon is a blank 32 px texture, unlike the game's drawn icons.
        shared.m_icons = new[] { Sprite.Create(new Texture2D(32, 32), new Rect(0f, 0f, 32f, 32f), Vector2.zero) };
        Localization.instance.m_words["item_" + name.ToLowerInvariant()] = title;
        ObjectDB.instance.m_items.Add(go);
    }

    /// <summary>A body model whose 256 px texture has blue iris pixels in the eye patch (and one blue pixel outside it).</summary>
    private static VisEquipment.PlayerModel Model(string name, Color32 skin)
    {
        // The body texture is flat skin with a small eye patch, not the game's painted body; 255 -
        // y writes rows from the top, since Unity stores texture rows bottom first.
        var texture = new Texture2D(256, 256) { name = name };
        var pixels = new Color32[256 * 256];
        for (int i = 0; i < pixels.Length; i++) pixels[i] = skin;
        for (int y = 18; y < 26; y++)
        {
            for (int x = 114; x < 126; x++)
                pixels[(255 - y) * 256 + x] = x < 117 || x > 122 ? new Color32(240, 240, 240, 255) : new Color32(40, 70, 190, 255);
            pixels[(255 - y) * 256 + 100] = new Color32(40, 70, 190, 255);
        }
        texture.SetPixels32(pixels);
        var material = new Material(name);
        material.SetTexture("_MainTex", texture);
        return new VisEquipment.PlayerModel { m_baseMaterial = material };
    }
}
