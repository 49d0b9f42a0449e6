/*
 * Holds the program's fixed values in one static class: numeric thresholds, six label strings, and
 * a full name plus a three-letter abbreviation for each of fifteen subtests. These are
 * compile-time constants, so their values are copied into every assembly that uses them, and
 * changing one means rebuilding those assemblies. The two message tokens at the end are different:
 * they are read-only strings built from a new Guid when the type is initialized, so they change on
 * every run. OpenFileDialogMessage and SaveFileDialogMessage both pass SaveDialog as their token,
 * and ScreenshotMessage passes ScreenshotAction.
 */
using System;

namespace Quavelix.Domain.Tools
{
    public static class Consts
    {
        /// <summary>
        /// SeuilIndice is the only Seuil constant typed int. The ten that follow are doubles, one
        /// for each subtest that also has a name and abbreviation below.
        /// </summary>
        public const int SeuilIndice = 4;
        public const double SeuilSimilitudes = 3.7;
        public const double SeuilVocabulaire = 3.7;
        public const double SeuilComprehension = 4.2;
        public const double SeuilCubes = 3.5;
        public const double SeuilIdentificationConcepts = 4.1;
        public const double SeuilMatrices = 3.2;
        public const double SeuilMemoireChiffres = 3.2;
        public const double SeuilSequenceLettresChiffres = 3.6;
        public const double SeuilCode = 4.3;
        public const double SeuilSymboles = 3.4;

        /// <summary>
        /// Four double thresholds come first, followed by four difference thresholds, two typed int
        /// and two typed double.
        /// </summary>
        public const double TresholdIcv = 11.07;
        public const double TresholdIrp = 11.44;
        public const double TresholdImt = 11.34;
        public const double TresholdIvt = 12.56;
        public const int TresholdIagQitDiff = 11;
        public const int TresholdQitQifaDiff = 7;
        public const double TresholdQitIccDiff = 12.08;
        public const double TresholdIagIccDiff = 12.69;

        /// <summary>
        /// These labels are kept exactly as written, accents included, so any code that matches
        /// text against them must use the same characters.
        /// </summary>
        public const string ConnaissanceQuantitative = "Connaissance quantitative";
        public const string IntelligenceCritallisee = "Intelligence critallisée";
        public const string IntelligenceFluide = "Intelligence fluide";
        public const string TraitementVisuel = "Traitement visuel";
        public const string RapiditeTraitement = "Rapidité de traitement";
        public const string MemoireCourtTerme = "Mémoire à court terme";

        /// <summary>
        /// Five of the fifteen subtests (Completion images, Barrage, Information, Arithmetiques,
        /// Raisonnement verbal) have no Seuil constant above.
        /// </summary>
        public const string CodeName = "Code";
        public const string CodeAbbrev = "COD";

        public const string ComprehensionName = "Compréhension";
        public const string ComprehensionAbbrev = "COM";

        public const string CubesName = "Cubes";
        public const string CubesAbbrev = "CUB";

        public const string IdentificationConceptsName = "Identification concepts";
        public const string IdentificationConceptsAbbrev = "IDC";

        public const string MatricesName = "Matrices";
        public const string MatricesAbbrev = "MAT";

        public const string MemoireChiffresName = "Mémoire des chiffres";
        public const string MemoireChiffresAbbrev = "MCD";

        public const string SequenceLettresChiffresName = "Séquences lettres-chiffres";
        public const string SequenceLettresChiffresAbbrev = "SLC";

        public const string SimilitudesName = "Similitudes";
        public const string SimilitudesAbbrev = "SIM";

        public const string SymbolesName = "Symboles";
        public const string SymbolesAbbrev = "SYM";

        public const string VocabulaireName = "Vocabulaire";
        public const string VocabulaireAbbrev = "VOC";

        public const string CompletionImagesName = "Complétion d'images";
        public const string CompletionImagesAbbrev = "CIM";

        public const string BarrageName = "Barrage";
        public const string BarrageAbbrev = "BAR";

        public const string InformationName = "Information";
        public const string InformationAbbrev = "INF";

        public const string ArithmetiquesName = "Arithmétiques";
        public const string ArithmetiquesAbbrev = "ARI";

        public const string RaisonnementVerbalName = "Raisonnement verbal";
        public const string RaisonnementVerbalAbbrev = "RVB";

        /// <summary>
        /// Send a message to a listener in order to open the save dialog.
        /// </summary>
        public static readonly string SaveDialog = Guid.NewGuid().ToString();

        /// <summary>
        /// Send a message to the page listeners in order to get a page screenshots.
        /// </summary>
        public static readonly string ScreenshotAction = Guid.NewGuid().ToString();
    }
}
