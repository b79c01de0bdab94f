/*
 * Tests the plugin's plant and harvest behaviour against a hosted game: bush pieces added to the
 * cultivator's table, picked bushes turning into stumps with a regrow timer, the cultivator grid
 * that plants extra cells, and bulk harvest of nearby pickables and beehives. Each test builds
 * prefabs with Host.Prefab and ItemPrefab, spawns them, advances time with Host.Step, and checks
 * objects, inventory counts, drawn GUI text, the last message or the log file. Grid width, length
 * and yaw are shared static state that the grid tests change. The constructor saves the size and
 * Dispose restores it and resets the yaw, so later tests start from the same grid.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace DranoTia.Tests
{
    /// <summary>Plants and harvest (J05-J08): cultivator bushes, bush regrow, cultivator grid, bulk harvest.</summary>
    public class PlantTests : GameTest, IDisposable
    {
        /// <summary>
        /// Grid size as configured when the test object was built, kept so Dispose can put the
        /// shared config back.
        /// </summary>
        private readonly int _width, _length;

        public PlantTests() { _width = Cfg.GridWidth.Value; _length = Cfg.GridLength.Value; }

        /// <summary>
        /// Because this class lists IDisposable itself, the interface call reaches this method and
        /// not only the base one; it restores the grid settings before the base cleanup runs.
        /// </summary>
        public new void Dispose()
        {
            Cfg.GridWidth.Value = _width;
            Cfg.GridLength.Value = _length;
            // The wheel test turns the grid to 337.5; resetting to 0 makes the next test's grid
            // face +z again.
            CultivatorGrid.GridYaw = 0f;
            base.Dispose();
        }

        /// <summary>
        /// Reads the whole log file on each use, so assertions see every line written so far in the
        /// run, not only this test's.
        /// </summary>
        private static string Log => File.ReadAllText(Path.Combine(Paths.BepInExRootPath, "LogOutput.log"));

        /// <summary>A pickable prefab that gives this item.</summary>
        private static GameObject Pickable(string name, GameObject item)
        {
            var p = Host.Prefab(name, typeof(ZNetView), typeof(Pickable), typeof(BoxCollider));
            // Picking this pickable yields the given item prefab.
            p.GetComponent<Pickable>().m_itemPrefab = item;
            return p;
        }

        /// <summary>
        /// Spawns at height 0 with no rotation; the x and z arguments set the distances that the
        /// bulk harvest tests rely on.
        /// </summary>
        private static Pickable Spawn(GameObject prefab, float x, float z = 0f) =>
            Object.Instantiate(prefab, new Vector3(x, 0f, z), Quaternion.identity).GetComponent<Pickable>();

        /// <summary>The "Cultivator" item in the ObjectDB with a PieceTable holding these pieces.</summary>
        private static ItemDrop.ItemData Cultivator(params GameObject[] pieces)
        {
            // Each call makes a fresh PieceTable holding exactly the given pieces and hangs it on
            // a new Cultivator tool item as its build pieces.
            var table = Host.Prefab("_CultivatorPieceTable", typeof(PieceTable)).GetComponent<PieceTable>();
            table.m_pieces.AddRange(pieces);
            var prefab = ItemPrefab("Cultivator", ItemDrop.ItemData.ItemType.Tool, 1);
            prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = table;
            return Item(prefab);
        }

        /// <summary>
        /// Heightmap acting as ground; the 0.5 width lets a patch cover a single grid cell, while
        /// the default 64 covers the whole field.
        /// </summary>
        private static void Ground(Vector3 pos, bool cultivated = true, float width = 64f)
        {
            var go = Make("ground", pos, typeof(Heightmap));
            go.GetComponent<Heightmap>().m_cultivated = cultivated;
            go.GetComponent<Heightmap>().m_width = width;
            go.SetActive(true);
        }

        /// <summary>The local player on cultivated ground (y 31, above the water at 30), facing +z with the
        /// cultivator in place mode on a carrot sapling, with this many seeds and a grid of w × l.</summary>
        private static (Player, Piece) Field(int seeds, int w = 3, int l = 3)
        {
            Singleton<ZoneSystem>();
            // The ground sits at y 31 under the player, so the cells of a default field are
            // cultivated and above the water.
            Ground(new Vector3(0f, 31f, 0f));
            var seed = ItemPrefab("CarrotSeeds");
            var sapling = Host.Prefab("sapling_carrot", typeof(ZNetView), typeof(Piece), typeof(Plant));
            var piece = sapling.GetComponent<Piece>();
            // Only cultivated ground is allowed, so the grid checks each cell's ground before
            // planting there.
            piece.m_cultivatedGroundOnly = true;
            // One seed per sapling; the grid's "have / need" count and its shortage message rest
            // on this amount.
            piece.m_resources = new[] { new Piece.Requirement { m_resItem = seed.GetComponent<ItemDrop>(), m_amount = 1 } };
            var player = NewPlayer(new Vector3(0f, 31f, 0f));
            // With 0 seeds nothing is added, which the free-build test uses.
            if (seeds > 0) player.GetInventory().AddItem(Item(seed, seeds));
            player.EquipItem(Cultivator(sapling));
            Cfg.GridWidth.Value = w;
            Cfg.GridLength.Value = l;
            // Two steps after the size is set, so the preview ghosts and outlines already exist
            // when a test checks them.
            Host.Steps(2);
            return (player, piece);
        }

        private static int Seeds(Player p) => p.GetInventory().CountItems("$item_carrotseeds");
        /// <summary>
        /// Only pieces with a nonzero creator ID count as placed.
        /// </summary>
        private static Piece[] Placed() => Object.FindObjectsByType<Piece>(FindObjectsSortMode.None).Where(p => p.GetCreator() != 0L).ToArray();
        /// <summary>
        /// FindObjectsByType without the include-inactive option only sees active objects, so
        /// hidden ghosts are not counted.
        /// </summary>
        private static int Count(string name) => Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Count(t => t.name == name);

        [Fact]
        public void J05_CultivatorGetsTheListedBushesAndKeepsThem()
        {
            GameObject raspberry = ItemPrefab("Raspberry"), blueberries = ItemPrefab("Blueberries");
            GameObject bush = Pickable("RaspberryBush", raspberry), wild = Pickable("Pickable_RaspberryWild", raspberry);
            GameObject blueBush = Pickable("BlueberryBush", blueberries);
            var sapling = Host.Prefab("sapling_blueberry", typeof(Piece), typeof(Plant));
            sapling.GetComponent<Plant>().m_grownPrefabs = new[] { blueBush };
            PieceTable table = Cultivator(sapling).m_shared.m_buildPieces;
            // Both raspberry prefabs drop the same item, and only one of them may end up in the
            // table.
            Singleton<ZNetScene>().m_prefabs.AddRange(new[] { wild, bush, blueBush });
            NewPlayer();
            // One step lets the plugin fill the cultivator table before the checks.
            Host.Step();

            // The raspberry bush (shortest name) costs 5 raspberries; the blueberry the cultivator can plant is skipped.
            Assert.Equal(new[] { sapling, bush }, table.m_pieces);
            var piece = bush.GetComponent<Piece>();
            var req = Assert.Single(piece.m_resources);
            Assert.Equal((raspberry.GetComponent<ItemDrop>(), 5), (req.m_resItem, req.m_amount));
            Assert.Equal("$item_raspberry", piece.m_name);
            // Log lines the plugin writes while filling the table; the second one names the single
            // bush it added.
            Assert.Contains("Blueberries kann der Kultivator schon", Log);
            Assert.Contains("Büsche/Pilze im Kultivator: 1 (RaspberryBush)", Log);

            // Another mod removes the piece and changes its cost: Recheck restores both within 5 s.
            table.m_pieces.Remove(bush);
            piece.m_resources = new[] { new Piece.Requirement { m_resItem = raspberry.GetComponent<ItemDrop>(), m_amount = 1 } };
            // 5.1 s is just past the 5 s recheck interval named above.
            Host.Step(5.1f);
            Assert.Contains(bush, table.m_pieces);
            Assert.Equal(5, Assert.Single(piece.m_resources).m_amount);
        }

        [Fact]
        public void J06_PickedBushBecomesAStumpWithARegrowTimer()
        {
            Singleton<MaterialMan>();
            var player = NewPlayer();
            var prefab = Pickable("RaspberryBush", ItemPrefab("Raspberry"));
            // The berries child is the only renderer, so the whole model lies under the hidden
            // part, which the stump needs.
            prefab.GetComponent<Pickable>().m_hideWhenPicked = Host.Child(prefab, "berries", typeof(MeshRenderer));
            var bush = Spawn(prefab, 1f);
            // Listed bushes get a 300-minute regrow time as soon as they spawn.
            Assert.Equal(300f, bush.m_respawnTimeMinutes);

            Assert.True(bush.Interact(player, false, false));
            // The picked bush shrinks to 0.4 of its size as a stump.
            Assert.Equal(Vector3.one * 0.4f, bush.transform.localScale);
            Assert.True(bush.m_hideWhenPicked.activeSelf);
            // The stump's brown tint is set through a MaterialMan override on the bush object.
            Assert.Equal(new Color(0.35f, 0.25f, 0.15f, 1f), MaterialMan.instance.m_values[bush.gameObject][ShaderProps._Color]);
            Host.Step(61f);
            // 61 s into the 300-minute timer leaves just under 299 minutes, shown as 4 h 59 min.
            Assert.Equal("$item_raspberry\nRegrows in 4 h 59 min", bush.GetHoverText());

            // Regrown: full size and colour again.
            bush.SetPicked(false);
            Assert.Equal(Vector3.one, bush.transform.localScale);
            // Regrowing removes the colour override entirely instead of setting it back to white.
            Assert.Empty(MaterialMan.instance.m_values[bush.gameObject]);
        }

        [Fact]
        public void J06_OnlyListedBushesFullyUnderTheHiddenPartBecomeStumps()
        {
            Singleton<MaterialMan>();
            var player = NewPlayer();
            // Not in the list: no regrow time, no stump, no timer.
            var carrot = Spawn(Pickable("Pickable_Carrot", ItemPrefab("Carrot")), 0f);
            Assert.Equal(0f, carrot.m_respawnTimeMinutes);
            carrot.Interact(player, false, false);
            Assert.Equal(Vector3.one, carrot.transform.localScale);
            // No regrow time means no name or timer line in the hover text.
            Assert.Equal("", carrot.GetHoverText());

            // A model partly outside m_hideWhenPicked is left as it is.
            var prefab = Pickable("MushroomBush", ItemPrefab("Mushroom"));
            prefab.GetComponent<Pickable>().m_hideWhenPicked = Host.Child(prefab, "cap", typeof(MeshRenderer));
            // A second renderer outside the hidden part, so the model is not fully covered and may
            // not become a stump.
            Host.Child(prefab, "stem", typeof(MeshRenderer));
            var mushroom = Spawn(prefab, 1f);
            mushroom.Interact(player, false, false);
            Assert.Equal(Vector3.one, mushroom.transform.localScale);
            Assert.False(MaterialMan.instance.m_values.ContainsKey(mushroom.gameObject));
            // The regrow timer still applies; no time has passed, so it reads 5 h 0 min.
            Assert.StartsWith("$item_mushroom\nRegrows in 5 h 0 min", mushroom.GetHoverText());
        }

        [Fact]
        public void J07_GridPlantsTheOtherCellsWhileSeedsLast()
        {
            var (player, piece) = Field(9);
            // A 3 × 3 grid has nine cells: the piece's own ghost plus 8 grid ghosts, and one
            // outline per cell.
            Assert.Equal(8, Count("GalrerenGridGhost"));
            Assert.Equal(9, Object.FindObjectsByType<LineRenderer>(FindObjectsSortMode.None).Length);
            // Drawn as seeds held / seeds needed for all cells.
            Assert.Contains("$item_carrotseeds: 9 / 9", GUI.Drawn);

            // One seed a plant: all nine are placed, with no shortage message.
            Assert.True(player.TryPlacePiece(piece));
            // Nine plants use all nine seeds.
            Assert.Equal(9, Placed().Length);
            Assert.Equal(0, Seeds(player));
            Assert.Null(LastMessage);

            // With 5 seeds the main plant and 4 more are placed, as the preview shows.
            foreach (var p in Placed()) Object.Destroy(p.gameObject);
            player.GetInventory().AddItem(Item(ObjectDB.instance.GetItemPrefab("CarrotSeeds"), 5));
            Host.Step();
            // Five seeds against nine cells draws the shortage warning in the preview.
            Assert.Contains("$item_carrotseeds: 5 / 9  – not enough!", GUI.Drawn);
            Assert.True(player.TryPlacePiece(piece));
            Assert.Equal(5, Placed().Length);
            Assert.Equal(0, Seeds(player));
            Assert.Equal("Grid: not enough material for all plants", LastMessage);
        }

        [Fact]
        public void J07_KeysAndWheelResizeTheGridWithinLimits()
        {
            var (player, _) = Field(10);
            // Ctrl with the right arrow widens the grid from 3 to 4.
            Press(KeyCode.LeftControl, KeyCode.RightArrow);
            Assert.Equal((4, 3), (Cfg.GridWidth.Value, Cfg.GridLength.Value));
            Assert.Equal("Grid: 4 wide × 3 long", LastMessage);
            // Ctrl with the down arrow shortens it from 3 to 2.
            Press(KeyCode.LeftControl, KeyCode.DownArrow);
            Assert.Equal(2, Cfg.GridLength.Value);

            // Alt + wheel: longer; the wheel alone turns the grid; the piece itself never turns.
            Input.mouseScrollDelta = new Vector2(0f, 1f);
            // Alt with the wheel up lengthens it from 2 to 3.
            Press(KeyCode.LeftAlt);
            Assert.Equal(3, Cfg.GridLength.Value);
            Input.mouseScrollDelta = new Vector2(0f, -1f);
            // The wheel down alone turns the grid by -22.5 degrees, so the yaw goes from 0 to
            // 337.5.
            Host.Step();
            Input.ReleaseAll();
            Assert.Equal((4, 3, 337.5f), (Cfg.GridWidth.Value, Cfg.GridLength.Value, CultivatorGrid.GridYaw));
            // The player's own placement rotation is untouched by the grid's wheel use.
            Assert.Equal(0, Util.GetField(player, "m_placeRotation"));

            // Held between 1 and 10; an unchanged size gives no message.
            Cfg.GridWidth.Value = 10;
            Cfg.GridLength.Value = 1;
            int messages = MessageHud.instance.m_messages.Count;
            Press(KeyCode.LeftControl, KeyCode.RightArrow);
            Press(KeyCode.LeftControl, KeyCode.DownArrow);
            Assert.Equal((10, 1), (Cfg.GridWidth.Value, Cfg.GridLength.Value));
            // No new message is queued when the size stays the same.
            Assert.Equal(messages, MessageHud.instance.m_messages.Count);

            // Without the Ctrl modifier the arrows do nothing; a 1 × 1 grid leaves the wheel to the piece.
            Press(KeyCode.RightArrow);
            Assert.Equal(10, Cfg.GridWidth.Value);
            Cfg.GridWidth.Value = 1;
            Input.mouseScrollDelta = new Vector2(0f, 1f);
            Host.Step();
            Input.ReleaseAll();
            // With a 1 × 1 grid the wheel goes back to the game and turns the piece from 0 to 1.
            Assert.Equal(1, Util.GetField(player, "m_placeRotation"));
            Assert.Equal(0, Count("GalrerenGridGhost"));
        }

        [Fact]
        public void J07_BlockedCellsAreSkipped()
        {
            // Cells at x -1..1, z 2..4 with the ghost at (0, 2): one not cultivated, one under water, one taken.
            Ground(new Vector3(-1f, 31f, 3f), cultivated: false, width: 0.5f);
            Ground(new Vector3(1f, 29f, 4f), width: 0.5f);
            Make("rock", new Vector3(1f, 31f, 2f), typeof(BoxCollider)).SetActive(true);
            var (player, piece) = Field(20);
            // Six free cells minus the piece's own cell leaves 5 grid ghosts.
            Assert.Equal(5, Count("GalrerenGridGhost"));
            // Three outlines whose red and green channels are both below 0.7, one for each blocked
            // cell.
            Assert.Equal(3, Object.FindObjectsByType<LineRenderer>(FindObjectsSortMode.None).Count(l => l.startColor.r < 0.7f && l.startColor.g < 0.7f));

            Assert.True(player.TryPlacePiece(piece));
            // Positions are rounded to whole cells and sorted, so the placement order doesn't
            // matter.
            var cells = Placed().Select(p => (Mathf.RoundToInt(p.transform.position.x), Mathf.RoundToInt(p.transform.position.z))).OrderBy(c => c).ToList();
            Assert.Equal(new[] { (-1, 2), (-1, 4), (0, 2), (0, 3), (0, 4), (1, 3) }, cells);
            // Six plants cost six of the 20 seeds, leaving 14.
            Assert.Equal(14, Seeds(player));
        }

        [Fact]
        public void J07_FreeBuildPlantsEveryCellWithoutSeeds()
        {
            var (player, piece) = Field(0, 2, 2);
            // With no placement cost the grid needs no seeds.
            player.m_noPlacementCost = true;
            Host.Step();
            // No seed count is drawn when nothing is needed.
            Assert.DoesNotContain(GUI.Drawn, t => t.Contains("$item_carrotseeds"));
            Assert.True(player.TryPlacePiece(piece));
            // All four cells of the 2 × 2 grid are placed with an empty inventory.
            Assert.Equal(4, Placed().Length);
        }

        [Fact]
        public void J08_PickingOnePicksTheSameNearbyAndHivesEmptyTogether()
        {
            var player = NewPlayer();
            var carrot = Pickable("Pickable_Carrot", ItemPrefab("Carrot"));
            // Carrots at distances 0, 3, 6 and 10 from the first one; picking it takes the ones at
            // 3 and 6 but not the one at 10.
            Pickable first = Spawn(carrot, 0f), near = Spawn(carrot, 3f), edge = Spawn(carrot, 0f, 6f), far = Spawn(carrot, 10f);
            Assert.True(first.Interact(player, false, false));
            Assert.True(near.GetPicked() && edge.GetPicked());
            Assert.False(far.GetPicked());
            Assert.Equal(3, player.GetInventory().CountItems("$item_carrot"));

            // Sets a hive's honey level in its ZDO, where the game reads it.
            Beehive Hive(float x, int level)
            {
                var h = Make<Beehive>(new Vector3(x, 0f, 30f));
                h.GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_level, level);
                return h;
            }
            // Around the main hive at x 20: full 2 m away, some 5 m, empty 1 m, distant 10 m.
            Beehive main = Hive(20f, 2), full = Hive(22f, 4), some = Hive(25f, 1), empty = Hive(21f, 0), distant = Hive(30f, 3);
            Assert.True(main.Interact(player, false, false));
            Assert.All(new[] { main, full, some }, h => Assert.Equal(0, h.GetComponent<ZNetView>().GetZDO().GetInt(ZDOVars.s_level)));
            Assert.Equal(3, distant.GetComponent<ZNetView>().GetZDO().GetInt(ZDOVars.s_level));
            // Only hives that had honey count, so the empty hive is left out of the "2 more".
            Assert.Equal("2 more beehives emptied", LastMessage);
        }

        [Fact]
        public void J08_SameTypeMaxAndHoldLimitTheBulkHarvest()
        {
            var player = NewPlayer();
            var carrot = Pickable("Pickable_Carrot", ItemPrefab("Carrot"));
            var turnip = Spawn(Pickable("Pickable_Turnip", ItemPrefab("Turnip")), 1f);
            Pickable a = Spawn(carrot, 0f), b = Spawn(carrot, 2f), c = Spawn(carrot, 4f);

            // Held repeats pick only the one.
            a.Interact(player, true, false);
            Assert.False(b.GetPicked() || c.GetPicked() || turnip.GetPicked());
            // Unpicks it so the next interaction can pick it again.
            a.SetPicked(false);

            // Same type only, and at most HarvestMax more.
            Set(Cfg.HarvestMax, 1);
            a.Interact(player, false, false);
            Assert.Equal(1, new[] { b, c }.Count(p => p.GetPicked()));
            Assert.False(turnip.GetPicked());

            // With the same-type rule off, the turnip is picked too.
            Set(Cfg.HarvestSameType, false);
            Set(Cfg.HarvestMax, 100);
            a.SetPicked(false);
            a.Interact(player, false, false);
            Assert.True(b.GetPicked() && c.GetPicked() && turnip.GetPicked());
        }
    }
}
