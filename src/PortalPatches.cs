/*
 * Harmony patches that hook the portal features into the game. The patches register the RPCs when
 * a game starts and make Menu report visible and active while any of the mod's windows is open.
 * They replace portal interaction with the portal menu, add the target and default flag to the
 * hover text, and request the server list when a new portal is placed. When a target is stored in
 * the portal's ZDO, TargetFound reports a target and Teleport sends the player to the stored
 * position.
 */
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace DranoTia
{
    [HarmonyPatch(typeof(Game), "Start")]
    internal static class Game_Start_RegisterRpc
    {
        private static void Postfix()
        {
            // Register does nothing if ZRoutedRpc does not exist yet.
            PortalSystem.Register();
        }
    }

    [HarmonyPatch(typeof(Menu), "IsVisible")]
    internal static class Menu_IsVisible
    {
        private static void Postfix(ref bool __result)
        {
            // This can only force the result to true; otherwise the game's own result is kept.
            if (PortalMenu.IsOpen || PortalUI.IsOpen || Radar.PanelOpen)
                __result = true;
        }
    }

    [HarmonyPatch]
    internal static class Menu_IsActive
    {
        private static MethodBase TargetMethod()
        {
            // IsActive is looked up by name through AccessTools when the patch is applied.
            return AccessTools.Method(typeof(Menu), "IsActive");
        }

        private static void Postfix(ref bool __result)
        {
            if (PortalMenu.IsOpen || PortalUI.IsOpen || Radar.PanelOpen)
                __result = true;
        }
    }

    [HarmonyPatch(typeof(TeleportWorld), "Interact")]
    internal static class TeleportWorld_Interact
    {
        /// <summary>
        /// Returning false skips the original Interact. The arguments are read by position: if the
        /// second one is a true bool (hold), the original interaction runs.
        /// </summary>
        private static bool Prefix(TeleportWorld __instance, object[] __args, ref bool __result)
        {
            if (!Cfg.PortalsEnabled.Value) return true;
            if (__args.Length > 1 && __args[1] is bool hold && hold) return true;

            // The menu opens only when PrivateArea.CheckAccess allows the portal's position.
            // Without access, the interaction is still reported as handled and the original is
            // skipped.
            if (PrivateArea.CheckAccess(__instance.transform.position, 0f, true, false))
                PortalMenu.Open(__instance);
            __result = true;
            return false;
        }
    }

    [HarmonyPatch(typeof(TeleportWorld), "GetHoverText")]
    internal static class TeleportWorld_HoverText
    {
        private static void Postfix(TeleportWorld __instance, ref string __result)
        {
            if (!Cfg.PortalsEnabled.Value) return;
            // Both lines are read straight from the portal's ZDO, so they follow changes made by
            // other peers.
            string target = PortalSystem.GetTargetName(__instance);
            if (!string.IsNullOrEmpty(target))
                __result = __result + "\n<color=#7fd4ff>" + L.T("Ziel: ", "Target: ") + target + "</color>";
            ZDO zdo = PortalSystem.GetZdo(__instance);
            if (zdo != null && zdo.GetBool(PortalSystem.KeyIsDefault, false))
                __result = __result + "\n<color=#7fd4ff>" + L.T("Standard-Ziel für neue Portale", "Default target for new portals") + "</color>";
        }
    }

    // Neu gesetztes Portal: Serverliste anfordern, damit das Standard-Ziel eingetragen wird.
    [HarmonyPatch(typeof(Piece), "SetCreator")]
    internal static class Piece_SetCreator_DefaultPortal
    {
        private static void Postfix(Piece __instance)
        {
            // The postfix runs for every piece but returns unless the piece has a TeleportWorld.
            if (!Cfg.PortalsEnabled.Value || Player.m_localPlayer == null) return;
            TeleportWorld tw = __instance.GetComponent<TeleportWorld>();
            if (tw == null) return;
            // Only one portal can be pending, and ApplyDefaultToPending picks it up when the list
            // reply arrives.
            PortalSystem.PendingNewPortal = tw;
            PortalSystem.RequestFromServer();
        }
    }

    [HarmonyPatch(typeof(TeleportWorld), "TargetFound")]
    internal static class TeleportWorld_TargetFound
    {
        private static void Postfix(TeleportWorld __instance, ref bool __result)
        {
            // This only turns false into true, and only when a target name is stored.
            if (!__result && Cfg.PortalsEnabled.Value && PortalSystem.GetTargetName(__instance).Length > 0)
                __result = true;
        }
    }

    [HarmonyPatch(typeof(TeleportWorld), "Teleport")]
    internal static class TeleportWorld_Teleport
    {
        /// <summary>
        /// The original Teleport runs when portals are disabled, when there is no player or ZDO,
        /// when no target name is stored, or when the stored position is zero.
        /// </summary>
        private static bool Prefix(TeleportWorld __instance, object[] __args)
        {
            if (!Cfg.PortalsEnabled.Value) return true;
            Player player = __args.Length != 0 ? __args[0] as Player : null;
            ZDO zdo = PortalSystem.GetZdo(__instance);
            if (player == null || zdo == null) return true;
            if (zdo.GetString(PortalSystem.KeyTargetName, "").Length == 0) return true;

            // The private m_allowAllItems field is read; anything that is not a true bool counts
            // as false.
            bool allowAllItems = Util.GetField(__instance, "m_allowAllItems") is bool allow && allow;
            if (!player.IsTeleportable(allowAllItems))
            {
                player.Message(MessageHud.MessageType.Center, "$msg_noteleport");
                // Returning false stops the original from running after the refusal message.
                return false;
            }

            Vector3 pos = zdo.GetVec3(PortalSystem.KeyTargetPos, Vector3.zero);
            Quaternion rot = zdo.GetQuaternion(PortalSystem.KeyTargetRot, Quaternion.identity);
            if (pos == Vector3.zero) return true;

            // Example: a target at (100,20,50) with identity rotation and m_exitDistance 1 gives
            // an exit at (100,21,51).
            Vector3 exit = pos + rot * Vector3.forward * __instance.m_exitDistance + Vector3.up;
            player.TeleportTo(exit, rot, true);
            return false;
        }
    }
}
