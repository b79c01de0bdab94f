/*
 * Taming features driven from the local player. HandleInput reads keybinds that make nearby tames
 * follow, stay, or teleport to the player. Tick pulls lagging followers back every 2 s and feeds
 * hungry creatures from tracked chests every 5 s. Commands go through Tameable.Command, found by
 * reflection, and every relocation goes through MoveTo, which takes ZDO ownership so the new
 * position syncs. Harmony patches make every tame commandable, flag the Procreate call so SetLevel
 * can give offspring an extra level, and extend the enemy HUD's star row past its built-in images
 * by cloning them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace DranoTia;

// ----- Taming: commandable tames, follow/stay/recall commands, feeding from chests -----

internal static class TamesExtra
{
    /// <summary>
    /// Time.time deadlines: the next lost-tame check and the next feeding pass. Each is pushed
    /// forward before its work runs.
    /// </summary>
    static float _nextLostCheck;
    static float _nextFeedCheck;
    // Offspring handling during vanilla Procreate (Prefix/Finalizer flag)
    [ThreadStatic] internal static bool InProcreate;

    /// <summary>
    /// Lazy enumeration of tamed, non-player characters that have a Tameable and are within range
    /// of the player. The callers below materialize it with ToList before acting on the results.
    /// </summary>
    static IEnumerable<Character> Tames(Player player, float range)
    {
        Vector3 p = player.transform.position;
        foreach (var c in Character.GetAllCharacters())
        {
            if (c == null || c == player || c.IsPlayer() || !c.IsTamed()) continue;
            if (Vector3.Distance(p, c.transform.position) > range) continue;
            if (c.GetComponent<Tameable>() == null) continue;
            yield return c;
        }
    }

    // Tames currently following THIS player
    static IEnumerable<Character> Followers(Player player, float range)
    {
        foreach (var c in Tames(player, range))
        {
            var ai = c.GetComponent<MonsterAI>();
            // A follower is a tame whose MonsterAI follow target is this player's GameObject, so
            // tames following another player are excluded.
            if (ai != null && ai.GetFollowTarget() == player.gameObject)
                yield return c;
        }
    }

    /// <summary>
    /// The same call serves both follow-all and stay-all. The key handlers decide the effect only
    /// by which tames they pass: non-followers to make them follow, followers to make them stay.
    /// </summary>
    static void Command(Tameable t, Player player)
    {
        // Invoke Tameable.Command by name, filling the parameters by type
        var m = AccessTools.Method(typeof(Tameable), "Command");
        if (m == null) return;
        var ps = m.GetParameters();
        var args = new object[ps.Length];
        for (int i = 0; i < ps.Length; i++)
        {
            // The player goes into the first parameter. Any bool gets false, and every other
            // parameter gets its declared default or null.
            if (i == 0) { args[i] = player; continue; }
            if (ps[i].ParameterType == typeof(bool)) { args[i] = false; continue; }
            args[i] = ps[i].HasDefaultValue ? ps[i].DefaultValue : null;
        }
        // Exceptions are swallowed, so a tame whose command failed is still counted by the
        // caller's message.
        try { m.Invoke(t, args); } catch { }
    }

    internal static void MoveTo(Character c, Vector3 pos)
    {
        // Claim ownership, move the transform and Rigidbody, and sync the ZDO position
        var nview = c.GetComponent<ZNetView>();
        if (nview == null || !nview.IsValid()) return;
        // Ownership is taken first so that this peer is the one writing the ZDO position.
        if (!nview.IsOwner()) nview.ClaimOwnership();
        c.transform.position = pos;
        var rb = c.GetComponent<Rigidbody>();
        if (rb)
        {
            // The Rigidbody is moved too and its velocity zeroed, so physics neither keeps the old
            // position nor carries momentum to the new spot.
            rb.position = pos;
            rb.linearVelocity = Vector3.zero;
        }
        nview.GetZDO().SetPosition(pos);
    }

    static Vector3 Around(Vector3 center, int i)
    {
        // Tames spread in a spiral. For i = 0, the angle is 0 and the radius 2, giving offset (2,
        // 0.5, 0). For i = 1, the angle is 1.3 rad and the radius 2.7. Radii cycle through 2, 2.7,
        // 3.4 and 4.1, so i = 4 returns to radius 2 at 5.2 rad. The y of 0.5 lifts the tame
        // slightly above the center.
        float angle = i * 1.3f;
        float r = 2f + (i % 4) * 0.7f;
        return center + new Vector3(Mathf.Cos(angle) * r, 0.5f, Mathf.Sin(angle) * r);
    }

    internal static void HandleInput()
    {
        if (!Cfg.TamingEnabled.Value) return;
        Player player = Player.m_localPlayer;
        // Keys are ignored while chat, the console, text input, the menu or the map is taking
        // input.
        if (player == null || Util.InputBlocked()) return;

        if (Cfg.FollowAllKey.Value.IsDown())
        {
            int n = 0;
            foreach (var c in Tames(player, Cfg.CommandRange.Value).ToList())
            {
                var ai = c.GetComponent<MonsterAI>();
                // Tames already following are skipped, because calling Command on them is what
                // stay-all uses to stop followers.
                if (ai == null || ai.GetFollowTarget() == player.gameObject) continue; // already following
                Command(c.GetComponent<Tameable>(), player);
                n++;
            }
            player.Message(MessageHud.MessageType.Center, n + L.T(" Tiere folgen dir", " animals follow you"));
        }

        if (Cfg.StayAllKey.Value.IsDown())
        {
            // Following tames are told to stay; others remain unchanged
            int n = 0;
            // Only tames that follow this player and are within CommandRange are commanded;
            // everyone else keeps their state.
            foreach (var c in Followers(player, Cfg.CommandRange.Value).ToList())
            {
                Command(c.GetComponent<Tameable>(), player);
                n++;
            }
            player.Message(MessageHud.MessageType.Center, n + L.T(" Tiere bleiben hier", " animals stay here"));
        }

        if (Cfg.TeleportTamesKey.Value.IsDown())
        {
            // Instant recall of all following tames wherever they are
            int i = 0;
            // A range of 10000 practically removes the distance filter, so any loaded follower is
            // recalled.
            foreach (var c in Followers(player, 10000f).ToList())
                MoveTo(c, Around(player.transform.position, i++));
            player.Message(MessageHud.MessageType.Center, i + L.T(" Tiere hergeholt", " animals called to you"));
        }
    }

    internal static void Tick()
    {
        if (!Cfg.TamingEnabled.Value) return;
        Player player = Player.m_localPlayer;
        // Nothing runs while the player is teleporting, which keeps followers from being pulled
        // toward a position that is about to change.
        if (player == null || player.IsTeleporting()) return;

        // Auto-reunite: following tames that fall too far behind get pulled along
        if (Cfg.AutoTeleportLostTames.Value && Time.time >= _nextLostCheck)
        {
            _nextLostCheck = Time.time + 2f;
            int i = 0;
            foreach (var c in Followers(player, 10000f).ToList())
            {
                // Followers within LostTameDistance are left alone. Only moved tames advance i, so
                // the first lost tame lands in the innermost spiral slot.
                if (Vector3.Distance(c.transform.position, player.transform.position) <= Cfg.LostTameDistance.Value) continue;
                MoveTo(c, Around(player.transform.position, i++));
            }
        }

        // Feed creatures from nearby chests
        if (!(Cfg.TamesEatFromChests.Value || Cfg.WildEatFromChests.Value)) return;
        if (Time.time < _nextFeedCheck) return;
        _nextFeedCheck = Time.time + 5f;
        FeedFromChests(player);
    }

    static void FeedFromChests(Player player)
    {
        Vector3 p = player.transform.position;
        foreach (var c in Character.GetAllCharacters().ToList())
        {
            if (c == null || c.IsPlayer() || c.IsDead()) continue;
            // The 60 m radius is measured from the player. FeedChestRange is a separate limit
            // between a chest and the creature.
            if (Vector3.Distance(p, c.transform.position) > 60f) continue;
            bool tame = c.IsTamed();
            if (tame && !Cfg.TamesEatFromChests.Value) continue;
            if (!tame && !Cfg.WildEatFromChests.Value) continue;

            var tameable = c.GetComponent<Tameable>();
            var ai = c.GetComponent<MonsterAI>();
            var nview = c.GetComponent<ZNetView>();
            // Only the owner of the creature's view feeds it, so two peers never consume food for
            // the same creature.
            if (tameable == null || ai == null || nview == null || !nview.IsValid() || !nview.IsOwner()) continue;

            // Tameable.IsHungry / MonsterAI.IsAlerted are called by name
            if (!(Util.Call(tameable, "IsHungry") is bool hungry && hungry)) continue;
            if (ai.m_consumeItems == null || ai.m_consumeItems.Count == 0) continue;

            // Wild creatures: only when not alerted
            if (!tame && (Util.Call(ai, "IsAlerted") is bool alerted && alerted)) continue;

            ContainerTracker.Prune();
            foreach (var cont in ContainerTracker.All.ToList())
            {
                if (cont == null) continue;
                if (Vector3.Distance(cont.transform.position, c.transform.position) > Cfg.FeedChestRange.Value) continue;

                var chestInv = cont.GetInventory();
                // Chests that are currently open are skipped.
                if (chestInv == null || cont.IsInUse()) continue;

                // Which of the creature's preferred foods does the chest hold?
                ItemDrop.ItemData item = null;
                ItemDrop match = null;
                // The order of m_consumeItems sets the preference. The first food the chest holds
                // wins, matched by the shared item name rather than by prefab.
                foreach (ItemDrop food in ai.m_consumeItems)
                {
                    if (food == null) continue;
                    item = chestInv.GetAllItems().FirstOrDefault(i => i.m_shared.m_name == food.m_itemData.m_shared.m_name);
                    if (item != null) { match = food; break; }
                }
                if (match == null) continue;

                ContainerTracker.ClaimOwnership(cont);   // take the ZDO so the removal persists
                // Exactly one unit is taken from the stack, whatever its size.
                chestInv.RemoveItem(item, 1);

                // Notify the AI that it consumed the item
                if (Util.GetField(ai, "m_onConsumedItem") is System.Action<ItemDrop> onConsumed)
                    onConsumed(match);

                // After one successful removal no other chest is tried, so each creature eats at
                // most one item per 5-second pass.
                break; // one item per feeding cycle
            }
        }
    }
}

[HarmonyPatch(typeof(Tameable), "Awake")]
internal static class Tameable_Awake_Commandable
{
    // Every tame may be told to follow/stay
    private static void Postfix(Tameable __instance)
    {
        // Only m_commandable is forced on; with either option off, the prefab's value stays.
        if (Cfg.TamingEnabled.Value && Cfg.AllTamesCommandable.Value)
            __instance.m_commandable = true;
    }
}

// ----- Offspring: a chance for stronger kids -----

[HarmonyPatch(typeof(Procreation), "Procreate")]
internal static class Procreation_Procreate
{
    private static void Prefix() => TamesExtra.InProcreate = true;
    /// <summary>
    /// A finalizer runs even when Procreate throws, so the flag is always cleared and later
    /// SetLevel calls are unaffected.
    /// </summary>
    private static void Finalizer() => TamesExtra.InProcreate = false;
}

[HarmonyPatch(typeof(Character), "SetLevel")]
internal static class Character_SetLevel_Offspring
{
    // During procreation the offspring may gain one level, capped by the configured maximum
    private static void Prefix(ref int level)
    {
        // Outside a Procreate call, or with taming off, SetLevel receives the value unchanged.
        if (!TamesExtra.InProcreate || !Cfg.TamingEnabled.Value) return;
        int baseLevel = level;
        // Random.Range with ints excludes the upper bound and yields 0–99, so a chance of 25
        // succeeds on 0–24, which is 25 %.
        if (UnityEngine.Random.Range(0, 100) < Cfg.OffspringStarChance.Value)
            level += 1;
        // Take base level 3. With a cap of 4, a successful roll gives 4. With a cap of 3, Min
        // brings it back to 3. With base 5 and cap 3, Max keeps 5, so the cap never lowers a level
        // below the value passed in.
        level = Mathf.Max(baseLevel, Mathf.Min(level, Cfg.OffspringMaxLevel.Value));
        // Stars are level minus one, so level 3 is logged as 2 stars.
        Plugin.LogInfo("Nachwuchs: Mutter " + (baseLevel - 1) + " Sterne -> Jungtier " + (level - 1) + " Sterne");
    }
}

// ----- Level stars for creatures: EnemyHud's star row only allows 3 (level_2 + level_3) -----
// Extra stars are cloned from level_3's star images and stacked to its right;
// unused extra stars are hidden.

[HarmonyPatch(typeof(EnemyHud), "UpdateHuds")]
internal static class EnemyHud_HighLevelStars
{
    /// <summary>
    /// Clones are named with this prefix plus an index, which lets later frames find them again
    /// with Find.
    /// </summary>
    private const string ExtraPrefix = "DranoTia_Star";
    /// <summary>
    /// Makes the star-count diagnostic print only once per session.
    /// </summary>
    static bool _logged;

    private static void Postfix(EnemyHud __instance)
    {
        // m_huds is read by reflection; if it is missing or not a dictionary, the HUD is left as
        // vanilla drew it.
        if (!(Util.GetField(__instance, "m_huds") is IDictionary huds)) return;
        foreach (var entry in huds.Values)
        {
            Character c = Util.GetField(entry, "m_character") as Character;
            if (c == null) continue;
            var l3 = Util.GetField(entry, "m_level3") as RectTransform;   // row for 3+ stars
            if (l3 == null) continue;
            // Level 1 gives 0 stars and level 6 gives 5.
            int stars = c.GetLevel() - 1;     // one star per level above 1
            // Exceptions are caught per entry, so one broken HUD does not stop the others from
            // updating.
            try { UpdateStars(l3, Util.GetField(entry, "m_level2") as RectTransform, stars); }
            catch { }
        }
    }

    /// <summary>
    /// Only level_3's direct children are handled; clones are added as its children and reused
    /// across frames.
    /// </summary>
    private static void UpdateStars(RectTransform l3, RectTransform l2, int stars)
    {
        var all = new List<RectTransform>();
        // Collects the original star images directly under level_3, excluding earlier clones.
        // These serve as the template and spacing reference.
        foreach (var g in l3.GetComponentsInChildren<Graphic>(true))
        {
            if (g.transform == l3 || g.transform.parent != l3) continue;
            if (g.name.StartsWith(ExtraPrefix)) continue;
            all.Add((RectTransform)g.transform);
        }
        // If level_3 holds no star graphics, level_2's first child is used as the single template.
        if (all.Count == 0 && l2 != null && l2.childCount > 0 && l2.GetChild(0) is RectTransform one)
            all.Add(one);

        if (!_logged && stars >= 3)
        {
            _logged = true;
            Plugin.LogInfo("Sterne: level_3 hat " + all.Count + " Stern-Bilder, zeige " + stars + " Sterne");
        }

        // Example: 5 stars gives total = 3 clones; fewer than 3 stars gives none, which hides
        // every clone.
        int total = stars >= 3 ? stars - 2 : 0;
        if (total > 0)
            l3.gameObject.SetActive(true);

        // The loop has no bound. Clones are created with contiguous indices from 0, so once i
        // reaches total, the first missing index ends it; with no template, it stops at the first
        // index needing a clone.
        for (int i = 0; ; i++)
        {
            var extra = l3.Find(ExtraPrefix + i.ToString()) as RectTransform;
            if (i >= total)
            {
                // Unneeded clones are hidden rather than destroyed, so a higher-level creature
                // later reuses them.
                if (extra != null && extra.gameObject.activeSelf)
                    extra.gameObject.SetActive(false);
                if (extra == null) break;
                continue;
            }
            if (all.Count == 0) break;
            if (extra == null)
            {
                // A new clone copies the last original star, so it inherits its image and size.
                var go = UnityEngine.Object.Instantiate(all[all.Count - 1].gameObject, l3);
                go.name = ExtraPrefix + i.ToString();
                extra = (RectTransform)go.transform;
            }

            var last = all[all.Count - 1];
            // Example: originals at x 0 and 20 give a step of (20, 0), so clone 0 sits at 40 and
            // clone 1 at 60. With a single original, its width is the step.
            Vector2 step = all.Count >= 2
                ? last.anchoredPosition - all[all.Count - 2].anchoredPosition
                : new Vector2(last.rect.width, 0f);
            extra.anchoredPosition = last.anchoredPosition + step * (i + 1);
            if (!extra.gameObject.activeSelf)
                extra.gameObject.SetActive(true);
        }
    }
}
