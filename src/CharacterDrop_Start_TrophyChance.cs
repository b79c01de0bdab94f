// Trophäen-Chance beim Ableben
using System;
using System.Globalization;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

// Die Drop-Chance aller Trophäen wird auf den eingestellten Prozentwert gesetzt;
// ein unlesbarer Wert lässt die Chance des Spiels unverändert.
namespace DranoTia {
    // Nach dem Start jedes CharacterDrop die Chance der Trophäen-Einträge ersetzen.
    [HarmonyPatch(typeof(CharacterDrop), "Start")]
    internal static class CharacterDrop_Start_TrophyChance
    {
        private static void Postfix(CharacterDrop __instance)
        {
            if (!Cfg.TrophyEnabled.Value || __instance.m_drops == null) return;
            // Prozentzahl (z. B. "20" oder "20 %") → Anteil 0–1
            string t = (Cfg.TrophyFactor.Value ?? "").Trim().Replace("%", "").Replace(',', '.');
            if (!float.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out float v)) return;
            // Values outside 0–100 are clamped, so 150 gives 1.
            float f = Mathf.Clamp01(v / 100f);
            foreach (var d in __instance.m_drops)
            {
                var item = d?.m_prefab != null ? d.m_prefab.GetComponent<ItemDrop>() : null;
                // Only drops whose prefab item is a trophy get the new chance.
                if (item?.m_itemData?.m_shared != null && item.m_itemData.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Trophy)
                    d.m_chance = f;
            }
        }
    }
}
