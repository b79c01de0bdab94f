/*
 * Adds a second eight-slot hotbar below the game's hotbar that shows one inventory row and is used
 * by holding a configured modifier with a number key. The HotkeyBar.Update postfix refreshes it
 * every frame. On first need, Build clones the bar's element prefab into a new root and fills
 * _slots, then Update copies icon, durability, equipped, queued and stack state from the row
 * chosen by RowOf. The UseHotbarItem prefix sends the number key to Use while the modifier is held
 * and skips the game's own hotbar action. Errors in both paths are logged as warnings.
 */
using System.Collections.Generic;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DranoTia
{
    [HarmonyPatch(typeof(HotkeyBar), "Update")]
    internal static class HotkeyBar_Update_Hotbar2
    {
        private static void Postfix(HotkeyBar __instance)
        {
            // Errors are caught and logged so they do not leave HotkeyBar.Update.
            try { Hotbar2.Update(__instance); } catch (System.Exception e) { Plugin.LogWarn("Zweite Schnellleiste: " + e.Message); }
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.UseHotbarItem))]
    internal static class Player_UseHotbarItem_Hotbar2
    {
        private static bool Prefix(Player __instance, int index)
        {
            // Without the modifier the game's hotbar runs; with it the original is skipped, even
            // if Use throws.
            if (!Hotbar2.ModifierHeld()) return true;
            try { Hotbar2.Use(__instance, index); } catch (System.Exception e) { Plugin.LogWarn("Zweite Schnellleiste: " + e.Message); }
            return false;
        }
    }

    /// <summary>
    /// Zweite Schnellleiste – zeigt eine weitere Inventarzeile unter der Hotbar,
    /// nutzbar mit Modifier+1-8.
    /// </summary>
    internal static class Hotbar2
    {
        /// <summary>
        /// Number of elements Build creates, matching keys 1 to 8 in Use.
        /// </summary>
        internal const int Count = 8;

        /// <summary>
        /// Created once by Build and reused afterwards; null until the row is first shown.
        /// </summary>
        private static RectTransform _root;
        private static CanvasGroup _group;

        /// <summary>
        /// For an inventory ExtraSlots does not manage the row is 1; otherwise it is base height
        /// plus QuickRow, e.g. base 4 and QuickRow 0 give row 4.
        /// </summary>
        internal static int RowOf(Inventory inv)
        {
            int vh = ExtraSlots.BaseHeight(inv);
            if (vh < 0) return 1;
            return vh + ExtraSlots.QuickRow;
        }

        internal static bool ModifierHeld()
        {
            if (!Cfg.Hotbar2Enabled.Value) return false;
            var mod = Cfg.Hotbar2Modifier.Value;
            // If either Alt key is configured, both Alt keys count.
            if (mod == KeyCode.LeftAlt || mod == KeyCode.RightAlt)
                return Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
            return Input.GetKey(mod);
        }

        /// <summary>
        /// Label used in each element's binding text; keys not listed fall back to the KeyCode
        /// name.
        /// </summary>
        internal static string KeyName()
        {
            switch (Cfg.Hotbar2Modifier.Value)
            {
                case KeyCode.LeftAlt: case KeyCode.RightAlt: return "Alt";
                case KeyCode.LeftControl: case KeyCode.RightControl: return L.T("Strg", "Ctrl");
                case KeyCode.LeftShift: case KeyCode.RightShift: return "Shift";
                default: return Cfg.Hotbar2Modifier.Value.ToString();
            }
        }

        internal static void Update(HotkeyBar bar)
        {
            var player = Player.m_localPlayer;
            if (!Cfg.Hotbar2Enabled.Value || player == null || player.IsDead() || Util.InventoryDialogOpen()
                || bar.m_elementPrefab == null)
            {
                // The row is hidden but kept, so it can be shown again without rebuilding.
                if (_root != null && _root.gameObject.activeSelf) _root.gameObject.SetActive(false);
                return;
            }
            var inv = player.GetInventory(); if (inv == null) return;
            int row = RowOf(inv);
            // The row must exist in the inventory; if the height does not exceed it, nothing is
            // drawn.
            if (inv.GetHeight() <= row) return;
            if (_root == null) Build(bar);
            if (_root == null) return;
            if (!_root.gameObject.activeSelf) _root.gameObject.SetActive(true);
            // Opacity is clamped to 0.1–1, so a setting of 0 still shows the row at 0.1.
            if (_group != null) _group.alpha = Mathf.Clamp(Cfg.Hotbar2Opacity.Value, 0.1f, 1f);
            for (int i = 0; i < _slots.Count; i++)
            {
                var slot = _slots[i];
                var it = inv.GetItemAt(i, row);
                if (it == null)
                {
                    slot.Icon.gameObject.SetActive(false);
                    slot.Durability.gameObject.SetActive(false);
                    slot.Equipped.SetActive(false);
                    slot.Queued.SetActive(false);
                    slot.Amount.gameObject.SetActive(false);
                    // Resetting ShownStack makes the stack text be written again when an item next
                    // appears here.
                    slot.ShownStack = -1;
                    continue;
                }
                slot.Icon.gameObject.SetActive(true);
                slot.Icon.sprite = it.GetIcon();
                // The bar is shown only for items that use durability and are below their maximum.
                bool dura = it.m_shared.m_useDurability && it.m_durability < it.GetMaxDurability();
                slot.Durability.gameObject.SetActive(dura);
                if (dura)
                {
                    if (it.m_durability <= 0f)
                    {
                        slot.Durability.SetValue(1f);
                        // A broken item shows a full bar that blinks between red and transparent
                        // as the sine of time × 10 changes sign, roughly every 0.31 seconds.
                        slot.Durability.SetColor(Mathf.Sin(Time.time * 10f) > 0f ? Color.red : new Color(0f, 0f, 0f, 0f));
                    }
                    else
                    {
                        slot.Durability.SetValue(it.GetDurabilityPercentage());
                        if (Cfg.DurabilityColors.Value)
                            slot.Durability.SetColor(DurabilityColor.For(it.GetDurabilityPercentage()));
                        else
                            slot.Durability.ResetColor();
                    }
                }
                slot.Equipped.SetActive(it.m_equipped);
                slot.Queued.SetActive(player.IsEquipActionQueued(it));
                if (it.m_shared.m_maxStackSize > 1)
                {
                    slot.Amount.gameObject.SetActive(true);
                    // The text is rebuilt only when the stack changes; ShownStack starting at -1
                    // forces the first write.
                    if (slot.ShownStack != it.m_stack)
                    {
                        slot.Amount.text = it.m_stack + " / " + it.m_shared.m_maxStackSize;
                        slot.ShownStack = it.m_stack;
                    }
                }
                else slot.Amount.gameObject.SetActive(false);
            }
        }

        private static void Build(HotkeyBar bar)
        {
            // Clearing first keeps a rebuild from leaving entries of the old elements in _slots.
            _slots.Clear();
            var go = new GameObject("DranoTia_Hotbar2", typeof(RectTransform));
            _root = (RectTransform)go.transform;
            _root.SetParent(bar.transform, false);
            _root.localScale = Vector3.one;
            float space = bar.m_elementSpace;
            // The row sits one element spacing below the bar, and element i is placed i spacings
            // to the right.
            _root.localPosition = new Vector3(0f, -space, 0f);
            _group = go.AddComponent<CanvasGroup>();
            // The row does not block raycasts, so pointer input passes through it.
            _group.blocksRaycasts = false;
            _group.interactable = true;
            for (int i = 0; i < Count; i++)
            {
                var el = UnityEngine.Object.Instantiate(bar.m_elementPrefab, _root);
                el.name = "DranoTia_Hotbar2_" + (i + 1);
                el.transform.localPosition = new Vector3(i * space, 0f, 0f);
                var slot = new Slot { Go = el };

                var bindingTf = el.transform.Find("binding");
                var binding = bindingTf != null ? bindingTf.GetComponent<TMP_Text>() : null;
                if (binding != null)
                {
                    binding.text = KeyName() + "+" + (i + 1);
                    binding.enableWordWrapping = false;
                    binding.enableAutoSizing = true;
                    binding.overflowMode = TextOverflowModes.Overflow;
                    // The binding font drops to 60% of the prefab size but at least 10, e.g. 24
                    // becomes 14.4; auto-size may shrink it down to 7.
                    float size = Mathf.Max(10f, binding.fontSize * 0.6f);
                    binding.fontSizeMax = size;
                    binding.fontSizeMin = 7f;
                    binding.fontSize = size;
                    binding.alignment = TextAlignmentOptions.TopLeft;
                    var rt = binding.rectTransform;
                    // The label is anchored to the element's top edge across its full width, inset
                    // 4 right and 2 down, 18 high.
                    rt.anchorMin = new Vector2(0f, 1f);
                    rt.anchorMax = new Vector2(1f, 1f);
                    rt.pivot = new Vector2(0f, 1f);
                    rt.anchoredPosition = new Vector2(4f, -2f);
                    rt.sizeDelta = new Vector2(-4f, 18f);
                }

                // These children are looked up by name and must exist in the prefab; unlike
                // binding and selected, they are not null-checked.
                slot.Icon = el.transform.Find("icon").GetComponent<Image>();
                slot.Durability = el.transform.Find("durability").GetComponent<GuiBar>();
                slot.Amount = el.transform.Find("amount").GetComponent<TMP_Text>();
                slot.Equipped = el.transform.Find("equiped").gameObject;
                slot.Queued = el.transform.Find("queued").gameObject;
                var selectedTf = el.transform.Find("selected");
                slot.Selected = selectedTf != null ? selectedTf.gameObject : null;
                // The selection highlight stays off, since this row has no selection.
                if (slot.Selected != null) slot.Selected.SetActive(false);

                var button = el.GetComponent<Button>();
                // Clears listeners added at runtime to the cloned element's button.
                if (button != null) button.onClick.RemoveAllListeners();

                _slots.Add(slot);
            }
            Plugin.LogInfo("Zweite Schnellleiste angelegt (" + Count + " Plätze, Alt+1-8)");
        }

        internal static void Use(Player player, int index)
        {
            var inv = player.GetInventory(); if (inv == null) return;
            // Keys are 1-based and columns 0-based, so key 3 reads column 2 of the row.
            var it = inv.GetItemAt(index - 1, RowOf(inv));
            // An empty slot does nothing.
            if (it != null) player.UseItem(null, it, false);
        }

        /// <summary>
        /// One entry per built element, in column order; Update reads entry i for column i.
        /// </summary>
        private static readonly List<Slot> _slots = new List<Slot>();

        private class Slot
        {
            public GameObject Go;
            public Image Icon;
            public GuiBar Durability;
            public TMP_Text Amount;
            public GameObject Equipped;
            public GameObject Queued;
            public GameObject Selected;
            public int ShownStack = -1;
        }
    }
}
