/*
 * Stores a portal's fixed target (name, position, rotation) and a default flag in its ZDO, and
 * exchanges portal lists over three routed RPCs. RequestFromServer sends an empty request, and on
 * the server OnRequest scans every portal ZDO it holds and replies to the sender. OnList reads
 * that reply, hands it to both windows and gives a pending new portal the default target.
 * SendSetDefault asks the server to flag the portal at a position as default and unflag the rest.
 * Portals are found by the hash of every prefab that has a TeleportWorld.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DranoTia
{
    internal static class PortalSystem
    {
        /// <summary>
        /// These names must be the same on every peer, since handlers are registered and invoked by
        /// name.
        /// </summary>
        internal const string RpcRequest    = "DQoL_PortalRequest";
        internal const string RpcList       = "DQoL_PortalList";
        internal const string RpcSetDefault = "DQoL_PortalSetDefault";

        /// <summary>
        /// Data already stored under these keys is read back only while the names stay the same.
        /// </summary>
        internal const string KeyTargetName = "dqol_tname";
        internal const string KeyTargetPos  = "dqol_tpos";
        internal const string KeyTargetRot  = "dqol_trot";
        internal const string KeyIsDefault  = "dqol_default";

        /// <summary>
        /// Pos and Rot together fix the exit point that the Teleport patch computes.
        /// </summary>
        internal class Entry { public string Name; public Vector3 Pos; public Quaternion Rot; public bool IsDefault; }

        // Portal, das gerade gesetzt wird: ihm wird das Standard-Ziel automatisch eingetragen.
        internal static TeleportWorld PendingNewPortal;

        // ---- Lokale Daten: über die Prefab-ID, damit auch Client-Portale erkannt werden ----

        private static HashSet<int> _portalHashes;

        private static HashSet<int> PortalHashes()
        {
            // An empty set is never kept as the cache, so a call made before the prefabs are
            // loaded is retried on the next call.
            if (_portalHashes != null && _portalHashes.Count > 0) return _portalHashes;
            _portalHashes = new HashSet<int>();
            if (ZNetScene.instance != null && ZNetScene.instance.m_prefabs != null)
                foreach (var g in ZNetScene.instance.m_prefabs)
                    if (g && g.GetComponent<TeleportWorld>() != null)
                        _portalHashes.Add(g.name.GetStableHashCode());
            return _portalHashes;
        }

        private static IEnumerable<ZDO> AllPortalZdos()
        {
            if (ZDOMan.instance == null) yield break;
            // Reads the private m_objectsByID map; if it is missing, the sequence is simply empty.
            var objs = Util.GetField(ZDOMan.instance, "m_objectsByID") as IDictionary;
            if (objs == null) yield break;
            var hashes = PortalHashes();
            foreach (object o in objs.Values)
            {
                var z = o as ZDO;
                if (z != null && hashes.Contains(z.GetPrefab()))
                    yield return z;
            }
        }

        internal static List<Entry> ScanLocal()
        {
            // Covers only the ZDOs this peer holds. The name comes from the ZDO's "tag" string.
            return AllPortalZdos().Select(z => new Entry
            {
                Name      = z.GetString("tag", ""),
                Pos       = z.GetPosition(),
                Rot       = z.GetRotation(),
                IsDefault = z.GetBool(KeyIsDefault, false)
            }).ToList();
        }

        // ---- Netzwerk --------------------------------------------------------

        internal static void Register()
        {
            if (ZRoutedRpc.instance == null) return;
            // The same handlers are registered on every peer, and the server-only ones check for
            // that themselves.
            ZRoutedRpc.instance.Register<ZPackage>(RpcRequest, OnRequest);
            ZRoutedRpc.instance.Register<ZPackage>(RpcList, OnList);
            ZRoutedRpc.instance.Register<ZPackage>(RpcSetDefault, OnSetDefault);
        }

        internal static void RequestFromServer()
        {
            if (ZRoutedRpc.instance == null) return;
            // Sent with target 0L and an empty package; only a peer where IsServer is true
            // answers.
            ZRoutedRpc.instance.InvokeRoutedRPC(0L, RpcRequest, new ZPackage());
        }

        internal static void SendSetDefault(Vector3 pos)
        {
            if (ZRoutedRpc.instance == null) return;
            var pkg = new ZPackage();
            // The position identifies the portal, and the zero vector means clear.
            pkg.Write(pos);
            ZRoutedRpc.instance.InvokeRoutedRPC(0L, RpcSetDefault, pkg);
        }

        private static void OnRequest(long sender, ZPackage request)
        {
            // The write order (count, then name, position, rotation and flag per entry) must match
            // how OnList reads it.
            if (ZNet.instance == null || !ZNet.instance.IsServer()) return;
            var list = ScanLocal();
            var pkg = new ZPackage();
            pkg.Write(list.Count);
            foreach (var e in list) { pkg.Write(e.Name ?? ""); pkg.Write(e.Pos); pkg.Write(e.Rot); pkg.Write(e.IsDefault); }
            // The reply goes only to the peer that asked.
            ZRoutedRpc.instance.InvokeRoutedRPC(sender, RpcList, pkg);
        }

        private static void OnSetDefault(long sender, ZPackage pkg)
        {
            if (ZNet.instance == null || !ZNet.instance.IsServer()) return;
            Vector3 pos = pkg.ReadVector3();
            bool clear = pos == Vector3.zero;
            // The scan is copied to a list before any flag is written.
            foreach (var z in AllPortalZdos().ToList())
            {
                // Every portal within 1 m of pos is flagged, and every other one is unflagged.
                bool want = !clear && Vector3.Distance(z.GetPosition(), pos) < 1f;
                // A flag is written only when its value changes.
                if (z.GetBool(KeyIsDefault, false) != want)
                    z.Set(KeyIsDefault, want);
            }
        }

        private static void OnList(long sender, ZPackage pkg)
        {
            var list = new List<Entry>();
            int n = pkg.ReadInt();
            for (int i = 0; i < n; i++)
                list.Add(new Entry { Name = pkg.ReadString(), Pos = pkg.ReadVector3(), Rot = pkg.ReadQuaternion(), IsDefault = pkg.ReadBool() });
            // Both windows receive the list even if they are closed.
            PortalMenu.SetServerList(list);
            PortalUI.OnServerList(list);

            ApplyDefaultToPending(list);
        }

        private static void ApplyDefaultToPending(List<Entry> list)
        {
            TeleportWorld portal = PendingNewPortal;
            // The slot is emptied first, so a pending portal is handled by one reply at most, even
            // when no default exists.
            PendingNewPortal = null;
            if (portal == null) return;

            // A default portal within 1 m is skipped, so a new portal is never linked to itself.
            Entry def = list.FirstOrDefault(e => e.IsDefault && Vector3.Distance(e.Pos, portal.transform.position) > 1f);
            if (def == null) return;

            SetTarget(portal, def);
            Player.m_localPlayer?.Message(MessageHud.MessageType.Center, L.T("Neues Portal verbunden mit: ", "New portal connected to: ") + Safe(def.Name));
        }

        // ---- Portal-Daten über ZDO -------------------------------------------

        internal static ZDO GetZdo(TeleportWorld portal)
        {
            var nview = portal ? portal.GetComponent<ZNetView>() : null;
            // Returns null for a destroyed portal or an invalid net view.
            return (nview != null && nview.IsValid()) ? nview.GetZDO() : null;
        }

        internal static bool IsDefault(TeleportWorld portal)
        {
            var zdo = GetZdo(portal);
            return zdo != null && zdo.GetBool(KeyIsDefault);
        }

        internal static string GetTargetName(TeleportWorld portal)
        {
            var zdo = GetZdo(portal);
            // An empty string means no ZDO, and the Harmony patches treat an empty name as no
            // target.
            return zdo == null ? "" : zdo.GetString(KeyTargetName);
        }

        /// <summary>
        /// Returns null when no target is stored. Missing position and rotation fall back to zero
        /// and identity, and the Teleport patch falls back to the original for a zero position.
        /// </summary>
        internal static Entry GetTarget(TeleportWorld portal)
        {
            var zdo = GetZdo(portal);
            if (zdo == null) return null;
            string name = zdo.GetString(KeyTargetName, "");
            if (name.Length == 0) return null;
            return new Entry
            {
                Name = name,
                Pos  = zdo.GetVec3(KeyTargetPos, Vector3.zero),
                Rot  = zdo.GetQuaternion(KeyTargetRot, Quaternion.identity)
            };
        }

        internal static void SetTarget(TeleportWorld portal, Entry e)
        {
            var znv = portal ? portal.GetComponent<ZNetView>() : null;
            if (znv == null || !znv.IsValid()) return;
            // Ownership is claimed before any key is written.
            if (!znv.IsOwner()) znv.ClaimOwnership();
            ZDO zdo = znv.GetZDO();

            if (e == null)
            {
                // Position and rotation are left in place but are ignored while the name is empty.
                zdo.Set(KeyTargetName, "");       // leerer Name = normales Portal
                return;
            }
            // Safe turns an empty name into a placeholder, so a nameless target still has a
            // non-empty name and stays active.
            zdo.Set(KeyTargetName, Safe(e.Name));
            zdo.Set(KeyTargetPos, e.Pos);
            zdo.Set(KeyTargetRot, e.Rot);
        }

        internal static string Safe(string s)
        {
            return string.IsNullOrEmpty(s) ? L.T("(ohne Namen)", "(no name)") : s;
        }
    }
}
