/*
 * Harmony patches that let ExtraSlots give the player inventory rows beyond its base height while
 * keeping normal inventory behaviour tied to the base rows. On Awake the inventory is extended and
 * every SetHeight call passes through OnSetHeight. After Load, items are either rescued when no
 * feature is on, or equipped items are placed. Equip and unequip on the local player move items
 * with PlaceEquipped and PlaceUnequipped. Empty-slot queries are rewritten to see only rows below
 * BaseHeight, and before a tombstone is made, extra-row items that are not kept move into free
 * normal slots.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace DranoTia
{
    [HarmonyPatch(typeof(Player), "Awake")]
    internal static class Player_Awake_ExtraSlots
    {
        private static void Postfix(Player __instance)
        {
            // Extend runs only when some feature is on; otherwise the inventory keeps the size the
            // game gives it.
            if (ExtraSlots.AnyEnabled) ExtraSlots.Extend(__instance.GetInventory());
        }
    }

    [HarmonyPatch(typeof(Inventory), "SetHeight")]
    internal static class Inventory_SetHeight_ExtraSlots
    {
        /// <summary>
        /// As a prefix taking height by ref, OnSetHeight can change the value before SetHeight
        /// itself uses it.
        /// </summary>
        private static void Prefix(Inventory __instance, ref int height) =>
            ExtraSlots.OnSetHeight(__instance, ref height);
    }

    [HarmonyPatch(typeof(Player), nameof(Player.Load))]
    internal static class Player_Load_ExtraSlots
    {
        private static void Postfix(Player __instance)
        {
            var inv = __instance.GetInventory();
            if (!ExtraSlots.AnyEnabled)
            {
                // With every feature off, items still lying beyond the vanilla rows are recovered.
                // The limit is vanilla rows plus Extra, capped at MaxRows; for example 4 vanilla
                // rows and 2 extra give 6 unless MaxRows is lower.
                ExtraSlots.RescueItems(inv, Mathf.Min(InventorySize.MaxRows, InventorySize.VanillaRows(__instance) + InventorySize.Extra));
                return;
            }

            // Called before the loop, so the layout base is set by the time equipped items are
            // placed.
            ExtraSlots.SetLayoutBase(__instance, inv);

            // Iterates over a copy so the loop does not walk the live item list while
            // PlaceEquipped runs.
            foreach (var it in new List<ItemDrop.ItemData>(inv.GetAllItems()))
            {
                if (it != null && it.m_equipped)
                    ExtraSlots.PlaceEquipped(__instance, it);
            }
        }
    }

    [HarmonyPatch(typeof(Player), "CreateTombStone")]
    internal static class Player_CreateTombStone_ExtraSlots
    {
        /// <summary>
        /// Priority.First runs this prefix ahead of other prefixes on CreateTombStone, so they
        /// already see the moved items.
        /// </summary>
        [HarmonyPriority(Priority.First)]
        private static void Prefix(Player __instance)
        {
            Inventory inv = __instance.GetInventory();
            // A negative base height marks an inventory ExtraSlots does not manage, and nothing is
            // touched.
            int vh = ExtraSlots.BaseHeight(inv); if (vh < 0) return;
            // Positions are recorded before any item is moved, so they hold the layout from before
            // death.
            ExtraSlots.RememberSlots(__instance, inv, vh);
            bool moved = false;
            foreach (var it in new List<ItemDrop.ItemData>(inv.GetAllItems()))
            {
                if (it == null) continue;
                // Rows below vh are normal rows and are left alone.
                if (it.m_gridPos.y < vh) continue;
                // Extra-row items that KeepOnDeath rejects go to a free normal slot, lowest row
                // first (off the hotbar row); once none is free, the rest stay where they are.
                if (ExtraSlots.KeepOnDeath(it, vh)) continue;
                Vector2i free = ExtraSlots.FindFreeNormal(inv, false);
                if (free.x < 0) break;
                it.m_gridPos = free;
                moved = true;
            }
            // Changed is called once after the loop, and only if at least one item position was
            // rewritten.
            if (moved) Util.Call(inv, "Changed");
        }
    }

    [HarmonyPatch(typeof(Humanoid), "EquipItem")]
    internal static class Humanoid_EquipItem_ExtraSlots
    {
        private static void Postfix(Humanoid __instance, object[] __args, bool __result)
        {
            if (!__result || !ExtraSlots.AnyEnabled || __args.Length == 0) return;
            var player = __instance as Player;
            // Only the local player's equipping rearranges slots; other humanoids and remote
            // players are skipped.
            if (player == null || player != Player.m_localPlayer) return;
            if (__args[0] is ItemDrop.ItemData it)
            {
                ExtraSlots.PlaceEquipped(player, it);
                ExtraSlots.AutoShield(player, it);
            }
        }
    }

    [HarmonyPatch(typeof(Humanoid), "UnequipItem")]
    internal static class Humanoid_UnequipItem_ExtraSlots
    {
        private static void Prefix(Humanoid __instance, object[] __args, out bool __state)
        {
            // Whether the item was the right-hand item is checked before UnequipItem runs and
            // handed to Postfix through __state.
            __state = __args.Length != 0
                   && __args[0] is ItemDrop.ItemData it
                   && it == __instance.RightItem;
        }

        private static void Postfix(Humanoid __instance, object[] __args, bool __state)
        {
            if (!ExtraSlots.AnyEnabled || __args.Length == 0) return;
            var player = __instance as Player;
            if (player == null || player != Player.m_localPlayer) return;
            if (__args[0] is ItemDrop.ItemData it)
            {
                ExtraSlots.PlaceUnequipped(player, it);
                // AutoUnshield runs only for an item that was in the right hand before
                // unequipping.
                if (__state) ExtraSlots.AutoUnshield(player, it);
            }
        }
    }

    [HarmonyPatch(typeof(Inventory), "FindEmptySlot")]
    internal static class Inventory_FindEmptySlot_ExtraSlots
    {
        private static void Postfix(Inventory __instance, object[] __args, ref Vector2i __result)
        {
            // Unmanaged inventories and a result with no slot (negative y) pass through unchanged;
            // only a slot in an extra row is replaced.
            if (ExtraSlots.BaseHeight(__instance) < 0 || __result.y < 0) return;
            if (!ExtraSlots.IsExtraRow(__instance, __result.y)) return;
            // topFirst is true when there is no argument or the first one is not a bool; otherwise
            // it takes that bool's value.
            bool topFirst = __args.Length == 0 || !(__args[0] is bool flag) || flag;
            __result = ExtraSlots.FindFreeNormal(__instance, topFirst);
        }
    }

    [HarmonyPatch(typeof(Inventory), "HaveEmptySlot")]
    internal static class Inventory_HaveEmptySlot_ExtraSlots
    {
        private static void Postfix(Inventory __instance, ref bool __result)
        {
            int vh = ExtraSlots.BaseHeight(__instance); if (vh < 0) return;
            // Only base rows count as capacity: with width 8 and vh 4 there are 32 normal slots,
            // so the result is true while fewer than 32 items lie in them.
            __result = ExtraSlots.CountNormalItems(__instance) < __instance.GetWidth() * vh;
        }
    }

    [HarmonyPatch(typeof(Inventory), "GetEmptySlots")]
    internal static class Inventory_GetEmptySlots_ExtraSlots
    {
        private static void Postfix(Inventory __instance, ref int __result)
        {
            int vh = ExtraSlots.BaseHeight(__instance); if (vh < 0) return;
            // Clamped at zero, so 8 × 4 − 33 normal items gives 0, not −1.
            __result = System.Math.Max(0, __instance.GetWidth() * vh - ExtraSlots.CountNormalItems(__instance));
        }
    }

    [HarmonyPatch(typeof(InventoryGrid), "UpdateInventory")]
    internal static class InventoryGrid_UpdateInventory_ExtraSlots
    {
        private static void Postfix(InventoryGrid __instance, object[] __args)
        {
            if (!ExtraSlots.AnyEnabled || __args.Length == 0) return;
            var inv = __args[0] as Inventory;
            // Only the grid showing the local player's own inventory is laid out.
            if (inv == null || Player.m_localPlayer == null || inv != Player.m_localPlayer.GetInventory()) return;
            // Errors from Layout are logged as a warning and do not leave this postfix.
            try { ExtraSlots.Layout(__instance, inv); }
            catch (System.Exception e) { Plugin.LogWarn("Extra-Slots Anzeige: " + e.Message); }
        }
    }
}
