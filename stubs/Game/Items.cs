// Stand-in for the game's items: ItemDrop with its item data, Inventory (items on a grid), ObjectDB,
// recipes, build pieces, status effects and hit data. Plain data and the plain thing each method says.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public class ItemDrop : MonoBehaviour
{
    [Serializable]
    public class ItemData
    {
        public enum ItemType
        {
            None, Material, Consumable, OneHandedWeapon, Bow, Shield, Helmet, Chest, Ammo, Customization, Legs, Hands,
            Trophy, TwoHandedWeapon, Torch, Misc, Shoulder, Utility, Tool, Attach_Atgeir, Fish, TwoHandedWeaponLeft, AmmoNonEquipable, Trinket
        }

        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType = ItemType.Material;
            public Sprite[] m_icons = new Sprite[0];
            public int m_maxStackSize = 1;
            public float m_weight = 1f;
            public int m_maxQuality = 1;
            public bool m_useDurability;
            public float m_maxDurability = 100f;
            public float m_durabilityPerLevel = 50f;
            public float m_movementModifier;
            public bool m_teleportable = true;
            public bool m_questItem;
            public float m_food, m_foodStamina, m_foodEitr;
            public Skills.SkillType m_skillType = Skills.SkillType.Swords;
            public HitData.DamageTypes m_damages;
            public HitData.DamageTypes m_damagesPerLevel;
            public float m_armor, m_armorPerLevel;
            public float m_blockPower, m_blockPowerPerLevel;
            public StatusEffect m_equipStatusEffect;
            public PieceTable m_buildPieces;
        }

        public int m_stack = 1;
        public float m_durability = 100f;
        public int m_quality = 1;
        public int m_variant;
        public int m_worldLevel;
        public bool m_equipped;
        public Vector2i m_gridPos;
        public SharedData m_shared = new SharedData();
        [NonSerialized] public GameObject m_dropPrefab;
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();

        public ItemData Clone()
        {
            var c = (ItemData)MemberwiseClone();
            c.m_customData = new Dictionary<string, string>(m_customData);
            return c;
        }

        public Sprite GetIcon() => m_shared.m_icons.Length == 0 ? null : m_shared.m_icons[Mathf.Clamp(m_variant, 0, m_shared.m_icons.Length - 1)];
        public float GetMaxDurability() => m_shared.m_maxDurability + Mathf.Max(0, m_quality - 1) * m_shared.m_durabilityPerLevel;
        public float GetDurabilityPercentage() => Mathf.Clamp01(m_durability / GetMaxDurability());
        public HitData.DamageTypes GetDamage(int quality, float worldLevel) => m_shared.m_damages.Add(m_shared.m_damagesPerLevel, Mathf.Max(0, quality - 1));
        public float GetArmor(int quality, float worldLevel) => m_shared.m_armor + Mathf.Max(0, quality - 1) * m_shared.m_armorPerLevel;
        public float GetBaseBlockPower(int quality) => m_shared.m_blockPower + Mathf.Max(0, quality - 1) * m_shared.m_blockPowerPerLevel;

        /// <summary>
        /// Gives only the name and the description in this stub. The game's tooltip also lists
        /// stats, and the quality, crafting, world level, stack and compact arguments are ignored
        /// here.
        /// </summary>
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride = -1, bool compact = false) =>
            item.m_shared.m_name + "\n" + item.m_shared.m_description;
    }

    public ItemData m_itemData = new ItemData();

    private void Awake()
    {
        if (m_itemData.m_dropPrefab == null && ObjectDB.instance != null)
            m_itemData.m_dropPrefab = ObjectDB.instance.GetItemPrefab(name.Replace("(Clone)", "").Trim());
    }

    /// <summary>Puts an item into the world as its own object.</summary>
    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        var drop = new GameObject(item.m_dropPrefab ? item.m_dropPrefab.name : item.m_shared.m_name).AddComponent<ItemDrop>();
        drop.transform.SetPositionAndRotation(position, rotation);
        drop.m_itemData = item.Clone();
        drop.m_itemData.m_stack = amount;
        drop.m_itemData.m_equipped = false;
        return drop;
    }
}

public class Floating : MonoBehaviour { }

[Serializable]
public struct Vector2i
{
    public int x, y;
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
    public override string ToString() => $"({x}, {y})";
}

/// <summary>Items on a grid of width by height cells.</summary>
public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    private readonly string m_name;
    private int m_width;
    private int m_height;
    public Action m_onChanged;

    public Inventory(string name, Sprite bkg, int w, int h) { m_name = name; m_width = w; m_height = h; }

    public int GetWidth() => m_width;
    public int GetHeight() => m_height;
    public void SetHeight(int height) { m_height = height; Changed(); }
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.Find(i => i.m_gridPos.x == x && i.m_gridPos.y == y);
    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);
    public bool HaveItem(string name, bool matchWorldLevel = true) => m_inventory.Exists(i => i.m_shared.m_name == name);
    private void Changed() => m_onChanged?.Invoke();

    public int CountItems(string name, int quality = -1, bool matchWorldLevel = true) =>
        m_inventory.Where(i => (name == null || i.m_shared.m_name == name) && (quality < 0 || i.m_quality == quality)).Sum(i => i.m_stack);

    public Vector2i FindEmptySlot(bool topFirst)
    {
        for (int n = 0; n < m_height; n++)
        {
            int y = topFirst ? n : m_height - 1 - n;
            for (int x = 0; x < m_width; x++) if (GetItemAt(x, y) == null) return new Vector2i(x, y);
        }
        return new Vector2i(-1, -1);
    }
    public bool HaveEmptySlot() => m_inventory.Count < m_width * m_height;
    public int GetEmptySlots() => m_width * m_height - m_inventory.Count;

    private IEnumerable<ItemDrop.ItemData> StacksOf(ItemDrop.ItemData item) =>
        m_inventory.Where(i => i != item && i.m_shared.m_name == item.m_shared.m_name && i.m_quality == item.m_quality && i.m_stack < i.m_shared.m_maxStackSize);

    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1)
    {
        if (stack <= 0) stack = item.m_stack;
        int room = GetEmptySlots() * item.m_shared.m_maxStackSize + StacksOf(item).Sum(i => i.m_shared.m_maxStackSize - i.m_stack);
        return room >= stack;
    }

    /// <summary>Fills existing stacks first, then puts the rest into an empty cell.</summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        foreach (var s in StacksOf(item).ToList())
        {
            int take = Math.Min(item.m_stack, s.m_shared.m_maxStackSize - s.m_stack);
            s.m_stack += take;
            item.m_stack -= take;
            if (item.m_stack == 0) { Changed(); return true; }
        }
        Vector2i pos = FindEmptySlot(true);
        if (pos.x < 0) { Changed(); return false; }
        item.m_gridPos = pos;
        m_inventory.Add(item);
        Changed();
        return true;
    }

    /// <summary>Puts the item into the given cell.</summary>
    public bool AddItem(ItemDrop.ItemData item, Vector2i pos)
    {
        if (GetItemAt(pos.x, pos.y) != null) return false;
        item.m_gridPos = pos;
        m_inventory.Add(item);
        Changed();
        return true;
    }

    public void MoveItemToThis(Inventory fromInventory, ItemDrop.ItemData item)
    {
        if (!CanAddItem(item)) return;
        fromInventory.RemoveItem(item);
        AddItem(item);
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        if (!m_inventory.Remove(item)) return false;
        Changed();
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item)) return false;
        item.m_stack -= amount;
        if (item.m_stack <= 0) return RemoveItem(item);
        Changed();
        return true;
    }

    public bool RemoveOneItem(ItemDrop.ItemData item)
    {
        if (!m_inventory.Contains(item)) return false;
        if (item.m_stack > 1) { item.m_stack--; Changed(); return true; }
        return RemoveItem(item);
    }

    public void RemoveItem(string name, int amount, int itemQuality = -1, bool worldLevelBased = true)
    {
        foreach (var item in m_inventory.Where(i => i.m_shared.m_name == name && (itemQuality < 0 || i.m_quality == itemQuality)).ToList())
        {
            if (amount <= 0) break;
            int take = Math.Min(item.m_stack, amount);
            item.m_stack -= take;
            amount -= take;
            if (item.m_stack <= 0) m_inventory.Remove(item);
        }
        Changed();
    }

    public void RemoveUnequipped()
    {
        m_inventory.RemoveAll(i => !i.m_equipped && !i.m_shared.m_questItem);
        Changed();
    }

    /// <summary>Takes over every unequipped item of the dead player's inventory, in the same cells.</summary>
    public void MoveInventoryToGrave(Inventory original)
    {
        m_inventory.Clear();
        m_width = original.m_width;
        m_height = original.m_height;
        foreach (var item in original.m_inventory.Where(i => !i.m_equipped).ToList())
        {
            original.m_inventory.Remove(item);
            m_inventory.Add(item);
        }
        original.Changed();
        Changed();
    }

    /// <summary>
    /// Load reads back exactly this field order: count, then per item the prefab name, stack,
    /// durability, quality, variant, grid x, grid y and equipped. The game's save format also
    /// carries a version and more item fields, so the two layouts do not match.
    /// </summary>
    public void Save(ZPackage pkg)
    {
        pkg.Write(m_inventory.Count);
        foreach (var i in m_inventory)
        {
            pkg.Write(i.m_dropPrefab ? i.m_dropPrefab.name : "");
            pkg.Write(i.m_stack); pkg.Write(i.m_durability); pkg.Write(i.m_quality); pkg.Write(i.m_variant);
            pkg.Write(i.m_gridPos.x); pkg.Write(i.m_gridPos.y); pkg.Write(i.m_equipped);
        }
    }

    public void Load(ZPackage pkg)
    {
        m_inventory.Clear();
        int n = pkg.ReadInt();
        for (int k = 0; k < n; k++)
        {
            string prefab = pkg.ReadString();
            GameObject go = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefab) : null;
            ItemDrop.ItemData item = go != null ? go.GetComponent<ItemDrop>().m_itemData.Clone() : new ItemDrop.ItemData();
            item.m_dropPrefab = go;
            item.m_stack = pkg.ReadInt(); item.m_durability = pkg.ReadSingle(); item.m_quality = pkg.ReadInt(); item.m_variant = pkg.ReadInt();
            item.m_gridPos = new Vector2i(pkg.ReadInt(), pkg.ReadInt()); item.m_equipped = pkg.ReadBool();
            m_inventory.Add(item);
        }
        Changed();
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();

    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }
    public GameObject GetItemPrefab(string name) => m_items.Find(i => i && i.name == name);
}

public class Recipe : Object
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public bool m_requireOnlyOneIngredient;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class Piece : MonoBehaviour
{
    public enum PieceCategory { Misc, Crafting, BuildingWorkbench, BuildingStonecutter, Furniture, Feasts, Food, Meads }

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;
        public int GetAmount(int qualityLevel) => qualityLevel <= 1 ? m_amount : (qualityLevel - 1) * m_amountPerLevel;
    }

    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public PieceCategory m_category;
    public Requirement[] m_resources = new Requirement[0];
    public bool m_groundOnly, m_clipEverything, m_randomInitBuildRotation, m_cultivatedGroundOnly;
    public bool m_canBeRemoved = true;
    public bool m_enabled = true;
    public Heightmap.Biome m_onlyInBiome;
    public float m_spaceRequirement;
    private long m_creator;

    public long GetCreator() => m_creator;
    public void SetCreator(long uid) => m_creator = uid;
    public GlobalKeys FreeBuildKey() => GlobalKeys.NoBuildCost;
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
    public int m_selectedPiece;
    public Piece GetSelectedPiece() =>
        m_pieces.Count == 0 ? null : m_pieces[Mathf.Clamp(m_selectedPiece, 0, m_pieces.Count - 1)].GetComponent<Piece>();
}

public class StatusEffect : Object
{
    public string m_name = "";
    public int NameHash() => name.GetStableHashCode();
}

public class SE_Stats : StatusEffect
{
    public float m_addMaxCarryWeight;
}

/// <summary>The status effects active on one character.</summary>
public class SEMan
{
    private readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();
    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f, int worldLevel = -1)
    {
        if (!HaveStatusEffect(statusEffect.NameHash())) m_statusEffects.Add(statusEffect);
        return statusEffect;
    }
    public bool RemoveStatusEffect(int nameHash, bool quiet = false) => m_statusEffects.RemoveAll(s => s.NameHash() == nameHash) > 0;
    public bool HaveStatusEffect(int nameHash) => m_statusEffects.Exists(s => s.NameHash() == nameHash);
}

public class HitData
{
    [Serializable]
    public struct DamageTypes
    {
        public float m_damage, m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;
        public float GetTotalDamage() => m_damage + m_blunt + m_slash + m_pierce + m_chop + m_pickaxe + m_fire + m_frost + m_lightning + m_poison + m_spirit;
        public void Modify(float m)
        {
            m_damage *= m; m_blunt *= m; m_slash *= m; m_pierce *= m; m_chop *= m; m_pickaxe *= m;
            m_fire *= m; m_frost *= m; m_lightning *= m; m_poison *= m; m_spirit *= m;
        }
        internal DamageTypes Add(DamageTypes per, int times)
        {
            var d = this;
            d.m_damage += per.m_damage * times; d.m_blunt += per.m_blunt * times; d.m_slash += per.m_slash * times;
            d.m_pierce += per.m_pierce * times; d.m_fire += per.m_fire * times; d.m_frost += per.m_frost * times;
            d.m_lightning += per.m_lightning * times; d.m_poison += per.m_poison * times; d.m_spirit += per.m_spirit * times;
            return d;
        }
    }

    public DamageTypes m_damage;
    public Character m_attacker;
    public Character GetAttacker() => m_attacker;
    public float GetTotalDamage() => m_damage.GetTotalDamage();
    public void ApplyModifier(float multiplier) => m_damage.Modify(multiplier);
}
