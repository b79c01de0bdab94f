/*
 * Tests the crafting panel: recipes grouped under collapsible headers that depend on the station,
 * sort buttons per bar, the craft-amount row beside the craft button, the craftable count on each
 * row, and the weapon kept in hand at a station. The constructor resets the static sort profiles
 * and CraftAmount.Amount, which outlive each test instance. Helpers add recipes to ObjectDB, put
 * the local player at a station made with a given name token and show InventoryGui. Rows are read
 * by on-screen height after a step and pressed through Button.Press, which runs onClick at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Type = ItemDrop.ItemData.ItemType;

namespace DranoTia.Tests
{
    public class CraftingTests : GameTest
    {
        public CraftingTests()
        {
            // The sort profiles and the craft amount are plugin statics: start each test from their defaults.
            foreach (string f in new[] { "Food", "Gear" })
            {
                // Food and Gear are private static fields of CookingSort, reached by reflection;
                // each gets SortMode 0 and every entry of its Open array set true, and the tests
                // then see each header open (▼).
                object p = typeof(CookingSort).GetField(f, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                p.GetType().GetField("SortMode").SetValue(p, 0);
                bool[] open = (bool[])p.GetType().GetField("Open").GetValue(p);
                for (int i = 0; i < open.Length; i++) open[i] = true;
            }
            CraftAmount.Amount = 1;
        }

        /// <summary>
        /// setup changes the prefab's shared data, so every item later made from that prefab
        /// carries those values.
        /// </summary>
        private static GameObject Thing(string name, Type type, Action<ItemDrop.ItemData.SharedData> setup = null)
        {
            GameObject prefab = ItemPrefab(name, type);
            setup?.Invoke(prefab.GetComponent<ItemDrop>().m_itemData.m_shared);
            return prefab;
        }

        private static GameObject Food(string name, float health, float stamina) =>
            Thing(name, Type.Consumable, s => { s.m_food = health; s.m_foodStamina = stamina; });

        private static GameObject Sword(string name, float slash) =>
            Thing(name, Type.OneHandedWeapon, s => s.m_damages.m_slash = slash);

        private static Recipe Recipe(GameObject item, params (GameObject res, int amount)[] resources)
        {
            // The recipe is appended to ObjectDB.instance.m_recipes; with no resources,
            // m_resources is an empty array, the requirement-free case the amount test uses.
            var r = new Recipe
            {
                m_item = item.GetComponent<ItemDrop>(),
                m_resources = resources.Select(x => new Piece.Requirement { m_resItem = x.res.GetComponent<ItemDrop>(), m_amount = x.amount }).ToArray(),
            };
            ObjectDB.instance.m_recipes.Add(r);
            return r;
        }

        /// <summary>Recipes for these items, the player at a station of this name token, the inventory open.</summary>
        private static InventoryGui Open(string station, params GameObject[] items)
        {
            foreach (GameObject item in items) Recipe(item);
            // A player the test already made, with its items, is kept; otherwise a new one is
            // made.
            Player p = Player.m_localPlayer ?? NewPlayer();
            p.SetCraftingStation(Make<CraftingStation>(Vector3.zero, s => s.m_name = station));
            InventoryGui gui = Singleton<InventoryGui>();
            gui.Show(null);
            return gui;
        }

        /// <summary>The recipe list top to bottom: header texts and item names, after the frame's destroys.</summary>
        private static List<string> Rows(InventoryGui gui)
        {
            Host.Step();
            // Every row must have a "name" child with a TMP_Text, or Find gives null and the read
            // throws.
            return gui.m_recipeListRoot.Cast<Transform>().OrderByDescending(t => ((RectTransform)t).anchoredPosition.y)
                .Select(t => t.Find("name").GetComponent<TMP_Text>().text).ToList();
        }

        private static Transform Row(InventoryGui gui, string text) =>
            gui.m_recipeListRoot.Cast<Transform>().Last(t => t.Find("name").GetComponent<TMP_Text>().text.StartsWith(text));

        private static void Click(InventoryGui gui, string text) => Row(gui, text).GetComponent<Button>().Press();

        private static void SortButton(InventoryGui gui, string bar, int n) =>
            gui.m_crafting.Find("PQ_SortBar_" + bar + "/PQ_Sort" + n).GetComponent<Button>().Press();

        /// <summary>
        /// The amount row is a sibling of the craft button. By the tests, child 0 lowers the
        /// amount, child 1 shows it and sets it back to 1 when pressed, child 2 raises it and child
        /// 3 sets the maximum.
        /// </summary>
        private static Transform AmountRow(InventoryGui gui) => gui.m_craftButton.transform.parent.Find("PQ_CraftAmount");

        private static void AmountButton(InventoryGui gui, int index) => AmountRow(gui).GetChild(index).GetComponent<Button>().Press();

        private static string AmountText(InventoryGui gui) => AmountRow(gui).GetChild(1).GetComponentInChildren<TMP_Text>().text;

        private static string Count(InventoryGui gui, string name)
        {
            Transform count = Row(gui, name).Find("PQ_Count");
            // Null means the row shows no count: it has no PQ_Count, or that child is hidden.
            return count != null && count.gameObject.activeSelf ? count.GetComponent<TMP_Text>().text : null;
        }

        [Fact]
        public void J32_CauldronGroupsFoodAndSortsByHealth()
        {
            InventoryGui gui = Open("$piece_cauldron", Food("Bread", 20, 5), Food("Stew", 40, 10), Food("Jerky", 10, 30),
                Thing("Mead", Type.Consumable), Thing("Honey", Type.Material));
            // Bread (20 health, 5 stamina) and stew (40, 10) fall under Health, and jerky (10
            // health, 30 stamina) under Stamina; mead and honey get groups of their own. Each
            // header carries its item count.
            string[] stamina = { "▼ Stamina (1)", "$item_jerky", "▼ Potions and mead (1)", "$item_mead", "▼ Ingredients and other (1)", "$item_honey" };
            Assert.Equal(new[] { "▼ Health (2)", "$item_bread", "$item_stew" }.Concat(stamina), Rows(gui));

            // Clicking an open header hides its items and turns ▼ into ▶; a second click opens it
            // again.
            Click(gui, "▼ Health");
            Assert.Equal(new[] { "▶ Health (2)" }.Concat(stamina), Rows(gui));
            Click(gui, "▶ Health");

            // The first sort button puts stew (40) above bread (20); pressing it again restores
            // the earlier order.
            SortButton(gui, "Essen", 1);
            Assert.Equal(new[] { "▼ Health (2)", "$item_stew", "$item_bread" }, Rows(gui).Take(3));
            SortButton(gui, "Essen", 1);
            Assert.Equal(new[] { "▼ Health (2)", "$item_bread", "$item_stew" }, Rows(gui).Take(3));
        }

        [Fact]
        public void J32_WorkbenchGroupsGearAndSortsByDamage()
        {
            InventoryGui gui = Open("$piece_workbench", Sword("SwordBronze", 20), Thing("ArmorChest", Type.Chest, s => s.m_armor = 8),
                Sword("SwordIron", 50), Thing("Hammer", Type.Tool), Thing("Club", Type.OneHandedWeapon, s => s.m_skillType = Skills.SkillType.Clubs),
                Thing("Banner", Type.Misc));
            // The club is grouped under Clubs by its skill type, and the armor, tool and misc
            // items each get a group of their own.
            Assert.Equal(new[] { "▼ Swords (2)", "$item_swordbronze", "$item_swordiron", "▼ Clubs (1)", "$item_club",
                "▼ Armor (1)", "$item_armorchest", "▼ Tools (1)", "$item_hammer", "▼ Other (1)", "$item_banner" }, Rows(gui));

            // Sorting puts the iron sword (50) above the bronze one (20), and the Ausrüstung bar
            // is shown.
            SortButton(gui, "Ausrüstung", 1);
            Assert.Equal(new[] { "▼ Swords (2)", "$item_swordiron", "$item_swordbronze" }, Rows(gui).Take(3));
            Assert.True(gui.m_crafting.Find("PQ_SortBar_Ausrüstung").gameObject.activeSelf);
        }

        [Fact]
        public void GroupsFollowTheStationAndItsSwitches()
        {
            // An unlisted station tries food first, then gear, each behind its own switch.
            InventoryGui gui = Open("$piece_oven", Food("Pie", 50, 0), Sword("Sword", 10));
            Assert.Equal("▼ Health (1)", Rows(gui)[0]);
            Set(Cfg.CookAtOther, false);
            gui.UpdateCraftingPanel();
            Assert.Equal("▼ Swords (1)", Rows(gui)[0]);
            Set(Cfg.GearAtOther, false);
            gui.UpdateCraftingPanel();
            // With both switches off, the oven gets no headers at all, only the plain items.
            Assert.Equal(new[] { "$item_pie", "$item_sword" }, Rows(gui));

            // A listed station with its switch off is left alone and hides the bar it showed before.
            Player.m_localPlayer.SetCraftingStation(Make<CraftingStation>(Vector3.zero, s => s.m_name = "$piece_cauldron"));
            gui.UpdateCraftingPanel();
            Assert.Equal("▼ Health (1)", Rows(gui)[0]);
            Assert.True(gui.m_crafting.Find("PQ_SortBar_Essen").gameObject.activeSelf);
            Set(Cfg.CookAtCauldron, false);
            gui.UpdateCraftingPanel();
            Assert.Equal(new[] { "$item_pie", "$item_sword" }, Rows(gui));
            Assert.False(gui.m_crafting.Find("PQ_SortBar_Essen").gameObject.activeSelf);

            // Without groups the buttons sort one flat list; raw food counts by what it cooks into.
            Cfg.CookAtCauldron.Value = true;
            Set(Cfg.CookGroups, false);
            GameObject raw = Thing("RawMeat", Type.Material), cooked = Food("CookedMeat", 70, 0);
            var grill = Host.Prefab("piece_cookingstation", typeof(CookingStation));
            grill.GetComponent<CookingStation>().m_conversion.Add(new CookingStation.ItemConversion { m_from = raw.GetComponent<ItemDrop>(), m_to = cooked.GetComponent<ItemDrop>() });
            Singleton<ZNetScene>().m_prefabs.Add(grill);
            Recipe(raw);
            gui.UpdateCraftingPanel();
            Assert.Equal(new[] { "$item_pie", "$item_sword", "$item_rawmeat" }, Rows(gui));
            // RawMeat cooks into CookedMeat with 70 health at the grill added to ZNetScene, so the
            // sort puts it above the pie (50); the sword, with no health value, ends last.
            SortButton(gui, "Essen", 1);
            Assert.Equal(new[] { "$item_rawmeat", "$item_pie", "$item_sword" }, Rows(gui));
        }

        [Fact]
        public void J33_AmountButtonsSetTheMultiCraftAmountAndRowsShowCounts()
        {
            GameObject wood = Thing("Wood", Type.Material), stone = Thing("Stone", Type.Material);
            Player p = NewPlayer();
            p.GetInventory().AddItem(Item(wood, 19));
            p.GetInventory().AddItem(Item(stone, 30));
            // The club needs 2 wood and 3 stone: 19 / 2 = 9 and 30 / 3 = 10, so the row shows ×9.
            Recipe(Thing("Club", Type.OneHandedWeapon), (wood, 2), (stone, 3));
            InventoryGui gui = Open("$piece_workbench");
            Assert.Equal("×9", Count(gui, "$item_club"));

            Click(gui, "$item_club");
            Host.Step();
            Assert.True(AmountRow(gui).gameObject.activeSelf);
            Assert.Empty(AmountRow(gui).GetComponentsInChildren<UITooltip>(true));
            Assert.Empty(AmountRow(gui).GetComponentsInChildren<UnityEngine.EventSystems.EventTrigger>(true));
            // Two presses of plus take 1 to 3, and Max gives the 9 counted above;
            // m_multiCraftAmount takes the shown amount only after a step.
            AmountButton(gui, 2);
            AmountButton(gui, 2);
            Assert.Equal("3", AmountText(gui));
            Host.Step();
            Assert.Equal(3, gui.m_multiCraftAmount);
            AmountButton(gui, 3);
            Assert.Equal("9", AmountText(gui));
            Host.Step();
            Assert.Equal(9, gui.m_multiCraftAmount);
        }

        [Fact]
        public void AmountStepsWithShiftAndStaysWhileCrafting()
        {
            InventoryGui gui = Open("$piece_workbench", Thing("Club", Type.OneHandedWeapon));
            Click(gui, "$item_club");
            Host.Step();
            Input.Hold(KeyCode.LeftShift);
            // From the starting 1: plus with a shift key adds 10 (11), minus takes 1 (10), and
            // shift with minus would reach 0 but stops at 1. Plus then the middle button goes from
            // 2 back to 1.
            AmountButton(gui, 2);
            Assert.Equal("11", AmountText(gui));
            Input.ReleaseAll();
            AmountButton(gui, 0);
            Assert.Equal("10", AmountText(gui));
            Input.Hold(KeyCode.RightShift);
            AmountButton(gui, 0);
            Assert.Equal("1", AmountText(gui));
            Input.ReleaseAll();
            AmountButton(gui, 2);
            AmountButton(gui, 1);
            Assert.Equal("1", AmountText(gui));

            // A recipe without requirements: no count, Max gives 1.
            AmountButton(gui, 2);
            AmountButton(gui, 3);
            Assert.Equal("1", AmountText(gui));
            Assert.Null(Count(gui, "$item_club"));

            // While the craft timer runs, the amount stays and the buttons are off.
            FieldInfo timer = typeof(InventoryGui).GetField("m_craftTimer", BindingFlags.NonPublic | BindingFlags.Instance);
            // Plus makes 2, and a step hands it to the game. The next plus shows 3, but while
            // m_craftTimer is 0.5 the step keeps the game's 2, and a further press leaves the 3
            // unchanged.
            AmountButton(gui, 2);
            Host.Step();
            AmountButton(gui, 2);
            timer.SetValue(gui, 0.5f);
            Host.Step();
            Assert.Equal(2, gui.m_multiCraftAmount);
            AmountButton(gui, 2);
            Assert.Equal("3", AmountText(gui));
            timer.SetValue(gui, -1f);

            // With the field off the row hides and the game's amount is back.
            Set(Cfg.CraftAmountField, false);
            Host.Step();
            Assert.False(AmountRow(gui).gameObject.activeSelf);
            Assert.Equal(5, gui.m_multiCraftAmount);
        }

        [Fact]
        public void OnlyOneIngredientRecipesCountTheBestIngredient()
        {
            GameObject wood = Thing("Wood", Type.Material), stone = Thing("Stone", Type.Material), resin = Thing("Resin", Type.Material);
            Player p = NewPlayer();
            p.GetInventory().AddItem(Item(wood, 9));
            p.GetInventory().AddItem(Item(stone, 30));
            p.GetInventory().AddItem(Item(resin, 1500));
            Recipe(Thing("Torch", Type.Torch), (wood, 2), (stone, 3)).m_requireOnlyOneIngredient = true;
            Recipe(Thing("Stick", Type.Material), (wood, 2), (stone, 3));
            Recipe(Thing("Tar", Type.Material), (resin, 1));
            InventoryGui gui = Open("$piece_workbench");
            // The torch needs only one of its ingredients, so the better one counts: stone 30 / 3
            // = 10 beats wood 9 / 2 = 4. The stick needs both and gets the smaller 4. Tar at 1500
            // / 1 is shown as ×999+, and Max stops at 999.
            Assert.Equal("×10", Count(gui, "$item_torch"));
            Assert.Equal("×4", Count(gui, "$item_stick"));
            Assert.Equal("×999+", Count(gui, "$item_tar"));
            Click(gui, "$item_tar");
            Host.Step();
            AmountButton(gui, 3);
            Assert.Equal("999", AmountText(gui));
        }

        [Fact]
        public void J34_WeaponStaysInHandAtAStation()
        {
            Player p = NewPlayer();
            ItemDrop.ItemData sword = Item(Sword("SwordIron", 50));
            p.GetInventory().AddItem(sword);
            p.EquipItem(sword);
            p.SetCraftingStation(Make<CraftingStation>(Vector3.zero, s => s.m_name = "$piece_workbench"));
            // Taking a workbench as the station leaves the equipped sword in the right hand.
            Assert.Same(sword, p.RightItem);

            // Outside a station change, and with the switch off, the hands are emptied as usual.
            Assert.True(p.HideHandItems());
            Assert.Null(p.RightItem);
            p.EquipItem(sword);
            Set(Cfg.KeepWeaponsAtStation, false);
            // With KeepWeaponsAtStation off, moving to a forge empties the hands again.
            p.SetCraftingStation(Make<CraftingStation>(Vector3.zero, s => s.m_name = "$piece_forge"));
            Assert.Null(p.RightItem);
        }
    }
}
