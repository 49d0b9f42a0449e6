/*
 * Main drives the domain singletons in a fixed order. It initialises the configuration, saves user
 * options and validates a licence key. It then stores one subject in the database, exports all
 * subjects to an XML file and imports that file again. For each imported subject it prints the age
 * and looks up an index from the sum of three scores. Temporary data is cleared last, after the
 * export file has been read back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Quavelix.Data;
using Quavelix.Data.Entities;
using Quavelix.Data.Exchange;
using Quavelix.Domain.Configuration;
using Quavelix.Domain.Exchange;
using Quavelix.Domain.Models;
using Quavelix.Domain.Tools;
using Quavelix.Domain.Tools.Managers;

namespace Quavelix.Example
{
    /// <summary>
    /// Runs the parts of Quavelix.Domain that need no WPF: start-up, options, licence, the NDB
    /// store, XML export and import, the norm table and the age text.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            ConfigurationManager configuration = ConfigurationManager.Instance;
            // Initialize runs before any configuration value is read below.
            configuration.Initialize();
            Console.WriteLine("Version {0} ({1}), first use: {2}", configuration.CurrentVersion, configuration.CurrentVersionDate, configuration.IsFirstUse);
            Console.WriteLine("Database: {0}", DataFileManager.Instance.DatabaseFileFullName);

            configuration.UserSettings.SetUserInfos(new UserInfos { Titre = "Psychologue", Nom = "Martin", Prenom = "Anne", Email = "anne@example.org" });
            // The user info set just above is only written to the settings file by SaveSettings.
            configuration.SaveSettings();
            Console.WriteLine("Options saved to {0}", DataFileManager.Instance.SettingsFileFullName);

            bool valid = LicenceManager.Instance.Validate("ABCDE-FGHIJ-KLMNO-PQRST");
            // AllowedSubjectsCount is read after Validate has run on the key.
            Console.WriteLine("Licence key valid: {0}, subjects allowed: {1}", valid, LicenceManager.Instance.AllowedSubjectsCount);

            // The Id is fixed, so each run saves a subject with the same identity.
            var subject = new ExchangeSubject
            {
                Id = new Guid("6f1c9f0e-3c55-4a0b-9c1e-1d2f3a4b5c6d"), Nom = "Durand", Prenom = "Léa", DateNaissance = new DateTime(2010, 3, 15),
                NoteSimilitudes = 12, NoteVocabulaire = 7, NoteComprehension = 5, NoteCubes = 7, NoteIdentificationConcepts = 13,
                NoteMatrices = 7, NoteMemoireChiffres = 5, NoteSequenceLettresChiffres = 6, NoteCode = 9, NoteSymboles = 10
            };
            var database = new DatabaseInstance();
            database.Save(subject);
            Console.WriteLine("Subjects in the database: {0}", database.GetAll().Count);

            string exportFile = Path.Combine(DataFileManager.Instance.UserTempFolder, "Quavelix-Export.xml");
            // Every subject in the database is exported, tagged with the current version. The same
            // file is then imported back.
            new ExchangeDataModel { ExchangeSubjects = database.GetAll() }.ExportDatabase(exportFile, configuration.CurrentVersion);
            List<SubjectModel> imported = new ExchangeManager().ImportDatabase(exportFile).ToList();
            foreach (SubjectModel model in imported)
            {
                // DateNaissance.Value throws if an imported subject has no birth date. The sample
                // subject has one.
                Console.WriteLine("Imported: {0} {1}, age on 2018-05-20: {2}", model.Prenom, model.Nom, Utils.GetAge(new DateTime(2018, 5, 20), model.DateNaissance.Value));
                // For the sample subject the sum is 12 + 7 + 5 = 24 (similarities, vocabulary,
                // comprehension).
                int somme = model.NoteSimilitudes.Value.Value + model.NoteVocabulaire.Value.Value + model.NoteComprehension.Value.Value;
                Indice icv = AnnexeManager.Instance.GetIndice(IndiceType.Icv, somme);
                Console.WriteLine("ICV (placeholder norms) for sum {0}: {1}, interval {2}, percentile {3}", somme, icv.Value, icv.Range, icv.RangPercentile);
            }

            configuration.ClearTempData();
        }
    }
}
