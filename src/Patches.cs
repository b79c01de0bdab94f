/*
 * Harmony patches that adjust gameplay values at runtime. Fireplaces and fuel-using cooking
 * stations have their synced "fuel" value raised to the maximum just before each update. Building
 * pieces can be reported as roofed and never underwater. After a crafting station initializes, its
 * build range, roof requirement and range-marker radius are taken from configuration. Only the
 * peer that owns a station's ZNetView writes its fuel; other peers receive the value through ZDO
 * sync.
 */
using System;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace DranoTia;

// Fuel (fire / brazier / torch) and fuel-using cooking stations never run out:
// the synced "fuel" float in the ZDO is topped up to the maximum by the owner.

[HarmonyPatch(typeof(Fireplace), "UpdateFireplace")]
internal static class Fireplace_UpdateFireplace
{
    // Classify by prefab name
    internal static bool NoFuelFor(Fireplace fire)
    {
        // Checks run in order and the first match wins. A name containing both "torch" and
        // "brazier" counts as a torch and uses FireOther. Only the fire-pit, bonfire and campfire
        // names use FireCampfire, and any name that matches nothing falls back to FireOther.
        string n = Util.PrefabName(fire.gameObject).ToLowerInvariant();
        if (n.Contains("torch")) return Cfg.FireOther.Value;
        if (n.Contains("brazier")) return Cfg.FireBraziers.Value;
        if (n.Contains("bathtub") || n.Contains("hottub")) return Cfg.FireOther.Value;
        if (n.Contains("hearth")) return Cfg.FireOther.Value;
        if (n.Contains("fire_pit") || n.Contains("firepit") || n.Contains("bonfire") || n.Contains("campfire")) return Cfg.FireCampfire.Value;
        return Cfg.FireOther.Value;
    }

    private static void Prefix(Fireplace __instance)
    {
        // Because this is a prefix, the vanilla update that follows reads the already refilled
        // value.
        if (!NoFuelFor(__instance)) return;
        var nview = __instance.GetComponent<ZNetView>();
        // Non-owners and invalid views return without touching the ZDO.
        if (nview == null || !nview.IsValid() || !nview.IsOwner()) return;
        var zdo = nview.GetZDO();
        // The value is written only when it is below the maximum, so a full fire causes no further
        // ZDO writes.
        if (zdo.GetFloat("fuel", 0f) < __instance.m_maxFuel)
            zdo.Set("fuel", __instance.m_maxFuel);
    }
}

[HarmonyPatch(typeof(CookingStation), "UpdateCooking")]
internal static class CookingStation_UpdateCooking
{
    // Every cooking station that uses fuel
    private static void Prefix(CookingStation __instance)
    {
        // No name classification happens here: any station with m_useFuel set follows the
        // FireOther switch.
        if (!Cfg.FireOther.Value || !__instance.m_useFuel) return;
        var nview = __instance.GetComponent<ZNetView>();
        if (nview == null || !nview.IsValid() || !nview.IsOwner()) return;
        var zdo = nview.GetZDO();
        // The cast stores a float, matching the GetFloat read on the line before.
        if (zdo.GetFloat("fuel", 0f) < __instance.m_maxFuel)
            zdo.Set("fuel", (float)__instance.m_maxFuel);
    }
}

// Building: optionally no weather damage and no water damage.

[HarmonyPatch(typeof(WearNTear), "HaveRoof")]
internal static class WearNTear_HaveRoof
{
    private static void Postfix(ref bool __result)
    {
        // Reporting a roof for every piece is how the no-weather-damage option takes effect; with
        // either setting off, the vanilla result is kept.
        if (Cfg.BuildingEnabled.Value && Cfg.NoWeatherDamage.Value)
            __result = true;
    }
}

[HarmonyPatch(typeof(WearNTear), "IsUnderWater")]
internal static class WearNTear_IsUnderWater
{
    private static void Postfix(ref bool __result)
    {
        // Forcing false makes every piece count as dry, whatever its real position.
        if (Cfg.BuildingEnabled.Value && Cfg.NoWaterDamage.Value)
            __result = false;
    }
}

[HarmonyPatch]
internal static class CraftingStation_Init
{
    // Patch Start() if declared, otherwise Awake()
    static MethodBase TargetMethod()
    {
        // Only methods declared directly on CraftingStation are searched, and only parameterless
        // ones are accepted. Start is preferred over Awake.
        var ms = AccessTools.GetDeclaredMethods(typeof(CraftingStation));
        var start = ms.FirstOrDefault(m => m.Name == "Start" && m.GetParameters().Length == 0);
        return start ?? ms.First(m => m.Name == "Awake" && m.GetParameters().Length == 0);
    }

    private static void Postfix(CraftingStation __instance)
    {
        if (!Cfg.BuildingEnabled.Value) return;

        // The range is overwritten whenever building is enabled, even if the configured value
        // equals the prefab's.
        __instance.m_rangeBuild = Cfg.WorkbenchRange.Value;

        if (Cfg.NoRoofRequired.Value)
            __instance.m_craftRequireRoof = false;

        // Keep the activation range indicator in sync
        if (__instance.m_areaMarker)
        {
            // The projector radius is set to the same configured value, so the circle the player
            // sees matches the new build range.
            var circle = __instance.m_areaMarker.GetComponent<CircleProjector>();
            if (circle)
                circle.m_radius = Cfg.WorkbenchRange.Value;
        }
    }
}
