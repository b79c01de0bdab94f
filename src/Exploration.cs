/*
 * Adds an exploration skill that widens the minimap's reveal radius and earns XP from newly
 * revealed map pixels. Each UpdateExplore call is bracketed by patches. The prefix sets the radius
 * from the skill level and starts counting. The single-pixel Explore postfix counts the pixels it
 * reports as new, and the finalizer pays out that count as XP. Counting and NewPixels are shared
 * between these patches and are only meaningful within one UpdateExplore call.
 */
using HarmonyLib;
using UnityEngine;

namespace DranoTia
{

internal static class Exploration
{
    internal static Skills.SkillType Skill;
    internal static bool Counting;
    internal static int NewPixels;
    /// <summary>
    /// Records that the radius was changed, so disabling the skill restores the vanilla radius of
    /// 100 once rather than on every call.
    /// </summary>
    private static bool _changed;
    private const float VanillaRadius = 100f;
    private const float XpPerPixel = 0.03f;

    internal static void Init()
    {
        try { Register(); }
        catch (System.Exception e) { Plugin.LogWarn("Skill Erkunden nicht angelegt (Jotunn fehlt?): " + e.Message); }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void Register()
    {
        Skill = Jotunn.Managers.SkillManager.Instance.AddSkill("galreren.qol.erkunden", L.T("Erkunden", "Exploring"),
            L.T("Deckt die Karte weiter um dich herum auf. Steigt, wenn du neues Land erkundest.",
                "Uncovers the map farther around you. Rises when you explore new land."), 1f, MakeIcon());
    }

    internal static void Before(Minimap map, Player player)
    {
        if (map == null || player == null || player != Player.m_localPlayer) return;
        if (!Cfg.ExploreEnabled.Value || Skill == Skills.SkillType.None)
        {
            if (_changed) { map.m_exploreRadius = VanillaRadius; _changed = false; }
            return;
        }
        float level = Mathf.Clamp01(player.GetSkillFactor(Skill));
        // The radius runs from ExploreRadiusMin at level 0 to ExploreRadiusMax at full skill; for
        // example, 100 and 300 at factor 0.5 give 200.
        map.m_exploreRadius = Mathf.Lerp(Cfg.ExploreRadiusMin.Value, Cfg.ExploreRadiusMax.Value, level);
        _changed = true;
        Counting = true;
        NewPixels = 0;
    }

    internal static void After(Player player)
    {
        if (!Counting) return;
        Counting = false;
        if (NewPixels > 0 && player != null)
            player.RaiseSkill(Skill, NewPixels * XpPerPixel * Cfg.ExploreXp.Value);
        NewPixels = 0;
    }

    private static Sprite MakeIcon()
    {
        var tex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
        var clear = new Color(0, 0, 0, 0);
        var rim = new Color(0.85f, 0.72f, 0.45f, 1f);
        var red = new Color(0.85f, 0.2f, 0.15f, 1f);
        var white = new Color(0.95f, 0.92f, 0.85f, 1f);
        float c = 31.5f;
        for (int y = 0; y < 64; y++)
        for (int x = 0; x < 64; x++)
        {
            float dx = x - c, dy = y - c;
            float r = Mathf.Sqrt(dx * dx + dy * dy);
            Color col = clear;
            // Draws a ring between radius 25 and 30. Inside it is a diamond whose half-width
            // shrinks from 7 at the centre row to 0 at 22 rows away; its upper half is red and its
            // lower half white.
            if (r <= 30f && r >= 25f) col = rim;
            else if (r < 25f)
            {
                float halfH = 7f * (1f - Mathf.Abs(dy) / 22f);
                if (Mathf.Abs(dy) <= 22f && Mathf.Abs(dx) <= halfH) col = dy > 0f ? red : white;
            }
            tex.SetPixel(x, y, col);
        }
        tex.Apply();
        return Sprite.Create(tex, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
    }
}

[HarmonyPatch(typeof(Minimap), "UpdateExplore")]
internal static class Minimap_UpdateExplore_Skill
{
    private static void Prefix(Minimap __instance, object[] __args)
    {
        // The player comes from UpdateExplore's second argument; a missing or non-Player value
        // makes Before return without changes.
        try { Exploration.Before(__instance, __args.Length > 1 ? __args[1] as Player : null); }
        catch (System.Exception e) { Plugin.LogWarn("Erkunden: " + e.Message); }
    }

    private static void Finalizer(object[] __args)
    {
        try { Exploration.After(__args.Length > 1 ? __args[1] as Player : null); }
        catch (System.Exception e) { Exploration.Counting = false; Plugin.LogWarn("Erkunden: " + e.Message); }
    }
}

[HarmonyPatch(typeof(Minimap), "Explore", new System.Type[] { typeof(int), typeof(int) })]
internal static class Minimap_ExplorePixel_Skill
{
    private static void Postfix(bool __result) { if (__result && Exploration.Counting) Exploration.NewPixels++; }
}

}
