/*
 * Writes subjects into two named tables of an existing spreadsheet: one row per subject of
 * identity and index values in ArchivesTable, and one row per subject of the fifteen subtest notes
 * in NotesTable. When anonymous export is asked, the surname and first name in both tables are
 * replaced by a fixed placeholder while every other column, birth date included, is written
 * unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using Quavelix.Domain.Tools;
using Quavelix.Domain.ViewModels;
using ExtremeML.Packaging;

namespace Quavelix.Domain.Exchange
{
    public class ExcelExportManager
    {
        #region Public methods
        public void ExportLogbook(string targetExportFile, IEnumerable<SubjectViewModel> allSubjects, bool isAnonymous)
        {
            // The sequence is read twice, once per table, so it is materialized once here; a list
            // passed in is reused as is, and both tables get their rows in the same subject order.
            var subjects = allSubjects as IList<SubjectViewModel> ?? allSubjects.ToList();
            // With no subjects the method returns before opening the file, leaving it untouched.
            if (subjects.Count == 0)
            {
                return;
            }

            using (SpreadsheetDocumentWrapper document = SpreadsheetDocumentWrapper.Open(targetExportFile))
            {
                var archivesTable = document.WorkbookPart.GetTablePart("ArchivesTable").Table;
                // Each object array is one row whose position order sets the column order, so
                // adding or moving a value here shifts every later column; indices contribute
                // their Value, notes their Value in the second table.
                var archivesContent = subjects.Select(element => new object[]
                    {
                        isAnonymous ? "Anonyme" : element.Model.Nom, 
                        isAnonymous ? "Anonyme" : element.Model.Prenom, 
                        element.Model.Age,
                        element.Model.DateNaissance,
                        Utils.GetSexe(element.Model.SexeType),
                        element.Model.DatePassation,
                        element.Qit.Value,
                        element.Iag.Value,
                        element.Qifa.Value,
                        element.Icv.Value,
                        element.Irp.Value,
                        element.Imt.Value,
                        element.Ivt.Value
                    }).ToArray();
                archivesTable.Fill(archivesContent);

                var notesTable = document.WorkbookPart.GetTablePart("NotesTable").Table;

                var notesContent = subjects.Select(element => new object[]
                    {
                        isAnonymous ? "Anonyme" : element.Model.Nom, 
                        isAnonymous ? "Anonyme" : element.Model.Prenom, 
                        element.Model.NoteSimilitudes.Value,
                        element.Model.NoteVocabulaire.Value,
                        element.Model.NoteComprehension.Value,
                        element.Model.NoteInformation.Value,
                        element.Model.NoteRaisonnementVerbal.Value,
                        element.Model.NoteCubes.Value,
                        element.Model.NoteIdentificationConcepts.Value,
                        element.Model.NoteMatrices.Value,
                        element.Model.NoteCompletionImages.Value,
                        element.Model.NoteMemoireChiffres.Value,
                        element.Model.NoteSequenceLettresChiffres.Value,
                        element.Model.NoteArithmetiques.Value,
                        element.Model.NoteCode.Value,
                        element.Model.NoteSymboles.Value,
                        element.Model.NoteBarrage.Value
                    }).ToArray();
                notesTable.Fill(notesContent);
            }
        }
        #endregion Public methods
    }
}
