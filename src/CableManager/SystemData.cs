namespace teltaVik.CableManager
{
    /// <summary>
    /// Vordefiniertes System eines Verteilers (Zeile "Kennzeichen<TAB>Beschreibung" in E_60_KabelmanagerSysteme)
    /// </summary>
    public class SystemData
    {
        public SystemData(string identifier, string description)
        {
            Identifier = identifier;
            Description = description;
        }

        public string Identifier { get; }
        public string Description { get; }

        // Anzeige in der Systemliste
        public override string ToString() => $"{Identifier} {Description}".Trim();
    }
}
