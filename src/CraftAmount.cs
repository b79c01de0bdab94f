using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DranoTia
{

    /// <summary>
    /// Shows the assigned label while the pointer is over the element and hides it again when the pointer leaves
    /// or the element is disabled.
    /// </summary>

    internal class SortHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public GameObject Label;

        public void OnPointerEnter(PointerEventData e)
        {
            if (Label != null)
            {
                Label.SetActive(true);
            }
        }

        public void OnPointerExit(PointerEventData e)
        {
            if (Label != null)
            {
                Label.SetActive(false);
            }
        }

        private void OnDisable()
        {
            // No exit event follows when the element is disabled while hovered, so the label is hidden here too.
            if (Label != null)
            {
                Label.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Re-sorts the recipe list right after the game has populated it. Priority is low so it runs after other patches
    /// that rearrange the list as well.
    /// </summary>

    [HarmonyPatch(typeof(InventoryGui), "UpdateRecipeList")]
    internal static class InventoryGui_UpdateRecipeList_CookingSort
    {
        [HarmonyPriority(Priority.Low)]
        private static void Postfix(InventoryGui __instance)
        {
            try
            {
                CookingSort.Apply(__instance);
            }
            catch (Exception ex)
            {
                Plugin.LogWarn("Rezepte sortieren: " + ex.Message);
            }
        }
    }

    /// <summary>
    /// Adds a crafting amount row to the recipe panel: −, the amount, + and Max are placed next to the Craft button
    /// at a crafting station. Before UpdateRecipe the chosen amount is set as the multi-craft amount, after it the row
    /// is shown or hidden.
    /// </summary>

    internal static class CraftAmount
    {
        /// <summary>
        /// Amount chosen for the next craft; kept across recipe changes because the panel itself is rebuilt by the game.
        /// </summary>
        internal static int Amount = 1;

        /// <summary>
        /// Multi-craft amount restored whenever the row is off or the chosen amount is 1.
        /// </summary>
        private const int VanillaMulti = 5;

        private static readonly System.Reflection.FieldInfo TouchMulti = AccessTools.Field(typeof(InventoryGui), "m_touchMultiCrafting");

        private static readonly System.Reflection.FieldInfo CraftTimer = AccessTools.Field(typeof(InventoryGui), "m_craftTimer");

        private static readonly System.Reflection.FieldInfo Selected = AccessTools.Field(typeof(InventoryGui), "m_selectedRecipe");

        private static readonly System.Reflection.FieldInfo AvailableField = AccessTools.Field(typeof(InventoryGui), "m_availableRecipes");

        private static GameObject _row;

        private static TMPro.TMP_Text _amountText;

        private static bool _craftSaved;

        private static Vector2 _craftSize;

        private static Vector2 _craftPos;

        private static Vector2 _craftAnchorMin;

        private static Vector2 _craftAnchorMax;

        private static Vector2 _craftPivot;

        private static Rect _craftRect;

        private const float CountW = 36f;

        private static void RestoreCraft(InventoryGui gui)
        {
            if (!_craftSaved || gui == null || gui.m_craftButton == null) { return; }
            // Undoes what Position changed, using the values it saved; afterwards the next
            // Position call saves the layout again.
            RectTransform rt = gui.m_craftButton.transform as RectTransform;
            if (rt == null) { return; }
            rt.anchorMin = _craftAnchorMin;
            rt.anchorMax = _craftAnchorMax;
            rt.pivot = _craftPivot;
            rt.sizeDelta = _craftSize;
            rt.anchoredPosition = _craftPos;
            _craftSaved = false;
        }

        private static bool AtStation(Player p)
        {
            return p != null && p.GetCurrentCraftingStation() != null;
        }

        private static object SelectedPair(InventoryGui gui)
        {
            if (Selected == null) { return null; }
            return Selected.GetValue(gui);
        }

        private static Recipe RecipeOf(object pair)
        {
            // The selected entry is read through reflection, so its members are looked up by name;
            // a null entry or a missing property gives null.
            return pair?.GetType().GetProperty("Recipe")?.GetValue(pair, null) as Recipe;
        }

        private static ItemDrop.ItemData DataOf(object pair)
        {
            return pair?.GetType().GetProperty("ItemData")?.GetValue(pair, null) as ItemDrop.ItemData;
        }

        /// <summary>
        /// Counts how many times the recipe can be made from the player's inventory, taking "only one ingredient"
        /// recipes into account. Returns -1 when the recipe has no usable requirements.
        /// </summary>

        internal static int Craftable(Player p, Recipe r)
        {
            if (p == null || r == null || r.m_resources == null) { return -1; }
            Inventory inv = p.GetInventory();
            bool oneOf = r.m_requireOnlyOneIngredient;
            // Only-one-ingredient recipes take the best ingredient, starting from 0; otherwise the
            // scarcest ingredient limits, starting from int.MaxValue. Example: 9 wood at 2 each
            // and 10 stone at 3 each give min(4, 3) = 3.
            int best = oneOf ? 0 : int.MaxValue;
            bool any = false;
            for (int i = 0; i < r.m_resources.Length; i++)
            {
                Piece.Requirement req = r.m_resources[i];
                if (req == null || req.m_resItem == null) { continue; }
                int amt = req.GetAmount(1);
                // Requirements without a positive amount are skipped, which also keeps the
                // division below from dividing by zero.
                if (amt <= 0) { continue; }
                any = true;
                // Integer division rounds down. When container crafting is on, this count of the
                // player's inventory also includes nearby containers through the CountItems
                // postfix.
                int have = inv.CountItems(req.m_resItem.m_itemData.m_shared.m_name, -1, true) / amt;
                best = oneOf ? Math.Max(best, have) : Math.Min(best, have);
            }
            // -1 stays apart from 0: no requirements at all rather than nothing craftable.
            if (!any) { return -1; }
            return best;
        }

        internal static void BeforeUpdateRecipe(InventoryGui gui)
        {
            if (gui == null) { return; }
            bool enabled = Cfg.CraftAmountField.Value && AtStation(Player.m_localPlayer);
            bool timerRunning = CraftTimer != null && CraftTimer.GetValue(gui) is float t && t >= 0f;
            // While the craft timer runs, the amount from when crafting started is left as it is.
            if (timerRunning) { return; }
            if (enabled && Amount > 1)
            {
                gui.m_multiCraftAmount = Amount;
                TouchMulti?.SetValue(gui, true);
            }
            else
            {
                gui.m_multiCraftAmount = VanillaMulti;
                TouchMulti?.SetValue(gui, false);
            }
        }

        /// <summary>
        /// Runs after UpdateRecipe: shows the amount row while a new item is selected at a crafting station, otherwise
        /// hides it and restores the Craft button. The row's buttons are disabled while crafting is in progress.
        /// </summary>

        internal static void AfterUpdateRecipe(InventoryGui gui)
        {
            Player player = Player.m_localPlayer;
            bool atStation = Cfg.CraftAmountField.Value && AtStation(player) && gui.InCraftTab();
            object sel = SelectedPair(gui);
            Recipe shownRecipe = RecipeOf(sel);
            // The row is shown only for new items; an entry that already carries item data gets
            // none.
            bool show = atStation
                     && shownRecipe != null
                     && DataOf(sel) == null;
            if (!show)
            {
                if (_row != null && _row.activeSelf) { _row.SetActive(false); }
                RestoreCraft(gui);
                return;
            }
            if (_row == null) { Build(gui); }
            // Build leaves _row null when there is no Craft button.
            if (_row == null) { return; }
            if (!_row.activeSelf) { _row.SetActive(true); }
            // Same timer test as BeforeUpdateRecipe; the amount cannot be changed while a craft is
            // running.
            bool craftingNow = CraftTimer != null && CraftTimer.GetValue(gui) is float ct && ct >= 0f;
            foreach (UnityEngine.UI.Button b in _row.GetComponentsInChildren<UnityEngine.UI.Button>(true))
            {
                b.interactable = !craftingNow;
            }
            if (_amountText != null) { _amountText.text = Amount.ToString(); }
            // Runs on every update; only the first call saves the Craft button's layout.
            Position(gui);
        }

        private static void Change(int delta, bool max)
        {
            InventoryGui gui = InventoryGui.instance;
            if (gui == null) { return; }
            if (max)
            {
                int have = Craftable(Player.m_localPlayer, RecipeOf(SelectedPair(gui)));
                // Max falls back to 1 when nothing can be made or the recipe has no requirements
                // (-1), and is capped at 999.
                Amount = have > 0 ? Math.Min(have, 999) : 1;
            }
            else
            {
                // Shift steps by 10. Example: 5 with Shift and + gives 15; 5 with Shift and − is
                // clamped to 1.
                int step = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? 10 : 1;
                Amount = Mathf.Clamp(Amount + delta * step, 1, 999);
            }
            if (_amountText != null) { _amountText.text = Amount.ToString(); }
        }

        /// <summary>
        /// Creates a row next to the Craft button holding four clones of it: −, the amount, + and Max. EventTriggers and
        /// tooltips are stripped so the clones are plain buttons; clicking the amount resets it to one.
        /// </summary>

        private static void Build(InventoryGui gui)
        {
            UnityEngine.UI.Button craft = gui.m_craftButton;
            if (craft == null) { return; }
            // Position will save the Craft button's current layout again.
            _craftSaved = false;
            Transform parent = craft.transform.parent;
            _row = new GameObject("PQ_CraftAmount", typeof(RectTransform));
            _row.transform.SetParent(parent, false);
            // Creation order is −, amount, +, Max; Position sizes children by index with the
            // shares 1, 1.3, 1, 1.5, so this order has to match.
            MakeButton(craft, _row.transform, "−", () => Change(-1, false));
            GameObject amountEl = MakeButton(craft, _row.transform, "1", null);
            _amountText = amountEl.GetComponentInChildren<TMPro.TMP_Text>();
            UnityEngine.UI.Button amtButton = amountEl.GetComponent<UnityEngine.UI.Button>();
            if (amtButton != null)
            {
                amtButton.transition = UnityEngine.UI.Selectable.Transition.None;
                // Change with delta 0 only clamps the value and refreshes the shown text.
                amtButton.onClick.AddListener(() => { Amount = 1; Change(0, false); });
            }
            MakeButton(craft, _row.transform, "+", () => Change(1, false));
            MakeButton(craft, _row.transform, "Max", () => Change(0, true));
        }

        private static GameObject MakeButton(UnityEngine.UI.Button template, Transform parent, string text, Action onClick)
        {
            GameObject go = UnityEngine.Object.Instantiate(template.gameObject, parent, false);
            go.name = "PQ_CraftAmount_" + text;
            foreach (EventTrigger et in go.GetComponentsInChildren<EventTrigger>(true))
            {
                UnityEngine.Object.Destroy(et);
            }
            foreach (UITooltip tip in go.GetComponentsInChildren<UITooltip>(true))
            {
                UnityEngine.Object.Destroy(tip);
            }
            UnityEngine.UI.Button b = go.GetComponent<UnityEngine.UI.Button>();
            if (b != null)
            {
                // A fresh event drops the Craft button's listeners copied by Instantiate, so a
                // clone never starts crafting.
                b.onClick = new UnityEngine.UI.Button.ButtonClickedEvent();
                if (onClick != null)
                {
                    b.onClick.AddListener(() => onClick());
                }
                // The clone takes the Craft button's interactable state at copy time, so it is
                // reset here.
                b.interactable = true;
            }
            foreach (TMPro.TMP_Text t in go.GetComponentsInChildren<TMPro.TMP_Text>(true))
            {
                t.text = text;
                // Auto sizing down to 8 lets "Max" and three-digit amounts fit the narrow buttons.
                t.enableAutoSizing = true;
                t.fontSizeMin = 8f;
            }
            // The clone is active even if the template was inactive when copied.
            go.SetActive(true);
            return go;
        }

        /// <summary>
        /// Splits the Craft button's original area: the left half keeps the Craft button, the right half holds the row,
        /// whose children get widths by their share. The original layout is saved once and restored by RestoreCraft.
        /// </summary>

        private static void Position(InventoryGui gui)
        {
            RectTransform craft = gui.m_craftButton.transform as RectTransform;
            RectTransform row = _row.transform as RectTransform;
            RectTransform parent = craft != null ? craft.parent as RectTransform : null;
            if (craft == null || row == null || parent == null) { return; }
            // Saved only once, so later calls split the original area, not the already halved
            // Craft button.
            if (!_craftSaved)
            {
                _craftAnchorMin = craft.anchorMin;
                _craftAnchorMax = craft.anchorMax;
                _craftPivot = craft.pivot;
                _craftSize = craft.sizeDelta;
                _craftPos = craft.anchoredPosition;
                // GetWorldCorners yields bottom-left, top-left, top-right, bottom-right; corners 0
                // and 2 span the rect, and min/max keeps it valid under a flipped scale.
                Vector3[] world = new Vector3[4];
                craft.GetWorldCorners(world);
                Vector3 a = parent.InverseTransformPoint(world[0]);
                Vector3 b = parent.InverseTransformPoint(world[2]);
                _craftRect = Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y),
                                             Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
                _craftSaved = true;
            }
            Rect r = _craftRect;
            float h = r.height;
            float gap = 6f;
            // Example: width 200 gives Craft 100, a 6 gap and 94 for the row.
            float left = r.width * 0.5f;
            float right = r.width - left - gap;
            Place(parent, craft, new Rect(r.xMin, r.yMin, left, h));
            Place(parent, row, new Rect(r.xMin + left + gap, r.yMin, right, h));
            // Later siblings draw over earlier ones, so the row stays on top.
            row.SetAsLastSibling();
            float[] share = { 1f, 1.3f, 1f, 1.5f };
            float total = 0f;
            foreach (float s in share) { total += s; }
            float childGap = 4f;
            // With 94 for the row: shares add up to 4.8 and three gaps take 12, so unit = 82 / 4.8
            // ≈ 17.1 and the widths are about 17.1, 22.2, 17.1 and 25.6.
            float unit = (right - childGap * (share.Length - 1)) / total;
            float x = 0f;
            // Children beyond the four shares are left untouched.
            for (int i = 0; i < row.childCount && i < share.Length; i++)
            {
                RectTransform c = row.GetChild(i) as RectTransform;
                if (c == null) { continue; }
                c.anchorMin = c.anchorMax = new Vector2(0f, 0.5f);
                c.pivot = new Vector2(0f, 0.5f);
                c.sizeDelta = new Vector2(share[i] * unit, h);
                c.anchoredPosition = new Vector2(x, 0f);
                x += share[i] * unit + childGap;
            }
        }

        private static void Place(RectTransform parent, RectTransform rt, Rect r)
        {
            // Centered anchors and pivot make anchoredPosition the offset of this rect's center
            // from the parent's center.
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            Vector3 ls = rt.localScale;
            // Dividing by local scale makes the scaled size match r; scales near zero count as 1.
            rt.sizeDelta = new Vector2(r.width / (Mathf.Abs(ls.x) > 0.001f ? ls.x : 1f),
                                       r.height / (Mathf.Abs(ls.y) > 0.001f ? ls.y : 1f));
            // r is in the parent's local space, so its center is taken relative to the parent
            // rect's center.
            rt.anchoredPosition = r.center - parent.rect.center;
        }

        /// <summary>
        /// Writes the craftable count onto each recipe row as its own object, so the row's existing layout stays untouched.
        /// The count is a child of the row and is hidden whenever nothing can be crafted or the row shows an existing item.
        /// </summary>

        internal static void ShowCounts(InventoryGui gui)
        {
            if (gui == null || !Cfg.CraftShowCounts.Value) { return; }
            Player player = Player.m_localPlayer;
            if (!AtStation(player) || !gui.InCraftTab()) { return; }
            System.Collections.IList available = AvailableField?.GetValue(gui) as System.Collections.IList;
            if (available == null || available.Count == 0) { return; }
            // Property lookups are made from the first entry and used for every entry.
            Type t = available[0].GetType();
            System.Reflection.PropertyInfo recipeProp = t.GetProperty("Recipe");
            System.Reflection.PropertyInfo dataProp = t.GetProperty("ItemData");
            System.Reflection.PropertyInfo elementProp = t.GetProperty("InterfaceElement");
            if (recipeProp == null || elementProp == null) { return; }
            foreach (object pair in available)
            {
                GameObject element = elementProp.GetValue(pair, null) as GameObject;
                if (element == null) { continue; }
                Transform old = element.transform.Find("PQ_Count");
                //rows for existing items get no count.
                if (dataProp != null && dataProp.GetValue(pair, null) != null)
                {
                    // A label made by an earlier call is hidden.
                    if (old != null) { old.gameObject.SetActive(false); }
                    continue;
                }
                Recipe recipe = recipeProp.GetValue(pair, null) as Recipe;
                int count = Craftable(player, recipe);
                // An existing PQ_Count child is reused, so each row gets at most one label.
                TMPro.TMP_Text label = old != null ? old.GetComponent<TMPro.TMP_Text>() : MakeCountLabel(element);
                if (label == null) { continue; }
                // Hidden for 0 and for -1 (no requirements).
                label.gameObject.SetActive(count > 0);
                label.text = count > 999 ? "×999+" : "×" + count;
            }
        }

        /// <summary>
        /// Clones the row's name label as a child of the row, right aligned and wide enough to hold the number,
        /// with the name's own text box pulled back so the count takes space from the name instead of hiding behind it.
        /// </summary>

        private static TMPro.TMP_Text MakeCountLabel(GameObject el)
        {
            // Rows without a "name" text child get no count.
            Transform name = el.transform.Find("name");
            TMPro.TMP_Text original = name != null ? name.GetComponent<TMPro.TMP_Text>() : null;
            if (original == null) { return null; }
            GameObject go = UnityEngine.Object.Instantiate(original.gameObject, el.transform, false);
            go.name = "PQ_Count";
            // Children of the copied name are removed so only the text remains.
            foreach (Transform child in go.transform) { UnityEngine.Object.Destroy(child.gameObject); }
            RectTransform rt = go.transform as RectTransform;
            rt.anchorMin = new Vector2(1f, 0f);
            rt.anchorMax = new Vector2(1f, 1f);
            rt.pivot = new Vector2(1f, 0.5f);
            rt.sizeDelta = new Vector2(CountW, 0f);
            rt.anchoredPosition = new Vector2(-4f, 0f);
            RectTransform origRt = name as RectTransform;
            // 40 is CountW (36) plus the 4-unit inset, so the name ends where the count begins.
            if (origRt != null) { origRt.offsetMax = new Vector2(origRt.offsetMax.x - 40f, origRt.offsetMax.y); }
            TMPro.TMP_Text text = go.GetComponent<TMPro.TMP_Text>();
            text.alignment = TMPro.TextAlignmentOptions.MidlineRight;
            text.enableAutoSizing = false;
            // Example: a name at 18 gives 14.4; at 12 the floor of 11 applies.
            text.fontSize = Mathf.Max(11f, original.fontSize * 0.8f);
            text.color = new Color(0.85f, 0.78f, 0.6f, 0.9f);
            // Clicks pass through the count to the row underneath.
            text.raycastTarget = false;
            return text;
        }
    }

    [HarmonyPatch(typeof(InventoryGui), "UpdateRecipe")]
    internal static class InventoryGui_UpdateRecipe_CraftAmount
    {
        private static void Prefix(InventoryGui __instance)
        {
            try
            {
                CraftAmount.BeforeUpdateRecipe(__instance);
            }
            catch
            {
            }
        }

        private static void Postfix(InventoryGui __instance)
        {
            try
            {
                CraftAmount.AfterUpdateRecipe(__instance);
            }
            catch (Exception ex)
            {
                Plugin.LogWarn("Anzahl-Feld: " + ex.Message);
            }
        }
    }

    /// <summary>
    /// Default priority, so under Harmony's ordering this runs before the Low-priority sort postfix
    /// on the same method.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui), "UpdateRecipeList")]
    internal static class InventoryGui_UpdateRecipeList_CraftCounts
    {
        private static void Postfix(InventoryGui __instance)
        {
            try
            {
                CraftAmount.ShowCounts(__instance);
            }
            catch (Exception ex)
            {
                Plugin.LogWarn("Herstell-Anzahl: " + ex.Message);
            }
        }
    }
}
