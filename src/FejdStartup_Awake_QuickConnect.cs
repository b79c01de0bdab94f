using System;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace DranoTia
{
    [HarmonyPatch(typeof(FejdStartup), "Awake")]
    internal static class FejdStartup_Awake_QuickConnect
    {
        private const string ButtonName = "DranoTia_QuickConnect";

        /// <summary>
        /// Awake runs each time the start menu loads, so a flag left by an abandoned join is
        /// cleared here.
        /// </summary>
        private static void Postfix(FejdStartup __instance)
        {
            // Start clean: the flag is set only by our button press and cleared
            // by the handshake handler.
            ZNet_ClientHandshake_QuickPassword.Pending = false;
            try { Add(__instance); }
            catch (Exception e) { Plugin.LogWarn("Schnellzugriff: " + e.Message); }
        }

        private static void Add(FejdStartup fs)
        {
            if (!Cfg.QuickEnabled.Value)
                return;
            var addr = (Cfg.QuickAddress.Value ?? "").Trim();
            if (addr.Length == 0 || fs.m_menuList == null)
                return;
            // Keeps the button from being added twice to the same menu.
            if (fs.m_menuList.transform.Find(ButtonName) != null)
                return;

            // Clone a vanilla button: identical size, colours and font.
            var buttons = fs.m_menuList.GetComponentsInChildren<Button>(true);
            if (buttons.Length == 0)
                return;
            // The first button found, inactive ones included, serves as the template.
            var template = buttons[0];

            var go = UnityEngine.Object.Instantiate(template.gameObject, template.transform.parent);
            go.name = ButtonName;
            go.transform.SetSiblingIndex(template.transform.GetSiblingIndex() + 1);

            // Remove the clone's Localize components so they don't overwrite our text.
            foreach (var comp in go.GetComponentsInChildren<Component>(true))
            {
                if (comp != null && comp.GetType().Name == "Localize")
                    UnityEngine.Object.Destroy(comp);
            }

            var label = string.IsNullOrWhiteSpace(Cfg.QuickName.Value) ? addr : Cfg.QuickName.Value.Trim();
            var text = go.GetComponentInChildren<TMPro.TMP_Text>(true);
            if (text != null)
                text.text = L.T("Server: ", "Server: ") + label;

            var btn = go.GetComponent<Button>();
            // Replacing the event drops every listener copied from the template, so the clone only
            // joins.
            btn.onClick = new Button.ButtonClickedEvent();
            // addr is captured at Awake; an address changed in the config takes effect the next
            // time the menu loads.
            btn.onClick.AddListener(() => Join(fs, addr));

            // Register the clone in the menu's button list right after its template
            // so it is coloured like the other menu buttons.
            var arr = Util.GetField(fs, "m_menuButtons") as Button[];
            if (arr != null && !arr.Contains(btn))
            {
                var list = arr.ToList();
                int idx = list.IndexOf(template);
                // If the template is not in the array, the clone goes at the end.
                list.Insert(idx >= 0 ? idx + 1 : list.Count, btn);
                Util.SetField(fs, "m_menuButtons", list.ToArray());
            }
            Plugin.LogInfo("Schnellzugriff: Knopf für " + addr + " angelegt");
        }

        // Mirrors Valheim's own ConnectToIP path: ServerJoinDataDedicated(host:port)
        // -> ProceedJoinRequest.
        private static void Join(FejdStartup fs, string addr)
        {
            // Host and port are parsed only for validation; the join data gets the full addr
            // string.
            ServerJoinDataUtils.GetAddressAndPortFromString(addr, out var host, out var port);
            if (string.IsNullOrEmpty(host))
            {
                Plugin.LogWarn("Schnellzugriff: Adresse ungültig: " + addr);
                return;
            }
            var join = new ServerJoinData(new ServerJoinDataDedicated(addr));

            // Mark this join as ours so the handshake patch may answer a password
            // request with the stored password.
            ZNet_ClientHandshake_QuickPassword.Pending = true;

            var result = Util.Call(fs, "ProceedJoinRequest", new object[] { join });
            // A null result can also mean a void method ran, so the direct join is used only when
            // ProceedJoinRequest does not exist.
            if (result == null && AccessTools.Method(typeof(FejdStartup), "ProceedJoinRequest") == null)
            {
                // No proceed step in this version: connect directly.
                fs.SetServerToJoin(join);
                fs.JoinServer();
            }
        }
    }
}
