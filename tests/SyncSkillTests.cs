using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace DranoTia.Tests
{
    public class SyncSkillTests : GameTest
    {
        private const long Server = 1, Client = 2, OtherClient = 3;
        private const string Request = "DQoL_CfgRequest", Data = "DQoL_CfgData";
        private static string ConfigPath => Path.Combine(Paths.ConfigPath, Plugin.Guid + ".cfg");

        /// <summary>Joins a world as the game does: ZNet, routed RPC, then Game, whose Start runs on the next frame.</summary>
        private static void Join(bool server, long id)
        {
            Singleton<ZNet>().m_isServer = server;
            new ZRoutedRpc(id, Server);
            new GameObject("Game").AddComponent<Game>();
            Host.Step();
        }

        /// <summary>Leaves the world: ZNet and Game are destroyed at the frame's end.</summary>
        private static void Leave()
        {
            Object.Destroy(ZNet.instance.gameObject);
            Object.Destroy(Game.instance.gameObject);
            Host.Step();
        }

        /// <summary>A data package as the server writes it: count, then section, key, value.</summary>
        private static ZPackage Pkg(params (ConfigEntryBase e, string v)[] entries)
        {
            var p = new ZPackage();
            p.Write(entries.Length);
            foreach (var (e, v) in entries) { p.Write(e.Definition.Section); p.Write(e.Definition.Key); p.Write(v); }
            return p;
        }

        [Fact]
        public void J04_ClientTakesTheServersValuesInMemoryAndRestoresItsOwnOnLeaving()
        {
            // The server: 30 day minutes and 600 carry weight; a client asks.
            Set(Cfg.DayMinutes, 30f);
            Set(Cfg.CarryWeight, 600f);
            Join(true, Server);
            ZRoutedRpc.instance.Deliver(Client, Request, new ZPackage());
            var answer = Assert.Single(ZRoutedRpc.instance.m_outbox);
            Assert.Equal((Client, Data), (answer.m_target, answer.m_methodName));
            var data = (ZPackage)answer.m_parameters[0];
            Leave();

            // The wire: no keys and none of the excluded sections or key prefixes.
            var copy = new ZPackage(data.GetArray());
            var sent = Enumerable.Range(0, copy.ReadInt()).Select(_ => new ConfigDefinition(copy.ReadString(), copy.ReadString())).Select(d => (d, v: copy.ReadString())).ToList();
            Assert.Contains(sent, s => s.d.Equals(Cfg.DayMinutes.Definition) && s.v == "30");
            Assert.DoesNotContain(sent, s => Plugin.Instance.Config[s.d].SettingType == typeof(KeyboardShortcut)
                || s.d.Key.StartsWith("Uhr") || new[] { "19", "20", "21", "22", "00", "26", "27" }.Contains(s.d.Section.Substring(0, 2)));

            // The client, with its own values, spawns and asks the server.
            Set(Cfg.DayMinutes, 20f);
            Set(Cfg.CarryWeight, 300f);
            var env = Singleton<EnvMan>();
            Join(false, Client);
            var player = NewPlayer();
            player.OnSpawned(false);
            var ask = Assert.Single(ZRoutedRpc.instance.m_outbox);
            Assert.Equal((Server, Request), (ask.m_target, ask.m_methodName));

            string onDisk = File.ReadAllText(ConfigPath);
            ZRoutedRpc.instance.Deliver(Server, Data, data);
            Assert.Equal(30f, Cfg.DayMinutes.Value);
            Assert.Equal((long)((30f + Cfg.NightMinutes.Value) * 60f), env.m_dayLengthSec);
            Assert.Equal(600f, player.m_maxCarryWeight);
            Assert.Equal("All in One QoL: settings received from the server", LastMessage);
            Assert.Equal(onDisk, File.ReadAllText(ConfigPath));
            // A local setting changed while synced is written once the player leaves, without the server's values.
            Set(Cfg.ClockEnabled, !Cfg.ClockEnabled.Value);

            Leave();
            Assert.Equal(20f, Cfg.DayMinutes.Value);
            Assert.Equal(300f, Cfg.CarryWeight.Value);
            Assert.False(ConfigSync.Synced);
            var disk = new ConfigFile(ConfigPath, false);
            Assert.Equal(Cfg.ClockEnabled.Value, disk.Bind(Cfg.ClockEnabled.Definition.Section, Cfg.ClockEnabled.Definition.Key, true).Value);
            Assert.Equal(20f, disk.Bind(Cfg.DayMinutes.Definition.Section, Cfg.DayMinutes.Definition.Key, 0f).Value);
        }

        [Fact]
        public void J04_OnlyClientsAskOnlyTheServerAnswersAndOnlyItsSyncableDataIsTaken()
        {
            // A host's own spawn asks nobody; nor does a client that does not take server values.
            Join(true, Server);
            var host = NewPlayer();
            host.OnSpawned(false);
            Assert.Empty(ZRoutedRpc.instance.m_outbox);
            Assert.Null(LastMessage);
            Leave();
            Join(false, Client);
            var player = NewPlayer();
            Set(Cfg.SyncReceive, false);
            player.OnSpawned(false);
            Assert.Empty(ZRoutedRpc.instance.m_outbox);
            Cfg.SyncReceive.Value = true;

            // A client does not answer requests; data from another client is refused.
            Set(Cfg.DayMinutes, 20f);
            ZRoutedRpc.instance.Deliver(OtherClient, Request, new ZPackage());
            Assert.Empty(ZRoutedRpc.instance.m_outbox);
            ZRoutedRpc.instance.Deliver(OtherClient, Data, Pkg((Cfg.DayMinutes, "33")));
            Assert.Equal(20f, Cfg.DayMinutes.Value);
            Assert.False(ConfigSync.Synced);

            // From the server: keys, clock and excluded sections stay the client's own, unknown keys
            // are skipped, and a value that does not parse leaves its entry alone.
            var key = Cfg.QuickStackKey.Value;
            bool clock = Cfg.ClockShowDay.Value;
            string addr = Cfg.QuickAddress.Value;
            float night = Cfg.NightMinutes.Value;
            var unknown = new ConfigFile(Path.Combine(Root, "unknown.cfg"), false).Bind("18 - Tag, Nacht und Uhr", "Gibt es nicht", 1);
            ZRoutedRpc.instance.Deliver(Server, Data, Pkg((Cfg.QuickStackKey, "O"), (Cfg.ClockShowDay, (!clock).ToString().ToLower()),
                (Cfg.QuickAddress, "localhost:2456"), (unknown, "2"), (Cfg.NightMinutes, "viele"), (Cfg.DayMinutes, "33")));
            Assert.Equal(33f, Cfg.DayMinutes.Value);
            Assert.Equal((key, clock, addr, night), (Cfg.QuickStackKey.Value, Cfg.ClockShowDay.Value, Cfg.QuickAddress.Value, Cfg.NightMinutes.Value));
            Assert.False(Plugin.Instance.Config.ContainsKey(unknown.Definition));

            // A second sync keeps the first backup: leaving restores the client's own value.
            ZRoutedRpc.instance.Deliver(Server, Data, Pkg((Cfg.DayMinutes, "44")));
            Assert.Equal(44f, Cfg.DayMinutes.Value);
            Leave();
            Assert.Equal(20f, Cfg.DayMinutes.Value);
            Assert.True(Plugin.Instance.Config.SaveOnConfigSet);
        }

        [Fact]
        public void J43_ExploringRaisesTheSkillAndWidensTheRadius()
        {
            var player = NewPlayer();
            var map = Singleton<Minimap>();
            map.UpdateExplore(0.1f, player);
            float level = player.GetSkills().GetSkillLevel(Exploration.Skill);
            Assert.True(level > 0f);
            Assert.Equal(Cfg.ExploreRadiusMin.Value, map.m_exploreRadius);

            // Land already explored gives nothing; the radius grows with the skill.
            map.UpdateExplore(0.1f, player);
            Assert.Equal(level, player.GetSkills().GetSkillLevel(Exploration.Skill));
            player.RaiseSkill(Exploration.Skill, 50f);
            float factor = player.GetSkillFactor(Exploration.Skill);
            map.UpdateExplore(0.1f, player);
            Assert.Equal(Mathf.Lerp(Cfg.ExploreRadiusMin.Value, Cfg.ExploreRadiusMax.Value, factor), map.m_exploreRadius, 3);
            Assert.True(player.GetSkills().GetSkillLevel(Exploration.Skill) > factor * 100f);
        }

        [Fact]
        public void J43_ExploringOffOrForAnotherPlayerLeavesTheMapAlone()
        {
            var player = NewPlayer();
            var map = Singleton<Minimap>();
            var other = Make<Player>(Vector3.zero);
            map.UpdateExplore(0.1f, other);
            Assert.Equal(100f, map.m_exploreRadius);
            Assert.Equal(0f, other.GetSkills().GetSkillLevel(Exploration.Skill));

            // Switched off: the radius goes back to 100 and nothing is counted.
            Set(Cfg.ExploreRadiusMin, 150f);
            map.UpdateExplore(0.1f, player);
            Assert.Equal(150f, map.m_exploreRadius);
            float level = player.GetSkills().GetSkillLevel(Exploration.Skill);
            Set(Cfg.ExploreEnabled, false);
            player.transform.position = new Vector3(5000f, 0f, 5000f);
            map.UpdateExplore(0.1f, player);
            Assert.Equal(100f, map.m_exploreRadius);
            Assert.Equal(level, player.GetSkills().GetSkillLevel(Exploration.Skill));
        }

        [Fact]
        public void J43_SteeringAMovingShipRaisesSailingAndScalesItsForces()
        {
            var player = NewPlayer();
            var ship = Make("Karve", Vector3.zero, typeof(Rigidbody), typeof(Ship)).GetComponent<Ship>();
            ship.gameObject.SetActive(true);
            ship.m_body.linearVelocity = ship.transform.forward * 5f;
            player.m_controlledShip = ship;
            Host.Steps(12, 0.25f);
            Assert.Equal(0.9f, player.GetSkills().GetSkillLevel(CustomSkills.Sail), 4);

            // Skill 100 with a 50 % bonus: sail and backward force × 1.5 for the steered ship only.
            player.RaiseSkill(CustomSkills.Sail, 100f);
            Assert.Equal(0.15f, ship.GetSailForce(1f, 0.02f).z, 4);
            ship.m_reverse = true;
            ship.m_body.linearVelocity = Vector3.zero;
            ship.CustomFixedUpdate(0.02f);
            Assert.Equal(-1.5f, ship.m_body.linearVelocity.z, 4);
            Assert.Equal(50f, ship.m_backwardForce);
            player.m_controlledShip = null;
            Assert.Equal(0.1f, ship.GetSailForce(1f, 0.02f).z, 4);
        }

        [Fact]
        public void J43_CustomSkillsAppearOnSpawnAndSkillFactorsScaleRaises()
        {
            var player = NewPlayer();
            player.OnSpawned(false);
            var names = player.GetSkills().GetSkillList().Select(s => s.m_info.m_name).ToList();
            Assert.Equal(new[] { "Exploring", "Sailing", "Taming" }, names.OrderBy(n => n));

            // "09 - Skills": Swords with factor 2 rise twice as fast; custom skills keep factor 1.
            Assert.Equal(2f, Cfg.SkillXp[Skills.SkillType.Swords].Value);
            player.RaiseSkill(Skills.SkillType.Swords, 1f);
            Assert.Equal(2f, player.GetSkills().GetSkillLevel(Skills.SkillType.Swords));
            player.RaiseSkill(CustomSkills.Tame, 1f);
            Assert.Equal(1f, player.GetSkills().GetSkillLevel(CustomSkills.Tame));
            Set(Cfg.SkillsEnabled, false);
            player.RaiseSkill(Skills.SkillType.Swords, 1f);
            Assert.Equal(3f, player.GetSkills().GetSkillLevel(Skills.SkillType.Swords));
        }

        /// <summary>The start menu as the game loads it.</summary>
        private static FejdStartup Menu() => new GameObject("FejdStartup").AddComponent<FejdStartup>();

        [Fact]
        public void J44_QuickConnectButtonJoinsAndSendsTheStoredPasswordOnce()
        {
            Set(Cfg.QuickAddress, " 127.0.0.1:2456 ");
            Set(Cfg.QuickName, "Zuhause");
            Set(Cfg.QuickPassword, "geheim");
            var menu = Menu();
            var button = menu.m_menuList.transform.Find("DranoTia_QuickConnect");
            Assert.Equal(1, button.GetSiblingIndex());
            Assert.Equal("Server: Zuhause", button.GetComponentInChildren<TMP_Text>().text);
            var buttons = (Button[])Util.GetField(menu, "m_menuButtons");
            Assert.Equal(new[] { "Start game", "DranoTia_QuickConnect", "Settings", "Exit" }, buttons.Select(b => b.name));

            button.GetComponent<Button>().Press();
            Assert.Equal("127.0.0.1:2456", menu.m_queuedJoinServer.m_dedicated.m_address);
            Assert.True(menu.m_joining);

            var znet = Singleton<ZNet>();
            var rpc = new ZRpc();
            znet.RPC_ClientHandshake(rpc, true, "salz");
            var sent = Assert.Single(rpc.m_sent);
            Assert.Equal(("PeerInfo", "geheim"), (sent.Key, (string)sent.Value[0]));
            // A second handshake (wrong password) is left to the game's dialog.
            var again = new ZRpc();
            znet.RPC_ClientHandshake(again, true, "salz");
            Assert.Empty(again.m_sent);
        }

        [Fact]
        public void J44_NoButtonWithoutAddressAndNoPasswordOutsideItsJoin()
        {
            Set(Cfg.QuickPassword, "geheim");
            Assert.Null(Menu().m_menuList.transform.Find("DranoTia_QuickConnect"));

            // An address without a host joins nothing; a handshake outside the button's join gets no password.
            Set(Cfg.QuickAddress, ":2456");
            var menu = Menu();
            menu.m_menuList.transform.Find("DranoTia_QuickConnect").GetComponent<Button>().Press();
            Assert.Null(menu.m_queuedJoinServer);
            var rpc = new ZRpc();
            Singleton<ZNet>().RPC_ClientHandshake(rpc, true, "salz");
            Assert.Empty(rpc.m_sent);

            // A join whose server wants no password sends none, and uses up the stored one's turn.
            Set(Cfg.QuickAddress, "localhost:2456");
            Menu().m_menuList.transform.Find("DranoTia_QuickConnect").GetComponent<Button>().Press();
            Singleton<ZNet>().RPC_ClientHandshake(rpc, false, "");
            Assert.Equal("", (string)Assert.Single(rpc.m_sent).Value[0]);
            Singleton<ZNet>().RPC_ClientHandshake(rpc, true, "salz");
            Assert.Single(rpc.m_sent);
        }
    }
}
