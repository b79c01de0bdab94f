using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;

namespace DranoTia
{
    // Items (05): Stapelgröße, Gewicht, keine Bewegungsstrafe, schwimmende Items.
    internal static class ItemTweaks
    {
        private class Original { public int MaxStack; public float Weight; public float Movement; public bool Floats; }

        /// <summary>
        /// The item's own values, taken the first time an item is seen, so every apply starts from
        /// them and applying twice changes nothing more.
        /// </summary>
        private static readonly ConditionalWeakTable<ItemDrop.ItemData.SharedData, Original> _orig =
            new ConditionalWeakTable<ItemDrop.ItemData.SharedData, Original>();

        internal static void Apply(ObjectDB db)
        {
            if (db == null || db.m_items == null) return;
            var noFloat = new HashSet<string>((Cfg.NoFloatItems.Value ?? "").Split(',').Select(s => s.Trim()).Where(s => s.Length > 0));
            bool on = Cfg.ItemsEnabled.Value;
            int n = 0;
            foreach (GameObject go in db.m_items)
            {
                var sd = go ? go.GetComponent<ItemDrop>()?.m_itemData?.m_shared : null;
                if (sd == null) continue;
                var o = _orig.GetValue(sd, s => new Original { MaxStack = s.m_maxStackSize, Weight = s.m_weight, Movement = s.m_movementModifier, Floats = go.GetComponent<Floating>() != null });
                // Only stackable items get a bigger stack: wood 50 × 20 = 1000.
                sd.m_maxStackSize = on && o.MaxStack > 1 ? Mathf.Max(1, Mathf.RoundToInt(o.MaxStack * Cfg.StackMultiplier.Value)) : o.MaxStack;
                sd.m_weight = on ? o.Weight * Cfg.WeightMultiplier.Value : o.Weight;
                // Only a slowing modifier is removed; one that speeds up stays.
                sd.m_movementModifier = Cfg.NoMovementPenalty.Value && o.Movement < 0f ? 0f : o.Movement;
                // A Floating the plugin added is taken off again once it is no longer wanted.
                var fl = go.GetComponent<Floating>();
                if (Cfg.FloatingItems.Value && !noFloat.Contains(go.name)) { if (fl == null) go.AddComponent<Floating>(); }
                else if (fl != null && !o.Floats) Object.DestroyImmediate(fl);
                n++;
            }
            Plugin.LogInfo("Items angepasst: " + n);
        }
    }

    [HarmonyPatch(typeof(ObjectDB), "Awake")]
    internal static class ObjectDB_Awake_ItemTweaks
    {
        private static void Postfix(ObjectDB __instance) => ItemTweaks.Apply(__instance);
    }
}
