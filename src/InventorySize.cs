/*
 * Adds up to five extra rows to the player inventory, capped at nine rows in total. The prefix on
 * Player.SetInventorySize stores the row count the game asks for under the unique key "invrows"
 * and applies that count plus the extra rows. Apply re-sends the stored count, so a settings
 * change registered in Hook is recomputed from the game's own value instead of stacking on the
 * enlarged size.
 */
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

// Inventar größer: bis zu 5 Zusatzzeilen (höchstens 9 Zeilen)
namespace DranoTia {
    internal static class InventorySize
    {
        internal const int MaxRows = 9;
        internal static int Extra => Cfg.PlayerEnabled.Value
            ? Mathf.Clamp(Cfg.InvExtraRows.Value, 0, 5)
            : 0;

        // aktuell vom Spiel gesetzte Zeilenzahl (persistenter Wert)
        internal static int VanillaRows(Player p)
        {
            // Without a stored or readable value, 4 rows are assumed.
            return p != null && p.TryGetUniqueKeyValue("invrows", out string str) && int.TryParse(str, out int v) ? v : 4;
        }

        internal static void Apply()
        {
            var p = Player.m_localPlayer;
            if (p == null || InventoryGui.instance == null) return;
            try
            {
                // SetInventorySize wird durch unseren Prefix auf Spielstandard+Extra gebracht
                p.SetInventorySize(VanillaRows(p));
            }
            catch (System.Exception e) { Plugin.LogWarn("Inventargröße: " + e.Message); }
        }

        internal static void Hook()
        {
            Cfg.InvExtraRows.SettingChanged += (s, e) => Apply();
            Cfg.PlayerEnabled.SettingChanged += (s, e) => Apply();
        }
    }

    // vom Spiel gewünschte Zeilenzahl um die Extra-Zeilen erhöhen
    [HarmonyPatch(typeof(Player), nameof(Player.SetInventorySize))]
    internal static class Player_SetInventorySize_Bigger
    {
        private static bool Prefix(Player __instance, object[] __args)
        {
            if (__args == null || __args.Length == 0 || __args[0] is not int vanillaRows) return true;
            int extra = InventorySize.Extra;
            // With no extra rows, the original method runs and nothing is stored.
            if (extra <= 0) return true; // Extra aus → Spiel entscheidet

            int vanilla = Mathf.Clamp(vanillaRows, 0, InventorySize.MaxRows);
            // If the game asks for 5 rows and extra is 5, the sum of 10 is clamped to 9.
            int total = Mathf.Clamp(vanilla + extra, 1, InventorySize.MaxRows);
            __instance.GetInventory().SetHeight(total);
            // Only the game's count is stored, never the total, which keeps repeated calls from
            // adding rows twice.
            __instance.AddUniqueKeyValue("invrows", vanilla.ToString());
            if (InventoryGui.instance != null) InventoryGui.instance.SetInventorySize(total);
            // Drops items that no longer fit after the height has shrunk.
            __instance.DropInvalidItems();
            return false;
        }
    }
}
