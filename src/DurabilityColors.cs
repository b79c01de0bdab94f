/*
 * Recolours durability bars in the inventory grids and the hotbar after each UI refresh, from red
 * when empty through yellow to green when full. Grid finds each element's item by its grid
 * position. Hotbar instead indexes the elements by each item's x grid position. Items that have no
 * durability, are broken or are fully repaired keep their bar colour unchanged.
 */
using System.Collections;
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace DranoTia
{

internal static class DurabilityColor
{
    private static readonly Color Green = new Color(0.3f, 0.85f, 0.25f, 1f);
    private static readonly Color Yellow = new Color(1f, 0.85f, 0.15f, 1f);
    private static readonly Color Red = new Color(0.95f, 0.2f, 0.15f, 1f);
    /// <summary>
    /// Delegate that reads the m_durability field of hotbar elements. It is built once from the
    /// type of the first element seen and reused after that.
    /// </summary>
    private static AccessTools.FieldRef<object, GuiBar> _barRef;

    internal static Color For(float pct)
    {
        // The scale has two linear halves: 0.25 is midway between red and yellow, 0.5 is pure
        // yellow, and 0.75 is midway between yellow and green.
        if (pct < 0.5f) return Color.Lerp(Red, Yellow, pct * 2f);
        return Color.Lerp(Yellow, Green, (pct - 0.5f) * 2f);
    }

    internal static void Apply(GuiBar bar, ItemDrop.ItemData it)
    {
        if (bar == null || it == null || !it.m_shared.m_useDurability) return;
        float max = it.GetMaxDurability();
        if (it.m_durability <= 0f || it.m_durability >= max) return;
        bar.SetColor(For(it.GetDurabilityPercentage()));
    }

    internal static void Grid(InventoryGrid grid)
    {
        if (!Cfg.DurabilityColors.Value || grid == null) return;
        var inv = grid.GetInventory();
        var elements = Util.GetField(grid, "m_elements") as IList;
        if (inv == null || elements == null) return;
        foreach (object o in elements)
        {
            if (!(o is InventoryElement ie) || ie.m_durability == null) continue;
            if (!Util.ElementPos(ie, out var pos)) continue;
            Apply(ie.m_durability, inv.GetItemAt(pos.x, pos.y));
        }
    }

    internal static void Hotbar(HotkeyBar bar)
    {
        if (!Cfg.DurabilityColors.Value || bar == null) return;
        var elements = Util.GetField(bar, "m_elements") as IList;
        var items = Util.GetField(bar, "m_items") as IList;
        if (elements == null || items == null || elements.Count == 0) return;
        if (_barRef == null) _barRef = AccessTools.FieldRefAccess<GuiBar>(elements[0].GetType(), "m_durability");
        foreach (object o in items)
        {
            if (!(o is ItemDrop.ItemData it)) continue;
            int slot = it.m_gridPos.x;
            // Items whose slot lies outside the current element list are skipped rather than
            // indexed.
            if (slot < 0 || slot >= elements.Count) continue;
            Apply(_barRef(elements[slot]), it);
        }
    }
}

[HarmonyPatch(typeof(InventoryGrid), "UpdateGui")]
internal static class InventoryGrid_UpdateGui_Durability
{
    private static void Postfix(InventoryGrid __instance)
    {
        // Exceptions are logged and swallowed here, so they do not propagate out of the grid's own
        // update.
        try { DurabilityColor.Grid(__instance); }
        catch (System.Exception e) { Plugin.LogWarn("Haltbarkeit: " + e.Message); }
    }
}

[HarmonyPatch(typeof(HotkeyBar), "UpdateIcons")]
internal static class HotkeyBar_UpdateIcons_Durability
{
    private static void Postfix(HotkeyBar __instance)
    {
        try { DurabilityColor.Hotbar(__instance); }
        catch (System.Exception e) { Plugin.LogWarn("Haltbarkeit: " + e.Message); }
    }
}

}
