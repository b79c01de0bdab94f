using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

// Sprache (Auto / Deutsch / English) für die Texte des Mods
namespace DranoTia {
    internal static class L
    {
        internal const string Auto = "Auto";
        internal const string German = "Deutsch";
        internal const string English = "English";

        internal static bool De
        {
            get
            {
                // Read on every call, so a changed setting applies to the next text. A missing
                // setting counts as Auto.
                string pick = Cfg.Language?.Value ?? Auto;
                if (pick == German) return true;
                if (pick == English) return false;
                return ValheimIsGerman(); // Auto: Valheims eigene Sprache
            }
        }

        // Valheims Sprache; der zuletzt gelesene Wert wird gemerkt, falls die
        // Lokalisierung gerade nicht verfügbar ist.
        private static bool? _autoGerman;
        private static bool ValheimIsGerman()
        {
            try { if (Localization.instance is { } loc) { bool g = loc.GetSelectedLanguage() == "German"; _autoGerman = g; return g; } }
            catch { }
            // Before the language has ever been read, English is used.
            return _autoGerman ?? false;
        }

        internal static string T(string de, string en) => De ? de : en;

        /// <summary>
        /// Choices offered for the language setting.
        /// </summary>
        internal static readonly string[] Options = { Auto, German, English };
    }
}
