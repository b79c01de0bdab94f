/*
 * Tests the plugin's portal dialog: interacting with a portal opens a uGUI panel on the front
 * canvas or, when that canvas is null, an IMGUI window. Both list the other portals as targets and
 * save name, target and default flag on the portal. The constructor creates the routed RPC
 * instance, a Game, the portal_wood prefab registered in ZNetScene and the player at the origin;
 * Portal spawns named copies of that prefab. The tests cover the default target for newly placed
 * portals, merging the server's portal list with nearby ones, closing on Escape or distance,
 * pinging, the name length limit and the cases left to the game's own behaviour.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Front = Jotunn.Managers.GUIManager;

namespace DranoTia.Tests
{
    public class PortalTests : GameTest
    {
        private readonly GameObject _prefab;
        private readonly Player _player;

        /// <summary>A server with the game running (Game.Start registered the RPCs) and the player at the origin.</summary>
        public PortalTests()
        {
            // Created before Game so the RPC registrations made when it starts have an instance to
            // go to.
            new ZRoutedRpc(1, 1);
            Singleton<Game>();
            _prefab = Host.Prefab("portal_wood", typeof(ZNetView), typeof(Piece), typeof(TeleportWorld));
            Singleton<ZNetScene>().m_prefabs.Add(_prefab);
            _player = NewPlayer(Vector3.zero);
            // One step lets the new objects start before any test runs.
            Host.Step();
        }

        private TeleportWorld Portal(string name, float x, float z = 0f, float yaw = 0f)
        {
            // The yaw turns the portal, and that sets where a teleport leaves the player.
            var tw = Object.Instantiate(_prefab, new Vector3(x, 0f, z), Quaternion.Euler(0f, yaw, 0f)).GetComponent<TeleportWorld>();
            tw.SetText(name);
            return tw;
        }

        /// <summary>
        /// Sets the static front canvas; tests that skip this get the IMGUI window instead of the
        /// panel.
        /// </summary>
        private static GameObject Canvas() => Front.CustomGUIFront = new GameObject("CustomGUIFront");
        /// <summary>
        /// Includes inactive children and skips any component named Item.
        /// </summary>
        private static T Ui<T>() where T : Component => Front.CustomGUIFront.GetComponentsInChildren<T>(true).First(c => c.name != "Item");
        /// <summary>
        /// Button whose label text matches; First throws if none does.
        /// </summary>
        private static Button Btn(string text) => Front.CustomGUIFront.GetComponentsInChildren<Button>(true).First(b => b.GetComponentInChildren<Text>().text == text);
        private static GameObject Panel => Front.CustomGUIFront.transform.Find("DranoTia_PortalPanel").gameObject;
        private static string[] Options => Ui<Dropdown>().options.Select(o => o.text).ToArray();
        /// <summary>
        /// Positions within 1 cm count as equal.
        /// </summary>
        private static bool Near(Vector3 a, Vector3 b) => Vector3.Distance(a, b) < 0.01f;

        [Fact]
        public void J30_PanelListsTheOtherPortalsAndOkStoresNameAndTarget()
        {
            Canvas();
            var gate = Portal("Gate", 0f, 3f);
            Portal("Home", 200f);

            Assert.True(gate.Interact(_player, false, false));
            Assert.True(Panel.activeSelf);
            Assert.True(Menu.IsVisible() && Menu.IsActive());
            Assert.Equal("Gate", Ui<InputField>().text);
            // "(None)" comes first and the portal itself is left out.
            Assert.Equal(new[] { "(None)", "Home" }, Options);

            Ui<Dropdown>().value = 1;
            // Surrounding spaces are trimmed when saved, giving "Gate 2".
            Ui<InputField>().text = "  Gate 2 ";
            Btn("OK").Press();
            Assert.Equal("Gate 2", gate.GetText());
            Assert.Contains("Target: Home", gate.GetHoverText());
            Assert.Equal("Portal saved", LastMessage);
            Assert.False(Menu.IsVisible() || Menu.IsActive());
        }

        [Fact]
        public void J30_WithoutFrontCanvasTheImguiWindowDoesTheSame()
        {
            var gate = Portal("Gate", 0f, 3f);
            Portal("Home", 200f);

            gate.Interact(_player, false, false);
            Host.Step();
            Assert.Contains("Portal", GUI.Drawn);
            Assert.True(Menu.IsVisible());
            // After a click on the button labelled Normal, the target list shows in the next
            // frame.
            GUI.Click("Normal");
            Host.Step();
            // Each IMGUI entry shows its distance in grey; Home is 200 m away.
            Assert.Contains("Home   <color=grey>200 m</color>", GUI.Drawn);
            Assert.DoesNotContain(GUI.Drawn, t => t.StartsWith("Gate"));
            GUI.Click("Home");
            Host.Step();
            GUI.Type(0, "Gate 2");
            // Toggle 0 is the default-target flag, as the hover text below shows.
            GUI.SetToggle(0, true);
            GUI.Click("Save");
            Host.Step();

            Assert.Equal("Gate 2", gate.GetText());
            Assert.Contains("Target: Home", gate.GetHoverText());
            Assert.Contains("Default target for new portals", gate.GetHoverText());
            Assert.False(Menu.IsVisible());
            Host.Step();
            // Once closed, the window is no longer drawn on the next frame.
            Assert.DoesNotContain("Portal", GUI.Drawn);
        }

        [Fact]
        public void J31_NewPortalConnectsToTheDefaultAndTeleportsThere()
        {
            Canvas();
            var home = Portal("Home", 200f, 0f, 90f);
            home.Interact(_player, false, false);
            // Marks Home as the default target for new portals.
            Ui<Toggle>().isOn = true;
            Btn("OK").Press();
            Assert.Contains("Default target for new portals", home.GetHoverText());

            // The new portal is placed at (0, 0, 3) and links to the default when it is placed.
            _player.PlacePiece(_prefab.GetComponent<Piece>(), new Vector3(0f, 0f, 3f), Quaternion.identity, true, false);
            Assert.Equal("New portal connected to: Home", LastMessage);
            var gate = Object.FindObjectsByType<TeleportWorld>(FindObjectsSortMode.None).Single(t => t != home);
            Assert.Contains("Target: Home", gate.GetHoverText());
            Assert.True(gate.TargetFound());
            gate.Teleport(_player);
            Host.Step();
            // Home at x 200 turned 90 degrees faces +x, so the player comes out one unit in front
            // and one up, at (201, 1, 0).
            Assert.True(Near(new Vector3(201f, 1f, 0f), _player.transform.position), _player.transform.position.ToString());

            // Only one portal is the default: marking another one clears the first.
            gate.Interact(_player, false, false);
            Ui<Toggle>().isOn = true;
            Btn("OK").Press();
            Assert.Contains("Default target", gate.GetHoverText());
            Assert.DoesNotContain("Default target", home.GetHoverText());
        }
            /// <summary>The server's list: a far portal, one of the nearby ones and the gate itself.</summary>
        private static ZPackage ServerList()
        {
            var pkg = new ZPackage();
            pkg.Write(3);
            foreach (var (name, pos) in new[] { ("Castle", new Vector3(5000f, 0f, 0f)), ("Home", new Vector3(100f, 0f, 0f)), ("Gate", new Vector3(0f, 0f, 3f)) })
            {
                pkg.Write(name); pkg.Write(pos); pkg.Write(Quaternion.identity); pkg.Write(false);
            }
            return pkg;
        }

        [Fact]
        public void TargetList_MergesServerAndNearbyPortals_NeverItself_DuplicatesShowDistance()
        {
            Canvas();
            // Acts as a client, so the list is requested from server peer 9.
            ZNet.instance.m_isServer = false;
            ZRoutedRpc.instance.m_serverPeerID = 9;
            var gate = Portal("Gate", 0f, 3f);
            Portal("Home", 100f);
            Portal("Home", -300f);
            Portal("", 50f);

            gate.Interact(_player, false, false);
            var ask = ZRoutedRpc.instance.m_outbox.Single();
            Assert.Equal(("DQoL_PortalRequest", 9L), (ask.m_methodName, ask.m_target));
            // Before the answer, only nearby portals show; the two Homes carry their distances to
            // tell them apart, and the unnamed portal shows "(no name)".
            Assert.Equal(new[] { "(None)", "Home  (100 m)", "Home  (300 m)", "(no name)" }, Options);
            // Selects the 300 m Home to check that the selection follows it when the list is
            // rebuilt.
            Ui<Dropdown>().value = 2;

            ZRoutedRpc.instance.Deliver(9, "DQoL_PortalList", ServerList());
            // Castle is added, the server's Home merges with the nearby one at 100 m and Gate is
            // left out; the caption still shows the 300 m Home.
            Assert.Equal(new[] { "(None)", "Castle", "Home  (100 m)", "Home  (300 m)", "(no name)" }, Options);
            Assert.Equal("Home  (300 m)", Ui<Dropdown>().captionText.text);

            // The IMGUI window merges the same way; without an answer it says so after 3 s.
            Btn("Cancel").Press();
            Front.CustomGUIFront = null;
            gate.Interact(_player, false, false);
            // Enough steps to pass the 3 s wait for an answer.
            Host.Steps(160);
            GUI.Click("Normal");
            Host.Step();
            Assert.Contains(GUI.Drawn, t => t.Contains("No answer from the server"));
            ZRoutedRpc.instance.Deliver(9, "DQoL_PortalList", ServerList());
            Host.Step();
            // In the window every entry shows its distance, including the far server portal at
            // 5000 m.
            Assert.Equal(new[] { "Castle   <color=grey>5000 m</color>", "Home   <color=grey>100 m</color>", "Home   <color=grey>300 m</color>", "(no name)   <color=grey>50 m</color>" },
                GUI.Drawn.Where(t => t.EndsWith(" m</color>")));

            // A client does not answer requests; the server answers the peer that asked.
            int sent = ZRoutedRpc.instance.m_outbox.Count;
            ZRoutedRpc.instance.Deliver(5, "DQoL_PortalRequest", new ZPackage());
            Assert.Equal(sent, ZRoutedRpc.instance.m_outbox.Count);
            ZNet.instance.m_isServer = true;
            ZRoutedRpc.instance.Deliver(5, "DQoL_PortalRequest", new ZPackage());
            var answer = ZRoutedRpc.instance.m_outbox.Last();
            // The server answers peer 5 with the four portals it has loaded: Gate, both Homes and
            // the unnamed one.
            Assert.Equal(("DQoL_PortalList", 5L, 4), (answer.m_methodName, answer.m_target, ((ZPackage)answer.m_parameters[0]).ReadInt()));
        }

        [Fact]
        public void Windows_CloseOnEscapeOrDistance_PanelSavesOnEnter()
        {
            var gate = Portal("Gate", 0f, 3f);
            // IMGUI: Escape first folds the open target list, then closes the window.
            gate.Interact(_player, false, false);
            GUI.Click("Normal");
            Host.Step();
            Press(KeyCode.Escape);
            // The first Escape only folds the list; the window stays open.
            Assert.True(Menu.IsVisible());
            Assert.DoesNotContain(GUI.Drawn, t => t.StartsWith("<i>"));
            Press(KeyCode.Escape);
            Assert.False(Menu.IsVisible());
            gate.Interact(_player, false, false);
            _player.transform.position = new Vector3(0f, 0f, 17f);
            Host.Step();
            // At z 17 the window stays open, and at z 19 it closes.
            Assert.True(Menu.IsVisible());
            _player.transform.position = new Vector3(0f, 0f, 19f);
            Host.Step();
            Assert.False(Menu.IsVisible());

            // The panel likewise, and it gives the input back.
            Canvas();
            _player.transform.position = Vector3.zero;
            gate.Interact(_player, false, false);
            // The open panel blocks game input; Escape below gives it back.
            Assert.True(Front.InputBlocked);
            Press(KeyCode.Escape);
            Assert.False(Panel.activeSelf || Menu.IsVisible() || Front.InputBlocked);
            gate.Interact(_player, false, false);
            _player.transform.position = new Vector3(0f, 0f, 19f);
            Host.Step();
            Assert.False(Panel.activeSelf);
            _player.transform.position = Vector3.zero;
            gate.Interact(_player, false, false);
            Ui<InputField>().text = "Hall";
            // Return saves the typed name and closes the panel.
            Press(KeyCode.Return);
            Assert.Equal("Hall", gate.GetText());
            Assert.False(Panel.activeSelf);
        }

        [Fact]
        public void PanelPingsTheTarget_AndKeepsNamesTo30Characters()
        {
            Canvas();
            var map = Singleton<Minimap>();
            var chat = Singleton<Chat>();
            var gate = Portal("Gate", 0f, 3f);
            Portal("Home", 200f);
            gate.Interact(_player, false, false);
            Btn("Ping target").Press();
            // Without a chosen target there is nothing to ping and the panel stays open.
            Assert.Equal("Choose a target first", LastMessage);
            Ui<Dropdown>().value = 1;
            Btn("Ping target").Press();
            // The ping opens the large map and pings the target's position, then the panel closes.
            Assert.True(map.m_largeMapOpen && Near(chat.m_lastPing, new Vector3(200f, 0f, 0f)));
            Assert.Equal("Ping: Home", LastMessage);
            Assert.False(Panel.activeSelf);

            gate.Interact(_player, false, false);
            Ui<InputField>().text = new string('x', 40);
            Btn("OK").Press();
            // A 40-character name is cut to 30 when saved.
            Assert.Equal(30, gate.GetText().Length);
        }

        [Fact]
        public void HoldWardsAndForbiddenItemsKeepTheGamesWay()
        {
            var input = Singleton<TextInput>();
            var gate = Portal("Gate", 0f, 3f);
            var home = Portal("Home", 200f);
            // A held interaction is refused.
            Assert.False(gate.Interact(_player, true, false));
            var ward = Make<PrivateArea>(Vector3.zero);
            // With a ward at the origin the interaction succeeds but opens neither the plugin's
            // window nor the game's text input.
            Assert.True(gate.Interact(_player, false, false));
            Assert.False(Menu.IsVisible() || TextInput.IsVisible());
            Object.DestroyImmediate(ward.gameObject);

            // Travel with a target: forbidden items stop it unless the portal allows all items.
            PortalSystem.SetTarget(gate, new PortalSystem.Entry { Name = "Home", Pos = home.transform.position, Rot = Quaternion.identity });
            var ore = ItemPrefab("CopperOre");
            ore.GetComponent<ItemDrop>().m_itemData.m_shared.m_teleportable = false;
            _player.GetInventory().AddItem(Item(ore));
            gate.Teleport(_player);
            // A non-teleportable item blocks travel with the game's message and the player stays
            // put.
            Assert.Equal("$msg_noteleport", LastMessage);
            Assert.True(Near(Vector3.zero, _player.transform.position));
            gate.m_allowAllItems = true;
            gate.Teleport(_player);
            Host.Step();
            // Home faces +z, so the player comes out at (200, 1, 1).
            Assert.True(Near(new Vector3(200f, 1f, 1f), _player.transform.position));

            // Without the plugin's portals the game asks for the tag.
            Set(Cfg.PortalsEnabled, false);
            // With the plugin's portals off, the game's own tag input opens instead.
            gate.Interact(_player, false, false);
            Assert.True(TextInput.IsVisible() && !Menu.IsVisible());
        }
    }
}
