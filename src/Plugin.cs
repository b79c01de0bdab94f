/*
 * Sets up the mod and runs its per-frame work, and makes configured bushes and mushrooms plantable
 * with the cultivator and able to regrow. Awake binds and migrates the config, initialises helpers
 * and applies each Harmony patch class in the assembly on its own. Update and OnGUI then call the
 * feature handlers every frame. CultivatorBushes adds matching non-Plant pickable prefabs to the
 * Cultivator's piece table once per ZNetScene and re-checks them every few seconds. BushRegrow and
 * the three Pickable patches set the regrow time, show picked objects as shrunken tinted stumps
 * and add the remaining time to the hover text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace DranoTia
{
    /// <summary>Das Plugin: bindet die Konfiguration, wendet die Patches an und treibt die Tasten und Ticks an.</summary>
    [BepInPlugin(Guid, "DranoTia QoL", "1.0.0")]
    internal class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Serves both as the BepInEx plugin id and as the Harmony instance id, so
        /// GetPatchedMethods in Awake counts only patches made under this id.
        /// </summary>
        internal const string Guid = "galreren.qol";
        /// <summary>
        /// Assigned first in Awake; until then LogInfo and LogWarn silently drop messages.
        /// </summary>
        internal static Plugin Instance;
        /// <summary>The pickable that the bulk harvest is picking right now; null otherwise.</summary>
        internal static Pickable Collect;

        private void Awake()
        {
            Instance = this;
            Cfg.Bind(Config);
            // BepInEx keeps values whose key nothing bound in a non-public property.
            var orphans = AccessTools.Property(typeof(ConfigFile), "OrphanedEntries")?.GetValue(Config) as IDictionary;
            // Migrate gets null when the OrphanedEntries property can't be found; the file is
            // saved only when it reports more than zero migrated entries, so an unchanged config
            // is not rewritten.
            if (Cfg.Migrate(Config, orphans) > 0) Config.Save();
            InventorySize.Hook();
            CustomSkills.Init();
            Exploration.Init();

            var harmony = new Harmony(Guid);
            int classes = 0;
            // Each patch class is applied separately, so one class that throws is logged and
            // skipped while the others still apply; classes counts only the successful ones.
            foreach (Type t in AccessTools.GetTypesFromAssembly(typeof(Plugin).Assembly))
            {
                // Only types carrying [HarmonyPatch] directly are processed, because inherited
                // attributes are not searched.
                if (t.GetCustomAttributes(typeof(HarmonyPatch), false).Length == 0) continue;
                try { harmony.CreateClassProcessor(t).Patch(); classes++; }
                catch (Exception e) { LogWarn("Patch " + t.Name + ": " + e.Message); }
            }
            LogInfo(classes + " Patch-Klassen angewendet, " + harmony.GetPatchedMethods().Count() + " Methoden gepatcht");
        }

        /// <summary>
        /// Input handlers run before the ticks within the same frame.
        /// </summary>
        private void Update()
        {
            Clock.HandleInput();
            TamesExtra.HandleInput();
            ExtraSlots.HandleInput();
            ChestFeatures.HandleInput();
            InventoryHelpers.HandleInput();
            CultivatorBushes.Tick();
            BeltSlot.Tick();
            CultivatorGrid.Tick();
            CustomSkills.Tick();
            ExtraSlots.Tick();
            InventoryHelpers.Tick();
            TamesExtra.Tick();
            PortalMenu.Update();
            PortalUI.Update();
        }

        /// <summary>
        /// Unity may call OnGUI several times per frame, once per GUI event, so these drawing calls
        /// can repeat within a frame.
        /// </summary>
        private void OnGUI()
        {
            Clock.OnGUI();
            CultivatorGrid.OnGUI();
            PortalMenu.OnGUI();
        }

        internal static void LogInfo(string msg) => Instance?.Logger.LogInfo(msg);
        internal static void LogWarn(string msg) => Instance?.Logger.LogWarning(msg);
    }

    #region KULTIVATOR PILZE UND BUESCHE
    /// <summary>Pflanzt Büsche und Pilze mit dem Kultivator (nur bei den in der Konfig genannten Stücken).</summary>
    internal static class CultivatorBushes
    {
        /// <summary>
        /// The ZNetScene instance Register last ran for; a different instance triggers registration
        /// again on the next Tick.
        /// </summary>
        private static ZNetScene _doneFor;
        /// <summary>
        /// Time.time before which Recheck does nothing.
        /// </summary>
        private static float _nextCheck;
        /// <summary>
        /// Prefabs this class turned into cultivator pieces; it survives scene changes, and
        /// Register adds each prefab only once.
        /// </summary>
        private static readonly List<GameObject> _mine = new List<GameObject>();

        internal static void Tick()
        {
            if (!Cfg.PlantsEnabled.Value || !Cfg.BushesEnabled.Value) return;
            Player player = Player.m_localPlayer;
            ZNetScene scene = ZNetScene.instance;
            if (player == null || scene == null || ObjectDB.instance == null) return;

            // _doneFor is set before Register runs, so a Register that throws is logged and not
            // retried until the scene instance changes.
            if (_doneFor == scene) Recheck(player); else { _doneFor = scene; try { Register(player, scene); } catch (Exception e) { Plugin.LogWarn("Büsche/Pilze: " + e.Message); } }
        }

        /// <summary>Hängt die Büsche/Pilze an den Kultivator; was der Kultivator schon pflanzen kann, wird übersprungen.</summary>
        private static void Register(Player player, ZNetScene scene)
        {
            var cult = ObjectDB.instance.GetItemPrefab("Cultivator");
            PieceTable table = cult ? cult.GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_buildPieces : null;
            if (table == null) { Plugin.LogWarn("Büsche/Pilze: Kultivator nicht gefunden"); return; }

            // The list is split on commas and semicolons and trimmed, e.g. "A; B,,C " gives A, B
            // and C.
            var wanted = Cfg.BushItems.Value.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim()).Where(x => x.Length > 0).ToList();

            // Items, die der Kultivator schon kann (Pflanzstelle fuer dasselbe Item)
            var already = new HashSet<string>();
            // Collects the item names that grown prefabs of Plant pieces already in the table
            // yield, so those items aren't added a second time.
            foreach (var p in table.m_pieces)
            {
                Plant pl = p ? p.GetComponent<Plant>() : null;
                if (pl == null || pl.m_grownPrefabs == null) continue;
                foreach (var g in pl.m_grownPrefabs)
                {
                    Pickable pk = g ? g.GetComponent<Pickable>() : null;
                    if (pk != null && pk.m_itemPrefab != null) already.Add(pk.m_itemPrefab.name);
                }
            }

            // The matches are copied with ToList first, because removing from wanted while
            // enumerating it would throw.
            foreach (var w in wanted.Where(already.Contains).ToList())
            {
                Plugin.LogInfo($"Büsche/Pilze: {w} kann der Kultivator schon – übersprungen");
                wanted.Remove(w);
            }

            // Prefabs nach Item-Namen finden (kuerzester Name gewinnt)
            var found = new Dictionary<string, GameObject>();
            // Prefabs with a Plant component are skipped, so only grown pickables match; when
            // several yield the same item, a name of 4 characters beats one of 7.
            foreach (var g in scene.m_prefabs)
            {
                if (!g || g.GetComponent<Plant>() != null) continue;
                var pk = g.GetComponent<Pickable>();
                if (pk == null || pk.m_itemPrefab == null) continue;
                string item = pk.m_itemPrefab.name;
                if (!wanted.Contains(item)) continue;
                if (!found.TryGetValue(item, out GameObject cur) || g.name.Length < cur.name.Length) found[item] = g;
            }

            int mine = 0;
            foreach (string w in wanted)
            {
                if (!found.TryGetValue(w, out GameObject go)) { Plugin.LogWarn($"Büsche/Pilze: kein Busch/Pilz für \"{w}\" gefunden"); continue; }
                Pickable pick = go.GetComponent<Pickable>();
                ItemDrop drop = pick.m_itemPrefab.GetComponent<ItemDrop>();
                if (drop == null) continue;

                // An existing Piece on the prefab is reused and overwritten; the cost is the
                // picked item itself, at least 1 even when BushCost is 0 or negative.
                Piece piece = go.GetComponent<Piece>() ?? go.AddComponent<Piece>();
                // The pickable's override name wins when set; otherwise the item's own name is
                // used.
                piece.m_name = string.IsNullOrEmpty(pick.m_overrideName) ? drop.m_itemData.m_shared.m_name : pick.m_overrideName;
                piece.m_description = L.T("Pflanzt ", "Plants ") + drop.m_itemData.m_shared.m_name;
                piece.m_icon = drop.m_itemData.GetIcon();
                piece.m_category = Piece.PieceCategory.Misc;
                piece.m_resources = new[] { new Piece.Requirement { m_resItem = drop, m_amount = Mathf.Max(1, Cfg.BushCost.Value), m_recover = false } };
                piece.m_groundOnly = true;
                piece.m_clipEverything = true;
                piece.m_randomInitBuildRotation = true;
                piece.m_canBeRemoved = false;
                piece.m_onlyInBiome = Heightmap.Biome.None;
                piece.m_cultivatedGroundOnly = false;
                piece.m_enabled = true;

                // 240 Min. Nachwachszeit, damit gepflanzte Pilze und
                // Büsche nicht sofort nachwachsen. Nur setzen wenn noch nicht gesetzt.
                if (pick.m_respawnTimeMinutes <= 0f) pick.m_respawnTimeMinutes = BushRegrow.RespawnMinutes;

                // The Contains checks stop a new scene's registration from adding the same prefab
                // twice; mine still counts every item that reached this point.
                if (!table.m_pieces.Contains(go)) table.m_pieces.Add(go);
                if (!_mine.Contains(go)) _mine.Add(go);
                mine++;
            }

            Util.Call(player, "UpdateKnownRecipesList");
            Util.Call(player, "UpdateAvailablePiecesList");
            Plugin.LogInfo($"Büsche/Pilze im Kultivator: {mine} ({string.Join(", ", found.Values.Select(g => g.name))})");
        }

        /// <summary>Stellt die Stücke wieder her, falls ein anderer Mod den Kultivator geändert hat.</summary>
        private static void Recheck(Player player)
        {
            // Runs at most every 5 seconds, and only once something has been registered.
            if (Time.time < _nextCheck || _mine.Count == 0) return;
            _nextCheck = Time.time + 5f;
            var cult = ObjectDB.instance.GetItemPrefab("Cultivator");
            PieceTable table = cult ? cult.GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_buildPieces : null;
            if (table == null) return;

            bool fixedIt = false;
            foreach (GameObject go in _mine)
            {
                if (!go) continue;
                Piece p = go.GetComponent<Piece>();
                Pickable pk = go.GetComponent<Pickable>();
                ItemDrop drop = pk?.m_itemPrefab ? pk.m_itemPrefab.GetComponent<ItemDrop>() : null;
                if (p == null || drop == null) continue;
                int cost = Mathf.Max(1, Cfg.BushCost.Value);
                // The requirement must be exactly one entry of the picked item at the current
                // BushCost, so a changed cost in the config is applied here within 5 seconds.
                bool right = p.m_resources != null && p.m_resources.Length == 1 && p.m_resources[0].m_resItem == drop && p.m_resources[0].m_amount == cost;
                // Prefabs that are enabled, cost the right amount and are still in the table are
                // left alone.
                if (p.m_enabled && right && table.m_pieces.Contains(go)) continue;
                p.m_enabled = true;
                p.m_resources = new[] { new Piece.Requirement { m_resItem = drop, m_amount = cost, m_recover = false } };
                if (!table.m_pieces.Contains(go)) table.m_pieces.Add(go);
                fixedIt = true;
            }
            // The player's piece list is refreshed only when at least one prefab was restored.
            if (fixedIt)
            {
                Util.Call(player, "UpdateAvailablePiecesList");
                Plugin.LogInfo("Büsche/Pilze: von einem anderen Mod geändert – wiederhergestellt");
            }
        }
    }
    #endregion

    #region BUSCHE WIEDER WACHSEN UND STUMPF
    /// <summary>Büsche und Pilze wachsen nach; geerntete werden als verkleinerter,
    /// eingefärbter Stumpf angezeigt.</summary>
    internal static class BushRegrow
    {
        /// <summary>
        /// Regrow time used when neither the prefab nor the config sets one.
        /// </summary>
        internal const float RespawnMinutes = 240f;
        private static readonly Color StumpColor = new Color(0.35f, 0.25f, 0.15f, 1f);
        /// <summary>
        /// Picked objects are shown at this fraction of their captured scale.
        /// </summary>
        private const float StumpScale = 0.4f;

        /// <summary>
        /// The raw BushItems string that _items was built from; the set is rebuilt only when the
        /// string changes.
        /// </summary>
        private static string _listFor;
        private static readonly HashSet<string> _items = new HashSet<string>();
        /// <summary>
        /// Per-pickable cache: the transform to scale, its unshrunk scale, and whether stump
        /// handling is switched off.
        /// </summary>
        private class ScaleBox { public Transform Target; public Vector3 Scale; public bool Skip; }
        /// <summary>
        /// Keys are held weakly, so an entry goes away once its Pickable is garbage-collected.
        /// </summary>
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Pickable, ScaleBox> _scale
            = new System.Runtime.CompilerServices.ConditionalWeakTable<Pickable, ScaleBox>();

        /// <summary>True wenn dieses Pickable zum Mod gehoert: keine Pflanzstelle und
        /// das Item steht in der Konfig-Liste.</summary>
        internal static bool IsOurs(Pickable p)
        {
            // False when either feature switch is off, when the object is a Plant, or when its
            // item isn't in the list; a null list counts as empty.
            if (p == null || p.m_itemPrefab == null || !Cfg.PlantsEnabled.Value || !Cfg.BushesEnabled.Value) return false;
            if (p.GetComponent<Plant>() != null) return false;
            string raw = Cfg.BushItems.Value ?? "";
            if (_listFor != raw)
            {
                _listFor = raw;
                _items.Clear();
                foreach (string t in raw.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                    if (t.Trim().Length > 0) _items.Add(t.Trim());
            }
            return _items.Contains(p.m_itemPrefab.name);
        }

        internal static void UpdateStump(Pickable p)
        {
            if (p == null || p.m_respawnTimeMinutes <= 0f || !IsOurs(p)) return;

            // The scale is captured on the first call, which the Awake postfix makes, and later
            // calls reuse it.
            if (!_scale.TryGetValue(p, out var s))
            {
                s = new ScaleBox();
                GameObject hide = p.m_hideWhenPicked;
                if (hide == null) s.Target = p.transform;
                else
                {
                    // If any renderer lies outside m_hideWhenPicked, the object stays partly
                    // visible when picked, so stump handling is skipped; if all renderers lie
                    // inside it, the hidden part is shown again below so a stump remains.
                    bool ownAll = true;
                    foreach (Renderer r in p.GetComponentsInChildren<Renderer>(true))
                    {
                        if (r != null && !r.transform.IsChildOf(hide.transform)) { ownAll = false; break; }
                    }
                    s.Skip = !ownAll;
                    s.Target = p.transform;
                }
                s.Scale = s.Target.localScale;
                _scale.Add(p, s);
            }
            if (s.Skip || s.Target == null) return;

            bool picked = p.GetPicked();
            // Re-activates the part the game hides on picking, so the shrunken stump can be seen.
            if (p.m_hideWhenPicked != null && picked && p.GetEnabled != 0 && !p.m_hideWhenPicked.activeSelf)
                p.m_hideWhenPicked.SetActive(true);

            // E.g. a captured scale of (1,1,1) becomes (0.4,0.4,0.4) while picked and goes back to
            // (1,1,1) once regrown.
            s.Target.localScale = picked ? s.Scale * StumpScale : s.Scale;
            // The tint is set while picked and reset on regrowth; both are skipped while
            // MaterialMan doesn't exist.
            if (MaterialMan.instance != null)
            {
                if (picked) MaterialMan.instance.SetValue(s.Target.gameObject, ShaderProps._Color, StumpColor);
                else MaterialMan.instance.ResetValue(s.Target.gameObject, ShaderProps._Color);
            }
        }

        /// <summary>
        /// True only for pickables that have been cached and aren't skipped.
        /// </summary>
        internal static bool IsStump(Pickable p) => _scale.TryGetValue(p, out ScaleBox s) && !s.Skip;

        internal static string Remaining(Pickable p)
        {
            var nview = Util.GetField(p, "m_nview") as ZNetView;
            if (nview == null || !nview.IsValid() || ZNet.instance == null) return null;
            // The picked time is stored in the ZDO as DateTime ticks; a value of 0 or 1 is treated
            // as no time and gives null.
            long t = nview.GetZDO().GetLong(ZDOVars.s_pickedTime, 0L);
            if (t <= 1L) return null;
            double left = p.m_respawnTimeMinutes - (ZNet.instance.GetTime() - new DateTime(t)).TotalMinutes;
            if (left < 0) left = 0;
            int h = (int)(left / 60.0);
            // E.g. 240 min regrow with 100.5 min elapsed leaves 139.5: h = 2, m = ceil(19.5) = 20;
            // with 119.5 left, m rounds up to 60, which becomes h = 2, m = 0.
            int m = (int)Math.Ceiling(left % 60.0);
            if (m == 60) { h++; m = 0; }
            return h <= 0
                ? m + L.T(" Min.", " min")
                : h + L.T(" Std. ", " h ") + m + L.T(" Min.", " min");
        }
    }

    /// <summary>Setzt die Nachwachszeit: Konfig-Wert, sonst 240 Min. wenn keine gesetzt ist.</summary>
    [HarmonyPatch(typeof(Pickable), "Awake")]
    internal static class Pickable_Awake_BushRegrow
    {
        /// <summary>
        /// A positive BushRegrowMinutes always overrides; otherwise the 240-minute default is used
        /// only when the prefab has no regrow time of its own.
        /// </summary>
        private static void Prefix(Pickable __instance)
        {
            if (!BushRegrow.IsOurs(__instance)) return;
            float wert = Cfg.BushRegrowMinutes.Value;
            if (wert > 0f) __instance.m_respawnTimeMinutes = wert;
            else if (__instance.m_respawnTimeMinutes <= 0f) __instance.m_respawnTimeMinutes = BushRegrow.RespawnMinutes;
        }

        private static void Postfix(Pickable __instance) => BushRegrow.UpdateStump(__instance);
    }

    /// <summary>Aktualisiert den Stumpf nach dem Ernten und protokolliert die Ernte.</summary>
    [HarmonyPatch(typeof(Pickable), "SetPicked")]
    internal static class Pickable_SetPicked_BushRegrow
    {
        /// <summary>
        /// UpdateStump runs for both picking and regrowing; the log line is written only when the
        /// first argument is true and the pickable is ours.
        /// </summary>
        private static void Postfix(Pickable __instance, object[] __args)
        {
            BushRegrow.UpdateStump(__instance);
            bool abgeerntet = __args != null && __args.Length > 0 && __args[0] is bool b && b;
            if (abgeerntet && BushRegrow.IsOurs(__instance))
                Plugin.LogInfo("Büsche/Pilze: " + __instance.name + " geerntet, wächst nach in "
                    + __instance.m_respawnTimeMinutes + " Min." + (BushRegrow.IsStump(__instance) ? " (Stumpf)" : ""));
        }
    }

    /// <summary>Zeigt bei geernteten Objekten die verbleibende Zeit bis zum Nachwachsen.</summary>
    [HarmonyPatch(typeof(Pickable), "GetHoverText")]
    internal static class Pickable_GetHoverText_Timer
    {
        private static void Postfix(Pickable __instance, ref string __result)
        {
            // The text is filled in only when the game returned none and the object is picked and
            // has a regrow time; when Remaining gives null, the hover text stays empty.
            if (!string.IsNullOrEmpty(__result) || __instance.m_respawnTimeMinutes <= 0f || !__instance.GetPicked()) return;
            if (__instance.GetEnabled == 0) return;
            string rest = BushRegrow.Remaining(__instance);
            if (rest == null) return;
            __result = Localization.instance.Localize(__instance.GetHoverName())
                + "\n" + L.T("Wächst nach in ", "Regrows in ") + rest;
        }
    }
#endregion
}
