// Stand-in for the game's characters: Character, Humanoid, Player, Skills, taming, breeding, the enemy
// hud and the game object. Health, inventory, equipment and skills are kept; there are no game rules.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public class Character : MonoBehaviour
{
    private static readonly List<Character> s_characters = new List<Character>();
    public string m_name = "";
    /// <summary>Maximum health.</summary>
    public float m_health = 100f;
    public bool m_tamed;
    protected ZNetView m_nview;
    protected SEMan m_seman = new SEMan();
    private HitData m_lastHit;
    private float m_currentHealth = -1f;
    private int m_level = 1;
    private bool m_dead;

    protected virtual void Awake()
    {
        s_characters.Add(this);
        m_nview = GetComponent<ZNetView>();
    }
    protected virtual void OnDestroy() => s_characters.Remove(this);

    public static List<Character> GetAllCharacters() => s_characters;
    public virtual bool IsPlayer() => false;
    public bool IsTamed() => m_tamed;
    public void SetTamed(bool tamed) => m_tamed = tamed;
    public bool IsDead() => m_dead;
    public int GetLevel() => m_level;
    public void SetLevel(int level) => m_level = level;
    public float GetMaxHealth() => m_health;
    public float GetHealth() => m_currentHealth < 0f ? m_health : m_currentHealth;
    public void SetHealth(float health) => m_currentHealth = Mathf.Clamp(health, 0f, m_health);
    public SEMan GetSEMan() => m_seman;
    public Vector3 GetCenterPoint() => transform.position + Vector3.up;
    public virtual string GetHoverText() => "";
    public virtual string GetHoverName() => m_name;
    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null) { }

    /// <summary>A hit: the damage is taken from health, and at zero the character dies.</summary>
    public void RPC_Damage(long sender, HitData hit)
    {
        if (IsDead()) return;
        m_lastHit = hit;
        SetHealth(GetHealth() - hit.GetTotalDamage());
        if (GetHealth() <= 0f) OnDeath();
    }

    protected virtual void OnDeath()
    {
        m_dead = true;
        Object.Destroy(gameObject);
    }
}

public class Humanoid : Character
{
    protected Inventory m_inventory;
    protected ItemDrop.ItemData m_rightItem, m_leftItem, m_helmetItem, m_chestItem, m_legItem, m_shoulderItem, m_utilityItem, m_trinketItem;
    protected ItemDrop.ItemData m_hiddenRightItem, m_hiddenLeftItem;

    public ItemDrop.ItemData RightItem => m_rightItem;
    public ItemDrop.ItemData LeftItem => m_leftItem;

    protected override void Awake()
    {
        base.Awake();
        m_inventory = new Inventory("Inventory", null, 8, 4);
    }

    public Inventory GetInventory() => m_inventory;

    private ref ItemDrop.ItemData SlotFor(ItemDrop.ItemData item, ref bool ok)
    {
        ok = true;
        switch (item.m_shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.Shield: return ref m_leftItem;
            case ItemDrop.ItemData.ItemType.Helmet: return ref m_helmetItem;
            case ItemDrop.ItemData.ItemType.Chest: return ref m_chestItem;
            case ItemDrop.ItemData.ItemType.Legs: return ref m_legItem;
            case ItemDrop.ItemData.ItemType.Shoulder: return ref m_shoulderItem;
            case ItemDrop.ItemData.ItemType.Utility: return ref m_utilityItem;
            case ItemDrop.ItemData.ItemType.Trinket: return ref m_trinketItem;
            case ItemDrop.ItemData.ItemType.OneHandedWeapon:
            case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
            case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
            case ItemDrop.ItemData.ItemType.Bow:
            case ItemDrop.ItemData.ItemType.Tool:
            case ItemDrop.ItemData.ItemType.Torch:
            case ItemDrop.ItemData.ItemType.Attach_Atgeir:
                return ref m_rightItem;
        }
        ok = false;
        return ref m_rightItem;
    }

    /// <summary>Puts the item into its equipment slot; what held that slot is taken off.</summary>
    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        bool ok = false;
        ref ItemDrop.ItemData slot = ref SlotFor(item, ref ok);
        if (!ok) return false;
        if (slot != null && slot != item) UnequipItem(slot, triggerEquipEffects);
        slot = item;
        item.m_equipped = true;
        if (item.m_shared.m_equipStatusEffect != null) m_seman.AddStatusEffect(item.m_shared.m_equipStatusEffect);
        return true;
    }

    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null) return;
        bool ok = false;
        ref ItemDrop.ItemData slot = ref SlotFor(item, ref ok);
        if (ok && slot == item) slot = null;
        item.m_equipped = false;
        if (item.m_shared.m_equipStatusEffect != null) m_seman.RemoveStatusEffect(item.m_shared.m_equipStatusEffect.NameHash());
    }

    public void UnequipAllItems()
    {
        foreach (var item in new[] { m_rightItem, m_leftItem, m_helmetItem, m_chestItem, m_legItem, m_shoulderItem, m_utilityItem, m_trinketItem })
            UnequipItem(item);
    }

    /// <summary>Puts the hand items away; false when the hands were empty.</summary>
    public bool HideHandItems()
    {
        if (m_leftItem == null && m_rightItem == null) return false;
        m_hiddenLeftItem = m_leftItem;
        m_hiddenRightItem = m_rightItem;
        UnequipItem(m_leftItem);
        UnequipItem(m_rightItem);
        return true;
    }

    /// <summary>Eats a consumable (one of the stack goes), otherwise equips or takes off the item.</summary>
    public void UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui = false)
    {
        if (inventory == null) inventory = m_inventory;
        if (item == null || !inventory.ContainsItem(item)) return;
        // Only one item of the stack is removed. Unlike the game, no food or food effect is
        // applied, and there is no check for being already full.
        if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable) inventory.RemoveOneItem(item);
        else if (item.m_equipped) UnequipItem(item);
        else EquipItem(item);
    }

    public void DrainEquipedItemDurability(ItemDrop.ItemData item, float dt)
    {
        // Durability falls by dt, one point per second, and ignores the item's own drain rate. The
        // game scales the loss by that rate.
        item.m_durability = Mathf.Max(0f, item.m_durability - dt);
    }
}

public class PlayerProfile
{
    public string m_playerName = "Player";
    public long m_playerID = 1;
    public string GetName() => m_playerName;
    public long GetPlayerID() => m_playerID;
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    private static readonly List<Player> s_players = new List<Player>();

    public float m_maxCarryWeight = 300f;
    public float m_maxPlaceDistance = 5f;
    public float m_maxInteractDistance = 5f;
    public float m_autoPickupRange = 2f;
    public GameObject m_tombstone;
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    /// <summary>What the player looks at.</summary>
    public GameObject m_hovering;
    /// <summary>The ship whose helm the player holds.</summary>
    public Ship m_controlledShip;
    public long m_playerID = 1;
    public bool m_noPlacementCost;

    private Skills m_skills;
    private GameObject m_placementGhost;
    private int m_placeRotation;
    private CraftingStation m_currentStation;
    private readonly Dictionary<string, string> m_uniques = new Dictionary<string, string>();
    private bool m_teleporting;
    private Vector3 m_teleportTargetPos;
    private Quaternion m_teleportTargetRot;

    protected override void Awake()
    {
        base.Awake();
        s_players.Add(this);
        m_skills = GetComponent<Skills>() ?? gameObject.AddComponent<Skills>();
        if (m_tombstone == null) m_tombstone = Host.Prefab("Player_tombstone", typeof(Container), typeof(TombStone));
    }
    protected override void OnDestroy() { base.OnDestroy(); s_players.Remove(this); }

    private void Update()
    {
        UpdateTeleport();
        if (this == m_localPlayer) UpdatePlacement(true, Time.deltaTime);
    }

    public static List<Player> GetAllPlayers() => s_players;
    public override bool IsPlayer() => true;
    public long GetPlayerID() => m_playerID;
    public GameObject GetHoverObject() => m_hovering;
    public Skills GetSkills() => m_skills;
    public void RaiseSkill(Skills.SkillType skill, float value = 1f) => m_skills.RaiseSkill(skill, value);
    public float GetSkillFactor(Skills.SkillType skill) => m_skills.GetSkillFactor(skill);
    public Ship GetControlledShip() => m_controlledShip;
    public bool IsTeleporting() => m_teleporting;
    public bool IsEquipActionQueued(ItemDrop.ItemData item) => false;
    public bool IsTeleportable(bool allowAllItems) => allowAllItems || m_inventory.GetAllItems().All(i => i.m_shared.m_teleportable);

    public override void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        if (this == m_localPlayer && MessageHud.instance != null) MessageHud.instance.ShowMessage(type, msg, amount, icon);
    }

    public void OnSpawned(bool spawnValkyrie) { }

    /// <summary>Starts a teleport; the player arrives in the next frame (UpdateTeleport).</summary>
    public bool TeleportTo(Vector3 pos, Quaternion rot, bool distantTeleport)
    {
        if (m_teleporting) return false;
        m_teleporting = true;
        m_teleportTargetPos = pos;
        m_teleportTargetRot = rot;
        return true;
    }

    private void UpdateTeleport()
    {
        if (!m_teleporting) return;
        transform.SetPositionAndRotation(m_teleportTargetPos, m_teleportTargetRot);
        m_teleporting = false;
    }

    public bool TryGetUniqueKeyValue(string key, out string value) => m_uniques.TryGetValue(key, out value);
    public void AddUniqueKeyValue(string key, string value) => m_uniques[key] = value;

    public void SetInventorySize(int rows)
    {
        m_inventory.SetHeight(rows);
        AddUniqueKeyValue("invrows", rows.ToString());
        DropInvalidItems();
    }

    /// <summary>Items outside the grid fall to the ground.</summary>
    public void DropInvalidItems()
    {
        foreach (var item in m_inventory.GetAllItems().ToList())
        {
            if (item.m_gridPos.x < m_inventory.GetWidth() && item.m_gridPos.y < m_inventory.GetHeight()) continue;
            UnequipItem(item);
            m_inventory.RemoveItem(item);
            ItemDrop.DropItem(item, item.m_stack, transform.position, transform.rotation);
        }
    }

    public void UseHotbarItem(int index)
    {
        var item = m_inventory.GetItemAt(index - 1, 0);
        if (item != null) UseItem(null, item, false);
    }

    public CraftingStation GetCurrentCraftingStation() => m_currentStation;
    public void SetCraftingStation(CraftingStation station)
    {
        if (m_currentStation == station) return;
        m_currentStation = station;
        if (station) HideHandItems();
    }

    // ---- building ----
    private PieceTable BuildPieces => m_rightItem?.m_shared.m_buildPieces;
    public bool InPlaceMode() => BuildPieces != null;
    public bool PlacementCostDisabled => m_noPlacementCost;

    private void UpdatePlacement(bool takeInput, float dt)
    {
        if (!InPlaceMode()) { UpdatePlacementGhost(false); return; }
        float wheel = ZInput.GetMouseScrollWheel();
        if (takeInput && wheel != 0f) m_placeRotation += wheel > 0f ? 1 : -1;
        UpdatePlacementGhost(false);
    }

    /// <summary>A copy of the selected piece, two metres in front of the player on the ground.</summary>
    private void UpdatePlacementGhost(bool flashGuardStone)
    {
        Piece selected = BuildPieces?.GetSelectedPiece();
        if (selected == null)
        {
            if (m_placementGhost) Object.Destroy(m_placementGhost);
            m_placementGhost = null;
            return;
        }
        if (!m_placementGhost || m_placementGhost.name != selected.name)
        {
            if (m_placementGhost) Object.Destroy(m_placementGhost);
            ZNetView.m_forceDisableInit = true;
            m_placementGhost = Object.Instantiate(selected.gameObject);
            ZNetView.m_forceDisableInit = false;
            m_placementGhost.name = selected.name;
        }
        Vector3 p = transform.position + transform.forward * 2f;
        if (ZoneSystem.instance != null) p.y = ZoneSystem.instance.GetGroundHeight(p);
        m_placementGhost.transform.SetPositionAndRotation(p, Quaternion.Euler(0f, m_placeRotation * 22.5f, 0f));
    }

    /// <summary>Places the piece at the ghost when the player has its resources.</summary>
    public bool TryPlacePiece(Piece piece)
    {
        if (piece == null || !m_placementGhost) return false;
        if (!m_noPlacementCost && piece.m_resources.Any(r => r.m_resItem && m_inventory.CountItems(r.m_resItem.m_itemData.m_shared.m_name) < r.m_amount)) return false;
        PlacePiece(piece, m_placementGhost.transform.position, m_placementGhost.transform.rotation, true, false);
        if (!m_noPlacementCost) ConsumeResources(piece.m_resources, 0, -1, 1);
        return true;
    }

    public void PlacePiece(Piece piece, Vector3 pos, Quaternion rot, bool doAttack, bool fromGrid)
    {
        var go = Object.Instantiate(piece.gameObject, pos, rot);
        go.GetComponent<Piece>()?.SetCreator(GetPlayerID());
    }

    public void ConsumeResources(Piece.Requirement[] requirements, int qualityLevel, int itemQuality = -1, int multiplier = 1)
    {
        foreach (var r in requirements)
            if (r.m_resItem) m_inventory.RemoveItem(r.m_resItem.m_itemData.m_shared.m_name, r.GetAmount(qualityLevel) * multiplier, itemQuality);
    }

    // ---- death and saving ----
    protected override void OnDeath()
    {
        // The player is not destroyed here: the tombstone is made, skills drop and health refills.
        // The game instead destroys the dead player and spawns a new one.
        CreateTombStone();
        m_skills.OnDeath();
        SetHealth(GetMaxHealth());
    }

    /// <summary>Moves the inventory into a tombstone made from m_tombstone.</summary>
    private void CreateTombStone()
    {
        if (m_inventory.GetAllItems().Count == 0) return;
        if (ZoneSystem.instance == null || !ZoneSystem.instance.GetGlobalKey(GlobalKeys.DeathKeepEquip)) UnequipAllItems();
        var go = Object.Instantiate(m_tombstone, GetCenterPoint(), transform.rotation);
        go.GetComponent<Container>().GetInventory().MoveInventoryToGrave(m_inventory);
        go.GetComponent<TombStone>()?.Setup(Game.instance != null ? Game.instance.GetPlayerProfile().GetName() : m_name, GetPlayerID());
    }

    /// <summary>
    /// Only the custom data and the inventory are written. This layout does not match the game's
    /// player save, which also holds stats, known recipes and other state.
    /// </summary>
    public void Save(ZPackage pkg)
    {
        pkg.Write(m_customData.Count);
        foreach (var kv in m_customData) { pkg.Write(kv.Key); pkg.Write(kv.Value); }
        m_inventory.Save(pkg);
    }

    public void Load(ZPackage pkg)
    {
        m_customData.Clear();
        int n = pkg.ReadInt();
        for (int i = 0; i < n; i++) m_customData[pkg.ReadString()] = pkg.ReadString();
        m_inventory.Load(pkg);
        foreach (var item in m_inventory.GetAllItems()) if (item.m_equipped) EquipItem(item);
    }
}

public class Skills : MonoBehaviour
{
    public enum SkillType
    {
        None = 0, Swords = 1, Knives = 2, Clubs = 3, Polearms = 4, Spears = 5, Blocking = 6, Axes = 7, Bows = 8,
        ElementalMagic = 9, BloodMagic = 10, Unarmed = 11, Pickaxes = 12, WoodCutting = 13, Crossbows = 14,
        Jump = 100, Sneak = 101, Run = 102, Swim = 103, Fishing = 104, Cooking = 105, Farming = 106, Crafting = 107,
        Dodge = 108, Ride = 110, All = 999
    }

    [Serializable]
    public class SkillDef
    {
        public SkillType m_skill;
        public string m_name, m_description;
        public float m_increseStep = 1f;
        public Sprite m_icon;
    }

    public class Skill
    {
        public SkillDef m_info;
        public float m_level;
    }

    /// <summary>Skills that mods add, by type.</summary>
    public static readonly Dictionary<SkillType, SkillDef> s_customSkills = new Dictionary<SkillType, SkillDef>();
    public float m_DeathLowerFactor = 0.25f;
    private readonly Dictionary<SkillType, Skill> m_skillData = new Dictionary<SkillType, Skill>();

    private Skill GetSkill(SkillType skillType)
    {
        if (!m_skillData.TryGetValue(skillType, out Skill s))
        {
            if (!s_customSkills.TryGetValue(skillType, out SkillDef def)) def = new SkillDef { m_skill = skillType, m_name = skillType.ToString() };
            m_skillData[skillType] = s = new Skill { m_info = def };
        }
        return s;
    }

    public List<Skill> GetSkillList() => m_skillData.Values.ToList();
    public float GetSkillLevel(SkillType skillType) => GetSkill(skillType).m_level;
    public float GetSkillFactor(SkillType skillType) => GetSkillLevel(skillType) / 100f;

    /// <summary>The skill rises by its step times the factor, up to 100.</summary>
    public void RaiseSkill(SkillType skillType, float factor = 1f)
    {
        if (skillType == SkillType.None) return;
        Skill s = GetSkill(skillType);
        // Here the step is added straight onto the level. The game instead gathers progress in an
        // accumulator and raises the level by whole points.
        s.m_level = Mathf.Min(100f, s.m_level + s.m_info.m_increseStep * factor);
    }

    public void OnDeath() => LowerAllSkills(m_DeathLowerFactor * Game.m_skillReductionRate);
    public void LowerAllSkills(float factor)
    {
        foreach (Skill s in m_skillData.Values) s.m_level -= s.m_level * factor;
    }
}

public class Game : MonoBehaviour
{
    public static Game instance;
    public static float m_skillReductionRate = 1f;
    private readonly PlayerProfile m_playerProfile = new PlayerProfile();

    private void Awake() => instance = this;
    private void Start() { }
    private void OnDestroy() { if (instance == this) instance = null; }
    public PlayerProfile GetPlayerProfile() => m_playerProfile;
}

public class BaseAI : MonoBehaviour
{
    protected ZNetView m_nview;
    private bool m_alerted;

    protected virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview != null && m_nview.IsValid() && m_nview.GetZDO().GetLong("spawntime") == 0L && ZNet.instance != null)
            m_nview.GetZDO().Set("spawntime", ZNet.instance.GetTime().Ticks);
    }

    public bool IsAlerted() => m_alerted;
    public void SetAlerted(bool alert) => m_alerted = alert;
    public TimeSpan GetTimeSinceSpawned()
    {
        if (m_nview == null || !m_nview.IsValid() || ZNet.instance == null) return TimeSpan.Zero;
        return ZNet.instance.GetTime() - new DateTime(m_nview.GetZDO().GetLong("spawntime"));
    }
}

public class MonsterAI : BaseAI
{
    public List<ItemDrop> m_consumeItems = new List<ItemDrop>();
    public Action<ItemDrop> m_onConsumedItem;
    private GameObject m_follow;

    public GameObject GetFollowTarget() => m_follow;
    public void SetFollowTarget(GameObject go) => m_follow = go;
}

public class Tameable : MonoBehaviour
{
    public float m_tamingTime = 1800f;
    public float m_fedDuration = 30f;
    public bool m_commandable;
    private Character m_character;
    private MonsterAI m_monsterAI;
    private ZNetView m_nview;

    private void Awake()
    {
        m_character = GetComponent<Character>();
        m_monsterAI = GetComponent<MonsterAI>();
        m_nview = GetComponent<ZNetView>();
        if (m_monsterAI != null) m_monsterAI.m_onConsumedItem = OnConsumedItem;
    }

    public void Tame()
    {
        if (m_character == null || m_character.IsTamed()) return;
        m_character.SetTamed(true);
    }

    /// <summary>Eating feeds the creature: it is no longer hungry for m_fedDuration seconds.</summary>
    private void OnConsumedItem(ItemDrop item)
    {
        if (m_nview != null && m_nview.IsValid() && ZNet.instance != null)
            m_nview.GetZDO().Set("TameLastFeeding", ZNet.instance.GetTime().Ticks);
    }

    public bool IsHungry()
    {
        if (m_nview == null || !m_nview.IsValid() || ZNet.instance == null) return false;
        long fed = m_nview.GetZDO().GetLong("TameLastFeeding");
        return fed == 0L || (ZNet.instance.GetTime() - new DateTime(fed)).TotalSeconds > m_fedDuration;
    }

    /// <summary>Follow the user, or stay when already following them.</summary>
    public void Command(Humanoid user, bool message = true)
    {
        if (!m_commandable || m_monsterAI == null) return;
        m_monsterAI.SetFollowTarget(m_monsterAI.GetFollowTarget() == user.gameObject ? null : user.gameObject);
    }

    public string GetHoverText() => m_character != null ? m_character.GetHoverName() : name;
}

public class Procreation : MonoBehaviour
{
    public int m_requiredLovePoints = 4;
    public float m_pregnancyDuration = 10f;
    public int m_maxCreatures = 4;
    public GameObject m_offspring;
    private ZNetView m_nview;
    private Character m_character;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_character = GetComponent<Character>();
    }

    public void MakePregnant() => m_nview.GetZDO().Set("pregnant", ZNet.instance.GetTime().Ticks);

    /// <summary>Gives birth: the offspring appears beside the mother with her level.</summary>
    public void Procreate()
    {
        m_nview.GetZDO().Set("pregnant", 0L);
        var go = Object.Instantiate(m_offspring, transform.position + transform.forward, transform.rotation);
        var child = go.GetComponent<Character>();
        if (child == null) return;
        child.SetTamed(m_character.IsTamed());
        child.SetLevel(m_character.GetLevel());
    }
}

public class Growup : MonoBehaviour
{
    public float m_growTime = 60f;
    /// <summary>
    /// Nothing grows in this stub. In the game, the young creature is replaced by its grown-up
    /// prefab once m_growTime has passed.
    /// </summary>
    private void Start() { }
}

public class CharacterDrop : MonoBehaviour
{
    [Serializable]
    public class Drop
    {
        public GameObject m_prefab;
        public float m_chance = 1f;
    }
    public List<Drop> m_drops = new List<Drop>();
    /// <summary>
    /// No drops happen in this stub. In the game, each listed prefab may drop, by its chance, when
    /// the character dies.
    /// </summary>
    private void Start() { }
}

/// <summary>One attack of a weapon: it uses up ammunition or the weapon itself.</summary>
[Serializable]
public class Attack
{
    public Humanoid m_character;
    public ItemDrop.ItemData m_weapon;

    public bool UseAmmo(out ItemDrop.ItemData ammoItem)
    {
        // The first Ammo item of any kind is used here. The game takes only ammunition that
        // matches the weapon's ammo type.
        ammoItem = m_character.GetInventory().GetAllItems().FirstOrDefault(i => i.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Ammo);
        return ammoItem != null && m_character.GetInventory().RemoveItem(ammoItem, 1);
    }

    public void ConsumeItem() => m_character.GetInventory().RemoveItem(m_weapon, 1);
}

/// <summary>Star rows above nearby creatures: level_2 shows one star, level_3 two.</summary>
public class EnemyHud : MonoBehaviour
{
    public class HudData
    {
        public Character m_character;
        public GameObject m_gui;
        public RectTransform m_level2, m_level3;
    }

    public static EnemyHud instance;
    public GameObject m_baseHud;
    public float m_maxShowDistance = 30f;
    private readonly Dictionary<Character, HudData> m_huds = new Dictionary<Character, HudData>();

    private void Awake()
    {
        instance = this;
        if (m_baseHud != null) return;
        m_baseHud = Host.Prefab("BaseHud", typeof(RectTransform));
        var l2 = Host.Child(m_baseHud, "level_2", typeof(RectTransform));
        Host.Child(l2, "star", typeof(RectTransform), typeof(UnityEngine.UI.Image));
        var l3 = Host.Child(m_baseHud, "level_3", typeof(RectTransform));
        for (int i = 0; i < 2; i++)
            ((RectTransform)Host.Child(l3, "star", typeof(RectTransform), typeof(UnityEngine.UI.Image)).transform).anchoredPosition = new Vector2(i * 16f, 0f);
    }

    private void Update() => UpdateHuds(Player.m_localPlayer, Time.deltaTime);

    private void UpdateHuds(Player player, float dt)
    {
        foreach (var c in m_huds.Keys.Where(c => c == null).ToList()) { Object.Destroy(m_huds[c].m_gui); m_huds.Remove(c); }
        if (player == null) return;
        foreach (Character c in Character.GetAllCharacters())
        {
            if (c == player || Vector3.Distance(c.transform.position, player.transform.position) > m_maxShowDistance) continue;
            if (!m_huds.TryGetValue(c, out HudData hud))
            {
                var gui = Object.Instantiate(m_baseHud, transform);
                m_huds[c] = hud = new HudData
                {
                    m_character = c, m_gui = gui,
                    m_level2 = (RectTransform)gui.transform.Find("level_2"), m_level3 = (RectTransform)gui.transform.Find("level_3")
                };
            }
            // Only the level stars are handled here, while the game's hud also shows the
            // creature's name and a health bar.
            hud.m_level2.gameObject.SetActive(c.GetLevel() == 2);
            hud.m_level3.gameObject.SetActive(c.GetLevel() == 3);
        }
    }
}
