/*
 * Runs a modal window for one portal where the player edits its name, a fixed target and the
 * default flag. Open takes a snapshot of the portal's current values and the portal ZDOs this peer
 * holds, then asks the server for the full list. That list arrives later through SetServerList,
 * and until then only the local entries are offered. Update must run every frame to close the
 * window when the player dies, walks away or presses Escape, and OnGUI draws the window. Edits
 * stay in static fields until Save writes them back; Cancel or any close discards them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DranoTia
{
    // Eigenes Menü fürs ganze Portal (Name, Ziel, Standard) - mit Suchfeld statt langer Listen.
    internal static class PortalMenu
    {
        /// <summary>
        /// While true, the Menu patches report the game menu as visible and active.
        /// </summary>
        internal static bool IsOpen { get; private set; }

        private static TeleportWorld _portal;
        private static List<PortalSystem.Entry> _local = new List<PortalSystem.Entry>();
        /// <summary>
        /// Null means no server reply has arrived yet, which is how Draw tells the loading state
        /// from the no-answer state.
        /// </summary>
        private static List<PortalSystem.Entry> _server;
        /// <summary>
        /// Start time of the 3 second wait before the window reports that the server did not
        /// answer.
        /// </summary>
        private static float _openedAt;

        private static string _name = "";
        private static PortalSystem.Entry _target;
        /// <summary>
        /// _wasDefault holds the value from opening, so Save sends a default change only when the
        /// player actually toggled it.
        /// </summary>
        private static bool _isDefault, _wasDefault;

        private enum Dropdown { None, Target, Default }
        /// <summary>
        /// Only one dropdown is expanded at a time, and Escape collapses it before it closes the
        /// window.
        /// </summary>
        private static Dropdown _open = Dropdown.None;
        /// <summary>
        /// The filter and scroll position belong to whichever list is expanded, and Toggle resets
        /// them.
        /// </summary>
        private static string _filter = "";
        private static Vector2 _scroll;

        internal static void Open(TeleportWorld portal)
        {
            // When PortalUI takes over, nothing here is touched and IsOpen keeps its old value.
            if (PortalUI.TryOpen(portal)) return;                // Sync-Area-Portal -> großes Fenster
            _portal = portal;
            _local = PortalSystem.ScanLocal();
            // The list from an earlier opening is dropped, so the loading and no-answer messages
            // refer to this request.
            _server = null;
            _openedAt = Time.time;

            _name = portal.GetText() ?? "";
            // A null target means the portal keeps the game's normal name matching.
            _target = PortalSystem.GetTarget(portal);
            _wasDefault = PortalSystem.IsDefault(portal);
            _isDefault = _wasDefault;
            _open = Dropdown.None; _filter = ""; _scroll = Vector2.zero;

            IsOpen = true;
            // The reply comes back asynchronously through OnList to SetServerList, and the window
            // is already usable before it arrives.
            PortalSystem.RequestFromServer();
        }

        internal static void Close()
        {
            // Clearing _portal stops OnGUI and Draw at once. The edit fields are left as they are,
            // and the next Open overwrites them.
            IsOpen = false; _portal = null; _open = Dropdown.None;
        }

        internal static void SetServerList(List<PortalSystem.Entry> list)
        {
            // OnList calls this even while the window is closed, and the next Open resets it to
            // null.
            _server = list;
        }

        internal static void Update()
        {
            if (!IsOpen) return;
            Player p = Player.m_localPlayer;
            // The window closes on the first frame any check fails. For example, with a close
            // distance of 5 and the player 6 m from the portal, Update closes it.
            if (_portal == null || p == null || p.IsDead() || Vector3.Distance(p.transform.position, _portal.transform.position) > Cfg.PortalMenuCloseDistance.Value)
            { Close(); return; }

            if (Input.GetKeyDown(KeyCode.Escape))
                { if (_open != Dropdown.None) _open = Dropdown.None; else Close(); }
        }

        private static List<PortalSystem.Entry> Entries()
        {
            // Server entries go in first. A local entry is added only if no entry already in the
            // list lies within 1 m of it, so the server copy wins for the same portal.
            var list = new List<PortalSystem.Entry>();
            if (_server != null) list.AddRange(_server);
            foreach (var l in _local)
                if (!list.Any(a => Vector3.Distance(a.Pos, l.Pos) < 1f))
                    list.Add(l);

            Vector3 own = _portal.transform.position;
            // Entries within 1 m of this portal are treated as the portal itself and dropped.
            // Named entries sort before unnamed ones, then by name. Example: server [B], local [B
            // 0.5 m away, A] gives A, B.
            return list.Where(e => Vector3.Distance(e.Pos, own) > 1f)
                       .OrderBy(e => string.IsNullOrEmpty(e.Name) ? 1 : 0).ThenBy(e => e.Name).ToList();
        }

        // ---- Fenster ----------------------------------------------------------

        internal static void OnGUI()
        {
            if (!IsOpen || _portal == null) return;
            // This runs on every GUI pass, so the cursor stays unlocked and visible while the
            // window is open. If ZCursor throws, the Unity cursor is set directly.
            try { ZCursor.LockState = CursorLockMode.None; ZCursor.Show(); }
            catch { Cursor.lockState = CursorLockMode.None; Cursor.visible = true; }

            // The window is centred on the screen; at 1920x1080 it sits at x 730, y 240.
            Rect r = new Rect((Screen.width - 460f) / 2f, (Screen.height - 600f) / 2f, 460f, 600f);
            GUI.depth = -1000;
            // The rect returned by GUILayout.Window is discarded, so the window is recentred on
            // every pass. The id must not clash with other GUILayout windows.
            GUILayout.Window(948271, r, Draw, "Portal");
        }

        private static void Draw(int id)
        {
            // Close may have cleared _portal after OnGUI checked it.
            if (_portal == null) return;
            // The list is rebuilt on every draw, so a server reply shows up immediately.
            List<PortalSystem.Entry> entries = Entries();
            // Save and Cancel are only flagged here and acted on after all layout groups have
            // ended, which keeps the Begin and End calls balanced.
            bool save = false, cancel = false;

            GUILayout.BeginVertical("box");
            GUILayout.Label("<b>" + L.T("Name des Portals", "Portal name") + "</b>");
            // The text field caps input at the configured name length.
            _name = GUILayout.TextField(_name ?? "", Cfg.PortalNameLength.Value);
            GUILayout.EndVertical();

            GUILayout.Space(6);
            GUILayout.BeginVertical("box");
            GUILayout.Label("<b>" + L.T("Ziel", "Target") + "</b>");
            // The button shows the current choice, and [+] or [-] marks whether the list is
            // expanded.
            if (GUILayout.Button((_target == null ? L.T("Normal (Portal mit gleichem Namen)", "Normal (portal with the same name)") : PortalSystem.Safe(_target.Name)) + (_open == Dropdown.Target ? "   [-]" : "   [+]")))
                Toggle(Dropdown.Target);
            if (_open == Dropdown.Target)
            {
                var pick = DrawList(entries, L.T("Normal (Portal mit gleichem Namen)", "Normal (portal with the same name)"), out bool none);
                // The italic none row resets the portal to name matching. Either choice collapses
                // the list.
                if (none) { _target = null; _open = Dropdown.None; }
                else if (pick != null) { _target = pick; _open = Dropdown.None; }
            }
            GUILayout.EndVertical();

            GUILayout.Space(6);
            GUILayout.BeginVertical("box");
            // The toggle only changes the local field, and Save sends the change to the server.
            _isDefault = GUILayout.Toggle(_isDefault, "  <b>" + L.T("Standard-Portal", "Default portal") + "</b>  <color=grey>" + L.T("(neue Portale verbinden sich automatisch hiermit)", "(new portals connect to this one automatically)") + "</color>");
            GUILayout.EndVertical();

            GUILayout.FlexibleSpace();
            // Example: if the window opened at t=10, it shows the loading text at t=12 and the
            // warning at t=14. Once a list has arrived, neither message appears.
            if (_server == null && Time.time - _openedAt < 3f)
                GUILayout.Label("<color=grey>" + L.T("Lade Portale vom Server ...", "Loading portals from the server ...") + "</color>");
            else if (_server == null)
                GUILayout.Label("<color=orange>" + L.T("Keine Antwort vom Server - nur Portale in der Nähe. Ist der Mod auf dem Server?", "No answer from the server - only portals nearby. Is the mod installed on the server?") + "</color>");

            GUILayout.BeginHorizontal();
            if (GUILayout.Button(L.T("Speichern", "Save"), GUILayout.Height(32))) save = true;
            if (GUILayout.Button(L.T("Abbrechen", "Cancel"), GUILayout.Height(32))) cancel = true;
            GUILayout.EndHorizontal();

            // Return right away so nothing more is drawn after the window closes.
            if (save) { Save(); return; }
            if (cancel) { Close(); return; }
        }

        private static void Toggle(Dropdown d)
        {
            // Clicking the open dropdown again collapses it.
            _open = (_open == d) ? Dropdown.None : d;
            _filter = ""; _scroll = Vector2.zero;
        }

        /// <summary>
        /// Returns the entry clicked in this pass, or null, and sets pickedNone when the none row
        /// is clicked. The none row is shown whatever the filter says.
        /// </summary>
        private static PortalSystem.Entry DrawList(List<PortalSystem.Entry> entries, string noneText, out bool pickedNone)
        {
            pickedNone = false;
            PortalSystem.Entry pick = null;
            Vector3 own = _portal.transform.position;

            GUILayout.BeginHorizontal();
            GUILayout.Label(L.T("Suchen:", "Search:"), GUILayout.Width(55));
            _filter = GUILayout.TextField(_filter ?? "");
            GUILayout.EndHorizontal();

            _scroll = GUILayout.BeginScrollView(_scroll, GUILayout.Height(200f));

            if (GUILayout.Button("<i>" + noneText + "</i>"))
                pickedNone = true;

            foreach (var e in entries)
            {
                // The filter is a case-insensitive substring match on the name, so unnamed entries
                // are shown only while the filter is empty.
                if (_filter.Length > 0 && (e.Name ?? "").IndexOf(_filter, StringComparison.OrdinalIgnoreCase) < 0)
                    continue;
                // The rounded distance is shown only above 1 m; for example, 37.6 m is labelled
                // "38 m".
                int m = Mathf.RoundToInt(Vector3.Distance(own, e.Pos));
                if (GUILayout.Button(PortalSystem.Safe(e.Name) + (m > 1 ? "   <color=grey>" + m + " m</color>" : "")))
                    pick = e;
            }
            // This checks the unfiltered count, so a filter that matches nothing shows an empty
            // list with no message.
            if (entries.Count == 0)
                GUILayout.Label(L.T("Keine anderen Portale gefunden.", "No other portals found."));

            GUILayout.EndScrollView();
            return pick;
        }

        private static void Save()
        {
            // The name is trimmed, and SetText is called only when the result differs from the
            // current text.
            string newName = (_name ?? "").Trim();
            if (newName != (_portal.GetText() ?? ""))
                _portal.SetText(newName);

            // This runs on every save, and a null target clears the stored target name.
            PortalSystem.SetTarget(_portal, _target);

            if (_isDefault != _wasDefault)
                PortalSystem.SendSetDefault(_isDefault ? _portal.transform.position : Vector3.zero);

            Player.m_localPlayer?.Message(MessageHud.MessageType.Center, L.T("Portal gespeichert", "Portal saved"));
            Close();
        }
    }
}
