using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace DranoTia {
/// <summary>Server-Sync: Server verteilt seine QoL-Einstellungen an verbundene Spieler.
/// Hostet der Spieler selbst, zählt seine Konfig ohnehin (ZNet ist er selbst).</summary>
internal static class ConfigSync
{
    private const string RpcRequest = "DQoL_CfgRequest";
    private const string RpcData = "DQoL_CfgData";

    // Client: gesicherte lokale Werte, solange die Werte des Servers gelten.
    private static Dictionary<ConfigEntryBase, string> _backup;
    /// <summary>
    /// True from the first received server data until Restore runs on leaving the world.
    /// </summary>
    internal static bool Synced => _backup != null;

    private static ConfigFile File => Plugin.Instance != null ? Plugin.Instance.Config : null;

    /// <summary>
    /// Both sides filter with this, so excluded entries are neither sent nor accepted and each
    /// player keeps their own values for them.
    /// </summary>
    private static bool Syncable(ConfigEntryBase e)
    {
        if (e == null) return false;
        if (e.SettingType == typeof(KeyboardShortcut) || e.SettingType == typeof(KeyCode)) return false;
        string sec = e.Definition.Section, key = e.Definition.Key;
        return sec != Cfg.SyncSection && !key.StartsWith("Uhr") && !key.StartsWith("Anzeige") && !key.StartsWith("Raster")
            && sec != Cfg.ExtraSlotsSection && sec != Cfg.RadarSection && sec != Cfg.HelpersSection
            && sec != Cfg.LanguageSection && sec != Cfg.AchievementSection && sec != Cfg.QuickSection;
    }

    /// <summary>Beim Spieldstart: Empfangs-RPCs registrieren.</summary>
    internal static void Register()
    {
        if (ZRoutedRpc.instance == null) return;
        ZRoutedRpc.instance.Register<ZPackage>(RpcRequest, OnRequest);   // Spieler fragt (Auto-Start)
        ZRoutedRpc.instance.Register<ZPackage>(RpcData, OnData);         // Einstellungen vom Server
    }

    /// <summary>Als Client: vom Server holen (Auto-Start, ohne Dialog/Klick).</summary>
    internal static void RequestIfClient()
    {
        // A host already uses its own config, so only clients ask.
        if (ZNet.instance == null || ZNet.instance.IsServer() || ZRoutedRpc.instance == null) return;
        if (!Cfg.SyncReceive.Value) return;
        ZRoutedRpc.instance.InvokeRoutedRPC(0L, RpcRequest, new ZPackage()); // Server bekommt sender
    }

    /// <summary>Server: antwortet mit seinen QoL-Einstellungen.</summary>
    private static void OnRequest(long sender, ZPackage request)
    {
        if (ZNet.instance == null || !ZNet.instance.IsServer() || !Cfg.SyncSend.Value || File == null) return;
        // Liste erst materialisieren
        var kv = new List<KeyValuePair<ConfigDefinition, ConfigEntryBase>>(
            File.Where(k => Syncable(k.Value)));
        var pkg = new ZPackage();
        pkg.Write(kv.Count);
        // Wire format is a count, then section, key and serialized value per entry; OnData reads
        // them in the same order.
        foreach (var e in kv) { pkg.Write(e.Key.Section); pkg.Write(e.Key.Key); pkg.Write(e.Value.GetSerializedValue()); }
        ZRoutedRpc.instance.InvokeRoutedRPC(sender, RpcData, pkg);
    }

    /// <summary>Client: Einstellungen vom Server übernehmen (nur im RAM, nichts gespeichert).</summary>
    private static void OnData(long sender, ZPackage pkg)
    {
        if (ZNet.instance == null || ZNet.instance.IsServer() || !Cfg.SyncReceive.Value || File == null) return;
        if (ZRoutedRpc.instance == null || sender != ZRoutedRpc.instance.GetServerPeerID()) return;   // nur vom Server
        var file = File;
        // While server values apply, nothing is written to disk; Restore switches saving back on
        // and writes the player's own values.
        file.SaveOnConfigSet = false;                                  // lokale Konfigurationsdatei bleibt unberührt
        if (_backup == null) _backup = new Dictionary<ConfigEntryBase, string>();
        int n = pkg.ReadInt(), applied = 0;
        for (int i = 0; i < n; i++)
        {
            string sec = pkg.ReadString(), key = pkg.ReadString(), val = pkg.ReadString();
            var def = new ConfigDefinition(sec, key);
            // Keys this client doesn't have are skipped rather than created.
            if (!file.ContainsKey(def)) continue;
            var entry = file[def];
            if (!Syncable(entry)) continue;
            // Only the first value is backed up, so a repeated sync never replaces the player's
            // own value with an earlier server value.
            if (!_backup.ContainsKey(entry)) _backup[entry] = entry.GetSerializedValue();
            // A value that fails to parse leaves the entry unchanged.
            try { entry.SetSerializedValue(val); applied++; } catch { }
        }
        Reapply();
        Plugin.LogInfo("Server-Sync: " + applied + " Einstellungen übernommen");
        Player.m_localPlayer?.Message(MessageHud.MessageType.Center,
            L.T("All in One QoL: Einstellungen vom Server übernommen", "All in One QoL: settings received from the server"));     // nur lokal
    }

    /// <summary>Client: gesicherte lokale Werte wieder zurückspielen (beim Verlassen des Servers).</summary>
    internal static void Restore()
    {
        var file = File;
        if (_backup == null || file == null) return;
        foreach (var kv in _backup)
            try { kv.Key.SetSerializedValue(kv.Value); } catch { }
        // Clearing the backup ends Synced, so the next server's values are backed up fresh.
        _backup = null;
        file.SaveOnConfigSet = true;
        file.Save();
    }

    /// <summary>Übernommene Werte in die Live-Systeme zurückschreiben.</summary>
    private static void Reapply()
    {
        if (ObjectDB.instance != null) ItemTweaks.Apply(ObjectDB.instance);
        if (Player.m_localPlayer != null) Player_Awake.Apply(Player.m_localPlayer);
        if (EnvMan.instance != null) DayNight.Apply(EnvMan.instance);
    }
}

/// <summary>Beim Start: RPC-Empfang registrieren.</summary>
[HarmonyPatch(typeof(Game), "Start")]
internal static class Game_Start_RegisterConfigSync
{
    private static void Postfix() { ConfigSync.Register(); }
}

/// <summary>Lokaler Spieler erscheint (welt-übergreifender Moment): Einstellungen holen.</summary>
[HarmonyPatch(typeof(Player), "OnSpawned")]
internal static class Player_OnSpawned_ConfigSync
{
    private static void Postfix(Player __instance)
    {
        // Runs on every local spawn, so respawns request again.
        if (__instance == Player.m_localPlayer) ConfigSync.RequestIfClient();
    }
}

/// <summary>Welt verlassen: lokale Einstellungen wieder herstellen.</summary>
[HarmonyPatch(typeof(ZNet), "OnDestroy")]
internal static class ZNet_OnDestroy_ConfigSync
{
    private static void Postfix() { ConfigSync.Restore(); }
}
}
