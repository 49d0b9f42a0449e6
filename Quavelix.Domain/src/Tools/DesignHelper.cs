/*
 * Fills an existing subject model in place with a time-based name and fixed sample notes.
 */
using System;
using Quavelix.Domain.Models;

namespace Quavelix.Domain.Tools
{
    internal static class DesignHelper
    {
        #region Methods

        public static void FillWithDemoData(SubjectModel subjectModel)
        {
            // Millisecond runs from 0 to 999, so successive calls usually produce different names,
            // though two calls can repeat one.
            int value = DateTime.Now.Millisecond;

            subjectModel.Nom = "Nom " + value;
            subjectModel.Prenom = "Prenom " + value;

            subjectModel.NoteArithmetiques.Value = 10;
            // Barrage is the only note set to empty, so the sample has one missing note among
            // fifteen. The other assignments overwrite any earlier values.
            subjectModel.NoteBarrage.Value = null;
            subjectModel.NoteCode.Value = 9;
            subjectModel.NoteCompletionImages.Value = 15;
            subjectModel.NoteComprehension.Value = 5;
            subjectModel.NoteCubes.Value = 7;
            subjectModel.NoteIdentificationConcepts.Value = 13;
            subjectModel.NoteInformation.Value = 4;
            subjectModel.NoteMatrices.Value = 7;
            subjectModel.NoteMemoireChiffres.Value = 5;
            subjectModel.NoteRaisonnementVerbal.Value = 12;
            subjectModel.NoteSequenceLettresChiffres.Value = 6;
            subjectModel.NoteSimilitudes.Value = 12;
            subjectModel.NoteSymboles.Value = 10;
            subjectModel.NoteVocabulaire.Value = 7;
        }
        #endregion
    }
}
