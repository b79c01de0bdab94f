/*
 * Reflection and UI helpers shared by the patches. They read and write fields and call methods by
 * name, returning null or false instead of throwing. Other helpers read grid-element data, check
 * container access, clean up prefab names, detect blocked input and format times. Because failures
 * are swallowed, callers test results with type patterns rather than catching exceptions.
 */
using System;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace DranoTia;

// ----- Helpers -----

internal static class Util
{
    public static bool InventoryDialogOpen()
    {
        var igui = InventoryGui.instance;
        if (igui == null) return false;
        try
        {
            // Each group sits in its own try, so a missing member in one does not hide a true
            // result from the other.
            if (igui.IsSkillsPanelOpen || igui.IsTextPanelOpen || igui.IsTrophisPanelOpen) return true;
        }
        catch { }
        try
        {
            if (igui.IsAchievementsPanelOpen) return true; // feature absent on some builds
        }
        catch { }
        return false;
    }

    /// <summary>
    /// Returns false when the object is null, the field does not exist, or the assignment fails.
    /// </summary>
    public static bool SetField(object obj, string name, object value)
    {
        if (obj == null) return false;
        var f = AccessTools.Field(obj.GetType(), name);
        if (f == null) return false;
        try
        {
            // Mismatched primitives are converted first: an int 5 written to a float field becomes
            // 5f instead of failing SetValue.
            object v = (value != null && f.FieldType.IsPrimitive && value.GetType() != f.FieldType)
                ? Convert.ChangeType(value, f.FieldType) : value;
            f.SetValue(obj, v);
            return true;
        }
        catch { return false; }
    }

    // Read a (possibly non-public) instance field by name; null on any error
    public static object GetField(object obj, string name)
    {
        if (obj == null) return null;
        // The field is looked up on the runtime type of the object, not on the declared type.
        var f = AccessTools.Field(obj.GetType(), name);
        if (f == null) return null;
        try { return f.GetValue(obj); }
        catch { return null; }
    }

    // Invoke a (possibly non-public) instance method by name; null on any error
    public static object Call(object obj, string name, params object[] args)
    {
        if (obj == null) return null;
        var m = AccessTools.Method(obj.GetType(), name);
        if (m == null) return null;
        // Void methods and failures both return null, so callers cannot tell them apart.
        try { return m.Invoke(obj, args); }
        catch { return null; }
    }

    // Grid position of an element: its "Position" property, otherwise the m_pos field.
    // Returns false when the position cannot be determined.
    public static bool ElementPos(object element, out Vector2i pos)
    {
        // (-1, -1) is the result left behind when no position is found.
        pos = new Vector2i(-1, -1);
        if (element == null) return false;
        var prop = AccessTools.Property(element.GetType(), "Position");
        object o = null;
        if (prop != null)
        {
            try { o = prop.GetValue(element, null); }
            catch { }
        }
        // Falls back to m_pos when the property is missing, throws, or is not a Vector2i.
        if (!(o is Vector2i)) o = GetField(element, "m_pos");
        if (o is Vector2i v) { pos = v; return true; }
        return false;
    }

    public static GameObject ElementGo(object element)
    {
        if (element is Component c) return c.gameObject;
        // Non-component elements are expected to carry their GameObject in m_go; otherwise the
        // result is null.
        return GetField(element, "m_go") as GameObject;
    }

    // Use Container.CheckAccess when available; otherwise private chests
    // are limited to their creator.
    public static bool CanAccess(Container c, long playerId)
    {
        if (c == null) return false;
        // A bool result from CheckAccess decides; a missing method or a failed call falls through
        // to the privacy field.
        if (Call(c, "CheckAccess", playerId) is bool ok) return ok;
        object privacy = GetField(c, "m_privacy");
        if (privacy != null && privacy.ToString() == "Private")
        {
            var owner = c.GetComponentInParent<Piece>();
            // A creator id of 0 counts as unknown and is allowed.
            if (owner != null && owner.GetCreator() != 0L && owner.GetCreator() != playerId) return false;
        }
        return true; // fail open when CheckAccess is absent or unreadable
    }

    // Prefab name of an instance: strip Instantiate's "(Clone)".
    // "chest_wood_public(Clone)" -> "chest_wood_public".
    public static string PrefabName(GameObject go)
    {
        if (!go) return "";
        string n = go.name;
        // Names without the suffix come back unchanged; Trim drops any space before "(Clone)".
        int i = n.IndexOf("(Clone)", StringComparison.Ordinal);
        return i < 0 ? n : n.Substring(0, i).Trim();
    }

    public static bool InputBlocked()
    {
        try
        {
            // Every check shares one try, so an exception in any of them yields false, meaning
            // input is not blocked.
            if (Chat.instance != null && Chat.instance.HasFocus()) return true;
            if (Console.IsVisible()) return true;
            if (TextInput.IsVisible()) return true;
            if (Menu.IsVisible()) return true;
            if (Minimap.IsOpen()) return true;
        }
        catch { }
        return false;
    }

    public static string FormatTime(double seconds)
    {
        // Negative values are clamped to 0, giving "0m 00s".
        if (seconds < 0) seconds = 0;
        var ts = TimeSpan.FromSeconds(seconds);
        // Examples: 3725 s gives "1h 02m" and 125 s gives "2m 05s"; seconds are dropped once an
        // hour is reached.
        if (ts.TotalHours >= 1) return (int)ts.TotalHours + "h " + ts.Minutes.ToString("D2") + "m";
        return ts.Minutes + "m " + ts.Seconds.ToString("D2") + "s";
    }
}
