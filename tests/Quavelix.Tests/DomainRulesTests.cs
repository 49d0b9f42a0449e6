/*
 * Checks domain rules that need no stored data: licence keys, norm-table lookups for indices, note
 * validation and comparison, note change notifications and the age text. Each test calls the
 * singletons or models directly and compares results with fixed values.
 */
using System;
using Quavelix.Domain.Enums;
using Quavelix.Domain.Models;
using Quavelix.Domain.Tools;
using Quavelix.Domain.Tools.Managers;
using Xunit;

namespace Quavelix.Tests
{
    [Collection("Quavelix")]
    public class DomainRulesTests
    {
        [Fact]
        public void LicenceStandInRefusesEveryKeyAndLeavesTheQuota()
        {
            var licence = LicenceManager.Instance;
            // Null, empty and well-formed keys are all refused, and the quota stays at 0 allowed
            // subjects.
            Assert.False(licence.Validate(null));
            Assert.False(licence.Validate(""));
            Assert.False(licence.Validate("ABCDE-FGHIJ-KLMNO-PQRST"));
            Assert.Equal(0, licence.AllowedSubjectsCount);
            Assert.Equal(3, licence.LimitToShowWarning);
        }

        [Fact]
        public void AnnexLookupFillsTheIndiceFromTheNormTable()
        {
            // For Icv the sum 30 gives value 100, range 93-107 and percentile 50 from the norm
            // table.
            Indice icv = AnnexeManager.Instance.GetIndice(IndiceType.Icv, 30);
            Assert.True(icv.IsAvailable);
            Assert.Equal(100, icv.Value);
            Assert.Equal("93-107", icv.Range);
            Assert.Equal("50", icv.RangPercentile);

            // A sum outside the table leaves the indice unavailable and says why.
            Indice outside = AnnexeManager.Instance.GetIndice(IndiceType.Imt, 60);
            Assert.False(outside.IsAvailable);
            // The tooltip names the sum that had no row, here Somme=60.
            Assert.Contains("Somme=60", outside.UnavailableToolTip);

            // Filled again with a sum outside the table, a filled indice no longer counts as available.
            AnnexeManager.Instance.InitializeIndice(icv, 60);
            Assert.False(icv.IsAvailable);

            // Qit with sum 0 throws ApplicationException, and a default Indice has no supported
            // type.
            Assert.Throws<ApplicationException>(() => AnnexeManager.Instance.GetIndice(IndiceType.Qit, 0));
            Assert.Throws<NotSupportedException>(() => AnnexeManager.Instance.InitializeIndice(new Indice(), 10));
        }

        [Fact]
        public void NotesOutOfRangeOrMissingAreListedAsInvalid()
        {
            var subject = new SubjectModel();
            foreach (Note note in subject.GetAllNotes())
            {
                // Every note starts valid at 10, then Cubes is set above the range and Code and
                // Barrage are emptied.
                note.Value = 10;
            }
            subject.NoteCubes.Value = 20;
            subject.NoteCode.Value = null;
            subject.NoteBarrage.Value = null;

            string message = null;
            foreach (Note note in subject.GetAllNotes())
            {
                // The indexer returns an error text or null, and the loop keeps the last text
                // found.
                message = note["Value"] ?? message;
            }

            Assert.Equal("Veuillez saisir une valeur comprise entre 1 et 19", message);
            Assert.False(subject.AreNotesValid);
            // Cubes (20 > 19) and Code (empty) are invalid; Barrage is also empty but not listed,
            // so it may be left blank.
            Assert.Equal(new[] { "Code", "Cubes" }, subject.GetInvalidNotes());
            // The message is a header line, then one "- name" line per invalid note, each ending
            // with NewLine.
            Assert.Equal("Veuillez corriger les champs suivants :" + Environment.NewLine + "- Code" + Environment.NewLine + "- Cubes" + Environment.NewLine,
                         Utils.GetInvalidNotesTextMessage(subject.GetInvalidNotes()));

            var copy = new SubjectModel();
            copy.ImportNoteValues(subject);
            // ImportNoteValues copies the values; after one note changes, HasSameNotes turns
            // false.
            Assert.True(copy.HasSameNotes(subject));
            copy.NoteBarrage.Value = 4;
            Assert.False(copy.HasSameNotes(subject));
        }

        [Fact]
        public void NoteStateChangeRefreshesItsStrongAndWeakFlags()
        {
            var note = new Note();
            var raised = new System.Collections.Generic.List<string>();
            note.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            note.State = NoteState.Strong;
            // Setting State raises its own change, then the two derived flags in that order.
            Assert.Equal(new[] { "State", "IsStrongPoint", "IsWeakPoint" }, raised);
        }

        [Fact]
        public void AgeCountsYearsMonthsAndDaysFromTheBirthDate()
        {
            // From 2010-03-15: 2018-03-15 is 8 years, then 05-15 is 2 months, then 5 more days to
            // the 20th.
            Assert.Equal("8 ans, 2 mois, 5 jours", Utils.GetAge(new DateTime(2018, 5, 20), new DateTime(2010, 3, 15)));
            // One year and one day take the singular "an" and "jour"; zero takes the plural.
            Assert.Equal("1 an, 0 mois, 1 jour", Utils.GetAge(new DateTime(2011, 3, 16), new DateTime(2010, 3, 15)));
            Assert.Equal("9 ans, 0 mois, 0 jours", Utils.GetAge(new DateTime(2019, 3, 15), new DateTime(2010, 3, 15)));
            // End of month: the anniversaries stay on the birth day, not on a drifting one.
            Assert.Equal("0 ans, 2 mois, 0 jours", Utils.GetAge(new DateTime(2018, 3, 31), new DateTime(2018, 1, 31)));
            Assert.Equal("0 ans, 4 mois, 0 jours", Utils.GetAge(new DateTime(2018, 5, 31), new DateTime(2018, 1, 31)));
            // A date before the birth date gives "Age invalide".
            Assert.Equal("Age invalide", Utils.GetAge(new DateTime(2010, 3, 14), new DateTime(2010, 3, 15)));
        }
    }
}
