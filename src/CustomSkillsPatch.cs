/*
 * Harmony patches that connect the custom skills and the per-skill XP factors to game events. Sail
 * scales the ship's sail force, and also its backward force for the length of one fixed update.
 * Taming, feeding, making pregnant and hits dealt by tamed creatures give Tame XP. Tame also
 * shields tamed victims and strengthens tamed attackers. When the local player spawns, each
 * enabled and registered custom skill is requested once through GetSkill.
 */
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace DranoTia
{

[HarmonyPatch(typeof(Player), nameof(Player.OnSpawned))]
internal static class Player_OnSpawned_ShowSkills
{
    private static void Postfix(Player __instance)
    {
        try
        {
            // Only the local player's spawn is handled; spawns of other players return at once.
            if (__instance != Player.m_localPlayer) return;
            var skills = __instance.GetSkills();
            if (skills == null) return;
            if (Cfg.ExploreEnabled.Value && Exploration.Skill != Skills.SkillType.None)
                Util.Call(skills, "GetSkill", Exploration.Skill);
            if (Cfg.SailEnabled.Value && CustomSkills.Sail != Skills.SkillType.None)
                Util.Call(skills, "GetSkill", CustomSkills.Sail);
            if (Cfg.TameSkillEnabled.Value && CustomSkills.Tame != Skills.SkillType.None)
                Util.Call(skills, "GetSkill", CustomSkills.Tame);
        }
        catch (System.Exception e) { Plugin.LogWarn("Skills anzeigen: " + e.Message); }
    }
}

[HarmonyPatch(typeof(Ship), "GetSailForce")]
internal static class Ship_GetSailForce_Skill
{
    private static void Postfix(Ship __instance, ref Vector3 __result)
    {
        float m = CustomSkills.SailMult(__instance);
        if (m != 1f) __result = __result * m;
    }
}

[HarmonyPatch(typeof(Ship), nameof(Ship.CustomFixedUpdate))]
internal static class Ship_CustomFixedUpdate_Skill
{
    /// <summary>
    /// The original m_backwardForce is stored in __state before it is scaled. The finalizer writes
    /// it back after the method runs, even if the method throws, so the multiplier never compounds
    /// across fixed updates.
    /// </summary>
    private static void Prefix(Ship __instance, out float __state)
    {
        __state = __instance.m_backwardForce;
        float m = CustomSkills.SailMult(__instance);
        if (m != 1f) __instance.m_backwardForce *= m;
    }

    private static void Finalizer(Ship __instance, float __state) => __instance.m_backwardForce = __state;
}

/// <summary>
/// Per-skill XP factors (09) scale every raise while the section is active. For example, factor 2
/// makes Swords rise twice as fast; skills without an entry keep factor 1.
/// </summary>
[HarmonyPatch(typeof(Skills), nameof(Skills.RaiseSkill))]
internal static class Skills_RaiseSkill_Factor
{
    private static void Prefix(Skills.SkillType skillType, ref float factor)
    {
        if (Cfg.SkillsEnabled.Value) factor *= Cfg.SkillFactor(skillType);
    }
}

[HarmonyPatch(typeof(Tameable), nameof(Tameable.Tame))]
internal static class Tameable_Tame_Skill
{
    /// <summary>
    /// XP per event is 60 for a tame, 2 per consumed item, 10 per pregnancy and 0.5 per hit dealt
    /// by a tamed creature. Each amount is further scaled by TameXp and limited by the 30-unit
    /// range.
    /// </summary>
    private static void Postfix(Tameable __instance) =>
        CustomSkills.TameXp(__instance.transform.position, 60f);
}

[HarmonyPatch(typeof(Tameable), "OnConsumedItem")]
internal static class Tameable_OnConsumedItem_Skill
{
    private static void Postfix(Tameable __instance) =>
        CustomSkills.TameXp(__instance.transform.position, 2f);
}

[HarmonyPatch(typeof(Procreation), "MakePregnant")]
internal static class Procreation_MakePregnant_Skill
{
    private static void Postfix(Procreation __instance) =>
        CustomSkills.TameXp(__instance.transform.position, 10f);
}

[HarmonyPatch(typeof(Character), "RPC_Damage")]
internal static class Character_RPC_Damage_TameSkill
{
    private static void Prefix(Character __instance, object[] __args)
    {
        try
        {
            // The hit is read from the second RPC argument; if that argument is missing or not a
            // HitData, the patch does nothing.
            if (!Cfg.TameSkillEnabled.Value || __args.Length < 2 || !(__args[1] is HitData hit)) return;
            if (__instance.IsTamed())
            {
                float f = CustomSkills.TameFactor(__instance.transform.position);
                // A tamed victim takes less damage: TameProtect 30 at factor 0.5 gives a modifier
                // of 1 − 0.3 × 0.5 = 0.85.
                if (f > 0f) hit.ApplyModifier(1f - Cfg.TameProtect.Value / 100f * f);
            }
            var atk = hit.GetAttacker();
            // Only hits by a tamed creature on an untamed target count; tamed creatures hitting
            // each other or themselves get no bonus and no XP.
            if (atk != null && atk != __instance && atk.IsTamed() && !__instance.IsTamed())
            {
                float f = CustomSkills.TameFactor(atk.transform.position);
                if (f > 0f) hit.ApplyModifier(1f + Cfg.TameDamage.Value / 100f * f);
                CustomSkills.TameXp(atk.transform.position, 0.5f);
            }
        }
        catch (System.Exception e) { Plugin.LogWarn("Zähmen-Skill: " + e.Message); }
    }
}

}
