using System;

namespace Quavelix.Domain.Enums
{
    /// <summary>
    /// Énumération des différents types de captures d'écran disponibles dans les vues de résultats.
    /// </summary>
    [Flags]
    public enum ScreenshotType
    {
        /// <summary>
        /// All is 1 rather than the union of the other flags, so it must be tested on its own; a
        /// HasFlag check for one view never matches it.
        /// </summary>
        None = 0,
        /// <summary>
        /// Each value below is a distinct power of two, so a new view must take 256 to combine
        /// correctly.
        /// </summary>
        All = 1,
        ValeurIndicesGeneraux = 2,
        ValeurIndicesComposites = 4,
        AnalyseIndicesComposites = 8,
        AnalyseInterIndividuelle= 16,
        AnalyseIndicesGenerauxChc = 32,
        AnalyseNormativeIndicesCompositesChc = 64,
        AnalyseIpsativeIndicesCompositesChc = 128
    }
}
