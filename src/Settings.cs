using System;
using System.Globalization;
using UnityEngine;

namespace DranoTia
{
    /// <summary>Ein fester Wert, der nicht in der Konfigurationsdatei steht.</summary>
    internal sealed class Fixed<T>
    {
        internal Fixed(T value) { Value = value; }
        internal T Value { get; }
    }

    /// <summary>
    /// Ein Wert, der zwischen zwei Läufen unter seinem Schlüssel in den PlayerPrefs bleibt.
    /// </summary>
    internal sealed class Stored<T>
    {
        private readonly string _key;
        private readonly T _default;

        internal Stored(string key, T defaultValue) { _key = key; _default = defaultValue; }

        internal T Value
        {
            get => PlayerPrefs.HasKey(_key) && TryParse(PlayerPrefs.GetString(_key), out T v) ? v : _default;
            set { PlayerPrefs.SetString(_key, Convert.ToString(value, CultureInfo.InvariantCulture)); PlayerPrefs.Save(); }
        }

        /// <summary>Takes an old config string while nothing is stored yet; null is ignored.</summary>
        internal void MigrateFrom(string old)
        {
            if (old == null || PlayerPrefs.HasKey(_key) || !TryParse(old, out T v)) return;
            Value = v;
        }

        private static bool TryParse(string s, out T value)
        {
            try { value = (T)Convert.ChangeType(s.Trim(), typeof(T), CultureInfo.InvariantCulture); return true; }
            catch (Exception) { value = default; return false; }
        }
    }
}
