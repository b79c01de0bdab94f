namespace DranoTia
{
    /// <summary>Radar-Fenster; hier steht nur, ob es offen ist.</summary>
    internal static class Radar
    {
        internal static bool PanelOpen;
    }
}
