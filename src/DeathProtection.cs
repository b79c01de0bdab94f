/*
 * Changes what a player loses on death through two Harmony patches. A prefix on Skills.OnDeath
 * replaces the skill reduction with a scaled one. For the local player only, the prefix on
 * Player.CreateTombStone either skips the tombstone entirely, or pulls kept items out of the
 * inventory list before the original runs and may build its own tombstone for the remainder. The
 * postfix puts the kept items, carried in Harmony's __state, back into the list afterwards.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

// Tod-Schutz:
//   - Skill-Verlust beim Tod skalieren
//   - Schnellleiste und Zusatzplätze behalten
//   - auf Wunsch das ganze Inventar behalten (kein Grabstein)
//   - auf Wunsch Ausgerüstetes behalten (nur der Rest kommt in den Grabstein)
namespace DranoTia {
    [HarmonyPatch(typeof(Skills), "OnDeath")]
    internal static class Skills_OnDeath_Loss
    {
        private static bool Prefix(Skills __instance)
        {
            // At a setting of about 1, the original method runs unchanged.
            if (!Cfg.DeathEnabled.Value || Mathf.Approximately(Cfg.DeathSkillLoss.Value, 1f)) return true;
            // Scales the game's factor product by the setting, so 0.5 halves it. At 0 nothing is
            // lowered, but the original is still skipped.
            float factor = __instance.m_DeathLowerFactor * Game.m_skillReductionRate * Cfg.DeathSkillLoss.Value;
            if (factor > 0f) __instance.LowerAllSkills(factor);
            return false;
        }
    }

    [HarmonyPatch(typeof(Player), "CreateTombStone")]
    internal static class Player_CreateTombStone_Keep
    {
        private static bool Prefix(Player __instance, out List<ItemDrop.ItemData> __state)
        {
            __state = null;
            if (!Cfg.DeathEnabled.Value || __instance != Player.m_localPlayer) return true;

            if (Cfg.DeathKeepInventory.Value)
            {
                Plugin.LogInfo("Tod: ganzes Inventar behalten, kein Grabstein");
                return false; // nichts geht verloren, daher auch ohne Grabstein
            }

            var inv = __instance.GetInventory();
            var list = Util.GetField(inv, "m_inventory") as List<ItemDrop.ItemData>;
            if (inv == null || list == null) return true;

            int height = ExtraSlots.BaseHeight(inv);
            // An item is kept if the hotbar option is on and it sits in row 0, or if
            // ExtraSlots.KeepOnDeath accepts it for the base height.
            Predicate<ItemDrop.ItemData> keep = i => i != null
                && ((Cfg.DeathKeepHotbar.Value && i.m_gridPos.y == 0)
                     || ExtraSlots.KeepOnDeath(i, height));
            var keepList = list.FindAll(keep);
            if (keepList.Count > 0)
            {
                __state = keepList;
                // Removing them before the original runs keeps them out of the tombstone. Harmony
                // runs the postfix even when this prefix skips the original, so they come back on
                // every path where __state was set.
                list.RemoveAll(keep);
                Plugin.LogInfo("Tod: " + keepList.Count + " Items aus Schnellleisten/Essensslots behalten");
            }

            if (!Cfg.DeathKeepEquipped.Value) return true;
            var zs = ZoneSystem.instance;
            if (zs != null && zs.GetGlobalKey(GlobalKeys.DeathDeleteItems)) return false; // Vanilla: nichts droppen

            // wie das Spiel; bleibt nichts Unausgerüstetes übrig, entsteht kein Grabstein
            if (zs != null && zs.GetGlobalKey(GlobalKeys.DeathDeleteUnequipped)) inv.RemoveUnequipped();
            // Equipped items and quest items don't count as anything left to drop, so no tombstone
            // is made for them alone.
            if (!list.Exists(i => i != null && !i.m_equipped && !i.m_shared.m_questItem)) return false;

            var stone = __instance.m_tombstone;
            if (stone == null) return false;
            // The stone is spawned at the player's center point, and the inventory is then handed
            // to the grave container's MoveInventoryToGrave.
            var go = UnityEngine.Object.Instantiate(stone, __instance.GetCenterPoint(), __instance.transform.rotation);
            go.GetComponent<Container>().GetInventory().MoveInventoryToGrave(inv);
            var ts = go.GetComponent<TombStone>();
            var profile = Game.instance.GetPlayerProfile();
            ts?.Setup(profile.GetName(), profile.GetPlayerID());
            return false;
        }

        private static void Postfix(Player __instance, List<ItemDrop.ItemData> __state)
        {
            if (__state == null || __state.Count == 0) return;
            var inv = __instance.GetInventory();
            var list = Util.GetField(inv, "m_inventory") as List<ItemDrop.ItemData>;
            if (list == null) return;
            // Changed is called through reflection so the inventory reacts to the list having been
            // edited directly.
            list.AddRange(__state); // in ihre Fächer zurück (m_gridPos unberührt)
            Util.Call(inv, "Changed");
        }
    }
}
