using HarmonyLib;

namespace DranoTia;

// Keeps the belt out of the vanilla utility slot: equipping a belt puts it
// into its own inventory cell on the hotbar row (BeltSlot).
[HarmonyPatch(typeof(Humanoid), nameof(Humanoid.EquipItem))]
internal static class Humanoid_EquipItem_Belt {
    private static bool Prefix(Humanoid __instance, object[] __args, ref bool __result) {
        if (!ExtraSlots.BeltOn || __args.Length == 0) return true;
        if (__instance is not Player p) return true;
        // Only the local player's belt is redirected; other characters equip normally.
        if (p != Player.m_localPlayer) return true;
        if (__args[0] is not ItemDrop.ItemData item || !ExtraSlots.IsBelt(item)) return true;
        if (ExtraSlots.BaseHeight(p.GetInventory()) < 0) return true;

        // A belt already in its cell is moved out to a free normal cell.
        if (BeltSlot.BeltInSlot(p) == item) {
            var spot = ExtraSlots.FindFreeNormal(p.GetInventory(), true);
            // With no free cell the belt stays in its cell, yet the equip still counts as handled.
            if (spot.x >= 0) {
                item.m_gridPos = spot;
                Util.Call(p.GetInventory(), "Changed");
            }
        } else {
            BeltSlot.MoveIntoSlot(p, item);
        }
        __result = true;
        // Skipping the original keeps the belt out of the utility slot.
        return false;
    }
}
