/*
 * Handles the local player's chest hotkeys: labelling a hovered chest, quick-stacking into nearby
 * chests, sorting and merging stacks, deleting the item on the cursor, and choosing a sign side or
 * picture. Labels, pictures and sign sides are kept on the chest's ZDO, so every client reads the
 * same values. Each ZDO write first claims ownership of the view. Harmony patches put the label
 * and key hints into the container hover text, and resize configured chest prefabs before their
 * Awake runs. ChestHighlight runs a coroutine on the plugin that pulses a container's colours for
 * a set time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace DranoTia;

internal static class ChestFeatures
{
    /// <summary>
    /// ZDO string key for the chest label; GetTag, ChestTagReceiver and TryChangeSide all read it.
    /// </summary>
    internal const string TagKey = "aioqol_tag";

    /// <summary>
    /// Prefab-to-[width, height] cache built by TryGetSize; _parsedFrom holds the joined config
    /// text it came from and starts as null, so the first lookup always parses.
    /// </summary>
    private static Dictionary<string, int[]> _sizes = new Dictionary<string, int[]>();
    private static string _parsedFrom;

    /// <summary>
    /// Checks each enabled hotkey in turn, so several actions can run in one call if their keys are
    /// down together; sorting shares the quick-stack switch.
    /// </summary>
    internal static void HandleInput()
    {
        Player player = Player.m_localPlayer;
        if (!player || Util.InputBlocked())
            return;

        if (Cfg.ChestTagEnabled.Value && Cfg.ChestTagKey.Value.IsDown())
            TryTag(player);
        if (Cfg.QuickStackEnabled.Value && Cfg.QuickStackKey.Value.IsDown())
            QuickStack(player);
        if (Cfg.QuickStackEnabled.Value && Cfg.SortKey.Value.IsDown())
            Sort(player);
        if (Cfg.DeleteEnabled.Value && Cfg.DeleteKey.Value.IsDown())
            TryDelete(player);
        if (Cfg.ChestSignEnabled.Value && Cfg.ChestSideKey.Value.IsDown())
            TryChangeSide(player);
        if (Cfg.ChestSignEnabled.Value && Cfg.ChestIconKey.Value.IsDown())
            TrySetIcon(player);
    }

    /// <summary>
    /// Works only with the inventory closed, on a hovered chest the player may access, and only
    /// once the chest has a label or a picture.
    /// </summary>
    private static void TryChangeSide(Player player)
    {
        if (InventoryGui.IsVisible())
            return;
        GameObject hover = player.GetHoverObject();
        Container c = hover ? hover.GetComponentInParent<Container>() : null;
        if (c == null || !Util.CanAccess(c, player.GetPlayerID()))
            return;
        ZNetView nv = c.GetComponentInParent<ZNetView>();
        if (nv == null || !nv.IsValid())
            return;
        ZDO z = nv.GetZDO();
        if (z.GetString(TagKey, "").Length == 0 && z.GetString(ChestSign.IconKey, "").Length == 0)
        {
            player.Message(MessageHud.MessageType.Center,
                L.T("Erst beschriften (", "First add a label (") + Cfg.ChestTagKey.Value + L.T(") oder ein Bild setzen (", ") or set a picture (") + Cfg.ChestIconKey.Value + ")");
            return;
        }
        if (!nv.IsOwner())
            nv.ClaimOwnership();
        // Cycles the side through 0–3; the double modulo keeps it in range even for a negative
        // stored value: 3 becomes 0, and -2 becomes ((-1 % 4) + 4) % 4 = 3.
        int side = ((z.GetInt(ChestSign.SideKey, 0) + 1) % 4 + 4) % 4;
        z.Set(ChestSign.SideKey, side);
        player.Message(MessageHud.MessageType.Center,
            $"{L.T("Schild: ", "Sign: ")}{ChestSign.SideNames[side]}");
    }

    /// <summary>
    /// Needs an open container and an item under the mouse; the item's drop-prefab name becomes the
    /// chest picture, and pressing again on the same prefab clears it.
    /// </summary>
    private static void TrySetIcon(Player player)
    {
        InventoryGui gui = InventoryGui.instance;
        if (gui == null || !InventoryGui.IsVisible())
            return;
        Container c = Util.GetField(gui, "m_currentContainer") as Container;
        if (c == null)
            return;
        ZNetView nv = c.GetComponentInParent<ZNetView>();
        if (nv == null || !nv.IsValid())
            return;

        ItemDrop.ItemData item = HoveredItem(gui, out _);
        if (item == null)
        {
            player.Message(MessageHud.MessageType.Center,
                L.T("Mit der Maus auf ein Item zeigen und ", "Point the mouse at an item and press ") + Cfg.ChestIconKey.Value + L.T(" drücken", ""));
            return;
        }
        // Items without a drop prefab have no name to store, so they are ignored without a
        // message.
        string prefab = item.m_dropPrefab ? item.m_dropPrefab.name : "";
        if (prefab.Length == 0)
            return;

        if (!nv.IsOwner())
            nv.ClaimOwnership();
        ZDO z = nv.GetZDO();
        string name = Localization.instance != null ? Localization.instance.Localize(item.m_shared.m_name) : item.m_shared.m_name;
        if (z.GetString(ChestSign.IconKey, "") == prefab)
        {
            z.Set(ChestSign.IconKey, "");
            player.Message(MessageHud.MessageType.Center, L.T("Bild entfernt", "Picture removed"));
        }
        else
        {
            z.Set(ChestSign.IconKey, prefab);
            player.Message(MessageHud.MessageType.Center, L.T("Bild auf der Kiste: ", "Picture on the chest: ") + name);
        }
    }

    /// <summary>Das Item unter der Maus im Inventarfenster.</summary>
    internal static ItemDrop.ItemData HoveredItem(InventoryGui gui, out Inventory inventory)
    {
        // The out inventory is set only when an item is returned; otherwise it stays null.
        inventory = null;
        // First tries a UI raycast at the mouse, taking the first hit whose element sits in a grid
        // on an occupied slot; any exception falls through to the reflection path below.
        try
        {
            EventSystem es = EventSystem.current;
            if (es != null)
            {
                PointerEventData ped = new PointerEventData(es) { position = Input.mousePosition };
                List<RaycastResult> hits = new List<RaycastResult>();
                es.RaycastAll(ped, hits);
                foreach (RaycastResult rr in hits)
                {
                    if (rr.gameObject == null)
                        continue;
                    InventoryElement el = rr.gameObject.GetComponentInParent<InventoryElement>();
                    InventoryGrid gridOwner = el != null ? el.GetComponentInParent<InventoryGrid>() : null;
                    if (gridOwner == null || !Util.ElementPos(el, out Vector2i p))
                        continue;
                    Inventory inv = gridOwner.GetInventory();
                    ItemDrop.ItemData it = inv?.GetItemAt(p.x, p.y);
                    if (it != null)
                    {
                        inventory = inv;
                        return it;
                    }
                }
            }
        }
        catch
        {
        }
        // Falls back to asking each grid for its hovered element, the container grid before the
        // player grid.
        foreach (string fieldName in new[] { "m_containerGrid", "m_playerGrid" })
        {
            InventoryGrid grid = Util.GetField(gui, fieldName) as InventoryGrid;
            if (grid == null)
                continue;
            object el = Util.Call(grid, "GetHoveredElement");
            if (el == null || !Util.ElementPos(el, out Vector2i pos))
                continue;
            Inventory inv = grid.GetInventory();
            ItemDrop.ItemData item = inv?.GetItemAt(pos.x, pos.y);
            if (item != null)
            {
                inventory = inv;
                return item;
            }
        }
        return null;
    }

    /// <summary>
    /// Acts only on the stack held on the cursor while the inventory is open; a protected item
    /// stays on the cursor untouched.
    /// </summary>
    private static void TryDelete(Player player)
    {
        InventoryGui gui = InventoryGui.instance;
        if (gui == null || !InventoryGui.IsVisible())
            return;
        ItemDrop.ItemData dragItem = Util.GetField(gui, "m_dragItem") as ItemDrop.ItemData;
        Inventory dragInventory = Util.GetField(gui, "m_dragInventory") as Inventory;
        if (dragItem != null && dragInventory != null)
        {
            if (!IsProtected(player, dragItem))
            {
                Delete(player, dragInventory, dragItem);
                Util.Call(gui, "SetupDragItem", null, null, 1); // Cursor-Drag neu einrichten (leert ihn)
            }
            return;
        }
    }

    /// <summary>
    /// Only equipped items count as protected, and only while the config option is on.
    /// </summary>
    private static bool IsProtected(Player player, ItemDrop.ItemData item)
    {
        if (Cfg.DeleteProtectEquipped.Value && item.m_equipped)
        {
            player.Message(MessageHud.MessageType.Center, L.T("Ausgerüstete Items werden nicht gelöscht", "Equipped items are not deleted"));
            return true;
        }
        return false;
    }

    private static void Delete(Player player, Inventory inv, ItemDrop.ItemData item)
    {
        // Name and stack size are read before removal so the message can still report them.
        string name = Localization.instance != null ? Localization.instance.Localize(item.m_shared.m_name) : item.m_shared.m_name;
        int amount = item.m_stack;
        // Unequips first, so the item is not removed while still worn.
        if (item.m_equipped)
            player.UnequipItem(item, false);
        inv.RemoveItem(item);
        player.Message(MessageHud.MessageType.Center, $"{amount}x {name}{L.T(" gelöscht", " deleted")}");
    }

    private static void TryTag(Player player)
    {
        GameObject hover = player.GetHoverObject();
        if (!hover)
            return;
        Container c = hover.GetComponentInParent<Container>();
        if (!c)
            return;
        if (!Util.CanAccess(c, player.GetPlayerID()))
            return;
        ZNetView nv = c.GetComponentInParent<ZNetView>();
        if (nv == null || !nv.IsValid() || TextInput.instance == null)
            return;
        // Opens the game's text dialog with a 40-character limit; ChestTagReceiver writes the
        // result to this chest's ZDO.
        TextInput.instance.RequestText(new ChestTagReceiver(nv), L.T("Kiste beschriften", "Label chest"), 40);
    }

    /// <summary>
    /// Returns an empty string for a null component or a view that is not valid.
    /// </summary>
    internal static string GetTag(Component c)
    {
        ZNetView nv = c ? c.GetComponentInParent<ZNetView>() : null;
        return nv == null || !nv.IsValid() ? "" : nv.GetZDO().GetString(TagKey, "");
    }

    /// <summary>
    /// Moves each whole player stack into a nearby chest that already holds an item of the same
    /// name and has room for all of it, trying chests in query order.
    /// </summary>
    private static void QuickStack(Player player)
    {
        Inventory inv = player.GetInventory();
        List<Container> nearby = ContainerTracker.Query(player, Cfg.QuickStackRange.Value);
        if (nearby.Count == 0)
        {
            player.Message(MessageHud.MessageType.Center, L.T("Keine Kiste in der Nähe", "No chest nearby"));
            return;
        }
        int moved = 0;
        // Iterates over a copy, because moving items changes the inventory's own list.
        foreach (ItemDrop.ItemData item in inv.GetAllItems().ToList())
        {
            // Equipped items, the hotbar row (when configured) and extra-slot rows are never
            // stored.
            if (item == null || item.m_equipped || (Cfg.IgnoreHotbar.Value && item.m_gridPos.y == 0) || ExtraSlots.IsExtraRow(inv, item.m_gridPos.y))
                continue;
            foreach (Container c in nearby)
            {
                Inventory ci = c.GetInventory();
                if (!ci.HaveItem(item.m_shared.m_name) || !ci.CanAddItem(item, item.m_stack))
                    continue;
                ContainerTracker.ClaimOwnership(c);
                ci.MoveItemToThis(inv, item);
                // A stack counts as moved only once it has fully left the player inventory;
                // otherwise the next chest is tried.
                if (!inv.ContainsItem(item))
                {
                    moved++;
                    break;
                }
            }
        }
        // Called once after all moves rather than once per item.
        ContainerTracker.Invalidate();
        player.Message(MessageHud.MessageType.Center, $"{moved}{L.T(" Stapel verstaut", " stacks stored")}");
    }

    /// <summary>
    /// The player inventory starts at row 1 when the hotbar is ignored; an open container is sorted
    /// from row 0 after claiming it.
    /// </summary>
    private static void Sort(Player player)
    {
        int startRow = Cfg.IgnoreHotbar.Value ? 1 : 0;
        SortInventory(player.GetInventory(), startRow);
        if (InventoryGui.IsVisible() && InventoryGui.instance != null)
        {
            Container c = Util.GetField(InventoryGui.instance, "m_currentContainer") as Container;
            if (c != null)
            {
                ContainerTracker.ClaimOwnership(c);
                SortInventory(c.GetInventory(), 0);
            }
        }
        player.Message(MessageHud.MessageType.Center, L.T("Sortiert", "Sorted"));
    }

    /// <summary>
    /// Orders items by type, localised name, then highest quality and largest stack, merges partial
    /// stacks, drops emptied ones and repacks them row by row from startRow.
    /// </summary>
    private static void SortInventory(Inventory inv, int startRow)
    {
        if (inv == null)
            return;
        List<ItemDrop.ItemData> items = inv.GetAllItems()
            .Where(i => i != null && i.m_gridPos.y >= startRow && !ExtraSlots.IsExtraRow(inv, i.m_gridPos.y))
            .ToList();
        items = items.OrderBy(i => i.m_shared.m_itemType)
            .ThenBy(i => Localization.instance != null ? Localization.instance.Localize(i.m_shared.m_name) : i.m_shared.m_name)
            .ThenByDescending(i => i.m_quality)
            .ThenByDescending(i => i.m_stack)
            .ToList();
        // Stapel innerhalb der gleichen Sorte zusammenführen
        for (int i = 0; i < items.Count; i++)
        {
            ItemDrop.ItemData a = items[i];
            if (a.m_stack <= 0 || a.m_shared.m_maxStackSize <= 1)
                continue;
            // Fills a from later matching stacks until it is full; with max 50, a = 30 and b = 35,
            // take is 20, leaving a at 50 and b at 15.
            for (int j = i + 1; j < items.Count && a.m_stack < a.m_shared.m_maxStackSize; j++)
            {
                ItemDrop.ItemData b = items[j];
                // Only stacks with the same name, quality and variant are merged.
                if (b.m_stack <= 0 || b.m_shared.m_name != a.m_shared.m_name || b.m_quality != a.m_quality || b.m_variant != a.m_variant)
                    continue;
                int take = Math.Min(b.m_stack, a.m_shared.m_maxStackSize - a.m_stack);
                a.m_stack += take;
                b.m_stack -= take;
            }
        }
        // Emptied stacks leave both the inventory and the list, so they take no slot in the
        // repack.
        foreach (ItemDrop.ItemData dead in items.Where(i => i.m_stack <= 0).ToList())
        {
            inv.RemoveItem(dead);
            items.Remove(dead);
        }
        int width = inv.GetWidth();
        for (int i = 0; i < items.Count; i++)
            items[i].m_gridPos = new Vector2i(i % width, startRow + i / width);
        // Invoked by reflection after positions are rewritten directly.
        Util.Call(inv, "Changed");
    }

    /// <summary>Kistengröße nach Prefab aus den Einträgen von <c>Cfg.ChestSizeEntries</c> (Format <c>BreitexHöhe</c>).</summary>
    internal static bool TryGetSize(string prefab, out int w, out int h)
    {
        // Entries take the form prefab=WxH; malformed parts or non-zero-positive sizes are
        // skipped, lookups ignore case, and a later duplicate prefab replaces an earlier one. For
        // example, "piece_chest=8x6" gives w = 8 and h = 6.
        h = w = 0;
        string resolved = string.Join(",", Cfg.ChestSizeEntries.Select(kv => kv.Key + "=" + kv.Value.Value));
        // The table is rebuilt only when the joined config text has changed since the last parse.
        if (resolved != _parsedFrom)
        {
            _parsedFrom = resolved;
            _sizes = new Dictionary<string, int[]>(StringComparer.OrdinalIgnoreCase);
            foreach (string part in resolved.Split(','))
            {
                string[] kv = part.Split('=');
                if (kv.Length != 2)
                    continue;
                string[] d = kv[1].ToLowerInvariant().Split('x');
                if (d.Length == 2 && int.TryParse(d[0].Trim(), out int iw) && int.TryParse(d[1].Trim(), out int ih)
                    && iw > 0 && ih > 0)
                    _sizes[kv[0].Trim()] = new[] { iw, ih };
            }
        }
        if (!_sizes.TryGetValue(prefab, out int[] wh))
            return false;
        w = wh[0];
        h = wh[1];
        return true;
    }
}

/// <summary>TextInput-Empfänger für die Kisten-Beschriftung; schreibt die Beschriftung aufs ZDO.</summary>
internal class ChestTagReceiver : TextReceiver
{
    /// <summary>
    /// View of the chest being labelled, captured when the dialog opens.
    /// </summary>
    private readonly ZNetView _nv;

    public ChestTagReceiver(ZNetView nv)
    {
        _nv = nv;
    }

    /// <summary>
    /// Supplies the current label as the dialog's starting text.
    /// </summary>
    public string GetText()
    {
        return _nv == null || !_nv.IsValid() ? "" : _nv.GetZDO().GetString(ChestFeatures.TagKey, "");
    }

    public void SetText(string text)
    {
        if (_nv == null || !_nv.IsValid())
            return;
        if (!_nv.IsOwner())
            _nv.ClaimOwnership();
        // A null text is stored as empty, which clears the label.
        _nv.GetZDO().Set(ChestFeatures.TagKey, text ?? "");
    }
}

[HarmonyPatch(typeof(Container), nameof(Container.GetHoverText))]
internal static class Container_HoverTag
{
    /// <summary>
    /// When tagging is enabled, puts the label in gold above the normal text and appends key hints;
    /// the sign-side hint is added only when signs are enabled too.
    /// </summary>
    private static void Postfix(Container __instance, ref string __result)
    {
        if (Cfg.ChestTagEnabled.Value)
        {
            string tag = ChestFeatures.GetTag(__instance);
            if (!string.IsNullOrEmpty(tag))
                __result = $"<color=#FFD700>{tag}</color>\n" + __result;
            __result +=
                $"\n[<color=yellow><b>{Cfg.ChestTagKey.Value}</b></color>] {L.T("Beschriften", "Label")}";
            if (Cfg.ChestSignEnabled.Value)
                __result += $"  [<color=yellow><b>{Cfg.ChestSideKey.Value}</b></color>] {L.T("Schild-Seite", "Sign side")}";
        }
    }
}

// m_width/m_height vor dem Container-internen Awake setzen, damit sie in die Inventargröße einfließen.
[HarmonyPatch(typeof(Container), "Awake")]
internal static class Container_Awake_Size
{
    /// <summary>
    /// Priority 800 runs this prefix ahead of lower-priority prefixes on Awake.
    /// </summary>
    [HarmonyPriority(800)]
    private static void Prefix(Container __instance)
    {
        if (Cfg.BiggerChests.Value && ChestFeatures.TryGetSize(Util.PrefabName(__instance.gameObject), out int w, out int h))
        {
            __instance.m_width = w;
            __instance.m_height = h;
        }
    }
}

// ---- Kisten-Hervorhebung ---------------------------------------------------

internal static class ChestHighlight
{
    /// <summary>Lässt die Kiste für die eingestellte Dauer in der Hervorhebungsfarbe pulsieren.</summary>
    internal static void Flash(Container c)
    {
        // Does nothing for a null container, a missing plugin instance or a disabled highlight.
        if (c == null || Plugin.Instance == null || !Cfg.SmartHighlight.Value)
            return;
        Plugin.Instance.StartCoroutine(Run(c.gameObject, Cfg.SmartHighlightSeconds.Value));
    }

    /// <summary>
    /// Every frame until time runs out or the object is gone, sets emission and tint; a swings
    /// between 0.2 and 1.0, and the run lasts at least 0.2 s.
    /// </summary>
    private static IEnumerator Run(GameObject go, float seconds)
    {
        // The fallback colour is used when the configured name is not recognised.
        Color col = ChestSign.ColorByName(Cfg.SmartHighlightColor.Value, new Color(1f, 0.15f, 0.1f));
        float end = Time.time + Mathf.Max(0.2f, seconds);
        while (Time.time < end && go != null)
        {
            float a = 0.6f + 0.4f * Mathf.Sin(Time.time * 10f); // Pulsieren
            try
            {
                MaterialMan.instance.SetValue(go, ShaderProps._EmissionColor, col * (0.5f * a));
                MaterialMan.instance.SetValue(go, ShaderProps._Color, Color.Lerp(Color.white, col, 0.6f * a));
            }
            catch
            {
                // A failed material update ends the coroutine at once, skipping the reset below.
                yield break;
            }
            yield return null;
        }
        // Resets both colours after a normal finish, so the chest keeps no tint.
        if (go != null)
        {
            try
            {
                MaterialMan.instance.ResetValue(go, ShaderProps._Color);
                MaterialMan.instance.ResetValue(go, ShaderProps._EmissionColor);
            }
            catch
            {
            }
        }
    }
}
