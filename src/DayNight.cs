/*
 * Stretches the day-night cycle to the configured day and night minutes. Their sum sets EnvMan's
 * day length, and RescaleDayFraction is replaced so that daytime takes up DayShare of the cycle.
 */
using HarmonyLib;
using UnityEngine;

namespace DranoTia
{

internal static class DayNight
{
    internal static float DayShare =>
        Mathf.Clamp(Cfg.DayMinutes.Value / (Cfg.DayMinutes.Value + Cfg.NightMinutes.Value), 0.05f, 0.95f);

    internal static void Apply(EnvMan env)
    {
        if (env == null || !Cfg.DayNightEnabled.Value) return;
        long total = (long)((Cfg.DayMinutes.Value + Cfg.NightMinutes.Value) * 60f);
        // For example, 30 + 10 minutes gives 2400 s; the length never drops below 60 s.
        Util.SetField(env, "m_dayLengthSec", System.Math.Max(60L, total));
    }
}

[HarmonyPatch(typeof(EnvMan), "Awake")]
internal static class EnvMan_Awake_DayLength
{
    private static void Postfix(EnvMan __instance) => DayNight.Apply(__instance);
}

[HarmonyPatch(typeof(EnvMan), "RescaleDayFraction")]
internal static class EnvMan_RescaleDayFraction
{
    private static bool Prefix(object[] __args, ref float __result)
    {
        if (!Cfg.DayNightEnabled.Value || __args.Length == 0 || !(__args[0] is float f)) return true;
        float ds = DayNight.DayShare;
        float half = (1f - ds) / 2f;
        // With 30 and 10 minutes, half is 0.125, so raw fractions 0.125–0.875 map onto 0.25–0.75.
        // The two night ends stretch to fill the rest.
        if (f >= half && f <= 1f - half) __result = 0.25f + (f - half) / ds * 0.5f;
        else if (f < 0.5f) __result = f / half * 0.25f;
        else __result = 0.75f + (f - (1f - half)) / half * 0.25f;
        return false;
    }
}

}
