/*
 * Adds favorites, a tooltip comparison and weapon handling at crafting stations for the local
 * player. A favorite is an item whose custom data holds FavKey with a target stack size.
 * HandleInput sets or clears it, and Tick, throttled to once a second, tops favorites up from
 * nearby chests through Take. Patches on Inventory's removal methods record favorites that vanish
 * completely in Pending, and Tick rebuilds them in their old slot from chest stock for up to two
 * minutes. UpdateBorders draws gold frames in the grid, and Compare plus a GetTooltip postfix
 * append a comparison with the worn item.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

// Komfortverbesserungen für Inventar & Nachschub (jeweils getrennt schaltbar):
namespace DranoTia {
    // - Favoriten-Komfort:
    //   * Favoriten am goldenen Rahmen erkennen
    //   * fehlende Favoriten still aus Kisten in der Nähe auffüllen
    //     (auch wenn ein Favorit durch Verbrauch ganz verschwunden ist)
    // - Vergleichszeile im Tooltip gegen das Getragene
    internal static class InventoryHelpers
    {
        /// <summary>
        /// Custom-data key whose value is the favorite's target amount as an integer string. A
        /// missing or unparsable value means the item is not a favorite.
        /// </summary>
        internal const string FavKey = "aioqol_fav";
        private static readonly Color FavColor = new Color(1f, 0.82f, 0.1f, 1f);

        /// <summary>
        /// Nesting depth of consuming calls (ammo use, attack consumption, durability drain). While
        /// it is above zero, a full RemoveItem of a favorite counts as vanishing.
        /// </summary>
        internal static int Consuming;
        /// <summary>
        /// Time.time before which Tick does nothing. Setting it to 0 makes the next Tick run at
        /// once.
        /// </summary>
        private static float _next;

        /// <summary>
        /// Returns 0 for items with no custom data, no key or a non-integer value, so callers treat
        /// any value of 0 or below as not a favorite.
        /// </summary>
        internal static int FavAmount(ItemDrop.ItemData it)
        {
            if (it?.m_customData == null) return 0;
            if (!it.m_customData.TryGetValue(FavKey, out var s) || !int.TryParse(s, out var n)) return 0;
            return n;
        }

        /// <summary>
        /// True only for the local player's own inventory instance.
        /// </summary>
        private static bool Mine(Inventory inv)
            => inv != null && Player.m_localPlayer != null
               && Player.m_localPlayer.GetInventory() == inv;

        // favorite key over a hovered item (equipped or in grid) → toggle favorite (refilled up to the current stack)
        internal static void HandleInput()
        {
            if (!Cfg.FavoritesEnabled.Value || !InventoryGui.IsVisible()) return;
            if (!Input.GetKeyDown(Cfg.FavoriteKey.Value)) return;
            var player = Player.m_localPlayer;
            var gui = InventoryGui.instance;
            if (player == null || gui == null) return;
            // Only items in the player's own inventory can be toggled, not items in an open chest.
            var it = ChestFeatures.HoveredItem(gui, out var owner);
            if (it == null || owner != player.GetInventory()) return;
            string name = Localization.instance.Localize(it.m_shared.m_name);
            if (FavAmount(it) > 0)
            {
                it.m_customData.Remove(FavKey);
                player.Message(MessageHud.MessageType.Center, L.T("Kein Favorit mehr: ", "No longer a favorite: ") + name);
            }
            else
            {
                // The current stack becomes the target, so marking a stack of 20 arrows keeps
                // refilling them up to 20.
                it.m_customData[FavKey] = it.m_stack.ToString();
                player.Message(MessageHud.MessageType.Center,
                    L.T("Favorit: ", "Favorite: ") + it.m_stack + "× " + name
                    + L.T(" – wird aus Kisten aufgefüllt", " – refilled from chests"));
            }
            // Changed is called through reflection so the grid redraws and the border appears or
            // disappears.
            Util.Call(owner, "Changed");
        }

        // ---- Verschwundene Favoriten ----------------------------------------------
        // Ist ein Favorit ganz verbraucht, wird er gemerkt und (bis zu 2 Minuten
        // lang) an seinem alten Platz aus Kisten neu angelegt.
        private static readonly List<Gone> Pending = new List<Gone>();

        /// <summary>
        /// Remembers a favorite that disappeared: the removed item used as a template, its slot,
        /// its target amount and the time it vanished.
        /// </summary>
        private class Gone { public ItemDrop.ItemData Item; public Vector2i Pos; public int Amount; public float Since; }

        // vor dem Entfernen prüfen: dieser Stapel ist ein Favorit und geht ganz
        // weg (bei onlyOne nur, wenn das letzte Stück entfernt wird)
        internal static bool WillVanish(Inventory inv, ItemDrop.ItemData item, bool onlyOne)
            => Cfg.FavoritesEnabled.Value && item != null && Mine(inv)
               && FavAmount(item) > 0
               && (!onlyOne || item.m_stack <= 1);

        internal static void Vanished(Inventory inv, ItemDrop.ItemData item)
        {
            // An item still held, for example after a partial removal, is not treated as gone.
            if (item == null || inv.ContainsItem(item)) return;
            // Only one pending entry is kept per slot, so a newer disappearance replaces an older
            // one.
            Pending.RemoveAll(g => g.Pos.x == item.m_gridPos.x && g.Pos.y == item.m_gridPos.y);
            Pending.Add(new Gone { Item = item, Pos = item.m_gridPos, Amount = FavAmount(item), Since = Time.time });
            _next = 0;
        }

        // Favoriten mit diesem Namen, bevor ein Entfernen nach Namen
        // (Rezepte …) sie verschwinden lässt.
        internal static List<ItemDrop.ItemData> FavsNamed(Inventory inv, string name)
        {
            // Returns null rather than an empty list when nothing matches, and the postfix treats
            // that as nothing to do.
            if (!Cfg.FavoritesEnabled.Value || !Mine(inv) || name == null) return null;
            List<ItemDrop.ItemData> favs = null;
            foreach (var it in inv.GetAllItems())
                if (it != null && it.m_shared.m_name == name && FavAmount(it) > 0)
                    (favs ??= new List<ItemDrop.ItemData>()).Add(it);
            return favs;
        }

        internal static void Tick()
        {
            if (!Cfg.FavoritesEnabled.Value) { Pending.Clear(); return; }
            Player p = Player.m_localPlayer;
            if (p == null || p.IsDead()) return;
            // Each pass schedules the next one a second later, even when the open inventory window
            // then stops it.
            if (Time.time < _next) return;
            _next = Time.time + 1f;
            if (InventoryGui.IsVisible()) return; // nicht im offenen Inventar umschichten
            var inv = p.GetInventory();
            List<Container> chests = null;
            bool refilled = false;

            foreach (var it in new List<ItemDrop.ItemData>(inv.GetAllItems()))
            {
                int target = FavAmount(it);
                if (target <= 0) continue;
                // The target is capped by the maximum stack. Target 20, max 50, stack 7 asks for
                // 13, while target 100, max 50, stack 40 asks for 10.
                int need = Math.Min(target, it.m_shared.m_maxStackSize) - it.m_stack;
                if (need <= 0) continue;
                // Chests are queried at most once per Tick, and only when something needs
                // refilling.
                chests ??= ContainerTracker.Query(p, Cfg.FavoriteRange.Value);
                int got = Take(chests, it, need);
                if (got > 0) { it.m_stack += got; refilled = true; Notify(p, it, got); }
            }

            foreach (var g in new List<Gone>(Pending))
            {
                // A slot now taken by something else ends the pending restore.
                if (inv.GetItemAt(g.Pos.x, g.Pos.y) != null) { Pending.Remove(g); continue; }
                // Entries older than 120 seconds are dropped without a refill.
                if (Time.time - g.Since > 120f) { Pending.Remove(g); continue; }
                chests ??= ContainerTracker.Query(p, Cfg.FavoriteRange.Value);
                int got = Take(chests, g.Item, Math.Min(g.Amount, g.Item.m_shared.m_maxStackSize));
                // If the chests hold nothing, the entry stays pending for the next pass.
                if (got <= 0) continue;
                var items = Util.GetField(inv, "m_inventory") as List<ItemDrop.ItemData>;
                if (items == null) { Pending.Remove(g); continue; }
                // The clone carries the old item's data. Its stack, slot and equipped flag are
                // reset, and the favorite key is set again so the rebuilt stack stays a favorite
                // with its old target.
                var restored = g.Item.Clone();
                restored.m_stack = got;
                restored.m_gridPos = g.Pos;
                restored.m_equipped = false;
                restored.m_customData[FavKey] = g.Amount.ToString();
                // The clone is added straight into the internal list at the remembered slot,
                // bypassing the inventory's own add methods.
                items.Add(restored);
                Pending.Remove(g);
                refilled = true;
                Notify(p, restored, got);
            }
            // One Changed notification covers all refills of this pass.
            if (refilled) Util.Call(inv, "Changed");
        }

        // holt bis zu `want` Stück von `like` (gleicher Name+Qualität) aus Kisten weg
        private static int Take(List<Container> chests, ItemDrop.ItemData like, int want)
        {
            // Walks the chests in query order and stops once the wanted amount is gathered.
            // Wanting 10 from chests holding 4 and 20 takes 4, then 6, and returns 10.
            int left = want;
            string name = like.m_shared.m_name;
            foreach (var c in chests)
            {
                if (left <= 0) break;
                if (c == null || c.GetInventory() is not Inventory ci) continue;
                // Counts only items with the same name and the same quality.
                int have = ci.CountItems(name, like.m_quality);
                if (have <= 0) continue;
                int take = Math.Min(have, left);
                // Ownership of the chest is claimed before anything is removed from it.
                ContainerTracker.ClaimOwnership(c);
                ci.RemoveItem(name, take, like.m_quality);
                left -= take;
            }
            // The tracker is invalidated only if something was actually taken.
            if (want - left > 0) ContainerTracker.Invalidate();
            return want - left;
        }

        /// <summary>
        /// Any exception from showing the message is swallowed, so a failed notice does not
        /// interrupt the refill.
        /// </summary>
        private static void Notify(Player p, ItemDrop.ItemData it, int got)
        {
            try
            {
                p.Message(MessageHud.MessageType.TopLeft,
                    L.T("Aus Kiste: ", "From chest: ") + Localization.instance.Localize(it.m_shared.m_name) + " +" + got,
                    0, it.GetIcon());
            }
            catch { }
        }

        // ---- Favoriten-Rahmen (goldener Rand an Favoriten im Inventar) ------------
        internal static void UpdateBorders(InventoryGrid grid)
        {
            var inv = grid != null ? grid.GetInventory() : null;
            if (!Mine(inv)) return;
            // The grid's element list is read through reflection. If it can't be read, nothing
            // happens.
            if (Util.GetField(grid, "m_elements") is not System.Collections.IList elements) return;
            // With favorites off, every slot is treated as a non-favorite, so existing frames get
            // hidden.
            bool mark = Cfg.FavoritesEnabled.Value;
            foreach (var obj in elements)
            {
                if (obj is not InventoryElement elem || elem == null) continue;
                // Elements whose grid position can't be determined are skipped.
                if (!Util.ElementPos(elem, out var pos)) continue;
                var it = mark ? inv.GetItemAt(pos.x, pos.y) : null;
                bool fav = it != null && FavAmount(it) > 0;

                // The frame is a child named PQ_Fav. It is created once per slot element and after
                // that only shown or hidden.
                var t = elem.transform.Find("PQ_Fav");
                if (!fav)
                {
                    if (t != null && t.gameObject.activeSelf) t.gameObject.SetActive(false);
                }
                else
                {
                    if (t == null) t = MakeBorder(elem.transform);
                    if (!t.gameObject.activeSelf) t.gameObject.SetActive(true);
                    // Moving it to the last sibling draws it on top of the slot's other children.
                    t.SetAsLastSibling();
                }
            }
        }

        // erzeugt 4 Seitenbalken (oben/unten/links/rechts)
        private static Transform MakeBorder(Transform parent)
        {
            var root = new GameObject("PQ_Fav", typeof(RectTransform));
            root.transform.SetParent(parent, false);
            var rt = (RectTransform)root.transform;
            // The root stretches over the whole slot.
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero; rt.offsetMax = Vector2.zero;

            // Top, bottom, left and right bars, each 2.5 units thick and spanning the full edge.
            Side(root.transform, new Vector2(0, 1), new Vector2(1, 1), new Vector2(0.5f, 1), new Vector2(0, 2.5f));
            Side(root.transform, new Vector2(0, 0), new Vector2(1, 0), new Vector2(0.5f, 0), new Vector2(0, 2.5f));
            Side(root.transform, new Vector2(0, 0), new Vector2(0, 1), new Vector2(0, 0.5f), new Vector2(2.5f, 0));
            Side(root.transform, new Vector2(1, 0), new Vector2(1, 1), new Vector2(1, 0.5f), new Vector2(2.5f, 0));
            return root.transform;
        }

        private static void Side(Transform parent, Vector2 min, Vector2 max, Vector2 pivot, Vector2 size)
        {
            var go = new GameObject("side", typeof(RectTransform), typeof(Image));
            go.transform.SetParent(parent, false);
            var rt = (RectTransform)go.transform;
            // The anchors span the edge and the pivot sits on it, so sizeDelta adds only the
            // thickness across the edge.
            rt.anchorMin = min; rt.anchorMax = max; rt.pivot = pivot;
            rt.sizeDelta = size; rt.anchoredPosition = Vector2.zero;
            var img = go.GetComponent<Image>();
            img.color = FavColor;
            // The bar is not a raycast target, so clicks reach the slot underneath.
            img.raycastTarget = false;
        }
        /// <summary>
        /// Sums all damage types into one number for the comparison.
        /// </summary>
        private static float Damage(HitData.DamageTypes d)
            => d.m_damage + d.m_blunt + d.m_slash + d.m_pierce + d.m_fire + d.m_frost + d.m_lightning + d.m_poison + d.m_spirit;

        /// <summary>
        /// Counts one-handed weapons, both two-handed variants and bows as weapons.
        /// </summary>
        private static bool IsWeapon(ItemDrop.ItemData it) => it?.m_shared != null &&
            it.m_shared.m_itemType is ItemDrop.ItemData.ItemType.OneHandedWeapon
                                    or ItemDrop.ItemData.ItemType.TwoHandedWeapon
                                    or ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft
                                    or ItemDrop.ItemData.ItemType.Bow;
        // weggesteckte Hand-Items zählen für den Vergleich mit
        private static ItemDrop.ItemData HiddenLeft(Player p) => Util.GetField(p, "m_hiddenLeftItem") as ItemDrop.ItemData;
        private static ItemDrop.ItemData HiddenRight(Player p) => Util.GetField(p, "m_hiddenRightItem") as ItemDrop.ItemData;


        // Vergleichszeile für Waffen/Rüstung/Schild gegen die aktuell getragene
        // Entsprechung; null wenn nichts anzuzeigen ist
        internal static string Compare(ItemDrop.ItemData item, int quality, float worldLevel)
        {
            // Mode 1 compares damage, mode 2 armor and mode 3 block power, each against the worn
            // item of the matching kind.
            var p = Player.m_localPlayer;
            if (p == null || item?.m_shared == null) return null;
            ItemDrop.ItemData wornItem;
            int mode; string what;
            switch (item.m_shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.Helmet: wornItem = Util.GetField(p, "m_helmetItem") as ItemDrop.ItemData; mode = 2; what = L.T("Rüstung", "Armor"); break;
                case ItemDrop.ItemData.ItemType.Chest: wornItem = Util.GetField(p, "m_chestItem") as ItemDrop.ItemData; mode = 2; what = L.T("Rüstung", "Armor"); break;
                case ItemDrop.ItemData.ItemType.Legs: wornItem = Util.GetField(p, "m_legItem") as ItemDrop.ItemData; mode = 2; what = L.T("Rüstung", "Armor"); break;
                case ItemDrop.ItemData.ItemType.Shoulder: wornItem = Util.GetField(p, "m_shoulderItem") as ItemDrop.ItemData; mode = 2; what = L.T("Rüstung", "Armor"); break;
                // A shield is compared with the left-hand item, or with the hidden left item when
                // nothing is held, but only if that item is also a shield.
                case ItemDrop.ItemData.ItemType.Shield: { var l = p.LeftItem ?? HiddenLeft(p); wornItem = l?.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield ? l : null; mode = 3; what = L.T("Blocken", "Block"); break; }
                default:
                    if (!IsWeapon(item)) return null;
                    var r = p.RightItem; var left = p.LeftItem;
                    // Hidden hand items are used only when both hands are empty. The right-hand
                    // weapon is preferred over the left.
                    if (r == null && left == null) { r = HiddenRight(p); left = HiddenLeft(p); }
                    wornItem = IsWeapon(r) ? r : (IsWeapon(left) ? left : null);
                    mode = 1; what = L.T("Schaden", "Damage");
                    break;
            }
            // No line is added when nothing comparable is worn, or when the tooltip is for the
            // worn item itself at its own quality.
            if (wornItem == null || ReferenceEquals(wornItem, item) && quality == wornItem.m_quality) return null;
            float itemValue, wornValue;
            switch (mode)
            {
                // The hovered item uses the tooltip's quality and world level, while the worn item
                // uses its own.
                case 1: itemValue = Damage(item.GetDamage(quality, worldLevel)); wornValue = Damage(wornItem.GetDamage(wornItem.m_quality, wornItem.m_worldLevel)); break;
                case 2: itemValue = item.GetArmor(quality, worldLevel); wornValue = wornItem.GetArmor(wornItem.m_quality, wornItem.m_worldLevel); break;
                default: itemValue = item.GetBaseBlockPower(quality); wornValue = wornItem.GetBaseBlockPower(wornItem.m_quality); break;
            }
            // Armor 28 against a worn 24 rounds to 4 and shows a green "+4". A negative difference
            // shows red with a minus sign, and zero shows grey "±0".
            float d = Mathf.Round(itemValue - wornValue);
            string col = d > 0 ? "#7CFC00" : (d < 0 ? "#FF6060" : "#B0B0B0");
            string sign = d > 0 ? "+" : (d < 0 ? "−" : "±");
            var sb = new System.Text.StringBuilder();
            sb.Append("\n\n<color=#D8C89A>").Append(L.T("Vergleich mit ", "Compared to ")).Append(wornItem.m_shared.m_name);
            // The worn item's level is shown only if the item can have more than one quality
            // level.
            if (wornItem.m_shared.m_maxQuality > 1) sb.Append(L.T(" (Stufe ", " (level ")).Append(wornItem.m_quality).Append(')');
            sb.Append(":</color>\n")
              .Append(what).Append(": <color=").Append(col).Append('>').Append(sign).Append(Mathf.Abs(d).ToString("0")).Append("</color>");
            return sb.ToString();
        }
    }

    // Verbrauch durch Munition, Angriff und Haltbarkeit: ein dabei entferntes
    // Favoriten-Item gilt als verschwunden
    [HarmonyPatch(typeof(Attack), "UseAmmo")]
    internal static class Attack_UseAmmo_Fav
    {
        /// <summary>
        /// The finalizer runs even when the original throws, so the counter is decremented on every
        /// exit. The two patches below follow the same pattern.
        /// </summary>
        private static void Prefix() => InventoryHelpers.Consuming++;
        private static void Finalizer() => InventoryHelpers.Consuming--;
    }

    [HarmonyPatch(typeof(Attack), "ConsumeItem")]
    internal static class Attack_ConsumeItem_Fav
    {
        private static void Prefix() => InventoryHelpers.Consuming++;
        private static void Finalizer() => InventoryHelpers.Consuming--;
    }

    [HarmonyPatch(typeof(Humanoid), "DrainEquipedItemDurability")]
    internal static class Humanoid_DrainDurability_Fav
    {
        private static void Prefix() => InventoryHelpers.Consuming++;
        private static void Finalizer() => InventoryHelpers.Consuming--;
    }

    /// <summary>
    /// Reports a vanished favorite only when its last piece is removed, regardless of Consuming.
    /// </summary>
    [HarmonyPatch(typeof(Inventory), "RemoveOneItem", new Type[] { typeof(ItemDrop.ItemData) })]
    internal static class Inventory_RemoveOneItem_Fav
    {
        private static void Prefix(Inventory __instance, object[] __args, out bool __state)
        {
            // This is decided before the removal, while the stack size is still known.
            __state = InventoryHelpers.WillVanish(__instance, __args[0] as ItemDrop.ItemData, true);
        }

        private static void Postfix(Inventory __instance, object[] __args, bool __state)
        {
            if (__state) InventoryHelpers.Vanished(__instance, __args[0] as ItemDrop.ItemData);
        }
    }

    [HarmonyPatch(typeof(Inventory), "RemoveItem", new Type[] { typeof(ItemDrop.ItemData) })]
    internal static class Inventory_RemoveItem_Fav
    {
        private static void Prefix(Inventory __instance, object[] __args, out bool __state)
        {
            // A full RemoveItem counts only inside the consuming calls above, so other full
            // removals of a favorite don't queue a refill.
            __state = InventoryHelpers.Consuming > 0
                      && InventoryHelpers.WillVanish(__instance, __args[0] as ItemDrop.ItemData, false);
        }

        private static void Postfix(Inventory __instance, object[] __args, bool __state)
        {
            if (__state) InventoryHelpers.Vanished(__instance, __args[0] as ItemDrop.ItemData);
        }
    }

    [HarmonyPatch(typeof(Inventory), "RemoveItem", new Type[] { typeof(string), typeof(int), typeof(int), typeof(bool) })]
    internal static class Inventory_RemoveItemByName_Fav
    {
        // Removal by name, such as crafting costs, captures every matching favorite beforehand.
        // Vanished afterwards ignores those still in the inventory.
        private static void Prefix(Inventory __instance, object[] __args, out List<ItemDrop.ItemData> __state)
        {
            __state = InventoryHelpers.FavsNamed(__instance, __args[0] as string);
        }

        private static void Postfix(Inventory __instance, List<ItemDrop.ItemData> __state)
        {
            if (__state == null) return;
            foreach (var it in __state) InventoryHelpers.Vanished(__instance, it);
        }
    }

    [HarmonyPatch(typeof(InventoryGrid), "UpdateGui")]
    internal static class InventoryGrid_UpdateGui_Fav
    {
        private static void Postfix(InventoryGrid __instance)
        {
            try { InventoryHelpers.UpdateBorders(__instance); }
            catch (Exception e) { Plugin.LogWarn("Favoriten-Rahmen: " + e.Message); }
        }
    }

    // an der Werkbank die Waffen in der Hand behalten
    [HarmonyPatch(typeof(Player), "SetCraftingStation")]
    internal static class Player_SetCraftingStation_KeepWeapons
    {
        /// <summary>
        /// True only while Player.SetCraftingStation runs with the option on. The finalizer resets
        /// it even on an exception.
        /// </summary>
        internal static bool Active;
        private static void Prefix() => Active = Cfg.KeepWeaponsAtStation.Value;
        private static void Finalizer() => Active = false;
    }

    [HarmonyPatch(typeof(Humanoid), "HideHandItems")]
    internal static class Humanoid_HideHandItems_KeepWeapons
    {
        /// <summary>
        /// While active, HideHandItems is skipped and reports false, so the weapons stay in hand.
        /// </summary>
        private static bool Prefix(ref bool __result)
        {
            if (!Player_SetCraftingStation_KeepWeapons.Active) return true;
            __result = false;
            return false;
        }
    }

    // Tooltip: Vergleichszeile und Favoriten-Hinweis anhängen
    [HarmonyPatch(typeof(ItemDrop.ItemData), "GetTooltip", new Type[] { typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool) })]
    internal static class ItemData_GetTooltip_Compare
    {
        private static void Postfix(object[] __args, ref string __result)
        {
            try
            {
                if (__args.Length < 6) return;
                // A true sixth argument suppresses both the comparison and the favorite hint.
                if (__args[5] is bool flag && flag) return;
                var item = __args[0] as ItemDrop.ItemData;
                if (Cfg.TooltipCompare.Value)
                {
                    // Quality defaults to 1 and world level to 0 if the arguments have other
                    // types.
                    int quality = __args[1] is int q ? q : 1;
                    float worldLevel = __args[3] is float w ? w : 0f;
                    string cmp = InventoryHelpers.Compare(item, quality, worldLevel);
                    if (cmp != null) __result += cmp;
                }
                // The hint shows the stored target amount of the favorite.
                int fav = Cfg.FavoritesEnabled.Value ? InventoryHelpers.FavAmount(item) : 0;
                if (fav > 0)
                    __result += "\n\n<color=#FFD21A>"
                        + L.T("Favorit: wird aus Kisten auf ", "Favorite: refilled from chests to ")
                        + fav + L.T(" aufgefüllt", "") + "</color>";
            }
            catch (Exception e) { Plugin.LogWarn("Vergleich: " + e.Message); }
        }
    }
}
