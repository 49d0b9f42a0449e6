/*
 * Round-trips subjects through XML export and import and through the database store, and checks
 * when a database file may replace the current one. Each test starts from a fresh data folder and
 * builds subjects with Subject, whose notes are fixed apart from an optional arithmetic note.
 * Results are read back through ExchangeManager, DatabaseInstance or DataFileManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Quavelix.Data;
using Quavelix.Data.Exchange;
using Quavelix.Domain.Exchange;
using Xunit;

namespace Quavelix.Tests
{
    [Collection("Quavelix")]
    public class ExchangeAndStoreTests
    {
        /// <summary>
        /// Each call makes a new Guid, so two subjects never share an Id, even with the same name.
        /// </summary>
        private static ExchangeSubject Subject(string nom, int? arithmetiques)
        {
            return new ExchangeSubject
            {
                Id = Guid.NewGuid(), Nom = nom, Prenom = "Léa", DateNaissance = new DateTime(2010, 3, 15), PcsValue = 2, SexeValue = 1,
                NoteCode = 9, NoteComprehension = 5, NoteCubes = 7, NoteIdentificationConcepts = 13, NoteMatrices = 7,
                NoteMemoireChiffres = 5, NoteSequenceLettresChiffres = 6, NoteSimilitudes = 12, NoteSymboles = 10, NoteVocabulaire = 7,
                NoteArithmetiques = arithmetiques
            };
        }

        [Fact]
        public void XmlImportGivesSubjectsKeepingMissingOptionalNotesEmpty()
        {
            TestData.FreshStart();
            string file = Path.Combine(DataFileManager.Instance.UserTempFolder, "Quavelix-Export.xml");
            var exported = new ExchangeDataModel { ExchangeSubjects = new List<ExchangeSubject> { Subject("Durand", 10), Subject("Petit", null) } };
            // Export, then import from the same file, keeps order, Id, birth date and notes.
            exported.ExportDatabase(file, "1.0.0");

            var subjects = new ExchangeManager().ImportDatabase(file).ToList();

            Assert.Equal(new[] { "Durand", "Petit" }, subjects.Select(s => s.Nom));
            Assert.Equal(exported.ExchangeSubjects[0].Id, subjects[0].Id);
            Assert.Equal(new DateTime(2010, 3, 15), subjects[0].DateNaissance);
            Assert.Equal(13, subjects[0].NoteIdentificationConcepts.Value);
            Assert.Equal(10, subjects[0].NoteArithmetiques.Value);
            // A subject exported with no arithmetic note comes back with a null value, not 0.
            Assert.Null(subjects[1].NoteArithmetiques.Value);
            // A missing file is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => new ExchangeManager().ImportDatabase(file + ".missing"));
        }

        [Fact]
        public void XmlStoreFileIsSavedAgainAfterItIsLoaded()
        {
            TestData.FreshStart();
            // With Initialize(true) this test writes and reads the database file as XML.
            DataFileManager.Instance.Initialize(true);
            string file = DataFileManager.Instance.DatabaseFileFullName;
            var stored = new ExchangeDataModel { ExchangeSubjects = new List<ExchangeSubject> { Subject("Durand", null) } };
            stored.ExportDatabase(file, "1.0.0");

            Assert.Equal("Durand", new ExchangeManager().ImportDatabase(file).Single().Nom);
            stored.ExchangeSubjects[0].Nom = "Martin";
            // A second export over the same file replaces the first, so only Martin is read back.
            stored.ExportDatabase(file, "1.0.0");

            Assert.Equal("Martin", new ExchangeManager().ImportDatabase(file).Single().Nom);
        }

        [Fact]
        public void DatabaseStoreSavesReplacesAndDeletesSubjects()
        {
            TestData.FreshStart();
            var database = new DatabaseInstance();
            ExchangeSubject durand = Subject("Durand", null);
            database.Save(durand);
            database.Save(Subject("Petit", 11));
            durand.NoteCode = 15;
            // Saving the same Id again replaces the stored subject, so the count stays 2 and
            // NoteCode reads 15.
            database.Save(durand);

            Assert.Equal(2, database.GetAll().Count);
            Assert.Equal(15, database.Get(durand.Id).NoteCode);
            Assert.Null(database.Get(durand.Id).NoteArithmetiques);
            Assert.Equal(new DateTime(2010, 3, 15), database.Get(durand.Id).DateNaissance);

            database.Delete(durand.Id);
            Assert.Null(database.Get(durand.Id));
            Assert.Equal("Petit", database.GetAll().Single().Nom);
        }

        [Fact]
        public void OverwriteReplacesTheDatabaseOnlyWithAnotherExistingFile()
        {
            TestData.FreshStart();
            new DatabaseInstance().Save(Subject("Ancien", null));
            string other = Path.Combine(DataFileManager.Instance.UserTempFolder, "other.db");
            // The copy holds only Ancien; Nouveau is saved to the live database after the copy is
            // taken.
            File.Copy(DataFileManager.Instance.DatabaseFileFullName, other);
            new DatabaseInstance().Save(Subject("Nouveau", null));

            Assert.False(DataFileManager.Instance.OverwriteDatabase(other + ".missing"));
            // A missing file and the live database's own path are both refused, leaving both
            // subjects.
            Assert.False(DataFileManager.Instance.OverwriteDatabase(DataFileManager.Instance.DatabaseFileFullName));
            Assert.Equal(2, new DatabaseInstance().GetAll().Count);

            Assert.True(DataFileManager.Instance.OverwriteDatabase(other));
            // Overwriting with the copy leaves only the subject saved before the copy.
            Assert.Equal("Ancien", new DatabaseInstance().GetAll().Single().Nom);
        }
    }
}
