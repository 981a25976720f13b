// Stand-in for Valheim's items (ItemDrop, ItemDrop.ItemData, ObjectDB).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    /// <summary>Puts the item into the world at the given place.</summary>
    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        var drop = Instantiate(item.m_dropPrefab, position, rotation).GetComponent<ItemDrop>();
        drop.m_itemData = item;
        if (amount > 0) item.m_stack = amount;
        return drop;
    }

    private static int DataKey(int index) => (index + "_itemData").GetStableHashCode();

    /// <summary>Keeps the item's own data as one byte array.</summary>
    public static void SaveToZDO(ItemData item, ZDO zdo, int index)
    {
        using (var stream = new MemoryStream())
        using (var writer = new BinaryWriter(stream))
        {
            // The stack count is not written, so LoadFromZDO leaves it as it was, whereas the
            // game's SaveToZDO also saves the stack.
            writer.Write(item.m_durability);
            writer.Write(item.m_quality);
            writer.Write(item.m_variant);
            writer.Write(item.m_crafterID);
            writer.Write(item.m_crafterName);
            writer.Flush();
            zdo.Set(DataKey(index), stream.ToArray());
        }
    }

    public static void LoadFromZDO(ItemData item, ZDO zdo, int index)
    {
        var data = zdo.GetByteArray(DataKey(index));
        if (data == null || data.Length == 0) return;
        using (var reader = new BinaryReader(new MemoryStream(data)))
        {
            item.m_durability = reader.ReadSingle();
            item.m_quality = reader.ReadInt32();
            item.m_variant = reader.ReadInt32();
            item.m_crafterID = reader.ReadInt64();
            item.m_crafterName = reader.ReadString();
        }
    }

    public class ItemData
    {
        public enum ItemType { None, Material, OneHandedWeapon, TwoHandedWeapon, Bow, Shield, Helmet, Chest, Legs, Shoulder, Utility, Tool, Torch, Customization }

        public class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType;
            public ItemType m_attachOverride;
            public Sprite[] m_icons = new Sprite[0];
        }

        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;
        public int m_stack = 1;
        public float m_durability = 100f;
        public int m_quality = 1;
        public int m_variant;
        public long m_crafterID;
        public string m_crafterName = "";
        public bool m_equipped;
        public Vector2i m_gridPos;

        public ItemData Clone() => (ItemData)MemberwiseClone();
        public Sprite GetIcon() => m_shared.m_icons[Mathf.Clamp(m_variant, 0, m_shared.m_icons.Length - 1)];
    }
}

public class ObjectDB
{
    public static ObjectDB instance;
    public readonly List<GameObject> m_items = new List<GameObject>();

    public GameObject GetItemPrefab(int hash) => m_items.FirstOrDefault(i => i.name.GetStableHashCode() == hash);

    public List<ItemDrop> GetAllItems(ItemDrop.ItemData.ItemType type, string startWith)
    {
        return m_items.Select(i => i.GetComponent<ItemDrop>())
            .Where(d => d.m_itemData.m_shared.m_itemType == type && d.gameObject.name.StartsWith(startWith)).ToList();
    }
}
