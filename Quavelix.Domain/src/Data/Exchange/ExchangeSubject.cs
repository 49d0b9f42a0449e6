/*
 * A plain data class read and written by XmlSerializer, both in the exchange file's list of
 * subjects and in each database row, so its public properties and their types define the stored
 * format.
 */
using System;

namespace Quavelix.Data.Exchange
{
    /// <summary>
    /// One subject in the exchange (XML) format and in the database store. The ten core subtest
    /// notes are required; the five optional ones may be missing.
    /// </summary>
    public class ExchangeSubject
    {
        /// <summary>
        /// Key of the database row; Guid.Empty when the element is absent from the XML.
        /// </summary>
        public Guid Id { get; set; }
        public string Nom { get; set; }
        public string Prenom { get; set; }
        public DateTime? DateNaissance { get; set; }
        public DateTime? DatePassation { get; set; }
        public string RemarquesAnalyse { get; set; }
        public string RemarquesSuiviDossier { get; set; }
        public string Classe { get; set; }
        public string Ecole { get; set; }
        public int PcsValue { get; set; }
        public int SexeValue { get; set; }

        /// <summary>
        /// Plain ints: an element absent from the XML deserializes as 0, so a 0 cannot be told
        /// apart from a missing note.
        /// </summary>
        public int NoteCode { get; set; }
        public int NoteComprehension { get; set; }
        public int NoteCubes { get; set; }
        public int NoteIdentificationConcepts { get; set; }
        public int NoteMatrices { get; set; }
        public int NoteMemoireChiffres { get; set; }
        public int NoteSequenceLettresChiffres { get; set; }
        public int NoteSimilitudes { get; set; }
        public int NoteSymboles { get; set; }
        public int NoteVocabulaire { get; set; }

        /// <summary>
        /// Nullable, so a missing note stays null through save and load.
        /// </summary>
        public int? NoteArithmetiques { get; set; }
        public int? NoteBarrage { get; set; }
        public int? NoteCompletionImages { get; set; }
        public int? NoteInformation { get; set; }
        public int? NoteRaisonnementVerbal { get; set; }
    }
}
