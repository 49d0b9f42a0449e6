/*
 * Holds the values for a Word report: the user settings, creation date and title as strings, the
 * subject view model, and seven string properties naming picture files for the analysis and index
 * charts.
 */
using Quavelix.Domain.ViewModels;
using Quavelix.Data.Entities;
namespace Quavelix.Domain.Exchange
{
    public class WordModel
    {
        public UserSettings User { get; set; }
        public string DateCreation { get; set; }
        public string TitreUser { get; set; }
        public SubjectViewModel Data { get; set; }
        public string AnalyseInterIndividuellePictureFilename { get; set; }
        public string ValeurIndicesCompositesPictureFilename { get; set; }
        public string AnalyseIndicesCompositesPictureFilename { get; set; }
        public string ValeurIndicesGenerauxPictureFilename { get; set; }
        public string AnalyseIndicesGenerauxChcPictureFilename { get; set; }
        public string AnalyseNormativeIndicesCompositesChcPictureFilename { get; set; }
        public string AnalyseIpsativeIndicesCompositesChcPictureFilename { get; set; }
    }
}
