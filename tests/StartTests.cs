/*
 * Checks what the plugin sets up at start. The config file holds sections numbered 00 to 27, and
 * the log reports as many applied patch classes as the assembly has HarmonyPatch types. The
 * language setting decides config descriptions, and values saved under old keys reach their
 * current entries.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Xunit;

namespace DranoTia.Tests
{
    public class StartTests : GameTest
    {
        /// <summary>
        /// Reads the saved file on every access, so each check sees the file as last written.
        /// </summary>
        private static string ConfigText => File.ReadAllText(Path.Combine(Paths.ConfigPath, Plugin.Guid + ".cfg"));

        [Fact]
        public void J01_StartBindsTheConfigAndAppliesEveryPatchClass()
        {
            Assert.NotNull(Plugin.Instance);
            // Captures the two-digit prefix of each section header. Distinct keeps one per number,
            // so the next line demands exactly 00 to 27 in order with no gaps.
            var sections = Regex.Matches(ConfigText, @"^\[(\d\d) - ", RegexOptions.Multiline).Select(m => m.Groups[1].Value).Distinct().ToList();
            Assert.Equal(Enumerable.Range(0, 28).Select(i => i.ToString("00")), sections);

            int patchClasses = AccessTools.GetTypesFromAssembly(typeof(Plugin).Assembly).Count(t => t.GetCustomAttributes(typeof(HarmonyPatch), false).Length > 0);
            string log = File.ReadAllText(Path.Combine(Paths.BepInExRootPath, "LogOutput.log"));
            Assert.Contains(patchClasses + " Patch-Klassen angewendet", log);
            // The first log line that mentions a patch must not be a warning. With no such line
            // the check runs on an empty string and passes.
            Assert.DoesNotContain("[Warning", log.Split('\n').Where(l => l.Contains("Patch ")).FirstOrDefault() ?? "");
        }

        [Fact]
        public void J02_LanguagePicksTextsAndDescriptions()
        {
            // The plugin started with Auto while the game was English: English descriptions.
            Assert.Contains("## Turns all settings of this section on/off.", ConfigText);
            Set(Cfg.Language, L.English);
            Assert.Equal("Sorted", L.T("Sortiert", "Sorted"));
            Cfg.Language.Value = L.German;
            Assert.Equal("Sortiert", L.T("Sortiert", "Sorted"));
            Cfg.Language.Value = L.Auto;
            Localization.instance.SetLanguage("German");
            Assert.True(L.De);
            // An unknown serialized value falls back to Auto.
            Cfg.Language.SetSerializedValue("Klingonisch");
            Assert.Equal(L.Auto, Cfg.Language.Value);

            // A file set to Deutsch gets German descriptions.
            string path = Path.Combine(Root, "de.cfg");
            File.WriteAllText(path, "[00 - Sprache / Language]\nSprache / Language = Deutsch\n");
            Localization.instance.SetLanguage("English");
            try
            {
                // A config file set to Deutsch gets German descriptions. The finally block rebinds
                // the plugin's own config, so the setting is Auto again and later tests use the
                // real file.
                Cfg.Bind(new ConfigFile(path, false));
                Assert.Contains("## Alle Einstellungen dieses Abschnitts ein/aus.", File.ReadAllText(path));
            }
            finally { Cfg.Bind(Plugin.Instance.Config); }
            Assert.Equal(L.Auto, Cfg.Language.Value);
        }

        [Fact]
        public void J03_OldKeysMoveToTheirNewPlaces()
        {
            // The test config supplies these values through older keys, and they arrive in the
            // current entries.
            Assert.Equal(13f, Cfg.CapSmelter.Value);
            Assert.Equal(10f, Cfg.DayMinutes.Value);
            Assert.False(Cfg.NoMist.Value);
            Assert.Equal(4, Cfg.GridWidth.Value);
            Assert.Contains("Schmelzofen: Kapazitäts-Faktor = 13", ConfigText);
        }
    }
}
