namespace Quavelix.Domain.Exchange
{
    /// <summary>
    /// Énumération pour le choix des modèles d'export wordx.
    /// </summary>
    public enum WordExportType
    {
        /// <summary>
        /// Zero means no template has been chosen; each other value selects a separate report
        /// template.
        /// </summary>
        None = 0,
        Standard = 1,
        Chc = 2,
        Lecerf = 3
    }
}
