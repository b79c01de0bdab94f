// Stand-in for the game's world objects: pickables, plants, hives, fermenters, fires, building pieces,
// containers, ships, doors, turrets, portals, day and night, terrain, wards and the map.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Holds world objects whose state lives in each object's ZDO or fields and changes on interaction
/// or on every frame. Portals, wards, locations and heightmaps are found by scene-wide lookups, and
/// timed state reads ZNet time. Most game rules are reduced to the state changes shown.
/// </summary>
public enum GlobalKeys { NoBuildCost, DeathKeepEquip, DeathDeleteItems, DeathDeleteUnequipped }

public static class ShaderProps
{
    public static readonly int _Color = "_Color".GetStableHashCode();
    public static readonly int _EmissionColor = "_EmissionColor".GetStableHashCode();
}

/// <summary>Keeps the material values set per object and property.</summary>
public class MaterialMan : MonoBehaviour
{
    public static MaterialMan instance;
    public readonly Dictionary<GameObject, Dictionary<int, object>> m_values = new Dictionary<GameObject, Dictionary<int, object>>();
    private void Awake() => instance = this;
    public void SetValue<T>(GameObject go, int nameID, T value)
    {
        if (!m_values.TryGetValue(go, out var props)) m_values[go] = props = new Dictionary<int, object>();
        props[nameID] = value;
    }
    public void ResetValue(GameObject go, int nameID) { if (m_values.TryGetValue(go, out var props)) props.Remove(nameID); }
}

public class Pickable : MonoBehaviour
{
    public GameObject m_itemPrefab;
    public int m_amount = 1;
    public string m_overrideName = "";
    public float m_respawnTimeMinutes;
    public GameObject m_hideWhenPicked;
    private ZNetView m_nview;

    public int GetEnabled => 1;

    private void Awake() => m_nview = GetComponent<ZNetView>();

    public bool GetPicked() => m_nview != null && m_nview.IsValid() && m_nview.GetZDO().GetBool(ZDOVars.s_picked);

    /// <summary>Stores the picked state and, when picked, the time in network ticks.</summary>
    public void SetPicked(bool picked)
    {
        if (m_nview == null || !m_nview.IsValid()) return;
        m_nview.GetZDO().Set(ZDOVars.s_picked, picked);
        if (picked && ZNet.instance != null) m_nview.GetZDO().Set(ZDOVars.s_pickedTime, ZNet.instance.GetTime().Ticks);
        if (m_hideWhenPicked) m_hideWhenPicked.SetActive(!picked);
    }

    public string GetHoverName() => string.IsNullOrEmpty(m_overrideName) && m_itemPrefab ? m_itemPrefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_name : m_overrideName;
    public string GetHoverText() => GetPicked() ? "" : GetHoverName() + "\n[E] $inventory_pickup";

    /// <summary>Picks: the item goes into the user's inventory.</summary>
    public bool Interact(Humanoid character, bool repeat, bool alt)
    {
        // Adds the item straight to the inventory, where the game drops it into the world, and
        // nothing here respawns a picked item after m_respawnTimeMinutes.
        if (GetPicked() || m_itemPrefab == null) return false;
        var item = m_itemPrefab.GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_dropPrefab = m_itemPrefab;
        item.m_stack = m_amount;
        character.GetInventory().AddItem(item);
        SetPicked(true);
        return true;
    }
}

public class Vine : MonoBehaviour { }

public class Plant : MonoBehaviour
{
    public string m_name = "Plant";
    public GameObject[] m_grownPrefabs = new GameObject[0];
    public float m_growRadius = 0.5f;
    public float m_growTime = 3000f;
    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        // Only records plantTime; unlike in the game, the plant never grows into m_grownPrefabs.
        if (m_nview != null && m_nview.IsValid() && ZNet.instance != null && m_nview.GetZDO().GetLong("plantTime") == 0L)
            m_nview.GetZDO().Set("plantTime", ZNet.instance.GetTime().Ticks);
    }

    public string GetHoverText() => m_name;
    private double TimeSincePlanted() => (ZNet.instance.GetTime() - new DateTime(m_nview.GetZDO().GetLong("plantTime"))).TotalSeconds;
    private float GetGrowTime() => m_growTime;
}

public class Beehive : MonoBehaviour
{
    public string m_name = "Beehive";
    public int m_maxHoney = 4;
    public float m_secPerUnit = 1200f;
    private ZNetView m_nview;

    private void Awake() => m_nview = GetComponent<ZNetView>();

    public string GetHoverText() => m_name + " ( " + m_nview.GetZDO().GetInt(ZDOVars.s_level) + " / " + m_maxHoney + " )";

    /// <summary>Empties a hive that holds honey.</summary>
    public bool Interact(Humanoid character, bool repeat, bool alt)
    {
        // Resets the level without giving honey, and nothing here raises the level over time as
        // the game's hive does.
        if (m_nview == null || !m_nview.IsValid() || m_nview.GetZDO().GetInt(ZDOVars.s_level) <= 0) return false;
        m_nview.GetZDO().Set(ZDOVars.s_level, 0);
        return true;
    }
}

public class Fermenter : MonoBehaviour
{
    [Serializable]
    public class ItemConversion
    {
        public ItemDrop m_from, m_to;
    }
    public string m_name = "Fermenter";
    public float m_fermentationDuration = 2400f;
    public List<ItemConversion> m_conversion = new List<ItemConversion>();
    private ZNetView m_nview;

    private void Awake() => m_nview = GetComponent<ZNetView>();
    public string GetHoverText() => m_name;

    /// <summary>Seconds since fermenting started, or -1 when the fermenter is empty.</summary>
    private double GetFermentationTime()
    {
        long start = m_nview.GetZDO().GetLong("StartTime");
        return start == 0L ? -1.0 : (ZNet.instance.GetTime() - new DateTime(start)).TotalSeconds;
    }
}

public class CookingStation : MonoBehaviour
{
    [Serializable]
    public class ItemConversion
    {
        public ItemDrop m_from, m_to;
    }
    public List<ItemConversion> m_conversion = new List<ItemConversion>();
    public bool m_useFuel;
    public int m_maxFuel = 10;
    public float m_secPerFuel = 5000f;

    private void Update() => UpdateCooking();

    /// <summary>Burns fuel while the station uses it.</summary>
    private void UpdateCooking()
    {
        var zdo = GetComponent<ZNetView>()?.GetZDO();
        if (zdo == null || !m_useFuel) return;
        zdo.Set("fuel", Mathf.Max(0f, zdo.GetFloat("fuel") - Time.deltaTime / m_secPerFuel));
    }
}

public class Fireplace : MonoBehaviour
{
    public float m_maxFuel = 10f;
    public float m_secPerFuel = 3f;

    private void Update() => UpdateFireplace();

    /// <summary>Burns fuel from the ZDO.</summary>
    private void UpdateFireplace()
    {
        var zdo = GetComponent<ZNetView>()?.GetZDO();
        if (zdo == null) return;
        // Burns fuel on every peer on every frame, while the game burns fuel only on the owner.
        zdo.Set("fuel", Mathf.Max(0f, zdo.GetFloat("fuel") - Time.deltaTime / m_secPerFuel));
    }
}

public class SmokeSpawner : MonoBehaviour
{
    public GameObject m_smokePrefab;
    private void Update() => Spawn();
    private void Spawn() { if (m_smokePrefab) Object.Instantiate(m_smokePrefab, transform.position, Quaternion.identity); }
}

public class WearNTear : MonoBehaviour
{
    public float m_health = 100f;
    private void Update() => UpdateWear(Time.deltaTime);

    /// <summary>Weather wears a piece without a roof; water wears a piece below the water level.</summary>
    private void UpdateWear(float dt)
    {
        if (!HaveRoof()) m_health -= dt;
        if (IsUnderWater()) m_health -= dt;
    }
    /// <summary>
    /// Always false, so every piece takes weather wear; the game tests for a roof above the piece.
    /// </summary>
    private bool HaveRoof() => false;
    private bool IsUnderWater() => ZoneSystem.instance != null && transform.position.y < ZoneSystem.instance.m_waterLevel;
}

public class CircleProjector : MonoBehaviour { public float m_radius = 5f; }
public class StationExtension : MonoBehaviour { public float m_maxStationDistance = 5f; }

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
    public float m_rangeBuild = 10f;
    public bool m_craftRequireRoof = true;
    public GameObject m_areaMarker;
    private void Start() { }
}

public class Container : MonoBehaviour
{
    public enum PrivacySetting { Private, Group, Public }
    public string m_name = "Chest";
    public int m_width = 3;
    public int m_height = 2;
    public PrivacySetting m_privacy = PrivacySetting.Public;
    public GameObject m_open, m_closed;
    public bool m_inUse;
    private ZNetView m_nview;
    private Inventory m_inventory;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_inventory = new Inventory(m_name, null, m_width, m_height);
    }

    public Inventory GetInventory() => m_inventory;
    public bool IsInUse() => m_inUse;
    public bool CheckAccess(long playerID) => m_privacy != PrivacySetting.Private || GetComponent<Piece>() == null || GetComponent<Piece>().GetCreator() == playerID;
    public string GetHoverText() => m_name + "\n[E] $piece_container_open";
}

public class TombStone : MonoBehaviour
{
    public string m_ownerName;
    public long m_owner;
    public void Setup(string ownerName, long ownerUID) { m_ownerName = ownerName; m_owner = ownerUID; }

    /// <summary>Looting: every item moves back into the character's inventory, then the stone goes.</summary>
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        Inventory inv = GetComponent<Container>().GetInventory();
        foreach (var item in inv.GetAllItems().ToList())
        {
            inv.RemoveItem(item);
            character.GetInventory().AddItem(item);
        }
        Object.Destroy(gameObject);
        return true;
    }
}

public class Vagon : MonoBehaviour { }

public class Ship : MonoBehaviour
{
    public float m_sailForceFactor = 0.1f;
    public float m_backwardForce = 50f;
    public bool m_reverse;
    public Rigidbody m_body;

    private void Awake() => m_body = GetComponent<Rigidbody>();
    public float GetSpeed() => m_body != null ? Vector3.Dot(m_body.linearVelocity, transform.forward) : 0f;
    /// <summary>
    /// dt is ignored and wind plays no part, unlike the game's sail force, which depends on the
    /// wind direction.
    /// </summary>
    public Vector3 GetSailForce(float sailSize, float dt) => transform.forward * (m_sailForceFactor * sailSize);

    /// <summary>One physics step: sail force forward, or backward force when rowing back.</summary>
    public void CustomFixedUpdate(float fixedDeltaTime)
    {
        if (m_body == null) return;
        m_body.linearVelocity += (m_reverse ? -transform.forward * m_backwardForce : GetSailForce(1f, fixedDeltaTime)) * fixedDeltaTime;
    }
}

public class Door : MonoBehaviour
{
    public ItemDrop m_keyItem;
    private ZNetView m_nview;
    private void Awake() => m_nview = GetComponent<ZNetView>();

    /// <summary>Opens a closed door and closes an open one.</summary>
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        // m_keyItem is not checked and opening always sets state 1, where the game requires the
        // key and opens to 1 or -1 depending on the user's side.
        if (hold || m_nview == null || !m_nview.IsValid()) return false;
        var zdo = m_nview.GetZDO();
        zdo.Set("state", zdo.GetInt("state") == 0 ? 1 : 0);
        return true;
    }
}

public class Turret : MonoBehaviour
{
    public bool m_targetPlayers = true;
    public bool m_targetTamed = true;
    private void Awake() { }
}

public class ParticleMist : MonoBehaviour
{
    private void Awake() { }
}

public class TeleportWorld : MonoBehaviour, TextReceiver
{
    public float m_exitDistance = 1f;
    public bool m_allowAllItems;
    private ZNetView m_nview;

    private void Awake() => m_nview = GetComponent<ZNetView>();

    public string GetText() => m_nview.GetZDO().GetString("tag");
    public void SetText(string text) => m_nview.GetZDO().Set("tag", text);
    public string GetHoverText() => "Portal \"" + GetText() + "\"\n[E] $piece_portal_settag";

    /// <summary>Asks for the portal's tag.</summary>
    public bool Interact(Humanoid human, bool hold, bool alt)
    {
        if (hold) return false;
        TextInput.instance?.RequestText(this, "$piece_portal_tag", 10);
        return true;
    }

    private TeleportWorld Target() =>
        Object.FindObjectsByType<TeleportWorld>(FindObjectsSortMode.None).FirstOrDefault(t => t != this && t.GetText() == GetText() && GetText().Length > 0);

    /// <summary>True when another portal carries the same tag.</summary>
    public bool TargetFound() => Target() != null;

    /// <summary>
    /// m_allowAllItems and the player's items are not checked, unlike the game, which refuses a
    /// player carrying items that may not teleport.
    /// </summary>
    public void Teleport(Player player)
    {
        TeleportWorld target = Target();
        if (target == null) return;
        Transform t = target.transform;
        player.TeleportTo(t.position + t.forward * target.m_exitDistance + Vector3.up, t.rotation, true);
    }
}

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;
    public long m_dayLengthSec = 1200L;
    private float m_smoothDayFraction;

    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }
    private void Update() => m_smoothDayFraction = GetDayFraction();

    public int GetCurrentDay() => ZNet.instance == null ? 0 : (int)(ZNet.instance.GetTimeSeconds() / m_dayLengthSec);

    /// <summary>The time of day from the network time, 0 and 1 at midnight.</summary>
    public float GetDayFraction()
    {
        double t = ZNet.instance == null ? 0.0 : ZNet.instance.GetTimeSeconds();
        return RescaleDayFraction((float)(t % m_dayLengthSec / m_dayLengthSec));
    }
    /// <summary>
    /// Returns the fraction unchanged, while the game rescales it so that day lasts longer than
    /// night.
    /// </summary>
    public float RescaleDayFraction(float fraction) => fraction;
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    public float m_waterLevel = 30f;
    private readonly HashSet<string> m_globalKeys = new HashSet<string>();

    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }
    public float GetGroundHeight(Vector3 p) { Heightmap h = Heightmap.FindHeightmap(p); return h != null ? h.transform.position.y : 0f; }
    public bool GetGlobalKey(GlobalKeys key) => m_globalKeys.Contains(key.ToString());
    public void SetGlobalKey(GlobalKeys key) => m_globalKeys.Add(key.ToString());
}

/// <summary>A square of ground around its position, flat at its height, of one biome.</summary>
public class Heightmap : MonoBehaviour
{
    [Flags]
    public enum Biome { None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16, AshLands = 32, DeepNorth = 64, Ocean = 256, Mistlands = 512 }

    private static readonly List<Heightmap> s_heightmaps = new List<Heightmap>();
    public Biome m_biome = Biome.Meadows;
    public float m_width = 64f;
    public bool m_cultivated;

    private void Awake() => s_heightmaps.Add(this);
    private void OnDestroy() => s_heightmaps.Remove(this);

    public static Heightmap FindHeightmap(Vector3 p) => s_heightmaps.FirstOrDefault(h =>
        Math.Abs(p.x - h.transform.position.x) <= h.m_width / 2f && Math.Abs(p.z - h.transform.position.z) <= h.m_width / 2f);
    public static Biome FindBiome(Vector3 p) => FindHeightmap(p)?.m_biome ?? Biome.None;
    public bool IsCultivated(Vector3 p) => m_cultivated;
}

public class Location : MonoBehaviour
{
    public bool m_noBuild = true;
    public float m_exteriorRadius = 20f;
    public static bool IsInsideNoBuildLocation(Vector3 p) =>
        Object.FindObjectsByType<Location>(FindObjectsSortMode.None).Any(l => l.m_noBuild && Vector3.Distance(l.transform.position, p) < l.m_exteriorRadius);
}

/// <summary>A ward: inside its radius only its creator has access.</summary>
public class PrivateArea : MonoBehaviour
{
    public float m_radius = 32f;
    /// <summary>
    /// flash and wardCheck are ignored, and any ward not made by the local player blocks access
    /// whether or not it is enabled; the game counts only enabled wards and also admits permitted
    /// players.
    /// </summary>
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        long me = Player.m_localPlayer != null ? Player.m_localPlayer.GetPlayerID() : 0L;
        return !Object.FindObjectsByType<PrivateArea>(FindObjectsSortMode.None).Any(a =>
            Vector3.Distance(a.transform.position, point) < a.m_radius + radius && a.GetComponent<Piece>()?.GetCreator() != me);
    }
}

/// <summary>The map: a grid of pixels, explored within a radius of the player.</summary>
public class Minimap : MonoBehaviour
{
    public static Minimap instance;
    public float m_exploreRadius = 100f;
    public float m_pixelSize = 64f;
    public bool m_largeMapOpen;
    private readonly HashSet<long> m_explored = new HashSet<long>();

    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }
    public static bool IsOpen() => instance != null && instance.m_largeMapOpen;
    public void ShowPointOnMap(Vector3 point) { m_largeMapOpen = true; }

    public void UpdateExplore(float dt, Player player)
    {
        Vector3 p = player.transform.position;
        int r = Mathf.CeilToInt(m_exploreRadius / m_pixelSize);
        int cx = Mathf.FloorToInt(p.x / m_pixelSize), cy = Mathf.FloorToInt(p.z / m_pixelSize);
        for (int y = cy - r; y <= cy + r; y++)
            for (int x = cx - r; x <= cx + r; x++)
                if (new Vector3((x + 0.5f) * m_pixelSize - p.x, 0f, (y + 0.5f) * m_pixelSize - p.z).magnitude <= m_exploreRadius)
                    Explore(x, y);
    }

    /// <summary>True for a pixel not explored before.</summary>
    private bool Explore(int x, int y) => m_explored.Add(((long)x << 32) ^ (uint)y);
}
