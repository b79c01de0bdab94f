// The tests' host: starts the plugin once per run as BepInEx and Unity do, clears the scene between
// tests and builds the game objects the jobs need.
using System;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using DranoTia;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DranoTia.Tests
{
    /// <summary>Base of every test: the plugin is running and the scene is empty.</summary>
    public abstract class GameTest : IDisposable
    {
        internal static readonly string Root = Path.Combine(Path.GetTempPath(), "dranotia-tests-" + Guid.NewGuid().ToString("N"), "BepInEx");
        private static bool s_started;

        /// <summary>A config file of an older version, written before the start so that it is migrated (J03).</summary>
        internal const string OldConfig =
            "[06 - Verarbeitung]\nSchmelzofen: Max. Erz = 130\n\n" +
            "[18 - Tag, Nacht und Uhr]\nTag/Nacht: Tag (Sekunden) = 600\n\n" +
            "[10 - Komfort]\nKein Nebel in den Nebellanden = false\n\n" +
            "[02 - Pflanzen]\nRaster: Breite = 4\n";

        protected GameTest()
        {
            if (!s_started)
            {
                s_started = true;
                Paths.SetPaths(Root, AppContext.BaseDirectory);
                Application.persistentDataPath = Root;
                File.WriteAllText(Path.Combine(Paths.ConfigPath, Plugin.Guid + ".cfg"), OldConfig);
                Chainloader.Start();
                Host.Step();
            }
            Reset();
        }

        private readonly System.Collections.Generic.List<Action> _undo = new System.Collections.Generic.List<Action>();

        public void Dispose()
        {
            for (int i = _undo.Count - 1; i >= 0; i--) _undo[i]();
            Reset();
        }

        /// <summary>Sets a config value for this test; it is put back afterwards.</summary>
        protected void Set<T>(BepInEx.Configuration.ConfigEntry<T> entry, T value)
        {
            T old = entry.Value;
            _undo.Add(() => entry.Value = old);
            entry.Value = value;
        }

        private static void Reset()
        {
            Host.Clear(Plugin.Instance.gameObject);
            Host.Step();
            Player.m_localPlayer = null;
            new ZDOMan(1);
            ZRoutedRpc.instance = null;
            Localization.instance.SetLanguage("English");
            Jotunn.Managers.GUIManager.CustomGUIFront = null;
            Input.ReleaseAll();
            Input.mousePosition = Vector3.zero;
            Menu.m_visible = false;
        }

        /// <summary>A scene object with these components, still inactive: set fields, then SetActive(true) wakes them.</summary>
        internal static GameObject Make(string name, Vector3 pos, params Type[] components)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = pos;
            foreach (Type t in components) go.AddComponent(t);
            return go;
        }

        internal static T Make<T>(Vector3 pos, Action<T> setup = null) where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            go.transform.position = pos;
            go.AddComponent<ZNetView>();
            T c = go.AddComponent<T>();
            setup?.Invoke(c);
            go.SetActive(true);
            return c;
        }

        /// <summary>An item prefab registered in the ObjectDB (made when missing).</summary>
        internal static GameObject ItemPrefab(string name, ItemDrop.ItemData.ItemType type = ItemDrop.ItemData.ItemType.Material, int maxStack = 50)
        {
            var prefab = Host.Prefab(name, typeof(ItemDrop));
            var shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_name = "$item_" + name.ToLowerInvariant();
            shared.m_itemType = type;
            shared.m_maxStackSize = maxStack;
            prefab.GetComponent<ItemDrop>().m_itemData.m_dropPrefab = prefab;
            (ObjectDB.instance ?? Singleton<ObjectDB>()).m_items.Add(prefab);
            return prefab;
        }

        /// <summary>A new stack of the prefab's item.</summary>
        internal static ItemDrop.ItemData Item(GameObject prefab, int stack = 1)
        {
            var item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
            item.m_dropPrefab = prefab;
            item.m_stack = stack;
            return item;
        }

        /// <summary>The game's manager objects that only need to exist (ZNet, ObjectDB, MessageHud, ...).</summary>
        internal static T Singleton<T>() where T : Component => Object.FindObjectOfType<T>() ?? new GameObject(typeof(T).Name).AddComponent<T>();

        /// <summary>The local player, standing at pos.</summary>
        internal static Player NewPlayer(Vector3 pos = default)
        {
            Singleton<ZNet>();
            Singleton<MessageHud>();
            var p = Make<Player>(pos);
            Player.m_localPlayer = p;
            return p;
        }

        /// <summary>A chest of the given prefab, cloned as the game places it.</summary>
        internal static Container Chest(Vector3 pos, string prefab = "piece_chest_wood", int w = 5, int h = 2)
        {
            var p = Host.Prefab(prefab, typeof(ZNetView), typeof(Container));
            p.GetComponent<Container>().m_width = w;
            p.GetComponent<Container>().m_height = h;
            return Object.Instantiate(p, pos, Quaternion.identity).GetComponent<Container>();
        }

        internal static string LastMessage => MessageHud.instance.m_messages.Count == 0 ? null : MessageHud.instance.m_messages[MessageHud.instance.m_messages.Count - 1];

        /// <summary>Holds the keys for one frame.</summary>
        internal static void Press(params KeyCode[] keys)
        {
            Input.Hold(keys);
            Host.Step();
            Input.ReleaseAll();
            Host.Step();
        }
    }
}
