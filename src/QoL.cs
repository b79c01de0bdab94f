/*
 * Draws a label on chests and adds several Harmony patches for building, comfort and hover
 * information. ChestSign reads a chest's networked tag, icon and side every half second or so. It
 * rebuilds a TextMeshPro text and a sprite on that face of the chest's visible mesh bounds only
 * when something shown has changed. The other classes are independent patches, each gated by a Cfg
 * switch: they adjust prefabs at scene start, suppress mist and smoke, change turret targeting,
 * close doors automatically, add countdowns to hover texts and pick nearby plants together. They
 * share no state except Cfg and Plugin.
 */
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;

namespace DranoTia
{
    // =================== Kistenschild ===================
    internal class ChestSign : MonoBehaviour
    {
        /// <summary>
        /// ZDO keys for the chosen face index and the item prefab name whose icon is shown; the tag
        /// text itself is read under ChestFeatures.TagKey.
        /// </summary>
        internal const string SideKey = "aioqol_side";
        internal const string IconKey = "aioqol_icon";
        /// <summary>
        /// Display names for face indices 0 to 3, in the order Rebuild maps them to forward, right,
        /// back and left.
        /// </summary>
        internal static string[] SideNames => L.De
            ? new[] { "vorne", "rechts", "hinten", "links" }
            : new[] { "front", "right", "back", "left" };

        /// <summary>
        /// The ZNetView found in the parent chain at Start; without a valid one Update does
        /// nothing.
        /// </summary>
        private ZNetView _nv;
        private Transform _root;
        /// <summary>
        /// Time.time at which Update may poll the ZDO again.
        /// </summary>
        private float _next;
        /// <summary>
        /// Last values passed to Rebuild; Update compares against them so the sign is rebuilt only
        /// when a shown value changes. The -1 starting values make sure the first poll never
        /// matches.
        /// </summary>
        private string _shownTag;
        private string _shownIcon;
        private int _shownSide = -1;
        private float _shownScale = -1f;
        private string _shownStyle;
        private bool _shownEnabled;
        /// <summary>
        /// Chest bounds in this transform's local space, computed on the first Rebuild that draws
        /// something and reused after that.
        /// </summary>
        private Bounds _bounds;
        private bool _hasBounds;

        /// <summary>
        /// Named palette; ParseColor maps a name to the hex entry at the same index, so both arrays
        /// must keep the same length and order.
        /// </summary>
        internal static readonly string[] ColorNames =
            { "Hellgelb", "Weiß", "Gold", "Orange", "Rot", "Hellgrün", "Grün", "Hellblau", "Blau", "Lila", "Grau", "Holzbraun", "Dunkelbraun", "Schwarz" };
        private static readonly string[] ColorHex =
            { "#FFE6A8", "#FFFFFF", "#FFC832", "#FF9628", "#E03C32", "#8CF07A", "#32A032", "#8CD2FF", "#3C78DC", "#B478E6", "#A0A0A0", "#8C5A2D", "#1A0D00", "#000000" };

        private void Start() { _nv = GetComponentInParent<ZNetView>(); }

        private const float TextHeight = 0f;
        private const float OutlineWidth = 0.12f;

        private void Update()
        {
            // The next poll comes 0.5 to 0.7 s later; the random part spreads the polling of many
            // chests over different frames.
            if (Time.time < _next) return;
            _next = Time.time + 0.5f + UnityEngine.Random.value * 0.2f;
            if (_nv == null || !_nv.IsValid()) return;
            var zdo = _nv.GetZDO();
            var tag = zdo.GetString(ChestFeatures.TagKey, "");
            var icon = zdo.GetString(IconKey, "");
            // Brings any stored int into 0..3, including negatives: -1 % 4 is -1, +4 gives 3, % 4
            // gives 3, which is "left".
            var side = ((zdo.GetInt(SideKey, 0) % 4) + 4) % 4;
            var enabled = Cfg.ChestSignEnabled.Value;
            // Both colour settings are joined into one string so a change to either one triggers a
            // rebuild.
            var style = Cfg.ChestTextColor.Value + "|" + Cfg.ChestOutlineColor.Value;
            if (tag == _shownTag && icon == _shownIcon && side == _shownSide && enabled == _shownEnabled && Mathf.Approximately(1f, _shownScale) && style == _shownStyle) return;
            _shownTag = tag; _shownIcon = icon; _shownSide = side; _shownEnabled = enabled; _shownScale = 1f; _shownStyle = style;
            Rebuild(tag, icon, side, 1f, enabled);
        }

        /// <summary>
        /// The sign root is a child of this object, but it is destroyed explicitly so it does not
        /// remain when only this component is removed.
        /// </summary>
        private void OnDestroy()
        {
            if (_root != null) UnityEngine.Object.Destroy(_root.gameObject);
        }

        /// <summary>
        /// Builds the sign from nothing each time: an empty root facing outward, with optional text
        /// above an optional icon, sized from the chest bounds.
        /// </summary>
        private void Rebuild(string tag, string icon, int side, float scale, bool enabled)
        {
            if (_root != null) { UnityEngine.Object.Destroy(_root.gameObject); _root = null; }
            // The sign is disabled, or there is neither text nor icon, so the old root is removed
            // and nothing new is created.
            if (!enabled || (tag.Length == 0 && icon.Length == 0)) return;
            if (!_hasBounds) { _bounds = LocalBounds(); _hasBounds = true; }

            Vector3 outward = side == 0 ? Vector3.forward : side == 1 ? Vector3.right : side == 2 ? Vector3.back : Vector3.left;

            // The bounds half-depth along the chosen axis (extents.z for front and back, extents.x
            // for the sides). The sign sits 0.015 past that face, just outside the mesh.
            float normal = Mathf.Abs(Vector3.Dot(_bounds.extents, outward));
            // Front and back faces span x and the side faces span z, so width follows the face.
            float width = side % 2 == 0 ? _bounds.size.x : _bounds.size.z;
            float height = _bounds.size.y;

            var go = new GameObject("DranoTia_ChestSign");
            _root = go.transform;
            _root.SetParent(transform, false);
            // With TextHeight at 0 the vertical term is zero and the sign is centred on the face.
            _root.localPosition = _bounds.center + outward * (normal + 0.015f) + Vector3.up * (height * TextHeight);
            // The root's local +z points into the chest, with up kept vertical.
            _root.localRotation = Quaternion.LookRotation(-outward, Vector3.up);

            Sprite sprite = icon.Length > 0 ? IconFor(icon) : null;
            bool hasText = tag.Length > 0;
            // The scale is clamped to 0.5–1.5 for heights, but the unclamped scale still feeds
            // fontSizeMax and iconSide.
            float s = Mathf.Clamp(scale, 0.5f, 1.5f);

            TextMeshPro text = null;
            if (hasText)
            {
                var tgo = new GameObject("Text");
                tgo.transform.SetParent(_root, false);
                text = tgo.AddComponent<TextMeshPro>();
                var font = GetFont();
                if (font != null) text.font = font;
                text.text = tag;
                text.alignment = TextAlignmentOptions.Center;
                text.enableWordWrapping = true;
                text.enableAutoSizing = true;
                text.fontSizeMin = 0.3f;
                text.fontSizeMax = 2.4f * scale;
                text.color = ParseColor(Cfg.ChestTextColor.Value, new Color(1f, 0.9f, 0.66f));
                text.fontStyle = FontStyles.Bold;
                text.outlineWidth = OutlineWidth;
                text.outlineColor = ParseColor(Cfg.ChestOutlineColor.Value, new Color(0.1f, 0.05f, 0f));
                text.verticalAlignment = VerticalAlignmentOptions.Middle;
                text.lineSpacing = -10f;
                text.rectTransform.sizeDelta = new Vector2(width * 0.9f, height * 0.45f * s);
            }

            int lines = 1;
            // Forces layout so that the wrapped, auto-sized line count is known before the heights
            // are set. If it throws, one line is assumed.
            if (text != null) { try { text.ForceMeshUpdate(); lines = Mathf.Max(1, text.textInfo.lineCount); } catch { } }

            // Text height as a share of chest height. With an icon it is 0.16 for one line plus
            // 0.1 per extra line, capped at 0.4: two lines give 0.26, four lines give 0.46, which
            // is capped to 0.4. Without an icon it is 0.45.
            float textH = hasText ? height * (sprite != null ? Mathf.Min(0.16f + 0.1f * (lines - 1), 0.4f) : 0.45f) * s : 0f;
            // Icon edge length from the smaller chest dimension: 0.3 with one or two text lines,
            // 0.24 with three or more, and 0.55 when there is no text.
            float iconSide = Mathf.Min(height, width) * (hasText ? (lines >= 3 ? 0.24f : 0.3f) : 0.55f) * scale;
            float gap = height * 0.03f;
            float iconCenter = 0f;
            float textCenter = 0f;
            // Stacks the text above the icon around the root's centre. Example: height 1, width
            // 1.5, one line, s 1 gives textH 0.16, gap 0.03 and iconSide 0.3, so total is 0.49,
            // textCenter is 0.165 and iconCenter is -0.095. With only text or only an icon, both
            // centres stay 0.
            if (sprite != null && hasText)
            {
                float total = textH + gap + iconSide;
                float top = total / 2f;
                float bottom = -total / 2f;
                textCenter = top - textH / 2f;
                iconCenter = bottom + iconSide / 2f;
            }
            if (text != null)
            {
                text.rectTransform.sizeDelta = new Vector2(width * 0.9f, textH);
                text.rectTransform.localPosition = new Vector3(0f, textCenter, 0f);
            }
            if (sprite != null)
            {
                var ig = new GameObject("Icon");
                ig.transform.SetParent(_root, false);
                ig.transform.localPosition = new Vector3(0f, iconCenter, 0f);
                var sr = ig.AddComponent<SpriteRenderer>();
                sr.sprite = sprite;
                // The uniform scale makes the sprite's world height equal iconSide. The 0.0001
                // floor avoids dividing by zero for an empty sprite.
                float spriteH = Mathf.Max(0.0001f, sprite.bounds.size.y);
                float f = iconSide / spriteH;
                ig.transform.localScale = new Vector3(f, f, f);
            }
        }

        /// <summary>
        /// Merges the eight corners of each counted mesh into one box in this transform's space.
        /// Meshes under the sign, under the open-lid model, or in LOD levels above 0 are skipped.
        /// Meshes that are inactive or have a disabled renderer count only when they sit under the
        /// closed-lid model, so the box matches the closed chest.
        /// </summary>
        private Bounds LocalBounds()
        {
            var container = GetComponent<Container>() ?? GetComponentInParent<Container>();
            var open = container != null && container.m_open != null ? container.m_open.transform : null;
            var closed = container != null && container.m_closed != null ? container.m_closed.transform : null;
            var hiddenLod = new HashSet<Renderer>();
            // Renderers of all lower-detail LOD levels are collected here so that only level 0
            // meshes give the size.
            foreach (var lg in GetComponentsInChildren<LODGroup>(true))
            {
                var lods = lg.GetLODs();
                for (int i = 1; i < lods.Length; i++)
                    foreach (var r in lods[i].renderers)
                        if (r != null) hiddenLod.Add(r);
            }
            bool hasPoint = false;
            Bounds b = new Bounds(Vector3.zero, Vector3.zero);
            foreach (var mf in GetComponentsInChildren<MeshFilter>(true))
            {
                if (mf == null || mf.sharedMesh == null) continue;
                var t = mf.transform;
                if (_root != null && t.IsChildOf(_root)) continue;
                if (open != null && t.IsChildOf(open)) continue;
                bool underClosed = closed != null && t.IsChildOf(closed);
                var mr = mf.GetComponent<MeshRenderer>();
                if (mr == null || hiddenLod.Contains(mr)) continue;
                if (!underClosed && !(mf.gameObject.activeInHierarchy && mr.enabled)) continue;
                var mb = mf.sharedMesh.bounds;
                // Bits 0, 1 and 2 of i pick the sign on x, y and z; for example i = 5 (binary 101)
                // is the corner at (+x, -y, +z).
                for (int i = 0; i < 8; i++)
                {
                    var corner = mb.center + Vector3.Scale(mb.extents,
                        new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    // Goes from mesh space through world space into this object's local space, so
                    // child transforms and scales are included.
                    var p = transform.InverseTransformPoint(mf.transform.TransformPoint(corner));
                    if (!hasPoint) { b = new Bounds(p, Vector3.zero); hasPoint = true; }
                    else b.Encapsulate(p);
                }
            }
            // If no mesh qualifies, a 1-unit box centred 0.5 above the pivot is used instead.
            if (!hasPoint) return new Bounds(new Vector3(0f, 0.5f, 0f), Vector3.one);
            return b;
        }

        internal static Color ColorByName(string value, Color fallback) => ParseColor(value, fallback);

        /// <summary>
        /// Looks up a palette name exactly first ("Rot" becomes "#E03C32"). Otherwise the value is
        /// treated as HTML hex, with a leading '#' added when it is missing ("FF0000" becomes
        /// "#FF0000"). Blank input or a failed parse returns the fallback.
        /// </summary>
        private static Color ParseColor(string value, Color fallback)
        {
            if (string.IsNullOrWhiteSpace(value)) return fallback;
            value = value.Trim();
            int idx = Array.IndexOf(ColorNames, value);
            string hex = idx >= 0 ? ColorHex[idx] : (value.StartsWith("#") ? value : "#" + value);
            return ColorUtility.TryParseHtmlString(hex, out var c) ? c : fallback;
        }

        /// <summary>
        /// Returns null when ObjectDB is not loaded, the name is empty, the prefab is unknown or
        /// has no ItemDrop, or when getting the icon throws.
        /// </summary>
        internal static Sprite IconFor(string prefabName)
        {
            if (ObjectDB.instance == null || string.IsNullOrEmpty(prefabName)) return null;
            var prefab = ObjectDB.instance.GetItemPrefab(prefabName);
            var item = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            try { return item != null ? item.m_itemData.GetIcon() : null; } catch { return null; }
        }

        private static TMPro.TMP_FontAsset _font;
        /// <summary>
        /// Searches the loaded font assets once and caches the result in _font. It prefers a name
        /// containing both "Averia" and "Bold", then any "Averia", then the first asset found; it
        /// can still be null.
        /// </summary>
        private static TMPro.TMP_FontAsset GetFont()
        {
            if (_font != null) return _font;
            var all = Resources.FindObjectsOfTypeAll<TMPro.TMP_FontAsset>();
            _font = all.FirstOrDefault(f => f.name.IndexOf("Averia", StringComparison.OrdinalIgnoreCase) >= 0 && f.name.IndexOf("Bold", StringComparison.OrdinalIgnoreCase) >= 0)
                 ?? all.FirstOrDefault(f => f.name.IndexOf("Averia", StringComparison.OrdinalIgnoreCase) >= 0)
                 ?? all.FirstOrDefault();
            return _font;
        }

    }

    // --- Truhe: Schild wird beim Erstellen immer angelegt, sichtbar je nach Einstellung ---
    [HarmonyPatch(typeof(Container), "Awake")]
    internal static class Container_Awake_Sign
    {
        /// <summary>
        /// Adds the sign component to every new container except on a dedicated server, tombstones
        /// and containers under a Ship or Vagon. The check at the end keeps the component from
        /// being added twice.
        /// </summary>
        static void Postfix(Container __instance)
        {
            // auf dem dedizierten Server werden keine Schilder angelegt
            if (ZNet.instance != null && ZNet.instance.IsDedicated()) return;
            // Grabsteine sind Container, sollen aber keine Schilder bekommen
            if (__instance.GetComponent<TombStone>() != null) return;
            // Truhen auf Fahrzeugen (Drache/Wagen) bekommen kein Schild
            if (__instance.GetComponentInParent<Ship>() != null || __instance.GetComponentInParent<Vagon>() != null) return;
            if (__instance.GetComponent<ChestSign>() == null)
                __instance.gameObject.AddComponent<ChestSign>();
        }
    }

    // =================== Bauen und Wohlfühlen ===================

    // --- Fahrzeuge (Drache/Wagen) abbaubar machen und Dorf-Erweiterungen vergrößern ---
    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    internal static class ZNetScene_Awake_Comfort
    {
        /// <summary>
        /// Runs once over the registered prefabs. Ship and Vagon pieces become removable, and
        /// station extensions get the configured distance and spacing. Both counters are only for
        /// the log line.
        /// </summary>
        static void Postfix(ZNetScene __instance)
        {
            if (__instance.m_prefabs == null) return;
            int vehicles = 0, stations = 0;
            foreach (var prefab in __instance.m_prefabs)
            {
                if (prefab == null) continue;
                var piece = prefab.GetComponent<Piece>();
                if (Cfg.DeconstructVehicles.Value && piece != null)
                {
                    if (prefab.GetComponent<Ship>() != null || prefab.GetComponent<Vagon>() != null)
                    {
                        piece.m_canBeRemoved = true;
                        vehicles++;
                    }
                }
                var ext = prefab.GetComponent<StationExtension>();
                if (Cfg.ExtensionsEnabled.Value && ext != null)
                {
                    // Util.SetField assigns by field name, here on the prefab, so instances
                    // spawned later inherit the values.
                    Util.SetField(ext, "m_maxStationDistance", Cfg.ExtensionDistance.Value);
                    if (piece != null) Util.SetField(piece, "m_spaceRequirement", Cfg.ExtensionSpacing.Value);
                    stations++;
                }
            }
            Plugin.LogInfo("Fahrzeuge abbaubar: " + vehicles + ", Erweiterungen angepasst: " + stations);
        }
    }

    [HarmonyPatch(typeof(ParticleMist), "Awake")]
    internal static class ParticleMist_Awake
    {
        /// <summary>
        /// Stops the particles and clears the ones already emitted, then disables the mist
        /// component so it does no further work.
        /// </summary>
        static void Postfix(ParticleMist __instance)
        {
            if (!Cfg.NoMist.Value) return;
            var ps = __instance.GetComponent<ParticleSystem>();
            if (ps) ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            __instance.enabled = false;
        }
    }

    // Die Schmauchwolke am Schmauchloch ist ein SmokeSpawner, kein ParticleSystem
    [HarmonyPatch]
    internal static class SmokeSpawner_NoSmoke
    {
        /// <summary>
        /// Patches SmokeSpawner's declared Spawn method, or Update if there is no Spawn; if neither
        /// exists, First throws while patching.
        /// </summary>
        static System.Reflection.MethodBase TargetMethod()
        {
            var m = HarmonyLib.AccessTools.GetDeclaredMethods(typeof(SmokeSpawner));
            return m.FirstOrDefault(x => x.Name == "Spawn") ?? m.First(x => x.Name == "Update");
        }
        /// <summary>
        /// Returning false skips the original method, so no smoke is produced while NoSmoke is on.
        /// </summary>
        static bool Prefix() => !Cfg.NoSmoke.Value;
    }

    // =================== Komfort und Management ===================

    // --- Ballist: nicht auf Spieler/Tiere zielen ---
    [HarmonyPatch(typeof(Turret), "Awake")]
    internal static class Turret_Awake
    {
        /// <summary>
        /// Changes this turret instance's targeting flags after Awake; each setting only ever turns
        /// targeting off.
        /// </summary>
        static void Postfix(Turret __instance)
        {
            if (Cfg.BallistaIgnorePlayers.Value) Util.SetField(__instance, "m_targetPlayers", false);
            if (Cfg.BallistaIgnoreTames.Value) Util.SetField(__instance, "m_targetTamed", false);
        }
    }

    // --- Türen schließen sich nach einer Weile automatisch (nur ohne Schlüssel) ---
    [HarmonyPatch(typeof(Door), nameof(Door.Interact))]
    internal static class Door_Interact
    {
        /// <summary>
        /// Every interaction with a door that has no key item starts its own coroutine on the
        /// plugin object. A coroutine started by a closing interaction ends at the state check.
        /// </summary>
        static void Postfix(Door __instance)
        {
            if (!Cfg.AutoCloseDoors.Value || __instance.m_keyItem != null || Plugin.Instance == null) return;
            Plugin.Instance.StartCoroutine(CloseLater(__instance));
        }
        /// <summary>
        /// Waits the delay, then loops while the door object exists. It stops if the network view
        /// is invalid or the stored state is 0 (closed), and otherwise closes once no player is
        /// within range.
        /// </summary>
        static IEnumerator CloseLater(Door door)
        {
            yield return new WaitForSeconds(Cfg.AutoCloseDelay.Value);
            bool wasNear = false;
            while (door)
            {
                var nv = door.GetComponent<ZNetView>();
                if (nv == null || !nv.IsValid()) yield break;
                if (nv.GetZDO().GetInt("state", 0) == 0) yield break; // von Hand zugegangen
                bool nearby = false;
                foreach (var p in Player.GetAllPlayers())
                {
                    if (p && Vector3.Distance(p.transform.position, door.transform.position) < Cfg.AutoCloseDistance.Value)
                    { nearby = true; break; }
                }
                // Closes only if no player is near now and none was near at the previous check.
                if (!nearby && !wasNear)
                {
                    // Takes ownership first so the state change to 0 is made by the owner of the
                    // ZDO.
                    if (!nv.IsOwner()) nv.ClaimOwnership();
                    nv.GetZDO().Set("state", 0);
                    yield break;
                }
                // While a player is within range, the check repeats every half second. Once the
                // last one has left, the full delay runs again before the door closes.
                wasNear = nearby;
                yield return new WaitForSeconds(nearby ? 0.5f : Cfg.AutoCloseDelay.Value);
            }
        }
    }

    // --- Pflänzchen: Restzeit bis zur Reife anzeigen ---
    [HarmonyPatch(typeof(Plant), nameof(Plant.GetHoverText))]
    internal static class Plant_HoverTimer
    {
        static void Postfix(Plant __instance, ref string __result)
        {
            if (!Cfg.HoverTimers.Value || !Cfg.TimerPlants.Value) return;
            // Both values come from Util.Call; the type patterns below add nothing unless they
            // return a double and a float. Example: grow 3000 and since 1200 leave 1800 seconds.
            var sinceRes = Util.Call(__instance, "TimeSincePlanted");
            var growRes = Util.Call(__instance, "GetGrowTime");
            if (sinceRes is double since && growRes is float grow)
            {
                double left = grow - since;
                if (left > 0) __result += "\n<color=#9fe39f>" + L.T("Fertig in ", "Ready in ") + Util.FormatTime(left) + "</color>";
            }
        }
    }

    // --- Gärtank: Rest-Gärzeit am Fass ---
    [HarmonyPatch(typeof(Fermenter), nameof(Fermenter.GetHoverText))]
    internal static class Fermenter_HoverTimer
    {
        static void Postfix(Fermenter __instance, ref string __result)
        {
            if (!Cfg.HoverTimers.Value || !Cfg.TimerFermenter.Value) return;
            var fermentRes = Util.Call(__instance, "GetFermentationTime");
            // A positive elapsed fermentation time means something is fermenting; the remaining
            // time is the duration minus the elapsed time.
            if (fermentRes is double fermenting && fermenting > 0)
            {
                double left = __instance.m_fermentationDuration - fermenting;
                if (left > 0) __result += "\n<color=#9fe39f>" + L.T("Fertig in ", "Ready in ") + Util.FormatTime(left) + "</color>";
            }
        }
    }

    // --- Zähmen/Trächtigkeit: Restzeit am Tier anzeigen ---
    [HarmonyPatch(typeof(Tameable), nameof(Tameable.GetHoverText))]
    internal static class Tameable_HoverTimer
    {
        private const string Col = "<color=#9fe39f>";
        /// <summary>
        /// Untamed creatures show taming progress. Tamed ones, or objects without a Character, show
        /// pregnancy or love points when they have Procreation. Growth and stars are added in
        /// either case.
        /// </summary>
        static void Postfix(Tameable __instance, ref string __result)
        {
            if (!Cfg.HoverTimers.Value || !Cfg.TimerTames.Value) return;
            var nv = __instance.GetComponent<ZNetView>();
            if (nv == null || !nv.IsValid()) return;
            var zdo = nv.GetZDO();
            var c = __instance.GetComponent<Character>();
            string add = "";
            if (c != null && !c.IsTamed())
            {
                // Zähm-Verlauf anzeigen; hungrig = kein Fortschritt, aber Hinweis zum Füttern
                float left = zdo.GetFloat("TameTimeLeft", __instance.m_tamingTime);
                object hungerRes = Util.Call(__instance, "IsHungry");
                bool hungry = hungerRes is bool h && h;
                if (left >= __instance.m_tamingTime && hungry) add += "\n" + Col + L.T("Füttern, um das Zähmen zu starten", "Feed it to start taming") + "</color>";
                else add += "\n" + Col + L.T("Gezähmt in ", "Tamed in ") + Util.FormatTime(left) + "</color>" + (hungry ? " <color=orange>" + L.T("(hungrig - füttern!)", "(hungry - feed it!)") + "</color>" : "");
            }
            else
            {
                var proc = __instance.GetComponent<Procreation>();
                if (proc != null && ZNet.instance != null)
                {
                    // Trächtigkeit läuft ab dem in "pregnant" gespeicherten Zeitpunkt
                    long started = zdo.GetLong("pregnant", 0);
                    if (started != 0)
                    {
                        // The stored value is used as DateTime ticks; the time since conception is
                        // the server time minus that moment.
                        double since = (ZNet.instance.GetTime() - new DateTime(started)).TotalSeconds;
                        add += "\n" + Col + L.T("Nachwuchs in ", "Offspring in ") + Util.FormatTime(proc.m_pregnancyDuration - since) + "</color>";
                    }
                    else
                    {
                        int love = zdo.GetInt("lovePoints", 0);
                        add += "\n" + Col + L.T("Liebe: ", "Love: ") + love + " / " + proc.m_requiredLovePoints + "</color>";
                    }
                }
            }
            add += GrowText(__instance.gameObject);
            add += StarText(c);
            if (add.Length > 0) __result += add;
        }
        /// <summary>
        /// Stars are level minus one: level 1 shows nothing and level 3 shows 2.
        /// </summary>
        internal static string StarText(Character c)
        { if (c == null || !c.IsTamed()) return ""; int s = c.GetLevel() - 1; return s > 0 ? "\n<color=#ffd84a>" + L.T("Sterne: ", "Stars: ") + s + "</color>" : ""; }

        /// <summary>
        /// Needs both Growup and BaseAI. The remaining time is the grow time minus the time since
        /// spawning, floored at 0.
        /// </summary>
        internal static string GrowText(GameObject go)
        {
            var grow = go.GetComponent<Growup>();
            var ai = go.GetComponent<BaseAI>();
            if (grow == null || ai == null) return "";
            double left = grow.m_growTime - ai.GetTimeSinceSpawned().TotalSeconds;
            return "\n" + Col + L.T("Erwachsen in ", "Grown up in ") + Util.FormatTime(Math.Max(0, left)) + "</color>";
        }
    }

    [HarmonyPatch(typeof(Character), nameof(Character.GetHoverText))]
    internal static class Character_HoverGrowTimer
    {
        /// <summary>
        /// Adds growth and star lines to characters that have no Tameable, so Tameable_HoverTimer
        /// does not add them twice. An empty base text is first replaced by the localized hover
        /// name.
        /// </summary>
        static void Postfix(Character __instance, ref string __result)
        {
            if (!Cfg.HoverTimers.Value || !Cfg.TimerTames.Value) return;
            if (__instance.GetComponent<Tameable>() != null) return; // tierisch schon im Tameable-Patch abgedeckt
            string text = Tameable_HoverTimer.GrowText(__instance.gameObject) + Tameable_HoverTimer.StarText(__instance);
            if (text.Length == 0) return;
            if (string.IsNullOrEmpty(__result)) __result = Localization.instance.Localize(__instance.GetHoverName());
            __result += text;
        }
    }

    // --- Honigfass: Zeit bis zum nächsten Honig anzeigen ---
    [HarmonyPatch(typeof(Beehive), nameof(Beehive.GetHoverText))]
    internal static class Beehive_HoverTimer
    {
        static void Postfix(Beehive __instance, ref string __result)
        {
            if (!Cfg.HoverTimers.Value || !Cfg.TimerBeehive.Value) return;
            var nv = __instance.GetComponent<ZNetView>();
            if (nv == null || !nv.IsValid()) return;
            var zdo = nv.GetZDO();
            // At the honey limit it shows "Full" in place of a countdown; otherwise the time left
            // is seconds per unit minus the stored progress.
            if (zdo.GetInt("level", 0) >= __instance.m_maxHoney) { __result += "\n<color=#9fe39f>" + L.T("Voll", "Full") + "</color>"; return; }
            float prod = zdo.GetFloat("product", 0f);
            __result += "\n<color=#9fe39f>" + L.T("Nächster Honig in ", "Next honey in ") + Util.FormatTime(__instance.m_secPerUnit - prod) + "</color>";
        }
    }

    // --- Pflücken: In der Nähe verwandte Büsche mit ernten ---
    [HarmonyPatch(typeof(Pickable), "Interact")]
    internal static class Pickable_BulkHarvest
    {
        /// <summary>
        /// Set while nearby plants are picked, because each p.Interact below runs this Postfix
        /// again; the flag keeps those calls from starting more sweeps.
        /// </summary>
        private static bool _busy;
        /// <summary>
        /// Acts only on a plain (not hold) interaction by the local player. Pickables found in the
        /// radius are picked, up to HarvestMax successful picks, and optionally only those with the
        /// same prefab name.
        /// </summary>
        static void Postfix(Pickable __instance, object[] __args)
        {
            if (_busy || !Cfg.HarvestEnabled.Value) return;
            var user = __args.Length > 0 ? __args[0] as Humanoid : null;
            bool hold = __args.Length > 1 && __args[1] is bool h && h;
            if (hold || user == null || user != Player.m_localPlayer) return;
            _busy = true;
            try
            {
                string prefabName = Util.PrefabName(__instance.gameObject);
                int count = 0;
                // The original plant starts in the set, so it and any plant reached through
                // several colliders is tried only once.
                var done = new HashSet<Pickable> { __instance };
                foreach (var col in Physics.OverlapSphere(__instance.transform.position, Cfg.HarvestRadius.Value))
                {
                    if (count >= Cfg.HarvestMax.Value) break;
                    var p = col ? col.GetComponentInParent<Pickable>() : null;
                    if (p == null || !done.Add(p)) continue;
                    if (Cfg.HarvestSameType.Value && Util.PrefabName(p.gameObject) != prefabName) continue;
                    Plugin.Collect = p; // unsere eigene Einsammel-Aktion (nur Samen / Knospen behalten)
                    if (p.Interact(user, false, false)) count++;
                }
            }
            finally { _busy = false; Plugin.Collect = null; }
        }
    }
}
