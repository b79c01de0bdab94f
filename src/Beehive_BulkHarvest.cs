using HarmonyLib;
using UnityEngine;

namespace DranoTia {
// Bienenstock leeren: leert man E am Stock, werden auch alle weiteren fertigen
// Bienenstöcke in der Nähe leer geerntet (kein E-Spam an jedem einzelnen).
[HarmonyPatch(typeof(Beehive), nameof(Beehive.Interact))]
internal static class Beehive_BulkHarvest
{
    /// <summary>
    /// Guards against re-entry: the h.Interact calls below run this Postfix again, which would
    /// otherwise start a new sweep from each harvested hive.
    /// </summary>
    private static bool _busy;

    private static void Postfix(Beehive __instance, object[] __args)
    {
        if (_busy || !Cfg.HarvestEnabled.Value || !Cfg.HarvestBeehives.Value)
            return;
        // nur die direkte Interaktion (fokussierter Stock), nicht unsere eigenen Folge-Aufrufe
        Humanoid user = __args.Length > 0 ? __args[0] as Humanoid : null;
        // Only a plain press starts the bulk harvest; hold-repeat calls are ignored.
        bool hold = __args.Length > 1 && __args[1] is bool held && held;
        if (hold || user == null || user != Player.m_localPlayer)
            return;

        _busy = true;
        // The finally block clears _busy even if one hive's Interact throws, so later harvests
        // still work.
        try
        {
            int n = 0;
            Vector3 center = __instance.transform.position;
            float r = Cfg.HarvestRadius.Value;
            var hives = Object.FindObjectsByType<Beehive>(FindObjectsSortMode.None);
            foreach (var h in hives)
            {
                // n counts only hives actually harvested, so at most HarvestMax extra hives are
                // emptied; zero or below empties none.
                if (n >= Cfg.HarvestMax.Value) break;
                if (h == null || h == __instance) continue;
                if (Vector3.Distance(h.transform.position, center) > r) continue;
                var nv = h.GetComponent<ZNetView>();
                // Hives whose s_level is 0 or missing have nothing to harvest and don't count
                // toward the limit.
                if (nv == null || !nv.IsValid() || nv.GetZDO().GetInt(ZDOVars.s_level, 0) <= 0) continue;

                h.Interact(user, false, false);   // leert einen fertigen Stock
                n++;
            }
            if (n > 0)
                user.Message(MessageHud.MessageType.Center,
                    n + L.T(" weitere Bienenstöcke geleert", " more beehives emptied"));
        }
        finally { _busy = false; }
    }
}
}
