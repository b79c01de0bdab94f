using HarmonyLib;

namespace DranoTia
{
    // Spielerwerte (04): Tragkraft, Baudistanz, Interaktionsdistanz und Auto-Aufsammeln.
    [HarmonyPatch(typeof(Player), "Awake")]
    internal static class Player_Awake
    {
        private static void Postfix(Player __instance) => Apply(__instance);

        /// <summary>Also run again by ConfigSync after the server's values arrived.</summary>
        internal static void Apply(Player p)
        {
            if (p == null || !Cfg.PlayerEnabled.Value) return;
            p.m_maxCarryWeight = Cfg.CarryWeight.Value;
            p.m_maxPlaceDistance = Cfg.BuildDistance.Value;
            p.m_maxInteractDistance = Cfg.InteractDistance.Value;
            p.m_autoPickupRange = Cfg.AutoPickupRange.Value;
        }
    }
}
