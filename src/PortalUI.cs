/*
 * Runs the portal settings window, built with Jotunn's GUIManager, where the player renames a
 * portal, picks a target from a dropdown, pings that target on the map and marks the portal as
 * default. TryOpen builds the panel once, loads the portal's current values, blocks game input and
 * asks the server for its portal list, and OnServerList refreshes the dropdown when that list
 * arrives. Update has to run every frame while the window is open: it keeps the cursor free,
 * closes the window on distance, death or Escape, and saves on Enter. Save hands the name, target
 * and default flag to PortalSystem and then closes. All state is in static fields shared by these
 * methods, with _options mapping each dropdown index to its entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;
using Jotunn.Managers;
using BepInEx.Configuration;

namespace DranoTia
{
    internal static class PortalUI
    {
        /// <summary>
        /// Once set, TryOpen returns false for the rest of the session without touching Jotunn
        /// again.
        /// </summary>
        private static bool _unavailable;

        /// <summary>
        /// Close only deactivates the panel, so this is false before the first Build and after
        /// every Close.
        /// </summary>
        internal static bool IsOpen => _panel != null && _panel.activeSelf;

        /// <summary>
        /// Returns true only when the window really opened. False means the config disables this
        /// window, Jotunn's GUI is not ready, or Jotunn failed earlier.
        /// </summary>
        internal static bool TryOpen(TeleportWorld portal)
        {
            if (_unavailable || !Cfg.PortalValheimStyle.Value)
                return false;
            try
            {
                return OpenInternal(portal);
            }
            catch (Exception e)
            {
                // Jotunn missing/incompatible: never again, use the simple panel instead.
                _unavailable = true;
                Plugin.LogWarn("Valheim-Portalfenster nicht verfügbar (Jotunn fehlt oder passt nicht) - nutze einfaches Fenster. " + e.Message);
                // A panel left behind by a Build that threw partway is destroyed so no half-built
                // window remains.
                try { if (_panel != null) UnityEngine.Object.Destroy(_panel); } catch { }
                _panel = null;
                return false;
            }
        }

        /// <summary>
        /// NoInlining keeps the Jotunn references in their own compiled method, so a failure to
        /// load them is thrown at this call inside TryOpen's try.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool OpenInternal(TeleportWorld portal)
        {
            // No front canvas yet: this returns false without setting _unavailable, so a later
            // call can still succeed.
            if (GUIManager.CustomGUIFront == null)
                return false;
            if (_panel == null)
                Build();

            _portal = portal;
            // A fresh local scan on each open. Clearing _server keeps an earlier portal's server
            // list out of the dropdown until the new answer arrives.
            _local = PortalSystem.ScanLocal();
            _server = null;
            // Save compares the toggle against this value and sends a default change only when the
            // player flipped it.
            _wasDefault = PortalSystem.IsDefault(portal);

            SetInputText(portal.GetText() ?? "");
            _toggle.isOn = _wasDefault;
            // The panel is still inactive here, so IsOpen is false and FillDropdown preselects the
            // portal's stored target instead of whatever the dropdown held last time.
            FillDropdown();

            _panel.SetActive(true);
            GUIManager.BlockInput(true);
            // The reply comes back through OnServerList, which refills the open dropdown.
            PortalSystem.RequestFromServer();
            return true;
        }

        internal static void Close()
        {
            if (_panel == null)
                return;
            _panel.SetActive(false);
            _portal = null;
            // Wrapped in a try so closing still finishes if the Jotunn call fails.
            try { Unblock(); } catch { }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Unblock()
        {
            GUIManager.BlockInput(false);
        }

        internal static void Update()
        {
            if (!IsOpen)
                return;

            // Keep the cursor free while the window is open.
            try { ZCursor.LockState = CursorLockMode.None; ZCursor.Show(); }
            catch { Cursor.lockState = CursorLockMode.None; Cursor.visible = true; }

            var p = Player.m_localPlayer;
            // Closes when the portal or player is gone, the player is dead, has walked farther
            // than PortalMenuCloseDistance from the portal, or pressed Escape.
            if (_portal == null || p == null || p.IsDead()
                || Vector3.Distance(p.transform.position, _portal.transform.position) > Cfg.PortalMenuCloseDistance.Value
                || Input.GetKeyDown(KeyCode.Escape))
            {
                Close();
                return;
            }

            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
                Save();
        }

        internal static void OnServerList(List<PortalSystem.Entry> list)
        {
            // A list that arrives after closing is stored but does not outlive the next open,
            // because OpenInternal resets _server to null.
            _server = list;
            if (IsOpen)
                FillDropdown();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Build()
        {
            var gui = GUIManager.Instance;
            var center = new Vector2(0.5f, 0.5f);
            var parent = GUIManager.CustomGUIFront.transform;
            var accent = gui.ValheimOrange;

            // An 800 by 330 panel at the screen centre. All positions below are offsets from its
            // centre, so x runs from -400 to 400.
            _panel = gui.CreateWoodpanel(parent, center, center, Vector2.zero, 800f, 330f, draggable: false);
            _panel.name = "DranoTia_PortalPanel";

            var title = gui.CreateText(L.T("Sei gegrüßt, Reisender!", "Greetings, traveler!"), _panel.transform,
                center, center, new Vector2(0f, 120f), gui.AveriaSerifBold, 32, accent, true, Color.black,
                760f, 50f, false);
            SetAlignment(title, TextAnchor.MiddleCenter);

            Label(gui, "Name", 55f, accent);
            _nameGo = gui.CreateInputField(_panel.transform, center, center, new Vector2(95f, 55f),
                InputField.ContentType.Standard, "Name", 18, 560f, 32f);
            // SetProp only applies the limit when the config value's type matches the property's
            // type. Otherwise the field keeps its default limit.
            SetProp(FindComp(_nameGo, "InputField"), "characterLimit", Cfg.PortalNameLength.Value);

            Label(gui, L.T("Ziel", "Target"), 0f, accent);
            // The dropdown is 410 wide at x=20, so it spans -185 to 225. The 150-wide ping button
            // at x=315 spans 240 to 390 and stays within the 400 half-width.
            _dropGo = gui.CreateDropDown(_panel.transform, center, center, new Vector2(20f, 0f), 18, 410f, 32f);
            StyleDropdown(_dropGo, accent);
            // Explicit width so the button stays inside the panel.
            var pingBtn = gui.CreateButton(L.T("Ziel pingen", "Ping target"), _panel.transform, center, center,
                new Vector2(315f, 0f), 150f, 36f);
            pingBtn.GetComponent<Button>().onClick.AddListener(PingTarget);

            Label(gui, L.T("Standard-Portal", "Default portal"), -55f, accent);
            var togGo = gui.CreateToggle(_panel.transform, 30f, 30f);
            var rt = (RectTransform)togGo.transform;
            rt.anchorMin = center;
            rt.anchorMax = center;
            rt.anchoredPosition = new Vector2(-170f, -55f);
            _toggle = togGo.GetComponent<Toggle>();

            var cancel = gui.CreateButton(L.T("Abbrechen", "Cancel"), _panel.transform, center, center,
                new Vector2(185f, -125f), 130f, 45f);
            cancel.GetComponent<Button>().onClick.AddListener(Close);

            var ok = gui.CreateButton("OK", _panel.transform, center, center,
                new Vector2(320f, -125f), 120f, 45f);
            ok.GetComponent<Button>().onClick.AddListener(Save);

            // Built hidden. OpenInternal activates it after loading the portal's values.
            _panel.SetActive(false);
        }

        // Themes the rows of the expanded dropdown list: every row is a clone
        // of the template's Toggle, so styling the template styles all rows.
        private static void StyleDropdown(GameObject dropGo, Color accent)
        {
            try
            {
                var dd = dropGo != null ? dropGo.GetComponentInChildren<Dropdown>(true) : null;
                // With no template there are no rows to style, so the dropdown keeps its default
                // look.
                if (dd == null || dd.template == null)
                    return;

                var toggle = dd.template.GetComponentInChildren<Toggle>(true);
                if (toggle != null)
                {
                    // 1) Make sure the toggle has a target graphic.
                    var g = toggle.targetGraphic;
                    if (g == null)
                    {
                        g = toggle.GetComponentInChildren<Image>(true);
                        toggle.targetGraphic = g;
                    }

                    // 2) Cream outline around the row graphic.
                    if (g != null)
                    {
                        var outline = g.GetComponent<Outline>() ?? g.gameObject.AddComponent<Outline>();
                        outline.effectColor = new Color(1f, 0.95f, 0.8f, 1f);
                        outline.effectDistance = new Vector2(2f, -2f);
                        outline.useGraphicAlpha = true;
                    }

                    // 3) Hover marker: a clone of the checkmark graphic, inactive
                    //    until PortalHoverDot shows it.
                    var tg = toggle.graphic;
                    // Checking for PortalHoverDot means the marker is cloned only once per
                    // template.
                    if (tg != null && toggle.GetComponent<PortalHoverDot>() == null)
                    {
                        var dot = UnityEngine.Object.Instantiate(tg.gameObject, tg.transform.parent);
                        dot.name = "DranoTia_HoverDot";
                        var dg = dot.GetComponent<Graphic>();
                        if (dg != null)
                        {
                            dg.color = new Color(1f, 0.95f, 0.8f, 0.75f);
                            dg.raycastTarget = false;
                        }
                        dot.SetActive(false);
                        toggle.gameObject.AddComponent<PortalHoverDot>().Dot = dot;
                    }

                    // 4) Transparent at rest, light cream tint on hover/selection,
                    //    accent on press, with a short fade.
                    var cb = toggle.colors;
                    cb.normalColor = new Color(1f, 1f, 1f, 0f);
                    cb.highlightedColor = new Color(1f, 0.95f, 0.8f, 0.35f);
                    cb.selectedColor = new Color(1f, 0.95f, 0.8f, 0.2f);
                    cb.pressedColor = new Color(accent.r, accent.g, accent.b, 0.6f);
                    cb.fadeDuration = 0.05f;
                    toggle.colors = cb;
                }
            }
            catch (Exception e)
            {
                // A styling failure is only logged, and the dropdown stays usable without the
                // theme.
                Plugin.LogWarn("Portal-Auswahlliste: " + e.Message);
            }
        }

        /// <summary>
        /// Every label sits in a 220-wide column at x=-260, with y matching the row of its control.
        /// </summary>
        private static void Label(GUIManager gui, string text, float y, Color color)
        {
            var c = new Vector2(0.5f, 0.5f);
            var go = gui.CreateText(text, _panel.transform, c, c, new Vector2(-260f, y),
                gui.AveriaSerifBold, 18, color, true, Color.black, 220f, 32f, false);
            // Labels are left-aligned within their box.
            SetAlignment(go, TextAnchor.MiddleLeft);
        }

        /// <summary>
        /// Replaced by a new scan on each open.
        /// </summary>
        private static List<PortalSystem.Entry> _local = new List<PortalSystem.Entry>();
        // Option 0 = null ("None"); options[i] is what dropdown item i means.
        private static readonly List<PortalSystem.Entry> _options = new List<PortalSystem.Entry>();

        // Server entries plus local ones the server didn't report, without the
        // portal itself; named portals first, sorted by name.
        private static List<PortalSystem.Entry> Entries()
        {
            var list = new List<PortalSystem.Entry>();
            if (_server != null)
                list.AddRange(_server);
            foreach (var l in _local)
            {
                // A local portal is added only if no server entry lies within 1 m of it, so the
                // server's entry wins when both report the same portal.
                if (!list.Any(e => Vector3.Distance(e.Pos, l.Pos) < 1f))
                    list.Add(l);
            }
            // Needs _portal to be non-null. FillDropdown checks this before calling.
            var own = _portal.transform.position;
            return list
                .Where(e => Vector3.Distance(e.Pos, own) > 1f)     // a portal as its own target makes no sense
                .OrderBy(e => string.IsNullOrEmpty(e.Name) ? 1 : 0)
                .ThenBy(e => e.Name)
                .ToList();
        }

        /// <summary>
        /// Rebuilds _options and the dropdown items together, so item i and _options[i] always
        /// describe the same entry.
        /// </summary>
        private static void FillDropdown()
        {
            if (_portal == null)
                return;
            var dd = FindComp(_dropGo, "Dropdown");
            if (dd == null)
                return;

            // Remember what the box currently holds (survives live list refreshes).
            PortalSystem.Entry selected = null;
            // If the window is open and option 3 is chosen, _options[3] is kept across the
            // refresh. If the window is open and "None" (0) is chosen, selected stays null. Before
            // the panel is shown, the portal's stored target is used.
            int cur = GetProp(dd, "value") is int v ? v : 0;
            if (IsOpen && cur > 0 && cur < _options.Count)
                selected = _options[cur];
            else if (!IsOpen || _options.Count == 0)
                selected = PortalSystem.GetTarget(_portal);

            var entries = Entries();
            _options.Clear();
            _options.Add(null);
            _options.AddRange(entries);

            var items = new List<string> { L.T("(Keins)", "(None)") };
            var own = _portal.transform.position;
            foreach (var e in entries)
            {
                // Several live portals share a name -> distinguish by distance.
                var nm = PortalSystem.Safe(e.Name);
                // Two portals named "Home" at 120 m and 845 m show up as "Home  (120 m)" and "Home
                // (845 m)". A unique name is shown unchanged.
                bool dup = entries.Count(x => PortalSystem.Safe(x.Name) == nm) > 1;
                items.Add(dup ? nm + "  (" + Mathf.RoundToInt(Vector3.Distance(own, e.Pos)) + " m)" : nm);
            }

            Call(dd, "ClearOptions");
            // Looks up only the List<string> overload. If that overload is missing, no items are
            // added and the list stays empty.
            var mAdd = dd.GetType().GetMethod("AddOptions", new[] { typeof(List<string>) });
            mAdd?.Invoke(dd, new object[] { items });

            int idx = 0;
            if (selected != null)
            {
                // Matches by position within 1 m rather than by object, because the entry objects
                // are rebuilt on every refresh.
                int i = _options.FindIndex(o => o != null && Vector3.Distance(o.Pos, selected.Pos) < 1f);
                // An entry missing from the rebuilt list is added at the end instead of silently
                // falling back to "None".
                if (i < 0)
                {
                    _options.Add(selected);
                    mAdd?.Invoke(dd, new object[] { new List<string> { PortalSystem.Safe(selected.Name) } });
                    i = _options.Count - 1;
                }
                idx = i;
            }
            // Index 0 is "None", used when nothing was selected.
            SetProp(dd, "value", idx);
            Call(dd, "RefreshShownValue");
        }

        private static void PingTarget()
        {
            var dd = FindComp(_dropGo, "Dropdown");
            // Any index outside 1 to Count-1 counts as no target, including a missing dropdown.
            int idx = dd != null && GetProp(dd, "value") is int v ? v : 0;
            var target = idx > 0 && idx < _options.Count ? _options[idx] : null;
            if (target == null)
            {
                Player.m_localPlayer?.Message(MessageHud.MessageType.Center, L.T("Erst ein Ziel auswählen", "Choose a target first"));
                return;
            }
            // Close the panel so the ping on the map can be seen.
            Close();
            try { Minimap.instance?.ShowPointOnMap(target.Pos); } catch { }
            try { Chat.instance?.SendPing(target.Pos); } catch { }
            Player.m_localPlayer?.Message(MessageHud.MessageType.TopLeft, "Ping: " + PortalSystem.Safe(target.Name));
        }

        private static void Save()
        {
            var portal = _portal;
            if (portal == null)
            {
                Close();
                return;
            }
            var name = (GetInputText() ?? "").Trim();
            // SetText runs only when the trimmed name actually changed.
            if (name != (portal.GetText() ?? ""))
                portal.SetText(name);

            var dd = FindComp(_dropGo, "Dropdown");
            int idx = dd != null && GetProp(dd, "value") is int v ? v : 0;
            // With "None" selected, SetTarget receives null.
            var target = idx > 0 && idx < _options.Count ? _options[idx] : null;
            PortalSystem.SetTarget(portal, target);

            bool def = _toggle != null && _toggle.isOn;
            // Sends the portal's position when the box was checked, and Vector3.zero when it was
            // unchecked.
            if (def != _wasDefault)
                PortalSystem.SendSetDefault(def ? portal.transform.position : Vector3.zero);

            var p = Player.m_localPlayer;
            p?.Message(MessageHud.MessageType.Center, L.T("Portal gespeichert", "Portal saved"));
            Close();
        }

        // --- small reflection kit ---
        private static GameObject _panel, _nameGo, _dropGo;
        private static Toggle _toggle;
        private static TeleportWorld _portal;
        private static bool _wasDefault;
        private static List<PortalSystem.Entry> _server;

        /// <summary>
        /// Matches on part of the type name and returns the first match in hierarchy order, so any
        /// component whose type name contains the text can be returned.
        /// </summary>
        private static Component FindComp(GameObject go, string typeNamePart)
        {
            if (go == null) return null;
            return go.GetComponentsInChildren<Component>(true)
                     .FirstOrDefault(c => c != null && c.GetType().Name.Contains(typeNamePart));
        }

        private static object GetProp(object o, string name)
        {
            if (o == null) return null;
            try { return o.GetType().GetProperty(name)?.GetValue(o, null); }
            catch { return null; }
        }

        private static void SetProp(object o, string name, object value)
        {
            if (o == null) return;
            try
            {
                // Only set values that fit the property's type.
                var p = o.GetType().GetProperty(name);
                // IsInstanceOfType needs an exact fit. For example, a boxed int sets an int
                // property, but a boxed long is skipped without notice.
                if (p != null && p.CanWrite && (value == null || p.PropertyType.IsInstanceOfType(value)))
                    p.SetValue(o, value, null);
            }
            catch { }
        }

        private static void Call(object o, string method)
        {
            if (o == null) return;
            // Calls only a parameterless overload. A missing method or an exception is ignored.
            try { o.GetType().GetMethod(method, Type.EmptyTypes)?.Invoke(o, null); } catch { }
        }

        private static void SetAlignment(GameObject go, TextAnchor anchor)
        {
            // Only the legacy UI Text component is aligned. Other text components stay as they
            // were created.
            var t = go != null ? go.GetComponent<UnityEngine.UI.Text>() : null;
            if (t != null) t.alignment = anchor;
        }

        private static string GetInputText() => GetProp(FindComp(_nameGo, "InputField"), "text") as string;
        private static void SetInputText(string s) => SetProp(FindComp(_nameGo, "InputField"), "text", s);
    }
}
