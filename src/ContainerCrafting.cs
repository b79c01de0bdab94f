using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace DranoTia
{
    /// <summary>
    /// Keeps track of all containers so crafting can count and take ingredients from those near the player.
    /// </summary>

    internal static class ContainerTracker
    {
        /// <summary>
        /// Filled from Container.Awake; destroyed entries are removed at the start of Query.
        /// </summary>
        internal static readonly List<Container> All = new List<Container>();

        private static readonly AccessTools.FieldRef<Container, ZNetView> NView =
            AccessTools.FieldRefAccess<Container, ZNetView>("m_nview");

        private static List<Container> _cache = new List<Container>();

        private static float _cacheTime = -1f;

        /// <summary>
        /// Returns the result of Query cached for 0.5 s instead of checking every tracked container per inventory query.
        /// Removals from containers invalidate the cache.
        /// </summary>

        internal static List<Container> Nearby(Player player)
        {
            // The player argument and range setting only take effect when the 0.5 s window has
            // passed.
            if (Time.time - _cacheTime < 0.5f) { return _cache; }
            _cacheTime = Time.time;
            _cache = Query(player, Cfg.CfcRange.Value);
            return _cache;
        }

        /// <summary>
        /// The valid tracked containers within range that are no tombstones, optionally not on ships or carts, have an
        /// inventory other than the player's, are not in use, are accessible to the player and pass the private area check.
        /// </summary>

        internal static List<Container> Query(Player player, float range)
        {
            List<Container> found = new List<Container>();
            // Unity's == reports destroyed objects as null, so this drops containers that no
            // longer exist.
            Prune();
            Vector3 pos = player.transform.position;
            long id = player.GetPlayerID();
            Inventory own = player.GetInventory();
            foreach (Container c in All)
            {
                try
                {
                    // A container that throws during any check is skipped.
                    ZNetView nv = NView(c);
                    if (nv == null || !nv.IsValid()) { continue; }
                    if (Vector3.Distance(pos, c.transform.position) > range) { continue; }
                    if (c.GetComponent<TombStone>() != null) { continue; }
                    if (Cfg.CfcIgnoreVehicles.Value && (c.GetComponentInParent<Ship>() != null || c.GetComponentInParent<Vagon>() != null)) { continue; }
                    Inventory inv = c.GetInventory();
                    // The player's own inventory is excluded so it is not counted twice.
                    if (inv == null || inv == own) { continue; }
                    if (c.IsInUse()) { continue; }
                    if (!Util.CanAccess(c, id)) { continue; }
                    if (!PrivateArea.CheckAccess(c.transform.position, 0f, false, false)) { continue; }
                    found.Add(c);
                }
                catch
                {
                }
            }
            return found;
        }

        /// <summary>
        /// Takes ownership of the container's network object before items are removed from it.
        /// </summary>

        internal static void ClaimOwnership(Container c)
        {
            ZNetView nv = NView(c);
            // Only claimed when not already owned.
            if (nv != null && nv.IsValid() && !nv.IsOwner()) { nv.ClaimOwnership(); }
        }

        internal static void Invalidate()
        {
            _cacheTime = -1f;
        }

        /// <summary>
        /// Drops destroyed containers from All.
        /// </summary>

        internal static void Prune()
        {
            All.RemoveAll(c => c == null);
        }
    }

    [HarmonyPatch(typeof(Container), "Awake")]
    internal static class Container_Awake
    {
        private static void Postfix(Container __instance)
        {
            ContainerTracker.All.Add(__instance);
        }
    }

    /// <summary>
    /// Adds the counts of all nearby containers to every count on the player's inventory, so recipe checks and the
    /// shown amounts include them. The count method is called once per container with the same arguments.
    /// </summary>

    [HarmonyPatch]
    internal static class Inventory_CountItems
    {
        internal static MethodInfo Target;

        /// <summary>
        /// Set only by the RemoveItem prefix around its own count call, so that count covers the
        /// player's inventory alone.
        /// </summary>
        [ThreadStatic]
        internal static bool Suppress;

        private static MethodBase TargetMethod()
        {
            // Target is set when the patch is applied and reused by the RemoveItem prefix, which
            // checks it for null.
            Target = AccessTools.GetDeclaredMethods(typeof(Inventory)).First(m => m.Name == "CountItems" && m.GetParameters().Length != 0 && m.GetParameters()[0].ParameterType == typeof(string));
            return Target;
        }

        private static void Postfix(Inventory __instance, object[] __args, ref int __result)
        {
            if (Suppress || !Cfg.CfcEnabled.Value) { return; }
            Player player = Player.m_localPlayer;
            // Calls on container inventories below return here, since they are not the player's
            // inventory; this keeps the postfix from recursing.
            if (player == null || __instance != player.GetInventory()) { return; }
            foreach (Container c in ContainerTracker.Nearby(player))
            {
                // A container whose count fails adds nothing.
                try { __result += (int)Target.Invoke(c.GetInventory(), __args); }
                catch { }
            }
        }
    }

    /// <summary>
    /// When the player's own inventory holds fewer items than requested, the player's removal is lowered to what it
    /// holds and the rest is taken from nearby containers in turn.
    /// </summary>

    [HarmonyPatch]
    internal static class Inventory_RemoveItemByName
    {
        private static MethodBase TargetMethod()
        {
            return AccessTools.GetDeclaredMethods(typeof(Inventory)).First(m => m.Name == "RemoveItem" && m.GetParameters().Length >= 2 && m.GetParameters()[0].ParameterType == typeof(string) && m.GetParameters()[1].ParameterType == typeof(int));
        }

        private static void Prefix(Inventory __instance, MethodBase __originalMethod, object[] __args)
        {
            if (!Cfg.CfcEnabled.Value || Inventory_CountItems.Target == null) { return; }
            Player player = Player.m_localPlayer;
            if (player == null || __instance != player.GetInventory()) { return; }
            // Index 1 is the amount, as the TargetMethod filter requires an int there.
            int request = (int)__args[1];
            object[] countArgs = BuildCountArgs(__originalMethod, __args);
            Inventory_CountItems.Suppress = true;
            int have;
            try { have = (int)Inventory_CountItems.Target.Invoke(__instance, countArgs); }
            finally { Inventory_CountItems.Suppress = false; }
            if (have >= request) { return; }
            int remaining = request - have;
            // Example: request 10, own 3; the player's removal is lowered to 3, and 7 are taken
            // from containers in Nearby order.
            __args[1] = have;
            foreach (Container c in ContainerTracker.Nearby(player))
            {
                if (remaining <= 0) { break; }
                Inventory inv = c.GetInventory();
                int avail;
                try { avail = (int)Inventory_CountItems.Target.Invoke(inv, countArgs); }
                catch { continue; }
                if (avail > 0)
                {
                    int take = Math.Min(avail, remaining);
                    ContainerTracker.ClaimOwnership(c);
                    // A copy is used so the player's own arguments keep the lowered amount.
                    object[] takeArgs = (object[])__args.Clone();
                    takeArgs[1] = take;
                    // remaining drops only after a removal that did not throw.
                    try { __originalMethod.Invoke(inv, takeArgs); remaining -= take; }
                    catch (Exception e) { Plugin.LogWarn("Konnte nicht aus Kiste entnehmen: " + e.Message); }
                }
            }
            // The next query rebuilds the container list.
            ContainerTracker.Invalidate();
        }

        /// <summary>
        /// Maps RemoveItem's arguments onto CountItems' parameters by type: the name, any int arguments after the amount
        /// and any bool flags in order; parameters without a matching argument keep their declared defaults.
        /// </summary>

        private static object[] BuildCountArgs(MethodBase remove, object[] removeArgs)
        {
            ParameterInfo[] removeParams = remove.GetParameters();
            ParameterInfo[] countParams = Inventory_CountItems.Target.GetParameters();
            string name = null;
            List<object> ints = new List<object>();
            List<object> flags = new List<object>();
            bool amountSeen = false;
            // The first int is the amount and is skipped; later ints and all bools fill
            // CountItems' int and bool parameters in order.
            for (int i = 0; i < removeParams.Length; i++)
            {
                Type t = removeParams[i].ParameterType;
                if (t == typeof(string)) { name = (string)removeArgs[i]; }
                else if (t == typeof(int)) { if (!amountSeen) { amountSeen = true; } else { ints.Add(removeArgs[i]); } }
                else if (t == typeof(bool)) { flags.Add(removeArgs[i]); }
            }
            object[] args = new object[countParams.Length];
            int ti = 0, fi = 0;
            for (int i = 0; i < countParams.Length; i++)
            {
                Type t = countParams[i].ParameterType;
                if (t == typeof(string)) { args[i] = name; }
                else if (t == typeof(int)) { args[i] = ti < ints.Count ? ints[ti++] : countParams[i].DefaultValue; }
                else if (t == typeof(bool)) { args[i] = fi < flags.Count ? flags[fi++] : countParams[i].DefaultValue; }
                else { args[i] = countParams[i].DefaultValue; }
            }
            return args;
        }
    }
}
