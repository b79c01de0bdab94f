/*
 * More tame patches. After a successful local teleport, following tames within 50 m are moved to
 * the destination. A tame death not caused by a player is cancelled and the tame's health partly
 * restored. Awake and Start postfixes overwrite taming time, breeding limits and growth time from
 * configuration whenever taming is enabled. Relocation reuses TamesExtra.MoveTo, so ownership and
 * ZDO position are handled as for key-triggered recalls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace DranoTia;

[HarmonyPatch(typeof(Player), "TeleportTo")]
internal static class Player_TeleportTo_Tames
{
    // Take the destination from the call's first argument. Only following tames
    // near the departure point come along.
    private static void Postfix(Player __instance, object[] __args, bool __result)
    {
        // __result is checked so that a rejected teleport moves no tames.
        if (!__result || !Cfg.TamingEnabled.Value || !Cfg.TamesThroughPortals.Value) return;
        // The destination comes from the first argument only when it is a Vector3; any other form
        // makes the patch do nothing.
        if (__instance != Player.m_localPlayer || __args.Length == 0 || !(__args[0] is Vector3 dest)) return;
        int i = 0;
        foreach (var c in Character.GetAllCharacters().ToList())
        {
            if (c == null || c.IsPlayer() || !c.IsTamed()) continue;
            var ai = c.GetComponent<MonsterAI>();
            if (ai == null || ai.GetFollowTarget() != __instance.gameObject) continue; // off on their own errands
            // Distance is measured from the player's transform at the moment the postfix runs.
            if (Vector3.Distance(c.transform.position, __instance.transform.position) > 50f) continue;
            // Same spiral as TamesExtra.Around, but lifted 1 unit instead of 0.5. For example, i =
            // 2 gives radius 3.4 at 2.6 rad.
            float angle = i * 1.3f;
            float r = 2f + (i % 4) * 0.7f;
            TamesExtra.MoveTo(c, dest + new Vector3(Mathf.Cos(angle) * r, 1f, Mathf.Sin(angle) * r));
            i++;
        }
    }
}

[HarmonyPatch]
internal static class Character_OnDeath_Protect
{
    // Patch every parameterless OnDeath declared on Character and Humanoid.
    private static IEnumerable<MethodBase> TargetMethods()
    {
        // Each parameterless OnDeath declared directly on either type is patched, so the prefix
        // also runs for Humanoid tames.
        foreach (System.Type t in new[] { typeof(Character), typeof(Humanoid) })
            foreach (var m in AccessTools.GetDeclaredMethods(t))
                if (m.Name == "OnDeath" && m.GetParameters().Length == 0)
                    yield return m;
    }

    private static bool Prefix(Character __instance)
    {
        // Returning true lets the original OnDeath run; this happens for players, wild creatures,
        // and when the option is off.
        if (!Cfg.TamingEnabled.Value || !Cfg.ProtectTames.Value) return true;
        if (__instance == null || __instance.IsPlayer() || !__instance.IsTamed()) return true;

        // Only rescue tames that were not killed by a player
        if (Util.GetField(__instance, "m_lastHit") is HitData hit && hit.GetAttacker() is Character attacker && attacker.IsPlayer())
            return true;

        // Example: with max health 200 and a heal percent of 50, health is set to 100.
        __instance.SetHealth(__instance.GetMaxHealth() * Cfg.ProtectHealPercent.Value / 100f);
        string msg = Localization.instance.Localize(__instance.GetHoverName())
                     + L.T(" wurde gerettet (", " was rescued (") + Mathf.RoundToInt(Cfg.ProtectHealPercent.Value) + L.T(" % Leben)", " % health)");
        // Players within 60 m of the tame get a center-screen message.
        foreach (var p in Player.GetAllPlayers())
        {
            if (p != null && Vector3.Distance(p.transform.position, __instance.transform.position) < 60f)
                p.Message(MessageHud.MessageType.Center, msg);
        }
        // A local player farther than 60 m gets the same message in the top-left instead.
        if (Player.m_localPlayer != null
            && Vector3.Distance(Player.m_localPlayer.transform.position, __instance.transform.position) >= 60f)
            Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, msg);
        // Skipping the original leaves the tame alive at the health set above.
        return false;   // skip real death
    }
}

[HarmonyPatch(typeof(Tameable), "Awake")]
internal static class Tameable_Awake
{
    private static void Postfix(Tameable __instance)
    {
        if (!Cfg.TamingEnabled.Value) return;
        // The configured value replaces the prefab's taming time on every Tameable as it wakes.
        __instance.m_tamingTime = Cfg.TamingTime.Value;
    }
}

[HarmonyPatch(typeof(Procreation), "Awake")]
internal static class Procreation_Awake
{
    private static void Postfix(Procreation __instance)
    {
        if (!Cfg.TamingEnabled.Value) return;
        __instance.m_requiredLovePoints = Cfg.LovePoints.Value;
        __instance.m_pregnancyDuration = Cfg.PregnancyDuration.Value;
        // All three breeding limits are replaced together; with taming off, prefab values remain.
        __instance.m_maxCreatures = Cfg.MaxCreatures.Value;
    }
}

[HarmonyPatch(typeof(Growup), "Start")]
internal static class Growup_Start
{
    private static void Postfix(Growup __instance)
    {
        if (!Cfg.TamingEnabled.Value) return;
        __instance.m_growTime = Cfg.GrowTime.Value;
    }
}
