/*
 * Draws an on-screen text block with up to three optional lines: the in-game day number, the
 * real-world clock and the in-game clock. A configured key toggles the block on and off. OnGUI
 * stops early when the clock is off, when there is no local player or EnvMan, when the HUD reports
 * itself hidden, or when the inventory or minimap is open and the hide option is set. Otherwise it
 * lays out BuildText's result with a cached style pair, which is rebuilt only when the configured
 * font size changes.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace DranoTia
{

internal static class Clock
{
    private static GUIStyle _style, _shadow;
    private static int _styleSize;

    internal static void HandleInput()
    {
        // The toggle key is ignored when there is no local player or while Util.InputBlocked
        // returns true.
        if (Player.m_localPlayer == null || Util.InputBlocked()) return;
        if (Cfg.ClockToggleKey.Value.IsDown()) Cfg.ClockEnabled.Value = !Cfg.ClockEnabled.Value;
    }

    internal static void OnGUI()
    {
        if (!Cfg.ClockEnabled.Value || Player.m_localPlayer == null || EnvMan.instance == null) return;
        // The clock hides only when this call yields a bool false; a null or non-bool result lets
        // drawing go on.
        if (Hud.instance != null && Util.Call(Hud.instance, "IsVisible") is bool vis && !vis) return;
        if (Cfg.ClockHideInInventory.Value && (InventoryGui.IsVisible() || Minimap.IsOpen())) return;
        string text = BuildText();
        if (text.Length == 0) return;

        // Both styles are rebuilt together, so the shadow always has the same font size as the
        // main text.
        if (_style == null || _styleSize != Cfg.ClockFontSize.Value)
        {
            _styleSize = Cfg.ClockFontSize.Value;
            _style = new GUIStyle(GUI.skin.label)
            {
                fontSize = _styleSize,
                fontStyle = FontStyle.Bold,
                richText = true,
                alignment = TextAnchor.UpperCenter
            };
            _style.normal.textColor = Color.white;
            _shadow = new GUIStyle(_style);
            _shadow.normal.textColor = new Color(0, 0, 0, 0.8f);
        }
        var content = new GUIContent(text);
        var size = _style.CalcSize(content);
        float margin = 12f;
        string pos = Cfg.ClockPosition.Value ?? "";
        // Position strings ending in "Links" pin to the left margin and "Rechts" to the right;
        // anything else is centred. With a screen 1920 wide and text 200 wide, "Rechts" gives x
        // 1708 and centring gives 860.
        float x = pos.EndsWith("Links") ? margin : pos.EndsWith("Rechts") ? Screen.width - size.x - margin : (Screen.width - size.x) / 2f;
        float y = pos.StartsWith("Unten") ? Screen.height - size.y - margin : margin;
        // The shadow is drawn first, offset two pixels down and right, so the white text lands on
        // top of it.
        GUI.Label(new Rect(x + 2, y + 2, size.x, size.y), text, _shadow);
        GUI.Label(new Rect(x, y, size.x, size.y), text, _style);
    }

    private static string BuildText()
    {
        var env = EnvMan.instance;
        string day = null, real = null, game = null;
        if (Cfg.ClockShowDay.Value)
        {
            int d = -1;
            if (Util.Call(env, "GetCurrentDay") is int d1) d = d1;
            else if (Util.Call(env, "GetDay") is int d2) d = d2;
            if (d >= 0) day = L.T("Tag ", "Day ") + d;
        }
        if (Cfg.ClockShowRealTime.Value)
        {
            var now = System.DateTime.Now;
            real = "<color=#ffffff>Real Life " +
                   (Cfg.ClockRealTime24h.Value ? now.ToString("HH:mm") : now.ToString("h:mm tt")) + "</color>";
        }
        if (Cfg.ClockShowGameTime.Value)
        {
            float frac;
            if (Util.GetField(env, "m_smoothDayFraction") is float sf) frac = sf;
            else if (Util.Call(env, "GetDayFraction") is float df) frac = df;
            else frac = -1f;
            if (frac >= 0f)
            {
                // The day fraction becomes minutes since midnight: 0.5 gives 720 (12:00) and 0.999
                // gives 1438 (23:58). The modulo turns a fraction of exactly 1 into 00:00.
                int minutes = Mathf.FloorToInt(frac * 24f * 60f) % 1440;
                // Before 0.25 or after 0.75 (06:00 and 18:00) the game time is tinted blue;
                // otherwise it is amber.
                bool night = frac < 0.25f || frac > 0.75f;
                game = (night ? "<color=#9db4ff>" : "<color=#ffc93c>") + "Valheim " +
                       (minutes / 60).ToString("00") + ":" + (minutes % 60).ToString("00") + "</color>";
            }
        }
        var lines = new System.Collections.Generic.List<string>();
        if (day != null) lines.Add(day);
        if (real != null) lines.Add(real);
        if (game != null) lines.Add(game);
        return string.Join("\n", lines.ToArray());
    }
}

}
