using UnityEngine;

namespace DranoTia;

// Belt slot: the belt sits in its own inventory cell on the hotbar row
// (column 1, one row below the base inventory height) and keeps its bonus
// there, instead of occupying the utility slot.
internal static class BeltSlot {
    /// <summary>
    /// Effect this class added, kept so it can be removed when the belt leaves the cell or changes.
    /// </summary>
    private static StatusEffect _active;
    private static float _next;

    // The belt sitting in the belt cell.
    internal static ItemDrop.ItemData BeltInSlot(Player p) {
        var inv = p.GetInventory();
        int baseH = ExtraSlots.BaseHeight(inv);
        // A negative height means no belt cell can be located, so there is no belt to report.
        if (baseH < 0) return null;
        var item = inv.GetItemAt(ExtraSlots.BeltX, baseH + 1);
        return (item != null && ExtraSlots.IsBelt(item)) ? item : null;
    }

    // Put a belt into its home cell, swapping out whatever sat there.
    internal static bool MoveIntoSlot(Player p, ItemDrop.ItemData belt) {
        var inv = p.GetInventory();
        int baseH = ExtraSlots.BaseHeight(inv);
        if (baseH < 0 || !inv.ContainsItem(belt)) return false;
        var dest = new Vector2i(ExtraSlots.BeltX, baseH + 1);
        var other = inv.GetItemAt(dest.x, dest.y);
        // Swap: the displaced item takes the belt's old position, so nothing shares a cell.
        if (other != null && other != belt) other.m_gridPos = belt.m_gridPos;
        belt.m_gridPos = dest;
        Util.Call(inv, "Changed");
        return true;
    }

    // Keep the belt's bonus in sync with its cell.
    internal static void Tick() {
        // Runs at most every 0.3 seconds.
        if (Time.time < _next) return;
        _next = Time.time + 0.3f;
        var p = Player.m_localPlayer;
        // Without a local player the tracked effect is only forgotten, not removed.
        if (p == null) { _active = null; return; }
        var sem = p.GetSEMan();

        ItemDrop.ItemData belt = ExtraSlots.BeltOn ? BeltInSlot(p) : null;
        if (ExtraSlots.BeltOn) {
            // Safety net: a belt that got into the utility slot is forced
            // back into its cell. The utility field is read by name.
            var utilItem = Util.GetField(p, "m_utilityItem") as ItemDrop.ItemData;
            if (utilItem != null && ExtraSlots.IsBelt(utilItem)) {
                p.UnequipItem(utilItem, false);
                MoveIntoSlot(p, utilItem);
                // Counts as the slotted belt this tick, so its bonus applies at once.
                belt = utilItem;
            }
        }

        var want = belt?.m_shared?.m_equipStatusEffect;
        if (_active != null && (want == null || want.NameHash() != _active.NameHash())) {
            sem.RemoveStatusEffect(_active.NameHash(), true);
            _active = null;
        }
        if (want != null && !sem.HaveStatusEffect(want.NameHash())) {
            sem.AddStatusEffect(want, false, belt.m_quality, 0f, -1);
            _active = want;
        } else if (want != null) {
            _active = want;
        }
    }
}
