/*
 * Exercises the extra inventory rows the plugin appends below the normal grid. On a default player
 * the grid is 7 high with a base of 4: row 4 holds gear and food cells, row 5 holds belt, shield
 * and key cells, and row 6 is a second hotbar. Each test builds a fresh player with the GameTest
 * helpers and places items with Give. It then drives equipping, hotkeys, death, resizing or the
 * GUI, and checks grid positions, equip flags, messages and tombstone contents. Checks on work the
 * plugin does periodically call Tick first, because placing an item alone does not move or equip
 * it.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Type = ItemDrop.ItemData.ItemType;

namespace DranoTia.Tests
{
    public class SlotTests : GameTest
    {
        /// <summary>One frame long enough for the plugin's 0.3 s ticks to run.</summary>
        private static void Tick() => Host.Step(0.31f);

        /// <summary>
        /// Builds an item with a max stack of 20, which is where the "3 / 20" amount text in J28
        /// comes from, and places it at an exact cell. The assert makes a test fail here when the
        /// cell is taken, instead of later at a confusing position check.
        /// </summary>
        private static ItemDrop.ItemData Give(Player p, string prefab, Type type, int x, int y, int stack = 1)
        {
            var item = Item(ItemPrefab(prefab, type, 20), stack);
            Assert.True(p.GetInventory().AddItem(item, new Vector2i(x, y)));
            return item;
        }

        /// <summary>
        /// Returns the cell as a tuple, so Assert.Equal can compare it with a literal pair such as
        /// (0, 4).
        /// </summary>
        private static (int, int) At(ItemDrop.ItemData it) => (it.m_gridPos.x, it.m_gridPos.y);

        /// <summary>
        /// Sends 1000 plain damage through the damage RPC. The death tests use it to run the game's
        /// death handling on the fresh player.
        /// </summary>
        private static void Die(Player p) => p.RPC_Damage(0L, new HitData { m_damage = new HitData.DamageTypes { m_damage = 1000f } });

        [Fact]
        public void J26_ExtraSlotsTakeGearAndFood()
        {
            var p = NewPlayer();
            var inv = p.GetInventory();
            // The 7 rows are the base of 4 normal rows plus the 3 extra rows.
            Assert.Equal(7, inv.GetHeight());
            Assert.Equal(4, ExtraSlots.BaseHeight(inv));

            var helmet = Give(p, "HelmetBronze", Type.Helmet, 2, 1);
            // Using an unequipped helmet equips it and moves it from (2, 1) into the helmet cell
            // at (0, 4).
            p.UseItem(inv, helmet);
            Assert.Equal((0, 4), At(helmet));
            // Using it again unequips it. It lands in the first free normal cell, (0, 0), not back
            // at (2, 1).
            p.UseItem(inv, helmet);
            Assert.Equal((0, 0), At(helmet));

            // Ctrl+Y with food slot 1 empty only shows a message, so this is checked before any
            // food is placed.
            Press(KeyCode.LeftControl, KeyCode.Y);
            Assert.Equal("Food slot 1 is empty", LastMessage);
            var food = Give(p, "Raspberry", Type.Consumable, 4, 4, 5);
            // With five raspberries in (4, 4), the Ctrl+Y cell, one press eats one: 5 becomes 4.
            Press(KeyCode.LeftControl, KeyCode.Y);
            Assert.Equal(4, food.m_stack);
        }

        [Fact]
        public void J27_BeltGoesToItsCellAndCarriesThere()
        {
            var p = NewPlayer();
            var inv = p.GetInventory();
            // The status effect is the belt's equip effect, so its presence on the player shows
            // whether the belt counts as worn.
            var se = new SE_Stats { name = "SE_Belt", m_addMaxCarryWeight = 150f };
            var belt = Give(p, "MyBelt", Type.Utility, 3, 2);
            belt.m_shared.m_equipStatusEffect = se;
            p.UseItem(inv, belt);
            Assert.Equal((1, 5), At(belt));
            // The effect shows up only after the plugin's tick, so it is checked after Tick.
            Tick();
            Assert.True(p.GetSEMan().HaveStatusEffect(se.NameHash()));
            p.UseItem(inv, belt);
            // Unequipping sends the belt back to a normal row (y below 4), and after the next tick
            // its effect is gone.
            Assert.True(At(belt).Item2 < 4);
            Tick();
            Assert.False(p.GetSEMan().HaveStatusEffect(se.NameHash()));
        }

        [Fact]
        public void J28_SecondBarShowsAndUsesItsRow()
        {
            var p = NewPlayer();
            var inv = p.GetInventory();
            var bar = Singleton<HotkeyBar>();
            var first = Give(p, "Mead1", Type.Consumable, 2, 0, 3);
            // Both meads are in column 2, one in row 0 and one in row 6, so both answer to hotbar
            // slot 3.
            var second = Give(p, "Mead2", Type.Consumable, 2, 6, 3);
            Host.Step();
            var root = bar.transform.Find("DranoTia_Hotbar2");
            Assert.NotNull(root);
            // There is one child per column of row 6. Child index 2 is column 2 and is labelled
            // Alt+3, one higher than its index.
            Assert.Equal(8, root.childCount);
            Assert.Equal("Alt+3", root.GetChild(2).Find("binding").GetComponent<TMP_Text>().text);
            Assert.True(root.GetChild(2).Find("icon").gameObject.activeSelf);
            Assert.False(root.GetChild(1).Find("icon").gameObject.activeSelf);
            Assert.Equal("3 / 20", root.GetChild(2).Find("amount").GetComponent<TMP_Text>().text);

            // Holding Alt sends slot 3 to the row 6 item, so the second mead goes from 3 to 2.
            // Without Alt the same call takes from row 0, which gives (2, 2).
            Input.Hold(KeyCode.LeftAlt);
            p.UseHotbarItem(3);
            Input.ReleaseAll();
            Assert.Equal((3, 2), (first.m_stack, second.m_stack));
            p.UseHotbarItem(3);
            Assert.Equal((2, 2), (first.m_stack, second.m_stack));

            // Switched off: the bar hides and the modifier no longer redirects.
            Set(Cfg.Hotbar2Enabled, false);
            Host.Step();
            Assert.False(root.gameObject.activeSelf);
            // With the bar off, even a held Right Alt leaves slot 3 on row 0, so the first mead
            // drops from 2 to 1.
            Input.Hold(KeyCode.RightAlt);
            p.UseHotbarItem(3);
            Assert.Equal((1, 2), (first.m_stack, second.m_stack));
        }

        [Fact]
        public void J29_DeathKeepsWhatIsConfigured()
        {
            Singleton<Game>();
            var p = NewPlayer();
            var inv = p.GetInventory();
            p.RaiseSkill(Skills.SkillType.Swords, 20f);
            float level = p.GetSkills().GetSkillLevel(Skills.SkillType.Swords);
            // With a loss factor of 0, the Swords level read before death must be the same
            // afterwards.
            Set(Cfg.DeathSkillLoss, 0f);
            var helmet = Give(p, "HelmetBronze", Type.Helmet, 0, 0);
            p.EquipItem(helmet);
            var food = Give(p, "Raspberry", Type.Consumable, 5, 4, 5);
            var stone = Give(p, "Stone", Type.Material, 3, 1, 5);
            Die(p);
            Assert.Equal(level, p.GetSkills().GetSkillLevel(Skills.SkillType.Swords));
            var grave = Object.FindObjectOfType<TombStone>();
            Assert.NotNull(grave);
            var gi = grave.GetComponent<Container>().GetInventory();
            // The tombstone gets the food and the stone but not the equipped helmet. Both sides
            // are sorted by name, so container order does not affect the check.
            Assert.Equal(new[] { food, stone }.OrderBy(i => i.m_shared.m_name), gi.GetAllItems().OrderBy(i => i.m_shared.m_name));
            Assert.Equal(new[] { helmet }, inv.GetAllItems());
            // Taking the items back from the grave and then ticking puts the food in its food cell
            // (5, 4) and the stone in a normal row. The helmet, equipped at (0, 0), ends in the
            // helmet cell (0, 4).
            grave.Interact(p, false, false);
            Tick();
            Assert.Equal((5, 4), At(food));
            Assert.True(At(stone).Item2 < 4);
            Assert.Equal((0, 4), At(helmet));
        }

        [Fact]
        public void OnlyNormalRowsCountAsFree()
        {
            var p = NewPlayer();
            var inv = p.GetInventory();
            var stone = ItemPrefab("Stone", Type.Material, 1);
            // Fills all 32 normal cells (8 columns by 4 rows) except (5, 2) and leaves every extra
            // cell empty.
            for (int y = 0; y < 4; y++)
                for (int x = 0; x < 8; x++)
                    if (x != 5 || y != 2) inv.AddItem(Item(stone), new Vector2i(x, y));
            Assert.Equal(new Vector2i(5, 2), inv.FindEmptySlot(false));
            Assert.Equal(1, inv.GetEmptySlots());
            Assert.True(inv.HaveEmptySlot());
            // The add without a position takes (5, 2). After that every search returns (-1, -1)
            // and a further add fails, even though the extra rows are still empty.
            inv.AddItem(Item(stone));
            Assert.Equal(new Vector2i(-1, -1), inv.FindEmptySlot(true));
            Assert.Equal(new Vector2i(-1, -1), inv.FindEmptySlot(false));
            Assert.False(inv.HaveEmptySlot());
            Assert.Equal(0, inv.GetEmptySlots());
            Assert.False(inv.AddItem(Item(stone)));
        }

        [Fact]
        public void ResizingMovesTheSlotRowsAndSaveLoadKeepsTheBase()
        {
            var p = NewPlayer();
            var inv = p.GetInventory();
            var helmet = Give(p, "HelmetBronze", Type.Helmet, 0, 0);
            p.EquipItem(helmet);
            var food = Give(p, "Raspberry", Type.Consumable, 4, 4, 5);
            // Raising the base to 5 makes the grid 8 high and shifts every slot row down one: the
            // helmet goes from (0, 4) to (0, 5) and the food from (4, 4) to (4, 5).
            p.SetInventorySize(5);
            Assert.Equal((8, 5), (inv.GetHeight(), ExtraSlots.BaseHeight(inv)));
            Assert.Equal((0, 5), At(helmet));
            Assert.Equal((4, 5), At(food));

            var pkg = new ZPackage();
            // Saving and loading into a second player keeps the base of 5, the equipped flag at
            // (0, 5) and the food in its shifted cell.
            p.Save(pkg);
            var q = NewPlayer();
            q.Load(new ZPackage(pkg.GetArray()));
            var qi = q.GetInventory();
            Assert.Equal((8, 5), (qi.GetHeight(), ExtraSlots.BaseHeight(qi)));
            Assert.True(qi.GetItemAt(0, 5).m_equipped);
            Assert.Equal("$item_raspberry", qi.GetItemAt(4, 5).m_shared.m_name);

            // Shrinking: the slot rows move up, a normal item in the lost row goes to a free normal cell.
            var stone = Give(p, "Stone", Type.Material, 6, 4);
            Player.m_localPlayer = p;
            // Shrinking back to 4 moves the slot rows up again. The stone in the lost normal row
            // goes to (0, 0), which the helmet left free when it moved into its slot.
            p.SetInventorySize(4);
            Assert.Equal((7, 4), (inv.GetHeight(), ExtraSlots.BaseHeight(inv)));
            Assert.Equal((0, 4), At(helmet));
            Assert.Equal((4, 4), At(food));
            Assert.Equal((0, 0), At(stone));

            // With every normal cell taken, a normal item in the lost row falls to the ground as the game drops what no longer fits.
            p.SetInventorySize(5);
            // At base 5 the normal rows are 0 to 4, and every empty cell there gets wood. The item
            // at (7, 4) then has nowhere to go once row 4 becomes a slot row.
            for (int y = 0; y < 5; y++)
                for (int x = 0; x < 8; x++)
                    if (inv.GetItemAt(x, y) == null) Give(p, "Wood", Type.Material, x, y);
            var last = inv.GetItemAt(7, 4);
            p.SetInventorySize(4);
            Assert.DoesNotContain(last, inv.GetAllItems());
            // The dropped item is matched among ItemDrop objects by its shared data, not by the
            // ItemData instance.
            Assert.Contains(Object.FindObjectsByType<ItemDrop>(FindObjectsSortMode.None), d => d.m_itemData.m_shared == last.m_shared);
        }

        [Fact]
        public void TickMovesMisfitsOutAndEquipsGearLaidIntoItsSlot()
        {
            var p = NewPlayer();
            // These are misfits: a stone in the helmet cell and a sword and a wood in row 5 cells.
            // After one tick all three are in normal rows.
            var stone = Give(p, "Stone", Type.Material, 0, 4);
            var sword = Give(p, "SwordIron", Type.OneHandedWeapon, 1, 5);
            var odd = Give(p, "Wood", Type.Material, 6, 5);
            Tick();
            Assert.True(At(stone).Item2 < 4 && At(sword).Item2 < 4 && At(odd).Item2 < 4);
            // A helmet laid into its own cell is equipped on the tick. A cape laid into (1, 4) is
            // not equipped and is moved out to a normal row.
            var helmet = Give(p, "HelmetBronze", Type.Helmet, 0, 4);
            var cape = Give(p, "CapeDeer", Type.Shoulder, 1, 4);
            Tick();
            Assert.True(helmet.m_equipped);
            Assert.False(cape.m_equipped);
            Assert.True(At(cape).Item2 < 4);
        }

        [Fact]
        public void LabelsNameEmptySlotsAndKeys()
        {
            var p = NewPlayer();
            var gui = Singleton<InventoryGui>();
            // With the key slot off, its cell (3, 5) is hidden, and so is (6, 5).
            Set(Cfg.KeySlotEnabled, false);
            gui.Show(null);
            var holder = gui.m_inventoryRoot.Find("DranoTia_ExtraSlots");
            Assert.NotNull(holder);
            // The extra cells sit under their own holder, so Cell searches both the grid and the
            // holder, inactive children included.
            Transform Cell(int x, int y) => gui.m_playerGrid.GetComponentsInChildren<InventoryElement>(true).Concat(holder.GetComponentsInChildren<InventoryElement>(true)).First(e => e.m_pos.x == x && e.m_pos.y == y).transform;
            TMP_Text Label(int x, int y) => Cell(x, y).Find("DranoTia_SlotLabel")?.GetComponent<TMP_Text>();
            Assert.Equal(holder, Cell(0, 4).parent);
            // Empty slot cells name their use or their key: Helmet, Ctrl+Y on the first food cell,
            // Alt+3 on column 2 of row 6. A normal cell such as (0, 0) has no label.
            Assert.Equal("Helmet", Label(0, 4).text);
            Assert.Equal("Ctrl+Y", Label(4, 4).text);
            Assert.Equal("Alt+3", Label(2, 6).text);
            Assert.True(Label(0, 4).gameObject.activeSelf);
            Assert.False(Cell(3, 5).gameObject.activeSelf);
            Assert.False(Cell(6, 5).gameObject.activeSelf);
            Assert.Null(Label(0, 0));

            Give(p, "HelmetBronze", Type.Helmet, 0, 4);
            // Turning labels off and showing the GUI again hides them on the filled helmet cell
            // and the empty food cell alike.
            Set(Cfg.ExtraSlotsLabels, false);
            gui.Show(null);
            Assert.False(Label(0, 4).gameObject.activeSelf);
            Assert.False(Label(4, 4).gameObject.activeSelf);
        }

        [Fact]
        public void DeathRules()
        {
            Singleton<Game>();
            var p = NewPlayer();
            var inv = p.GetInventory();
            p.RaiseSkill(Skills.SkillType.Swords, 20f);
            float level = p.GetSkills().GetSkillLevel(Skills.SkillType.Swords);
            // A factor of 0.5 halves the game's loss. For example, a level of 20 would end at
            // 17.5.
            Set(Cfg.DeathSkillLoss, 0.5f);
            var hot = Give(p, "Torch", Type.Torch, 1, 0);
            var quick = Give(p, "Mead", Type.Consumable, 2, 6, 3);
            var food = Give(p, "Raspberry", Type.Consumable, 5, 4, 5);
            var stone = Give(p, "Stone", Type.Material, 3, 1, 5);
            Set(Cfg.DeathKeepInventory, true);
            Die(p);
            // The game's loss 0.25 halved: an eighth of the level goes.
            Assert.Equal(level * 0.875f, p.GetSkills().GetSkillLevel(Skills.SkillType.Swords), 3);
            // With keep-inventory on there is no tombstone, and all four items stay, the food
            // still at (5, 4).
            Assert.Null(Object.FindObjectOfType<TombStone>());
            Assert.Equal((5, 4), At(food));
            Assert.Equal(4, inv.GetAllItems().Count);

            Set(Cfg.DeathKeepInventory, false);
            Set(Cfg.DeathKeepHotbar, true);
            int last = -1;
            // The change callback records the item count each time it fires. Ending at 2 shows it
            // fired after the other items were removed.
            inv.m_onChanged = () => last = inv.GetAllItems().Count;
            Die(p);
            // Keep-hotbar keeps the torch in row 0 and the mead in row 6, and the tombstone gets
            // the other two.
            Assert.Equal(new[] { hot, quick }, inv.GetAllItems().OrderBy(i => i.m_gridPos.y));
            Assert.Equal(2, last);
            Assert.Equal((2, 6), At(quick));
            var grave = Object.FindObjectOfType<TombStone>();
            Assert.Equal(2, grave.GetComponent<Container>().GetInventory().GetAllItems().Count);
            // The grave is destroyed at once, so the next FindObjectOfType finds only the
            // tombstone from the third death.
            Object.DestroyImmediate(grave.gameObject);

            // The world's keep-equipment key still puts the unequipped rest into the stone.
            var zs = Singleton<ZoneSystem>();
            zs.SetGlobalKey(GlobalKeys.DeathKeepEquip);
            var wood = Give(p, "Wood", Type.Material, 3, 2, 5);
            Die(p);
            // Only the wood goes into the new stone. The conditional access turns a missing
            // tombstone into a failed comparison with null instead of an exception.
            Assert.Equal(new[] { wood }, Object.FindObjectOfType<TombStone>()?.GetComponent<Container>().GetInventory().GetAllItems());
        }

        [Fact]
        public void ShieldKeyAndBeltFollowTheirSwitches()
        {
            var p = NewPlayer();
            var inv = p.GetInventory();
            var shield = Give(p, "ShieldWood", Type.Shield, 2, 2);
            p.EquipItem(shield);
            // Equipping moves the shield into (2, 5), and unequipping leaves it there.
            Assert.Equal((2, 5), At(shield));
            p.UnequipItem(shield);
            Assert.Equal((2, 5), At(shield));
            var sword = Give(p, "SwordIron", Type.OneHandedWeapon, 0, 0);
            // A shield waiting in its cell is equipped together with a one-handed weapon and
            // unequipped with it, and it stays at (2, 5).
            p.EquipItem(sword);
            Assert.True(shield.m_equipped);
            p.UnequipItem(sword);
            Assert.False(shield.m_equipped);
            Assert.Equal((2, 5), At(shield));

            var key = Give(p, "CryptKey", Type.Misc, 4, 1);
            // On the tick, a key in a normal cell moves to the key cell (3, 5).
            Tick();
            Assert.Equal((3, 5), At(key));

            Set(Cfg.BeltSlotEnabled, false);
            var belt = Give(p, "BeltStrength", Type.Utility, 5, 1);
            // With the belt slot off, the belt still equips but lands at (7, 4) rather than (1,
            // 5).
            p.UseItem(inv, belt);
            Assert.True(belt.m_equipped);
            Assert.Equal((7, 4), At(belt));
        }
    }
}
