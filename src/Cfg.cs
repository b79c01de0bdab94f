/*
 * Holds every setting as a static field and creates them from a BepInEx ConfigFile. Bind creates
 * each entry under a German section and key, builds its description with D (optionally translated)
 * and limits numbers with F and I. Migrate then copies values left under older keys or section
 * names, the orphans, onto the new entries, converting units where the meaning changed. Fixed and
 * Stored fields hold values that Bind never puts into the file. Bind must run before Migrate,
 * before SkillFactor and before any entry field is read, because the fields and both dictionaries
 * stay null or empty until then.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DranoTia
{
    // =========================================================================
    // KONFIGURATION / CONFIGURATION
    //
    // Tasten sind UnityEngine.KeyCode-Namen (z.B. PageUp, F8, JoystickButton0).
    // Keys are UnityEngine.KeyCode names (e.g. PageUp, F8, JoystickButton0).
    //
    // Spalte/Column "Vanilla" = Wert eines frischen Valheim-Servers ohne Mod.
    // =========================================================================
    internal static class Cfg
    {
        // ---- 01 - Zähmen --------------------------------------------------
        public static ConfigEntry<bool> TamingEnabled;
        /// <summary>
        /// Seconds to tame a fed animal, limited to 1–10000 with default 5. Like every ConfigEntry
        /// field here, it is null until Bind has run, so reading .Value earlier throws a
        /// NullReferenceException.
        /// </summary>
        public static ConfigEntry<float> TamingTime;
        public static ConfigEntry<float> GrowTime;
        /// <summary>
        /// Animal count near a pen at which breeding stops, limited to 1–100 with default 18.
        /// </summary>
        public static ConfigEntry<int> MaxCreatures;
        public static ConfigEntry<int> OffspringStarChance;
        /// <summary>
        /// Highest level offspring may reach, limited to 1–20. Per the entry text, level 1 means no
        /// star, so the default 6 allows five stars.
        /// </summary>
        public static ConfigEntry<int> OffspringMaxLevel;
        public static ConfigEntry<bool> AllTamesCommandable;
        /// <summary>
        /// KeyboardShortcut entries store a main key plus modifier keys. The defaults for follow,
        /// stay and teleport all use LeftAlt as their modifier, with F, G and H as the main keys.
        /// </summary>
        public static ConfigEntry<KeyboardShortcut> FollowAllKey;
        public static ConfigEntry<KeyboardShortcut> StayAllKey;
        public static ConfigEntry<KeyboardShortcut> TeleportTamesKey;
        public static ConfigEntry<bool> TamesThroughPortals;
        public static ConfigEntry<bool> ProtectTames;
        /// <summary>
        /// Health percentage, limited to 1–100, that a rescued tame keeps. It is bound with an
        /// empty text, so its description shows only the vanilla line.
        /// </summary>
        public static ConfigEntry<float> ProtectHealPercent;
        public static ConfigEntry<bool> TamesEatFromChests;
        public static ConfigEntry<bool> WildEatFromChests;
        /// <summary>
        /// Radius in metres, limited to 1–50, in which tames and wild animals look for food in
        /// chests.
        /// </summary>
        public static ConfigEntry<float> FeedChestRange;

        // ---- 02 - Pflanzen ------------------------------------------------
        public static ConfigEntry<bool> PlantsEnabled;
        public static ConfigEntry<bool> PlantAnyBiome;
        /// <summary>
        /// Minutes, not seconds. Migrate converts an old seconds value from the key "Wachstumszeit
        /// (Sekunden)" into this entry. The range starts at 0, so 0 is accepted.
        /// </summary>
        public static ConfigEntry<float> PlantGrowMinutes;
        public static ConfigEntry<bool> BushesEnabled;
        public static ConfigEntry<int> BushCost;
        /// <summary>
        /// Regrow time in minutes, limited to 0–10000. Migrate fills it from an old seconds key,
        /// divided by 60.
        /// </summary>
        public static ConfigEntry<float> BushRegrowMinutes;
        /// <summary>
        /// Comma-separated item names, default BushDefault. Bind replaces a stored value that still
        /// equals BushDefaultOld.
        /// </summary>
        public static ConfigEntry<string> BushItems;
        /// <summary>
        /// Earlier default list. It is identical to BushDefault except for the trailing ",Thistle".
        /// Bind compares it with an exact string match, so a list that was edited in any way, even
        /// by spacing or order, is kept as it is.
        /// </summary>
        internal const string BushDefaultOld = "Raspberry,Blueberries,Cloudberry,Mushroom,MushroomYellow,MushroomBlue,MushroomSmokePuff";
        /// <summary>
        /// Current default for BushItems. A new plant added here only reaches existing files
        /// through the BushDefaultOld upgrade in Bind. That upgrade works only if the previous
        /// string is kept in BushDefaultOld.
        /// </summary>
        internal const string BushDefault = "Raspberry,Blueberries,Cloudberry,Mushroom,MushroomYellow,MushroomBlue,MushroomSmokePuff,Thistle";
        public static ConfigEntry<bool> GridEnabled;
        public static ConfigEntry<bool> GridLines;
        /// <summary>
        /// These two are plain KeyCode entries, a single key held while scrolling, not
        /// KeyboardShortcut. Defaults are LeftControl for width and LeftAlt for length.
        /// </summary>
        public static ConfigEntry<KeyCode> GridWheelWidthKey;
        public static ConfigEntry<KeyCode> GridWheelLengthKey;
        public static ConfigEntry<bool> GridSeedInfo;
        /// <summary>
        /// The four grid resize shortcuts all default to an arrow key with LeftControl as modifier.
        /// That modifier is the same key that GridWheelWidthKey holds for scrolling.
        /// </summary>
        public static ConfigEntry<KeyboardShortcut> GridWiderKey;
        public static ConfigEntry<KeyboardShortcut> GridNarrowerKey;
        public static ConfigEntry<KeyboardShortcut> GridLongerKey;
        public static ConfigEntry<KeyboardShortcut> GridShorterKey;

        // ---- 03 - Material aus Kisten -------------------------------------
        public static ConfigEntry<bool> CfcEnabled;
        /// <summary>
        /// Radius in metres, limited to 1–300, for taking material from chests.
        /// </summary>
        public static ConfigEntry<float> CfcRange;
        /// <summary>
        /// Replaces two older keys, one for ships and one for carts. Migrate sets it to true when
        /// either old value was "true".
        /// </summary>
        public static ConfigEntry<bool> CfcIgnoreVehicles;

        // ---- 04 - Spieler -------------------------------------------------
        public static ConfigEntry<bool> PlayerEnabled;
        /// <summary>
        /// Base carry weight without the belt, limited to 50–100000, default 1800.
        /// </summary>
        public static ConfigEntry<float> CarryWeight;
        public static ConfigEntry<float> BuildDistance;
        public static ConfigEntry<float> InteractDistance;
        public static ConfigEntry<float> AutoPickupRange;

        // ---- 05 - Items ---------------------------------------------------
        public static ConfigEntry<bool> ItemsEnabled;
        /// <summary>
        /// Multiplier on maximum stack size, limited to 1–1000. With the default 20, a stack of 50
        /// becomes 1000.
        /// </summary>
        public static ConfigEntry<float> StackMultiplier;
        /// <summary>
        /// Weight multiplier, limited to 0–10. The range starts at 0, so items can be made
        /// weightless.
        /// </summary>
        public static ConfigEntry<float> WeightMultiplier;
        public static ConfigEntry<bool> NoMovementPenalty;
        public static ConfigEntry<bool> FloatingItems;
        /// <summary>
        /// Comma-separated prefab names of items that keep sinking when FloatingItems is on.
        /// </summary>
        public static ConfigEntry<string> NoFloatItems;

        // ---- 06 - Verarbeitung --------------------------------------------
        public static ConfigEntry<bool> ProcessingEnabled;
        public static ConfigEntry<bool> FillFromChests;
        public static ConfigEntry<float> FillChestRange;
        public static ConfigEntry<bool> FillOnlyWood;
        /// <summary>
        /// A single KeyCode held while interacting, default LeftShift.
        /// </summary>
        public static ConfigEntry<KeyCode> FillMaxKey;
        public static ConfigEntry<bool> FillOtherWood;
        public static ConfigEntry<bool> SpinningWheelNoRoof;
        public static ConfigEntry<float> EitrDamagePercent;
        /// <summary>
        /// Each processing station has a Sec entry (seconds per output) limited to 1–600 and a Cap
        /// entry (multiple of the vanilla capacity) limited to 1–50. Migrate uses that same 1–50
        /// clamp when it turns old absolute amounts into factors.
        /// </summary>
        public static ConfigEntry<float> SecSmelter;
        public static ConfigEntry<float> CapSmelter;
        public static ConfigEntry<float> SecBlastFurnace;
        public static ConfigEntry<float> CapBlastFurnace;
        public static ConfigEntry<float> SecKiln;
        public static ConfigEntry<float> CapKiln;
        public static ConfigEntry<float> SecSpinningWheel;
        public static ConfigEntry<float> CapSpinningWheel;
        public static ConfigEntry<float> SecWindmill;
        public static ConfigEntry<float> CapWindmill;
        public static ConfigEntry<bool> WindmillIgnoreWind;
        public static ConfigEntry<float> SecEitrRefinery;
        public static ConfigEntry<float> CapEitrRefinery;
        public static ConfigEntry<float> FermenterSeconds;
        public static ConfigEntry<float> BeehiveSeconds;
        /// <summary>
        /// These apply to stations without their own entry. The speed factor may go down to 0.1,
        /// while the capacity factor stays at 1–50 like the per-station ones.
        /// </summary>
        public static ConfigEntry<float> SmelterSpeed;
        public static ConfigEntry<float> SmelterCapacity;

        // ---- 07 - Feuer ---------------------------------------------------
        public static ConfigEntry<bool> FireCampfire;
        public static ConfigEntry<bool> FireBraziers;
        public static ConfigEntry<bool> FireOther;
        public static ConfigEntry<bool> NoSmoke;

        // ---- 08 - Bauen ---------------------------------------------------
        public static ConfigEntry<bool> BuildingEnabled;
        public static ConfigEntry<bool> NoWeatherDamage;
        public static ConfigEntry<bool> NoWaterDamage;
        /// <summary>
        /// Build radius of crafting stations in metres, limited to 5–300.
        /// </summary>
        public static ConfigEntry<float> WorkbenchRange;
        public static ConfigEntry<bool> NoRoofRequired;
        public static ConfigEntry<bool> AutoRepairItems;
        public static ConfigEntry<bool> AreaRepair;
        /// <summary>
        /// Radius in metres, limited to 5–300, for repairing building pieces when a station is
        /// used.
        /// </summary>
        public static ConfigEntry<float> AreaRepairRadius;
        public static ConfigEntry<bool> BuildInDungeons;
        public static ConfigEntry<bool> PortalTerrainProtection;
        public static ConfigEntry<bool> DeconstructVehicles;

        // ---- 09 - Skills --------------------------------------------------
        public static ConfigEntry<bool> SkillsEnabled;

        // ---- 11 - Komfort -------------------------------------------------
        public static ConfigEntry<bool> HoverTimers;
        public static ConfigEntry<bool> NoMist;
        public static ConfigEntry<bool> CookGroups;
        public static ConfigEntry<bool> CookSortButtons;
        public static ConfigEntry<bool> CookAtCauldron;
        public static ConfigEntry<bool> CookAtPrepTable;
        public static ConfigEntry<bool> CookAtMeadCauldron;
        public static ConfigEntry<bool> CookAtOther;
        public static ConfigEntry<bool> CraftAmountField;
        public static ConfigEntry<bool> CraftShowCounts;
        public static ConfigEntry<bool> PauseWhenAllInMenu;
        public static ConfigEntry<bool> GearGroups;
        public static ConfigEntry<bool> GearSortButtons;
        public static ConfigEntry<bool> GearAtWorkbench;
        public static ConfigEntry<bool> GearAtForge;
        public static ConfigEntry<bool> GearAtBlackForge;
        public static ConfigEntry<bool> GearAtMageTable;
        public static ConfigEntry<bool> GearAtArtisan;
        public static ConfigEntry<bool> GearAtOther;
        public static ConfigEntry<bool> AutoCloseDoors;
        public static ConfigEntry<bool> BallistaIgnorePlayers;
        public static ConfigEntry<bool> BallistaIgnoreTames;
        public static ConfigEntry<bool> KeepEquipmentSwimming;

        // ---- 12 - Massenernte ---------------------------------------------
        public static ConfigEntry<bool> HarvestEnabled;
        public static ConfigEntry<float> HarvestRadius;
        /// <summary>
        /// Int cap on plants harvested together, limited to 1–500.
        /// </summary>
        public static ConfigEntry<int> HarvestMax;
        public static ConfigEntry<bool> HarvestSameType;

        // ---- 13 - Kisten --------------------------------------------------
        public static ConfigEntry<bool> BiggerChests;
        public static ConfigEntry<KeyboardShortcut> ChestTagKey;
        public static ConfigEntry<KeyboardShortcut> ChestSideKey;
        public static ConfigEntry<KeyboardShortcut> ChestIconKey;
        /// <summary>
        /// String entry restricted to the names in ChestSign.ColorNames through an
        /// AcceptableValueList, with default "Hellgelb".
        /// </summary>
        public static ConfigEntry<string> ChestTextColor;
        public static ConfigEntry<bool> QuickStackEnabled;
        public static ConfigEntry<KeyboardShortcut> QuickStackKey;
        /// <summary>
        /// Radius in metres, limited to 1–100, for Quick Stack.
        /// </summary>
        public static ConfigEntry<float> QuickStackRange;
        public static ConfigEntry<bool> IgnoreHotbar;
        public static ConfigEntry<KeyboardShortcut> SortKey;
        public static ConfigEntry<KeyboardShortcut> DeleteKey;

        // ---- 14 - Werkbank-Erweiterungen ----------------------------------
        public static ConfigEntry<bool> ExtensionsEnabled;
        public static ConfigEntry<float> ExtensionDistance;
        public static ConfigEntry<float> ExtensionSpacing;

        // ---- 15 - Portale -------------------------------------------------
        public static ConfigEntry<bool> PortalsEnabled;

        // ---- 16 - Smarte Kisten -------------------------------------------
        public static ConfigEntry<bool> SmartEnabled;
        public static ConfigEntry<float> SmartRange;
        public static ConfigEntry<bool> SmartGroups;
        public static ConfigEntry<bool> SmartAutoGroups;
        /// <summary>
        /// Group definitions as one string in the form "Name:Prefab,Prefab;Name2:…". Groups are
        /// separated by ';', and each name is separated from its prefab list by ':'.
        /// </summary>
        public static ConfigEntry<string> SmartGroupList;
        /// <summary>
        /// Shortcut held while storing an item so it stays in the open chest; defaults to LeftAlt
        /// alone.
        /// </summary>
        public static ConfigEntry<KeyboardShortcut> SmartBypassKey;

        // ---- 17 - Timer ---------------------------------------------------
        public static ConfigEntry<bool> TimerPlants;
        public static ConfigEntry<bool> TimerFermenter;
        public static ConfigEntry<bool> TimerBeehive;
        public static ConfigEntry<bool> TimerTames;

        // ---- 18 - Tag, Nacht und Uhr --------------------------------------
        public static ConfigEntry<float> DayMinutes;
        /// <summary>
        /// Night length in real minutes. Together with DayMinutes it sets the cycle: the defaults
        /// 42 + 9 give a 51-minute day.
        /// </summary>
        public static ConfigEntry<float> NightMinutes;
        public static ConfigEntry<bool> ClockEnabled;
        public static ConfigEntry<bool> ClockShowGameTime;
        public static ConfigEntry<bool> ClockShowDay;
        public static ConfigEntry<bool> ClockShowRealTime;
        public static ConfigEntry<bool> ClockRealTime24h;

        // ---- 19 - Extra-Slots ---------------------------------------------
        public static ConfigEntry<bool> ArmorSlotsEnabled;
        public static ConfigEntry<bool> UtilitySlotsEnabled;
        public static ConfigEntry<bool> BeltSlotEnabled;
        public static ConfigEntry<bool> FoodSlotsEnabled;
        public static ConfigEntry<bool> ShieldSlotEnabled;
        public static ConfigEntry<bool> KeySlotEnabled;
        public static ConfigEntry<KeyboardShortcut> FoodKey1;
        public static ConfigEntry<KeyboardShortcut> FoodKey2;
        public static ConfigEntry<KeyboardShortcut> FoodKey3;
        public static ConfigEntry<bool> ExtraSlotsLabels;
        public static ConfigEntry<bool> Hotbar2Enabled;
        /// <summary>
        /// Opacity of the second hotbar on screen, limited to 0.1–1.
        /// </summary>
        public static ConfigEntry<float> Hotbar2Opacity;
        public static ConfigEntry<bool> SlotsAfterDeath;
        /// <summary>
        /// Declared among the extra-slot fields, but Bind places it in section "04 - Spieler".
        /// Limited to 0–5 rows.
        /// </summary>
        public static ConfigEntry<int> InvExtraRows;
        /// <summary>
        /// Single KeyCode held together with 1–8, default LeftAlt.
        /// </summary>
        public static ConfigEntry<KeyCode> Hotbar2Modifier;

        // ---- 20 - Radar ---------------------------------------------------
        public static ConfigEntry<bool> RadarEnabled;
        public static ConfigEntry<KeyboardShortcut> RadarKey;
        public static ConfigEntry<bool> RadarDungeons;
        public static ConfigEntry<bool> RadarShowLabels;

        // ---- 21 - Server-Sync ---------------------------------------------
        public static ConfigEntry<bool> SyncSend;
        public static ConfigEntry<bool> SyncReceive;

        // ---- 22 - Inventar-Hilfen -----------------------------------------
        public static ConfigEntry<bool> FavoritesEnabled;
        /// <summary>
        /// Plain KeyCode, so mouse buttons such as Mouse2 are allowed as well as keyboard keys.
        /// </summary>
        public static ConfigEntry<KeyCode> FavoriteKey;
        public static ConfigEntry<float> FavoriteRange;
        public static ConfigEntry<bool> KeepWeaponsAtStation;
        public static ConfigEntry<bool> TooltipCompare;
        public static ConfigEntry<bool> DurabilityColors;

        // ---- 10 - Eigene Skills -------------------------------------------
        public static ConfigEntry<bool> ExploreEnabled;
        /// <summary>
        /// Reveal radius at skill 0 and at skill 100. Min is limited to 50–500 and Max to 50–1000,
        /// so Max can be set below Min.
        /// </summary>
        public static ConfigEntry<float> ExploreRadiusMin;
        public static ConfigEntry<float> ExploreRadiusMax;
        public static ConfigEntry<float> ExploreXp;
        public static ConfigEntry<bool> SailEnabled;
        /// <summary>
        /// Percent speed bonus at skill 100, limited to 0–200.
        /// </summary>
        public static ConfigEntry<float> SailBonus;
        public static ConfigEntry<float> SailXp;
        public static ConfigEntry<bool> TameSkillEnabled;
        /// <summary>
        /// Damage reduction percent at skill 100, limited to 0–90. The range stops before 100.
        /// </summary>
        public static ConfigEntry<float> TameProtect;
        public static ConfigEntry<float> TameDamage;
        public static ConfigEntry<float> TameXp;

        /// <summary>
        /// Section names used by both Bind and Migrate. Migrate also reads old keys under these
        /// same names, for example TrophySection and RadarSection, so renaming a constant changes
        /// where those old values are looked up.
        /// </summary>
        internal const string ExploreSection = "10 - Eigene Skills";
        internal const string ExtraSlotsSection = "19 - Extra-Slots";
        internal const string RadarSection = "20 - Radar";
        internal const string SyncSection = "21 - Server-Sync";
        internal const string HelpersSection = "22 - Inventar-Hilfen";
        internal const string TrophySection = "23 - Trophäen";
        internal const string DeathSection = "24 - Tod";
        internal const string SerpentSection = "25 - Seeschlangen";
        internal const string AchievementSection = "26 - Steam-Erfolge";

        // ---- 23 - Trophäen ------------------------------------------------
        public static ConfigEntry<bool> TrophyEnabled;
        /// <summary>
        /// A string, not a number, so it can hold either "Vanilla" or a percentage. Reading code
        /// must handle both forms.
        /// </summary>
        public static ConfigEntry<string> TrophyFactor;

        // ---- 24 - Tod -----------------------------------------------------
        public static ConfigEntry<bool> DeathEnabled;
        /// <summary>
        /// Multiplier on skill loss at death, limited to 0–5. 0 removes the loss, and values above
        /// 1 increase it.
        /// </summary>
        public static ConfigEntry<float> DeathSkillLoss;
        public static ConfigEntry<bool> DeathKeepEquipped;
        public static ConfigEntry<bool> DeathKeepHotbar;
        public static ConfigEntry<bool> DeathKeepFood;
        public static ConfigEntry<bool> DeathKeepInventory;

        // ---- 25 - Seeschlangen --------------------------------------------
        public static ConfigEntry<bool> SerpentEnabled;
        public static ConfigEntry<float> SerpentChance;
        /// <summary>
        /// Int limited to 0–10. According to its text, 0 leaves the game's own maximum unchanged
        /// rather than allowing no serpents.
        /// </summary>
        public static ConfigEntry<int> SerpentMax;
        public static ConfigEntry<bool> SerpentDay;
        public static ConfigEntry<bool> SerpentAnyWeather;

        // ---- 26 - Steam-Erfolge -------------------------------------------
        public static ConfigEntry<bool> AchievementsEnabled;
        public static ConfigEntry<bool> AchievementsSync;
        public static ConfigEntry<bool> AchievementsClearItems;

        // ---- 27 - Schnellzugriff Server -----------------------------------
        internal const string QuickSection = "27 - Schnellzugriff Server";
        public static ConfigEntry<bool> QuickEnabled;
        /// <summary>
        /// Address, name and password are plain strings with empty defaults. An empty address means
        /// no menu button, according to the QuickAddress text.
        /// </summary>
        public static ConfigEntry<string> QuickAddress;
        public static ConfigEntry<string> QuickName;
        public static ConfigEntry<string> QuickPassword;

        // ---- 00 - Sprache / Language -------------------------------------
        public static ConfigEntry<string> Language;
        /// <summary>
        /// The Language entry is bound under this section first in Bind, before all other sections.
        /// </summary>
        internal const string LanguageSection = "00 - Sprache / Language";

        /// <summary>
        /// Returns the XP factor bound for skill t, or 1 when SkillXp has no entry for it. That
        /// covers None and All, which Bind skips, and every skill before Bind has run, since the
        /// dictionary starts empty.
        /// </summary>
        internal static float SkillFactor(Skills.SkillType t) => SkillXp.TryGetValue(t, out var c) ? c.Value : 1f;

        // description with optional vanilla value / acceptable range
        static ConfigDescription D(string text, string vanilla, AcceptableValueBase range = null)
        {
            // Unless L.De is true, both the text and the vanilla hint are passed through
            // CfgEntry's sibling CfgEnglish.Tr before use. Only descriptions go through this;
            // every section and key stays German, so the file's keys do not change with the
            // language.
            if (!L.De) { text = CfgEnglish.Tr(text); vanilla = CfgEnglish.Tr(vanilla); }
            // An empty or null vanilla gives the text alone. Otherwise a line is appended, so
            // D("Zeit für einen Barren.", "30 s") becomes "Zeit für einen Barren.\nVanilla: 30 s".
            // A null range means the entry has no limits.
            return new ConfigDescription(string.IsNullOrEmpty(vanilla) ? text : (text + "\nVanilla: " + vanilla), range);
        }
        /// <summary>
        /// Inclusive float range. BepInEx clamps values set on the entry into it, so F(1f, 600f)
        /// turns a stored 0 into 1.
        /// </summary>
        static AcceptableValueRange<float> F(float min, float max) => new AcceptableValueRange<float>(min, max);
        /// <summary>
        /// Inclusive int range, applied the same way as F.
        /// </summary>
        static AcceptableValueRange<int> I(int min, int max) => new AcceptableValueRange<int>(min, max);

        /// <summary>
        /// Creates every config entry and stores it in its field. BepInEx's Bind returns the
        /// existing entry when the same section and key are bound again, and it loads a saved value
        /// when the file has one. Changing a section string or key text therefore orphans the
        /// stored value, unless Migrate has a rule for it.
        /// </summary>
        public static void Bind(ConfigFile c)
        {
            // Uses a fixed two-language description instead of D, so this text is the same
            // whatever the language. A value outside L.Options is replaced with the list's first
            // item by AcceptableValueList.
            Language = c.Bind(LanguageSection, "Sprache / Language", "Auto", new ConfigDescription(
                "Sprache der Mod-Texte im Spiel und der Beschreibungen hier. Auto = wie Valheim eingestellt ist " +
                "(Deutsch, sonst Englisch). Beschreibungen ändern sich nach einem Neustart." +
                "\nLanguage of the mod's texts in game and of these descriptions. Auto = same as Valheim's language " +
                "(German, otherwise English). Descriptions change after a restart." +
                "\nVanilla: –",
                new AcceptableValueList<string>(L.Options)));

            // ---- 01 - Zähmen ------------------------------------------------
            string tS = "01 - Zähmen";
            // Many sections reuse the key "Aktiv". These keys stay distinct because a BepInEx
            // ConfigDefinition is made of both section and key.
            TamingEnabled = c.Bind(tS, "Aktiv", true, D("Alle Einstellungen dieses Abschnitts ein/aus.", "aus"));
            TamingTime = c.Bind(tS, "Zähmdauer (Sekunden)", 5f, D("Wie lange das Zähmen eines gefütterten Tieres dauert.", "1800 s = 30 Min (Wolf, Eber)", F(1f, 10000f)));
            GrowTime = c.Bind(tS, "Jungtier: Wachstumszeit (Sekunden)", 900f, D("Wie lange ein Jungtier zum Erwachsenwerden braucht. 900 = 15 Min.", "3000 s = 50 Min", F(10f, 20000f)));
            OffspringStarChance = c.Bind(tS, "Jungtier: Chance auf +1 Stern (%)", 100, D("Wahrscheinlichkeit, dass ein Jungtier einen Stern mehr hat als die Mutter.", "0 % (gleicher Stern wie die Mutter)", I(0, 100)));
            OffspringMaxLevel = c.Bind(tS, "Jungtier: Max. Level", 6, D("Höchstes Level für Nachwuchs. 1 = kein Stern, 2 = 1 Stern, 3 = 2 Sterne …", "wie die Mutter", I(1, 20)));
            // The text quotes two feedings and a 30 s pregnancy. Those are the numbers given to
            // LovePoints and PregnancyDuration below, so changing one leaves the other out of
            // step.
            MaxCreatures = c.Bind(tS, "Max. Tiere pro Gehege", 18, D("Ab so vielen Tieren in der Nähe gibt es keinen Nachwuchs mehr. (Fest: 2× füttern für Nachwuchs, 30 s Trächtigkeit.)", "4", I(1, 100)));
            AllTamesCommandable = c.Bind(tS, "Befehle: Alle Tiere befehlbar", true, D("Auch Eber, Loxe usw. können folgen und bleiben.", "nur Wolf und Asksvin"));
            // The 30 m in the text matches the value given to CommandRange.
            FollowAllKey = c.Bind(tS, "Befehle: Taste Alle folgen", new KeyboardShortcut(KeyCode.F, KeyCode.LeftAlt), D("Alle gezähmten Tiere im Umkreis von 30 m folgen dir.", "–"));
            StayAllKey = c.Bind(tS, "Befehle: Taste Alle bleiben", new KeyboardShortcut(KeyCode.G, KeyCode.LeftAlt), D("Alle Tiere, die dir folgen, bleiben stehen.", "–"));
            // The 40 m in the text matches LostTameDistance, and automatic teleporting matches
            // AutoTeleportLostTames.
            TeleportTamesKey = c.Bind(tS, "Befehle: Taste Tiere herholen", new KeyboardShortcut(KeyCode.H, KeyCode.LeftAlt), D("Alle Tiere, die dir folgen, werden zu dir teleportiert. Ab 40 m Abstand passiert das auch von selbst.", "–"));
            TamesThroughPortals = c.Bind(tS, "Begleiter: Folgen durch Portale", true, D("Tiere, die dir folgen, reisen mit durchs Portal.", "aus"));
            ProtectTames = c.Bind(tS, "Schutz: Tiere vor dem Tod schützen", true, D("Gezähmte Tiere sterben nicht durch Monster oder Umwelt, sondern werden gerettet. Durch Spieler (z.B. Schlachtmesser) sterben sie weiterhin.", "aus"));
            // Empty text: D then produces only "\nVanilla: –".
            ProtectHealPercent = c.Bind(tS, "Schutz: Gerettet mit Leben (%)", 25f, D("", "–", F(1f, 100f)));
            TamesEatFromChests = c.Bind(tS, "Futter: Zahme Tiere fressen aus Kisten", true, D("Hungrige gezähmte Tiere nehmen ihr Futter aus Kisten in der Nähe.", "aus"));
            WildEatFromChests = c.Bind(tS, "Futter: Wilde Tiere fressen aus Kisten", true, D("Auch beim Zähmen: wilde Tiere fressen aus Kisten in der Nähe.", "aus"));
            FeedChestRange = c.Bind(tS, "Futter: Kisten-Reichweite (Meter)", 10f, D("", "–", F(1f, 50f)));

            // ---- 02 - Pflanzen ----------------------------------------------
            string pS = "02 - Pflanzen";
            PlantsEnabled = c.Bind(pS, "Aktiv", true, D("Alle Einstellungen dieses Abschnitts ein/aus.", "aus"));
            PlantAnyBiome = c.Bind(pS, "In jedem Biom pflanzen", true, D("Alle Pflanzen, Setzlinge und Bäume wachsen in jedem Biom.", "nur im passenden Biom"));
            // Default 67 minutes. A saved value of 0 is accepted because the range starts at 0.
            PlantGrowMinutes = c.Bind(pS, "Wachstumszeit (Minuten)", 67f, D("So viele Minuten braucht jede Pflanze und jeder Setzling bis zur Ernte (für alle gleich). Normal sind etwa 67 Minuten (im Spiel je nach Pflanze 50–83). Es zählt die Zeit, in der du spielst. Beispiel: 10 = 10 Minuten.", "je nach Pflanze ca. 50–83 Minuten", F(0f, 10000f)));
            BushesEnabled = c.Bind(pS, "Büsche/Pilze: Mit Kultivator pflanzen", true, D("Himbeer-, Blaubeer-, Moltebeerbüsche, Pilze und Disteln erscheinen im Kultivator (ohne Raster, ganz nah aneinander). Sie wachsen nach dem Ernten wieder nach. Änderung erst nach Neustart.", "nicht pflanzbar"));
            BushCost = c.Bind(pS, "Büsche/Pilze: Kosten (Stück)", 5, D("So viele Beeren/Pilze kostet ein Busch bzw. Pilz. Änderung erst nach Neustart.", "–", I(1, 100)));
            BushRegrowMinutes = c.Bind(pS, "Büsche/Pilze: Nachwachsen (Minuten)", 300f, D("So viele Minuten dauert es, bis Büsche, Pilze und Disteln aus der Liste nach dem Ernten wieder erntbar sind. Normal sind 300 Minuten (5 Stunden, wie Himbeer- und Blaubeerbüsche im Spiel). Es zählt die Zeit, in der du spielst (Schlafen spult vor). Beispiel: 60 = eine Stunde. Wirkt nach Neu-Einloggen.", "Büsche 300, Pilze/Disteln wachsen gar nicht nach", F(0f, 10000f)));
            // Bind checks this value right after binding it, so a file still holding
            // BushDefaultOld is upgraded before any other code reads the list.
            BushItems = c.Bind(pS, "Büsche/Pilze: Liste", BushDefault, D("Interne Item-Namen, durch Komma getrennt. Zu jedem wird der passende Busch/Pilz gesucht. Was der Kultivator schon kann (Jotunnpuffs, Magierkappe), wird automatisch übersprungen. Welche gefunden wurden, steht im LogOutput.log.", "–"));
            // Die frühere Standardliste wird auf die neue gehoben: sonst käme eine
            // neue Pflanze nur bei einer Neuinstallation dazu.
            if (BushItems.Value == BushDefaultOld) BushItems.Value = BushDefault;
            // GridWidth and GridLength hold the grid size. They are Stored values, not entries in
            // this file.
            GridEnabled = c.Bind(pS, "Raster: Aktiv", true, D("Der Kultivator setzt Pflanzen und Setzlinge im Raster (Vorschau zeigt alle Plätze). Größe im Spiel mit Strg + Pfeiltasten ändern – sie wird gemerkt. Abstand automatisch so eng, wie die Pflanze wachsen kann.", "aus (eine Pflanze pro Klick)"));
            GridLines = c.Bind(pS, "Raster: Linien anzeigen", true, D("Zeigt das Raster als Linien auf dem Boden. Grün = wird gepflanzt, rot = nicht genug Samen, grau = Platz belegt oder Boden nicht bearbeitet.", "keine Linien"));
            GridSeedInfo = c.Bind(pS, "Raster: Samen-Anzeige", true, D("Zeigt unten im Bild, wie viele Samen du hast und wie viele das Raster braucht. Pflanzen, für die es nicht reicht, leuchten rot.", "keine Anzeige"));
            // Both wheel modifiers are KeyCode entries, so the value "None" is also a valid
            // KeyCode.
            GridWheelWidthKey = c.Bind(pS, "Raster: Mausrad Breite mit", KeyCode.LeftControl, D("Diese Taste halten und am Mausrad drehen = Raster breiter/schmaler (statt die Pflanze zu drehen). None = aus.", "–"));
            GridWheelLengthKey = c.Bind(pS, "Raster: Mausrad Länge mit", KeyCode.LeftAlt, D("Diese Taste halten und am Mausrad drehen = Raster länger/kürzer (statt die Pflanze zu drehen). None = aus.", "–"));
            // KeyboardShortcut takes the main key first and modifiers after it. This default is
            // therefore RightArrow while LeftControl is held.
            GridWiderKey = c.Bind(pS, "Raster: Taste breiter", new KeyboardShortcut(KeyCode.RightArrow, KeyCode.LeftControl), D("", "–"));
            GridNarrowerKey = c.Bind(pS, "Raster: Taste schmaler", new KeyboardShortcut(KeyCode.LeftArrow, KeyCode.LeftControl), D("", "–"));
            GridLongerKey = c.Bind(pS, "Raster: Taste länger", new KeyboardShortcut(KeyCode.UpArrow, KeyCode.LeftControl), D("", "–"));
            GridShorterKey = c.Bind(pS, "Raster: Taste kürzer", new KeyboardShortcut(KeyCode.DownArrow, KeyCode.LeftControl), D("", "–"));

            // ---- 03 - Material aus Kisten -----------------------------------
            string mS = "03 - Material aus Kisten";
            // The master switch for this section is the only entry here without a range.
            CfcEnabled = c.Bind(mS, "Aktiv", true, D("Beim Craften, Bauen und Kaufen wird Material aus Kisten in der Nähe genommen.", "aus"));
            CfcRange = c.Bind(mS, "Reichweite (Meter)", 50f, D("Aus Kisten in diesem Umkreis wird Material genommen.", "–", F(1f, 300f)));
            // Default false. Migrate may overwrite it from the two older per-vehicle keys.
            CfcIgnoreVehicles = c.Bind(mS, "Schiffe und Karren ignorieren", false, D("true = Kisten auf Schiffen und Karren werden nicht benutzt.", "–"));

            // ---- 04 - Spieler -----------------------------------------------
            string spS = "04 - Spieler";
            // The text notes the change applies after logging in again.
            PlayerEnabled = c.Bind(spS, "Aktiv", true, D("Alle Einstellungen dieses Abschnitts ein/aus (wirkt nach Neu-Einloggen).", "aus"));
            CarryWeight = c.Bind(spS, "Tragkraft", 1800f, D("Tragkraft ohne Gürtel. Der Megingjord-Bonus kommt obendrauf.", "300", F(50f, 100000f)));
            // Sits in section 04 although the field is grouped with the extra slots. Migrate has
            // no rule for it.
            InvExtraRows = c.Bind(spS, "Inventar: Zusätzliche Reihen", 0, D("So viele Reihen bekommt das Inventar zusätzlich (je 8 Plätze). Beim Händler gekaufte Reihen kommen obendrauf, höchstens 9 Reihen insgesamt. Wirkt sofort. Achtung: Stellst du den Wert wieder kleiner, fallen Items aus den weggefallenen Reihen auf den Boden.", "0 (4 Reihen)", I(0, 5)));
            BuildDistance = c.Bind(spS, "Baudistanz (Meter)", 50f, D("Wie weit entfernt du bauen kannst.", "5 m", F(1f, 200f)));
            InteractDistance = c.Bind(spS, "Interaktionsdistanz (Meter)", 10f, D("Wie weit entfernt du Dinge benutzen kannst (E).", "5 m", F(1f, 200f)));
            AutoPickupRange = c.Bind(spS, "Auto-Aufsammeln (Meter)", 30f, D("Reichweite zum automatischen Aufsammeln.", "2 m", F(0f, 100f)));

            // ---- 05 - Items --------------------------------------------------
            string itS = "05 - Items";
            ItemsEnabled = c.Bind(itS, "Aktiv", true, D("Stapel und Gewicht ein/aus.", "aus"));
            // Example from its text: factor 20 turns a 50-stack into 1000.
            StackMultiplier = c.Bind(itS, "Stapelgrößen-Faktor", 20f, D("Stapelbare Items: maximale Stapelgröße mal diesen Faktor (Holz 50 → 1000).", "1", F(1f, 1000f)));
            // Limited to 0–10. 0 is allowed, which makes items weightless.
            WeightMultiplier = c.Bind(itS, "Gewichts-Faktor", 0.5f, D("Gewicht aller Items mal diesen Faktor. 0.5 = halbes Gewicht, 0 = schwerelos. Kommazahlen mit PUNKT schreiben (0.5, nicht 0,5).", "1", F(0f, 10f)));
            NoMovementPenalty = c.Bind(itS, "Keine Bewegungsstrafe", true, D("Rüstung, Schilde und Waffen machen dich nicht langsamer (wirkt nach Neu-Einloggen).", "schwere Ausrüstung bremst"));
            FloatingItems = c.Bind(itS, "Items schwimmen", true, D("Fallengelassene Items schwimmen auf dem Wasser (außer denen in der Liste).", "viele Items gehen unter"));
            // The default lists ores, metals and other heavy materials by prefab name, separated
            // by commas.
            NoFloatItems = c.Bind(itS, "Items, die NICHT schwimmen", "Obsidian,BlackMetalScrap,IronScrap,CopperOre,TinOre,SilverOre,FlametalOre,BlackMetal,Iron,Copper,Tin,Silver,Flametal,Crystal,Chitin,SurtlingCore,Eitr,Softtissue,Tar,StoneBlock,SharpeningStone,DragonEgg", D("Prefab-Namen, mit Komma getrennt.", "–"));

            // ---- 06 - Verarbeitung ------------------------------------------
            string vS = "06 - Verarbeitung";
            ProcessingEnabled = c.Bind(vS, "Aktiv", true, D("Alle Einstellungen dieses Abschnitts ein/aus.", "aus"));

            // Chests are used after the inventory. The range for these chests is FillChestRange,
            // separate from CfcRange and FeedChestRange.
            FillFromChests = c.Bind(vS, "Befüllen: Auch aus Kisten", true, D("Material und Brennstoff werden auch aus Kisten in der Nähe genommen (erst Inventar, dann Kisten).", "nur Inventar"));
            FillChestRange = c.Bind(vS, "Befüllen: Kisten-Reichweite (Meter)", 20f, D("", "–", F(1f, 100f)));
            FillOnlyWood = c.Bind(vS, "Befüllen: Nur normales Holz", true, D("Stationen, die Holz nehmen (z.B. Meiler), bekommen nur normales Holz – kein Feinholz, Kernholz usw. Ist es leer, kommt die Meldung \"Normales Holz leer\".", "nimmt jedes passende Holz"));
            // Only meaningful together with FillOnlyWood, as its text says. The two are separate
            // entries, so code reading them has to check both.
            FillOtherWood = c.Bind(vS, "Befüllen: Anderes Holz wenn normales leer", false, D("true = ist das normale Holz leer, wird mit Feinholz, Kernholz usw. weiter aufgefüllt. Nur wirksam, wenn \"Nur normales Holz\" an ist.", "nimmt jedes passende Holz"));
            // A KeyCode, not a shortcut: holding it while interacting fills up to the maximum.
            FillMaxKey = c.Bind(vS, "Befüllen: Taste halten für Max. Füllung", KeyCode.LeftShift, D("Diese Taste halten und E drücken = bis zur Max. Füllmenge auffüllen (Material oder Brennstoff, je nachdem wo du hinschaust). LeftShift = Shift links (über Strg links).", "eins pro Druck"));
            SpinningWheelNoRoof = c.Bind(vS, "Spinnrad: Ohne Dach", true, D("Das Spinnrad arbeitet auch ohne Dach.", "braucht ein Dach"));
            // Percent of the refinery's normal area damage, limited to 0–100. Default 0.
            EitrDamagePercent = c.Bind(vS, "Eitr-Raffinerie: Umgebungsschaden (%)", 0f, D("Schaden, den die Eitr-Raffinerie in ihrer Umgebung macht. 0 = kein Schaden, 100 = normal.", "100", F(0f, 100f)));

            // Seconds per bar, default 5 against vanilla 30, which makes one bar six times faster.
            SecSmelter = c.Bind(vS, "Schmelzofen: Sekunden pro Barren", 5f, D("Zeit für einen Barren.", "30 s", F(1f, 600f)));
            // Factor on vanilla capacity. With 10, the 10 ore and 20 coal from the text become 100
            // and 200. Migrate derives this from the old "Schmelzofen: Max. Erz" key by dividing
            // by 10.
            CapSmelter = c.Bind(vS, "Schmelzofen: Kapazitäts-Faktor", 10f, D("So viel passt auf einmal rein: Vanilla-Menge mal diesen Faktor (Erz und Kohle).", "1 (10 Erz, 20 Kohle)", F(1f, 50f)));
            SecBlastFurnace = c.Bind(vS, "Hochofen: Sekunden pro Barren", 5f, D("Zeit für einen Barren.", "30 s", F(1f, 600f)));
            CapBlastFurnace = c.Bind(vS, "Hochofen: Kapazitäts-Faktor", 10f, D("So viel passt auf einmal rein: Vanilla-Menge mal diesen Faktor (Erz und Kohle).", "1 (10 Erz, 20 Kohle)", F(1f, 50f)));
            SecKiln = c.Bind(vS, "Köhlerei: Sekunden pro Kohle", 3f, D("Zeit für eine Kohle.", "15 s", F(1f, 600f)));
            // Factor on the vanilla 25 wood. The default 8 gives 200. Migrate's divisor for this
            // entry is the same 25.
            CapKiln = c.Bind(vS, "Köhlerei: Kapazitäts-Faktor", 8f, D("So viel passt auf einmal rein: Vanilla-Menge mal diesen Faktor (Holz).", "1 (25 Holz)", F(1f, 50f)));
            SecSpinningWheel = c.Bind(vS, "Spinnrad: Sekunden pro Garn", 5f, D("Zeit für ein Leinengarn.", "30 s", F(1f, 600f)));
            CapSpinningWheel = c.Bind(vS, "Spinnrad: Kapazitäts-Faktor", 4f, D("So viel passt auf einmal rein: Vanilla-Menge mal diesen Faktor (Flachs).", "1 (40 Flachs)", F(1f, 50f)));
            SecWindmill = c.Bind(vS, "Windmühle: Sekunden pro Mehl", 5f, D("Zeit für ein Gerstenmehl bei vollem Wind.", "10 s", F(1f, 600f)));
            // Factor on 50 barley. Migrate uses 50 as its divisor too, so an old maximum of 200
            // becomes 4.
            CapWindmill = c.Bind(vS, "Windmühle: Kapazitäts-Faktor", 4f, D("So viel passt auf einmal rein: Vanilla-Menge mal diesen Faktor (Gerste).", "1 (50 Gerste)", F(1f, 50f)));
            WindmillIgnoreWind = c.Bind(vS, "Windmühle: Ohne Wind", true, D("Läuft immer mit voller Leistung.", "braucht Wind"));
            SecEitrRefinery = c.Bind(vS, "Eitr-Raffinerie: Sekunden pro Eitr", 5f, D("Zeit für ein veredeltes Eitr.", "40 s", F(1f, 600f)));
            CapEitrRefinery = c.Bind(vS, "Eitr-Raffinerie: Kapazitäts-Faktor", 4f, D("So viel passt auf einmal rein: Vanilla-Menge mal diesen Faktor (Weichgewebe und Saft).", "1 (20 Weichgewebe, 20 Saft)", F(1f, 50f)));
            // Fermenter and beehive use plain seconds with a wider limit of 1–10000 and have no
            // capacity factor.
            FermenterSeconds = c.Bind(vS, "Gärbottich: Sekunden pro Durchgang", 600f, D("Gärdauer, bis Met fertig ist.", "2400 s = 40 Min", F(1f, 10000f)));
            BeehiveSeconds = c.Bind(vS, "Bienenstock: Sekunden pro Honig", 300f, D("Zeit für einen Honig.", "1200 s = 20 Min", F(1f, 10000f)));
            // Fallback speed for stations without their own Sec entry. 6 means six times as fast.
            SmelterSpeed = c.Bind(vS, "Andere Stationen: Tempo-Faktor", 6f, D("Für Stationen ohne eigenen Regler (z.B. aus anderen Mods). 6 = sechsmal so schnell.", "1", F(0.1f, 100f)));
            // Fallback capacity factor, limited to 1–50 like the per-station factors.
            SmelterCapacity = c.Bind(vS, "Andere Stationen: Kapazitäts-Faktor", 4f, D("Für Stationen ohne eigenen Kapazitäts-Faktor (z.B. aus anderen Mods): Vanilla-Menge mal diesen Faktor.", "1", F(1f, 50f)));

            // ---- 07 - Feuer ------------------------------------------------
            string feS = "07 - Feuer";
            FireCampfire = c.Bind(feS, "Lagerfeuer ohne Brennstoff", true, D("Lagerfeuer, eisernes Lagerfeuer und Freudenfeuer brennen ewig.", "brauchen Holz"));
            FireBraziers = c.Bind(feS, "Kohlebecken ohne Brennstoff", true, D("Stand- und Deckenkohlebecken brennen ewig.", "brauchen Kohle"));
            FireOther = c.Bind(feS, "Andere Feuer ohne Brennstoff", true, D("Feuerstelle (Herd), alle Fackeln, Badezuber, Steinofen und alle übrigen Feuer (auch aus anderen Mods) brauchen keinen Brennstoff.", "brauchen Brennstoff"));
            NoSmoke = c.Bind(feS, "Kein Rauch", true, D("Feuer erzeugen keinen Rauch.", "Rauch"));

            // ---- 08 - Bauen ------------------------------------------------
            string bS = "08 - Bauen";
            // Master switch for decay, workbench range and roof settings.
            BuildingEnabled = c.Bind(bS, "Aktiv", true, D("Verfall, Werkbank-Reichweite und Dach ein/aus.", "aus"));
            NoWeatherDamage = c.Bind(bS, "Kein Wetterschaden", true, D("Holz verrottet nicht im Regen.", "Regen beschädigt Holz"));
            NoWaterDamage = c.Bind(bS, "Kein Wasserschaden", true, D("Bauteile im Wasser nehmen keinen Schaden.", "Wasser beschädigt"));
            // Workbench radius in metres, limited to 5–300, default 100 against vanilla 20.
            WorkbenchRange = c.Bind(bS, "Werkbank-Reichweite (Meter)", 100f, D("Bauradius von Werkbank, Schmiede usw.", "20 m", F(5f, 300f)));
            NoRoofRequired = c.Bind(bS, "Werkbank braucht kein Dach", true, D("Craften auch ohne Dach.", "Dach nötig"));
            AutoRepairItems = c.Bind(bS, "Reparatur: Ausrüstung automatisch", true, D("Beim Benutzen einer Werkbank/Schmiede wird deine ganze Ausrüstung repariert.", "einzeln reparieren"));
            AreaRepair = c.Bind(bS, "Reparatur: Gebäude automatisch", true, D("Beim Benutzen einer Werkbank/Schmiede werden beschädigte Bauteile im Umkreis repariert.", "einzeln mit dem Hammer"));
            // Repair radius in metres, limited to 5–300. The text field is empty, so only the
            // vanilla line is shown.
            AreaRepairRadius = c.Bind(bS, "Reparatur: Gebäude-Radius (Meter)", 100f, D("", "–", F(5f, 300f)));
            BuildInDungeons = c.Bind(bS, "Bauen in Dungeons", true, D("Auch in Dungeons, Krypten und an Orten mit Bauverbot bauen.", "verboten"));
            PortalTerrainProtection = c.Bind(bS, "Portal: Boden schützen", true, D("Hacke, Spitzhacke usw. verändern den Boden um Portale nicht.", "aus"));
            // The ten seconds in the text match WreckSeconds.
            DeconstructVehicles = c.Bind(bS, "Karren und Schiffe mit Hammer abbauen", true, D("Vorher leer räumen! Das Wrack verschwindet nach 10 Sekunden.", "nicht möglich"));

            // ---- 09 - Skills ------------------------------------------------
            string skS = "09 - Skills";
            // Only this master switch is bound explicitly. The per-skill factors come from the
            // loop below.
            SkillsEnabled = c.Bind(skS, "Aktiv", true, D("Skill-Einstellungen ein/aus.", "aus"));
            // Iterates every value of Skills.SkillType, so new skill types get an entry
            // automatically.
            foreach (Skills.SkillType t in Enum.GetValues(typeof(Skills.SkillType)))
            {
                // None and All get no entry, so SkillFactor returns 1 for them.
                if (t == Skills.SkillType.None || t == Skills.SkillType.All) continue;
                // Skips a skill already in SkillXp. A second Bind call, or an enum value listed
                // twice by GetValues, therefore adds nothing.
                if (SkillXp.ContainsKey(t)) continue;
                // German display name from SkillNames. A skill missing there uses its enum name,
                // so a skill named Foo gets the key "XP-Faktor: Foo".
                string name = SkillNames.TryGetValue(t, out string n) ? n : t.ToString();
                // Default factor 2, limited to 0.1–100. Migrate can overwrite all of these at once
                // from the old single "Skill-XP-Faktor" key.
                SkillXp[t] = c.Bind(skS, "XP-Faktor: " + name, 2f, D("So viel schneller steigt dieser Skill. 2 = doppelt, 1 = normal. Kommazahlen mit PUNKT.", "1", F(0.1f, 100f)));
            }

            // ---- 11 - Komfort -----------------------------------------------
            string comS = "11 - Komfort";
            // Master switch for the timers. The individual timer switches are bound in section 17.
            HoverTimers = c.Bind(comS, "Timer beim Drüberschauen", true, D("Hauptschalter für alle Timer. Einzelne Timer im Abschnitt 16 - Timer.", "keine Timer"));
            NoMist = c.Bind(comS, "Kein Nebel in den Nebellanden", true, D("Schaltet den dichten Nebel in den Nebellanden ab.", "Nebel"));

            CookGroups = c.Bind(comS, "Anzeige: Kochrezepte in Gruppen", true, D("An Stationen mit Essen (Kessel, Zubereitungstisch, Metkessel, auch aus anderen Mods) stehen die Rezepte in aufklappbaren Gruppen: Gesundheit, Ausdauer, Eitr, Tränke und Met, Zutaten und Sonstiges. Überschrift anklicken = auf/zu.", "eine lange Liste"));
            CookSortButtons = c.Bind(comS, "Anzeige: Kochrezepte Sortier-Knöpfe", true, D("Drei Tränke oben rechts im Herstellmenü sortieren das Essen nach Gesundheit, Ausdauer oder Eitr (höchster Wert zuerst). Nochmal klicken = normale Reihenfolge.", "keine Sortierung"));
            CookAtCauldron = c.Bind(comS, "Anzeige: Kochrezepte am Kessel", true, D("Gruppen und Sortier-Knöpfe am Kessel.", "aus"));
            CookAtPrepTable = c.Bind(comS, "Anzeige: Kochrezepte am Zubereitungstisch", true, D("Gruppen und Sortier-Knöpfe am Zubereitungstisch (Nebellande).", "aus"));
            CookAtMeadCauldron = c.Bind(comS, "Anzeige: Kochrezepte am Metkessel", true, D("Gruppen und Sortier-Knöpfe am Metkessel (Moorhexe).", "aus"));
            CookAtOther = c.Bind(comS, "Anzeige: Kochrezepte an anderen Stationen", true, D("Gruppen und Sortier-Knöpfe an allen übrigen Stationen, die Essen oder Getränke herstellen (z.B. aus anderen Mods).", "aus"));
            CraftAmountField = c.Bind(comS, "Anzeige: Herstellen Anzahl-Feld", true, D("An Herstellstationen über dem Herstellen-Knopf: [−] [Anzahl] [+] [Max]. So viele Stück werden auf einmal hergestellt (Material wird für alle zusammen geprüft). Shift + Klick auf −/+ = 10er-Schritte, Klick auf die Zahl = zurück auf 1. Nicht beim Aufwerten.", "1 Stück, mit Shift 5"));
            CraftShowCounts = c.Bind(comS, "Anzeige: Herstellen wie oft möglich", true, D("Hinter jedem Rezept steht, wie oft du es mit deinem Material herstellen kannst (×5), auch mit Material aus Kisten in der Nähe.", "keine Anzeige"));
            // According to its text, the pause needs the mod on the server as well.
            PauseWhenAllInMenu = c.Bind(comS, "Pause: Wenn alle im Menü sind", true, D("Mehrspieler: Haben alle Spieler das Esc-Menü offen, hält das Spiel an (auch Tageszeit, Gegner, Öfen). Sobald einer das Menü schließt oder jemand neu dazukommt, geht es weiter. Der Mod muss dafür auch auf dem Server sein.", "nur im Einzelspieler Pause"));

            GearGroups = c.Bind(comS, "Anzeige: Ausrüstung in Gruppen", true, D("An Werkbank, Schmiede usw. stehen die Rezepte in aufklappbaren Gruppen: Schwerter, Äxte, Keulen, Messer, Speere, Stangenwaffen, Faustwaffen, Bögen und Armbrüste, Stäbe, Schilde, Turmschilde, Rüstung, Werkzeuge, Munition, Sonstiges. Überschrift anklicken = auf/zu.", "eine lange Liste"));
            GearSortButtons = c.Bind(comS, "Anzeige: Ausrüstung Sortier-Knöpfe", true, D("Schwert, Brustpanzer und Schild oben rechts im Herstellmenü sortieren nach Schaden (alle Kampf-Schadensarten zusammen, ohne Holzfällen und Abbau), Rüstung oder Blocken – höchster Wert zuerst, jeweils für die Stufe, die du herstellst. Nochmal klicken = normale Reihenfolge.", "keine Sortierung"));
            GearAtWorkbench = c.Bind(comS, "Anzeige: Ausrüstung an der Werkbank", true, D("Gruppen und Sortier-Knöpfe an der Werkbank.", "aus"));
            GearAtForge = c.Bind(comS, "Anzeige: Ausrüstung an der Schmiede", true, D("Gruppen und Sortier-Knöpfe an der Schmiede.", "aus"));
            GearAtBlackForge = c.Bind(comS, "Anzeige: Ausrüstung an der Schwarzmetall-Schmiede", true, D("Gruppen und Sortier-Knöpfe an der Schwarzmetall-Schmiede.", "aus"));
            GearAtMageTable = c.Bind(comS, "Anzeige: Ausrüstung am Galdrtisch", true, D("Gruppen und Sortier-Knöpfe am Galdrtisch.", "aus"));
            GearAtArtisan = c.Bind(comS, "Anzeige: Ausrüstung am Handwerkstisch", true, D("Gruppen und Sortier-Knöpfe am Handwerkstisch.", "aus"));
            GearAtOther = c.Bind(comS, "Anzeige: Ausrüstung an anderen Stationen", true, D("Gruppen und Sortier-Knöpfe an allen übrigen Stationen, die Waffen, Rüstung oder Werkzeuge herstellen (z.B. aus anderen Mods).", "aus"));

            // The 2 s delay and 5 m distance in the text match AutoCloseDelay and
            // AutoCloseDistance.
            AutoCloseDoors = c.Bind(comS, "Türen: Schließen automatisch", true, D("Türen gehen 2 Sekunden, nachdem niemand mehr in der Nähe (5 m) ist, von selbst zu.", "bleiben offen"));
            BallistaIgnorePlayers = c.Bind(comS, "Ballisten ignorieren Spieler", true, D("", "können Spieler treffen"));
            BallistaIgnoreTames = c.Bind(comS, "Ballisten ignorieren gezähmte Tiere", true, D("", "schießen auf zahme Tiere"));
            KeepEquipmentSwimming = c.Bind(comS, "Ausrüstung beim Schwimmen behalten", true, D("Waffe und Schild werden beim Schwimmen nicht weggesteckt.", "werden weggesteckt"));

            // ---- 12 - Massenernte -------------------------------------------
            string hS = "12 - Massenernte";
            // Beehives are also included, matching HarvestBeehives below.
            HarvestEnabled = c.Bind(hS, "Aktiv", true, D("Beim Ernten werden gleiche Pflanzen in der Nähe mitgeerntet, Bienenstöcke ebenso.", "aus"));
            HarvestRadius = c.Bind(hS, "Radius (Meter)", 6f, D("", "–", F(1f, 30f)));
            // Int limited to 1–500, default 100.
            HarvestMax = c.Bind(hS, "Max. Pflanzen auf einmal", 100, D("", "–", I(1, 500)));
            HarvestSameType = c.Bind(hS, "Nur gleiche Sorte", true, D("true = nur dieselbe Pflanze (z.B. nur Karotten).", "–"));

            // ---- 13 - Kisten ------------------------------------------------
            string kS = "13 - Kisten";
            // Switch for using the per-chest size entries bound just below.
            BiggerChests = c.Bind(kS, "Größe: Aktiv", true, D("Kistengrößen unten verwenden.", "aus"));
            // Each row of Chests holds: prefab name, used as the key in ChestSizeEntries; the
            // label, used in the config key; the default; and the vanilla text. For example,
            // "piece_chest_wood" becomes the key "Größe: Holzkiste" with default "5x2". Migrate
            // finds these entries by prefab name.
            foreach (string[] ch in Chests)
                ChestSizeEntries[ch[0]] = c.Bind(kS, "Größe: " + ch[1], ch[2], D("Breite x Höhe, z.B. 5x2. NICHT kleiner machen als bisher, sonst können Items verloren gehen!", ch[3]));
            ChestTagKey = c.Bind(kS, "Schild: Taste Beschriften", new KeyboardShortcut(KeyCode.K), D("Auf eine Kiste schauen und drücken, um einen Namen einzugeben. Der Name steht als Schild auf der Kiste.", "–"));
            ChestSideKey = c.Bind(kS, "Schild: Taste Seite wechseln", new KeyboardShortcut(KeyCode.L), D("Auf die Kiste schauen und drücken: Das Schild wandert zur nächsten Seite (vorne, rechts, hinten, links).", "–"));
            ChestIconKey = c.Bind(kS, "Schild: Taste Bild setzen", new KeyboardShortcut(KeyCode.G), D("In der offenen Kiste auf ein Item zeigen und drücken: Sein Bild erscheint auf dem Schild. Nochmal drücken entfernt es.", "–"));
            // AcceptableValueList restricts the value to ChestSign.ColorNames.
            ChestTextColor = c.Bind(kS, "Schild: Textfarbe", "Hellgelb", D("Farbe der Schrift auf der Kiste (Auswahlliste).", "–", new AcceptableValueList<string>(ChestSign.ColorNames)));
            QuickStackEnabled = c.Bind(kS, "Stapeln: Quick Stack und Sortieren", true, D("Schnell verstauen und sortieren per Taste.", "aus"));
            // Plain P without a modifier by default. SortKey uses O and DeleteKey uses Delete.
            QuickStackKey = c.Bind(kS, "Stapeln: Taste Quick Stack", new KeyboardShortcut(KeyCode.P), D("Legt alle Items in Kisten in der Nähe, in denen schon dasselbe Item liegt.", "–"));
            QuickStackRange = c.Bind(kS, "Stapeln: Reichweite (Meter)", 10f, D("", "–", F(1f, 100f)));
            IgnoreHotbar = c.Bind(kS, "Stapeln: Hotbar nicht anfassen", true, D("Die oberste Inventarreihe (1–8) wird beim Verstauen und Sortieren ignoriert.", "–"));
            SortKey = c.Bind(kS, "Stapeln: Taste Sortieren", new KeyboardShortcut(KeyCode.O), D("Sortiert dein Inventar und die geöffnete Kiste (Stapel werden zusammengelegt).", "–"));
            // The text says equipped items are never deleted, which matches DeleteProtectEquipped.
            DeleteKey = c.Bind(kS, "Löschen: Taste", new KeyboardShortcut(KeyCode.Delete), D("Im Inventar: Item mit der Maus festhalten und Taste drücken = gelöscht. Ausgerüstetes wird nie gelöscht.", "–"));

            // ---- 14 - Werkbank-Erweiterungen --------------------------------
            string wS = "14 - Werkbank-Erweiterungen";
            // Applies after logging in again, per its text.
            ExtensionsEnabled = c.Bind(wS, "Aktiv", true, D("Kompaktere Werkbank-Erweiterungen (wirkt nach Neu-Einloggen).", "aus"));
            ExtensionDistance = c.Bind(wS, "Max. Abstand zur Werkbank (Meter)", 5f, D("Wie weit eine Erweiterung (Hackklotz, Gerbgestell usw.) entfernt stehen darf.", "5 m", F(1f, 50f)));
            // Minimum spacing limited to 0–10. 0 allows extensions to stand directly next to each
            // other.
            ExtensionSpacing = c.Bind(wS, "Min. Abstand zwischen Erweiterungen (Meter)", 0f, D("0 = Erweiterungen dürfen direkt nebeneinander stehen.", "ca. 1 m", F(0f, 10f)));

            // ---- 15 - Portale -----------------------------------------------
            string poS = "15 - Portale";
            // The 30-character name limit in the text matches PortalNameLength.
            PortalsEnabled = c.Bind(poS, "Aktiv", true, D("E am Portal öffnet ein Fenster: Name (bis 30 Zeichen), Ziel (alle Portale der Welt) und Standard-Portal. Der Mod muss dafür auch auf dem Server installiert sein.", "nur Name"));

            // ---- 16 - Smarte Kisten -----------------------------------------
            string smS = "16 - Smarte Kisten";
            // The brief red highlight in the text matches SmartHighlight, SmartHighlightColor and
            // SmartHighlightSeconds.
            SmartEnabled = c.Bind(smS, "Aktiv", true, D("Legst du ein Item in eine Kiste, in der es noch nicht liegt, wandert es in eine Kiste in der Nähe, die es schon hat (oder die gleiche Gruppe, z.B. Holz zu Holz). Die Ziel-Kiste leuchtet kurz rot auf.", "aus"));
            SmartRange = c.Bind(smS, "Reichweite (Meter)", 30f, D("", "–", F(1f, 100f)));
            SmartGroups = c.Bind(smS, "Gruppen benutzen", true, D("Holz zu Holz, Metall zu Metall usw. (Liste unten).", "–"));
            SmartAutoGroups = c.Bind(smS, "Gruppen automatisch", true, D("Automatisch gruppiert: fertige Gerichte, Tränke/Met, Trophäen, Munition, Fische, Rüstung und Waffen (auch Schilde, Bögen, Fackeln), Schmuck, Hilfsmittel und Werkzeuge (Gürtel, Wünschelrute, Irrlicht, Schmuckstücke, Hammer, Hacke, Kultivator, Spitzhacken, Angel). Dazu kommen alle pflanzbaren Samen zu \"Samen\" und ungekochte Zwischenprodukte (Teig, ungebackene Pasteten …) zu \"Zutaten\", auch wenn sie nicht in der Liste stehen.", "–"));
            // The default string is built by concatenation, one group per line. Each group ends
            // with ';' except the last.
            SmartGroupList = c.Bind(smS, "Gruppen-Liste", "Holz:Wood,FineWood,RoundLog,ElderBark,YggdrasilWood,Blackwood;" +
                "Metall:CopperOre,TinOre,IronScrap,IronOre,SilverOre,BlackMetalScrap,FlametalOre,FlametalOreNew,CopperScrap,BronzeScrap,Copper,Tin,Bronze,Iron,Silver,BlackMetal,Flametal,FlametalNew,BronzeNails,IronNails;" +
                "Steine:Stone,Flint,Obsidian,Grausten,BlackMarble,Coal;" +
                "Leder:LeatherScraps,DeerHide,TrollHide,WolfPelt,LoxPelt,ScaleHide,AskHide,BjornHide,CelestialFeather;" +
                "Fleisch:RawMeat,DeerMeat,NeckTail,WolfMeat,LoxMeat,SerpentMeat,HareMeat,ChickenMeat,BugMeat,AsksvinMeat,VoltureMeat,BoneMawSerpentMeat,BjornMeat;" +
                "Samen:CarrotSeeds,TurnipSeeds,OnionSeeds,Acorn,BeechSeeds,BirchSeeds,FirCone,PineCone,VineberrySeeds,Flax;" +
                "Zutaten:Honey,Raspberry,Blueberries,Cloudberry,Mushroom,MushroomYellow,MushroomBlue,MushroomJotunPuffs,MushroomMagecap,MushroomSmokePuff,Carrot,Turnip,Onion,Barley,BarleyFlour,BreadDough,Dandelion,Thistle,ChickenEgg,Fiddleheadfern,Vineberry,RoyalJelly,Sap;" +
                "Monsterteile:BoneFragments,Resin,Feathers,Guck,Bloodbag,Ooze,Entrails,Chitin,WolfFang,Crystal,FreezeGland,Needle,SurtlingCore,GreydwarfEye", D("Format: Gruppenname:Prefab1,Prefab2;Gruppenname2:… (Prefab-Namen wie im Spawn-Befehl)", "–"));
            // Holding this shortcut while storing bypasses the redirect.
            SmartBypassKey = c.Bind(smS, "Taste halten zum normalen Ablegen", new KeyboardShortcut(KeyCode.LeftAlt), D("Hältst du diese Taste beim Einlagern, bleibt das Item in der offenen Kiste.", "–"));

            // ---- 17 - Timer ---------------------------------------------------
            string tiS = "17 - Timer";
            // The timer switches have no master switch of their own in this section. HoverTimers
            // in section 11 is the one that covers them all.
            TimerPlants = c.Bind(tiS, "Pflanzen", true, D("Restzeit bei Pflanzen und Setzlingen.", "keine Anzeige"));
            TimerFermenter = c.Bind(tiS, "Gärbottich", true, D("Restzeit beim Gären.", "keine Anzeige"));
            TimerBeehive = c.Bind(tiS, "Bienenstock", true, D("Zeit bis zum nächsten Honig.", "keine Anzeige"));
            TimerTames = c.Bind(tiS, "Tiere", true, D("Zähmen, Liebe, Trächtigkeit, Erwachsenwerden.", "nur Zähm-Prozent"));

            // ---- 18 - Tag, Nacht und Uhr --------------------------------------
            string nS = "18 - Tag, Nacht und Uhr";
            // Hiding the clock while the inventory, a chest or the map is open matches
            // ClockHideInInventory.
            ClockEnabled = c.Bind(nS, "Anzeige: Uhr", true, D("Zeigt oben in der Mitte eine Uhr (ausgeblendet, solange Inventar, Kiste oder Karte offen ist).", "keine Uhr"));
            // Real minutes from morning to evening, limited to 1–600. Migrate fills this and
            // NightMinutes from old seconds keys.
            DayMinutes = c.Bind(nS, "Tag/Nacht: Tag (Minuten)", 42f, D("Echte Minuten vom Morgen bis zum Abend. Muss auf dem Server gleich sein (Server-Sync erledigt das).", "ca. 21 Min", F(1f, 600f)));
            NightMinutes = c.Bind(nS, "Tag/Nacht: Nacht (Minuten)", 9f, D("Echte Minuten vom Abend bis zum Morgen.", "ca. 9 Min", F(1f, 600f)));
            ClockShowDay = c.Bind(nS, "Uhr: Tag-Nummer", true, D("Zeigt den aktuellen Tag (z.B. Tag 42).", "–"));
            ClockShowGameTime = c.Bind(nS, "Uhr: Spielzeit", true, D("Valheim-Uhrzeit (z.B. 14:30).", "–"));
            ClockShowRealTime = c.Bind(nS, "Uhr: Echte Uhrzeit", true, D("Uhrzeit deines PCs.", "–"));
            ClockRealTime24h = c.Bind(nS, "Uhr: 24-Stunden-Format", true, D("false = 12-Stunden-Format (AM/PM).", "–"));

            // ---- 19 - Extra-Slots ---------------------------------------------
            string esS = ExtraSlotsSection;
            // The slot switches take effect after logging in again, per their texts.
            ArmorSlotsEnabled = c.Bind(esS, "Rüstungsslots: Aktiv", true, D("4 Slots neben dem Inventar: Helm, Brust, Beine, Umhang. Angelegte Rüstung belegt dann keinen Inventarplatz mehr. Wirkt nach Neu-Einloggen.", "keine Rüstungsslots"));
            FoodSlotsEnabled = c.Bind(esS, "Essensslots: Aktiv", true, D("3 Essensslots neben dem Inventar, Essen per Taste. Wirkt nach Neu-Einloggen.", "keine Essensslots"));
            ShieldSlotEnabled = c.Bind(esS, "Schild-Slot: Aktiv", true, D("Ein Slot unter dem Essen für einen Schild. Nimmst du eine Einhandwaffe, wird dieser Schild automatisch angelegt (wenn die linke Hand frei ist). Bei Zweihandwaffen und Bögen legt Valheim ihn ab, er bleibt im Slot. Legst du einen anderen Schild an, kommt der in den Slot. Wirkt nach Neu-Einloggen.", "kein Schild-Slot, Schild von Hand anlegen"));
            UtilitySlotsEnabled = c.Bind(esS, "Hilfsmittel- und Schmuckslot: Aktiv", true, D("2 Slots in der mittleren Spalte: Wünschelrute ODER Irrlicht (normales Hilfsmittel) und Schmuck (Trinket). Angelegtes belegt keinen Inventarplatz. Wirkt nach Neu-Einloggen.", "keine Slots"));
            BeltSlotEnabled = c.Bind(esS, "Gürtel-Slot: Aktiv", true, D("Eigener Slot für den Gürtel (Megingiard). Er wirkt dort ZUSÄTZLICH zu Wünschelrute oder Irrlicht – im normalen Spiel geht nur eins davon. Wirkt nach Neu-Einloggen.", "Gürtel teilt sich den Platz mit Wünschelrute/Irrlicht"));
            KeySlotEnabled = c.Bind(esS, "Schlüssel-Slot: Aktiv", true, D("Ein Slot unter dem Schmuck für Schlüssel (z.B. Krypta-Schlüssel aus dem Sumpf). Türen öffnen sich wie gewohnt, der Schlüssel belegt aber keinen Inventarplatz. Aufgehobene Schlüssel wandern von selbst hinein. Erkennt alle Schlüssel, die eine Tür braucht – auch aus anderen Mods. Wirkt nach Neu-Einloggen.", "kein Schlüssel-Slot"));
            FoodKey1 = c.Bind(esS, "Essensslots: Taste 1", new KeyboardShortcut(KeyCode.Y, KeyCode.LeftControl), D("Isst das Essen aus dem ersten Essensslot.", "–"));
            FoodKey2 = c.Bind(esS, "Essensslots: Taste 2", new KeyboardShortcut(KeyCode.X, KeyCode.LeftControl), D("Isst das Essen aus dem zweiten Essensslot.", "–"));
            FoodKey3 = c.Bind(esS, "Essensslots: Taste 3", new KeyboardShortcut(KeyCode.C, KeyCode.LeftControl), D("Isst das Essen aus dem dritten Essensslot.", "–"));
            ExtraSlotsLabels = c.Bind(esS, "Beschriftung anzeigen", true, D("Tastenkürzel über den Essensslots, Namen in leeren Rüstungsslots.", "–"));
            // The text's Alt+1 to Alt+8 relies on Hotbar2Modifier keeping its default LeftAlt.
            Hotbar2Enabled = c.Bind(esS, "Zweite Schnellleiste: Aktiv", true, D("Zweite Schnellleiste mit 8 eigenen Slots: im Inventarfenster unter den Extra-Slots, auf dem Bildschirm unter der normalen Leiste. Benutzen mit Alt+1 bis Alt+8. Wirkt nach Neu-Einloggen.", "nur eine Schnellleiste"));
            // Opacity, limited to 0.1–1.
            Hotbar2Opacity = c.Bind(esS, "Zweite Schnellleiste: Deckkraft", 1f, D("Wie durchsichtig die zweite Leiste auf dem Bildschirm ist. 1 = so wie die normale Schnellleiste, kleiner = durchsichtiger.", "–", F(0.1f, 1f)));
            SlotsAfterDeath = c.Bind(esS, "Nach dem Tod: zurück in die Slots", true, D("Holst du deinen Grabstein ab, kommen Essen, zweite Schnellleiste, Rüstung, Schild, Schmuck und Schlüssel wieder in ihre Slots statt ins normale Inventar. Rüstung wird dabei wieder angelegt.", "alles landet im normalen Inventar"));
            // Bound after the labels and opacity entries, although the field is declared with the
            // other slot fields.
            Hotbar2Modifier = c.Bind(esS, "Zweite Schnellleiste: Taste", KeyCode.LeftAlt, D("Diese Taste halten und 1-8 drücken = Item aus der zweiten Schnellleiste benutzen.", "–"));

            // ---- 20 - Radar ----------------------------------------------------
            string raS = RadarSection;
            // The remaining radar choices are the Stored fields RadarItems and the following ones,
            // which Bind does not put in this file.
            RadarEnabled = c.Bind(raS, "Aktiv", true, D("Fundstellen in Sichtweite erscheinen als Pins auf Minikarte und großer Karte (werden nicht gespeichert). Alles Weitere (Items, andere Orte, vergrabene Erze, große Symbole …) im Radar-Fenster einstellen.", "aus"));
            RadarKey = c.Bind(raS, "Taste Fenster", new KeyboardShortcut(KeyCode.F7), D("Öffnet das Radar-Fenster: dort auswählen, welche Items/Orte gepinnt werden.", "–"));
            RadarDungeons = c.Bind(raS, "Dungeons", true, D("Dungeon-Eingänge pinnen (Grabkammern, Trollhöhlen, Krypten, Frosthöhlen …).", "–"));
            RadarShowLabels = c.Bind(raS, "Namen anzeigen", true, D("Namen neben den Pins.", "–"));

            // ---- 21 - Server-Sync ----------------------------------------------
            string syS = SyncSection;
            // According to its text, keys, clock, extra slots, radar and inventory helpers are not
            // sent.
            SyncSend = c.Bind(syS, "Server: Konfig an Spieler senden", true, D("Gilt auf dem Server bzw. beim Host: Alle Spieler bekommen beim Einloggen diese Werte. Tasten, Uhr, Extra-Slots, Radar und Inventar-Hilfen werden nicht übertragen.", "–"));
            SyncReceive = c.Bind(syS, "Spieler: Werte vom Server übernehmen", true, D("Gilt beim Spieler: Werte vom Server ersetzen während der Sitzung die eigenen. Deine Datei wird nicht verändert.", "–"));

            // ---- 22 - Inventar-Hilfen ------------------------------------------
            string fhS = HelpersSection;
            // Favorites refill from chests within FavoriteRange.
            FavoritesEnabled = c.Bind(fhS, "Favoriten: Aktiv", true, D("Im Inventar mit Mausrad-Klick auf ein Item: Es wird Favorit mit der Menge, die gerade im Stapel liegt (gelber Rahmen). Verbrauchst du davon etwas (Essen, Bauen, Herstellen, Pfeile …), wird aus Kisten in der Nähe wieder auf diese Menge aufgefüllt. Nochmal Mausrad-Klick = kein Favorit mehr. Aufgefüllt wird, sobald das Inventar zu ist.", "keine Favoriten"));
            // Default Mouse2, a mouse button stored as a KeyCode.
            FavoriteKey = c.Bind(fhS, "Favoriten: Taste", KeyCode.Mouse2, D("Taste bzw. Maustaste zum Markieren (Mouse2 = Mausrad-Klick). Maus über das Item im Inventar halten und drücken.", "–"));
            // Radius in metres, limited to 5–300.
            FavoriteRange = c.Bind(fhS, "Favoriten: Reichweite (Meter)", 50f, D("Aus Kisten in diesem Umkreis wird aufgefüllt (keine privaten Kisten anderer, keine Grabsteine, keine gerade geöffneten Kisten).", "–", F(5f, 300f)));

            TooltipCompare = c.Bind(fhS, "Vergleich: Aktiv", true, D("Beim Draufzeigen auf Waffe, Schild oder Rüstung (auch an der Werkbank) steht unten der Vergleich zu dem, was du gerade anhast: Schaden, Blocken oder Rüstung, grün = besser, rot = schlechter.", "kein Vergleich"));
            KeepWeaponsAtStation = c.Bind(fhS, "Stationen: Waffen in der Hand behalten", true, D("An Werkbank, Schmiede, Kessel usw. steckt Valheim Waffe und Schild weg. Mit true bleiben sie in der Hand.", "Waffen werden weggesteckt"));
            DurabilityColors = c.Bind(fhS, "Haltbarkeit: Farbige Leiste", true, D("Die Haltbarkeits-Leiste unter Waffen, Werkzeugen und Rüstung (Inventar und Schnellleiste) färbt sich von Grün (neu) über Gelb bis Rot (fast kaputt).", "Leiste immer gleiche Farbe"));

            // ---- 10 - Eigene Skills --------------------------------------------
            string ezS = ExploreSection;
            // The "Erkunden" entries were once in their own section "22 - Erkunden" without the
            // prefix. Migrate copies them over by explicit key.
            ExploreEnabled = c.Bind(ezS, "Erkunden: Aktiv", true, D("Eigener Skill „Erkunden“: Je mehr Karte du neu aufdeckst, desto höher steigt er – und desto weiter um dich herum wird die Karte aufgedeckt.", "fester Radius 100 m, kein Skill"));
            ExploreRadiusMin = c.Bind(ezS, "Erkunden: Radius bei Skill 0 (Meter)", 100f, D("So weit wird die Karte am Anfang aufgedeckt.", "100", F(50f, 500f)));
            // The radius grows evenly between the two values according to the text: with 100 and
            // 300, skill 50 gives 200 m.
            ExploreRadiusMax = c.Bind(ezS, "Erkunden: Radius bei Skill 100 (Meter)", 300f, D("So weit wird die Karte bei Skill 100 aufgedeckt. Dazwischen wächst der Radius gleichmäßig mit dem Skill.", "100", F(50f, 1000f)));
            ExploreXp = c.Bind(ezS, "Erkunden: XP-Faktor", 1f, D("Wie schnell der Skill steigt. 1 = etwa 20 Stunden neues Land erkunden bis Skill 100, 2 = doppelt so schnell.", "–", F(0.1f, 20f)));
            SailEnabled = c.Bind(ezS, "Segeln: Aktiv", true, D("Eigener Skill „Segeln“: steigt, solange du am Steuer stehst und das Schiff fährt. Mit dem Skill wird das Schiff schneller (Segel und Rudern).", "kein Skill"));
            // Bonus at skill 100 with even growth. The default 50 gives 25 % at skill 50.
            SailBonus = c.Bind(ezS, "Segeln: Tempo-Bonus bei Skill 100 (%)", 50f, D("So viel schneller ist das Schiff bei Skill 100. Dazwischen gleichmäßig.", "0", F(0f, 200f)));
            SailXp = c.Bind(ezS, "Segeln: XP-Faktor", 1f, D("Wie schnell der Skill steigt. 1 = etwa 20 Stunden Fahrt bis Skill 100.", "–", F(0.1f, 20f)));
            TameSkillEnabled = c.Bind(ezS, "Zähmen: Aktiv", true, D("Eigener Skill „Zähmen“: steigt beim Zähmen, Füttern und Verlieben deiner Tiere (in deiner Nähe). Zahme Tiere in deiner Nähe (50 m) nehmen weniger Schaden und machen mehr Schaden.", "kein Skill"));
            // Limited to 0–90, while TameDamage allows 0–200.
            TameProtect = c.Bind(ezS, "Zähmen: Weniger Schaden für Tiere bei Skill 100 (%)", 30f, D("So viel weniger Schaden nehmen zahme Tiere bei Skill 100.", "0", F(0f, 90f)));
            TameDamage = c.Bind(ezS, "Zähmen: Mehr Schaden durch Tiere bei Skill 100 (%)", 30f, D("So viel mehr Schaden machen zahme Tiere bei Skill 100.", "0", F(0f, 200f)));
            TameXp = c.Bind(ezS, "Zähmen: XP-Faktor", 1f, D("Wie schnell der Skill steigt.", "–", F(0.1f, 20f)));

            // ---- 23 - Trophäen --------------------------------------------------
            string tro = TrophySection;
            // Master switch for the trophy section.
            TrophyEnabled = c.Bind(tro, "Aktiv", true, D("Alle Einstellungen dieses Abschnitts ein/aus.", "aus"));
            // The default is the word "Vanilla". Migrate only writes a number here when the old
            // minimum chance was above 0.
            TrophyFactor = c.Bind(tro, "Trophäen: Drop-Chance (%)", "Vanilla", D("Wahrscheinlichkeit in Prozent, dass ein Monster oder Tier seine Trophäe fallen lässt. Vanilla oder eine Zahl von 0 bis 100.", "Vanilla (je nach Monster, z.B. Greyling 10 %, Troll 50 %)"));

            // ---- 24 - Tod ---------------------------------------------------
            string tod = DeathSection;
            // Master switch for the death section.
            DeathEnabled = c.Bind(tod, "Aktiv", true, D("Alle Einstellungen dieses Abschnitts ein/aus.", "aus"));
            // Limited to 0–5. 0.5 halves the normal loss.
            DeathSkillLoss = c.Bind(tod, "Skill-Verlust: Faktor", 1f, D("Wie viel Skill du beim Tod verlierst, mal diesen Faktor. 0 = kein Verlust, 0.5 = halb so viel, 1 = normal. Kommazahlen mit PUNKT.", "1", F(0f, 5f)));
            DeathKeepEquipped = c.Bind(tod, "Behalten: Angelegte Ausrüstung", true, D("Angelegte Waffen, Rüstung, Umhang, Gürtel usw. bleiben beim Tod an dir. Der Rest kommt wie gewohnt in den Grabstein.", "alles in den Grabstein"));
            DeathKeepHotbar = c.Bind(tod, "Behalten: Schnellleiste", false, D("Die oberste Inventarreihe (Tasten 1–8) und die 2. Schnellleiste bleiben beim Tod in deinem Inventar.", "kommt in den Grabstein"));
            DeathKeepFood = c.Bind(tod, "Behalten: Essen", false, D("Gegessenes Essen wirkt nach dem Tod weiter (Lebenspunkte und Ausdauer bleiben), und das Essen in den Essensslots bleibt bei dir.", "Essen weg"));
            // Per its text, keeping the whole inventory means no tombstone at all.
            DeathKeepInventory = c.Bind(tod, "Behalten: Ganzes Inventar", false, D("Das ganze Inventar bleibt beim Tod bei dir, auch alle Extra-Slots. Es gibt keinen Grabstein.", "alles in den Grabstein"));

            // ---- 25 - Seeschlangen --------------------------------------------
            string sea = SerpentSection;
            // Master switch for the serpent section.
            SerpentEnabled = c.Bind(sea, "Aktiv", true, D("Alle Einstellungen dieses Abschnitts ein/aus.", "aus"));
            // Percent per spawn attempt, limited to 0–100. Migrate derives it from either of two
            // older keys.
            SerpentChance = c.Bind(sea, "Seeschlangen: Chance (%)", 5f, D("So wahrscheinlich erscheint im Ozean eine Seeschlange, wenn das Spiel es versucht (nachts oder bei Sturm). 0 = nie, 5 = normal, 100 = jedes Mal. Gilt nach dem nächsten Einloggen.", "5", F(0f, 100f)));
            // 0 leaves the game's limit unchanged.
            SerpentMax = c.Bind(sea, "Seeschlangen: Max. Anzahl", 0, D("So viele Seeschlangen dürfen gleichzeitig in deiner Nähe sein. 0 = nicht ändern. Gilt nach dem nächsten Einloggen.", "1", I(0, 10)));
            SerpentDay = c.Bind(sea, "Seeschlangen: Tagsüber", false, D("Seeschlangen erscheinen auch tagsüber, nicht nur nachts. Gilt nach dem nächsten Einloggen.", "nur nachts"));
            SerpentAnyWeather = c.Bind(sea, "Seeschlangen: Bei jedem Wetter", false, D("Seeschlangen erscheinen bei jedem Wetter, nicht nur bei Sturm. Zusammen mit „Tagsüber“ also immer. Gilt nach dem nächsten Einloggen.", "nachts oder bei Sturm"));

            // ---- 26 - Steam-Erfolge ---------------------------------------------
            string ach = AchievementSection;
            // Master switch for the achievement section.
            AchievementsEnabled = c.Bind(ach, "Aktiv", true, D("Steam-Erfolge gibt es auch mit Mods und nach Cheats (Konsole, devcommands, Weltmodifikatoren). Valheim sperrt sie sonst, sobald ein Mod geladen ist.", "mit Mods oder Cheats keine Erfolge"));
            AchievementsSync = c.Bind(ach, "Erfolge: Fortschritt nachholen", true, D("Beim Einloggen werden alle Erfolge freigeschaltet, deren Bedingungen du schon erfüllt hast (z.B. Bosse besiegt, Items gefunden), auch wenn sie damals gesperrt waren.", "aus"));
            AchievementsClearItems = c.Bind(ach, "Erfolge: Cheat-Markierung entfernen", true, D("Beim Einloggen wird bei allen Items im Inventar die Markierung „mit Cheats erhalten“ entfernt.", "Markierung bleibt"));

            // ---- 27 - Schnellzugriff Server -------------------------------------------------
            const string quick = QuickSection;
            // Applies only after the game restarts, per its text.
            QuickEnabled = c.Bind(quick, "Aktiv", true, D("Im Hauptmenü erscheint unter „Spiel starten“ ein Knopf „Server: …“. Klick → Charakter wählen → Start verbindet direkt mit dem Server. Ein Passwort fragt Valheim selbst ab. Gilt nach Neustart des Spiels.", "Server suchen oder IP eintippen"));
            // Empty by default. Per its text, an empty address shows no button.
            QuickAddress = c.Bind(quick, "Server: Adresse", "", D("Adresse mit Port, z.B. 123.45.67.89:2456 oder meinserver.de:2456. Leer = kein Knopf.", "–"));
            // Empty by default, in which case the address is shown on the button.
            QuickName = c.Bind(quick, "Server: Name", "", D("Name auf dem Knopf, z.B. Team Galreren. Leer = die Adresse wird angezeigt.", "–"));
            // Empty by default, in which case Valheim asks for the password as usual.
            QuickPassword = c.Bind(quick, "Server: Passwort", "", D("Freiwillig: Passwort des Servers. Dann wird es beim Verbinden über den Knopf automatisch eingegeben. Leer = Valheim fragt wie gewohnt. Achtung: steht als lesbarer Text in dieser Datei, also die Datei nicht weitergeben.", "Passwort jedes Mal eintippen"));
        }

        // =====================================================================
        // UMZIEHEN
        // Werte unter alten Schlüsseln und Abschnitten (`orphans`) werden an
        // ihren neuen Platz übernommen. Rückgabe: Zahl der übernommenen Werte.
        // =====================================================================
        internal static int Migrate(ConfigFile c, IDictionary orphans)
        {
            // With no orphaned values there is nothing to copy, and the count is 0.
            if (orphans == null || orphans.Count == 0) return 0;
            // Counts only successful Take calls. A target written twice counts twice, and a skill
            // factor copied into every SkillXp entry counts once per entry.
            int moved = 0;

            // Looks up an old value by section and key. It returns null when the pair is absent or
            // the stored object is not a string.
            string Old(string section, string key)
            {
                var def = new ConfigDefinition(section, key);
                // Contains and the indexer rely on ConfigDefinition comparing by section and key,
                // so a new instance finds an existing stored definition.
                return orphans.Contains(def) ? orphans[def] as string : null;
            }
            // Writes a serialized string into an entry, so BepInEx parses the value and applies
            // the entry's range to it.
            void Take(ConfigEntryBase entry, string value)
            {
                // A missing old value or an unbound entry is skipped silently. That is how absent
                // keys, and entries Bind never created, are ignored.
                if (entry == null || value == null) return;
                // An exception from SetSerializedValue is swallowed, and that value is not
                // counted.
                try { entry.SetSerializedValue(value); moved++; }
                catch { }
            }
            // Parses with the invariant culture, so "3.5" is read as 3.5 regardless of system
            // locale. A null string simply fails.
            bool Num(string s, out float v) => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v);

            // alte Max.-Menge in Stück -> Faktor zur Vanilla-Menge
            void Cap(ConfigEntry<float> target, string key, float vanilla)
            {
                // The old absolute amount becomes a factor, rounded to one decimal and clamped to
                // 1–50 like the Cap entries. With vanilla 10, an old 35 gives 3.5, an old 5 gives
                // 1, and an old 1000 gives 50. Missing or non-positive values are skipped.
                if (Num(Old("06 - Verarbeitung", key), out float old) && old > 0f)
                    Take(target, Mathf.Clamp((float)Math.Round(old / vanilla, 1), 1f, 50f).ToString(CultureInfo.InvariantCulture));
            }
            // alte Sekunden -> Minuten
            void FromSeconds(ConfigEntry<float> target, string section, string key)
            {
                // Seconds become minutes rounded to one decimal: 900 gives 15 and 4000 gives 66.7.
                // Values of 0 or below are skipped. The target's range still applies, so a very
                // small result for DayMinutes ends at its minimum of 1.
                if (Num(Old(section, key), out float old) && old > 0f)
                    Take(target, Math.Round(old / 60f, 1).ToString(CultureInfo.InvariantCulture));
            }
            void Serpent(string key, float div)
            {
                // Converts an old value to the chance 5 × old / div, capped at 100 and rounded to
                // one decimal. Unlike the other helpers, 0 is accepted. With div 1, a factor of 2
                // gives 10. With div 100, an old 40 gives 2.
                if (Num(Old(SerpentSection, key), out float old) && old >= 0f)
                    Take(SerpentChance, Math.Round(Math.Min(100f, 5f * old / div), 1).ToString(CultureInfo.InvariantCulture));
            }

            // Copies whole renamed sections. For every key bound under the new name, the value
            // under the same key in the old name is taken, so only keys Bind has created are
            // covered. Two old names, "22 - Skills" and "22 - Eigene Skills", both lead to "10 -
            // Eigene Skills", and where both hold a key, the later successful Take wins.
            foreach (KeyValuePair<string, string> pair in RenamedSections)
                foreach (ConfigDefinition def in c.Keys)
                    if (def.Section == pair.Value)
                        Take(c[def], Old(pair.Key, def.Key));

            // Renames inside a section: the clock switch's key changed, so the section copy above
            // cannot match it.
            Take(ClockEnabled, Old("18 - Tag, Nacht und Uhr", "Uhr: Anzeigen"));
            // The old explore section had unprefixed keys, and each is copied to its "Erkunden: …"
            // counterpart explicitly.
            Take(ExploreEnabled, Old("22 - Erkunden", "Aktiv"));
            Take(ExploreRadiusMin, Old("22 - Erkunden", "Radius bei Skill 0 (Meter)"));
            Take(ExploreRadiusMax, Old("22 - Erkunden", "Radius bei Skill 100 (Meter)"));
            Take(ExploreXp, Old("22 - Erkunden", "XP-Faktor"));

            // The two old vehicle switches are merged into one value.
            string ships = Old("03 - Material aus Kisten", "Schiffe ignorieren");
            string carts = Old("03 - Material aus Kisten", "Karren ignorieren");
            // The result is "true" when either old value is exactly "true". If only one exists,
            // its value decides: ships "false" with carts "true" gives "true".
            if (ships != null || carts != null)
                Take(CfcIgnoreVehicles, ships == "true" || carts == "true" ? "true" : "false");

            // One old factor for all skills is copied into every per-skill entry. It only reaches
            // the skills Bind has already put into SkillXp.
            string skillXp = Old("09 - Skills", "Skill-XP-Faktor");
            if (skillXp != null)
                foreach (ConfigEntry<float> entry in SkillXp.Values) Take(entry, skillXp);

            // Each divisor is the vanilla amount from the matching entry's description: 10 ore, 25
            // wood, 40 flax, 50 barley, 20 soft tissue.
            Cap(CapSmelter, "Schmelzofen: Max. Erz", 10f);
            Cap(CapBlastFurnace, "Hochofen: Max. Erz", 10f);
            Cap(CapKiln, "Köhlerei: Max. Holz", 25f);
            Cap(CapSpinningWheel, "Spinnrad: Max. Flachs", 40f);
            Cap(CapWindmill, "Windmühle: Max. Gerste", 50f);
            Cap(CapEitrRefinery, "Eitr-Raffinerie: Max. Weichgewebe", 20f);

            // Plant grow and bush regrow times are read from section 02, and day and night lengths
            // from section 18, each under its old seconds key.
            FromSeconds(PlantGrowMinutes, "02 - Pflanzen", "Wachstumszeit (Sekunden)");
            FromSeconds(BushRegrowMinutes, "02 - Pflanzen", "Büsche/Pilze: Nachwachsen (Sekunden)");
            FromSeconds(DayMinutes, "18 - Tag, Nacht und Uhr", "Tag/Nacht: Tag (Sekunden)");
            FromSeconds(NightMinutes, "18 - Tag, Nacht und Uhr", "Tag/Nacht: Nacht (Sekunden)");

            // Only a positive old minimum replaces "Vanilla". A value of 25 is written as "25" in
            // invariant format.
            if (Num(Old(TrophySection, "Trophäen: Mindest-Chance (%)"), out float trophy) && trophy > 0f)
                Take(TrophyFactor, trophy.ToString(CultureInfo.InvariantCulture));

            // Both old serpent keys feed SerpentChance. When both are present, the second call
            // runs later, and if it succeeds its result is the one kept.
            Serpent("Seeschlangen: Spawn-Chance-Faktor", 1f);
            // Divisor 100: an old 100 gives 5 and an old 50 gives 2.5.
            Serpent("Seeschlangen: Spawn-Chance (%)", 100f);

            // The old chest sizes were a single string, as in
            // "piece_chest_wood=6x3,piece_chest=8x4".
            string sizes = Old("12 - Kisten", "Größe: Kistengrößen");
            if (sizes != null)
            {
                // Splits on commas, so each item is one "prefab=size" pair.
                foreach (string item in sizes.Split(','))
                {
                    // Only items that split into exactly two parts are used. "a=b=c" or a bare
                    // name is skipped.
                    string[] parts = item.Split('=');
                    // Both parts are trimmed, so " piece_chest = 8x4" still matches. Prefab names
                    // not in ChestSizeEntries are ignored.
                    if (parts.Length == 2 && ChestSizeEntries.TryGetValue(parts[0].Trim(), out ConfigEntry<string> entry))
                        Take(entry, parts[1].Trim());
                }
            }

            // The grid size and radar choices are Stored values, not entries. They receive the raw
            // old string, which is null when the key is absent. These calls never change moved.
            GridWidth.MigrateFrom(Old("02 - Pflanzen", "Raster: Breite"));
            GridLength.MigrateFrom(Old("02 - Pflanzen", "Raster: Länge"));
            RadarItems.MigrateFrom(Old(RadarSection, "Items"));
            RadarOtherLocations.MigrateFrom(Old(RadarSection, "Andere Orte"));
            RadarOnlyDiscovered.MigrateFrom(Old(RadarSection, "Nur entdeckte Items"));
            RadarShowBuried.MigrateFrom(Old(RadarSection, "Vergrabene Erze"));
            RadarOnlyExplored.MigrateFrom(Old(RadarSection, "Nur erkundete Karte"));
            RadarLargeIcons.MigrateFrom(Old(RadarSection, "Große Symbole"));
            // The count covers Take calls only, excluding the MigrateFrom calls above.
            return moved;
        }

        /// <summary>
        /// These Fixed values are never bound to the ConfigFile here, so no line for them appears
        /// in the file. LovePoints and PregnancyDuration are the 2 feedings and 30 s quoted in the
        /// MaxCreatures text.
        /// </summary>
        public static readonly Fixed<int> LovePoints = new Fixed<int>(2);
        public static readonly Fixed<float> PregnancyDuration = new Fixed<float>(30f);
        /// <summary>
        /// CommandRange 30 matches the follow-all text, and LostTameDistance 40 matches the
        /// teleport text.
        /// </summary>
        public static readonly Fixed<float> CommandRange = new Fixed<float>(30f);
        public static readonly Fixed<bool> AutoTeleportLostTames = new Fixed<bool>(true);
        public static readonly Fixed<float> LostTameDistance = new Fixed<float>(40f);
        public static readonly Fixed<bool> CropsRequireCultivation = new Fixed<bool>(true);

        /// <summary>
        /// Stored values take a string key and a default. Their keys, "Raster.Breite" and
        /// "Raster.Laenge", differ from the old config keys "Raster: Breite" and "Raster: Länge"
        /// that Migrate passes to them.
        /// </summary>
        public static readonly Stored<int> GridWidth = new Stored<int>("Raster.Breite", 3);
        public static readonly Stored<int> GridLength = new Stored<int>("Raster.Laenge", 3);
        /// <summary>
        /// Fixed at 0. The GridEnabled text describes spacing as set automatically from the plant.
        /// </summary>
        public static readonly Fixed<float> GridSpacing = new Fixed<float>(0f);

        /// <summary>
        /// Fixed on, while the fill details are switched through the entries in section 06.
        /// </summary>
        public static readonly Fixed<bool> FillEnabled = new Fixed<bool>(true);
        public static readonly Fixed<float> PortalTerrainRadius = new Fixed<float>(4f);
        public static readonly Fixed<float> WreckSeconds = new Fixed<float>(10f);
        /// <summary>
        /// Filled by the skill loop in Bind, and read by SkillFactor and by Migrate's single-factor
        /// copy. It is empty before Bind runs.
        /// </summary>
        public static readonly Dictionary<Skills.SkillType, ConfigEntry<float>> SkillXp = new Dictionary<Skills.SkillType, ConfigEntry<float>>();
        public static readonly Fixed<float> AutoCloseDelay = new Fixed<float>(2f);
        public static readonly Fixed<float> AutoCloseDistance = new Fixed<float>(5f);
        public static readonly Fixed<bool> HarvestBeehives = new Fixed<bool>(true);

        /// <summary>
        /// Keyed by chest prefab name, the first column of Chests. It is filled in Bind and read by
        /// Migrate's chest-size step.
        /// </summary>
        public static readonly Dictionary<string, ConfigEntry<string>> ChestSizeEntries = new Dictionary<string, ConfigEntry<string>>();
        public static readonly Fixed<bool> ChestTagEnabled = new Fixed<bool>(true);
        public static readonly Fixed<bool> ChestSignEnabled = new Fixed<bool>(true);
        /// <summary>
        /// Default outline colour name for chest signs, fixed here.
        /// </summary>
        public static readonly Fixed<string> ChestOutlineColor = new Fixed<string>("Dunkelbraun");
        public static readonly Fixed<bool> DeleteEnabled = new Fixed<bool>(true);
        public static readonly Fixed<bool> DeleteProtectEquipped = new Fixed<bool>(true);

        /// <summary>
        /// The 30 matches the name length in the PortalsEnabled text, and the 15 m close distance
        /// appears only here.
        /// </summary>
        public static readonly Fixed<int> PortalNameLength = new Fixed<int>(30);
        public static readonly Fixed<float> PortalMenuCloseDistance = new Fixed<float>(15f);
        public static readonly Fixed<bool> PortalValheimStyle = new Fixed<bool>(true);

        public static readonly Fixed<bool> SmartHighlight = new Fixed<bool>(true);
        public static readonly Fixed<string> SmartHighlightColor = new Fixed<string>("Rot");
        public static readonly Fixed<float> SmartHighlightSeconds = new Fixed<float>(2f);

        /// <summary>
        /// Fixed switches for the day-night and clock features. The clock's visible options are the
        /// Clock… entries in section 18.
        /// </summary>
        public static readonly Fixed<bool> DayNightEnabled = new Fixed<bool>(true);
        public static readonly Fixed<bool> ClockHideInInventory = new Fixed<bool>(true);
        public static readonly Fixed<int> ClockFontSize = new Fixed<int>(22);
        public static readonly Fixed<string> ClockPosition = new Fixed<string>("Oben Mitte");
        /// <summary>
        /// KeyboardShortcut.Empty, meaning no key is assigned to toggle the clock.
        /// </summary>
        public static readonly Fixed<KeyboardShortcut> ClockToggleKey = new Fixed<KeyboardShortcut>(KeyboardShortcut.Empty);

        public static readonly Fixed<int> ExtraSlotsOffsetX = new Fixed<int>(80);
        public static readonly Fixed<int> ExtraSlotsOffsetY = new Fixed<int>(0);

        /// <summary>
        /// The radar choices made in the radar window, each under its own Stored key with a
        /// default. Migrate seeds them from the old keys in "20 - Radar".
        /// </summary>
        public static readonly Stored<string> RadarItems = new Stored<string>("Radar.Items", "");
        public static readonly Stored<bool> RadarOtherLocations = new Stored<bool>("Radar.AndereOrte", false);
        public static readonly Stored<bool> RadarOnlyDiscovered = new Stored<bool>("Radar.NurEntdeckte", true);
        public static readonly Stored<bool> RadarShowBuried = new Stored<bool>("Radar.Vergrabene", false);
        public static readonly Stored<bool> RadarOnlyExplored = new Stored<bool>("Radar.NurErkundet", false);
        public static readonly Stored<bool> RadarLargeIcons = new Stored<bool>("Radar.GrosseSymbole", false);
        /// <summary>
        /// RadarMaxDistance is fixed at 0, and RadarRefreshSeconds at 2 seconds.
        /// </summary>
        public static readonly Fixed<float> RadarMaxDistance = new Fixed<float>(0f);
        public static readonly Fixed<float> RadarRefreshSeconds = new Fixed<float>(2f);

        /// <summary>
        /// German names used only in the per-skill XP key, for example "XP-Faktor: Schwerter".
        /// Changing a name here changes the key and orphans the saved value, and no Migrate rule
        /// covers that.
        /// </summary>
        static readonly Dictionary<Skills.SkillType, string> SkillNames = new Dictionary<Skills.SkillType, string>
        {
            {Skills.SkillType.Swords, "Schwerter"}, {Skills.SkillType.Knives, "Messer"}, {Skills.SkillType.Clubs, "Keulen"},
            {Skills.SkillType.Polearms, "Stangenwaffen"}, {Skills.SkillType.Spears, "Speere"}, {Skills.SkillType.Blocking, "Blocken"},
            {Skills.SkillType.Axes, "Äxte"}, {Skills.SkillType.Bows, "Bögen"}, {Skills.SkillType.ElementalMagic, "Elementarmagie"},
            {Skills.SkillType.BloodMagic, "Blutmagie"}, {Skills.SkillType.Unarmed, "Faustkampf"}, {Skills.SkillType.Pickaxes, "Spitzhacken"},
            {Skills.SkillType.WoodCutting, "Holzfällen"}, {Skills.SkillType.Crossbows, "Armbrüste"}, {Skills.SkillType.Jump, "Springen"},
            {Skills.SkillType.Sneak, "Schleichen"}, {Skills.SkillType.Run, "Laufen"}, {Skills.SkillType.Swim, "Schwimmen"},
            {Skills.SkillType.Fishing, "Angeln"}, {Skills.SkillType.Cooking, "Kochen"}, {Skills.SkillType.Farming, "Landwirtschaft"},
            {Skills.SkillType.Crafting, "Handwerk"}, {Skills.SkillType.Dodge, "Ausweichen"}, {Skills.SkillType.Ride, "Reiten"}
        };

        /// <summary>
        /// Columns are prefab, label, default size and vanilla size in "width x height" form. The
        /// black metal chest defaults to 8x6 against 8x4, and the barrel to 3x3 against 3x2; the
        /// other chests keep their vanilla size.
        /// </summary>
        static readonly string[][] Chests = new string[][]
        {
            new[]{"piece_chest_wood","Holzkiste","5x2","5x2"},
            new[]{"piece_chest","Eisenkiste","6x4","6x4"},
            new[]{"piece_chest_private","Private Kiste","3x2","3x2"},
            new[]{"piece_chest_blackmetal","Schwarzmetallkiste","8x6","8x4"},
            new[]{"piece_chest_barrel","Fass","3x3","3x2"}
        };

        // alter Abschnittsname -> neuer Abschnittsname
        static readonly Dictionary<string, string> RenamedSections = new Dictionary<string, string>
        {
            {"10 - Komfort", "11 - Komfort"}, {"11 - Massenernte", "12 - Massenernte"}, {"12 - Kisten", "13 - Kisten"},
            {"13 - Werkbank-Erweiterungen", "14 - Werkbank-Erweiterungen"}, {"14 - Portale", "15 - Portale"},
            {"15 - Smarte Kisten", "16 - Smarte Kisten"}, {"16 - Timer", "17 - Timer"},
            {"17 - Tag, Nacht und Uhr", "18 - Tag, Nacht und Uhr"}, {"18 - Extra-Slots", "19 - Extra-Slots"},
            {"19 - Radar", "20 - Radar"}, {"20 - Server-Sync", "21 - Server-Sync"}, {"21 - Inventar-Hilfen", "22 - Inventar-Hilfen"},
            {"22 - Skills", "10 - Eigene Skills"}, {"22 - Eigene Skills", "10 - Eigene Skills"}, {"16 - Server-Sync", "21 - Server-Sync"}
        };
    }
}
