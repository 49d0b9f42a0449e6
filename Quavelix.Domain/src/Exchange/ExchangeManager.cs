/*
 * Converts subjects between the in-memory models and an XML exchange file. Export copies each
 * subject's identity, remarks and subtest notes into a flat ExchangeSubject, collects them in an
 * ExchangeDataModel and lets that model write the file along with the running application version.
 * Import reads the same file with XmlSerializer and maps each record back to a new SubjectModel
 * through the private converter, so the field lists on both sides must be kept in step when a
 * field is added.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Quavelix.Data.Exchange;
using Quavelix.Domain.Configuration;
using Quavelix.Domain.Models;
using Quavelix.Domain.ViewModels;

namespace Quavelix.Domain.Exchange
{
    public class ExchangeManager
    {
        #region Public methods

        /// <summary>
        /// Builds a backup path on the user's desktop from today's short date in the current
        /// culture, exports to it and returns the path so the caller can show it; '/' separators
        /// become '-' because a slash cannot appear in a file name, while any other separator
        /// passes through unchanged.
        /// </summary>
        public string ExportToDesktop(ObservableCollection<SubjectViewModel> subjects)
        {
            var desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            var fileName = string.Format("Quavelix-Backup-{0}.xml", DateTime.Now.ToShortDateString().Replace('/', '-'));
            var path = Path.Combine(desktopPath, fileName);
            ExportDatabase(path, subjects);
            return path;
        }

        public void ExportDatabase(string targetExportFile, IEnumerable<SubjectViewModel> subjects)
        {
            var exchangeDataModel = new ExchangeDataModel();
            exchangeDataModel.ExchangeSubjects = new List<ExchangeSubject>();
            foreach (var subject in subjects)
            {
                var exchangeSubject = new ExchangeSubject();
                exchangeSubject.Id = subject.Model.Id;
                exchangeSubject.Nom = subject.Model.Nom;
                exchangeSubject.Prenom = subject.Model.Prenom;
                exchangeSubject.DateNaissance = subject.Model.DateNaissance;
                exchangeSubject.DatePassation = subject.Model.DatePassation;
                exchangeSubject.RemarquesAnalyse = subject.Model.RemarquesAnalyse;
                exchangeSubject.RemarquesSuiviDossier = subject.Model.RemarquesSuiviDossier;
                exchangeSubject.Classe = subject.Model.Classe;
                exchangeSubject.Ecole = subject.Model.Ecole;
                exchangeSubject.PcsValue = subject.Model.PcsValue;
                exchangeSubject.SexeValue = subject.Model.SexeValue;
                // The first ten notes are unwrapped with a second Value, so each must hold a
                // score; an empty one throws InvalidOperationException and no file is written,
                // since writing only happens after the loop.
                exchangeSubject.NoteCode = subject.Model.NoteCode.Value.Value;
                exchangeSubject.NoteComprehension = subject.Model.NoteComprehension.Value.Value;
                exchangeSubject.NoteCubes = subject.Model.NoteCubes.Value.Value;
                exchangeSubject.NoteIdentificationConcepts = subject.Model.NoteIdentificationConcepts.Value.Value;
                exchangeSubject.NoteMatrices = subject.Model.NoteMatrices.Value.Value;
                exchangeSubject.NoteMemoireChiffres = subject.Model.NoteMemoireChiffres.Value.Value;
                exchangeSubject.NoteSequenceLettresChiffres = subject.Model.NoteSequenceLettresChiffres.Value.Value;
                exchangeSubject.NoteSimilitudes = subject.Model.NoteSimilitudes.Value.Value;
                exchangeSubject.NoteSymboles = subject.Model.NoteSymboles.Value.Value;
                exchangeSubject.NoteVocabulaire = subject.Model.NoteVocabulaire.Value.Value;
                // The last five notes are copied without unwrapping, so a subject lacking one of
                // them is still exported with the gap kept; import restores such a note only when
                // present.
                exchangeSubject.NoteArithmetiques = subject.Model.NoteArithmetiques.Value;
                exchangeSubject.NoteBarrage = subject.Model.NoteBarrage.Value;
                exchangeSubject.NoteCompletionImages = subject.Model.NoteCompletionImages.Value;
                exchangeSubject.NoteInformation = subject.Model.NoteInformation.Value;
                exchangeSubject.NoteRaisonnementVerbal = subject.Model.NoteRaisonnementVerbal.Value;
                exchangeDataModel.ExchangeSubjects.Add(exchangeSubject);
            }

            // Writing and the file layout are left to the exchange model; the current application
            // version is stored with the data.
            exchangeDataModel.ExportDatabase(targetExportFile, ConfigurationManager.Instance.CurrentVersion);
        }

        /// <summary>
        /// Returns a new list of subjects rebuilt from the file; nothing is saved here, so storing
        /// them is up to the caller.
        /// </summary>
        public IEnumerable<SubjectModel> ImportDatabase(string importFile)
        {
            // A missing file is reported as ArgumentException before any reading starts.
            if (!File.Exists(importFile))
            {
                throw new ArgumentException("Fichier d'import inexistant");
            }

            var serializer = new XmlSerializer(typeof(ExchangeDataModel));
            ExchangeDataModel dataModel;
            // The reader is disposed right after deserialization, so the file is released before
            // mapping begins; malformed XML surfaces as an exception from Deserialize.
            using (XmlReader reader = XmlReader.Create(importFile))
            {
                dataModel = (ExchangeDataModel)serializer.Deserialize(reader);
            }

            List<SubjectModel> subjects = new List<SubjectModel>();
            foreach (var exchangeSubject in dataModel.ExchangeSubjects)
            {
                var subject = GetSubjectModelFromExchangeSubjectModel(exchangeSubject);
                subjects.Add(subject);
            }
            return subjects;
        }

        #endregion
        #region Private methods

        /// <summary>
        /// Copies every exchange field onto a fresh SubjectModel, setting the Value of the model's
        /// existing note objects rather than replacing them.
        /// </summary>
        private SubjectModel GetSubjectModelFromExchangeSubjectModel(ExchangeSubject exchangeSubject)
        {
            SubjectModel subject = new SubjectModel();
            subject.Id = exchangeSubject.Id;
            subject.Nom = exchangeSubject.Nom;
            subject.Prenom = exchangeSubject.Prenom;
            subject.DateNaissance = exchangeSubject.DateNaissance;
            subject.DatePassation = exchangeSubject.DatePassation;
            subject.RemarquesAnalyse = exchangeSubject.RemarquesAnalyse;
            subject.RemarquesSuiviDossier = exchangeSubject.RemarquesSuiviDossier;
            subject.Classe = exchangeSubject.Classe;
            subject.Ecole = exchangeSubject.Ecole;
            subject.PcsValue = exchangeSubject.PcsValue;
            subject.SexeValue = exchangeSubject.SexeValue;
            subject.NoteCode.Value = exchangeSubject.NoteCode;
            subject.NoteComprehension.Value = exchangeSubject.NoteComprehension;
            subject.NoteCubes.Value = exchangeSubject.NoteCubes;
            subject.NoteIdentificationConcepts.Value = exchangeSubject.NoteIdentificationConcepts;
            subject.NoteMatrices.Value = exchangeSubject.NoteMatrices;
            subject.NoteMemoireChiffres.Value = exchangeSubject.NoteMemoireChiffres;
            subject.NoteSequenceLettresChiffres.Value = exchangeSubject.NoteSequenceLettresChiffres;
            subject.NoteSimilitudes.Value = exchangeSubject.NoteSimilitudes;
            subject.NoteSymboles.Value = exchangeSubject.NoteSymboles;
            subject.NoteVocabulaire.Value = exchangeSubject.NoteVocabulaire;

            // Optional notes are assigned only when the file holds them, so an absent note keeps
            // whatever value a new SubjectModel starts with.
            if (exchangeSubject.NoteArithmetiques.HasValue)
            {
                subject.NoteArithmetiques.Value = exchangeSubject.NoteArithmetiques.Value;
            }
            if (exchangeSubject.NoteBarrage.HasValue)
            {
                subject.NoteBarrage.Value = exchangeSubject.NoteBarrage.Value;
            }
            if (exchangeSubject.NoteCompletionImages.HasValue)
            {
                subject.NoteCompletionImages.Value = exchangeSubject.NoteCompletionImages.Value;
            }
            if (exchangeSubject.NoteInformation.HasValue)
            {
                subject.NoteInformation.Value = exchangeSubject.NoteInformation.Value;
            }
            if (exchangeSubject.NoteRaisonnementVerbal.HasValue)
            {
                subject.NoteRaisonnementVerbal.Value = exchangeSubject.NoteRaisonnementVerbal.Value;
            }
            return subject;
        }
        #endregion
    }
}
