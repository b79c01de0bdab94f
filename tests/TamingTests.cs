/*
 * Tests the taming features on creatures built by Animal. These cover the Alt+F, Alt+G and Alt+H
 * commands, pulling lost followers back and taking them along on teleports, and creatures eating
 * from chests. They also cover rescue from death, offspring levels, extra level stars in the enemy
 * HUD, the Tame skill's effect on damage, and timers in hover texts. Time passes only through
 * Host.Step, so checks on timed behaviour step the host after setting up a scene, while commands,
 * damage and teleports act within the call.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace DranoTia.Tests
{
    public class TamingTests : GameTest
    {
        /// <summary>A creature with ZNetView, Character, MonsterAI and Tameable (and any extra components), woken as the game spawns it.</summary>
        private static Character Animal(Vector3 pos, bool tamed = true, params Type[] extra)
        {
            var go = new GameObject("Wolf");
            go.SetActive(false);
            go.transform.position = pos;
            go.AddComponent<ZNetView>();
            var c = go.AddComponent<Character>();
            c.m_name = "Wolf";
            c.m_health = 200f;
            c.m_tamed = tamed;
            go.AddComponent<MonsterAI>();
            go.AddComponent<Tameable>();
            foreach (Type t in extra) go.AddComponent(t);
            go.SetActive(true);
            return c;
        }

        private static GameObject Follow(Character c) => c.GetComponent<MonsterAI>().GetFollowTarget();
        private static float Dist(Component a, Component b) => Vector3.Distance(a.transform.position, b.transform.position);
        /// <summary>
        /// Builds plain damage from an attacker, which may be null for a death with no attacker.
        /// </summary>
        private static HitData Hit(float damage, Character attacker) => new HitData { m_damage = { m_damage = damage }, m_attacker = attacker };
        private static float TameSkill(Player p) => p.GetSkills().GetSkillLevel(CustomSkills.Tame);

        [Fact]
        public void J09_TamingValuesAreSetWhenCreaturesWake()
        {
            NewPlayer();
            var wolf = Animal(new Vector3(5, 0, 0), false, typeof(Procreation), typeof(Growup));
            Host.Step();
            var tameable = wolf.GetComponent<Tameable>();
            // With taming on, a woken creature gets a 5 s taming time, is commandable, needs 2
            // love points, carries for 30 s, has a creature cap of 18 and grows up in 900 s.
            Assert.Equal(5f, tameable.m_tamingTime);
            Assert.True(tameable.m_commandable);
            var proc = wolf.GetComponent<Procreation>();
            Assert.Equal((2, 30f, 18), (proc.m_requiredLovePoints, proc.m_pregnancyDuration, proc.m_maxCreatures));
            Assert.Equal(900f, wolf.GetComponent<Growup>().m_growTime);

            // Switched off, the creature keeps its own values.
            Set(Cfg.TamingEnabled, false);
            var boar = Animal(Vector3.zero, false, typeof(Growup));
            Host.Step();
            // 1800 s, not commandable and 60 s are the components' own values, left as they are
            // when taming is off.
            Assert.Equal((1800f, false), (boar.GetComponent<Tameable>().m_tamingTime, boar.GetComponent<Tameable>().m_commandable));
            Assert.Equal(60f, boar.GetComponent<Growup>().m_growTime);
        }

        [Fact]
        public void J10_KeysMakeTamesFollowStayAndComeBack()
        {
            var player = NewPlayer();
            var a = Animal(new Vector3(10, 0, 0));
            var b = Animal(new Vector3(0, 0, 20));
            var far = Animal(new Vector3(31, 0, 0));
            var wild = Animal(new Vector3(5, 0, 0), false);

            // Alt+F takes tamed creatures within 30 m: a at 10 m and b at 20 m follow, while far
            // at 31 m and the wild one do not.
            Press(KeyCode.LeftAlt, KeyCode.F);
            Assert.Equal("2 animals follow you", LastMessage);
            Assert.Equal(player.gameObject, Follow(a));
            Assert.Equal(player.gameObject, Follow(b));
            Assert.Null(Follow(far));
            Assert.Null(Follow(wild));

            // b is moved to 25 m first. Alt+H then brings both followers within 5 m of the player,
            // more than 0.5 m apart rather than on one spot.
            b.transform.position = new Vector3(0, 0, 25);
            Press(KeyCode.LeftAlt, KeyCode.H);
            Assert.Equal("2 animals called to you", LastMessage);
            Assert.True(Dist(a, player) < 5f && Dist(b, player) < 5f && Dist(a, b) > 0.5f);
            // The ZDO position is updated along with the transform, so the stored position matches
            // the moved creature.
            Assert.Equal(b.transform.position, b.GetComponent<ZNetView>().GetZDO().GetPosition());

            Press(KeyCode.LeftAlt, KeyCode.G);
            Assert.Equal("2 animals stay here", LastMessage);
            Assert.Null(Follow(a));
            Assert.Null(Follow(b));
        }

        [Fact]
        public void J10_CommandsLeaveOthersAloneAndWaitForFreeInput()
        {
            var player = NewPlayer();
            var other = Make<Player>(new Vector3(3, 0, 0));
            var mine = Animal(new Vector3(30, 0, 0));
            var theirs = Animal(new Vector3(4, 0, 0));
            // theirs follows the other player, and the first Stay must leave it that way.
            theirs.GetComponent<Tameable>().Command(other);

            // Stay only touches tames that follow this player.
            Press(KeyCode.LeftAlt, KeyCode.G);
            Assert.Equal("0 animals stay here", LastMessage);
            Assert.Equal(other.gameObject, Follow(theirs));

            // Follow takes a tame at exactly 30 m and one following another player; followers are not switched to stay.
            Press(KeyCode.LeftAlt, KeyCode.F);
            Assert.Equal("2 animals follow you", LastMessage);
            // A second Follow finds nobody new and reports 0, so Follow never toggles followers to
            // stay.
            Press(KeyCode.LeftAlt, KeyCode.F);
            Assert.Equal("0 animals follow you", LastMessage);
            Assert.Equal(player.gameObject, Follow(mine));
            Assert.Equal(player.gameObject, Follow(theirs));

            // An open menu blocks the keys; Alt alone is not the shortcut.
            Menu.m_visible = true;
            // Neither the shortcut with a menu open nor G without Alt reaches a command, so mine
            // still follows.
            Press(KeyCode.LeftAlt, KeyCode.G);
            Menu.m_visible = false;
            Press(KeyCode.G);
            Assert.Equal(player.gameObject, Follow(mine));
        }

        [Fact]
        public void J11_LostFollowersArePulledBackAndTravelThroughPortals()
        {
            var player = NewPlayer();
            var lost = Animal(new Vector3(45, 0, 0));
            var near = Animal(new Vector3(0, 0, 35));
            lost.GetComponent<Tameable>().Command(player);
            near.GetComponent<Tameable>().Command(player);
            // After 2.1 s the follower at 45 m is within 5 m of the player, while the one at 35 m
            // has not moved at all.
            Host.Step(2.1f);
            Assert.True(Dist(lost, player) < 5f);
            Assert.Equal(new Vector3(0, 0, 35), near.transform.position);

            var waiting = Animal(new Vector3(0, 0, -10));
            // Followers go along with the teleport: lost, now beside the player, and near at 49 m
            // both end within 5 m of the destination. waiting, which follows nobody, stays put.
            near.transform.position = new Vector3(0, 0, 49);
            var dest = new Vector3(1000, 0, 1000);
            Assert.True(player.TeleportTo(dest, Quaternion.identity, true));
            Assert.True(Vector3.Distance(lost.transform.position, dest) < 5f);
            Assert.True(Vector3.Distance(near.transform.position, dest) < 5f);
            Assert.Equal(new Vector3(0, 0, -10), waiting.transform.position);
            // The followers moved during the call, but the player reaches the destination only
            // after a step.
            Host.Step();
            Assert.Equal(dest, player.transform.position);
        }

        [Fact]
        public void J11_TamesStayWhenNoTeleportHappensOrTheyAreTooFar()
        {
            var player = NewPlayer();
            var tame = Animal(new Vector3(5, 0, 0));
            var far = Animal(new Vector3(51, 0, 0));
            tame.GetComponent<Tameable>().Command(player);
            far.GetComponent<Tameable>().Command(player);
            Assert.True(player.TeleportTo(new Vector3(500, 0, 0), Quaternion.identity, true));
            // The follower at 51 m is too far to come along.
            Assert.Equal(new Vector3(51, 0, 0), far.transform.position);
            // A second call while teleporting returns false: nobody moves again.
            Vector3 at = tame.transform.position;
            Assert.False(player.TeleportTo(new Vector3(-500, 0, 0), Quaternion.identity, true));
            Assert.Equal(at, tame.transform.position);

            // A remote player's teleport does not take the local player's tames.
            Host.Step();
            var other = Make<Player>(player.transform.position);
            Assert.True(other.TeleportTo(Vector3.zero, Quaternion.identity, true));
            Assert.Equal(at, tame.transform.position);
        }

        private static GameObject Meat => ItemPrefab("RawMeat");

        private static Character Eater(Vector3 pos, bool tamed, params GameObject[] foods)
        {
            var c = Animal(pos, tamed);
            // Sets the foods in order. J12 shows that the first one listed is eaten first when a
            // chest holds several.
            c.GetComponent<MonsterAI>().m_consumeItems = foods.Select(f => f.GetComponent<ItemDrop>()).ToList();
            return c;
        }

        private static Container Stocked(Vector3 pos, GameObject food, int n)
        {
            var chest = Chest(pos);
            chest.GetInventory().AddItem(Item(food, n));
            return chest;
        }

        [Fact]
        public void J12_HungryTameEatsFromANearbyChest()
        {
            var player = NewPlayer();
            var wolf = Eater(new Vector3(20, 0, 0), true, Meat);
            var chest = Stocked(new Vector3(25, 0, 0), Meat, 3);
            // One 5.1 s step covers a feeding cycle: the hungry wolf 5 m from the chest eats one
            // meat (3 to 2), is fed, and the player gains 2 Tame skill.
            Host.Step(5.1f);
            Assert.Equal(2, chest.GetInventory().CountItems("$item_rawmeat"));
            Assert.False(wolf.GetComponent<Tameable>().IsHungry());
            Assert.Equal(2f, TameSkill(player));
            // The fed wolf eats nothing in the next cycle, so the count stays at 2.
            Host.Step(5.1f);
            Assert.Equal(2, chest.GetInventory().CountItems("$item_rawmeat"));
        }

        [Fact]
        public void J12_FeedingRulesRangeAlertnessAndFoodOrder()
        {
            NewPlayer();
            var berries = ItemPrefab("Raspberry");
            // wild lists berries before meat and its chest holds both. alerted is set alerted, and
            // its chest stays full.
            var wild = Eater(new Vector3(10, 0, 0), false, berries, Meat);
            var alerted = Eater(new Vector3(-10, 0, 0), false, Meat);
            alerted.GetComponent<MonsterAI>().SetAlerted(true);
            // distant is 5 m from a chest but 65 m out, and stays hungry. noChest has one chest 11
            // m away and one 5 m away that is in use, and eats from neither.
            var distant = Eater(new Vector3(0, 0, 65), true, Meat);
            var noChest = Eater(new Vector3(0, 0, -30), true, Meat);
            var both = Stocked(new Vector3(10, 0, 5), Meat, 5);
            both.GetInventory().AddItem(Item(berries, 5));
            var alertedChest = Stocked(new Vector3(-10, 0, 5), Meat, 5);
            Stocked(new Vector3(0, 0, 60), Meat, 5);
            var outOfReach = Stocked(new Vector3(0, 0, -41), Meat, 5);
            var inUse = Stocked(new Vector3(0, 0, -25), Meat, 5);
            inUse.m_inUse = true;

            Host.Step(5.1f);
            // The first listed food is eaten, one item per cycle.
            Assert.Equal((4, 5), (both.GetInventory().CountItems("$item_raspberry"), both.GetInventory().CountItems("$item_rawmeat")));
            Assert.False(wild.GetComponent<Tameable>().IsHungry());
            Assert.Equal(5, alertedChest.GetInventory().CountItems("$item_rawmeat"));
            Assert.True(distant.GetComponent<Tameable>().IsHungry());
            Assert.True(noChest.GetComponent<Tameable>().IsHungry());
            Assert.Equal(5, outOfReach.GetInventory().CountItems("$item_rawmeat"));
            Assert.Equal(5, inUse.GetInventory().CountItems("$item_rawmeat"));

            // Wild creatures may be kept from the chests.
            Set(Cfg.WildEatFromChests, false);
            // Resetting the fed duration makes wild hungry again, so only the switch keeps the
            // berries at 4.
            wild.GetComponent<Tameable>().m_fedDuration = 0f;
            Host.Step(5.1f);
            Assert.Equal(4, both.GetInventory().CountItems("$item_raspberry"));
        }

        [Fact]
        public void J13_TameKilledByAMonsterIsRescued()
        {
            var player = NewPlayer();
            var wolf = Animal(new Vector3(10, 0, 0));
            var troll = Animal(new Vector3(12, 0, 0), false);
            // Lethal damage of 500 from a wild creature leaves the tame alive at 25 % of 200,
            // which is 50, with a message naming it.
            wolf.RPC_Damage(0L, Hit(500f, troll));
            Host.Step();
            // Unity's bool conversion tells whether the object still exists after the step.
            Assert.True(wolf);
            Assert.False(wolf.IsDead());
            Assert.Equal(50f, wolf.GetHealth());
            Assert.Equal("Wolf was rescued (25 % health)", LastMessage);

            // Killed by a player it dies; so does a wild creature.
            wolf.RPC_Damage(0L, Hit(500f, player));
            troll.RPC_Damage(0L, Hit(500f, wolf));
            Host.Step();
            Assert.False(wolf);
            Assert.False(troll);
            // Neither death adds a message, so only the rescue message is there.
            Assert.Single(MessageHud.instance.m_messages);

            // A tame dying far away without any attacker is rescued too; the local player is told.
            var far = Animal(new Vector3(100, 0, 0));
            far.RPC_Damage(0L, Hit(500f, null));
            // The rescue happens within the damage call, with no step: health is 50 and the
            // message count is 2.
            Assert.Equal((50f, 2), (far.GetHealth(), MessageHud.instance.m_messages.Count));

            // Without protection a tame dies like any other.
            Set(Cfg.ProtectTames, false);
            var boar = Animal(Vector3.zero);
            boar.RPC_Damage(0L, Hit(500f, null));
            Host.Step();
            Assert.False(boar);
        }

        private static Character Offspring(int motherLevel)
        {
            var mother = Animal(Vector3.zero, true, typeof(Procreation));
            mother.SetLevel(motherLevel);
            var proc = mother.GetComponent<Procreation>();
            proc.m_offspring = Host.Prefab("Wolf_cub", typeof(ZNetView), typeof(Character));
            // Snapshots all characters before Procreate, so the single new one is the cub.
            var before = Character.GetAllCharacters().ToList();
            proc.Procreate();
            return Character.GetAllCharacters().Except(before).Single();
        }

        [Fact]
        public void J14_OffspringGainsAStarUpToLevelSix()
        {
            NewPlayer();
            // A level 2 mother gives a level 3 cub, but a level 6 mother still gives 6.
            Assert.Equal(3, Offspring(2).GetLevel());
            Assert.Equal(6, Offspring(6).GetLevel());
        }

        [Fact]
        public void J14_OffspringRulesChanceCapAndOtherLevels()
        {
            NewPlayer();
            // With the cap at 3, mothers at 3 and 5 give cubs at 3 and 5: the cap stops the gain
            // without putting a cub below its mother.
            Set(Cfg.OffspringMaxLevel, 3);
            Assert.Equal(3, Offspring(3).GetLevel());
            Assert.Equal(5, Offspring(5).GetLevel());
            // With a chance of 0 there is no star, so level 2 stays 2.
            Set(Cfg.OffspringStarChance, 0);
            Assert.Equal(2, Offspring(2).GetLevel());
            // Outside Procreate a level is kept as set.
            Set(Cfg.OffspringStarChance, 100);
            var c = Animal(Vector3.zero);
            c.SetLevel(2);
            Assert.Equal(2, c.GetLevel());
        }

        [Fact]
        public void J15_HighLevelCreatureShowsExtraStars()
        {
            NewPlayer();
            var hud = Singleton<EnemyHud>();
            var wolf = Animal(new Vector3(5, 0, 0));
            // Level 5 activates the level_3 marker and adds two extra stars after it, at x 32 and
            // 48, 16 apart.
            wolf.SetLevel(5);
            Host.Step();
            var l3 = hud.transform.GetChild(0).Find("level_3");
            var extras = Enumerable.Range(0, l3.childCount).Select(l3.GetChild).Where(t => t.name.StartsWith("DranoTia_Star")).ToList();
            Assert.True(l3.gameObject.activeSelf);
            Assert.Equal(2, extras.Count);
            Assert.All(extras, t => Assert.True(t.gameObject.activeSelf));
            Assert.Equal(new[] { 32f, 48f }, extras.Select(t => ((RectTransform)t).anchoredPosition.x));

            wolf.SetLevel(7);
            Host.Step();
            // Level 7 shows four active extra stars.
            Assert.Equal(4, Enumerable.Range(0, l3.childCount).Count(i => l3.GetChild(i).name.StartsWith("DranoTia_Star") && l3.GetChild(i).gameObject.activeSelf));

            wolf.SetLevel(2);
            Host.Step();
            // Back at level 2, every extra star and level_3 itself are hidden.
            Assert.All(extras, t => Assert.False(t.gameObject.activeSelf));
            Assert.False(l3.gameObject.activeSelf);
            // Clears the static HUD instance, so later tests do not pick up this one.
            EnemyHud.instance = null;
        }

        [Fact]
        public void J16_TamingRaisesTheSkillAndSkilledPlayersProtectTheirTames()
        {
            var player = NewPlayer();
            var wolf = Animal(new Vector3(10, 0, 0), false, typeof(Procreation));
            // Taming gives the player, 10 m away, 60 skill, and a pregnancy adds 10 more, for 70.
            wolf.GetComponent<Tameable>().Tame();
            Assert.Equal(60f, TameSkill(player));
            wolf.GetComponent<Procreation>().MakePregnant();
            Assert.Equal(70f, TameSkill(player));

            // Skill 70 at 30 %: 21 % less damage taken, 21 % more dealt.
            var troll = Animal(new Vector3(12, 0, 0), false);
            troll.m_health = 1000f;
            // At skill 70, 70 × 0.30 = 21 %: 100 damage becomes 79, so the wolf has 200 - 79 =
            // 121. The wolf's 100 becomes 121, so the troll has 1000 - 121 = 879, and the fight
            // adds 0.5 skill.
            wolf.RPC_Damage(0L, Hit(100f, troll));
            Assert.Equal(121f, wolf.GetHealth(), 3);
            troll.RPC_Damage(0L, Hit(100f, wolf));
            Assert.Equal(879f, troll.GetHealth(), 3);
            Assert.Equal(70.5f, TameSkill(player));
        }

        [Fact]
        public void J16_SkillRangesAndFightsAmongTames()
        {
            var player = NewPlayer();
            // Taming at 31 m gives no skill, while taming at 30 m gives 60.
            Animal(new Vector3(31, 0, 0), false).GetComponent<Tameable>().Tame();
            Assert.Equal(0f, TameSkill(player));
            Animal(new Vector3(30, 0, 0), false).GetComponent<Tameable>().Tame();
            Assert.Equal(60f, TameSkill(player));

            // Beyond 50 m the skill does nothing; between tames there is no bonus.
            var far = Animal(new Vector3(51, 0, 0));
            // A tame 51 m away takes the full 100 and ends at 100 health.
            far.RPC_Damage(0L, Hit(100f, null));
            Assert.Equal(100f, far.GetHealth(), 3);
            var near = Animal(new Vector3(5, 0, 0));
            var other = Animal(new Vector3(6, 0, 0));
            // Skill 60 cuts damage by 18 %: 100 becomes 82, so health is 200 - 82 = 118. The
            // attacking tame gets no bonus, and the skill stays at 60.
            near.RPC_Damage(0L, Hit(100f, other));
            Assert.Equal(118f, near.GetHealth(), 3);
            Assert.Equal(60f, TameSkill(player));
        }

        [Fact]
        public void J17_HoverTextsShowTheirTimers()
        {
            NewPlayer();
            // A new plant reports 50 minutes left.
            Assert.Contains("Ready in 50m 00s", Make<Plant>(Vector3.zero).GetHoverText());
            var fermenter = Make<Fermenter>(Vector3.zero);
            // A fermenter with nothing started shows only its name.
            Assert.Equal("Fermenter", fermenter.GetHoverText());
            // Started 400 s ago, it reports 2000 s left, shown as 33m 20s.
            fermenter.GetComponent<ZNetView>().GetZDO().Set("StartTime", ZNet.instance.GetTime().AddSeconds(-400).Ticks);
            Assert.Contains("Ready in 33m 20s", fermenter.GetHoverText());
            var hive = Make<Beehive>(Vector3.zero);
            var hiveZdo = hive.GetComponent<ZNetView>().GetZDO();
            // At level 1 with 200 of product, 1000 s (16m 40s) remain until the next honey. At
            // level 4 of 4 it reads Full.
            hiveZdo.Set("level", 1);
            hiveZdo.Set("product", 200f);
            Assert.Contains("Next honey in 16m 40s", hive.GetHoverText());
            hiveZdo.Set("level", 4);
            Assert.EndsWith("( 4 / 4 )\n<color=#9fe39f>Full</color>", hive.GetHoverText());

            var wild = Animal(Vector3.zero, false).GetComponent<Tameable>();
            Assert.Contains("Feed it to start taming", wild.GetHoverText());
            // Invoking the consume callback starts taming with the 5 s taming time set on wake.
            wild.GetComponent<MonsterAI>().m_onConsumedItem(null);
            Assert.Contains("Tamed in 0m 05s", wild.GetHoverText());
            // A negative fed duration marks the creature hungry, and the stored time left, 3 s, is
            // shown with the hint.
            wild.m_fedDuration = -1f;
            wild.GetComponent<ZNetView>().GetZDO().Set("TameTimeLeft", 3f);
            Assert.Contains("Tamed in 0m 03s</color> <color=orange>(hungry - feed it!)", wild.GetHoverText());

            var tame = Animal(Vector3.zero, true, typeof(Procreation), typeof(Growup));
            // Level 3 shows as 2 stars, love reads 1 of the 2 required, and 14m 59s of the 900 s
            // growth remain after one step.
            tame.SetLevel(3);
            Host.Step();
            tame.GetComponent<ZNetView>().GetZDO().Set("lovePoints", 1);
            string text = tame.GetComponent<Tameable>().GetHoverText();
            Assert.Contains("Love: 1 / 2", text);
            Assert.Contains("Grown up in 14m 59s", text);
            Assert.Contains("Stars: 2", text);
            // Pregnancy shows the 30 s carrying time.
            tame.GetComponent<Procreation>().MakePregnant();
            Assert.Contains("Offspring in 0m 30s", tame.GetComponent<Tameable>().GetHoverText());

            // A growing creature without Tameable gets its name as header.
            var calf = Make("Calf", Vector3.zero, typeof(ZNetView), typeof(Character), typeof(MonsterAI), typeof(Growup));
            calf.GetComponent<Character>().m_name = "Calf";
            // Activated only after the name is set, so its setup runs with every component and the
            // name in place.
            calf.SetActive(true);
            Host.Step();
            Assert.StartsWith("Calf\n", calf.GetComponent<Character>().GetHoverText());
            Assert.Contains("Grown up in 14m 59s", calf.GetComponent<Character>().GetHoverText());
        }
    }
}
