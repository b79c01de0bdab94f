/*
 * Adds up to three rows of special slots below the player's inventory grid. Each extended
 * Inventory is tracked in a weak table that remembers its normal ("base") height, and KindAt maps
 * every extra cell (x, row offset) to a slot kind. A Tick every 0.3 s moves equipped items and
 * keys into their cells, equips armor, utility and trinkets placed there, and pushes items that
 * don't fit back into the normal rows. The base height is stored in player custom data before
 * saving and reapplied by SetLayoutBase, and slot assignments can be remembered on death and
 * refilled once matching items return. Layout moves the grid's extra-row elements onto a holder
 * beside the player panel, with backgrounds and labels, and HandleInput eats from the food cells.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DranoTia
{
    // Bis zu 3 Extra-Zeilen unter dem Inventar:
    //   Reihe 0: Helm | Brust | Beine | Umhang | Essen1 | Essen2 | Essen3 | Rute
    //   Reihe 1: Schmuck | Gürtel | Schild | Schlüssel
    //   Reihe 2: Hotbar 2
    // Anzeige: Spalte Rüstung | Spalte Mitte (Rute, Gürtel, Schmuck, Schlüssel) | Spalte Essen + Schild.
    //   Ist die Mitte aus, rücken die Essensslots an die frei gewordene Spalte.
    internal static class ExtraSlots
    {
        /// <summary>
        /// Row 0 columns 0-3 hold armor in the order ArmorSlot returns (helmet 0, chest 1, legs 2,
        /// cape 3); the value is also the cell count of the armor display column.
        /// </summary>
        internal const int ArmorCount = 4;
        /// <summary>
        /// Food follows directly after armor in row 0, so FoodStart equals ArmorCount and the food
        /// cells are x 4..6; for example x 6 is the third food slot.
        /// </summary>
        internal const int FoodStart  = 4;
        internal const int FoodCount  = 3;
        /// <summary>
        /// The utility cell sits at x 7, so an inventory needs at least 8 columns, which is why
        /// Extend skips widths of 7 or less.
        /// </summary>
        internal const int UtilityX   = 7;
        /// <summary>
        /// TrinketX, BeltX, ShieldX and KeyX are columns in row offset 1, not row 0.
        /// </summary>
        internal const int TrinketX   = 0;
        internal const int BeltX      = 1;
        internal const int ShieldX    = 2;
        internal const int KeyX       = 3;
        internal const int QuickRow   = 2;   // Hotbar-2-Reihe unter den Extra-Zeilen
        /// <summary>
        /// Hotbar 2 uses columns 0..7 of row offset 2, which also needs a width of at least 8.
        /// </summary>
        internal const int QuickCount = 8;

        /// <summary>
        /// Cell labels indexed by armor column x; the language is chosen again on every read.
        /// </summary>
        internal static string[] ArmorNames => L.De
            ? new[] { "Helm", "Brust", "Beine", "Umhang" }
            : new[] { "Helmet", "Chest", "Legs", "Cape" };

        /// <summary>
        /// The toggles read the config on every access, so switching one takes effect on the next
        /// Tick or Layout.
        /// </summary>
        internal static bool ArmorOn => Cfg.ArmorSlotsEnabled.Value;
        internal static bool FoodOn => Cfg.FoodSlotsEnabled.Value;
        internal static bool UtilOn => Cfg.UtilitySlotsEnabled.Value;
        internal static bool BeltOn => Cfg.BeltSlotEnabled.Value;
        internal static bool QuickOn => Cfg.Hotbar2Enabled.Value;
        internal static bool ShieldOn => Cfg.ShieldSlotEnabled.Value;
        internal static bool KeyOn => Cfg.KeySlotEnabled.Value;
        /// <summary>
        /// When every toggle is off, Tick does nothing at all.
        /// </summary>
        internal static bool AnyEnabled => ArmorOn || FoodOn || UtilOn || BeltOn || QuickOn || ShieldOn || KeyOn;
        /// <summary>
        /// Always added to the stored height, whatever the toggles say; cells of disabled kinds
        /// still exist in the grid, but LayoutElements hides them and Tick moves items out of them.
        /// </summary>
        internal const int ExtraRows = 3;

        /// <summary>
        /// Keyed weakly by Inventory, so an entry goes away with its inventory; having an entry is
        /// what marks an inventory as extended, and BaseHeight returns -1 without one.
        /// </summary>
        private static readonly ConditionalWeakTable<Inventory, Info> Extended = new ConditionalWeakTable<Inventory, Info>();
        /// <summary>
        /// Number of normal rows; the extra rows are BaseHeight, BaseHeight+1 and BaseHeight+2.
        /// </summary>
        private class Info { public int BaseHeight; }

        // --- Item-Erkennung ---------------------------------------------------
        // GetRightItemType reicht nicht: Rute, Irrlicht und Co. sind alle Utility.
        // Kraftgürtel ist ebenfalls Utility.
        internal static bool IsBelt(ItemDrop.ItemData item)
        {
            // Only utility items qualify, and then either by drop prefab name or by an equip
            // effect that raises max carry weight.
            if (item?.m_shared == null || TypeOf(item) != "Utility") return false;
            if (item.m_dropPrefab != null && item.m_dropPrefab.name == "BeltStrength") return true;
            if (item.m_shared.m_equipStatusEffect is SE_Stats se && se.m_addMaxCarryWeight > 0f) return true;
            return false;
        }

        // Schlüssel: Krypta-Schlüssel plus alle Türschlüssel aus den Prefabs,
        // neu gesammelt, sobald sich die Szene ändert.
        private static HashSet<string> _keys;
        /// <summary>
        /// The scene instance the key cache was built from; a different non-null instance forces a
        /// rebuild.
        /// </summary>
        private static ZNetScene _keysFor;
        internal static bool IsKey(ItemDrop.ItemData item)
        {
            if (item?.m_shared == null) return false;
            ZNetScene zs = ZNetScene.instance;
            // Rebuilds on first use and whenever a new scene instance appears. If the first call
            // comes with no scene, the cache holds only the crypt key and _keysFor stays null, so
            // the next call with a scene rebuilds it.
            if (_keys == null || (zs != null && _keysFor != zs))
            {
                _keys = new HashSet<string> { "$item_cryptkey" };
                _keysFor = zs;
                if (zs != null)
                    foreach (GameObject pre in zs.m_prefabs)
                    {
                        if (!pre) continue;
                        // Inactive children are included (true), so doors on disabled sub-objects
                        // of a prefab still add their keys.
                        foreach (Door door in pre.GetComponentsInChildren<Door>(true))
                            if (door != null && door.m_keyItem != null && door.m_keyItem.m_itemData?.m_shared != null)
                                _keys.Add(door.m_keyItem.m_itemData.m_shared.m_name);
                    }
                Plugin.LogInfo("Extra-Slots: Schlüssel erkannt: " + string.Join(", ", _keys));
            }
            // Keys are matched by shared name only, so any item with a collected name counts as a
            // key.
            return _keys.Contains(item.m_shared.m_name);
        }

        /// <summary>
        /// Slot kinds returned by KindAt; None marks cells with no role, for example x 8 and beyond
        /// in row offset 0 or any x beyond 3 in row offset 1.
        /// </summary>
        internal enum Kind { None, Armor, Food, Utility, Trinket, Belt, Quick, Shield, Key }

        // Grid-Position <-> Slot-Art. dy relativ zur Grundhöhe.
        internal static Kind KindAt(int x, int dy)
        {
            // Example: x 5, dy 0 gives Food (second food cell); x 2, dy 1 gives Shield; x 3, dy 2
            // gives Quick.
            if (dy == 0)
            {
                if (x < FoodStart) return Kind.Armor;                 // Helm/Brust/Beine/Umhang
                if (x < FoodStart + FoodCount) return Kind.Food;      // Essen 1-3
                if (x == UtilityX) return Kind.Utility;               // Rute/Irrlicht
            }
            if (dy == 1 && x == TrinketX) return Kind.Trinket;        // Schmuck
            if (dy == 1 && x == BeltX) return Kind.Belt;              // Kraftgürtel
            if (dy == 1 && x == ShieldX) return Kind.Shield;          // Schild
            if (dy == 1 && x == KeyX) return Kind.Key;                // Schlüssel
            if (dy == QuickRow && x < QuickCount) return Kind.Quick;  // Hotbar 2
            return Kind.None;
        }

        /// <summary>
        /// Trinket has no toggle of its own and follows UtilOn, so the utility switch controls two
        /// cells.
        /// </summary>
        internal static bool KindOn(Kind k)
        {
            switch (k)
            {
                case Kind.Armor:   return ArmorOn;
                case Kind.Food:    return FoodOn;
                case Kind.Utility: return UtilOn;
                case Kind.Trinket: return UtilOn;
                case Kind.Belt:    return BeltOn;
                case Kind.Quick:   return QuickOn;
                case Kind.Shield:  return ShieldOn;
                case Kind.Key:     return KeyOn;
                default:           return false;
            }
        }

        /// <summary>
        /// Empty for null items, so a null item never matches a type comparison.
        /// </summary>
        private static string TypeOf(ItemDrop.ItemData item) => item?.m_shared == null ? "" : item.m_shared.m_itemType.ToString();

        // Passt der Gegenstand in genau diesen Slot?
        private static bool Fits(ItemDrop.ItemData item, Kind k, int x)
        {
            // Armor must match its exact column, so a helmet fits only x 0. Quick accepts
            // anything. Utility turns belts away only while the belt slot is on; with it off, a
            // belt fits the utility cell.
            switch (k)
            {
                case Kind.Armor:   return ArmorSlot(item) == x;
                case Kind.Food:    return IsFood(item);
                case Kind.Utility: return TypeOf(item) == "Utility" && !(BeltOn && IsBelt(item));
                case Kind.Trinket: return TypeOf(item) == "Trinket";
                case Kind.Belt:    return IsBelt(item);
                case Kind.Quick:   return true;
                case Kind.Shield:  return TypeOf(item) == "Shield";
                case Kind.Key:     return IsKey(item);
                default:           return false;
            }
        }

        // Passender extra Slot für ein ausgerüstetes Item (Rüstung/Utility/Schmuck/
        // Schild). dy relativ zu BaseHeight. Quick/Key sind keine Ausrüstung.
        internal static bool EquipSlot(ItemDrop.ItemData item, out int x, out int dy)
        {
            // On false the outputs stay -1/0 and must not be used.
            x = -1;
            dy = 0;
            // Armor is checked before every other case, so an armor item goes to its armor column
            // whenever armor is on.
            int armorX = ArmorSlot(item);
            if (armorX >= 0 && ArmorOn) { x = armorX; return true; }
            string t = TypeOf(item);
            // With the belt slot on, no slot is reported for a belt, so Tick and PlaceEquipped
            // leave an equipped belt where it is.
            if (BeltOn && IsBelt(item)) return false; // Kraftgürtel wird nicht verschoben
            if (t == "Utility" && UtilOn) { x = UtilityX; return true; }
            if (t == "Trinket" && UtilOn) { x = TrinketX; dy = 1; return true; }
            if (t == "Shield" && ShieldOn) { x = ShieldX; dy = 1; return true; }
            return false;
        }

        internal static void Extend(Inventory inv)
        {
            // A second call for the same inventory returns here, so the extra rows are never added
            // twice.
            if (inv == null || Extended.TryGetValue(inv, out _)) return;
            int h = inv.GetHeight();
            // Narrower inventories are not extended at all and keep BaseHeight -1.
            if (inv.GetWidth() <= 7) return;
            Extended.Add(inv, new Info { BaseHeight = h });
            // The height is written straight into the private field; later height changes go
            // through OnSetHeight, which keeps the extra rows.
            Util.SetField(inv, "m_height", h + ExtraRows);
        }

        // Neue Grundhöhe übernehmen, die Extra-Zeilen mitverschieben und die Höhe
        // um die Extra-Zeilen erhöhen.
        internal static void OnSetHeight(Inventory inv, ref int height)
        {
            // Non-extended inventories get the height unchanged.
            if (inv == null || !Extended.TryGetValue(inv, out Info info)) return;
            int oldBase = info.BaseHeight;
            // The new base is stored before ShiftRows, so FindFreeNormal inside ShiftRows already
            // searches only the new normal rows.
            info.BaseHeight = height;
            if (oldBase != height) ShiftRows(inv, oldBase, height);
            // The caller's height always includes the extra rows; for example base 5 becomes 8.
            height += ExtraRows;
        }

        /// <summary>
        /// Moves the extra rows when the base height changes. Items at or below the old base are
        /// slot items and move by newBase - oldBase, e.g. old 4, new 5 puts rows 4..6 at 5..7.
        /// Items between the new and old base only exist when shrinking; they are normal items that
        /// would now sit in the extra rows. Those that find no free normal slot are left below the
        /// new grid, where DropInvalidItems drops them as it drops anything that no longer fits.
        /// </summary>
        private static void ShiftRows(Inventory inv, int oldBase, int newBase)
        {
            var belowOld = new List<ItemDrop.ItemData>();
            var overflow = new List<ItemDrop.ItemData>();
            foreach (ItemDrop.ItemData it in inv.GetAllItems())
                if (it != null)
                {
                    // When growing, nothing lands in overflow, because every y below oldBase is
                    // also below newBase.
                    if (it.m_gridPos.y >= oldBase) belowOld.Add(it);
                    else if (it.m_gridPos.y >= newBase) overflow.Add(it);
                }
            // Shrink example: old 5, new 4 moves a slot item from y 6 to y 5, while an item at y 4
            // is overflow.
            foreach (ItemDrop.ItemData it in belowOld)
                it.m_gridPos = new Vector2i(it.m_gridPos.x, it.m_gridPos.y - oldBase + newBase);
            // Items zwischen neuer und alter Grundhöhe ins normale Inventar
            foreach (ItemDrop.ItemData it in overflow)
                it.m_gridPos = new Vector2i(it.m_gridPos.x, newBase + ExtraRows);
            // Overflow items were first parked on row newBase+ExtraRows, one past the new grid, so
            // they can't share cells with the shifted slot items. Each then takes the first free
            // normal cell top-first, and any that finds none stays parked.
            foreach (ItemDrop.ItemData it in overflow)
            {
                Vector2i free = FindFreeNormal(inv);
                if (free.x >= 0) it.m_gridPos = free;
            }
            if (belowOld.Count > 0 || overflow.Count > 0)
                Plugin.LogInfo("Extra-Slots: Inventar " + oldBase + " -> " + newBase + " Reihen, " + belowOld.Count + " Slot-Items verschoben");
        }

        // Vor dem Speichern die Grundhöhe im Spieler merken
        [HarmonyPatch(typeof(Player), "Save")]
        internal static class Player_Save_ExtraSlots
        {
            /// <summary>
            /// Runs before Player.Save, so the current base height is in m_customData when it is
            /// written.
            /// </summary>
            private static void Prefix(Player __instance) { SaveLayoutBase(__instance); }
        }

        internal static void SetLayoutBase(Player p, Inventory inv)
        {
            // Only acts on inventories that Extend has registered.
            if (inv == null || !Extended.TryGetValue(inv, out Info info)) return;
            // A stored "5" gives 5; a missing or unparsable value falls back to
            // InventorySize.VanillaRows.
            int baseH = p.m_customData.TryGetValue(BaseKey, out string v) && int.TryParse(v, out int parsed)
                ? parsed : InventorySize.VanillaRows(p);
            // Clamping keeps the base between 1 and InventorySize.MaxRows even if the stored value
            // is out of range.
            baseH = Mathf.Clamp(baseH, 1, InventorySize.MaxRows);
            info.BaseHeight = baseH;
            // Sets the height directly without ShiftRows, so items already in the grid keep their
            // coordinates.
            Util.SetField(inv, "m_height", baseH + ExtraRows);
        }

        internal static void SaveLayoutBase(Player p)
        {
            // Non-extended inventories report -1, so nothing is stored for them.
            int baseH = BaseHeight(p.GetInventory());
            if (baseH > 0) p.m_customData[BaseKey] = baseH.ToString();
        }

        internal static int BaseHeight(Inventory inv)
        {
            return inv != null && Extended.TryGetValue(inv, out Info info) ? info.BaseHeight : -1;
        }

        internal static bool KeepOnDeath(ItemDrop.ItemData it, int b)
        {
            // Only items on the extra rows are kept by this rule, and only while the death option
            // is on; the keep-inventory option keeps every one of them.
            if (it?.m_shared == null || b < 0 || it.m_gridPos.y < b || !Cfg.DeathEnabled.Value) return false;
            if (Cfg.DeathKeepInventory.Value) return true;
            Kind k = KindAt(it.m_gridPos.x, it.m_gridPos.y - b);
            // Otherwise only hotbar-2 and food cells are kept, each under its own option; for
            // example a helmet at (0, b) is never kept here.
            return (k == Kind.Quick && Cfg.DeathKeepHotbar.Value) || (k == Kind.Food && Cfg.DeathKeepFood.Value);
        }

        internal static bool IsExtraRow(Inventory inv, int y)
        {
            int b = BaseHeight(inv);
            return b >= 0 && y >= b;
        }

        /// <summary>
        /// With a non-extended inventory b is -1, so nothing is counted and the result is 0.
        /// </summary>
        internal static int CountNormalItems(Inventory inv)
        {
            int b = BaseHeight(inv), n = 0;
            foreach (ItemDrop.ItemData it in inv.GetAllItems())
                if (it != null && it.m_gridPos.y < b) n++;
            return n;
        }

        internal static Vector2i FindFreeNormal(Inventory inv, bool topFirst = true)
        {
            // A non-extended inventory is searched over its full height.
            int b = BaseHeight(inv);
            if (b < 0) b = inv.GetHeight();
            int w = inv.GetWidth();
            // Top-first scans rows 0 upward and bottom-first scans the last normal row upward;
            // within each row the scan always runs left to right, and (-1, -1) means no free cell.
            if (topFirst)
            {
                for (int y = 0; y < b; y++)
                for (int x = 0; x < w; x++)
                    if (inv.GetItemAt(x, y) == null) return new Vector2i(x, y);
            }
            else
            {
                for (int y = b - 1; y >= 0; y--)
                for (int x = 0; x < w; x++)
                    if (inv.GetItemAt(x, y) == null) return new Vector2i(x, y);
            }
            return new Vector2i(-1, -1);
        }

        private static void Changed(Inventory inv)
        {
            // Calls the inventory's Changed method by reflection; callers group their moves and
            // call this once.
            Util.Call(inv, "Changed");
        }

        internal static int ArmorSlot(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null) return -1;
            // Types are compared by enum name as strings; every type not listed gets -1, meaning
            // no armor cell.
            switch (item.m_shared.m_itemType.ToString())
            {
                case "Helmet":   return 0;
                case "Chest":    return 1;
                case "Legs":     return 2;
                // Shoulder items go to column 3, the cell labeled Cape.
                case "Shoulder": return 3;
                default:         return -1;
            }
        }

        private static bool IsFood(ItemDrop.ItemData item)
        {
            // Every Consumable counts as food, not only items that restore stats.
            return item != null && item.m_shared != null && item.m_shared.m_itemType.ToString() == "Consumable";
        }

        // Ausgerüstetes Item immer in seinen Extra-Slot.
        internal static void PlaceEquipped(Player p, ItemDrop.ItemData item)
        {
            Inventory inv = p.GetInventory();
            int b = BaseHeight(inv);
            // Needs an extended inventory that holds the item and a slot from EquipSlot; otherwise
            // nothing moves.
            if (b < 0 || !inv.ContainsItem(item) || !EquipSlot(item, out int x, out int dy)) return;
            Vector2i target = new Vector2i(x, b + dy);
            if (item.m_gridPos.x == target.x && item.m_gridPos.y == target.y) return;
            ItemDrop.ItemData occupant = inv.GetItemAt(target.x, target.y);
            // Swap: whatever occupied the target cell takes the item's previous position.
            if (occupant != null && occupant != item) occupant.m_gridPos = item.m_gridPos;
            item.m_gridPos = target;
            Changed(inv);
        }

        // Abgelegtes Item aus einem Extra-Slot ins normale Inventar
        internal static void PlaceUnequipped(Player p, ItemDrop.ItemData item)
        {
            Inventory inv = p.GetInventory();
            // Only items currently lying on the extra rows are moved.
            if (!inv.ContainsItem(item) || !IsExtraRow(inv, item.m_gridPos.y)) return;
            Kind k = KindAt(item.m_gridPos.x, item.m_gridPos.y - BaseHeight(inv));
            // Hotbar-2 and shield cells keep their items; the others move to the first free normal
            // cell, or stay put if the normal rows are full.
            if (k == Kind.Quick || k == Kind.Shield) return; // Hotbar 2 und Schild bleiben liegen
            Vector2i free = FindFreeNormal(inv, true);
            if (free.x < 0) return;
            item.m_gridPos = free;
            Changed(inv);
        }

        // Nach dem Laden und nach jedem Wechsel: ausgerüstetes Zeug an seinen Platz,
        // alles andere was auf den Extra-Zeilen landet (Wurfäxte!) ins normale Inventar
        private static float _nextCheck;

        internal static void Tick()
        {
            // Throttled to at most one pass every 0.3 seconds of game time.
            if (!AnyEnabled || Time.time < _nextCheck) return;
            _nextCheck = Time.time + 0.3f;
            Player p = Player.m_localPlayer;
            if (p == null) return;
            Inventory inv = p.GetInventory();
            int b = BaseHeight(inv);
            if (b < 0) return;
            // Remembered slots are restored before the loop, so the loop sees the restored
            // positions and dirty already covers those moves.
            bool dirty = RestoreSlots(p, inv, b); // gemerkte Slots zuerst
            // Iterates over a copy of the item list, so the loop is not disturbed if the
            // inventory's list changes, for example through EquipItem.
            foreach (ItemDrop.ItemData it in new List<ItemDrop.ItemData>(inv.GetAllItems()))
            {
                if (it == null) continue;
                if (it.m_gridPos.y < b)
                {
                    // Ausgerüstetes und Schlüssel aus dem normalen Bereich in ihre Slots
                    if (it.m_equipped && EquipSlot(it, out int ex, out int ey))
                    {
                        // The target cell is taken only when it is empty or holds an unequipped
                        // item, and that item is swapped into the vacated normal cell.
                        ItemDrop.ItemData occ = inv.GetItemAt(ex, b + ey);
                        if (occ == null || !occ.m_equipped)
                        {
                            if (occ != null) occ.m_gridPos = it.m_gridPos;
                            it.m_gridPos = new Vector2i(ex, b + ey);
                            dirty = true;
                        }
                    }
                    else if (KeyOn && IsKey(it) && inv.GetItemAt(KeyX, b + 1) == null)
                    {
                        // A key moves only into an empty key cell; any further keys stay in the
                        // normal rows.
                        it.m_gridPos = new Vector2i(KeyX, b + 1);
                        dirty = true;
                    }
                    continue;
                }
                int x = it.m_gridPos.x;
                Kind k = KindAt(x, it.m_gridPos.y - b);
                bool fits = k != Kind.None && KindOn(k) && Fits(it, k, x);
                // Armor, utility and trinket items that sit in a matching cell get equipped; food,
                // belt, hotbar-2, shield and key cells only store items.
                if (fits && k != Kind.Food && k != Kind.Belt && k != Kind.Quick && k != Kind.Shield && k != Kind.Key && !it.m_equipped)
                    p.EquipItem(it); // im passenden Slot auch ausrüsten
                // A shield stored unequipped in its cell is taken up when the right hand holds
                // something and the left is empty; AutoShield still requires that item to be
                // one-handed.
                if (fits && k == Kind.Shield && !it.m_equipped && p.LeftItem == null && p.RightItem != null)
                    AutoShield(p, p.RightItem); // Schild im Extra-Slot, aber unausgerüstet
                // Items in a None cell, a disabled kind or the wrong kind go to the first free
                // normal cell; with no free cell they stay where they are.
                if (!fits)
                {
                    Vector2i free = FindFreeNormal(inv, true);
                    if (free.x >= 0)
                    {
                        Plugin.LogInfo("Extra-Slots: " + it.m_shared.m_name + " (Typ " + it.m_shared.m_itemType + ") passt nicht in Slot " + x + " -> ins Inventar");
                        it.m_gridPos = free;
                        dirty = true;
                    }
                }
            }
            if (dirty) Changed(inv);
        }

        private static string ItemId(ItemDrop.ItemData it)
        {
            // The identity is name, quality and variant, for example "A|3|0"; two items that match
            // in these three are treated as interchangeable.
            return it.m_shared.m_name + "|" + it.m_quality + "|" + it.m_variant;
        }

        // Belegung der Extra-Slots beim Tod merken, damit sie nach dem Aufsammeln
        // der Sachen wiederhergestellt werden kann
        internal static void RememberSlots(Player p, Inventory inv, int b)
        {
            // Items kept on death are skipped, because they never leave the inventory and need no
            // restoring.
            if (!Cfg.SlotsAfterDeath.Value) return;
            var parts = new List<string>();
            foreach (ItemDrop.ItemData it in inv.GetAllItems())
                if (it?.m_shared != null && it.m_gridPos.y >= b && !KeepOnDeath(it, b))
                    parts.Add(ItemId(it) + "|" + it.m_gridPos.x + "|" + (it.m_gridPos.y - b));
            // With nothing to remember, an older entry under MemKey is left unchanged.
            if (parts.Count == 0) return;
            // Each entry reads name|quality|variant|x|dy, for example an item in the second food
            // cell ends in "|5|0"; entries are joined with ';' and replace any earlier memory.
            p.m_customData[MemKey] = string.Join(";", parts);
            Plugin.LogInfo("Extra-Slots: " + parts.Count + " Slot-Plätze für den Grabstein gemerkt");
        }

        /// <summary>
        /// Custom-data key for the remembered slot assignments.
        /// </summary>
        private const string MemKey = "aioqol_slotmem";
        /// <summary>
        /// Custom-data key for the saved base height.
        /// </summary>
        private const string BaseKey = "aioqol_base";

        // Gemerkte Slots mit passenden Gegenständen aus dem normalen Inventar auffüllen
        private static bool RestoreSlots(Player p, Inventory inv, int b)
        {
            // Does nothing while the option is off or when no memory is stored.
            if (!Cfg.SlotsAfterDeath.Value || !p.m_customData.TryGetValue(MemKey, out string mem) || string.IsNullOrEmpty(mem)) return false;
            var rest = new List<string>(mem.Split(';'));
            bool dirty = false;
            // Runs backwards, so RemoveAt never shifts entries that have not been visited yet.
            for (int i = rest.Count - 1; i >= 0; i--)
            {
                string[] f = rest[i].Split('|');
                // Malformed entries are dropped: fewer than five fields, or an unparsable x or dy.
                if (f.Length < 5 || !int.TryParse(f[3], out int px) || !int.TryParse(f[4], out int py)) { rest.RemoveAt(i); continue; }
                Kind k = KindAt(px, py);
                // Entries for None cells or disabled kinds are dropped, so the cell can be filled
                // again by the normal rules.
                if (k == Kind.None || !KindOn(k)) { rest.RemoveAt(i); continue; } // Modul ist aus - Platz wird neu vergeben
                // An occupied cell keeps its entry, so a later Tick can try again once the cell is
                // free.
                if (inv.GetItemAt(px, b + py) != null) continue; // Platz ist belegt
                string id = f[0] + "|" + f[1] + "|" + f[2];
                // Example: entry "A|2|0|4|0" is a Food cell at (4, b); the first item in the
                // normal rows with id "A|2|0" that is a Consumable moves there and the entry is
                // removed.
                foreach (ItemDrop.ItemData it in inv.GetAllItems())
                    if (it?.m_shared != null && it.m_gridPos.y < b && ItemId(it) == id && Fits(it, k, px))
                    {
                        it.m_gridPos = new Vector2i(px, b + py);
                        rest.RemoveAt(i);
                        dirty = true;
                        break;
                    }
            }
            // The key is deleted once every entry is used or dropped; otherwise only the remaining
            // entries are written back.
            if (rest.Count == 0) p.m_customData.Remove(MemKey);
            else p.m_customData[MemKey] = string.Join(";", rest);
            return dirty;
        }

        // Items, die außerhalb des Grids liegen, ins normale Inventar
        internal static void RescueItems(Inventory inv, int minRows = 0)
        {
            // minRows lets a caller count rows as inside the grid even above the current height;
            // for example height 7 and minRows 8 give h 8.
            int h = Mathf.Max(inv.GetHeight(), minRows), w = inv.GetWidth();
            bool dirty = false;
            foreach (ItemDrop.ItemData it in new List<ItemDrop.ItemData>(inv.GetAllItems()))
            {
                // Only items at or beyond h or w are moved; items inside the grid are skipped.
                if (it == null || (it.m_gridPos.y < h && it.m_gridPos.x < w)) continue;
                Vector2i free = FindFreeNormal(inv, true);
                // Stops at the first item that finds no free normal cell, leaving the rest outside
                // the grid.
                if (free.x < 0) break;
                it.m_gridPos = free;
                dirty = true;
            }
            if (dirty) Changed(inv);
        }

        // Einhandwaffe ausgerüstet: Schild aus dem Schild-Slot dazunehmen
        internal static void AutoShield(Player p, ItemDrop.ItemData item)
        {
            // Applies only to one-handed weapons, with the shield slot on and the left hand empty.
            if (!ShieldOn || item?.m_shared == null || item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.OneHandedWeapon) return;
            if (p.LeftItem != null) return;
            Inventory inv = p.GetInventory();
            int b = BaseHeight(inv);
            if (b < 0) return;
            ItemDrop.ItemData shield = inv.GetItemAt(ShieldX, b + 1);
            // The item in the shield cell must be an unequipped shield; anything else there is
            // ignored.
            if (shield == null || shield.m_equipped || TypeOf(shield) != "Shield") return;
            p.EquipItem(shield);
        }

        // Gegenstück: Einhandwaffe abgelegt, Schild aus dem Schild-Slot ebenfalls ablegen
        internal static void AutoUnshield(Player p, ItemDrop.ItemData item)
        {
            // The counterpart for a one-handed weapon being put away.
            if (!ShieldOn || item?.m_shared == null || item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.OneHandedWeapon) return;
            ItemDrop.ItemData left = p.LeftItem;
            if (left == null || TypeOf(left) != "Shield") return;
            Inventory inv = p.GetInventory();
            int b = BaseHeight(inv);
            // Only the shield lying in the shield cell is put away; a shield equipped from the
            // normal rows stays equipped.
            if (b < 0 || inv.GetItemAt(ShieldX, b + 1) != left) return;
            p.UnequipItem(left);
        }

        // Essenstasten 1/2/3
        internal static void HandleInput()
        {
            // The three keys are checked independently, so several food cells can be used in the
            // same frame.
            if (!FoodOn) return;
            Player p = Player.m_localPlayer;
            if (p == null || Util.InputBlocked()) return;
            if (Cfg.FoodKey1.Value.IsDown()) Eat(p, 0);
            if (Cfg.FoodKey2.Value.IsDown()) Eat(p, 1);
            if (Cfg.FoodKey3.Value.IsDown()) Eat(p, 2);
        }

        private static void Eat(Player p, int index)
        {
            Inventory inv = p.GetInventory();
            int b = BaseHeight(inv);
            if (b < 0) return;
            // Food cell for the index is (FoodStart + index, base); for example index 2 reads x 6.
            ItemDrop.ItemData item = inv.GetItemAt(FoodStart + index, b);
            if (item == null)
            {
                // An empty cell only shows a centered message; nothing is used.
                p.Message(MessageHud.MessageType.Center, L.T("Essensslot ", "Food slot ") + (index + 1) + L.T(" ist leer", " is empty"));
                return;
            }
            // Uses the item through the player, with the extended inventory as its source.
            p.UseItem(inv, item);
        }

        // --- Hintergrund & Beschriftung -------------------------------------
        // Hintergrund aus dem Spieler-Panel kopieren (Bild mit "bkg"/"background" im
        // Namen, sonst das Panel selbst), sonst dunkles Panel als Fallback
        private static bool _woodLogged;

        /// <summary>
        /// Returns false when the player panel or a usable sprite is missing, so the caller paints
        /// the fallback instead.
        /// </summary>
        private static bool CopyWood(Image target)
        {
            var gui = InventoryGui.instance;
            RectTransform panel = gui != null ? Util.GetField(gui, "m_player") as RectTransform : null;
            if (panel == null) return false;
            Image src = null;
            foreach (Image im in panel.GetComponentsInChildren<Image>(true))
            {
                if (im == null || im.sprite == null) continue;
                string n = im.gameObject.name.ToLowerInvariant();
                // The first image in child order whose name contains "bkg" or "background", or
                // equals the panel's name, wins; inactive children are included.
                if (n.Contains("bkg") || n.Contains("background") || n == panel.name.ToLowerInvariant()) { src = im; break; }
            }
            // Falls back to the panel's own Image; if that has no sprite either, nothing is
            // copied.
            if (src == null) src = panel.GetComponent<Image>();
            if (src == null || src.sprite == null) return false;
            target.sprite = src.sprite;
            target.type = src.type;
            target.color = src.color;
            target.pixelsPerUnitMultiplier = src.pixelsPerUnitMultiplier;
            target.material = src.material;
            // The chosen source is logged only once per session.
            if (!_woodLogged)
            {
                _woodLogged = true;
                Plugin.LogInfo("Extra-Slots: Holz-Hintergrund von \"" + src.gameObject.name + "\" (Bild " + src.sprite.name + ")");
            }
            return true;
        }

        // ---- Extra-Halter -----------------------------------------------------
        // Die Extra-Felder hängen an einem Halter im Inventar-Root, ausgerichtet an
        // der rechten oberen Ecke des Spieler-Panels.
        private static RectTransform Holder(InventoryGrid grid)
        {
            // Returns null when the GUI, panel or inventory root is missing; Layout then places
            // the elements beside the grid instead.
            InventoryGui gui = InventoryGui.instance;
            if (gui == null) return null;
            RectTransform panel = Util.GetField(gui, "m_player") as RectTransform;
            Transform root = Util.GetField(gui, "m_inventoryRoot") as Transform;
            if (panel == null || root == null) return null;

            // Looked up by name, so the holder is created once and reused on every later call.
            RectTransform holder = root.Find(HolderName) as RectTransform;
            if (holder == null)
            {
                holder = new GameObject(HolderName, typeof(RectTransform)).transform as RectTransform;
                holder.SetParent(root, false);
                holder.anchorMin = holder.anchorMax = new Vector2(0.5f, 0.5f);
                holder.pivot = new Vector2(0, 1);
                holder.sizeDelta = Vector2.zero;
                Plugin.LogInfo("Extra-Slots: Halter im Inventar-Root angelegt");
            }

            var corners = new Vector3[4];
            panel.GetWorldCorners(corners);
            Vector3 scale = panel.lossyScale;
            Vector3 parentScale = holder.parent.lossyScale;
            // The holder's local scale is chosen so its world scale matches the panel's; for
            // example panel 0.8 under a parent of 1.0 gives 0.8. A zero parent axis uses 1.
            holder.localScale = new Vector3(parentScale.x != 0 ? scale.x / parentScale.x : 1f,
                                             parentScale.y != 0 ? scale.y / parentScale.y : 1f, 1f);
            // corners[2] is the panel's top-right corner in world space. The offsets are in panel
            // units, scaled to world space, and Y is negated so a positive offset moves down.
            holder.position = corners[2]
                + new Vector3(Cfg.ExtraSlotsOffsetX.Value * scale.x, -Cfg.ExtraSlotsOffsetY.Value * scale.y, 0);
            // Drawn after the panel so the extra cells render on top of it.
            holder.SetAsLastSibling(); // über dem Panel-Hintergrund

            bool open = Util.InventoryDialogOpen();
            // Hidden while Util.InventoryDialogOpen reports true; the active state changes only
            // when it differs from the wanted one.
            if (holder.gameObject.activeSelf == open) holder.gameObject.SetActive(!open);

            // Backgrounds are resized on every call, so toggle changes show up immediately.
            EnsureBackground(holder, grid);
            return holder;
        }

        // Spalten: Rüstung (4 Felder), Mitte (Rute, Gürtel, Schmuck, Schlüssel), Essen (3) + Schild
        private static int ArmorColCount() => ArmorOn ? ArmorCount : 0;
        /// <summary>
        /// The utility toggle adds two cells (utility and trinket), while the belt and key toggles
        /// add one each.
        /// </summary>
        private static int MidColCount() => (UtilOn ? 2 : 0) + (BeltOn ? 1 : 0) + (KeyOn ? 1 : 0);
        /// <summary>
        /// The food column holds three food cells plus the shield cell below them.
        /// </summary>
        private static int FoodColCount() => (FoodOn ? FoodCount : 0) + (ShieldOn ? 1 : 0);
        /// <summary>
        /// The middle column moves to index 0 when the armor column is hidden.
        /// </summary>
        private static int MidCol() => ArmorColCount() > 0 ? 1 : 0;
        /// <summary>
        /// With everything on, FoodCol is 2; with armor and the middle column off, it is 0, so the
        /// food cells take the freed column.
        /// </summary>
        private static int FoodCol() => MidCol() + (MidColCount() > 0 ? 1 : 0);
        /// <summary>
        /// Height of the main block in cells; with everything on, max(4, 4, 4) = 4.
        /// </summary>
        private static int MainRows() => Mathf.Max(ArmorColCount(), Mathf.Max(MidColCount(), FoodColCount()));
        /// <summary>
        /// Counts only columns that have at least one cell.
        /// </summary>
        private static int MainCols() => (ArmorColCount() > 0 ? 1 : 0)
            + (MidColCount() > 0 ? 1 : 0)
            + (FoodColCount() > 0 ? 1 : 0);

        // Abstand der Hotbar 2 von der Oberkante des Halters
        private static float QuickTop(float space)
        {
            // Example: 4 rows with space 70 gives 4*70 + 2*10 + 14 = 314; with no main block,
            // hotbar 2 starts at the top of the holder.
            if (MainRows() <= 0) return 0f;
            return MainRows() * space + 2 * Pad + PanelGap;
        }
        private const float Pad = 10f;
        // Luftspalt zwischen Hauptblock und Hotbar 2
        private const float PanelGap = 14f;

        private static void EnsureBackground(RectTransform holder, InventoryGrid grid)
        {
            // _fSpace is filled by Layout before Holder runs; if the field cannot be read, 70 is
            // used.
            float space = _fSpace?.GetValue(grid) is float fe ? fe : 70f;
            int mr = MainRows(), mc = MainCols();
            // The main background starts Pad left of and above the cells; with 3 columns, 4 rows
            // and space 70 it measures 230 by 300.
            Panel(holder, "DranoTia_ExtraSlotsBg", mr > 0,
                new Vector2(-Pad, Pad), // Rand links/rechts/unten gleich
                new Vector2(mc * space + 2 * Pad,   mr * space + 2 * Pad));
            // The hotbar-2 background is 8*70 + 20 = 580 wide and 90 tall, starting Pad above
            // QuickTop.
            Panel(holder, "DranoTia_Hotbar2Bg", QuickOn,
                new Vector2(-Pad, -QuickTop(space) + Pad),
                new Vector2(QuickCount * space + 2 * Pad, space + 2 * Pad));
        }

        private static void Panel(RectTransform holder, string name, bool show, Vector2 pos, Vector2 size)
        {
            // Found by name, so each background is created once and then only updated.
            var rt = holder.Find(name) as RectTransform;
            if (rt == null)
            {
                var go = new GameObject(name, typeof(RectTransform));
                rt = go.transform as RectTransform;
                rt.SetParent(holder, false);
                rt.anchorMin = rt.anchorMax = new Vector2(0, 1);
                rt.pivot = new Vector2(0, 1);
                var img = go.AddComponent<Image>();
                // Not a raycast target, so clicks go through to the slots.
                img.raycastTarget = false;
                // When CopyWood finds nothing, a tinted panel with an outline is used instead.
                if (!CopyWood(img)) // Fallback: warmes dunkles Panel mit goldenem Rahmen
                {
                    img.color = new Color(0.08f, 0.05f, 0.02f, 0.80f);
                    var outline = go.AddComponent<Outline>();
                    outline.effectColor = new Color(0.85f, 0.65f, 0.30f, 0.9f);
                    outline.effectDistance = new Vector2(2, -2);
                }
            }
            // Visibility, position and size are refreshed on every call.
            if (rt.gameObject.activeSelf != show) rt.gameObject.SetActive(show);
            rt.anchoredPosition = pos;
            rt.sizeDelta = size;
            // Kept as the first child so the slot elements draw above it.
            rt.SetAsFirstSibling(); // hinter den Feldern
        }

        /// <summary>
        /// Reflection handles, looked up lazily and reused.
        /// </summary>
        private static FieldInfo _fElements;
        private static FieldInfo _fSpace;
        private static FieldInfo _fAmount;
        private const string LabelName = "DranoTia_SlotLabel";
        private const string HolderName = "DranoTia_ExtraSlots";
        private static bool _holderLogged;

        private static void LogLayoutOnce(Inventory inv, int moved)
        {
            // The layout summary is logged only once per session.
            if (_holderLogged) return;
            _holderLogged = true;
            Plugin.LogInfo("Extra-Slots: Inventar " + inv.GetWidth() + "x" + inv.GetHeight()
                + ", normale Reihen " + BaseHeight(inv) + ", Extra-Felder verschoben: " + moved);
        }

        // Nach jedem Grid-Aufbau: Extra-Elemente an den Halter hängen, ausgeschaltete
        // ausblenden und Beschriftungen setzen.
        internal static void Layout(InventoryGrid grid, Inventory inv)
        {
            // Non-extended inventories are left as the grid built them.
            int b = BaseHeight(inv);
            if (b < 0) return;
            // m_elements and m_elementSpace are private grid fields, read by reflection.
            if (_fElements == null) _fElements = AccessTools.Field(typeof(InventoryGrid), "m_elements");
            if (_fSpace == null) _fSpace = AccessTools.Field(typeof(InventoryGrid), "m_elementSpace");
            IList list = _fElements?.GetValue(grid) as IList;
            if (list == null) return;
            float space = _fSpace?.GetValue(grid) is float fe ? fe : 70f;
            // Ausweichposition neben dem Grid, falls kein Halter da ist
            float baseX = inv.GetWidth() * space + Cfg.ExtraSlotsOffsetX.Value;
            float baseY = -Cfg.ExtraSlotsOffsetY.Value;
            RectTransform holder = Holder(grid);
            int moved = 0;
            // The log in finally runs even if LayoutElements throws, and it still runs only once.
            try { LayoutElements(list, inv, b, space, baseX, baseY, holder, ref moved); }
            finally { LogLayoutOnce(inv, moved); }
        }

        private static void LayoutElements(IList list, Inventory inv, int b, float space,
            float baseX, float baseY, RectTransform holder, ref int moved)
        {
            foreach (object el in list)
            {
                if (el == null) continue;
                // Elementtyp ist erst zur Laufzeit bekannt
                if (_fAmount == null) _fAmount = AccessTools.Field(el.GetType(), "m_amount");
                // Elements whose position can't be read, or that lie in the normal rows, are left
                // alone.
                if (!Util.ElementPos(el, out Vector2i pos) || pos.y < b) continue;
                GameObject go = Util.ElementGo(el);
                if (go == null) continue;
                int x = pos.x;
                Kind kind = KindAt(x, pos.y - b);
                bool hotkeyLabel = kind == Kind.Food || kind == Kind.Quick;
                // Cells with no role or a disabled kind are hidden and get no label.
                if (kind == Kind.None || !KindOn(kind)) { if (go.activeSelf) go.SetActive(false); continue; }
                if (!go.activeSelf) go.SetActive(true);

                // Felder an den Halter hängen
                var rt = go.transform as RectTransform;
                if (rt != null)
                {
                    int c, r;
                    float qt = 0f;
                    int row = 0;
                    // Middle-column rows stack only the enabled cells; with everything on, utility
                    // 0, belt 1, trinket 2, key 3. With utility off and belt on, belt is 0 and key
                    // is 1.
                    int utilRow = row;
                    if (UtilOn) row++;
                    int beltRow = row;
                    if (BeltOn) row++;
                    int trinketRow = row;
                    if (UtilOn) row++;
                    int keyRow = row;
                    int mid = MidCol();
                    switch (kind)
                    {
                        case Kind.Armor: c = 0; r = x; break;
                        case Kind.Utility: c = mid; r = utilRow; break;
                        case Kind.Belt: c = mid; r = beltRow; break;
                        case Kind.Trinket: c = mid; r = trinketRow; break;
                        case Kind.Key: c = mid; r = keyRow; break;
                        case Kind.Quick: c = x; r = 0; qt = QuickTop(space); break;
                        // The shield sits below the three food cells, or at the top when food is
                        // off.
                        case Kind.Shield: c = FoodCol(); r = FoodOn ? FoodCount : 0; break;
                        // Example: food at x 5 goes to row 1 of the food column.
                        default: c = FoodCol(); r = x - FoodStart; break; // Food
                    }
                    if (holder != null)
                    {
                        // Re-parented once; later passes only update the position.
                        if (rt.parent != holder)
                        {
                            rt.SetParent(holder, false);
                            rt.anchorMin = rt.anchorMax = new Vector2(0, 1);
                            rt.pivot = new Vector2(0, 1);
                        }
                        // Example with everything on and space 70: the key cell at column 1, row 3
                        // lands at (70, -210); hotbar-2 cells are shifted further down by
                        // QuickTop.
                        rt.anchoredPosition = new Vector2(c * space, -r * space - qt);
                    }
                    else rt.anchoredPosition = new Vector2(baseX + c * space, baseY - r * space - qt);
                    // Counts positioned elements for the one-time log.
                    moved++;
                }

                // Each cell gets its label once, cloned from the element's amount text so the font
                // and style match.
                Transform lt = go.transform.Find(LabelName);
                if (lt == null)
                {
                    TMP_Text proto = _fAmount?.GetValue(el) as TMP_Text;
                    // Without a prototype text, the label and the rest of this element's label
                    // handling are skipped.
                    if (proto == null) continue;
                    GameObject lg = UnityEngine.Object.Instantiate(proto.gameObject, go.transform);
                    lg.name = LabelName;
                    lt = lg.transform;
                    var lrt = lg.transform as RectTransform;
                    var tc = lg.GetComponent<TMP_Text>();
                    // Hotkey labels sit in the top-left corner; slot-name labels fill the cell and
                    // are centered.
                    if (hotkeyLabel) // Taste oben links
                    {
                        lrt.anchorMin = new Vector2(0, 1); lrt.anchorMax = new Vector2(0, 1);
                        lrt.pivot = new Vector2(0, 1);
                        lrt.anchoredPosition = new Vector2(4, -2);
                        lrt.sizeDelta = new Vector2(space, 18);
                        tc.alignment = TextAlignmentOptions.TopLeft;
                        tc.fontSize = Mathf.Max(11f, proto.fontSize * 0.8f);
                        tc.color = new Color(1f, 0.85f, 0.40f, 1f);
                    }
                    else // Slotname mittig
                    {
                        lrt.anchorMin = new Vector2(0, 0); lrt.anchorMax = new Vector2(1, 1);
                        lrt.pivot = new Vector2(0.5f, 0.5f);
                        lrt.anchoredPosition = Vector2.zero;
                        lrt.sizeDelta = Vector2.zero;
                        tc.alignment = TextAlignmentOptions.Center;
                        tc.fontSize = Mathf.Max(12f, proto.fontSize * 0.85f);
                        tc.color = new Color(0.95f, 0.85f, 0.65f, 0.85f);
                    }
                    // Only hotbar-2 labels auto-size, because their text combines a key name and a
                    // number.
                    tc.enableAutoSizing = kind == Kind.Quick;
                    // Pad is used here as a font-size floor of 10, with 7 as the smallest auto
                    // size.
                    if (kind == Kind.Quick) { tc.fontSizeMax = Mathf.Max(Pad, proto.fontSize * 0.7f); tc.fontSizeMin = 7f; tc.fontSize = tc.fontSizeMax; }
                    tc.raycastTarget = false;
                    tc.outlineWidth = 0.2f;
                    tc.outlineColor = new Color32(0, 0, 0, 255);
                }
                var lc = lt.GetComponent<TMP_Text>();
                if (lc != null && !lc.enabled) lc.enabled = true;
                // Moved to the last sibling so the label draws above the cell's other children.
                lt.SetAsLastSibling();
                bool show = Cfg.ExtraSlotsLabels.Value;
                // Example: the cell at x 2 reads Hotbar2.KeyName() followed by "+3".
                if (kind == Kind.Quick) { if (lc != null) lc.text = Hotbar2.KeyName() + "+" + (x + 1); }
                else if (hotkeyLabel) { var shortcut = x == FoodStart ? Cfg.FoodKey1.Value : x == FoodStart + 1 ? Cfg.FoodKey2.Value : Cfg.FoodKey3.Value; if (lc != null) lc.text = Pretty(shortcut); }
                else
                {
                    string name = kind == Kind.Utility ? L.T("Rute /\nIrrlicht", "Wishbone /\nWisp")
                        : kind == Kind.Trinket ? L.T("Schmuck", "Trinket")
                        : kind == Kind.Belt ? L.T("Gürtel", "Belt")
                        : kind == Kind.Shield ? L.T("Schild", "Shield")
                        : kind == Kind.Key ? L.T("Schlüssel", "Key")
                        : ArmorNames[x];
                    if (lc != null) lc.text = name;
                    // Slot-name labels are hidden while an item occupies the cell; hotkey labels
                    // stay visible whenever labels are enabled.
                    show = show && inv.GetItemAt(x, pos.y) == null; // Item überdeckt das Label
                }
                if (lt.gameObject.activeSelf != show) lt.gameObject.SetActive(show);
            }
        }

        /// <summary>
        /// Each modifier is written before the main key; control is localized, and unknown
        /// modifiers use their KeyCode name.
        /// </summary>
        internal static string Pretty(KeyboardShortcut k)
        {
            var mods = new List<string>();
            foreach (KeyCode m in k.Modifiers)
                switch (m)
                {
                    case KeyCode.LeftControl:
                    case KeyCode.RightControl: mods.Add(L.T("Strg", "Ctrl")); break;
                    case KeyCode.LeftShift:
                    case KeyCode.RightShift: mods.Add("Shift"); break;
                    case KeyCode.LeftAlt:
                    case KeyCode.RightAlt: mods.Add("Alt"); break;
                    default: mods.Add(m.ToString()); break;
                }
            string main = k.MainKey.ToString();
            // Number-row keys drop their "Alpha" prefix, so "Alpha1" becomes "1"; other keys keep
            // their KeyCode name.
            if (main.StartsWith("Alpha")) main = main.Substring(5);
            mods.Add(main);
            // Example: LeftControl with Alpha1 gives "Ctrl+1" in English and "Strg+1" in German.
            return string.Join("+", mods.ToArray());
        }
    }
}
