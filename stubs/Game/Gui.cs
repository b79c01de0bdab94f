// Stand-in for the game's UI: inventory window and grids, hotkey bar, messages, chat, console, text
// input, menu, localization, input helpers and the start menu. Each Awake builds the plain objects that
// the plugin looks up by name.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public interface TextReceiver
{
    string GetText();
    void SetText(string text);
}

public class Localization
{
    public static Localization instance = new Localization();
    private string m_language = "English";
    public string GetSelectedLanguage() => m_language;
    public void SetLanguage(string language) => m_language = language;
    /// <summary>
    /// Returns the text unchanged in this stub, unlike the game's Localization, which swaps
    /// $-prefixed tokens for strings of the selected language; SetLanguage here only records the
    /// name and loads nothing.
    /// </summary>
    public string Localize(string text) => text;
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }
    public static MessageHud instance;
    /// <summary>Every message shown, oldest first.</summary>
    public readonly List<string> m_messages = new List<string>();
    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }
    /// <summary>
    /// The game's hud draws the message on screen; this stub only appends the text to m_messages
    /// and ignores the type, amount and icon.
    /// </summary>
    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null) => m_messages.Add(text);
}

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public bool m_visible = true;
    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }
    public bool IsVisible() => m_visible;
}

public class Chat : MonoBehaviour
{
    public static Chat instance;
    public bool m_focused;
    public Vector3 m_lastPing;
    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }
    public bool HasFocus() => m_focused;
    /// <summary>
    /// Sends nothing to other players, unlike the game's chat; the stub only records the position
    /// in m_lastPing.
    /// </summary>
    public void SendPing(Vector3 position) => m_lastPing = position;
}

public class Console : MonoBehaviour
{
    /// <summary>
    /// Always false in this stub, whereas the game's console reports whether it is open.
    /// </summary>
    public static bool IsVisible() => false;
}

public class Menu : MonoBehaviour
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
    public static bool IsActive() => m_visible;
}

/// <summary>Asks for a line of text; the host types it with OnEnter.</summary>
public class TextInput : MonoBehaviour
{
    public static TextInput instance;
    public string m_topic;
    public int m_charLimit;
    private TextReceiver m_queuedSign;
    private bool m_visible;

    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }
    public static bool IsVisible() => instance != null && instance.m_visible;

    public void RequestText(TextReceiver sign, string topic, int charLimit)
    {
        m_queuedSign = sign; m_topic = topic; m_charLimit = charLimit; m_visible = true;
    }
    public void OnEnter(string text)
    {
        m_visible = false;
        m_queuedSign?.SetText(text.Length > m_charLimit ? text.Substring(0, m_charLimit) : text);
        m_queuedSign = null;
    }
}

public static class ZInput
{
    public static float GetMouseScrollWheel() => Input.mouseScrollDelta.y;
}

public static class ZCursor
{
    public static CursorLockMode LockState { get => Cursor.lockState; set => Cursor.lockState = value; }
    public static void Show() => Cursor.visible = true;
}

public class UITooltip : MonoBehaviour { }

/// <summary>A durability bar: value and colour.</summary>
public class GuiBar : MonoBehaviour
{
    public Image m_barImage;
    public float m_value = 1f;
    private Color m_originalColor = Color.white;
    private void Awake() { if (m_barImage == null) m_barImage = GetComponent<Image>(); if (m_barImage != null) m_originalColor = m_barImage.color; }
    public void SetValue(float value) => m_value = value;
    public void SetColor(Color color) { if (m_barImage != null) m_barImage.color = color; }
    public void ResetColor() => SetColor(m_originalColor);
}

/// <summary>One cell of an inventory grid.</summary>
public class InventoryElement : MonoBehaviour
{
    public Vector2i m_pos;
    public Image m_icon;
    public TMP_Text m_amount;
    public GuiBar m_durability;
    public GameObject m_equiped;
}

public class InventoryGrid : MonoBehaviour
{
    public GameObject m_elementPrefab;
    public RectTransform m_gridRoot;
    public float m_elementSpace = 70f;
    private Inventory m_inventory;
    private readonly List<InventoryElement> m_elements = new List<InventoryElement>();

    private void Awake()
    {
        if (m_gridRoot == null) m_gridRoot = transform as RectTransform;
        if (m_elementPrefab != null) return;
        m_elementPrefab = Host.Prefab("InventoryElement", typeof(RectTransform));
        var el = m_elementPrefab.AddComponent<InventoryElement>();
        el.m_icon = Host.Child(m_elementPrefab, "icon", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        el.m_amount = Host.Child(m_elementPrefab, "amount", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
        var bar = Host.Child(m_elementPrefab, "durability", typeof(RectTransform), typeof(Image), typeof(GuiBar));
        el.m_durability = bar.GetComponent<GuiBar>();
        el.m_durability.m_barImage = bar.GetComponent<Image>();
        el.m_equiped = Host.Child(m_elementPrefab, "equiped", typeof(RectTransform));
    }

    public Inventory GetInventory() => m_inventory;

    /// <summary>Builds one element per cell of the inventory, then fills them.</summary>
    public void UpdateInventory(Inventory inventory, Player player, ItemDrop.ItemData dragItem)
    {
        m_inventory = inventory;
        int w = inventory.GetWidth(), h = inventory.GetHeight();
        if (m_elements.Count != w * h)
        {
            foreach (var e in m_elements) Object.Destroy(e.gameObject);
            m_elements.Clear();
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    var el = Object.Instantiate(m_elementPrefab, m_gridRoot).GetComponent<InventoryElement>();
                    ((RectTransform)el.transform).anchoredPosition = new Vector2(x * m_elementSpace, -y * m_elementSpace);
                    el.m_pos = new Vector2i(x, y);
                    m_elements.Add(el);
                }
        }
        UpdateGui(player, dragItem);
    }

    private void UpdateGui(Player player, ItemDrop.ItemData dragItem)
    {
        foreach (var el in m_elements)
        {
            var item = m_inventory.GetItemAt(el.m_pos.x, el.m_pos.y);
            el.m_icon.gameObject.SetActive(item != null);
            el.m_amount.text = item != null && item.m_shared.m_maxStackSize > 1 ? item.m_stack + "/" + item.m_shared.m_maxStackSize : "";
            bool dura = item != null && item.m_shared.m_useDurability && item.m_durability < item.GetMaxDurability();
            el.m_durability.gameObject.SetActive(dura);
            if (dura) { el.m_durability.SetValue(item.GetDurabilityPercentage()); el.m_durability.ResetColor(); }
            el.m_equiped.SetActive(item != null && item.m_equipped);
        }
    }

    /// <summary>The element under the mouse.</summary>
    public InventoryElement GetHoveredElement()
    {
        var corners = new Vector3[4];
        foreach (var el in m_elements)
        {
            ((RectTransform)el.transform).GetWorldCorners(corners);
            Vector3 m = Input.mousePosition;
            if (m.x >= corners[0].x && m.x < corners[2].x && m.y >= corners[0].y && m.y < corners[2].y) return el;
        }
        return null;
    }
}

/// <summary>The hotbar: eight elements showing the first inventory row.</summary>
public class HotkeyBar : MonoBehaviour
{
    public class ElementData
    {
        public GameObject m_go;
        public Image m_icon;
        public GuiBar m_durability;
        public TMP_Text m_amount;
    }

    public GameObject m_elementPrefab;
    public float m_elementSpace = 70f;
    private readonly List<ElementData> m_elements = new List<ElementData>();
    private readonly List<ItemDrop.ItemData> m_items = new List<ItemDrop.ItemData>();

    private void Awake()
    {
        if (m_elementPrefab != null) return;
        m_elementPrefab = Host.Prefab("HotkeyElement", typeof(RectTransform), typeof(Button));
        Host.Child(m_elementPrefab, "binding", typeof(RectTransform), typeof(TextMeshProUGUI));
        Host.Child(m_elementPrefab, "icon", typeof(RectTransform), typeof(Image));
        var bar = Host.Child(m_elementPrefab, "durability", typeof(RectTransform), typeof(Image), typeof(GuiBar));
        bar.GetComponent<GuiBar>().m_barImage = bar.GetComponent<Image>();
        Host.Child(m_elementPrefab, "amount", typeof(RectTransform), typeof(TextMeshProUGUI));
        Host.Child(m_elementPrefab, "equiped", typeof(RectTransform));
        Host.Child(m_elementPrefab, "queued", typeof(RectTransform));
        Host.Child(m_elementPrefab, "selected", typeof(RectTransform));
    }

    private void Update()
    {
        if (Player.m_localPlayer != null) UpdateIcons(Player.m_localPlayer);
    }

    private void UpdateIcons(Player player)
    {
        if (m_elements.Count == 0)
            for (int i = 0; i < 8; i++)
            {
                var go = Object.Instantiate(m_elementPrefab, transform);
                go.transform.localPosition = new Vector3(i * m_elementSpace, 0f, 0f);
                m_elements.Add(new ElementData
                {
                    m_go = go, m_icon = go.transform.Find("icon").GetComponent<Image>(),
                    m_durability = go.transform.Find("durability").GetComponent<GuiBar>(), m_amount = go.transform.Find("amount").GetComponent<TMP_Text>()
                });
            }
        m_items.Clear();
        m_items.AddRange(player.GetInventory().GetAllItems().Where(i => i.m_gridPos.y == 0 && i.m_gridPos.x < 8));
        foreach (var e in m_elements) e.m_durability.gameObject.SetActive(false);
        foreach (var item in m_items)
        {
            var e = m_elements[item.m_gridPos.x];
            e.m_icon.sprite = item.GetIcon();
            bool dura = item.m_shared.m_useDurability && item.m_durability < item.GetMaxDurability();
            e.m_durability.gameObject.SetActive(dura);
            if (dura) { e.m_durability.SetValue(item.GetDurabilityPercentage()); e.m_durability.ResetColor(); }
        }
    }
}

public class InventoryGui : MonoBehaviour
{
    public struct RecipeDataPair
    {
        public Recipe Recipe { get; }
        public ItemDrop.ItemData ItemData { get; }
        public GameObject InterfaceElement { get; }
        public RecipeDataPair(Recipe recipe, ItemDrop.ItemData data, GameObject element) { Recipe = recipe; ItemData = data; InterfaceElement = element; }
    }

    public static InventoryGui instance;
    public RectTransform m_player;
    public RectTransform m_inventoryRoot;
    public InventoryGrid m_playerGrid, m_containerGrid;
    public RectTransform m_crafting;
    public RectTransform m_recipeListRoot;
    public GameObject m_recipeElementPrefab;
    public float m_recipeListSpace = 30f;
    public Button m_craftButton;
    public Button m_tabCraft;
    public int m_multiCraftAmount = 5;

    private Container m_currentContainer;
    private ItemDrop.ItemData m_dragItem;
    private Inventory m_dragInventory;
    private int m_dragAmount;
    private bool m_visible;
    private bool m_touchMultiCrafting;
    private float m_craftTimer = -1f;
    private float m_recipeListBaseSize = 300f;
    private RecipeDataPair m_selectedRecipe;
    private readonly List<RecipeDataPair> m_availableRecipes = new List<RecipeDataPair>();

    /// <summary>
    /// Fixed false values in this stub; the game's inventory window reports whether each of these
    /// panels is open.
    /// </summary>
    public bool IsSkillsPanelOpen => false;
    public bool IsTextPanelOpen => false;
    public bool IsTrophisPanelOpen => false;
    public bool IsAchievementsPanelOpen => false;

    private void Awake()
    {
        instance = this;
        m_inventoryRoot = Part<RectTransform>("root");
        m_player = Host.Child(m_inventoryRoot.gameObject, "Player", typeof(RectTransform), typeof(Image)).transform as RectTransform;
        m_playerGrid = Host.Child(m_player.gameObject, "PlayerGrid", typeof(RectTransform), typeof(InventoryGrid)).GetComponent<InventoryGrid>();
        m_containerGrid = Host.Child(m_inventoryRoot.gameObject, "ContainerGrid", typeof(RectTransform), typeof(InventoryGrid)).GetComponent<InventoryGrid>();
        m_crafting = Host.Child(m_inventoryRoot.gameObject, "Crafting", typeof(RectTransform)).transform as RectTransform;
        m_recipeListRoot = Host.Child(m_crafting.gameObject, "RecipeList", typeof(RectTransform)).transform as RectTransform;
        m_tabCraft = Host.Child(m_crafting.gameObject, "TabCraft", typeof(RectTransform), typeof(Button)).GetComponent<Button>();
        m_craftButton = Host.Child(m_crafting.gameObject, "CraftButton", typeof(RectTransform), typeof(Button), typeof(UITooltip), typeof(UnityEngine.EventSystems.EventTrigger)).GetComponent<Button>();
        Host.Child(m_craftButton.gameObject, "Text", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TMP_Text>().text = "Craft";
        m_recipeElementPrefab = Host.Prefab("RecipeElement", typeof(RectTransform), typeof(Button));
        Host.Child(m_recipeElementPrefab, "icon", typeof(RectTransform), typeof(Image));
        Host.Child(m_recipeElementPrefab, "name", typeof(RectTransform), typeof(TextMeshProUGUI));
        Host.Child(m_recipeElementPrefab, "Durability", typeof(RectTransform));
        Host.Child(m_recipeElementPrefab, "QualityLevel", typeof(RectTransform));
        Host.Child(m_recipeElementPrefab, "selected", typeof(RectTransform));
    }

    private T Part<T>(string childName) where T : Component => Host.Child(gameObject, childName, typeof(RectTransform)).GetComponent<T>();
    private void OnDestroy() { if (instance == this) instance = null; }
    private void Update() { if (m_visible && Player.m_localPlayer != null) UpdateRecipe(Player.m_localPlayer, Time.deltaTime); }

    public static bool IsVisible() => instance != null && instance.m_visible;

    public void Show(Container container)
    {
        m_visible = true;
        m_currentContainer = container;
        Player p = Player.m_localPlayer;
        if (p != null) m_playerGrid.UpdateInventory(p.GetInventory(), p, m_dragItem);
        if (container != null) m_containerGrid.UpdateInventory(container.GetInventory(), p, m_dragItem);
        if (p != null && p.GetCurrentCraftingStation() != null) UpdateCraftingPanel(false);
    }

    public void Hide() { m_visible = false; m_currentContainer = null; }
    public void SetInventorySize(int rows) { }
    /// <summary>
    /// Always true here, while the game's version tells the craft tab apart from the upgrade tab.
    /// </summary>
    public bool InCraftTab() => true;

    /// <summary>Starts dragging an item (null clears the drag).</summary>
    private void SetupDragItem(ItemDrop.ItemData item, Inventory inventory, int amount)
    {
        m_dragItem = item; m_dragInventory = inventory; m_dragAmount = amount;
    }

    /// <summary>The recipes of the ObjectDB that the current station makes.</summary>
    public void UpdateCraftingPanel(bool focusView = false)
    {
        Player p = Player.m_localPlayer;
        CraftingStation station = p != null ? p.GetCurrentCraftingStation() : null;
        var recipes = ObjectDB.instance == null ? new List<Recipe>() :
            ObjectDB.instance.m_recipes.Where(r => r.m_enabled && (r.m_craftingStation == null || station != null && r.m_craftingStation.m_name == station.m_name)).ToList();
        UpdateRecipeList(recipes);
    }

    /// <summary>One row per recipe, cloned from the recipe element, top to bottom.</summary>
    private void UpdateRecipeList(List<Recipe> recipes)
    {
        foreach (var pair in m_availableRecipes) Object.Destroy(pair.InterfaceElement);
        m_availableRecipes.Clear();
        foreach (Recipe r in recipes)
        {
            var element = Object.Instantiate(m_recipeElementPrefab, m_recipeListRoot);
            element.transform.Find("name").GetComponent<TMP_Text>().text = r.m_item.m_itemData.m_shared.m_name;
            ((RectTransform)element.transform).anchoredPosition = new Vector2(0f, -m_availableRecipes.Count * m_recipeListSpace);
            var pair = new RecipeDataPair(r, null, element);
            element.GetComponent<Button>().onClick.AddListener(() => m_selectedRecipe = pair);
            m_availableRecipes.Add(pair);
        }
        m_recipeListRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(m_recipeListBaseSize, m_availableRecipes.Count * m_recipeListSpace));
    }

    /// <summary>Shows the selected recipe; the craft button crafts m_multiCraftAmount at once when multi-crafting.</summary>
    private void UpdateRecipe(Player player, float dt)
    {
        // Only sets whether the craft button can be pressed. The game's version also fills in the
        // recipe description and requirements and runs the craft timer, which nothing in this stub
        // changes.
        m_craftButton.interactable = m_selectedRecipe.Recipe != null && m_craftTimer < 0f;
    }
}

public class ServerJoinDataDedicated
{
    public string m_address;
    public ServerJoinDataDedicated(string address) { m_address = address; }
}

public class ServerJoinData
{
    public ServerJoinDataDedicated m_dedicated;
    public ServerJoinData(ServerJoinDataDedicated dedicated) { m_dedicated = dedicated; }
}

public static class ServerJoinDataUtils
{
    public static bool GetAddressAndPortFromString(string address, out string host, out ushort port)
    {
        host = null; port = 2456;
        if (string.IsNullOrWhiteSpace(address)) return false;
        int colon = address.LastIndexOf(':');
        if (colon < 0) { host = address; return true; }
        if (!ushort.TryParse(address.Substring(colon + 1), out port) || colon == 0) return false;
        host = address.Substring(0, colon);
        return true;
    }
}

/// <summary>The start menu: a list of menu buttons; joining a server records the join data.</summary>
public class FejdStartup : MonoBehaviour
{
    public GameObject m_menuList;
    public ServerJoinData m_queuedJoinServer;
    public bool m_joining;
    private Button[] m_menuButtons;

    private void Awake()
    {
        if (m_menuList == null)
        {
            m_menuList = Host.Child(gameObject, "MenuList", typeof(RectTransform));
            foreach (string label in new[] { "Start game", "Settings", "Exit" })
                Host.Child(Host.Child(m_menuList, label, typeof(RectTransform), typeof(Button)), "Text", typeof(RectTransform), typeof(TextMeshProUGUI))
                    .GetComponent<TMP_Text>().text = label;
        }
        m_menuButtons = m_menuList.GetComponentsInChildren<Button>(true);
    }

    private void ProceedJoinRequest(ServerJoinData joinData) { SetServerToJoin(joinData); JoinServer(); }
    public void SetServerToJoin(ServerJoinData joinData) => m_queuedJoinServer = joinData;
    public void JoinServer() => m_joining = true;
}
