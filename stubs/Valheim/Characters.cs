// Stand-in for Valheim's characters and inventory (Character, Humanoid, Player, Inventory).
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using ItemType = ItemDrop.ItemData.ItemType;

public struct Vector2i
{
    public int x, y;
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
}

public class Character : MonoBehaviour
{
    public bool m_dead;

    public bool IsDead() => m_dead;
}

public class Humanoid : Character
{
    protected readonly Inventory m_inventory = new Inventory();
    protected ItemDrop.ItemData m_helmetItem, m_chestItem, m_legItem, m_shoulderItem, m_utilityItem;
    protected ItemDrop.ItemData m_rightItem, m_leftItem, m_hiddenRightItem, m_hiddenLeftItem;

    public Inventory GetInventory() => m_inventory;

    private ItemDrop.ItemData[] Worn => new[] { m_helmetItem, m_chestItem, m_legItem, m_shoulderItem, m_utilityItem, m_rightItem, m_leftItem };

    public bool IsItemEquiped(ItemDrop.ItemData item) => item != null && Worn.Contains(item);

    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        switch (item.m_shared.m_itemType)
        {
            case ItemType.Helmet: Wear(ref m_helmetItem, item); break;
            case ItemType.Chest: Wear(ref m_chestItem, item); break;
            case ItemType.Legs: Wear(ref m_legItem, item); break;
            case ItemType.Shoulder: Wear(ref m_shoulderItem, item); break;
            case ItemType.Utility: Wear(ref m_utilityItem, item); break;
            case ItemType.Shield:
            case ItemType.Bow: Wear(ref m_leftItem, item); break;
            case ItemType.OneHandedWeapon:
            // A two-handed weapon only takes the right hand here and leaves any left-hand item
            // equipped, whereas the game also unequips the left-hand item.
            case ItemType.TwoHandedWeapon:
            case ItemType.Tool:
            case ItemType.Torch: Wear(ref m_rightItem, item); break;
            default: return false;
        }
        return true;
    }

    private static void Wear(ref ItemDrop.ItemData place, ItemDrop.ItemData item)
    {
        if (place != null) place.m_equipped = false;
        place = item;
        item.m_equipped = true;
    }

    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null) return;
        if (m_helmetItem == item) m_helmetItem = null;
        if (m_chestItem == item) m_chestItem = null;
        if (m_legItem == item) m_legItem = null;
        if (m_shoulderItem == item) m_shoulderItem = null;
        if (m_utilityItem == item) m_utilityItem = null;
        if (m_rightItem == item) m_rightItem = null;
        if (m_leftItem == item) m_leftItem = null;
        item.m_equipped = false;
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    /// <summary>What the player aims at; the host sets it.</summary>
    public GameObject m_hovering;
    public bool m_placeMode;

    public GameObject GetHoverObject() => m_hovering;
    public bool InPlaceMode() => m_placeMode;

    public void Message(MessageHud.MessageType type, string msg) => MessageHud.Show(type, msg);

    private Interactable Hovered() => m_hovering ? m_hovering.GetComponentInParent<Interactable>() : null;

    /// <summary>The game's controls: E interacts, Alpha1-8 use the hotbar.</summary>
    private void Update()
    {
        if (this != m_localPlayer) return;
        if (Input.GetKeyDown(KeyCode.E)) Hovered()?.Interact(this, false, false);
        for (int n = 1; n <= 8; n++)
        {
            if (Input.GetKeyDown(KeyCode.Alpha1 + n - 1)) UseHotbarItem(n);
        }
    }

    /// <summary>Offers hotbar item n (from one) to the hovered object, else equips or unequips it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UseHotbarItem(int index)
    {
        var item = m_inventory.GetItemAt(index - 1, 0);
        if (item == null) return;
        var target = Hovered();
        if (target != null)
        {
            if (!target.UseItem(this, item)) Message(MessageHud.MessageType.Center, "$msg_cantuseon");
        }
        else if (IsItemEquiped(item)) UnequipItem(item);
        else EquipItem(item);
    }
}

/// <summary>An 8 x 4 grid; row 0 is the hotbar.</summary>
public class Inventory
{
    private const int Width = 8, Height = 4;
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public List<ItemDrop.ItemData> GetEquippedItems() => m_inventory.Where(i => i.m_equipped).ToList();
    public int GetEmptySlots() => Width * Height - m_inventory.Count;
    /// <summary>
    /// Counts free slots only and ignores the stack argument and room in existing stacks, which the
    /// game also weighs.
    /// </summary>
    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1) => GetEmptySlots() > 0;
    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);
    public bool RemoveItem(ItemDrop.ItemData item) => m_inventory.Remove(item);
    public bool RemoveOneItem(ItemDrop.ItemData item) => item.m_stack > 1 ? --item.m_stack > 0 : RemoveItem(item);
    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.FirstOrDefault(i => i.m_gridPos.x == x && i.m_gridPos.y == y);

    /// <summary>Puts the item in the first empty slot, hotbar first.</summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        // Each item takes a slot of its own and stacks are never merged, whereas the game first
        // tops up an existing stack of the same item.
        for (int i = 0; i < Width * Height; i++)
        {
            if (GetItemAt(i % Width, i / Width) != null) continue;
            item.m_gridPos = new Vector2i(i % Width, i / Width);
            m_inventory.Add(item);
            return true;
        }
        return false;
    }
}
