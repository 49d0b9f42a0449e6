using System;
using System.Collections.Generic;
using System.IO;
using Quavelix.Data.Entities;
using Quavelix.Domain.Enums;
using Quavelix.Domain.Properties;
using Quavelix.Domain.Tools;
using Quavelix.Domain.ViewModels;
using Novacode;
using System.Text.RegularExpressions;

namespace Quavelix.Domain.Exchange
{
    /// <summary>
    /// Classe permettant d'exporter les données dans un document Word
    /// </summary>
    public class WordExportManager
    {
        #region Procedures

        private string GetSecuredStringValue(string value)
        {
            if(value == null)
            {
                return string.Empty;
            }

            return value;
        }

        private string GetSecuredStringValue(DateTime? value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            return value.Value.ToShortDateString();
        }

        #endregion

        #region Privates

        /// <summary>
        /// The template is an embedded resource; any existing file at the destination is deleted
        /// and replaced, so the report is always written over a clean template.
        /// </summary>
        private void CopyTemplate(string filename, WordExportType exportType)
        {
            MemoryStream fileStreamSource;

            switch (exportType)
            {
                case WordExportType.Chc:
                    fileStreamSource = new MemoryStream(Resources.SubjectChcTemplate);
                    break;
                case WordExportType.Lecerf:
                    fileStreamSource = new MemoryStream(Resources.LecerfTemplate);
                    break;
                default:
                    fileStreamSource = new MemoryStream(Resources.SubjectTemplate);
                    break;
            }

            // copie vers fichier réel
            string filenameDest = filename;

            File.Delete(filenameDest);

            // CreateNew is safe here only because the file was just deleted; if deletion fails the
            // exception stops the export first.
            using (FileStream fileStreamDest = new FileStream(filenameDest, FileMode.CreateNew, FileAccess.Write))
            {
                fileStreamSource.WriteTo(fileStreamDest);
            }
        }

        /// <summary>
        /// The image is inserted at the start of every paragraph containing the tag, and the tag
        /// replaced with a space; a tag split across formatting runs may not match paragraph.Text.
        /// </summary>
        private void ReplacePicture(DocX document, string pictureTagName, string pictureFilename, bool resize)
        {
            // import de l'image dans le docx
            Image image = document.AddImage(pictureFilename);

            // Create a picture (A custom view of an Image).
            Picture picture = image.CreatePicture();

            if (resize)
            {
                // Only width is set, so the height is left as DocX computed it for the image.
                picture.Width = 1500;
            }

            // replacement de l'occurence de balise par l'image
            foreach (Paragraph paragraph in document.Paragraphs)
            {
                if (paragraph.Text.Contains(pictureTagName))
                {
                    paragraph.InsertPicture(picture, 0);
                    paragraph.ReplaceText(pictureTagName, " ");
                }
            }
        }

        /// <summary>
        /// Every key is a literal placeholder in the templates; renaming one here requires the same
        /// change in the embedded template, or it is left unreplaced in the report.
        /// </summary>
        private Dictionary<string, string> GetReplacementDictionary(WordExportType exportType, WordModel model)
        {
            Dictionary<string, string> replacementDictionary = new Dictionary<string, string>();
            
            // infos "utilisateur quaveLix"
            replacementDictionary.Add("%%DATE_CREATION%%", model.DateCreation);
            replacementDictionary.Add("%%TITRE_PSY%%", model.TitreUser);
            replacementDictionary.Add("%%NOM_PSY%%", model.User.Nom);
            replacementDictionary.Add("%%PRENOM_PSY%%", model.User.Prenom);
            replacementDictionary.Add("%%NUMERO_ADELI%%", model.User.NumeroAdeli);
            replacementDictionary.Add("%%ADRESSE%%", model.User.Adresse);
            replacementDictionary.Add("%%TELEPHONE%%", model.User.Telephone);

            // infos "sujet"
            replacementDictionary.Add("%%NOM_SUJET%%", model.Data.Model.Nom);
            replacementDictionary.Add("%%PRENOM_SUJET%%", model.Data.Model.Prenom);
            replacementDictionary.Add("%%CLASSE%%", model.Data.Model.Classe);
            replacementDictionary.Add("%%DATE_NAISSANCE%%", GetSecuredStringValue(model.Data.Model.DateNaissance));
            replacementDictionary.Add("%%ECOLE%%", model.Data.Model.Ecole);
            replacementDictionary.Add("%%DATE_PASSATION%%", GetSecuredStringValue(model.Data.Model.DatePassation));
            replacementDictionary.Add("%%REMARQUES_SUIVI_DOSSIER%%", model.Data.Model.RemarquesSuiviDossier);
            replacementDictionary.Add("%%REMARQUES_ANALYSE%%", model.Data.Model.RemarquesAnalyse);

            // notes ReplacementDictionary
            replacementDictionary.Add("%%NOTE_ARITHMETIQUES%%", ExchangeExtension.GetSecuredStringValue(model.Data.Model.NoteArithmetiques));
            replacementDictionary.Add("%%NOTE_BARRAGE%%", ExchangeExtension.GetSecuredStringValue(model.Data.Model.NoteBarrage));
            replacementDictionary.Add("%%NOTE_CODE%%", ExchangeExtension.GetSecuredStringValue(model.Data.Model.NoteCode));
            replacementDictionary.Add("%%NOTE_COMPLETIONIMAGES%%", ExchangeExtension.GetSecuredStringValue(model.Data.Model.NoteCompletionImages));
            replacementDictionary.Add("%%NOTE_COMPREHENSION%%", ExchangeExtension.GetSecuredStringValue(model.Data.Model.NoteComprehension));
            replacementDictionary.Add("%%NOTE_CUBES%%", ExchangeExtension.GetSecuredStringValue(model.Data.Model.NoteCubes));
            replacementDictionary.Add("%%NOTE_IDENTIFICATIONCONCEPTS%%", ExchangeExtension.GetSecuredStringValue(model.Data.Model.NoteIdentificationConcepts));
            replacementDictionary.Add("%%NOTE_INFORMATION%%", ExchangeExtension.GetSecuredStringValue(model.Data.Model.NoteInformation));
            replacementDictionary.Add("%%NOTE_MATRICES%%", ExchangeExtension.GetSecuredStringValue(model.Data.Model.NoteMatrices));
            replacementDictionary.Add("%%NOTE_MEMOIRECHIFFRES%%", ExchangeExtension.GetSecuredStringValue(model.Data.Model.NoteMemoireChiffres));
            replacementDictionary.Add("%%NOTE_RAISONNEMENTVERBAL%%", ExchangeExtension.GetSecuredStringValue(model.Data.Model.NoteRaisonnementVerbal));
            replacementDictionary.Add("%%NOTE_SEQUENCELETTRESCHIFFRES%%", ExchangeExtension.GetSecuredStringValue(model.Data.Model.NoteSequenceLettresChiffres));
            replacementDictionary.Add("%%NOTE_SIMILITUDES%%", ExchangeExtension.GetSecuredStringValue(model.Data.Model.NoteSimilitudes));
            replacementDictionary.Add("%%NOTE_SYMBOLES%%", ExchangeExtension.GetSecuredStringValue(model.Data.Model.NoteSymboles));
            replacementDictionary.Add("%%NOTE_VOCABULAIRE%%", ExchangeExtension.GetSecuredStringValue(model.Data.Model.NoteVocabulaire));

            // This is true only for Lecerf; the first comparison adds nothing.
            if (exportType != WordExportType.Chc && exportType == WordExportType.Lecerf )
            {
                AddLecerfItemsToReplacementDictionary(model, replacementDictionary);
            }

            return replacementDictionary;
        }

        /// <summary>
        /// Add all specific item for Lecerf to replacement dictionary. Be warned : computation are hardcoded and need to be assure in tests too !
        /// </summary>
        /// <param name="model">Datas</param>
        /// <param name="replacementDictionary">Replacement dictionary to feed</param>
        private void AddLecerfItemsToReplacementDictionary(WordModel model, Dictionary<string, string> replacementDictionary)
        {
            // indices standards
            replacementDictionary.Add("%%VALEUR_QIT%%", ExchangeExtension.GetSecuredStringValue(model.Data.Qit));
            replacementDictionary.Add("%%VALEUR_IAG%%", ExchangeExtension.GetSecuredStringValue(model.Data.Iag));
            replacementDictionary.Add("%%VALEUR_ICC%%", ExchangeExtension.GetSecuredStringValue(model.Data.Icc));
            replacementDictionary.Add("%%VALEUR_QIFA%%", ExchangeExtension.GetSecuredStringValue(model.Data.Qifa));

            replacementDictionary.Add("%%ENCADREMENT_QIT%%", model.Data.Qit.Range);
            replacementDictionary.Add("%%ENCADREMENT_IAG%%", model.Data.Iag.Range);
            replacementDictionary.Add("%%ENCADREMENT_ICC%%", model.Data.Icc.Range);
            replacementDictionary.Add("%%ENCADREMENT_QIFA%%", model.Data.Qifa.Range);

            replacementDictionary.Add("%%RANG_QIT%%", model.Data.Qit.RangPercentile);
            replacementDictionary.Add("%%RANG_IAG%%", model.Data.Iag.RangPercentile);
            replacementDictionary.Add("%%RANG_ICC%%", model.Data.Icc.RangPercentile);
            replacementDictionary.Add("%%RANG_QIFA%%", model.Data.Qifa.RangPercentile);

            // indices composites
            replacementDictionary.Add("%%VALEUR_ICV%%", ExchangeExtension.GetSecuredStringValue(model.Data.Icv));
            replacementDictionary.Add("%%VALEUR_IRP%%", ExchangeExtension.GetSecuredStringValue(model.Data.Irp));
            replacementDictionary.Add("%%VALEUR_IMT%%", ExchangeExtension.GetSecuredStringValue(model.Data.Imt));
            replacementDictionary.Add("%%VALEUR_IVT%%", ExchangeExtension.GetSecuredStringValue(model.Data.Ivt));

            // avec l'inclusion du Symbole dans le calcul de l'Ivt
            // Ecart a la moyenne des echelles standardisées: moyenne = somme des (valeurs de l indice composite + valeur du symbole) / ( (nombre d'indices composites + 1)
            double moyenneIndicesCompositesStandard = GetRoundedDouble(model.Data.GetMoyenneIndicesStandard());
            replacementDictionary.Add("%%MOYENNE_INDICES_STD%%", moyenneIndicesCompositesStandard.ToString());

            // Ecart à la moyenne: Valeur de l indice (x) – Moyenne de l'échelle standardisée
            replacementDictionary.Add("%%ECART_ICV%%", GetRoundedDouble(model.Data.Icv.Value - moyenneIndicesCompositesStandard).ToString());
            replacementDictionary.Add("%%ECART_IRP%%", GetRoundedDouble(model.Data.Irp.Value - moyenneIndicesCompositesStandard).ToString());
            replacementDictionary.Add("%%ECART_IMT%%", GetRoundedDouble(model.Data.Imt.Value - moyenneIndicesCompositesStandard).ToString());
            replacementDictionary.Add("%%ECART_IVT%%", GetRoundedDouble(model.Data.Ivt.Value - moyenneIndicesCompositesStandard).ToString());

            // Significativité de l'écart
            replacementDictionary.Add("%%SIGNIF_ICV%%", GetBoolString(model.Data.Icv.IsDivergent));
            replacementDictionary.Add("%%SIGNIF_IRP%%", GetBoolString(model.Data.Irp.IsDivergent));
            replacementDictionary.Add("%%SIGNIF_IMT%%", GetBoolString(model.Data.Imt.IsDivergent));
            replacementDictionary.Add("%%SIGNIF_IVT%%", GetBoolString(model.Data.Ivt.IsDivergent));

            // Homogeneité
            replacementDictionary.Add("%%QIT_HETEROGENE%%", GetHeterogeneString(model.Data.Qit));
            replacementDictionary.Add("%%ICV_HETEROGENE%%", GetHeterogeneString(model.Data.Icv));
            replacementDictionary.Add("%%IRP_HETEROGENE%%", GetHeterogeneString(model.Data.Irp));
            replacementDictionary.Add("%%IAG_HETEROGENE%%", GetHeterogeneString(model.Data.Iag));
            replacementDictionary.Add("%%IMT_HETEROGENE%%", GetHeterogeneString(model.Data.Imt));
            replacementDictionary.Add("%%IVT_HETEROGENE%%", GetHeterogeneString(model.Data.Ivt));
            replacementDictionary.Add("%%ICC_HETEROGENE%%", GetHeterogeneString(model.Data.Icc));

            // Comparaisons d'indices
            replacementDictionary.Add("%%DIFF_QITIAG%%", model.Data.IagQitDiff.Difference.ToString());
            replacementDictionary.Add("%%DIFF_QITICC%%", model.Data.QitIccDiff.Difference.ToString());
            replacementDictionary.Add("%%DIFF_IAGICC%%", model.Data.IagIccDiff.Difference.ToString());

            replacementDictionary.Add("%%DIFF_QITIAG_SIGNIF%%", GetBoolString(model.Data.IagQitDiff.IsSignificant));
            replacementDictionary.Add("%%DIFF_QITICC_SIGNIF%%", GetBoolString(model.Data.QitIccDiff.IsSignificant));
            replacementDictionary.Add("%%DIFF_IAGICC_SIGNIF%%", GetBoolString(model.Data.IagIccDiff.IsSignificant));

            // notes standards
            double moyenne = GetRoundedDouble(model.Data.GetMoyenne10SubtestsNotes());
            replacementDictionary.Add("%%MOYENNE_NOTES%%", moyenne.ToString());
            // Difference to the subtest average, e.g. a note of 12 with an average of 10.4 gives
            // 1.6.
            replacementDictionary.Add("%%DIFF_MOY_SIM%%", GetRoundedDouble(model.Data.Model.NoteSimilitudes.Value.Value - moyenne).ToString());
            replacementDictionary.Add("%%DIFF_MOY_VOC%%", GetRoundedDouble(model.Data.Model.NoteVocabulaire.Value.Value - moyenne).ToString());
            replacementDictionary.Add("%%DIFF_MOY_COM%%", GetRoundedDouble(model.Data.Model.NoteComprehension.Value.Value - moyenne).ToString());
            replacementDictionary.Add("%%DIFF_MOY_CUB%%", GetRoundedDouble(model.Data.Model.NoteCubes.Value.Value - moyenne).ToString());
            replacementDictionary.Add("%%DIFF_MOY_IDCON%%", GetRoundedDouble(model.Data.Model.NoteIdentificationConcepts.Value.Value - moyenne).ToString());
            replacementDictionary.Add("%%DIFF_MOY_MAT%%", GetRoundedDouble(model.Data.Model.NoteMatrices.Value.Value - moyenne).ToString());
            replacementDictionary.Add("%%DIFF_MOY_MLC%%", GetRoundedDouble(model.Data.Model.NoteMemoireChiffres.Value.Value - moyenne).ToString());
            replacementDictionary.Add("%%DIFF_MOY_SLC%%", GetRoundedDouble(model.Data.Model.NoteSequenceLettresChiffres.Value.Value - moyenne).ToString());
            replacementDictionary.Add("%%DIFF_MOY_COD%%", GetRoundedDouble(model.Data.Model.NoteCode.Value.Value - moyenne).ToString());
            replacementDictionary.Add("%%DIFF_MOY_SYM%%", GetRoundedDouble(model.Data.Model.NoteSymboles.Value.Value - moyenne).ToString());

            // indices composites standards
            replacementDictionary.Add("%%RANG_ICV%%", model.Data.Icv.RangPercentile);
            replacementDictionary.Add("%%RANG_IRP%%", model.Data.Irp.RangPercentile);
            replacementDictionary.Add("%%RANG_IMT%%", model.Data.Imt.RangPercentile);
            replacementDictionary.Add("%%RANG_IVT%%", model.Data.Ivt.RangPercentile);

            replacementDictionary.Add("%%INTERV_ICV%%", model.Data.Icv.Range);
            replacementDictionary.Add("%%INTERV_IRP%%", model.Data.Irp.Range);
            replacementDictionary.Add("%%INTERV_IMT%%", model.Data.Imt.Range);
            replacementDictionary.Add("%%INTERV_IVT%%", model.Data.Ivt.Range);

            // différences entre notes standard
            replacementDictionary.Add("%%DIFF_SIM_VOC%%", GetDifferenceBetweenNotes(model.Data.Model.NoteSimilitudes, model.Data.Model.NoteVocabulaire).ToString());
            replacementDictionary.Add("%%DIFF_VOC_COM%%", GetDifferenceBetweenNotes(model.Data.Model.NoteVocabulaire, model.Data.Model.NoteComprehension).ToString());
            replacementDictionary.Add("%%DIFF_COM_SIM%%", GetDifferenceBetweenNotes(model.Data.Model.NoteComprehension, model.Data.Model.NoteSimilitudes).ToString());
            replacementDictionary.Add("%%DIFF_CUB_ICON%%", GetDifferenceBetweenNotes(model.Data.Model.NoteCubes, model.Data.Model.NoteIdentificationConcepts).ToString());
            replacementDictionary.Add("%%DIFF_ICON_MAT%%", GetDifferenceBetweenNotes(model.Data.Model.NoteIdentificationConcepts, model.Data.Model.NoteMatrices).ToString());
            replacementDictionary.Add("%%DIFF_MAT_CUB%%", GetDifferenceBetweenNotes(model.Data.Model.NoteMatrices, model.Data.Model.NoteCubes).ToString());
            replacementDictionary.Add("%%DIFF_MCH_SLC%%", GetDifferenceBetweenNotes(model.Data.Model.NoteMemoireChiffres, model.Data.Model.NoteSequenceLettresChiffres).ToString());
            replacementDictionary.Add("%%DIFF_COD_SYMB%%", GetDifferenceBetweenNotes(model.Data.Model.NoteCode, model.Data.Model.NoteSymboles).ToString());

            // Notes standard faible / fort
            replacementDictionary.Add("%%SIM_WEAK_STRONG%%", GetWeakOrStrongText(model.Data.Model.NoteSimilitudes));
            replacementDictionary.Add("%%VOC_WEAK_STRONG%%", GetWeakOrStrongText(model.Data.Model.NoteVocabulaire));
            replacementDictionary.Add("%%COM_WEAK_STRONG%%", GetWeakOrStrongText(model.Data.Model.NoteComprehension));
            replacementDictionary.Add("%%CUB_WEAK_STRONG%%", GetWeakOrStrongText(model.Data.Model.NoteCubes));
            replacementDictionary.Add("%%IDC_WEAK_STRONG%%", GetWeakOrStrongText(model.Data.Model.NoteIdentificationConcepts));
            replacementDictionary.Add("%%MAT_WEAK_STRONG%%", GetWeakOrStrongText(model.Data.Model.NoteMatrices));
            replacementDictionary.Add("%%MLC_WEAK_STRONG%%", GetWeakOrStrongText(model.Data.Model.NoteMemoireChiffres));
            replacementDictionary.Add("%%SLC_WEAK_STRONG%%", GetWeakOrStrongText(model.Data.Model.NoteSequenceLettresChiffres));
            replacementDictionary.Add("%%COD_WEAK_STRONG%%", GetWeakOrStrongText(model.Data.Model.NoteCode));
            replacementDictionary.Add("%%SYM_WEAK_STRONG%%", GetWeakOrStrongText(model.Data.Model.NoteSymboles));

            // indices ipsatives
            replacementDictionary.Add("%%VALEUR_GF%%", model.Data.Gf.Value.ToString());
            replacementDictionary.Add("%%VALEUR_GV%%", model.Data.Gv.Value.ToString());
            replacementDictionary.Add("%%VALEUR_GS%%", model.Data.Gs.Value.ToString());
            replacementDictionary.Add("%%VALEUR_GSM%%", model.Data.Gsm.Value.ToString());
            replacementDictionary.Add("%%VALEUR_GC%%", model.Data.Gc.Value.ToString());

            replacementDictionary.Add("%%INTERV_GF%%", model.Data.Gf.Range);
            replacementDictionary.Add("%%INTERV_GV%%", model.Data.Gv.Range);
            replacementDictionary.Add("%%INTERV_GS%%", model.Data.Gs.Range);
            replacementDictionary.Add("%%INTERV_GSM%%", model.Data.Gsm.Range);
            replacementDictionary.Add("%%INTERV_GC%%", model.Data.Gc.Range);

            replacementDictionary.Add("%%RANG_GF%%", model.Data.Gf.RangPercentile);
            replacementDictionary.Add("%%RANG_GV%%", model.Data.Gv.RangPercentile);
            replacementDictionary.Add("%%RANG_GS%%", model.Data.Gs.RangPercentile);
            replacementDictionary.Add("%%RANG_GSM%%", model.Data.Gsm.RangPercentile);
            replacementDictionary.Add("%%RANG_GC%%", model.Data.Gc.RangPercentile);

            replacementDictionary.Add("%%CLASSE_GF%%", Quavelix.Domain.Tools.Utils.GetNormativClassText(model.Data.Gf.NormativClass));
            replacementDictionary.Add("%%CLASSE_GV%%", Quavelix.Domain.Tools.Utils.GetNormativClassText(model.Data.Gv.NormativClass));
            replacementDictionary.Add("%%CLASSE_GS%%", Quavelix.Domain.Tools.Utils.GetNormativClassText(model.Data.Gs.NormativClass));
            replacementDictionary.Add("%%CLASSE_GSM%%", Quavelix.Domain.Tools.Utils.GetNormativClassText(model.Data.Gsm.NormativClass));
            replacementDictionary.Add("%%CLASSE_GC%%", Quavelix.Domain.Tools.Utils.GetNormativClassText(model.Data.Gc.NormativClass));

            // moyenne indices ipsatifs
            double moyenneIpsative = GetRoundedDouble(model.Data.GetMoyenneIpsative());
            replacementDictionary.Add("%%MOY_IPSATIVE%%", moyenneIpsative.ToString());
            replacementDictionary.Add("%%ECART_MOY_GF%%", GetRoundedDouble(model.Data.Gf.Value - moyenneIpsative).ToString());
            replacementDictionary.Add("%%ECART_MOY_GV%%", GetRoundedDouble(model.Data.Gv.Value - moyenneIpsative).ToString());
            replacementDictionary.Add("%%ECART_MOY_GS%%", GetRoundedDouble(model.Data.Gs.Value - moyenneIpsative).ToString());
            replacementDictionary.Add("%%ECART_MOY_GSM%%", GetRoundedDouble(model.Data.Gsm.Value - moyenneIpsative).ToString());
            replacementDictionary.Add("%%ECART_MOY_GC%%", GetRoundedDouble(model.Data.Gc.Value - moyenneIpsative).ToString());
        }

        private string GetBoolString(bool boolValue)
        {
            // Text appears in the French report as is.
            return boolValue ? "Oui" : "Non";
        }

        private double GetRoundedDouble(double doubleValue)
        {
            // Math.Round defaults to banker's rounding, so 2.345 may become 2.34; ToString then
            // uses the current culture's decimal separator.
            return Math.Round(doubleValue, 2);
        }

        private string GetWeakOrStrongText(Models.Note note)
        {
            // A note flagged both weak and strong reads as weak, since that check comes first.
            if(note.IsWeakPoint)
            {
                return "Point faible";
            }

            if(note.IsStrongPoint)
            {
                return "Point fort";
            }

            return string.Empty;
        }

        /// <summary>
        /// Notes without a value stop the whole export rather than print a partial difference.
        /// </summary>
        private int GetDifferenceBetweenNotes(Models.Note firstNote, Models.Note secondNote)
        {
            if(!firstNote.Value.HasValue)
            {
                throw new NotSupportedException(string.Format("All notes must have a value in this context. Error with note {0}", firstNote.Name));
            }

            if (!secondNote.Value.HasValue)
            {
                throw new NotSupportedException(string.Format("All notes must have a value in this context. Error with note {0}", secondNote.Name));
            }

            return firstNote.Value.Value - secondNote.Value.Value;
        }

        private string GetHeterogeneString(Models.Indice indice)
        {
            return indice.IsHeterogene ? "hétérogène" : "homogène";
        }

        /// <summary>
        /// The template copy must come first because DocX edits the file in place and Save writes
        /// back to the same path.
        /// </summary>
        private void Export(WordModel model, string filename, WordExportType exportType)
        {
            CopyTemplate(filename, exportType);

            using (DocX result = DocX.Load(filename))
            {
                Dictionary<string, string> replacementDictionary = GetReplacementDictionary(exportType, model);

                // replacement du texte
                foreach (KeyValuePair<string, string> pair in replacementDictionary)
                {
                    // Case-insensitive regex matching, so placeholders containing regex
                    // metacharacters would need escaping; the %% keys contain none.
                    result.ReplaceText(pair.Key, GetSecuredStringValue(pair.Value), false, RegexOptions.IgnoreCase, null, null,
                                       MatchFormattingOptions.SubsetMatch);
                }

                // Standard gets four charts, Chc three, and Lecerf no pictures at all.
                if (exportType != WordExportType.Standard)
                {
                    if (exportType == WordExportType.Chc)
                    {
                        ReplacePicture(result, "%%IMG_ANALYSE_NORMATIVE_INDICES_COMPOSITES_CHC%%", model.AnalyseNormativeIndicesCompositesChcPictureFilename, true);
                        ReplacePicture(result, "%%IMG_ANALYSE_INDICES_GENERAUX_CHC%%", model.AnalyseIndicesGenerauxChcPictureFilename, false);
                        ReplacePicture(result, "%%IMG_ANALYSE_IPSATIVE_INDICES_COMPOSITES_CHC%%", model.AnalyseIpsativeIndicesCompositesChcPictureFilename, false);
                    }
                }
                else
                {
                    ReplacePicture(result, "%%IMG_ANALYSE_INTER_INDIVIDUELLE%%", model.AnalyseInterIndividuellePictureFilename, false);
                    ReplacePicture(result, "%%IMG_ANALYSE_INDICES_COMPOSITES%%", model.AnalyseIndicesCompositesPictureFilename, false);
                    ReplacePicture(result, "%%IMG_VALEUR_INDICES_COMPOSITES%%", model.ValeurIndicesCompositesPictureFilename, false);
                    ReplacePicture(result, "%%IMG_VALEUR_INDICES_GENERAUX%%", model.ValeurIndicesGenerauxPictureFilename, false);
                }

                result.Save();
            }
        }

        #endregion

        #region "Publics procédures"

        /// <summary>
        /// The screenshot dictionary must hold every type needed by the chosen export style, or the
        /// indexer throws KeyNotFoundException before anything is written.
        /// </summary>
        public void Export(SubjectViewModel subjectViewModel, string filename, UserSettings userSettings, Dictionary<ScreenshotType, string> screenshotDictionary, WordExportType exportType)
        {
            WordModel model = new WordModel();
            // Formatted with the current culture's short date pattern.
            model.DateCreation = DateTime.Now.ToShortDateString();
            model.TitreUser = GetSecuredStringValue(userSettings.Titre);
            model.User = userSettings;
            model.Data = subjectViewModel;

            switch(exportType)
            {
                case WordExportType.Chc:
                    model.AnalyseIndicesGenerauxChcPictureFilename = screenshotDictionary[ScreenshotType.AnalyseIndicesGenerauxChc];
                    model.AnalyseNormativeIndicesCompositesChcPictureFilename = screenshotDictionary[ScreenshotType.AnalyseNormativeIndicesCompositesChc];
                    model.AnalyseIpsativeIndicesCompositesChcPictureFilename = screenshotDictionary[ScreenshotType.AnalyseIpsativeIndicesCompositesChc];
                    break;
                case WordExportType.Lecerf:
                    break;
                default:
                    model.AnalyseInterIndividuellePictureFilename = screenshotDictionary[ScreenshotType.AnalyseInterIndividuelle];
                    model.ValeurIndicesCompositesPictureFilename = screenshotDictionary[ScreenshotType.ValeurIndicesComposites];
                    model.AnalyseIndicesCompositesPictureFilename = screenshotDictionary[ScreenshotType.AnalyseIndicesComposites];
                    model.ValeurIndicesGenerauxPictureFilename = screenshotDictionary[ScreenshotType.ValeurIndicesGeneraux];
                    break;
            }
            
            Export(model, filename, exportType);
        }

        #endregion

    }
}
