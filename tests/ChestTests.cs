// Chests and inventory helpers (J18-J25): crafting from chests, inventory rows, chest sizes, labels and
// signs, quick stack/sort/delete, favorites, tooltip compare and durability colours.
using System.Linq;
using DranoTia;
using TMPro;
using UnityEngine;
using Xunit;
using ItemType = ItemDrop.ItemData.ItemType;

namespace DranoTia.Tests
{
    /// <summary>
    /// Every test makes its own player with NewPlayer; P and Inv are expression-bodied, so each use
    /// reads Player.m_localPlayer anew and follows the player the running test made.
    /// </summary>
    public class ChestTests : GameTest
    {
        private static Player P => Player.m_localPlayer;
        private static Inventory Inv => Player.m_localPlayer.GetInventory();

        /// <summary>
        /// Places the item at a fixed cell instead of the first free one, so tests can reason by
        /// row and column; a null inv means the local player's inventory. The item is returned so a
        /// test can later ask whether that very instance is still held.
        /// </summary>
        private static ItemDrop.ItemData Put(GameObject prefab, int stack, int x, int y, Inventory inv = null)
        {
            var it = Item(prefab, stack);
            (inv ?? Inv).AddItem(it, new Vector2i(x, y));
            return it;
        }

        /// <summary>
        /// First throws when no element has that m_pos, so the grid must already be built; the
        /// tests call this only after Open or Show.
        /// </summary>
        private static InventoryElement Element(InventoryGrid grid, int x, int y) =>
            grid.GetComponentsInChildren<InventoryElement>().First(e => e.m_pos.x == x && e.m_pos.y == y);

        /// <summary>The open inventory window with the chest, if any; the chest grid lies apart so the mouse finds one cell.</summary>
        private static InventoryGui Open(Container chest = null)
        {
            var gui = Singleton<InventoryGui>();
            gui.m_containerGrid.transform.localPosition = new Vector3(0f, 2000f, 0f);
            gui.Show(chest);
            return gui;
        }

        private static void Hover(InventoryGrid grid, int x, int y) => Input.mousePosition = Element(grid, x, y).transform.position;

        /// <summary>
        /// Invokes the private SetupDragItem with the item, its inventory and 1, putting the item
        /// on the cursor as a pickup would; GetMethod gives null and the call throws if no method
        /// of that name is found.
        /// </summary>
        private static void Drag(InventoryGui gui, ItemDrop.ItemData item, Inventory inv) =>
            typeof(InventoryGui).GetMethod("SetupDragItem", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(gui, new object[] { item, inv, 1 });

        private static Color BarColor(GuiBar bar) => bar.m_barImage.color;

        [Fact]
        public void J18_CraftingCountsAndTakesFromChestsWithin50m()
        {
            var wood = ItemPrefab("Wood");
            NewPlayer();
            Put(wood, 2, 1, 1);
            // Wood starts at 2 in the inventory, 5 in a chest at 10 m and 5 in one at 60 m; the
            // count of 7 after the step shows that only the near chest counts.
            var near = Chest(new Vector3(10f, 0f, 0f));
            near.GetInventory().AddItem(Item(wood, 5));
            var far = Chest(new Vector3(60f, 0f, 0f));
            far.GetInventory().AddItem(Item(wood, 5));
            Host.Step(1f);

            Assert.Equal(7, Inv.CountItems("$item_wood"));
            // Taking 6 empties the inventory's 2 and then takes 4 from the near chest, leaving it
            // 1; the far chest keeps all 5.
            P.ConsumeResources(new[] { new Piece.Requirement { m_resItem = wood.GetComponent<ItemDrop>(), m_amount = 6 } }, 1);
            Assert.Empty(Inv.GetAllItems());
            Assert.Equal(1, near.GetInventory().CountItems("$item_wood"));
            Assert.Equal(5, far.GetInventory().CountItems("$item_wood"));
        }

        [Fact]
        public void J18_ChestsThatDoNotCountAndEnoughInTheInventory()
        {
            var wood = ItemPrefab("Wood");
            NewPlayer();
            Put(wood, 10, 1, 1);
            // Each call makes a chest 3 m away holding 5 wood and lets setup change it: a
            // tombstone, a chest in use, a private chest whose creator is 99, and a chest under a
            // ship, all of which the count must skip.
            Container Full(System.Action<Container> setup)
            {
                var c = Chest(new Vector3(3f, 0f, 0f));
                c.GetInventory().AddItem(Item(wood, 5));
                setup(c);
                return c;
            }
            Full(c => c.gameObject.AddComponent<TombStone>());
            Full(c => c.m_inUse = true);
            Full(c => { c.m_privacy = Container.PrivacySetting.Private; c.gameObject.AddComponent<Piece>().SetCreator(99); });
            Full(c => c.transform.SetParent(new GameObject("ship").AddComponent<Ship>().transform, true));
            var open = Full(c => { });
            // With vehicles ignored only the untouched chest counts: 10 in the inventory plus its
            // 5 gives 15.
            Set(Cfg.CfcIgnoreVehicles, true);
            Host.Step(1f);
            Assert.Equal(15, Inv.CountItems("$item_wood"));

            // The inventory has enough: the chest is left alone.
            Inv.RemoveItem("$item_wood", 8);
            Assert.Equal(2, Inv.GetAllItems().Single().m_stack);
            Assert.Equal(5, open.GetInventory().CountItems("$item_wood"));

            // The switch acts at once, without a step: the count falls back to the inventory's 2.
            Set(Cfg.CfcEnabled, false);
            Assert.Equal(2, Inv.CountItems("$item_wood"));
        }

        [Fact]
        public void J19_ExtraRowsResizeAtOnceAndShrinkingBringsTheOverflowBack()
        {
            var stone = ItemPrefab("Stone");
            NewPlayer();
            Singleton<InventoryGui>();
            // The base height is 4 plus the configured extra rows: 2 gives 6 here and 0 gives 4
            // below, while the invrows key keeps 4. The full height adds ExtraSlots.ExtraRows to
            // the base.
            Set(Cfg.InvExtraRows, 2);
            Assert.Equal(6, ExtraSlots.BaseHeight(Inv));
            Assert.Equal(6 + ExtraSlots.ExtraRows, Inv.GetHeight());
            Assert.True(P.TryGetUniqueKeyValue("invrows", out string rows) && rows == "4");

            // Row 5 exists only while the base is 6; cutting the extra rows to 0 must move the
            // stone into rows 0 to 3 instead of dropping it, which ContainsItem together with y <
            // 4 proves.
            var it = Put(stone, 3, 2, 5);
            Cfg.InvExtraRows.Value = 0;
            Assert.Equal(4, ExtraSlots.BaseHeight(Inv));
            Assert.True(Inv.ContainsItem(it) && it.m_gridPos.y < 4);
        }

        [Fact]
        public void J19_RowsAreCappedAt9AndOffWithThePlayerSection()
        {
            NewPlayer();
            Singleton<InventoryGui>();
            // With invrows at 6, adding 5 extra rows would give 11; the base is capped at 9 and
            // the key still reads 6. With the player section off, only those 6 rows are left.
            P.AddUniqueKeyValue("invrows", "6");
            Set(Cfg.InvExtraRows, 5);
            Assert.Equal(9, ExtraSlots.BaseHeight(Inv));
            Assert.True(P.TryGetUniqueKeyValue("invrows", out string rows) && rows == "6");
            Set(Cfg.PlayerEnabled, false);
            Assert.Equal(6, ExtraSlots.BaseHeight(Inv));
        }

        [Fact]
        public void J20_ChestSizeFromTheConfigAndBadEntriesKeepTheGames()
        {
            var entry = Cfg.ChestSizeEntries["piece_chest_wood"];
            Set(entry, "7x3");
            // The chest is built 5 wide and 2 high, as the fallback checks below confirm; a valid
            // "7x3" entry replaces both sides.
            var c = Chest(Vector3.zero, "piece_chest_wood", 5, 2);
            Assert.Equal((7, 3), (c.GetInventory().GetWidth(), c.GetInventory().GetHeight()));

            // A zero side, a missing height and non-numbers are each rejected, so the chest keeps
            // its width of 5.
            foreach (string bad in new[] { "0x3", "7x", "abc" })
            {
                entry.Value = bad;
                Assert.Equal(5, Chest(Vector3.zero, "piece_chest_wood", 5, 2).GetInventory().GetWidth());
            }
            // The separator is matched regardless of case: "4X4" gives a height of 4.
            entry.Value = "4X4";
            Assert.Equal(4, Chest(Vector3.zero, "piece_chest_wood", 5, 2).GetInventory().GetHeight());
            // With BiggerChests off, the "4X4" entry no longer applies and the height is back at
            // 2.
            Set(Cfg.BiggerChests, false);
            Assert.Equal(2, Chest(Vector3.zero, "piece_chest_wood", 5, 2).GetInventory().GetHeight());
        }

        [Fact]
        public void J21_LabelShowsInHoverTextAndOnTheSignWhichMovesSides()
        {
            NewPlayer();
            Singleton<TextInput>();
            var c = Chest(new Vector3(2f, 0f, 0f));
            // Setting m_hovering aims K and L at this chest; K opens the text input, and OnEnter
            // stores its text as the label.
            P.m_hovering = c.gameObject;
            Press(KeyCode.K);
            Assert.True(TextInput.IsVisible());
            TextInput.instance.OnEnter("Holz und Steine");
            string hover = c.GetHoverText();
            Assert.StartsWith("<color=#FFD700>Holz und Steine</color>\n", hover);
            Assert.Contains("[<color=yellow><b>K</b></color>] Label  [<color=yellow><b>L</b></color>] Sign side", hover);

            Host.Step(1f);
            Transform sign = c.transform.Find("DranoTia_ChestSign");
            Assert.Equal("Holz und Steine", sign.Find("Text").GetComponent<TextMeshPro>().text);
            // The sign starts at the front, at local z above 0.5.
            Assert.True(sign.localPosition.z > 0.5f);

            // Each L press moves the sign on by one side: one press puts it on the right, at x
            // above 0.5 with z near 0, and three more bring it back to the front, so the cycle has
            // four sides.
            Press(KeyCode.L);
            Assert.Equal("Sign: right", LastMessage);
            Host.Step(1f);
            sign = c.transform.Find("DranoTia_ChestSign");
            Assert.True(sign.localPosition.x > 0.5f && Mathf.Abs(sign.localPosition.z) < 0.01f);
            Press(KeyCode.L); Press(KeyCode.L); Press(KeyCode.L);
            Assert.Equal("Sign: front", LastMessage);

            // An empty label takes the sign away.
            Press(KeyCode.K);
            TextInput.instance.OnEnter("");
            Host.Step(1f);
            Assert.Null(c.transform.Find("DranoTia_ChestSign"));
        }

        [Fact]
        public void J21_PictureFromTheOpenChestAndRefusals()
        {
            var wood = ItemPrefab("Wood");
            wood.GetComponent<ItemDrop>().m_itemData.m_shared.m_icons = new[] { Sprite.Create(null, new Rect(0, 0, 64, 64), Vector2.zero) };
            NewPlayer();
            Singleton<TextInput>();
            var c = Chest(new Vector3(2f, 0f, 0f));
            P.m_hovering = c.gameObject;
            // With neither a label nor a picture, L only posts this hint.
            Press(KeyCode.L);
            Assert.Equal("First add a label (K) or set a picture (G)", LastMessage);

            // The label is written straight into the ZDO under ChestFeatures.TagKey, bypassing the
            // text input.
            c.GetComponent<ZNetView>().GetZDO().Set(ChestFeatures.TagKey, "Holz");
            c.GetInventory().AddItem(Item(wood, 3));
            var gui = Open(c);
            // The chest grid goes back to the origin that Open moved it from, so Hover can reach
            // chest cell 0,0, where the test expects the 3 wood.
            gui.m_containerGrid.transform.localPosition = Vector3.zero;
            Hover(gui.m_containerGrid, 0, 0);
            // G takes the icon of the hovered item; the Icon renderer must hold the very sprite
            // object that is the prefab's first icon.
            Press(KeyCode.G);
            Assert.Equal("Picture on the chest: $item_wood", LastMessage);
            Host.Step(1f);
            var icon = c.transform.Find("DranoTia_ChestSign/Icon").GetComponent<SpriteRenderer>();
            Assert.Same(wood.GetComponent<ItemDrop>().m_itemData.m_shared.m_icons[0], icon.sprite);
            // The label stands above the picture.
            Assert.True(c.transform.Find("DranoTia_ChestSign/Text").localPosition.y > 0f && icon.transform.localPosition.y < 0f);
            Press(KeyCode.L);
            Assert.Equal("Picture on the chest: $item_wood", LastMessage);
            Press(KeyCode.G);
            Assert.Equal("Picture removed", LastMessage);

            // A private chest of another player is not labelled.
            gui.Hide();
            c.m_privacy = Container.PrivacySetting.Private;
            c.gameObject.AddComponent<Piece>().SetCreator(99);
            Press(KeyCode.K);
            Assert.False(TextInput.IsVisible());
        }

        [Fact]
        public void J21_NoSignOnTombstonesAndShips()
        {
            // Components are checked straight after Instantiate: a chest under a ship and a prefab
            // with TombStone get no ChestSign, while an ordinary chest gets one.
            var ship = new GameObject("ship").AddComponent<Ship>();
            var p = Host.Prefab("cart_chest", typeof(ZNetView), typeof(Container));
            Assert.Null(Object.Instantiate(p, ship.transform).GetComponent<ChestSign>());
            var t = Host.Prefab("Player_tombstone", typeof(ZNetView), typeof(Container), typeof(TombStone));
            Assert.Null(Object.Instantiate(t).GetComponent<ChestSign>());
            Assert.NotNull(Chest(Vector3.zero).GetComponent<ChestSign>());
        }

        [Fact]
        public void J22_QuickStackStoresOnlyWhereTheItemLies()
        {
            var wood = ItemPrefab("Wood");
            var stone = ItemPrefab("Stone");
            NewPlayer();
            var hot = Put(wood, 10, 0, 0);
            var stored = Put(wood, 10, 0, 1);
            var kept = Put(stone, 10, 1, 1);
            // The chest already holds wood, so wood is stored and stone, which the chest lacks,
            // stays. Of the two wood stacks, only the one in row 1 goes in: one stack stored, and
            // 1 + 10 = 11 in the chest.
            var c = Chest(new Vector3(5f, 0f, 0f));
            c.GetInventory().AddItem(Item(wood, 1));
            Press(KeyCode.P);
            Assert.Equal("1 stacks stored", LastMessage);
            Assert.Equal(11, c.GetInventory().CountItems("$item_wood"));
            Assert.False(Inv.ContainsItem(stored));
            Assert.True(Inv.ContainsItem(hot) && Inv.ContainsItem(kept));

            // At 20 m the chest is out of reach, though 5 m was within it.
            c.transform.position = new Vector3(20f, 0f, 0f);
            Press(KeyCode.P);
            Assert.Equal("No chest nearby", LastMessage);
        }

        [Fact]
        public void J22_SortMergesFromRow1AndTheOpenChest()
        {
            var wood = ItemPrefab("Wood");
            var stone = ItemPrefab("Stone");
            NewPlayer();
            var hot = Put(wood, 1, 5, 0);
            Put(wood, 30, 3, 2);
            Put(stone, 5, 2, 3);
            Put(wood, 30, 6, 1);
            var c = Chest(new Vector3(2f, 0f, 0f));
            Put(stone, 4, 4, 1, c.GetInventory());
            Put(stone, 4, 0, 0, c.GetInventory());
            Open(c);
            // Row 0 is left as it is, so the single wood stays at 5,0. From row 1 on, stacks are
            // merged and packed from the left: stone 5 first, then the two 30-wood stacks as 50
            // and 10, with 3,1 left empty. The open chest is sorted too, and its two 4-stone
            // stacks become one 8 at 0,0.
            Press(KeyCode.O);
            Assert.Equal("Sorted", LastMessage);
            string Cell(Inventory inv, int x, int y) { var i = inv.GetItemAt(x, y); return i == null ? "-" : i.m_shared.m_name + i.m_stack; }
            Assert.Equal(new[] { "$item_wood1", "$item_stone5", "$item_wood50", "$item_wood10", "-" },
                new[] { Cell(Inv, 5, 0), Cell(Inv, 0, 1), Cell(Inv, 1, 1), Cell(Inv, 2, 1), Cell(Inv, 3, 1) });
            Assert.Equal("$item_stone8", Cell(c.GetInventory(), 0, 0));
            Assert.Single(c.GetInventory().GetAllItems());
        }

        [Fact]
        public void J22_DeleteRemovesTheDraggedItemButNotAnEquippedOne()
        {
            var sword = ItemPrefab("SwordIron", ItemType.OneHandedWeapon, 1);
            var stone = ItemPrefab("Stone");
            NewPlayer();
            var s = Put(sword, 1, 0, 0);
            P.EquipItem(s);
            var st = Put(stone, 5, 1, 1);
            var gui = Open();
            // Delete refuses the equipped sword on the cursor, and the sword stays. The 5 stones
            // are then deleted as a whole stack, and the private m_dragItem is cleared.
            Drag(gui, s, Inv);
            Press(KeyCode.Delete);
            Assert.Equal("Equipped items are not deleted", LastMessage);
            Assert.True(Inv.ContainsItem(s));

            Drag(gui, st, Inv);
            Press(KeyCode.Delete);
            Assert.Equal("5x $item_stone deleted", LastMessage);
            Assert.False(Inv.ContainsItem(st));
            Assert.Null(Util.GetField(gui, "m_dragItem"));
        }

        [Fact]
        public void J23_FavoriteIsMarkedAndRefilledFromAChestOnceTheInventoryIsClosed()
        {
            var arrow = ItemPrefab("ArrowWood", ItemType.Ammo, 100);
            NewPlayer();
            var a = Put(arrow, 20, 2, 1);
            var c = Chest(new Vector3(10f, 0f, 0f));
            c.GetInventory().AddItem(Item(arrow, 30));
            var gui = Open();
            Hover(gui.m_playerGrid, 2, 1);
            // A middle click on the hovered cell marks the stack as a favorite at its current 20.
            Press(KeyCode.Mouse2);
            Assert.StartsWith("Favorite: 20× $item_arrowwood", LastMessage);
            // The markers are checked after Show is called again: PQ_Fav on cell 2,1 and none on
            // 3,1.
            gui.Show(null);
            Assert.True(Element(gui.m_playerGrid, 2, 1).transform.Find("PQ_Fav").gameObject.activeSelf);
            Assert.Null(Element(gui.m_playerGrid, 3, 1).transform.Find("PQ_Fav"));

            var attack = new Attack { m_character = P };
            // Five shots leave 15. While the inventory stays open, a step does not refill; after
            // Hide, the next step takes 5 from the chest, giving 20 in the stack and 30 − 5 = 25
            // in the chest.
            for (int i = 0; i < 5; i++) attack.UseAmmo(out _);
            Host.Step(1.5f);
            Assert.Equal(15, a.m_stack);
            gui.Hide();
            Host.Step(1.5f);
            Assert.Equal(20, a.m_stack);
            Assert.Equal(25, c.GetInventory().CountItems("$item_arrowwood"));
            Assert.Equal("From chest: $item_arrowwood +5", LastMessage);

            Open();
            Hover(gui.m_playerGrid, 2, 1);
            // A second middle click clears the favorite, and FavAmount then reads 0.
            Press(KeyCode.Mouse2);
            Assert.Equal("No longer a favorite: $item_arrowwood", LastMessage);
            Assert.Equal(0, InventoryHelpers.FavAmount(a));
        }

        [Fact]
        public void J23_UsedUpFavoriteComesBackInItsSlotWithin120s()
        {
            var arrow = ItemPrefab("ArrowWood", ItemType.Ammo, 100);
            NewPlayer();
            var a = Put(arrow, 1, 4, 1);
            // The favorite amount is kept as a string under FavKey, and both stacks hold 1 arrow.
            // The stack at 4,1 is used up by the shot, while the one at 5,1 is removed directly.
            a.m_customData[InventoryHelpers.FavKey] = "3";
            var dropped = Put(arrow, 1, 5, 1);
            dropped.m_customData[InventoryHelpers.FavKey] = "1";
            var attack = new Attack { m_character = P };
            attack.UseAmmo(out _);
            Inv.RemoveItem(dropped);
            Assert.Empty(Inv.GetAllItems());
            Host.Step(1.5f);
            Assert.Empty(Inv.GetAllItems());

            var c = Chest(new Vector3(10f, 0f, 0f));
            c.GetInventory().AddItem(Item(arrow, 10));
            // Once a chest with 10 arrows exists, slot 4,1 is filled back to its favorite amount
            // of 3 with the key kept; the stack taken by RemoveItem is not restored at 5,1.
            Host.Step(1.5f);
            var back = Inv.GetItemAt(4, 1);
            Assert.Equal((3, "3"), (back.m_stack, back.m_customData[InventoryHelpers.FavKey]));
            Assert.Null(Inv.GetItemAt(5, 1));

            // After 120 s the slot is given up.
            back.m_stack = 1;
            attack.UseAmmo(out _);
            // The 121 s step runs past the limit before the 1.5 s step that would refill, so 4,1
            // stays empty.
            Host.Step(121f);
            Host.Step(1.5f);
            Assert.Null(Inv.GetItemAt(4, 1));
        }

        [Fact]
        public void J24_TooltipComparesWithTheWornSword()
        {
            var oldSword = ItemPrefab("SwordBronze", ItemType.OneHandedWeapon, 1);
            oldSword.GetComponent<ItemDrop>().m_itemData.m_shared.m_damages.m_slash = 30f;
            var newSword = ItemPrefab("SwordIron", ItemType.OneHandedWeapon, 1);
            newSword.GetComponent<ItemDrop>().m_itemData.m_shared.m_damages.m_slash = 45f;
            NewPlayer();
            var worn = Put(oldSword, 1, 0, 0);
            P.EquipItem(worn);
            string tip = ItemDrop.ItemData.GetTooltip(Item(newSword), 1, false, 0f);
            // The damage line shows 45 − 30 = +15 in green against the worn bronze sword.
            Assert.EndsWith("Compared to $item_swordbronze:</color>\nDamage: <color=#7CFC00>+15</color>", tip);
        }

        [Fact]
        public void J24_ArmorShieldHiddenHandsAndNoLine()
        {
            ItemDrop.ItemData Gear(string name, ItemType type, float armor, float block, int maxQ = 1)
            {
                var it = Item(ItemPrefab(name, type, 1));
                it.m_shared.m_armor = armor; it.m_shared.m_blockPower = block; it.m_shared.m_maxQuality = maxQ;
                return it;
            }
            NewPlayer();
            var helm = Gear("HelmetBronze", ItemType.Helmet, 8f, 0f, 4);
            helm.m_quality = 2;
            Inv.AddItem(helm);
            P.EquipItem(helm);
            string Tip(ItemDrop.ItemData it, bool compact = false) => ItemDrop.ItemData.GetTooltip(it, it.m_quality, false, 0f, -1, compact);
            // The leather helmet's armor of 5 against the worn helmet's 8 gives −3 in red, and the
            // header names the worn helmet's level 2.
            Assert.EndsWith("Compared to $item_helmetbronze (level 2):</color>\nArmor: <color=#FF6060>−3</color>", Tip(Gear("HelmetLeather", ItemType.Helmet, 5f, 0f)));
            // No comparison is shown for the item that is itself worn, nor in a compact tooltip.
            Assert.DoesNotContain("Compared", Tip(helm));
            Assert.DoesNotContain("Compared", Tip(Gear("HelmetLeather", ItemType.Helmet, 5f, 0f), true));

            var shield = Gear("ShieldWood", ItemType.Shield, 0f, 10f);
            Inv.AddItem(shield);
            P.EquipItem(shield);
            // The shield is still compared after HideHandItems; a gap of 0.3 in block power shows
            // as ±0 in grey.
            P.HideHandItems();
            Assert.EndsWith("Block: <color=#B0B0B0>±0</color>", Tip(Gear("ShieldOak", ItemType.Shield, 0f, 10.3f)));
            // With TooltipCompare off, even a gain of 10 in block power gets no comparison.
            Set(Cfg.TooltipCompare, false);
            Assert.DoesNotContain("Compared", Tip(Gear("ShieldOak", ItemType.Shield, 0f, 20f)));
        }

        [Fact]
        public void J25_HalfWornItemShowsAYellowBarInGridAndHotbar()
        {
            var axe = ItemPrefab("AxeBronze", ItemType.OneHandedWeapon, 1);
            axe.GetComponent<ItemDrop>().m_itemData.m_shared.m_useDurability = true;
            NewPlayer();
            // Durability 50 gives yellow (1, 0.85, 0.15), and after a step the hotbar's first slot
            // shows the same colour.
            Put(axe, 1, 0, 0).m_durability = 50f;
            var gui = Open();
            var yellow = new Color(1f, 0.85f, 0.15f, 1f);
            Assert.Equal(yellow, BarColor(Element(gui.m_playerGrid, 0, 0).m_durability));
            var bar = Singleton<HotkeyBar>();
            Host.Step();
            Assert.Equal(yellow, BarColor(bar.transform.GetChild(0).Find("durability").GetComponent<GuiBar>()));
        }

        [Fact]
        public void J25_ColourRunsRedToGreenAndBrokenOrOffKeepsTheBar()
        {
            var axe = ItemPrefab("AxeBronze", ItemType.OneHandedWeapon, 1);
            axe.GetComponent<ItemDrop>().m_itemData.m_shared.m_useDurability = true;
            NewPlayer();
            Put(axe, 1, 0, 1).m_durability = 25f;
            Put(axe, 1, 1, 1).m_durability = 75f;
            Put(axe, 1, 2, 1).m_durability = 0f;
            var gui = Open();
            // The colour runs through the half-way yellow: at 25, red stays high (0.975) and green
            // is 0.525; at 75, red falls to 0.65 and green holds 0.85. A broken item at 0 keeps
            // the plain white bar.
            Assert.Equal(new Color(0.975f, 0.525f, 0.15f, 1f), BarColor(Element(gui.m_playerGrid, 0, 1).m_durability));
            Assert.Equal(new Color(0.65f, 0.85f, 0.2f, 1f), BarColor(Element(gui.m_playerGrid, 1, 1).m_durability));
            Assert.Equal(Color.white, BarColor(Element(gui.m_playerGrid, 2, 1).m_durability));
            Set(Cfg.DurabilityColors, false);
            // Show is called again after the switch; the bar of the axe at 25 is then white too.
            gui.Show(null);
            Assert.Equal(Color.white, BarColor(Element(gui.m_playerGrid, 0, 1).m_durability));
        }
    }
}
