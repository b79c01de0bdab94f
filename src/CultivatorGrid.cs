/*
 * Lets a plant piece be sown as a grid of several plants at once, with a forward row count and a
 * sideways width. After each placement-ghost update, the ghost is mirrored onto every other grid
 * cell as mesh-only copies, an outline is drawn on the ground per cell, and a material readout is
 * built that OnGUI then draws. A prefix and postfix around UpdatePlacement save and restore the
 * piece rotation while the mouse wheel drives the grid. After a successful placement, PlaceRest
 * plants the remaining cells with the same checks. The static lists, the snapped axis _dir and
 * GridYaw are shared, so Cells gives the same positions for ghosts, lines and planting, while Tick
 * changes size and yaw from keys and wheel.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;

namespace DranoTia;

/// <summary>
/// Nach dem Aktualisieren des Bau-Geists die Raster-Geister auf die uebrigen Plaetze nachziehen.
/// </summary>
[HarmonyPatch(typeof(Player), "UpdatePlacementGhost")]
internal static class Player_UpdatePlacementGhost_Grid
{
    /// <summary>
    /// Only the local player's ghost is mirrored. The ghost comes from the player's
    /// m_placementGhost field and may be null, which UpdateGhosts treats as "no plant" and clears.
    /// </summary>
    private static void Postfix(Player __instance)
    {
        if (__instance != Player.m_localPlayer) return;
        CultivatorGrid.UpdateGhosts(__instance, Util.GetField(__instance, "m_placementGhost") as GameObject);
    }
}

/// <summary>
/// Solange das Mausrad das Raster steuert, bleibt die Drehung des Bauteils unveraendert: sie wird vorher gesichert und danach
/// zurueckgeschrieben.
/// </summary>
[HarmonyPatch(typeof(Player), "UpdatePlacement")]
internal static class Player_UpdatePlacement_GridWheel
{
    /// <summary>
    /// int.MinValue is the sentinel for "nothing saved". A rotation is saved only while the wheel
    /// controls the grid.
    /// </summary>
    private static void Prefix(Player __instance, out int __state)
    {
        __state = int.MinValue;
        if (__instance != Player.m_localPlayer || !CultivatorGrid.WheelModifierActive(__instance)) return;
        object val = Util.GetField(__instance, "m_placeRotation");
        // If the field is not an int, the sentinel stays and the postfix writes nothing back.
        if (val is int i) __state = i;
    }


    private static void Postfix(Player __instance, int __state)
    {
        // Writing the saved value back undoes any rotation step UpdatePlacement took from the
        // wheel in the same call.
        if (__state != int.MinValue) Util.SetField(__instance, "m_placeRotation", __state);
    }
}

/// <summary>
/// Nach dem Pflanzen des Originals den Rest des Rasters pflanzen - selbe Regeln: Boden, Abstand, Wasser.
/// </summary>
[HarmonyPatch(typeof(Player), "TryPlacePiece")]
internal static class Player_TryPlacePiece_Grid
{
    private static void Postfix(Player __instance, object[] __args, bool __result)
    {
        // Runs only after a successful placement by the local player. The first argument is cast
        // to Piece, and a failed cast gives null, which GridPlant rejects.
        if (!__result || __instance != Player.m_localPlayer || __args.Length == 0) return;
        CultivatorGrid.PlaceRest(__instance, __args[0] as Piece, Util.GetField(__instance, "m_placementGhost") as GameObject);
    }
}

/// <summary>Raster-Aussaat: mehrere Pflanzen auf einmal setzen, solange eine Pflanze am Zeiger liegt.</summary>
internal static class CultivatorGrid
{
    // lokale Kopien des Bau-Geists fuer die uebrigen Rasterplaetze
    private static readonly List<GameObject> _ghosts = new();
    /// <summary>
    /// Kept parallel to _ghosts by index; it remembers whether each copy is tinted, so SetRed runs
    /// only when the wanted state changes.
    /// </summary>
    private static readonly List<bool> _ghostRed = new();
    // der Plan am Boden: ein Umriss pro Platz
    private static readonly List<LineRenderer> _lines = new();
    /// <summary>
    /// Name of the ghost the copies were built for. A different name forces a rebuild and one
    /// diagnostic log entry.
    /// </summary>
    private static string _ghostFor;
    /// <summary>
    /// One material shared by every outline, created on the first NewLine call.
    /// </summary>
    private static Material _lineMat;
    private static readonly Color LineOk = new(0.35f, 1f, 0.35f, 0.9f);
    private static readonly Color LineRed = new(1f, 0.2f, 0.15f, 0.95f);
    private static readonly Color LineGrey = new(0.6f, 0.6f, 0.6f, 0.45f);

    // Materialanzeige: was das Raster braucht und was im Inventar liegt
    private static string _info;
    /// <summary>
    /// False when any resource falls short; this picks the text colour in OnGUI.
    /// </summary>
    private static bool _infoOk;
    /// <summary>
    /// Zero means the mask has not been built yet.
    /// </summary>
    private static int _spaceMask;
    private static GUIStyle _style;

    /// <summary>
    /// Extra grid rotation in degrees about the vertical axis. Tick keeps it in [0, 360) in 22.5°
    /// steps, and Axes applies it.
    /// </summary>
    internal static float GridYaw;

    private static int SpaceMask
    {
        get
        {
            if (_spaceMask == 0) _spaceMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "piece_nonsolid");
            return _spaceMask;
        }
    }

    /// <summary>
    /// Both the plant feature and the grid feature must be switched on.
    /// </summary>
    private static bool Active => Cfg.PlantsEnabled.Value && Cfg.GridEnabled.Value;

    /// <summary>Die Pflanze des Bauteils, Reben ausgenommen.</summary>
    internal static Plant GridPlant(Piece piece)
    {
        if (!piece) return null;
        var p = piece.GetComponent<Plant>();
        if (!p) return null;
        // A plant is refused if any child, including inactive ones, has a Vine component, or if
        // the piece name contains "vine" in any letter case.
        if (p.GetComponentInChildren<Vine>(true) != null || piece.name.IndexOf("vine", System.StringComparison.OrdinalIgnoreCase) >= 0) return null;
        return p;
    }

    /// <summary>Aussaat-Abstand. Nichts eingetragen: doppelter Wuchsradius, mindestens 0,5 m.</summary>
    private static float Spacing(Plant plant)
        => Cfg.GridSpacing.Value > 0f ? Cfg.GridSpacing.Value : Mathf.Max(0.5f, plant.m_growRadius * 2f);

    /// <summary>Raster-Achsen: Blickrichtung des Spielers waagerecht, auf die Weltachsen gerundet. Umgeschaltet wird erst, wenn der
    /// Blick mehr als 70° von der bisherigen Achse abweicht. Dazu kommt die eingestellte Drehung des Rasters.</summary>
    private static Vector3 _dir;
    /// <summary>
    /// _dir holds the last snapped world axis between calls, so the grid keeps its direction while
    /// the view only turns a little.
    /// </summary>
    private static void Axes(Player player, out Vector3 f, out Vector3 r)
    {
        var view = player.transform.forward;
        view.y = 0f;
        // Snaps to the dominant horizontal component; for example, a view of (0.6, 0, -0.8) gives
        // (0, 0, -1). Ties go to the z axis.
        var axis = Mathf.Abs(view.x) > Mathf.Abs(view.z)
            ? new Vector3(Mathf.Sign(view.x), 0f, 0f)
            : new Vector3(0f, 0f, Mathf.Sign(view.z));
        // On the first call _dir is zero, so it is set at once. After that it only switches once
        // the view is more than 70° away, so a diagonal view does not make the grid flip back and
        // forth.
        if (_dir == Vector3.zero || Vector3.Angle(view, _dir) > 70f) _dir = axis;
        f = _dir;
        // zusaetzliche Drehung des Rasters per Mausrad
        f = Quaternion.Euler(0f, GridYaw, 0f) * f;
        f.y = 0f;
        f.Normalize();
        // r is f turned 90° clockwise seen from above, so f = (0,0,1) gives r = (1,0,0), the
        // right-hand side.
        r = new Vector3(f.z, 0f, -f.x);
    }

    /// <summary>Alle Plaetze des Rasters; ohne withMain fehlt der Platz des Bau-Geists selbst.</summary>
    private static IEnumerable<Vector3> Cells(Player player, Vector3 origin, Plant plant, bool withMain = false)
    {
        // Width and length count as at least 1 each, even if the config holds 0 or less.
        int w = Mathf.Max(1, Cfg.GridWidth.Value), l = Mathf.Max(1, Cfg.GridLength.Value);
        // Default spacing is twice the grow radius with a floor of 0.5 m; for example, a radius of
        // 0.5 gives 1.0 m, and a radius of 0.2 gives 0.4, raised to 0.5.
        float sp = Spacing(plant);
        Axes(player, out var f, out var r);
        // The ghost sits in row 0 at column c0, and the rows extend forward along f only. With w =
        // 3, the sideways offsets are -1, 0, 1 spacings; with w = 4, c0 = 1 and they are -1, 0, 1,
        // 2, so even widths lean to the right.
        int c0 = (w - 1) / 2;
        for (int row = 0; row < l; row++)
            for (int col = 0; col < w; col++)
            {
                // Cells come in row-major order. Without withMain the ghost's own cell is dropped,
                // which shifts every later index by one; UpdateLines relies on exactly this order.
                if (row == 0 && col == c0 && !withMain) continue;
                var c = origin + f * (row * sp) + r * ((col - c0) * sp);
                // Each cell's height is reset to the terrain height there, so the origin's y only
                // matters when ZoneSystem is missing.
                if (ZoneSystem.instance != null) c.y = ZoneSystem.instance.GetGroundHeight(c);
                yield return c;
            }
    }

    /// <summary>Darf hier gepflanzt werden? Boden, Wasser, Biom, Bauverbot, Schutzstein und Abstand.</summary>
    private static bool CanPlant(Piece piece, Plant plant, Vector3 pos) => CanPlant(piece, plant, pos, out _);
    /// <summary>
    /// The checks run in the order shown, and the first one that fails sets reason and returns. The
    /// reason strings become the keys of the diagnostic counts.
    /// </summary>
    private static bool CanPlant(Piece piece, Plant plant, Vector3 pos, out string reason)
    {
        reason = null;
        var hm = Heightmap.FindHeightmap(pos);
        if (hm == null) { reason = "kein Boden"; return false; }
        if (piece.m_cultivatedGroundOnly && !hm.IsCultivated(pos)) { reason = "nicht bearbeitet"; return false; }
        if (ZoneSystem.instance != null && pos.y < ZoneSystem.instance.m_waterLevel) { reason = "Wasser"; return false; }
        if (piece.m_onlyInBiome != Heightmap.Biome.None && (Heightmap.FindBiome(pos) & piece.m_onlyInBiome) == 0) { reason = "Biom"; return false; }
        if (Location.IsInsideNoBuildLocation(pos)) { reason = "Bauverbot"; return false; }
        if (!PrivateArea.CheckAccess(pos, 0f, false, false)) { reason = "Schutzstein"; return false; }
        // Any non-trigger collider on the listed layers within the grow radius blocks the cell,
        // and its object and layer name go into the reason.
        foreach (var c in Physics.OverlapSphere(pos, plant.m_growRadius, SpaceMask, QueryTriggerInteraction.Ignore))
            if (c != null) { reason = "blockiert durch " + c.gameObject.name + " (" + LayerMask.LayerToName(c.gameObject.layer) + ")"; return false; }
        return true;
    }

    /// <summary>Warum Plaetze nicht frei sind, einmal ins Log.</summary>
    private static void LogDiagnose(Player player, Piece piece, Plant plant, Vector3 origin)
    {
        // Counts only the extra cells, because Cells is called without the main cell.
        int free = 0, total = 0;
        var why = new Dictionary<string, int>();
        foreach (var pos in Cells(player, origin, plant))
        {
            total++;
            if (CanPlant(piece, plant, pos, out var reason)) free++;
            else why[reason] = why.TryGetValue(reason, out var n) ? n + 1 : 1;
        }
        var txt = new System.Text.StringBuilder();
        // The result looks like " | Wasser x3 | nicht bearbeitet x2", one entry per distinct
        // reason.
        foreach (var kv in why) txt.Append(" | ").Append(kv.Key).Append(" x").Append(kv.Value);
        Plugin.LogInfo("Raster " + piece.name + ": Wuchsradius " + plant.m_growRadius.ToString("0.##") +
                       " m, Abstand " + Spacing(plant).ToString("0.##") + " m, frei " + free + "/" + total + txt);
    }

    /// <summary>Wie viele Saetze Material fuer die Pflanze im Inventar liegen.</summary>
    private static int AvailableSets(Player player, Piece piece)
    {
        var inv = player.GetInventory();
        if (inv == null) return 0;
        // The number of sets is the minimum over resources of held count divided by amount, using
        // integer division. For example, needs of 2 and 2 with 5 and 9 held give min(2, 4) = 2.
        int sets = int.MaxValue;
        foreach (var res in piece.m_resources)
        {
            if (res == null || !res.m_resItem || res.m_amount <= 0) continue;
            sets = Mathf.Min(sets, inv.CountItems(res.m_resItem.m_itemData.m_shared.m_name) / res.m_amount);
        }
        // If no resource entry counts, no resource limits planting, and 9999 stands in for
        // unlimited.
        return sets == int.MaxValue ? 9999 : sets;
    }

    /// <summary>Freibau: keine Baukosten oder der globale Freibau-Schluessel des Bauteils ist gesetzt.</summary>
    private static bool FreeBuild(Player player, Piece piece)
        => player.PlacementCostDisabled || (ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(piece.FreeBuildKey()));

    /// <summary>Liegt Material fuer count Saetze im Inventar?</summary>
    private static bool HaveMaterial(Player player, Piece piece, int count)
    {
        var inv = player.GetInventory();
        if (inv == null) return false;
        foreach (var res in piece.m_resources)
        {
            if (res == null || !res.m_resItem || res.m_amount <= 0) continue;
            // Each resource must cover count sets; for example, an amount of 1 with count 3 needs
            // 3 items held.
            if (inv.CountItems(res.m_resItem.m_itemData.m_shared.m_name) < res.m_amount * count) return false;
        }
        return true;
    }

    /// <summary>Sichtbare Kopie des Bau-Geists: nur Meshes und Materialien, ohne Logik und ohne Schatten.</summary>
    private static GameObject MakeVisualCopy(GameObject ghost)
    {
        // The copy carries only mesh filters and renderers, so none of the ghost's components come
        // with it.
        var root = new GameObject("GalrerenGridGhost");
        int layer = ghost.layer;
        root.layer = layer;
        var src = ghost.transform;
        // bei einer LODGroup nur die Renderer der ersten Stufe kopieren
        HashSet<Renderer> keep = null;
        // Only the first LODGroup found is considered.
        var lod = ghost.GetComponentInChildren<LODGroup>();
        if (lod != null)
        {
            var lods = lod.GetLODs();
            if (lods.Length > 0) keep = new HashSet<Renderer>(lods[0].renderers);
        }
        foreach (var r in ghost.GetComponentsInChildren<Renderer>())
        {
            if (r == null || !r.enabled || !r.gameObject.activeInHierarchy) continue;
            // Renderers under that LODGroup but outside LOD 0 are skipped. Renderers under another
            // LODGroup, or under none, are kept.
            if (keep != null && r.GetComponentInParent<LODGroup>() == lod && !keep.Contains(r)) continue;
            Mesh mesh = null;
            if (r is MeshRenderer) mesh = r.GetComponent<MeshFilter>()?.sharedMesh;
            else if (r is SkinnedMeshRenderer skin) mesh = skin.sharedMesh;
            if (mesh == null) continue;
            var go = new GameObject("r") { layer = layer };
            go.transform.SetParent(root.transform, false);
            // Position and rotation are stored relative to the ghost root. Because the root later
            // gets the ghost's world scale, the scaled local offsets land at the same world spots.
            go.transform.localPosition = src.InverseTransformPoint(r.transform.position);
            go.transform.localRotation = Quaternion.Inverse(src.rotation) * r.transform.rotation;
            var gs = src.lossyScale;
            var rendererScale = r.transform.lossyScale;
            // Each renderer's world scale is divided by the ghost's world scale, axis by axis. A
            // zero axis is not divided, which avoids infinity.
            go.transform.localScale = new Vector3(gs.x != 0 ? rendererScale.x / gs.x : rendererScale.x, gs.y != 0 ? rendererScale.y / gs.y : rendererScale.y, gs.z != 0 ? rendererScale.z / gs.z : rendererScale.z);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterials = r.sharedMaterials;
            mr.shadowCastingMode = ShadowCastingMode.Off;
        }
        // The root scale is set only after the children, so their local values stay relative to a
        // unit root while they are placed.
        root.transform.localScale = src.lossyScale;
        return root;
    }

    /// <summary>
    /// Destroys all copies and resets _ghostFor, so the next update rebuilds them and logs once
    /// more. It also clears the outlines and the readout.
    /// </summary>
    internal static void Clear()
    {
        foreach (var g in _ghosts) if (g) Object.Destroy(g);
        _ghosts.Clear();
        _ghostRed.Clear();
        _ghostFor = null;
        ClearLines();
        _info = null;
    }

    /// <summary>Geister auf die Rasterplaetze setzen, Linien und Materialanzeige aktualisieren.</summary>
    internal static void UpdateGhosts(Player player, GameObject ghost)
    {
        var piece = ghost ? ghost.GetComponent<Piece>() : null;
        var plant = GridPlant(piece);
        // A product of 1 or less means only the main plant, so there is nothing to mirror.
        if (!Active || plant == null || !ghost.activeSelf || Cfg.GridWidth.Value * Cfg.GridLength.Value <= 1)
        {
            if (_ghosts.Count > 0) Clear();
            return;
        }
        // These are the cells without the main one, so index i matches _ghosts[i].
        var cells = new List<Vector3>(Cells(player, ghost.transform.position, plant));
        // bei einem neuen Bauteil einmal ins Log schreiben, warum Plaetze blockiert sind
        if (_ghostFor != ghost.name) { try { LogDiagnose(player, piece, plant, ghost.transform.position); } catch { } }
        // Copies are rebuilt when the piece changes or the grid size changes the cell count.
        if (_ghostFor != ghost.name || _ghosts.Count != cells.Count) Clear();
        while (_ghosts.Count < cells.Count) { _ghosts.Add(MakeVisualCopy(ghost)); _ghostRed.Add(false); }
        _ghostFor = ghost.name;

        bool free = FreeBuild(player, piece);
        // sets includes the set the main plant will use.
        int sets = free ? int.MaxValue : AvailableSets(player, piece);
        // state: 0 frei, 1 zu wenig Material, 2 nicht erlaubt
        var state = new List<int>(cells.Count);
        int ok = 0;
        for (int i = 0; i < cells.Count; i++)
        {
            var copy = _ghosts[i];
            bool allowed = CanPlant(piece, plant, cells[i]);
            // ok counts the allowed cells before this one, and the main plant takes one set, so
            // this cell is plant number ok + 2. With sets = 3, the first allowed cell needs 2 and
            // the second needs 3, but the third needs 4 and is short.
            bool haveStuff = allowed && (free || sets >= ok + 2);
            if (allowed) ok++;
            // One state per extra cell, in Cells order; UpdateLines reads them back in that same
            // order.
            state.Add(!allowed ? 2 : !haveStuff ? 1 : 0);
            if (!copy) continue;
            // Cells where planting is not allowed hide their copy. A red tint shows only while
            // GridSeedInfo is on.
            copy.SetActive(allowed);
            if (!allowed) continue;
            copy.transform.SetPositionAndRotation(cells[i], ghost.transform.rotation);
            bool wantRed = !haveStuff && Cfg.GridSeedInfo.Value;
            if (_ghostRed[i] != wantRed) { SetRed(copy, wantRed); _ghostRed[i] = wantRed; }
        }
        // The main cell is fine when at least its own set is available.
        UpdateLines(player, ghost.transform.position, plant, state, free || sets >= 1);
        // ok + 1 adds the main plant to the allowed extra cells.
        UpdateInfo(piece, free, ok + 1);
    }

    /// <summary>Geist rot einfaerben oder die Farbe zuruecksetzen.</summary>
    private static void SetRed(GameObject g, bool red)
    {
        // Red overrides both colour and emission; turning it off resets the same two properties.
        if (MaterialMan.instance == null) return;
        if (red)
        {
            MaterialMan.instance.SetValue(g, ShaderProps._Color, Color.red);
            MaterialMan.instance.SetValue(g, ShaderProps._EmissionColor, Color.red * 0.7f);
        }
        else
        {
            MaterialMan.instance.ResetValue(g, ShaderProps._Color);
            MaterialMan.instance.ResetValue(g, ShaderProps._EmissionColor);
        }
    }

    /// <summary>
    /// Destroys the outline objects, not just their renderers.
    /// </summary>
    private static void ClearLines()
    {
        foreach (var l in _lines) if (l) Object.Destroy(l.gameObject);
        _lines.Clear();
    }

    private static LineRenderer NewLine()
    {
        // The shaders are tried in order, and the first one found is used for the shared line
        // material.
        if (_lineMat == null)
        {
            var sh = Shader.Find("Sprites/Default");
            if (sh == null) sh = Shader.Find("Legacy Shaders/Particles/Alpha Blended");
            if (sh == null) sh = Shader.Find("Unlit/Color");
            _lineMat = new Material(sh);
        }
        var go = new GameObject("GalrerenGridLine");
        var lr = go.AddComponent<LineRenderer>();
        lr.sharedMaterial = _lineMat;
        lr.useWorldSpace = true;
        // Looping closes each outline from its last point back to the first.
        lr.loop = true;
        lr.widthMultiplier = 0.04f;
        lr.numCornerVertices = 0;
        lr.shadowCastingMode = ShadowCastingMode.Off;
        lr.receiveShadows = false;
        return lr;
    }

    /// <summary>Plan am Boden: ein Umriss pro Platz, gruen wo frei, rot wo Material fehlt, grau wo nicht erlaubt.</summary>
    private static void UpdateLines(Player player, Vector3 origin, Plant plant, List<int> state, bool mainOk)
    {
        // With outlines switched off, any existing ones are removed and nothing is drawn.
        if (!Cfg.GridLines.Value) { if (_lines.Count > 0) ClearLines(); return; }
        // The main cell is included here, so the count is one more than state.Count while the grid
        // size is unchanged.
        var cells = new List<Vector3>(Cells(player, origin, plant, withMain: true));
        while (_lines.Count < cells.Count) _lines.Add(NewLine());
        // Extra outlines from a larger earlier grid are destroyed from the end.
        while (_lines.Count > cells.Count)
        {
            var l = _lines[_lines.Count - 1];
            if (l) Object.Destroy(l.gameObject);
            _lines.RemoveAt(_lines.Count - 1);
        }
        // Each square is 92% of the spacing wide; at 1 m spacing, the squares are 0.92 m with a
        // 0.08 m gap between neighbours.
        float half = Spacing(plant) * 0.5f * 0.92f;
        Axes(player, out var f, out var r);
        // der Platz des Bau-Geists hat keinen Eintrag in state
        int cmid = (Mathf.Max(1, Cfg.GridWidth.Value) - 1) / 2;
        var points = new Vector3[16];
        int idx = 0;
        for (int n = 0; n < cells.Count; n++)
        {
            // idx walks state separately, skipping the main cell. If state has no entry left for a
            // cell, that cell is shown grey.
            int st = (n == cmid) ? (mainOk ? 0 : 1) : (idx < state.Count ? state[idx++] : 2);
            var lr = _lines[n];
            if (!lr) continue;
            Color col = st == 0 ? LineOk : (st == 1 ? LineRed : LineGrey);
            lr.startColor = col;
            lr.endColor = col;
            var c = cells[n];
            var c0 = c - f * half - r * half;
            var c1 = c - f * half + r * half;
            var c2 = c + f * half + r * half;
            var c3 = c + f * half - r * half;
            var corners = new[] { c0, c1, c2, c3 };
            // Each edge is sampled at 0, 0.25, 0.5 and 0.75 of its length, giving 16 points. Each
            // point is lifted to the ground plus 0.06 m, so the outline follows the terrain, and
            // the loop closes the last edge.
            for (int ci = 0; ci < 4; ci++)
                for (int k = 0; k < 4; k++)
                {
                    var a = corners[ci];
                    var b = corners[(ci + 1) % 4];
                    var p = Vector3.Lerp(a, b, k / 4f);
                    if (ZoneSystem.instance != null) p.y = ZoneSystem.instance.GetGroundHeight(p);
                    p.y += 0.06f;
                    points[ci * 4 + k] = p;
                }
            lr.positionCount = points.Length;
            lr.SetPositions(points);
        }
    }

    private static void UpdateInfo(Piece piece, bool free, int plants)
    {
        // Cleared first, so free building or a disabled readout hides the text.
        _info = null;
        if (!Cfg.GridSeedInfo.Value || free) return;
        var inv = Player.m_localPlayer != null ? Player.m_localPlayer.GetInventory() : null;
        if (inv == null) return;
        var sb = new System.Text.StringBuilder();
        _infoOk = true;
        foreach (var res in piece.m_resources)
        {
            if (res == null || !res.m_resItem || res.m_amount <= 0) continue;
            string item = res.m_resItem.m_itemData.m_shared.m_name;
            // The need covers every allowed plant; with amount 1 and 6 plants, 6 items are needed.
            int have = inv.CountItems(item), need = res.m_amount * plants;
            if (have < need) _infoOk = false;
            if (sb.Length > 0) sb.Append("   ");
            string nm = Localization.instance != null ? Localization.instance.Localize(item) : item;
            sb.Append(nm).Append(": ").Append(have).Append(" / ").Append(need);
        }
        // A piece with no counted resources shows no readout.
        if (sb.Length == 0) return;
        if (!_infoOk) sb.Append(L.T("  – zu wenig!", "  – not enough!"));
        _info = sb.ToString();
    }

    internal static void OnGUI()
    {
        // The readout is drawn only while grid copies exist and the local player is in place mode.
        if (_info == null || _ghosts.Count == 0 || Player.m_localPlayer == null || !Player.m_localPlayer.InPlaceMode()) return;
        if (_style == null)
            _style = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, fontStyle = FontStyle.Bold };
        // The font follows screen height; 1080 pixels gives size 27.
        _style.fontSize = Mathf.RoundToInt(Screen.height / 40f);
        // A full-width band starting at 70% of the screen height, 5% of the height tall.
        var rect = new Rect(0, Screen.height * 0.7f, Screen.width, Screen.height * 0.05f);
        _style.normal.textColor = Color.black;
        // A black copy offset by 2 pixels is drawn first as a drop shadow under the coloured text.
        GUI.Label(new Rect(rect.x + 2, rect.y + 2, rect.width, rect.height), _info, _style);
        _style.normal.textColor = _infoOk ? new Color(0.6f, 1f, 0.6f) : new Color(1f, 0.4f, 0.35f);
        GUI.Label(rect, _info, _style);
    }

    /// <summary>Die uebrigen Rasterplaetze pflanzen, nachdem das Original gesetzt wurde. Fehlt Material, wird abgebrochen und gemeldet.</summary>
    internal static void PlaceRest(Player player, Piece piece, GameObject ghost)
    {
        var plant = GridPlant(piece);
        // Uses the same guards as UpdateGhosts, so planting only happens when ghosts were shown.
        if (!Active || plant == null || !ghost || Cfg.GridWidth.Value * Cfg.GridLength.Value <= 1) return;
        bool free = FreeBuild(player, piece);
        var origin = ghost.transform.position;
        var rot = ghost.transform.rotation;
        bool shortOfMaterial = false;
        foreach (var pos in Cells(player, origin, plant))
        {
            if (!CanPlant(piece, plant, pos)) continue;
            // The main plant's set is already taken, so each extra plant needs one full set in the
            // inventory. Once it stops, it places nothing further, even on cells that come later.
            if (!free && !HaveMaterial(player, piece, 1)) { shortOfMaterial = true; break; }
            // For pieces with random build rotation, each plant gets one of 16 yaws in 22.5°
            // steps; otherwise all plants use the ghost's rotation.
            var placeRot = piece.m_randomInitBuildRotation ? Quaternion.Euler(0f, Random.Range(0, 16) * 22.5f, 0f) : rot;
            player.PlacePiece(piece, pos, placeRot, false, false);
            // One set is consumed for each extra plant, matching the single-set check above.
            if (!free) player.ConsumeResources(piece.m_resources, 0, -1, 1);
        }
        // The player is told only once per placement, however many cells were skipped.
        if (shortOfMaterial)
            player.Message(MessageHud.MessageType.TopLeft, L.T("Raster: nicht genug Material für alle Pflanzen", "Grid: not enough material for all plants"));
    }

    /// <summary>Tasten und Mausrad: Rastergroesse aendern oder das Raster drehen.</summary>
    internal static void Tick()
    {
        var player = Player.m_localPlayer;
        var ghost = player ? Util.GetField(player, "m_placementGhost") as GameObject : null;
        // Leaving place mode, or having no active ghost, removes all copies.
        if (!player || !player.InPlaceMode() || !ghost || !ghost.activeSelf)
        {
            if (_ghosts.Count > 0) Clear();
            return;
        }
        // Size and yaw stay unchanged for pieces that are not grid plants, and while input is
        // blocked.
        if (!Active || GridPlant(ghost.GetComponent<Piece>()) == null || Util.InputBlocked()) return;
        int w = Cfg.GridWidth.Value, l = Cfg.GridLength.Value;
        if (Cfg.GridWiderKey.Value.IsDown()) w++;
        if (Cfg.GridNarrowerKey.Value.IsDown()) w--;
        if (Cfg.GridLongerKey.Value.IsDown()) l++;
        if (Cfg.GridShorterKey.Value.IsDown()) l--;
        float wheel = ZInput.GetMouseScrollWheel();
        if (wheel != 0f)
        {
            // Only the scroll direction counts, not how far the wheel moved.
            int dir = wheel > 0 ? 1 : -1;
            if (WheelHeld(Cfg.GridWheelWidthKey.Value)) w += dir;
            else if (WheelHeld(Cfg.GridWheelLengthKey.Value)) l += dir;
            else if (w * l > 1) GridYaw = Mathf.Repeat(GridYaw + dir * 22.5f, 360f);
        }
        // Both sizes are clamped to 1 to 10, so a grid can hold at most 100 cells.
        w = Mathf.Clamp(w, 1, 10);
        l = Mathf.Clamp(l, 1, 10);
        // Without a change, no config write happens and no message is shown.
        if (w == Cfg.GridWidth.Value && l == Cfg.GridLength.Value) return;
        Cfg.GridWidth.Value = w;
        Cfg.GridLength.Value = l;
        player.Message(MessageHud.MessageType.TopLeft, L.T("Raster: ", "Grid: ") + w + L.T(" breit × ", " wide × ") + l + L.T(" lang", " long"));
    }

    /// <summary>
    /// KeyCode.None never counts as held, so an unset modifier key is ignored.
    /// </summary>
    private static bool WheelHeld(KeyCode k) => k != KeyCode.None && Input.GetKey(k);

    /// <summary>Steuert das Mausrad gerade das Raster? Dann dreht es das Bauteil nicht.</summary>
    internal static bool WheelModifierActive(Player player)
    {
        if (!Active || player == null) return false;
        var ghost = Util.GetField(player, "m_placementGhost") as GameObject;
        if (!ghost || GridPlant(ghost.GetComponent<Piece>()) == null) return false;
        // Also true whenever the grid has more than one cell, because then the unmodified wheel
        // turns the grid, and the UpdatePlacement patch keeps the piece rotation fixed.
        return WheelHeld(Cfg.GridWheelWidthKey.Value) || WheelHeld(Cfg.GridWheelLengthKey.Value) || Cfg.GridWidth.Value * Cfg.GridLength.Value > 1;
    }
}
