/*
 * Fills a Word report for a tested subject from one of three embedded templates. The public Export
 * builds a WordModel from the subject view model, the user settings and the screenshot file paths,
 * then passes it to the private Export. The private Export copies the chosen template to the
 * destination path, loads that copy with DocX, and replaces every placeholder with its value from
 * GetReplacementDictionary. For Standard and Chc it then swaps picture tags for chart images, and
 * it saves the file in place. The Lecerf type adds many computed means, deviations and comparisons
 * through AddLecerfItemsToReplacementDictionary. The class has no fields, so calls share no state
 * beyond the files they write.
 */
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

        /// <summary>
        /// Turns null into an empty string so every value handed to DocX ReplaceText is non-null.
        /// The private Export runs each dictionary value through this overload, which covers user
        /// fields and index ranges that may be null.
        /// </summary>
        private string GetSecuredStringValue(string value)
        {
            if(value == null)
            {
                return string.Empty;
            }

            return value;
        }

        /// <summary>
        /// A missing date gives empty text instead of a null. Otherwise the short date pattern of
        /// the current culture is used, so the same date can print differently on machines set to
        /// different cultures.
        /// </summary>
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
            // Each template is held as a byte array resource and wrapped in a MemoryStream so it
            // can be copied with WriteTo below.
            MemoryStream fileStreamSource;

            // Any export type other than Chc and Lecerf, Standard included, falls back to the
            // plain subject template.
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

            // File.Delete does nothing when the file does not exist, so a first export goes
            // straight to creation. A file that is locked, for example still open in Word, makes
            // it throw, and the export stops before anything is written.
            File.Delete(filenameDest);

            // CreateNew is safe here only because the file was just deleted; if deletion fails the
            // exception stops the export first.
            using (FileStream fileStreamDest = new FileStream(filenameDest, FileMode.CreateNew, FileAccess.Write))
            {
                // WriteTo copies the whole underlying buffer whatever the stream position, so the
                // fresh MemoryStream needs no rewind.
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

            // Only the normative composite chart of the Chc export passes true here. Every other
            // chart keeps the size that DocX computes for the image.
            if (resize)
            {
                // Only width is set, so the height is left as DocX computed it for the image.
                picture.Width = 1500;
            }

            // replacement de l'occurence de balise par l'image
            foreach (Paragraph paragraph in document.Paragraphs)
            {
                // string.Contains is ordinal and case-sensitive, so the picture tag must match
                // exactly. The text replacement in Export, by contrast, ignores case. The same
                // Picture object is inserted in every matching paragraph.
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
            // Keys must be unique. If two Tags constants share a value, Add throws
            // ArgumentException. The export then stops after the template copy is on disk but
            // before any replacement is saved.
            Dictionary<string, string> replacementDictionary = new Dictionary<string, string>();
            
            // infos "utilisateur quaveLix"
            replacementDictionary.Add(Tags.DATE_CREATION, model.DateCreation);
            // Only TitreUser was already made null-safe in the public Export. The raw user fields
            // may be null, and the loop in Export turns them into empty text, so no check is done
            // here.
            replacementDictionary.Add(Tags.TITRE_PSY, model.TitreUser);
            replacementDictionary.Add(Tags.NOM_PSY, model.User.Nom);
            replacementDictionary.Add(Tags.PRENOM_PSY, model.User.Prenom);
            replacementDictionary.Add(Tags.NUMERO_ADELI, model.User.NumeroAdeli);
            replacementDictionary.Add(Tags.ADRESSE, model.User.Adresse);
            replacementDictionary.Add(Tags.TELEPHONE, model.User.Telephone);

            // infos "sujet"
            replacementDictionary.Add(Tags.NOM_SUJET, model.Data.Model.Nom);
            replacementDictionary.Add(Tags.PRENOM_SUJET, model.Data.Model.Prenom);
            replacementDictionary.Add(Tags.CLASSE, model.Data.Model.Classe);
            // Both dates go through the DateTime? overload, so a subject without a birth or test
            // date gets empty text rather than an exception.
            replacementDictionary.Add(Tags.DATE_NAISSANCE, GetSecuredStringValue(model.Data.Model.DateNaissance));
            replacementDictionary.Add(Tags.ECOLE, model.Data.Model.Ecole);
            replacementDictionary.Add(Tags.DATE_PASSATION, GetSecuredStringValue(model.Data.Model.DatePassation));
            replacementDictionary.Add(Tags.REMARQUES_SUIVI_DOSSIER, model.Data.Model.RemarquesSuiviDossier);
            replacementDictionary.Add(Tags.REMARQUES_ANALYSE, model.Data.Model.RemarquesAnalyse);

            // notes ReplacementDictionary
            replacementDictionary.Add(Tags.NoteArithmetiques, ExchangeExtension.GetSecuredStringValue(model.Data.Model.NoteArithmetiques));
            // All fifteen notes are added for every export type. Only the Lecerf block below needs
            // the ten notes it uses to hold a value.
            replacementDictionary.Add(Tags.NoteBarrage, ExchangeExtension.GetSecuredStringValue(model.Data.Model.NoteBarrage));
            replacementDictionary.Add(Tags.NoteCode, ExchangeExtension.GetSecuredStringValue(model.Data.Model.NoteCode));
            replacementDictionary.Add(Tags.NoteCompletionImages, ExchangeExtension.GetSecuredStringValue(model.Data.Model.NoteCompletionImages));
            replacementDictionary.Add(Tags.NoteComprehension, ExchangeExtension.GetSecuredStringValue(model.Data.Model.NoteComprehension));
            replacementDictionary.Add(Tags.NoteCubes, ExchangeExtension.GetSecuredStringValue(model.Data.Model.NoteCubes));
            replacementDictionary.Add(Tags.NoteIdentificationConcepts, ExchangeExtension.GetSecuredStringValue(model.Data.Model.NoteIdentificationConcepts));
            replacementDictionary.Add(Tags.NoteInformation, ExchangeExtension.GetSecuredStringValue(model.Data.Model.NoteInformation));
            replacementDictionary.Add(Tags.NoteMatrices, ExchangeExtension.GetSecuredStringValue(model.Data.Model.NoteMatrices));
            replacementDictionary.Add(Tags.NoteMemoireChiffres, ExchangeExtension.GetSecuredStringValue(model.Data.Model.NoteMemoireChiffres));
            replacementDictionary.Add(Tags.NoteRaisonnementVerbal, ExchangeExtension.GetSecuredStringValue(model.Data.Model.NoteRaisonnementVerbal));
            replacementDictionary.Add(Tags.NoteSequenceLettresChiffres, ExchangeExtension.GetSecuredStringValue(model.Data.Model.NoteSequenceLettresChiffres));
            replacementDictionary.Add(Tags.NoteSimilitudes, ExchangeExtension.GetSecuredStringValue(model.Data.Model.NoteSimilitudes));
            replacementDictionary.Add(Tags.NoteSymboles, ExchangeExtension.GetSecuredStringValue(model.Data.Model.NoteSymboles));
            replacementDictionary.Add(Tags.NoteVocabulaire, ExchangeExtension.GetSecuredStringValue(model.Data.Model.NoteVocabulaire));

            // This is true only for Lecerf; the first comparison adds nothing.
            if (exportType != WordExportType.Chc && exportType == WordExportType.Lecerf )
            {
                // Lecerf values are added on top of the common ones. A Lecerf tag equal to any
                // common tag would make Add throw.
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
            replacementDictionary.Add(Tags.ValeurQit, ExchangeExtension.GetSecuredStringValue(model.Data.Qit));
            replacementDictionary.Add(Tags.ValeurIag, ExchangeExtension.GetSecuredStringValue(model.Data.Iag));
            replacementDictionary.Add(Tags.ValeurIcc, ExchangeExtension.GetSecuredStringValue(model.Data.Icc));
            replacementDictionary.Add(Tags.ValeurQifa, ExchangeExtension.GetSecuredStringValue(model.Data.Qifa));

            // Ranges and percentile ranks are added as they are. A null among them is turned into
            // empty text later by Export.
            replacementDictionary.Add(Tags.EncadrementQit, model.Data.Qit.Range);
            replacementDictionary.Add(Tags.EncadrementIag, model.Data.Iag.Range);
            replacementDictionary.Add(Tags.EncadrementIcc, model.Data.Icc.Range);
            replacementDictionary.Add(Tags.EncadrementQifa, model.Data.Qifa.Range);

            replacementDictionary.Add(Tags.RangQit, model.Data.Qit.RangPercentile);
            replacementDictionary.Add(Tags.RangIag, model.Data.Iag.RangPercentile);
            replacementDictionary.Add(Tags.RangIcc, model.Data.Icc.RangPercentile);
            replacementDictionary.Add(Tags.RangQifa, model.Data.Qifa.RangPercentile);

            // indices composites
            replacementDictionary.Add(Tags.ValeurIcv, ExchangeExtension.GetSecuredStringValue(model.Data.Icv));
            replacementDictionary.Add(Tags.ValeurIrp, ExchangeExtension.GetSecuredStringValue(model.Data.Irp));
            replacementDictionary.Add(Tags.ValeurImt, ExchangeExtension.GetSecuredStringValue(model.Data.Imt));
            replacementDictionary.Add(Tags.ValeurIvt, ExchangeExtension.GetSecuredStringValue(model.Data.Ivt));

            // avec l'inclusion du Symbole dans le calcul de l'Ivt
            // Ecart a la moyenne des echelles standardisées: moyenne = somme des (valeurs de l indice composite + valeur du symbole) / ( (nombre d'indices composites + 1)
            double moyenneIndicesCompositesStandard = GetRoundedDouble(model.Data.GetMoyenneIndicesStandard());
            // The mean is rounded once, before the four deviations below are taken from it, so
            // printed deviations agree with the printed mean. For example, a mean of 98.333
            // becomes 98.33, and an Icv of 105 then gives 6.67. ToString follows the current
            // culture, so the decimal separator may be a comma.
            replacementDictionary.Add(Tags.MoyenneIndicesStandard, moyenneIndicesCompositesStandard.ToString());

            // Ecart à la moyenne: Valeur de l indice (x) – Moyenne de l'échelle standardisée
            replacementDictionary.Add(Tags.EcartMoyIcv, GetRoundedDouble(model.Data.Icv.Value - moyenneIndicesCompositesStandard).ToString());
            // Like Icv above, each composite index is measured against the rounded mean, not the
            // raw one.
            replacementDictionary.Add(Tags.EcartMoyIrp, GetRoundedDouble(model.Data.Irp.Value - moyenneIndicesCompositesStandard).ToString());
            replacementDictionary.Add(Tags.EcartMoyImt, GetRoundedDouble(model.Data.Imt.Value - moyenneIndicesCompositesStandard).ToString());
            replacementDictionary.Add(Tags.EcartMoyIvt, GetRoundedDouble(model.Data.Ivt.Value - moyenneIndicesCompositesStandard).ToString());

            // Significativité de l'écart
            replacementDictionary.Add(Tags.SignificativiteIcv, GetBoolString(model.Data.Icv.IsDivergent));
            replacementDictionary.Add(Tags.SignificativiteIrp, GetBoolString(model.Data.Irp.IsDivergent));
            replacementDictionary.Add(Tags.SignificativiteImt, GetBoolString(model.Data.Imt.IsDivergent));
            replacementDictionary.Add(Tags.SignificativiteIvt, GetBoolString(model.Data.Ivt.IsDivergent));

            // Homogeneité
            replacementDictionary.Add(Tags.QitHeterogene, GetHeterogeneString(model.Data.Qit));
            // Qit and the three general indices Iag, Icc and Qifa are checked here too, alongside
            // the composite ones. Each index prints either hétérogène or homogène.
            replacementDictionary.Add(Tags.IcvHeterogene, GetHeterogeneString(model.Data.Icv));
            replacementDictionary.Add(Tags.IrpHeterogene, GetHeterogeneString(model.Data.Irp));
            replacementDictionary.Add(Tags.IagHeterogene, GetHeterogeneString(model.Data.Iag));
            replacementDictionary.Add(Tags.ImtHeterogene, GetHeterogeneString(model.Data.Imt));
            replacementDictionary.Add(Tags.IvtHeterogene, GetHeterogeneString(model.Data.Ivt));
            replacementDictionary.Add(Tags.IccHeterogene, GetHeterogeneString(model.Data.Icc));

            // Comparaisons d'indices
            replacementDictionary.Add(Tags.DiffQitIag, model.Data.IagQitDiff.Difference.ToString());
            // Differences are printed with plain ToString and no rounding. The tag names list the
            // indices in a different order than the property names, but the value is taken from
            // the property as is.
            replacementDictionary.Add(Tags.DiffQitIcc, model.Data.QitIccDiff.Difference.ToString());
            replacementDictionary.Add(Tags.DiffIagIcc, model.Data.IagIccDiff.Difference.ToString());

            // Significance of the same three comparisons, written as Oui or Non.
            replacementDictionary.Add(Tags.DiffQitIagSignif, GetBoolString(model.Data.IagQitDiff.IsSignificant));
            replacementDictionary.Add(Tags.DiffQitIccSignif, GetBoolString(model.Data.QitIccDiff.IsSignificant));
            replacementDictionary.Add(Tags.DiffIagIccSignif, GetBoolString(model.Data.IagIccDiff.IsSignificant));

            // notes standards
            double moyenne = GetRoundedDouble(model.Data.GetMoyenne10SubtestsNotes());
            // Rounded before it is printed and before the ten note differences below are taken
            // from it, which keeps the report consistent.
            replacementDictionary.Add(Tags.MoyenneNotes, moyenne.ToString());
            // Difference to the subtest average, e.g. a note of 12 with an average of 10.4 gives
            // 1.6.
            replacementDictionary.Add(Tags.DiffMoyenneSim, GetRoundedDouble(model.Data.Model.NoteSimilitudes.Value.Value - moyenne).ToString());
            // Value.Value throws InvalidOperationException when a note has no value. This differs
            // from GetDifferenceBetweenNotes, which throws NotSupportedException naming the note,
            // so a missing subtest note fails here first.
            replacementDictionary.Add(Tags.DiffMoyenneVoc, GetRoundedDouble(model.Data.Model.NoteVocabulaire.Value.Value - moyenne).ToString());
            replacementDictionary.Add(Tags.DiffMoyenneCom, GetRoundedDouble(model.Data.Model.NoteComprehension.Value.Value - moyenne).ToString());
            replacementDictionary.Add(Tags.DiffMoyenneCub, GetRoundedDouble(model.Data.Model.NoteCubes.Value.Value - moyenne).ToString());
            replacementDictionary.Add(Tags.DiffMoyenneCon, GetRoundedDouble(model.Data.Model.NoteIdentificationConcepts.Value.Value - moyenne).ToString());
            replacementDictionary.Add(Tags.DiffMoyenneMat, GetRoundedDouble(model.Data.Model.NoteMatrices.Value.Value - moyenne).ToString());
            replacementDictionary.Add(Tags.DiffMoyenneMlc, GetRoundedDouble(model.Data.Model.NoteMemoireChiffres.Value.Value - moyenne).ToString());
            replacementDictionary.Add(Tags.DiffMoyenneSlc, GetRoundedDouble(model.Data.Model.NoteSequenceLettresChiffres.Value.Value - moyenne).ToString());
            replacementDictionary.Add(Tags.DiffMoyenneCod, GetRoundedDouble(model.Data.Model.NoteCode.Value.Value - moyenne).ToString());
            replacementDictionary.Add(Tags.DiffMoyenneSym, GetRoundedDouble(model.Data.Model.NoteSymboles.Value.Value - moyenne).ToString());

            // indices composites standards
            replacementDictionary.Add(Tags.RangIcv, model.Data.Icv.RangPercentile);
            replacementDictionary.Add(Tags.RangIrp, model.Data.Irp.RangPercentile);
            replacementDictionary.Add(Tags.RangImt, model.Data.Imt.RangPercentile);
            replacementDictionary.Add(Tags.RangIvt, model.Data.Ivt.RangPercentile);

            replacementDictionary.Add(Tags.IntervalleIcv, model.Data.Icv.Range);
            replacementDictionary.Add(Tags.IntervalleIrp, model.Data.Irp.Range);
            replacementDictionary.Add(Tags.IntervalleImt, model.Data.Imt.Range);
            replacementDictionary.Add(Tags.IntervalleIvt, model.Data.Ivt.Range);

            // différences entre notes standard
            replacementDictionary.Add(Tags.DiffSimVoc, GetDifferenceBetweenNotes(model.Data.Model.NoteSimilitudes, model.Data.Model.NoteVocabulaire).ToString());
            // Each pair subtracts the second note from the first, so the order matters:
            // Similitudes 12 and Vocabulaire 9 give 3, and the reverse would give -3. The three
            // verbal notes and the three perceptual notes are each compared in a cycle, so every
            // pair in a group appears once.
            replacementDictionary.Add(Tags.DiffVocCom, GetDifferenceBetweenNotes(model.Data.Model.NoteVocabulaire, model.Data.Model.NoteComprehension).ToString());
            replacementDictionary.Add(Tags.DiffComSim, GetDifferenceBetweenNotes(model.Data.Model.NoteComprehension, model.Data.Model.NoteSimilitudes).ToString());
            replacementDictionary.Add(Tags.DiffCubIcon, GetDifferenceBetweenNotes(model.Data.Model.NoteCubes, model.Data.Model.NoteIdentificationConcepts).ToString());
            replacementDictionary.Add(Tags.DiffIconMat, GetDifferenceBetweenNotes(model.Data.Model.NoteIdentificationConcepts, model.Data.Model.NoteMatrices).ToString());
            replacementDictionary.Add(Tags.DiffMatCub, GetDifferenceBetweenNotes(model.Data.Model.NoteMatrices, model.Data.Model.NoteCubes).ToString());
            replacementDictionary.Add(Tags.DiffMchSlc, GetDifferenceBetweenNotes(model.Data.Model.NoteMemoireChiffres, model.Data.Model.NoteSequenceLettresChiffres).ToString());
            replacementDictionary.Add(Tags.DiffCodSym, GetDifferenceBetweenNotes(model.Data.Model.NoteCode, model.Data.Model.NoteSymboles).ToString());

            // Notes standard faible / fort
            replacementDictionary.Add(Tags.WeakStrongSim, GetWeakOrStrongText(model.Data.Model.NoteSimilitudes));
            // A note that is neither weak nor strong yields empty text, so its placeholder simply
            // vanishes from the report.
            replacementDictionary.Add(Tags.WeakStrongVoc, GetWeakOrStrongText(model.Data.Model.NoteVocabulaire));
            replacementDictionary.Add(Tags.WeakStrongCom, GetWeakOrStrongText(model.Data.Model.NoteComprehension));
            replacementDictionary.Add(Tags.WeakStrongCub, GetWeakOrStrongText(model.Data.Model.NoteCubes));
            replacementDictionary.Add(Tags.WeakStrongIdc, GetWeakOrStrongText(model.Data.Model.NoteIdentificationConcepts));
            replacementDictionary.Add(Tags.WeakStrongMat, GetWeakOrStrongText(model.Data.Model.NoteMatrices));
            replacementDictionary.Add(Tags.WeakStrongMlc, GetWeakOrStrongText(model.Data.Model.NoteMemoireChiffres));
            replacementDictionary.Add(Tags.WeakStrongSlc, GetWeakOrStrongText(model.Data.Model.NoteSequenceLettresChiffres));
            replacementDictionary.Add(Tags.WeakStrongCod, GetWeakOrStrongText(model.Data.Model.NoteCode));
            replacementDictionary.Add(Tags.WeakStrongSym, GetWeakOrStrongText(model.Data.Model.NoteSymboles));

            // indices ipsatives
            replacementDictionary.Add(Tags.ValeurGf, model.Data.Gf.Value.ToString());
            // Ipsative values are printed as is with ToString, without GetRoundedDouble, unlike
            // the means and deviations.
            replacementDictionary.Add(Tags.ValeurGv, model.Data.Gv.Value.ToString());
            replacementDictionary.Add(Tags.ValeurGs, model.Data.Gs.Value.ToString());
            replacementDictionary.Add(Tags.ValeurGsm, model.Data.Gsm.Value.ToString());
            replacementDictionary.Add(Tags.ValeurGc, model.Data.Gc.Value.ToString());

            replacementDictionary.Add(Tags.IntervalGf, model.Data.Gf.Range);
            replacementDictionary.Add(Tags.IntervalGv, model.Data.Gv.Range);
            replacementDictionary.Add(Tags.IntervalGs, model.Data.Gs.Range);
            replacementDictionary.Add(Tags.IntervalGsm, model.Data.Gsm.Range);
            replacementDictionary.Add(Tags.IntervalGc, model.Data.Gc.Range);

            replacementDictionary.Add(Tags.RangGf, model.Data.Gf.RangPercentile);
            replacementDictionary.Add(Tags.RangGv, model.Data.Gv.RangPercentile);
            replacementDictionary.Add(Tags.RangGs, model.Data.Gs.RangPercentile);
            replacementDictionary.Add(Tags.RangGsm, model.Data.Gsm.RangPercentile);
            replacementDictionary.Add(Tags.RangGc, model.Data.Gc.RangPercentile);

            // The normative class is converted to its display text by the Utils helper, one call
            // for each ipsative index.
            replacementDictionary.Add(Tags.ClasseGf, Utils.GetNormativClassText(model.Data.Gf.NormativClass));
            replacementDictionary.Add(Tags.ClasseGv, Utils.GetNormativClassText(model.Data.Gv.NormativClass));
            replacementDictionary.Add(Tags.ClasseGs, Utils.GetNormativClassText(model.Data.Gs.NormativClass));
            replacementDictionary.Add(Tags.ClasseGsm, Utils.GetNormativClassText(model.Data.Gsm.NormativClass));
            replacementDictionary.Add(Tags.ClasseGc, Utils.GetNormativClassText(model.Data.Gc.NormativClass));

            // moyenne indices ipsatifs
            double moyenneIpsative = GetRoundedDouble(model.Data.GetMoyenneIpsative());
            // Follows the same round-first pattern as the standard indices. For example, a mean of
            // 100.456 becomes 100.46, and a Gf of 110 then gives 9.54.
            replacementDictionary.Add(Tags.MoyenneIpsative, moyenneIpsative.ToString());
            replacementDictionary.Add(Tags.EcartMoyenneGf, GetRoundedDouble(model.Data.Gf.Value - moyenneIpsative).ToString());
            replacementDictionary.Add(Tags.EcartMoyenneGv, GetRoundedDouble(model.Data.Gv.Value - moyenneIpsative).ToString());
            replacementDictionary.Add(Tags.EcartMoyenneGs, GetRoundedDouble(model.Data.Gs.Value - moyenneIpsative).ToString());
            replacementDictionary.Add(Tags.EcartMoyenneGsm, GetRoundedDouble(model.Data.Gsm.Value - moyenneIpsative).ToString());
            replacementDictionary.Add(Tags.EcartMoyenneGc, GetRoundedDouble(model.Data.Gc.Value - moyenneIpsative).ToString());
        }

        /// <summary>
        /// Shared by the divergence tags and the comparison significance tags, so both print the
        /// same Oui or Non wording.
        /// </summary>
        private string GetBoolString(bool boolValue)
        {
            // Text appears in the French report as is.
            return boolValue ? "Oui" : "Non";
        }

        /// <summary>
        /// Every mean and deviation passes through here, so all printed decimals have at most two
        /// places.
        /// </summary>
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
            // This is the only place in the class where a missing note is reported with its name.
            // The message goes out with the exception and stops the whole export.
            if(!firstNote.Value.HasValue)
            {
                throw new NotSupportedException(string.Format("All notes must have a value in this context. Error with note {0}", firstNote.Name));
            }

            if (!secondNote.Value.HasValue)
            {
                throw new NotSupportedException(string.Format("All notes must have a value in this context. Error with note {0}", secondNote.Name));
            }

            // The result may be negative. For example, 7 minus 11 gives -4, printed with its sign.
            return firstNote.Value.Value - secondNote.Value.Value;
        }

        private string GetHeterogeneString(Models.Indice indice)
        {
            // Returns the French word as is for the report. The value comes only from
            // IsHeterogene.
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
                // Building the dictionary can throw on a missing Lecerf note. By then the template
                // copy is already on disk, with its placeholders still in place.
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
                    // Any non-Standard type other than Chc, Lecerf included, inserts no picture. A
                    // new export type would need its own branch here.
                    if (exportType == WordExportType.Chc)
                    {
                        // Only this chart is resized, with its width fixed at 1500. The other two
                        // keep the size DocX gives them.
                        ReplacePicture(result, Tags.IMG_ANALYSE_NORMATIVE_INDICES_COMPOSITES_CHC, model.AnalyseNormativeIndicesCompositesChcPictureFilename, true);
                        ReplacePicture(result, Tags.IMG_ANALYSE_INDICES_GENERAUX_CHC, model.AnalyseIndicesGenerauxChcPictureFilename, false);
                        ReplacePicture(result, Tags.IMG_ANALYSE_IPSATIVE_INDICES_COMPOSITES_CHC, model.AnalyseIpsativeIndicesCompositesChcPictureFilename, false);
                    }
                }
                else
                {
                    // Each file path comes from the screenshot dictionary that the public Export
                    // read. AddImage loads the file from that path, so the PNG must still exist at
                    // this point.
                    ReplacePicture(result, Tags.IMG_ANALYSE_INTER_INDIVIDUELLE, model.AnalyseInterIndividuellePictureFilename, false);
                    ReplacePicture(result, Tags.IMG_ANALYSE_INDICES_COMPOSITES, model.AnalyseIndicesCompositesPictureFilename, false);
                    ReplacePicture(result, Tags.IMG_VALEUR_INDICES_COMPOSITES, model.ValeurIndicesCompositesPictureFilename, false);
                    ReplacePicture(result, Tags.IMG_VALEUR_INDICES_GENERAUX, model.ValeurIndicesGenerauxPictureFilename, false);
                }

                // Writes back to the same path that Load opened, replacing the template copy with
                // the filled report.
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
            // Only the title is made null-safe here. The other user fields are left as they are
            // and are handled by the loop in the private Export.
            model.TitreUser = GetSecuredStringValue(userSettings.Titre);
            model.User = userSettings;
            model.Data = subjectViewModel;

            // This switch mirrors the picture branches of the private Export. Any type other than
            // Chc and Lecerf reads the four Standard screenshots.
            switch(exportType)
            {
                case WordExportType.Chc:
                    model.AnalyseIndicesGenerauxChcPictureFilename = screenshotDictionary[ScreenshotType.AnalyseIndicesGenerauxChc];
                    model.AnalyseNormativeIndicesCompositesChcPictureFilename = screenshotDictionary[ScreenshotType.AnalyseNormativeIndicesCompositesChc];
                    model.AnalyseIpsativeIndicesCompositesChcPictureFilename = screenshotDictionary[ScreenshotType.AnalyseIpsativeIndicesCompositesChc];
                    break;
                case WordExportType.Lecerf:
                    // Lecerf never touches screenshotDictionary, so for this type the dictionary
                    // may be empty or even null.
                    break;
                default:
                    model.AnalyseInterIndividuellePictureFilename = screenshotDictionary[ScreenshotType.AnalyseInterIndividuelle];
                    model.ValeurIndicesCompositesPictureFilename = screenshotDictionary[ScreenshotType.ValeurIndicesComposites];
                    model.AnalyseIndicesCompositesPictureFilename = screenshotDictionary[ScreenshotType.AnalyseIndicesComposites];
                    model.ValeurIndicesGenerauxPictureFilename = screenshotDictionary[ScreenshotType.ValeurIndicesGeneraux];
                    break;
            }
            
            // The argument types select the private overload, which copies the template, fills it
            // and saves it.
            Export(model, filename, exportType);
        }

        #endregion

    }
}
