/*
 * Exercises the world-side tweaks against a test host. Each test sets config entries through Set,
 * builds scene objects or prefabs, advances time with Host.Step or Host.Steps, and then checks the
 * fields or ZDO values the tweaks leave behind. Placed and ItemDropPrefab build the objects most
 * tests share, and Fuel reads the networked fuel value back. Several tests turn a section off at
 * the end to show that the game's own values return. Every Set is followed by a step, a new object
 * or an explicit Apply call before the assertion that depends on it.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace DranoTia.Tests
{
    public class WorldTests : GameTest
    {
        /// <summary>A scene object named like a placed prefab, with a ZNetView, woken at once.</summary>
        private static GameObject Placed(string name, Vector3 pos, params Type[] components)
        {
            // The "(Clone)" suffix matches how Unity names instantiated prefabs, so the name-based
            // checks see a placed piece. ZNetView is always in the list, so Fuel and the state
            // reads find a ZDO on every placed object.
            var go = Make(name + "(Clone)", pos, new[] { typeof(ZNetView) }.Concat(components).ToArray());
            go.SetActive(true);
            return go;
        }

        /// <summary>
        /// Seeds the shared item data with known stack, weight and movement values, so each
        /// assertion can compare the tweaked numbers against these originals.
        /// </summary>
        private static GameObject ItemDropPrefab(string name, int maxStack, float weight, float movement = 0f)
        {
            var prefab = Host.Prefab(name, typeof(ItemDrop));
            var shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_maxStackSize = maxStack;
            shared.m_weight = weight;
            shared.m_movementModifier = movement;
            return prefab;
        }

        /// <summary>
        /// Only valid on objects that carry a ZNetView, such as those built by Placed.
        /// </summary>
        private static float Fuel(GameObject go) => go.GetComponent<ZNetView>().GetZDO().GetFloat("fuel");

        [Fact]
        public void J35_NewPlayerGetsCarryWeightAndDistances()
        {
            var p = NewPlayer();
            // With the section on, a new player gets 1800 carry weight, 50 place distance, 10
            // interact distance and 30 auto-pickup range, compared in that order.
            Assert.Equal(new[] { 1800f, 50f, 10f, 30f }, new[] { p.m_maxCarryWeight, p.m_maxPlaceDistance, p.m_maxInteractDistance, p.m_autoPickupRange });

            // With the section off the game's values stay.
            Set(Cfg.PlayerEnabled, false);
            var q = Make<Player>(Vector3.zero);
            Assert.Equal(new[] { 300f, 5f, 5f, 2f }, new[] { q.m_maxCarryWeight, q.m_maxPlaceDistance, q.m_maxInteractDistance, q.m_autoPickupRange });
        }

        [Fact]
        public void J36_ObjectDbItemsStackWeighAndFloatFromTheirOwnValues()
        {
            var wood = ItemDropPrefab("Wood", 50, 2f);
            var armor = ItemDropPrefab("ArmorIronChest", 1, 20f, -0.05f);
            var fast = ItemDropPrefab("CapeFast", 1, 1f, 0.1f);
            var iron = ItemDropPrefab("Iron", 30, 1f);
            var items = new[] { wood, armor, fast, iron };
            ItemDrop.ItemData.SharedData S(GameObject g) => g.GetComponent<ItemDrop>().m_itemData.m_shared;

            // Waking an ObjectDB with these prefabs applies the item tweaks. Wood's stack goes
            // from 50 to 1000 and its weight halves from 2 to 1. Armor weight 20 becomes 10 and
            // its -0.05 movement penalty is cleared to 0, while the cape's positive 0.1 is kept.
            Make<ObjectDB>(Vector3.zero, db => db.m_items.AddRange(items));
            Assert.Equal((1000, 1f), (S(wood).m_maxStackSize, S(wood).m_weight));
            Assert.Equal((1, 10f, 0f), (S(armor).m_maxStackSize, S(armor).m_weight, S(armor).m_movementModifier));
            Assert.Equal(0.1f, S(fast).m_movementModifier);
            Assert.NotNull(wood.GetComponent<Floating>());
            Assert.Null(iron.GetComponent<Floating>());

            // The next world's ObjectDB wakes with the same prefabs: nothing grows further.
            Make<ObjectDB>(Vector3.zero, db => db.m_items.AddRange(items));
            // A second wake over the same, already tweaked prefabs still reads 1000 and 1 and
            // leaves a single Floating, so the tweaks are not compounded.
            Assert.Equal((1000, 1f), (S(wood).m_maxStackSize, S(wood).m_weight));
            Assert.Single(wood.GetComponents<Floating>());

            // Put on the no-float list, wood stops floating; an item that floats on its own keeps its one Floating.
            var log = ItemDropPrefab("FineWood", 50, 2f);
            // FineWood carries its own Floating before any tweak runs. The asserts below show that
            // the no-float list removes wood's added Floating but leaves FineWood's own one.
            log.AddComponent<Floating>();
            Make<ObjectDB>(Vector3.zero, db => db.m_items.AddRange(items.Append(log)));
            Set(Cfg.NoFloatItems, "Wood,Iron,FineWood");
            // Apply re-runs the tweaks on the current ObjectDB, so the new comma-separated list
            // takes effect before the checks.
            ItemTweaks.Apply(ObjectDB.instance);
            Assert.Null(wood.GetComponent<Floating>());
            Assert.Single(log.GetComponents<Floating>());

            // Off: back to the items' own values.
            Set(Cfg.ItemsEnabled, false);
            Set(Cfg.NoMovementPenalty, false);
            // With both the items section and NoMovementPenalty off, re-applying restores stack
            // 50, weight 2 and the armor's -0.05.
            ItemTweaks.Apply(ObjectDB.instance);
            Assert.Equal((50, 2f), (S(wood).m_maxStackSize, S(wood).m_weight));
            Assert.Equal(-0.05f, S(armor).m_movementModifier);
        }

        [Fact]
        public void J37_FiresAndCookingStationsKeepFullFuelAndSmokeSpawnsNothing()
        {
            Set(Cfg.FireBraziers, false);
            var campfire = Placed("fire_pit", Vector3.zero, typeof(Fireplace));
            var brazier = Placed("piece_brazierfloor01", Vector3.zero, typeof(Fireplace));
            var oven = Placed("piece_oven", Vector3.zero, typeof(CookingStation));
            oven.GetComponent<CookingStation>().m_useFuel = true;
            // Every fuel user starts at 1, so a refill shows up as a jump and normal burning as a
            // small drop.
            foreach (var go in new[] { campfire, brazier, oven }) go.GetComponent<ZNetView>().GetZDO().Set("fuel", 1f);
            var smoke = Placed("smokespawner", Vector3.zero, typeof(SmokeSpawner)).GetComponent<SmokeSpawner>();
            smoke.m_smokePrefab = Host.Prefab("smoke");

            Host.Step();
            // Braziers are excluded by the setting above. After one step the campfire and oven
            // read close to 10, while the brazier has only burned a little below 1.
            Assert.InRange(Fuel(campfire), 9.9f, 10f);
            Assert.InRange(Fuel(oven), 9.9f, 10f);
            Assert.InRange(Fuel(brazier), 0.9f, 1f);
            Assert.Null(GameObject.Find("smoke(Clone)"));

            Set(Cfg.NoSmoke, false);
            Host.Step();
            // A smoke clone appears only once NoSmoke is off, which shows that the first step
            // suppressed spawning.
            Assert.NotNull(GameObject.Find("smoke(Clone)"));
        }

        [Fact]
        public void FireKindsFollowTheirPrefabNames()
        {
            Set(Cfg.FireCampfire, true);
            Set(Cfg.FireBraziers, false);
            Set(Cfg.FireOther, false);
            // NoFuelFor decides from the placed object's name. Iron fire pits and bonfires count
            // as campfires. Ceiling braziers, torches, hearths, bathtubs and unknown modded fires
            // stay fueled while FireBraziers and FireOther are off.
            bool NoFuel(string prefab) => Fireplace_UpdateFireplace.NoFuelFor(Placed(prefab, Vector3.zero, typeof(Fireplace)).GetComponent<Fireplace>());
            Assert.True(NoFuel("fire_pit_iron"));
            Assert.True(NoFuel("bonfire"));
            Assert.False(NoFuel("piece_brazierceiling01"));
            Assert.False(NoFuel("piece_groundtorch_wood"));
            Assert.False(NoFuel("hearth"));
            Assert.False(NoFuel("piece_bathtub"));
            Assert.False(NoFuel("some_modded_fire"));
            Set(Cfg.FireBraziers, true);
            // The same check turns true for a floor brazier once FireBraziers is on.
            Assert.True(NoFuel("piece_brazierfloor01"));
        }

        [Fact]
        public void J38_PiecesTakeNoWearStationsReachFarVehiclesComeApart()
        {
            // A water level of 30 puts the wall, at height 10, under water, so with the section
            // off it takes water wear as well as weather wear.
            Singleton<ZoneSystem>().m_waterLevel = 30f;
            var piece = Placed("woodwall", new Vector3(0, 10, 0), typeof(WearNTear)).GetComponent<WearNTear>();

            var marker = new GameObject("AreaMarker");
            marker.AddComponent<CircleProjector>();
            var bench = Make<CraftingStation>(Vector3.zero, s => s.m_areaMarker = marker);

            var ship = Host.Prefab("Karve", typeof(Piece), typeof(Ship));
            var cart = Host.Prefab("Cart", typeof(Piece), typeof(Vagon));
            var chopping = Host.Prefab("piece_chopping_block", typeof(Piece), typeof(StationExtension));
            // Ship and cart start as non-removable, and the chopping block starts at reach 3 with
            // space 1.5, so the asserts show each value changed after the prefabs are registered
            // with a ZNetScene.
            ship.GetComponent<Piece>().m_canBeRemoved = cart.GetComponent<Piece>().m_canBeRemoved = false;
            chopping.GetComponent<StationExtension>().m_maxStationDistance = 3f;
            chopping.GetComponent<Piece>().m_spaceRequirement = 1.5f;
            Make<ZNetScene>(Vector3.zero, s => s.m_prefabs.AddRange(new[] { ship, cart, chopping }));

            // Ten steps of 0.1 s give one second. The wall stays at 100 health, the bench reaches
            // build range 100 with no roof needed and its marker radius follows, and the chopping
            // block's reach becomes 5 with no space requirement.
            Host.Steps(10, 0.1f);
            Assert.Equal(100f, piece.m_health);
            Assert.Equal((100f, false, 100f), (bench.m_rangeBuild, bench.m_craftRequireRoof, marker.GetComponent<CircleProjector>().m_radius));
            Assert.True(ship.GetComponent<Piece>().m_canBeRemoved);
            Assert.True(cart.GetComponent<Piece>().m_canBeRemoved);
            Assert.Equal((5f, 0f), (chopping.GetComponent<StationExtension>().m_maxStationDistance, chopping.GetComponent<Piece>().m_spaceRequirement));

            // Section off: weather and water wear the piece again.
            Set(Cfg.BuildingEnabled, false);
            Host.Steps(10, 0.1f);
            // The same second with the section off takes 2 health away, checked to 3 decimals.
            Assert.Equal(98f, piece.m_health, 3);
        }

        [Fact]
        public void J39_MistStopsTurretsIgnorePlayersAndTamesDoorsCloseBehindYou()
        {
            Set(Cfg.NoMist, true);
            var mist = Placed("Mistlands_Mist", Vector3.zero, typeof(ParticleSystem), typeof(ParticleMist));
            Assert.False(mist.GetComponent<ParticleSystem>().isPlaying);
            Assert.False(mist.GetComponent<ParticleMist>().enabled);
            var turret = Make<Turret>(Vector3.zero);
            Assert.False(turret.m_targetPlayers);
            Assert.False(turret.m_targetTamed);

            var player = NewPlayer(new Vector3(1, 0, 0));
            var door = Make<Door>(Vector3.zero);
            var locked = Make<Door>(Vector3.zero, d => d.m_keyItem = ItemPrefab("CryptKey").GetComponent<ItemDrop>());
            var zdo = door.GetComponent<ZNetView>().GetZDO();
            // The player stands 1 unit from both doors and opens them, which sets state to 1. The
            // locked door has a key item and serves as the case that auto-closing leaves alone.
            Assert.True(door.Interact(player, false, false));
            Assert.True(locked.Interact(player, false, false));
            Assert.Equal(1, zdo.GetInt("state"));

            Host.Steps(150, 0.02f);
            Assert.Equal(1, zdo.GetInt("state")); // 3 s, the player still stands there
            // Moving 20 units away starts the close timer. After 95 steps (1.9 s) the door is
            // still open, and after 35 more (2.6 s in total) it reads 0, so the delay lies between
            // those two times.
            player.transform.position = new Vector3(20, 0, 0);
            Host.Steps(95, 0.02f);
            Assert.Equal(1, zdo.GetInt("state")); // 1.9 s after leaving
            Host.Steps(35, 0.02f);
            Assert.Equal(0, zdo.GetInt("state"));
            Assert.Equal(1, locked.GetComponent<ZNetView>().GetZDO().GetInt("state")); // needs a key: stays open
        }

        [Fact]
        public void J40_DayAndNightMinutesSetTheCycleAndDayTakesItsShare()
        {
            Set(Cfg.DayMinutes, 42f);
            Set(Cfg.NightMinutes, 9f);
            // 42 plus 9 minutes is 51 minutes, or 3060 s per cycle. Five full cycles plus 1530 s
            // is exactly half way, which maps to 0.5.
            Singleton<ZNet>().m_netTime = 5 * 3060 + 1530;
            var env = Make<EnvMan>(Vector3.zero);
            Assert.Equal(3060L, env.m_dayLengthSec);
            Assert.Equal(0.5f, env.GetDayFraction(), 4);
            // The night's 9 minutes: morning (0.25) comes 4.5 minutes after midnight.
            ZNet.instance.m_netTime = 5 * 3060 + 270;
            // The night's 540 s are split evenly around midnight, so 270 s into the cycle is
            // morning at 0.25, and 135 s maps to half of that, 0.125.
            Assert.Equal(0.25f, env.GetDayFraction(), 4);
            ZNet.instance.m_netTime = 5 * 3060 + 135;
            Assert.Equal(0.125f, env.GetDayFraction(), 4);
        }

        [Fact]
        public void DayShareIsClampedSoNightNeverVanishes()
        {
            Set(Cfg.DayMinutes, 600f);
            Set(Cfg.NightMinutes, 1f);
            // 600 plus 1 minutes make a 36060 s cycle, and this time is 1 % into it.
            Singleton<ZNet>().m_netTime = 36060 * 0.01;
            var env = Make<EnvMan>(Vector3.zero);
            Assert.Equal(36060L, env.m_dayLengthSec);
            // Share 0.95: the night keeps 5 %, so 1 % of the cycle is still deep night.
            Assert.Equal(0.1f, env.GetDayFraction(), 3);
            ZNet.instance.m_netTime = 36060 * 0.99;
            Assert.Equal(0.9f, env.GetDayFraction(), 3);
        }

        [Fact]
        public void J41_ClockShowsDayRealAndGameTimeAndHidesWithTheInventory()
        {
            Set(Cfg.DayMinutes, 42f);
            Set(Cfg.NightMinutes, 9f);
            NewPlayer();
            // Three full cycles plus half a cycle shows as Day 3 with a game clock of 12:00.
            ZNet.instance.m_netTime = 3 * 3060 + 1530.5;
            Make<EnvMan>(Vector3.zero);
            Host.Step();
            string clock = GUI.Drawn.LastOrDefault(t => t.StartsWith("Day "));
            Assert.NotNull(clock);
            // The real-life time is matched only as two-digit hours and minutes because it follows
            // the machine clock. The colors, line breaks and line order must match exactly.
            Assert.Matches(new Regex(@"^Day 3\n<color=#ffffff>Real Life \d\d:\d\d</color>\n<color=#ffc93c>Valheim 12:00</color>$"), clock);

            // Opening the inventory must hide the clock on the very next step.
            Singleton<InventoryGui>().Show(null);
            Host.Step();
            Assert.DoesNotContain(GUI.Drawn, t => t.StartsWith("Day "));
        }

        [Fact]
        public void J42_TrophyDropChanceFollowsThePercent()
        {
            var trophy = ItemPrefab("TrophyBoar", ItemDrop.ItemData.ItemType.Trophy);
            var meat = ItemPrefab("RawMeat");
            CharacterDrop Boar() => Make<CharacterDrop>(Vector3.zero, d =>
            {
                d.m_drops.Add(new CharacterDrop.Drop { m_prefab = trophy, m_chance = 0.15f });
                d.m_drops.Add(new CharacterDrop.Drop { m_prefab = meat, m_chance = 0.5f });
            });
            Set(Cfg.TrophyFactor, "20");
            var boar = Boar();
            Host.Step();
            Set(Cfg.TrophyFactor, "Vanilla");
            var vanilla = Boar();
            Host.Step();
            // A factor of 20 turns the trophy's 0.15 into 0.2, and "Vanilla" leaves it at 0.15.
            // The non-trophy meat keeps 0.5 either way, and the first boar keeps 0.2 after the
            // setting switches back.
            Assert.Equal(new[] { 0.2f, 0.5f }, boar.m_drops.Select(d => d.m_chance));
            Assert.Equal(new[] { 0.15f, 0.5f }, vanilla.m_drops.Select(d => d.m_chance));
        }

        [Fact]
        public void TrophyPercentIsReadLeniently()
        {
            var trophy = ItemPrefab("TrophyNeck", ItemDrop.ItemData.ItemType.Trophy);
            float Chance(string percent)
            {
                Set(Cfg.TrophyFactor, percent);
                var d = Make<CharacterDrop>(Vector3.zero, c => c.m_drops.Add(new CharacterDrop.Drop { m_prefab = trophy, m_chance = 0.15f }));
                Host.Step();
                return d.m_drops[0].m_chance;
            }
            // A value above 100 caps the chance at 1. A comma decimal with surrounding spaces and
            // a percent sign still parses, so " 12,5 % " gives 0.125.
            Assert.Equal(1f, Chance("150"));
            Assert.Equal(0.125f, Chance(" 12,5 % "));
        }
    }
}
