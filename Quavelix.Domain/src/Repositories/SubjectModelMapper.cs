/*
 * Converts between the editable SubjectModel, whose notes are objects with a nullable Value, and
 * ExchangeSubject, the flat form written to the database and the exchange file. ToExchangeSubject
 * flattens the notes. CopyInto and ToSubjectModel go the other way; ToSubjectModel builds a fresh
 * model and fills it through CopyInto.
 */
using Quavelix.Data.Exchange;
using Quavelix.Domain.Models;

namespace Quavelix.Domain.Repositories
{
    /// <summary>
    /// Copies a subject between SubjectModel and the stored form, ExchangeSubject. A missing core
    /// note is stored as 0.
    /// </summary>
    internal static class SubjectModelMapper
    {
        /// <summary>
        /// Every Note property of the model has to be non-null, since each one's Value is read.
        /// </summary>
        public static ExchangeSubject ToExchangeSubject(SubjectModel model)
        {
            // Core notes go through GetValueOrDefault, while optional notes are copied as they
            // are. For example, a model with NoteCode.Value null and NoteBarrage.Value null gives
            // NoteCode 0 and NoteBarrage null. Loading that back gives NoteCode.Value 0, so an
            // unfilled core note comes back as 0 rather than empty.
            return new ExchangeSubject
            {
                Id = model.Id,
                Nom = model.Nom,
                Prenom = model.Prenom,
                DateNaissance = model.DateNaissance,
                DatePassation = model.DatePassation,
                RemarquesAnalyse = model.RemarquesAnalyse,
                RemarquesSuiviDossier = model.RemarquesSuiviDossier,
                Classe = model.Classe,
                Ecole = model.Ecole,
                PcsValue = model.PcsValue,
                SexeValue = model.SexeValue,
                NoteCode = model.NoteCode.Value.GetValueOrDefault(),
                NoteComprehension = model.NoteComprehension.Value.GetValueOrDefault(),
                NoteCubes = model.NoteCubes.Value.GetValueOrDefault(),
                NoteIdentificationConcepts = model.NoteIdentificationConcepts.Value.GetValueOrDefault(),
                NoteMatrices = model.NoteMatrices.Value.GetValueOrDefault(),
                NoteMemoireChiffres = model.NoteMemoireChiffres.Value.GetValueOrDefault(),
                NoteSequenceLettresChiffres = model.NoteSequenceLettresChiffres.Value.GetValueOrDefault(),
                NoteSimilitudes = model.NoteSimilitudes.Value.GetValueOrDefault(),
                NoteSymboles = model.NoteSymboles.Value.GetValueOrDefault(),
                NoteVocabulaire = model.NoteVocabulaire.Value.GetValueOrDefault(),
                NoteArithmetiques = model.NoteArithmetiques.Value,
                NoteBarrage = model.NoteBarrage.Value,
                NoteCompletionImages = model.NoteCompletionImages.Value,
                NoteInformation = model.NoteInformation.Value,
                NoteRaisonnementVerbal = model.NoteRaisonnementVerbal.Value
            };
        }

        /// <summary>
        /// Writes the stored values into an existing model, keeping its Note objects.
        /// </summary>
        public static void CopyInto(ExchangeSubject stored, SubjectModel model)
        {
            // Writes each Note's Value instead of replacing the Note, so the model's Note objects
            // must already exist. A null one throws NullReferenceException part-way through, after
            // the earlier fields have been set.
            model.Id = stored.Id;
            model.Nom = stored.Nom;
            model.Prenom = stored.Prenom;
            model.DateNaissance = stored.DateNaissance;
            model.DatePassation = stored.DatePassation;
            model.RemarquesAnalyse = stored.RemarquesAnalyse;
            model.RemarquesSuiviDossier = stored.RemarquesSuiviDossier;
            model.Classe = stored.Classe;
            model.Ecole = stored.Ecole;
            model.PcsValue = stored.PcsValue;
            model.SexeValue = stored.SexeValue;
            model.NoteCode.Value = stored.NoteCode;
            model.NoteComprehension.Value = stored.NoteComprehension;
            model.NoteCubes.Value = stored.NoteCubes;
            model.NoteIdentificationConcepts.Value = stored.NoteIdentificationConcepts;
            model.NoteMatrices.Value = stored.NoteMatrices;
            model.NoteMemoireChiffres.Value = stored.NoteMemoireChiffres;
            model.NoteSequenceLettresChiffres.Value = stored.NoteSequenceLettresChiffres;
            model.NoteSimilitudes.Value = stored.NoteSimilitudes;
            model.NoteSymboles.Value = stored.NoteSymboles;
            model.NoteVocabulaire.Value = stored.NoteVocabulaire;
            // Optional notes keep null; core notes always get an int, 0 included.
            model.NoteArithmetiques.Value = stored.NoteArithmetiques;
            model.NoteBarrage.Value = stored.NoteBarrage;
            model.NoteCompletionImages.Value = stored.NoteCompletionImages;
            model.NoteInformation.Value = stored.NoteInformation;
            model.NoteRaisonnementVerbal.Value = stored.NoteRaisonnementVerbal;
        }

        public static SubjectModel ToSubjectModel(ExchangeSubject stored)
        {
            // Works only if new SubjectModel() already holds the Note objects that CopyInto writes
            // into.
            var model = new SubjectModel();
            CopyInto(stored, model);
            return model;
        }
    }
}
