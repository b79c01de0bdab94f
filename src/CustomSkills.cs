/*
 * Registers two Jotunn skills, Sail and Tame, each with a 64x64 icon drawn pixel by pixel, and
 * exposes the hooks the Harmony patches use to level and apply them. Sail XP builds up while the
 * local player steers a moving ship, and SailMult turns the Sail level into a force multiplier.
 * Tame XP and TameFactor only count events within a fixed distance of the local player. If
 * registration fails, both skill types stay None and every hook returns its neutral value.
 */
using BepInEx.Configuration;
using Jotunn.Managers;
using UnityEngine;

namespace DranoTia
{

internal static class CustomSkills
{
    /// <summary>
    /// None means the skill was not registered; each hook compares against it before using the
    /// skill.
    /// </summary>
    internal static Skills.SkillType Sail = Skills.SkillType.None;
    internal static Skills.SkillType Tame = Skills.SkillType.None;

    private static readonly Color Clear = new Color(0, 0, 0, 0);
    private static readonly Color Wood = new Color(0.55f, 0.36f, 0.2f, 1f);
    private static readonly Color Cloth = new Color(0.93f, 0.88f, 0.75f, 1f);
    private static readonly Color Tan = new Color(0.85f, 0.72f, 0.45f, 1f);

    internal static void Init()
    {
        try { Register(); }
        catch (System.Exception e) { Plugin.LogWarn("Skills Segeln/Zähmen nicht angelegt (Jotunn fehlt?): " + e.Message); }
    }

    /// <summary>
    /// NoInlining keeps Register a separate JIT unit. A failure to load Jotunn types then surfaces
    /// when Register is called inside Init's try, not when Init itself is compiled.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void Register()
    {
        var sm = SkillManager.Instance;
        Sail = sm.AddSkill("galreren.qol.segeln", L.T("Segeln", "Sailing"), L.T(
            "Dein Schiff fährt schneller. Steigt, solange du am Steuer stehst und fährst.",
            "Your ship sails faster. Rises while you stand at the helm and sail."), 1f, Icon(SailPixel));
        Tame = sm.AddSkill("galreren.qol.zaehmen", L.T("Zähmen", "Taming"), L.T(
            "Zahme Tiere in deiner Nähe nehmen weniger Schaden und machen mehr Schaden. Steigt beim Zähmen, Füttern und Verlieben.",
            "Tamed animals near you take less damage and deal more damage. Rises when taming, feeding and breeding."), 1f, Icon(PawPixel));
    }

    private static float _sailAcc;
    private const float SailXpPerSecond = 0.3f;

    internal static void Tick()
    {
        if (!Cfg.SailEnabled.Value || Sail == Skills.SkillType.None) return;
        var player = Player.m_localPlayer;
        var ship = player != null ? player.GetControlledShip() : null;
        // Speeds below 1.5 in either direction earn nothing, and so does not steering a ship at
        // all; time already accumulated is kept, not cleared.
        if (ship == null || Mathf.Abs(ship.GetSpeed()) < 1.5f) return;
        _sailAcc += Time.deltaTime;
        if (_sailAcc < 1f) return;
        // XP is granted in batches of at least one second: after 1.02 s with SailXp 1, the raise
        // is 1.02 × 0.3 = 0.306.
        player.RaiseSkill(Sail, _sailAcc * SailXpPerSecond * Cfg.SailXp.Value);
        _sailAcc = 0f;
    }

    internal static float SailMult(Ship ship)
    {
        if (!Cfg.SailEnabled.Value || Sail == Skills.SkillType.None || ship == null) return 1f;
        var player = Player.m_localPlayer;
        if (player == null || player.GetControlledShip() != ship) return 1f;
        // Only the ship the local player is steering is boosted. For example, SailBonus 20 at
        // skill factor 0.5 gives 1 + 0.2 × 0.5 = 1.1.
        return 1f + Cfg.SailBonus.Value / 100f * Mathf.Clamp01(player.GetSkillFactor(Sail));
    }

    internal static void TameXp(Vector3 pos, float amount)
    {
        if (!Cfg.TameSkillEnabled.Value || Tame == Skills.SkillType.None) return;
        var player = Player.m_localPlayer;
        // Events farther than 30 units from the local player grant no Tame XP.
        if (player == null || Vector3.Distance(player.transform.position, pos) > 30f) return;
        player.RaiseSkill(Tame, amount * Cfg.TameXp.Value);
    }

    internal static float TameFactor(Vector3 pos)
    {
        if (!Cfg.TameSkillEnabled.Value || Tame == Skills.SkillType.None) return 0f;
        var player = Player.m_localPlayer;
        // Beyond 50 units the factor is 0, which the damage patch treats as no effect.
        if (player == null || Vector3.Distance(player.transform.position, pos) > 50f) return 0f;
        return Mathf.Clamp01(player.GetSkillFactor(Tame));
    }

    private static Sprite Icon(System.Func<float, float, Color> pixel)
    {
        var tex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
        for (int y = 0; y < 64; y++)
            for (int x = 0; x < 64; x++)
                tex.SetPixel(x, y, pixel((x - 31.5f) / 31.5f, (y - 31.5f) / 31.5f));
        tex.Apply();
        return Sprite.Create(tex, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
    }

    private static Color SailPixel(float x, float y)
    {
        // The tests run in order, so the mast band wins where it overlaps the sail. The sail
        // narrows linearly from y −0.3 to a point at 0.8, and the hull below is a trapezoid that
        // is widest at its top edge.
        if (Mathf.Abs(x + 0.05f) < 0.05f && y > -0.45f && y < 0.85f) return Wood;
        if (x > 0.02f && y > -0.3f && y < 0.8f && x < 0.75f * (0.8f - y) / (0.8f + 0.3f) + 0.02f) return Cloth;
        if (y < -0.45f && y > -0.75f && Mathf.Abs(x) < 0.85f - (-0.45f - y) * 0.9f) return Wood;
        return Clear;
    }

    private static Color PawPixel(float x, float y)
    {
        bool In(float cx, float cy, float rx, float ry) =>
            (x - cx) * (x - cx) / (rx * rx) + (y - cy) * (y - cy) / (ry * ry) <= 1f;
        // One large ellipse below the centre and four smaller ellipses above it, all filled with
        // Tan.
        if (In(0f, -0.35f, 0.42f, 0.34f)) return Tan;
        if (In(-0.55f, 0.15f, 0.16f, 0.2f) || In(-0.2f, 0.5f, 0.16f, 0.21f) ||
            In(0.2f, 0.5f, 0.16f, 0.21f) || In(0.55f, 0.15f, 0.16f, 0.2f)) return Tan;
        return Clear;
    }
}

}
