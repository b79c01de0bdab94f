/*
 * Regroups and reorders the crafting panel's recipe list when the local player works at a station
 * that maps to the food or the gear profile. Apply is the entry point: it removes the header rows
 * from the previous pass, chooses a profile through ProfileFor and Any, and puts each recipe pair
 * into a bucket through the profile's Classify. It can sort each bucket by Stat, then rewrites the
 * game's recipe list in place and moves the row elements, with clickable header rows between
 * groups. Header clicks and the sort bar's buttons change the profile's Open or SortMode and call
 * Refresh, which asks the game to run UpdateCraftingPanel again. The property lookups for the pair
 * type are cached by Apply and must be set before RecipeOf, DataOf, Classify or Stat run; Headers,
 * the Cooked map and each profile's bar are static state shared across calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace DranoTia
{
    // Groups and sorts the recipe list of crafting stations: one profile for food,
    // one for gear. Both profiles are built once and shared.
    internal static class CookingSort
    {
        /// <summary>
        /// Holds the settings and live state of one kind of station. The two instances sit in
        /// static fields, so Open and SortMode keep their values across panel rebuilds. Labels,
        /// Icons and Fallback are indexed by button j, whose sort mode is j + 1.
        /// </summary>
        private sealed class Profile
        {
            public string Name;                  // part of the bar object's name
            public string[] GroupNames;          // header label, indexed by group
            /// <summary>
            /// Must be as long as GroupNames, because Apply reads Open[i] for every i below
            /// GroupNames.Length.
            /// </summary>
            public bool[] Open;                  // expansion state per group
            /// <summary>
            /// Values 1 to 3 belong to buttons 0 to 2. Clicking the active button sets it back to
            /// 0, and each Stat delegate returns 0 for any other value.
            /// </summary>
            public int SortMode;                 // 0 = off, else a stat (see button caption order)

            public string[] Labels;              // hover text of the three sort buttons
            public string[] Icons;               // prefab names for the button sprites
            public Color[] Fallback;             // tint when the sprite cannot be built

            /// <summary>
            /// Indices returned here point into GroupNames. When grouping is on, Apply sends -1
            /// results to the last name, the catch-all group.
            /// </summary>
            public Func<object, int> Classify;   // group index for a recipe pair, -1 to skip
            public Func<object, float> Stat;     // sort key, depends on SortMode
            public Func<bool> GroupsOn;          // master toggle from the config
            public Func<bool> SortOn;            // button toggle from the config

            /// <summary>
            /// Bar, Images and BarLabels are created together in UpdateSortBar and reused
            /// afterwards. Images and BarLabels hold three entries, and a BarLabels entry stays
            /// null when its label could not be made.
            /// </summary>
            public GameObject Bar;               // the bar object, built on first use
            public Image[] Images;
            public GameObject[] BarLabels;
        }

        /// <summary>
        /// Header rows made by the latest Apply call; the next call destroys them before building
        /// new ones.
        /// </summary>
        private static readonly List<GameObject> Headers = new List<GameObject>();
        /// <summary>
        /// AccessTools finds the field whatever its visibility and gives null when it is absent;
        /// Apply checks for that null before reading.
        /// </summary>
        private static readonly FieldInfo AvailableField =
            AccessTools.Field(typeof(InventoryGui), "m_availableRecipes");
        private static readonly FieldInfo BaseSizeField =
            AccessTools.Field(typeof(InventoryGui), "m_recipeListBaseSize");
        /// <summary>
        /// Refresh invokes this with false to make the game rebuild the crafting panel.
        /// </summary>
        private static readonly MethodInfo UpdatePanel =
            AccessTools.Method(typeof(InventoryGui), "UpdateCraftingPanel", new[] { typeof(bool) });

        // pair is InventoryGui.RecipeDataPair, a struct holding Recipe and ItemData
        private static PropertyInfo _recipeProp, _dataProp, _elementProp;

        /// <summary>
        /// Returns null until Apply has looked up the Recipe property on the pair type, or when the
        /// value is not a Recipe.
        /// </summary>
        private static Recipe RecipeOf(object pair)
        {
            return _recipeProp == null ? null : _recipeProp.GetValue(pair, null) as Recipe;
        }

        /// <summary>
        /// Also depends on Apply's property lookup; CraftQuality takes this ItemData's quality as
        /// the level being upgraded from.
        /// </summary>
        private static ItemDrop.ItemData DataOf(object pair)
        {
            return _dataProp == null ? null : _dataProp.GetValue(pair, null) as ItemDrop.ItemData;
        }

        // raw item -> cooked item, taken from the station recipes
        private static readonly Dictionary<string, ItemDrop> Cooked = new Dictionary<string, ItemDrop>();

        /// <summary>
        /// Maps each raw item's prefab name to the item that a cooking station or fermenter turns
        /// it into. It fills once per session; if the scene is not ready, or no conversion is
        /// found, Count stays 0 and the next call scans again.
        /// </summary>
        private static void BuildCookedMap()
        {
            // A non-empty map doubles as the "already built" flag.
            if (Cooked.Count > 0 || ZNetScene.instance == null)
            {
                return;
            }
            foreach (GameObject go in ZNetScene.instance.m_prefabs)
            {
                if (go == null)
                {
                    continue;
                }
                CookingStation cs = go.GetComponent<CookingStation>();
                if (cs != null && cs.m_conversion != null)
                {
                    foreach (CookingStation.ItemConversion c in cs.m_conversion)
                    {
                        // When two stations convert the same raw item, the first one met in prefab
                        // order wins.
                        if (c != null && c.m_from != null && c.m_to != null && !Cooked.ContainsKey(c.m_from.name))
                        {
                            Cooked[c.m_from.name] = c.m_to;
                        }
                    }
                }
                Fermenter f = go.GetComponent<Fermenter>();
                if (f != null && f.m_conversion != null)
                {
                    foreach (Fermenter.ItemConversion c in f.m_conversion)
                    {
                        if (c != null && c.m_from != null && c.m_to != null && !Cooked.ContainsKey(c.m_from.name))
                        {
                            Cooked[c.m_from.name] = c.m_to;
                        }
                    }
                }
            }
        }

        // Food shared data, following the cooking conversion chain to the cooked item so that
        // a raw meat counts as food.
        private static ItemDrop.ItemData.SharedData FoodShared(Recipe r)
        {
            ItemDrop item = r == null ? null : r.m_item;
            ItemDrop.ItemData.SharedData sd = item == null || item.m_itemData == null ? null : item.m_itemData.m_shared;
            if (sd == null)
            {
                return null;
            }
            BuildCookedMap();
            // Follows at most three conversions while the item is not a consumable. For example, a
            // raw ingredient is replaced by its cooked output, and the walk stops there if that
            // output is consumable. The cap keeps the walk finite even if the conversions lead
            // back to an earlier item.
            for (int hop = 0; hop < 3 && sd.m_itemType != ItemDrop.ItemData.ItemType.Consumable; hop++)
            {
                ItemDrop cookedItem;
                // item.name is the prefab object name, the same key BuildCookedMap stored. On a
                // miss the walk stops with the last data found, which may still not be consumable;
                // FoodGroup then rejects it.
                if (!Cooked.TryGetValue(item.name, out cookedItem) || cookedItem == null ||
                    cookedItem.m_itemData == null || cookedItem.m_itemData.m_shared == null)
                {
                    break;
                }
                item = cookedItem;
                sd = cookedItem.m_itemData.m_shared;
            }
            return sd;
        }

        // Food groups: 0 health, 1 stamina, 2 eitr, 3 potions and mead,
        // -1 not a consumable.
        private static int FoodGroup(object pair)
        {
            // A raw item that leads to a cooked consumable is grouped by the cooked item's values.
            ItemDrop.ItemData.SharedData sd = FoodShared(RecipeOf(pair));
            if (sd == null || sd.m_itemType != ItemDrop.ItemData.ItemType.Consumable)
            {
                return -1;
            }
            // Any positive food value makes this a meal, which goes to group 0, 1 or 2.
            if (sd.m_food > 0f || sd.m_foodStamina > 0f || sd.m_foodEitr > 0f)
            {
                // Eitr wins when it is positive and ties or beats both other values. For example,
                // health 10, stamina 30, eitr 30 gives 2.
                if (sd.m_foodEitr > 0f && sd.m_foodEitr >= sd.m_food && sd.m_foodEitr >= sd.m_foodStamina)
                {
                    return 2;
                }
                // Stamina must strictly exceed health. For example, health 20 and stamina 20 gives
                // 0.
                return sd.m_foodStamina > sd.m_food ? 1 : 0;
            }
            // Consumables without food values land in group 3.
            return 3;
        }

        // Forging stations. Weapons are grouped by their skill.
        // Order: melee, ranged, magic, shields, armor, tools, ammo.
        private static int GearGroup(object pair)
        {
            // Returns an index into Gear.GroupNames from 0 to 13. The last group, 14, is filled
            // only through Apply's -1 fallback.
            Recipe r = RecipeOf(pair);
            ItemDrop.ItemData.SharedData sd = r == null || r.m_item == null ? null : r.m_item.m_itemData?.m_shared;
            if (sd == null)
            {
                return -1;
            }
            switch (sd.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.Ammo:
                case ItemDrop.ItemData.ItemType.AmmoNonEquipable:
                    return 13;                               // ammo
                case ItemDrop.ItemData.ItemType.Shield:
                    // A shield whose prefab name contains "tower", in any case, goes to group 10;
                    // every other shield goes to group 9.
                    return (r.m_item.name ?? "").IndexOf("tower", StringComparison.OrdinalIgnoreCase) >= 0 ? 10 : 9;
                case ItemDrop.ItemData.ItemType.Helmet:
                case ItemDrop.ItemData.ItemType.Chest:
                case ItemDrop.ItemData.ItemType.Legs:
                case ItemDrop.ItemData.ItemType.Hands:
                case ItemDrop.ItemData.ItemType.Shoulder:
                    return 11;                               // armor
                case ItemDrop.ItemData.ItemType.Tool:
                    return 12;                               // tools
                case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                case ItemDrop.ItemData.ItemType.Bow:
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                case ItemDrop.ItemData.ItemType.Attach_Atgeir:
                case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                    // Weapons are split by their skill, and a weapon with an unlisted skill
                    // returns -1 and ends up in the catch-all group. Pickaxes and Fishing share
                    // group 12 with the tools.
                    switch (sd.m_skillType)
                    {
                        case Skills.SkillType.Swords: return 0;
                        case Skills.SkillType.Axes: return 1;
                        case Skills.SkillType.Clubs: return 2;
                        case Skills.SkillType.Knives: return 3;
                        case Skills.SkillType.Spears: return 4;
                        case Skills.SkillType.Polearms: return 5;
                        case Skills.SkillType.Unarmed: return 6;
                        case Skills.SkillType.Bows: case Skills.SkillType.Crossbows: return 7;
                        case Skills.SkillType.ElementalMagic: case Skills.SkillType.BloodMagic: return 8;
                        case Skills.SkillType.Pickaxes: case Skills.SkillType.Fishing: return 12;
                        default: return -1;
                    }
            }
            return -1;
        }

        // quality the recipe would be crafted at; stats scale with it
        private static int CraftQuality(object pair, ItemDrop.ItemData item)
        {
            ItemDrop.ItemData owned = DataOf(pair);
            // An owned copy means an upgrade, so quality is one above it; otherwise 1. The result
            // is clamped to between 1 and at least 1. For example, owned quality 4 with max 4
            // gives 5, clamped to 4.
            return Mathf.Clamp(owned != null ? owned.m_quality + 1 : 1, 1, Mathf.Max(1, item.m_shared.m_maxQuality));
        }

        private static float CombatDamage(HitData.DamageTypes d)
        {
            // Adds up the damage types into one sort key; for example, 30 slash plus 10 fire gives
            // 40.
            return d.m_damage + d.m_blunt + d.m_slash + d.m_pierce + d.m_fire + d.m_frost + d.m_lightning + d.m_poison + d.m_spirit;
        }

        // Matches the station's prefab name or its $ name token, neither of which
        // changes with translations.
        private static bool NameIs(CraftingStation cs, string prefab)
        {
            // The prefix test lets object names with text after the prefab name still match.
            return cs.gameObject.name.StartsWith(prefab, StringComparison.OrdinalIgnoreCase)
                || string.Equals(cs.m_name, "$" + prefab, StringComparison.OrdinalIgnoreCase);
        }

        // Sorter for the given station, or null if sorting should stay off.
        // needsCheck is set when the station is neither of the listed ones.
        private static Profile ProfileFor(CraftingStation cs, out bool needsCheck)
        {
            // A known station whose config toggle is off returns null with needsCheck false, so
            // Apply skips the content-based fallback for it.
            needsCheck = false;
            // A station named "$vfp_station" is excluded before any other check.
            if (cs == null || cs.m_name == "$vfp_station")
            {
                return null;
            }
            if (NameIs(cs, "piece_MeadCauldron"))
            {
                if (!Cfg.CookAtMeadCauldron.Value) return null; else return Food;
            }
            if (NameIs(cs, "piece_cauldron"))
            {
                if (!Cfg.CookAtCauldron.Value) return null; else return Food;
            }
            if (NameIs(cs, "piece_preptable"))
            {
                if (!Cfg.CookAtPrepTable.Value) return null; else return Food;
            }
            if (NameIs(cs, "blackforge"))
            {
                if (!Cfg.GearAtBlackForge.Value) return null; else return Gear;
            }
            // The forge is accepted under either name.
            if (NameIs(cs, "forge") || NameIs(cs, "piece_forge"))
            {
                if (!Cfg.GearAtForge.Value) return null; else return Gear;
            }
            if (NameIs(cs, "piece_workbench"))
            {
                if (!Cfg.GearAtWorkbench.Value) return null; else return Gear;
            }
            if (NameIs(cs, "piece_magetable"))
            {
                if (!Cfg.GearAtMageTable.Value) return null; else return Gear;
            }
            if (NameIs(cs, "piece_artisanstation"))
            {
                if (!Cfg.GearAtArtisan.Value) return null; else return Gear;
            }
            // Only a station that matches none of the names above reaches this point.
            needsCheck = true;
            return null;
        }

        /// <summary>
        /// Stops at the first pair that falls into a real group. For Food the group must also be 3
        /// or lower. An empty list gives false.
        /// </summary>
        private static bool Any(IList list, Profile p)
        {
            foreach (object pair in list)
            {
                int g = p.Classify(pair);
                if (g >= 0 && (p != Food || g <= 3))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Five names, but FoodGroup yields only 0 to 3; index 4 collects the -1 results when
        /// grouping is on.
        /// </summary>
        private static readonly Profile Food = new Profile
        {
            Name = "Essen",
            GroupNames = L.De ? new[] { "Gesundheit", "Ausdauer", "Eitr", "Tränke und Met", "Zutaten und Sonstiges" }
                : new[] { "Health", "Stamina", "Eitr", "Potions and mead", "Ingredients and other" },
            Open = new[] { true, true, true, true, true },
            Labels = L.De ? new[] { "Gesundheit", "Ausdauer", "Eitr" } : new[] { "Health", "Stamina", "Eitr" },
            Icons = new[] { "MeadHealthMinor", "MeadStaminaMinor", "MeadEitrMinor" },
            Fallback = new[] { new Color(0.80f, 0.20f, 0.20f), new Color(0.90f, 0.75f, 0.20f), new Color(0.30f, 0.50f, 0.95f) },
            Classify = FoodGroup,
            Stat = delegate (object pair)
            {
                // FoodShared lets a raw ingredient sort by its cooked item's values. Food.SortMode
                // is read at call time, so the sort key follows the latest button click.
                ItemDrop.ItemData.SharedData sd = FoodShared(RecipeOf(pair));
                if (sd == null) return 0f;
                switch (Food.SortMode)
                {
                    case 1: return sd.m_food;
                    case 2: return sd.m_foodStamina;
                    case 3: return sd.m_foodEitr;
                    default: return 0f;
                }
            },
            GroupsOn = () => Cfg.CookGroups.Value,
            SortOn = () => Cfg.CookSortButtons.Value,
        };

        /// <summary>
        /// Fifteen names matching GearGroup's indices 0 to 13, plus the catch-all at 14; Open has
        /// fifteen entries to match.
        /// </summary>
        private static readonly Profile Gear = new Profile
        {
            Name = "Ausrüstung",
            GroupNames = L.De ? new[] { "Schwerter", "Äxte", "Keulen", "Messer", "Speere", "Stangenwaffen", "Faustwaffen",
                    "Bögen und Armbrüste", "Stäbe", "Schilde", "Turmschilde", "Rüstung", "Werkzeuge", "Munition", "Sonstiges" }
                : new[] { "Swords", "Axes", "Clubs", "Knives", "Spears", "Polearms", "Fists",
                    "Bows and crossbows", "Staffs", "Shields", "Tower shields", "Armor", "Tools", "Ammo", "Other" },
            Open = new[] { true, true, true, true, true, true, true, true, true, true, true, true, true, true, true },
            Labels = L.De ? new[] { "Schaden", "Rüstung", "Blocken" } : new[] { "Damage", "Armor", "Block" },
            Icons = new[] { "SwordIron", "ArmorIronChest", "ShieldBanded" },
            Fallback = new[] { new Color(0.75f, 0.75f, 0.80f), new Color(0.55f, 0.45f, 0.35f), new Color(0.60f, 0.40f, 0.20f) },
            Classify = GearGroup,
            Stat = delegate (object pair)
            {
                Recipe r = RecipeOf(pair);
                ItemDrop.ItemData item = r == null || r.m_item == null ? null : r.m_item.m_itemData;
                if (item?.m_shared == null) return 0f;
                // Damage, armor and block are all measured at the quality this recipe would craft,
                // so an upgrade row sorts by its upgraded stats.
                int q = CraftQuality(pair, item);
                switch (Gear.SortMode)
                {
                    case 1: return CombatDamage(item.GetDamage(q, 0f));
                    case 2: return item.GetArmor(q, 0f);
                    case 3: return item.GetBaseBlockPower(q);
                    default: return 0f;
                }
            },
            GroupsOn = () => Cfg.GearGroups.Value,
            SortOn = () => Cfg.GearSortButtons.Value,
        };

        // crafting works only inside a station; what station is in range decides the profile
        internal static void Apply(InventoryGui gui)
        {
            // Old headers are destroyed first on every call, even when Apply then returns early,
            // so headers never outlast a rebuild.
            foreach (GameObject h in Headers)
            {
                if (h != null)
                {
                    UnityEngine.Object.Destroy(h);
                }
            }
            Headers.Clear();

            if (gui == null)
            {
                return;
            }
            Player player = Player.m_localPlayer;
            CraftingStation station = player != null ? player.GetCurrentCraftingStation() : null;
            // The game's own list object; Apply reorders it in place.
            IList list = AvailableField != null ? AvailableField.GetValue(gui) as IList : null;
            Profile profile = null;
            if (station != null && gui.InCraftTab() && list != null && list.Count > 0)
            {
                // The pair type is taken from the runtime type of the first element on each call.
                // Without a Recipe or InterfaceElement property, no profile is chosen.
                Type t = list[0].GetType();
                _recipeProp = t.GetProperty("Recipe");
                _dataProp = t.GetProperty("ItemData");
                _elementProp = t.GetProperty("InterfaceElement");
                if (_recipeProp != null && _elementProp != null)
                {
                    bool unknown;
                    profile = ProfileFor(station, out unknown);
                    // A configured profile is dropped when no recipe fits any of its groups.
                    if (profile != null && !Any(list, profile))
                    {
                        profile = null;
                    }
                    // For a station not named in ProfileFor, food is tried before gear. The result
                    // stays null if both toggles are off or nothing fits.
                    if (unknown)
                    {
                        if (Cfg.CookAtOther.Value && Any(list, Food)) profile = Food;
                        else if (Cfg.GearAtOther.Value && Any(list, Gear)) profile = Gear;
                    }
                }
            }

            // A profile with both grouping and sort buttons turned off counts as no profile.
            if (profile != null && !profile.GroupsOn() && !profile.SortOn())
            {
                profile = null;
            }

            // hide the bar of the other profile, and our own when its buttons are off
            foreach (Profile p in new[] { Food, Gear })
            {
                // Hides the other profile's bar, and also this one's when its buttons are off.
                if (p != profile || !p.SortOn())
                {
                    if (p.Bar != null)
                    {
                        p.Bar.SetActive(false);
                    }
                }
            }
            if (profile == null)
            {
                return;
            }
            bool grouping = profile.GroupsOn();
            bool sorting = profile.SortOn();

            if (sorting)
            {
                // A failure while building the bar is ignored, so the list is still reordered.
                try { UpdateSortBar(gui, profile); } catch { }
            }
            // SortMode keeps its value while the buttons are off, but it is ignored then.
            bool sortByStat = sorting && profile.SortMode > 0;
            if (!grouping && !sortByStat)
            {
                return;
            }

            int n = profile.GroupNames.Length;
            List<object>[] buckets = new List<object>[n];
            for (int i = 0; i < n; i++)
            {
                buckets[i] = new List<object>();
            }
            foreach (object pair in list)
            {
                int g = profile.Classify(pair);
                // With grouping off, every pair goes to bucket 0, so the sort spans the whole
                // list. With grouping on, -1 goes to the last bucket; for example, a weapon with
                // an unlisted skill lands in "Other".
                buckets[grouping ? (g < 0 ? n - 1 : g) : 0].Add(pair);
            }
            if (sortByStat)
            {
                // Sorts in descending order by stat, because b is compared to a; ties go by
                // localized name in ascending order. For example, stats 40 and 25 put the 40 row
                // first. Stat is worked out again for every comparison.
                Comparison<object> byStat = (a, b) =>
                {
                    int d = profile.Stat(b).CompareTo(profile.Stat(a));
                    return d != 0
                        ? d
                        : string.Compare(RecipeName(RecipeOf(a)), RecipeName(RecipeOf(b)), StringComparison.CurrentCulture);
                };
                foreach (List<object> bucket in buckets)
                {
                    bucket.Sort(byStat);
                }
            }

            // One row counter serves both headers and recipe rows, so they interleave down the
            // list.
            float step = gui.m_recipeListSpace;
            int row = 0;
            // The list is refilled with visible pairs only.
            list.Clear();
            for (int i = 0; i < n; i++)
            {
                if (buckets[i].Count == 0)
                {
                    continue;
                }
                bool open = !grouping || profile.Open[i];
                if (grouping)
                {
                    int g = i; // closure copy
                    // The label looks like "▼ Swords (3)". A click flips that group's Open flag
                    // and rebuilds the panel.
                    Headers.Add(MakeHeader(gui, (open ? "▼ " : "▶ ") + profile.GroupNames[i] + " (" + buckets[i].Count + ")", row++, delegate
                    {
                        profile.Open[g] = !profile.Open[g];
                        Refresh(gui);
                    }));
                }
                foreach (object pair in buckets[i])
                {
                    GameObject element = _elementProp.GetValue(pair, null) as GameObject;
                    if (open)
                    {
                        list.Add(pair); // its index doubles as the click target
                        Place(element, row++, step);
                    }
                    else if (element != null)
                    {
                        // A collapsed group's elements are destroyed and its pairs are left out of
                        // the list, so list indices cover only the rows shown.
                        UnityEngine.Object.Destroy(element);
                    }
                }
            }
            float baseSize = BaseSizeField != null ? (float)BaseSizeField.GetValue(gui) : 0f;
            // The content height is never smaller than the game's base size. For example, 12 rows
            // at spacing 32 need 384.
            gui.m_recipeListRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(baseSize, row * step));
        }

        private static string RecipeName(Recipe r)
        {
            // Gives an empty string when there is no recipe or item; the result is used only for
            // tie-breaking.
            if (r == null || r.m_item == null)
            {
                return "";
            }
            string n = r.m_item.m_itemData.m_shared.m_name;
            return Localization.instance == null ? n : Localization.instance.Localize(n);
        }

        /// <summary>
        /// Exceptions from the game's panel rebuild are swallowed.
        /// </summary>
        private static void Refresh(InventoryGui gui)
        {
            try
            {
                if (UpdatePanel != null && gui != null)
                {
                    UpdatePanel.Invoke(gui, new object[] { false });
                }
            }
            catch { }
        }

        private static void Place(GameObject element, int row, float space)
        {
            if (element == null)
            {
                return;
            }
            RectTransform rt = element.transform as RectTransform;
            if (rt != null)
            {
                // Rows are stacked downward; for example, row 3 with spacing 32 goes to y -96.
                rt.anchoredPosition = new Vector2(0f, -row * space);
            }
        }

        /// <summary>
        /// Builds the header by cloning the stock recipe row, so it looks like the list. The icon
        /// and badges are hidden and the name is tinted. The header is never added to the recipe
        /// list, so it takes no recipe index.
        /// </summary>
        private static GameObject MakeHeader(InventoryGui gui, string text, int row, System.Action onClick)
        {
            GameObject h = UnityEngine.Object.Instantiate(gui.m_recipeElementPrefab, gui.m_recipeListRoot);
            h.name = "PQ_RecipeGroupHeader";
            h.SetActive(true);
            Place(h, row, gui.m_recipeListSpace);

            Transform icon = h.transform.Find("icon");
            if (icon != null)
            {
                Image img = icon.GetComponent<Image>();
                if (img != null)
                {
                    img.enabled = false;
                }
            }
            foreach (string hide in new[] { "Durability", "QualityLevel", "selected" })
            {
                Transform t = h.transform.Find(hide);
                if (t != null)
                {
                    t.gameObject.SetActive(false);
                }
            }
            Transform name = h.transform.Find("name");
            if (name != null)
            {
                SetText(name.gameObject, text);
                Graphic g = name.GetComponent<Graphic>();
                if (g != null)
                {
                    g.color = new Color(1f, 0.82f, 0.45f);
                }
            }
            Button button = h.GetComponent<Button>();
            if (button != null)
            {
                // Listeners are cleared so that a click on the header runs only onClick.
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() => onClick());
            }
            return h;
        }

        // writes the label text without a direct dependency on the UI assemblies
        private static void SetText(GameObject go, string text)
        {
            // Writes only the first component that has a writable string text property, so any
            // text component type works.
            foreach (Component c in go.GetComponents<Component>())
            {
                PropertyInfo p = c == null ? null : c.GetType().GetProperty("text", typeof(string));
                if (p != null && p.CanWrite)
                {
                    p.SetValue(c, text, null);
                    return;
                }
            }
        }

        // Sorting bar at the top right of the crafting panel: three stat buttons.
        // Clicking the active button clears the sort.

        // Shows and lays out the bar of the active profile; built once per profile
        private static void UpdateSortBar(InventoryGui gui, Profile p)
        {
            // The bar is built only the first time: three buttons, each of which toggles its mode
            // and refreshes the panel. Every call then shows the bar and lays it out again.
            RectTransform parent = gui.m_crafting;
            if (parent == null || gui.m_tabCraft == null)
            {
                return;
            }
            if (p.Bar == null)
            {
                p.Bar = new GameObject("PQ_SortBar_" + p.Name, typeof(RectTransform));
                p.Bar.transform.SetParent(parent, false);
                p.Images = new Image[3];
                p.BarLabels = new GameObject[3];
                for (int j = 0; j < 3; j++)
                {
                    // A fresh copy on each loop pass, so each button's closure holds its own mode.
                    int mode = j + 1;
                    GameObject go = new GameObject("PQ_Sort" + mode, typeof(RectTransform), typeof(Image), typeof(Button));
                    go.transform.SetParent(p.Bar.transform, false);
                    Image img = go.GetComponent<Image>();
                    img.sprite = ItemIcon(p.Icons[j]);
                    // The fallback tint is used only when there is no sprite; later dimming
                    // touches only buttons that have sprites, so this tint stays.
                    if (img.sprite == null)
                    {
                        img.color = p.Fallback[j];
                    }
                    img.preserveAspect = true;
                    Button button = go.GetComponent<Button>();
                    button.targetGraphic = img;
                    button.onClick.AddListener(() =>
                    {
                        // Clicking the active mode clears it, and clicking any other mode selects
                        // that one.
                        p.SortMode = p.SortMode == mode ? 0 : mode;
                        Refresh(gui);
                    });
                    p.Images[j] = img;

                    // hover text, parented on the button itself
                    try
                    {
                        p.BarLabels[j] = MakeLabel(gui, go.transform, p.Labels[j]);
                        if (p.BarLabels[j] != null)
                        {
                            p.BarLabels[j].SetActive(false); // shows on hover only
                            go.AddComponent<SortHover>().Label = p.BarLabels[j];
                        }
                    }
                    catch { }
                }
            }
            p.Bar.SetActive(true);
            // Putting the bar last among its siblings draws it above the panel's other children.
            p.Bar.transform.SetAsLastSibling();

            // button size comes from the tab height
            RectTransform tab = gui.m_tabCraft.transform as RectTransform;
            // For example, a tab height of 40 gives a button size of 40, a step of 44, and a bar
            // width of 2 × 44 + 40 = 128. Without a tab, the size is 32.
            float d = tab != null ? Mathf.Clamp(tab.rect.height, 24f, 48f) : 32f;
            float gap = d + 4f;
            // This is the tab's pivot height measured from the panel's top edge. With the bar
            // anchored top-right and a vertical pivot of 0.5, the bar is centered at that height.
            float y = tab != null ? parent.InverseTransformPoint(tab.position).y - parent.rect.yMax : -60f;
            RectTransform barRt = (RectTransform)p.Bar.transform;
            barRt.anchorMax = barRt.anchorMin = new Vector2(1f, 1f);
            barRt.pivot = new Vector2(1f, 0.5f);
            barRt.sizeDelta = new Vector2(2f * gap + d, d);
            // The bar sits 22 units in from the right edge.
            barRt.anchoredPosition = new Vector2(-22f, y);

            for (int j = 0; j < 3; j++)
            {
                RectTransform rt = (RectTransform)p.Images[j].transform;
                rt.anchorMax = rt.anchorMin = new Vector2(0f, 0.5f);
                rt.pivot = new Vector2(0f, 0.5f);
                rt.sizeDelta = new Vector2(d, d);
                // The buttons run left to right at 0, gap and 2 × gap.
                rt.anchoredPosition = new Vector2(j * gap, 0f);

                bool active = p.SortMode == j + 1;
                if (p.Images[j].sprite != null)
                {
                    // The active button is drawn at full white; the others are dimmed grey and
                    // partly transparent.
                    p.Images[j].color = active ? Color.white : new Color(0.6f, 0.6f, 0.6f, 0.6f);
                }
                if (p.BarLabels[j] != null)
                {
                    RectTransform lr = p.BarLabels[j].transform as RectTransform;
                    if (lr != null)
                    {
                        // directly above the button
                        lr.anchorMax = lr.anchorMin = new Vector2(0.5f, 1f);
                        lr.pivot = new Vector2(0.5f, 0f);
                        lr.sizeDelta = new Vector2(120f, 16f);
                        lr.anchoredPosition = new Vector2(0f, 1f);
                    }
                    Graphic g = p.BarLabels[j].GetComponent<Graphic>();
                    if (g != null)
                    {
                        // The active label uses the same gold tint as the header names.
                        g.color = active ? new Color(1f, 0.82f, 0.45f) : new Color(0.85f, 0.78f, 0.65f, 0.8f);
                    }
                }
            }
        }

        // Copy of the stock row's name text with its children stripped off. If the row
        // prefab has no name text, no labels appear and sorting still works.
        private static GameObject MakeLabel(InventoryGui gui, Transform parent, string text)
        {
            // Without a prefab, or without a "name" child, the function returns null and
            // UpdateSortBar goes on without a label.
            Transform toCopy = gui.m_recipeElementPrefab != null
                ? gui.m_recipeElementPrefab.transform.Find("name")
                : null;
            if (toCopy == null)
            {
                return null;
            }
            GameObject go = UnityEngine.Object.Instantiate(toCopy.gameObject, parent, false);
            go.name = "PQ_SortLabel";
            go.SetActive(true);
            foreach (Transform child in go.transform)
            {
                UnityEngine.Object.Destroy(child.gameObject);
            }
            // Only the first component with a writable string text property is configured, then
            // the loop stops. The font size is set to 13 as a float or an int, matching the
            // property's type.
            foreach (Component c in go.GetComponents<Component>())
            {
                if (c == null)
                {
                    continue; // missing script
                }
                Type t = c.GetType();
                PropertyInfo textProp = t.GetProperty("text", typeof(string));
                if (textProp == null || !textProp.CanWrite)
                {
                    continue;
                }
                textProp.SetValue(c, text, null);
                PropertyInfo size = t.GetProperty("fontSize");
                if (size != null && size.CanWrite)
                {
                    if (size.PropertyType == typeof(float))
                        size.SetValue(c, 13f, null);
                    else if (size.PropertyType == typeof(int))
                        size.SetValue(c, 13, null);
                }
                // Auto-sizing, best fit and wrapping are turned off so the text keeps its 13-point
                // size inside the 120 by 16 label.
                foreach (string flag in new[] { "enableAutoSizing", "resizeTextForBestFit", "enableWordWrapping" })
                {
                    PropertyInfo fl = t.GetProperty(flag, typeof(bool));
                    if (fl != null && fl.CanWrite)
                        fl.SetValue(c, false, null);
                }
                PropertyInfo align = t.GetProperty("alignment");
                if (align != null && align.CanWrite && align.PropertyType.IsEnum)
                {
                    // Takes the first of these names that the alignment enum defines, so both
                    // kinds of text components get a centered or bottom alignment.
                    foreach (string name in new[] { "Center", "MiddleCenter", "Bottom", "LowerCenter" })
                    {
                        if (Enum.IsDefined(align.PropertyType, name))
                        {
                            align.SetValue(c, Enum.Parse(align.PropertyType, name), null);
                            break;
                        }
                    }
                }
                break;
            }
            Graphic g = go.GetComponent<Graphic>();
            if (g != null)
            {
                g.raycastTarget = false; // only the button itself should be clickable
            }
            return go;
        }

        // Icon of an item prefab, null when it cannot be found.
        private static Sprite ItemIcon(string prefab)
        {
            // Any missing piece or exception gives null, and the caller then uses the fallback
            // tint.
            try
            {
                GameObject go = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefab) : null;
                ItemDrop id = go != null ? go.GetComponent<ItemDrop>() : null;
                return id != null ? id.m_itemData.GetIcon() : null;
            }
            catch
            {
                return null;
            }
        }
    }
}
