/*
 * SubjectModel holds one test subject's identity fields and the fifteen subtest Note objects
 * created in its constructor, for binding in a WPF interface. Each setter raises PropertyChanged,
 * and setting a birth or test date also announces the ages derived from them. Validation follows
 * IDataErrorInfo: the indexer checks Nom and Prenom, caches the results in flags and publishes
 * AreGeneralPropertiesValid, while ValidateNotes checks every note and records the names of
 * failing ones. GetAllNotes, ImportNoteValues and HasSameNotes walk the same fifteen notes in the
 * same order to list, copy or compare note values between two subjects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows.Input;
using Quavelix.Domain.Enums;
using Quavelix.Domain.Models;
using Quavelix.Domain.Tools;

namespace Quavelix.Domain.Models
{
    /// <summary>
    /// Classe de modèle représentant un sujet.
    /// </summary>
    public class SubjectModel : INotifyPropertyChanged, IDataErrorInfo
    {
        #region constructeurs

        /// <summary>
        /// Constructeur par défaut.
        /// </summary>
        public SubjectModel()
        {
            // Each note gets Owner = this as a back-reference to this subject. The ten notes built
            // with IsRequired = true are the same ten that Get10SubtestsNotes returns and
            // GetNoteTreshold gives a threshold for. No handler can be attached yet, so the
            // PropertyChanged events raised by these setters reach no one.
            NoteCode = new Note()
                {
                    Name = Consts.CodeName,
                    Abbrev = Consts.CodeAbbrev,
                    IsRequired = true,
                    Owner = this
                };

            NoteComprehension = new Note()
                {
                    Name = Consts.ComprehensionName,
                    Abbrev = Consts.ComprehensionAbbrev,
                    IsRequired = true,
                    Owner = this
                };

            NoteCubes = new Note()
                {
                    Name = Consts.CubesName,
                    Abbrev = Consts.CubesAbbrev,
                    IsRequired = true,
                    Owner = this
                };

            NoteIdentificationConcepts = new Note()
                {
                    Name = Consts.IdentificationConceptsName,
                    Abbrev = Consts.IdentificationConceptsAbbrev,
                    IsRequired = true,
                    Owner = this
                };

            NoteMatrices = new Note()
                {
                    Name = Consts.MatricesName,
                    Abbrev = Consts.MatricesAbbrev,
                    IsRequired = true,
                    Owner = this
                };

            NoteMemoireChiffres = new Note()
                {
                    Name = Consts.MemoireChiffresName,
                    Abbrev = Consts.MemoireChiffresAbbrev,
                    IsRequired = true,
                    Owner = this
                };

            NoteSequenceLettresChiffres = new Note()
                {
                    Name = Consts.SequenceLettresChiffresName,
                    Abbrev = Consts.SequenceLettresChiffresAbbrev,
                    IsRequired = true,
                    Owner = this
                };

            NoteSimilitudes = new Note()
                {
                    Name = Consts.SimilitudesName,
                    Abbrev = Consts.SimilitudesAbbrev,
                    IsRequired = true,
                    Owner = this
                };

            NoteSymboles = new Note()
                {
                    Name = Consts.SymbolesName,
                    Abbrev = Consts.SymbolesAbbrev,
                    IsRequired = true,
                    Owner = this
                };

            NoteVocabulaire = new Note()
                {
                    Name = Consts.VocabulaireName,
                    Abbrev = Consts.VocabulaireAbbrev,
                    IsRequired = true,
                    Owner = this
                };

            // The remaining five notes are created without setting IsRequired, so they keep
            // whatever default Note gives that property, and GetNoteTreshold returns
            // double.MaxValue for them.
            NoteCompletionImages = new Note()
                {
                    Name = Consts.CompletionImagesName,
                    Abbrev = Consts.CompletionImagesAbbrev,
                    Owner = this
                };

            NoteBarrage = new Note()
                {
                    Name = Consts.BarrageName,
                    Abbrev = Consts.BarrageAbbrev,
                    Owner = this
                };

            NoteInformation = new Note()
                {
                    Name = Consts.InformationName,
                    Abbrev = Consts.InformationAbbrev,
                    Owner = this
                };

            NoteArithmetiques = new Note()
                {
                    Name = Consts.ArithmetiquesName,
                    Abbrev = Consts.ArithmetiquesAbbrev,
                    Owner = this
                };

            NoteRaisonnementVerbal = new Note()
                {
                    Name = Consts.RaisonnementVerbalName,
                    Abbrev = Consts.RaisonnementVerbalAbbrev,
                    Owner = this
                };
        }
        #endregion

        #region Identification du sujet

        #region Properties

        /// <summary>
        /// These backing fields are only reached through the properties below, so every change is
        /// announced to bound views.
        /// </summary>
        private string _nom;
        private string _prenom;
        private DateTime? _dateNaissance;
        private DateTime? _datePassation;
        private string _remarquesAnalyse;
        private string _remarquesSuiviDossier;
        private string _classe;
        private string _ecole;
        private PcsType _pcsType;
        private SexeType _sexeType;
        /// <summary>
        /// The two flags start false and are updated only when the indexer validates that column.
        /// So AreGeneralPropertiesValid stays false until both Nom and Prenom have been checked at
        /// least once.
        /// </summary>
        private bool _isNomValid;
        private bool _isPrenomValid;

        /// <summary>
        /// Id raises no change notification, unlike the other identity properties.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// This message is the same text that ValidateNom returns, which is what the indexer hands
        /// to the binding.
        /// </summary>
        [Required(ErrorMessage = "Veuillez saisir le nom du sujet")]
        public string Nom
        {
            get { return _nom; }
            set
            {
                // The event is raised even when the new value equals the old one, unlike the
                // guarded setters of Classe and Ecole.
                _nom = value;
                RaisePropertyChanged("Nom");
            }
        }

        [Required(ErrorMessage = "Veuillez saisir le prénom du sujet")]
        public string Prenom
        {
            get { return _prenom; }
            set
            {
                _prenom = value;
                RaisePropertyChanged("Prenom");
            }
        }

        public DateTime? DateNaissance
        {
            get { return _dateNaissance; }
            set
            {
                // Age and AgePassation are computed from this date, so they are announced too and
                // bound views re-read them.
                _dateNaissance = value;
                RaisePropertyChanged("DateNaissance");
                RaisePropertyChanged("Age");
                RaisePropertyChanged("AgePassation");
            }
        }

        /// <summary>
        /// Age is measured against DateTime.Now at each read and is null without a birth date. It
        /// is only announced when DateNaissance changes, so a bound view does not refresh it as
        /// time passes.
        /// </summary>
        public string Age
        {
            get
            {
                if (!DateNaissance.HasValue)
                    return null;

                return Utils.GetAge(DateTime.Now, DateNaissance.Value);
            }
        }

        /// <summary>
        /// AgePassation needs both dates and returns null if either is missing, for example when
        /// only the birth date has been entered.
        /// </summary>
        public string AgePassation
        {
            get
            {
                if (!DatePassation.HasValue || !DateNaissance.HasValue)
                    return null;

                return Utils.GetAge(DatePassation.Value, DateNaissance.Value);
            }
        }



        public DateTime? DatePassation
        {
            get { return _datePassation; }
            set
            {
                // Only AgePassation depends on the test date; Age uses the current time, so it is
                // not announced here.
                _datePassation = value;
                RaisePropertyChanged("DatePassation");
                RaisePropertyChanged("AgePassation");
            }
        }

        public string RemarquesAnalyse
        {
            get { return _remarquesAnalyse; }
            set
            {
                _remarquesAnalyse = value;
                RaisePropertyChanged("RemarquesAnalyse");
            }
        }

        public string RemarquesSuiviDossier
        {
            get { return _remarquesSuiviDossier; }
            set
            {
                _remarquesSuiviDossier = value;
                RaisePropertyChanged("RemarquesSuiviDossier");
            }
        }

        public string Classe
        {
            get
            {
                return _classe;
            }
            set
            {
                // An unchanged value, compared with string ==, returns early so no event is
                // raised.
                if (_classe == value)
                    return;

                _classe = value;
                RaisePropertyChanged("Classe");
            }
        }
        public string Ecole
        {
            get
            {
                return _ecole;
            }
            set
            {
                if (_ecole == value)
                    return;
                
                _ecole = value;
                RaisePropertyChanged("Ecole");
            }
        }
        /// <summary>
        /// PcsValue is an integer view of PcsType. Its setter goes through PcsType, so a "PcsType"
        /// event is raised but none named "PcsValue". The cast does not check the value, so an
        /// integer with no matching enum member is stored as is.
        /// </summary>
        public int PcsValue
        {
            get
            {
                return (int)PcsType;
            }
            set
            {
                PcsType = (PcsType)value;
            }
        }
        public PcsType PcsType
        {
            get
            {
                return _pcsType;
            }
            set
            {
                _pcsType = value;
                RaisePropertyChanged("PcsType");
            }
        }
        /// <summary>
        /// SexeValue works like PcsValue: the setter raises only the "SexeType" event, and any
        /// integer is cast without a check.
        /// </summary>
        public int SexeValue
        {
            get { return (int)SexeType; }
            set { SexeType = (SexeType)value; }
        }
        public SexeType SexeType
        {
            get
            {
                return _sexeType;
            }
            set
            {
                _sexeType = value;
                RaisePropertyChanged("SexeType");
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event is raised only when at least one handler is attached; with none, the call does
        /// nothing.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region Validation

        #region Individual property validation


        /// <summary>
        /// Null and empty names both fail, but a name of only spaces passes. A valid name returns
        /// string.Empty rather than null, and each call also rewrites _isNomValid.
        /// </summary>
        private string ValidateNom()
        {
            if (string.IsNullOrEmpty(Nom))
            {
                _isNomValid = false;
                return "Veuillez saisir le nom du sujet";
            }
            _isNomValid = true;
            return string.Empty;
        }


        /// <summary>
        /// Same rules as ValidateNom, applied to Prenom and the _isPrenomValid flag.
        /// </summary>
        private string ValidatePrenom()
        {
            if (string.IsNullOrEmpty(Prenom))
            {
                _isPrenomValid = false;
                return "Veuillez saisir le prénom du sujet";
            }
            _isPrenomValid = true;
            return string.Empty;
        }
        #endregion

        /// <summary>
        /// The binding engine calls the indexer once per bound column. Unknown columns return null
        /// but still recompute AreGeneralPropertiesValid from the cached flags. For example, after
        /// Nom = "Durand" is validated while Prenom has never been, the flags are true and false,
        /// so the result stays false. CommandManager.InvalidateRequerySuggested then makes WPF ask
        /// its commands to re-evaluate whether they can execute.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string error = null;

                switch (columnName)
                {
                    case "Nom":
                        error = ValidateNom();
                        break;

                    case "Prenom":
                        error = ValidatePrenom();
                        break;

                    default:
                        error = null;
                        break;

                }
                AreGeneralPropertiesValid = _isNomValid && _isPrenomValid;
                CommandManager.InvalidateRequerySuggested();

                return error;
            }
        }

        /// <summary>
        /// Reading Error validates both names through the indexer, so it also refreshes both flags.
        /// With both names empty it returns the two messages joined by Environment.NewLine; with
        /// both filled it returns an empty string.
        /// </summary>
        public string Error
        {
            get
            {
                var errors = new List<string>();
                string nomError = this["Nom"];
                string prenomError = this["Prenom"];

                if (!string.IsNullOrEmpty(nomError))
                    errors.Add(nomError);

                if (!string.IsNullOrEmpty(prenomError))
                    errors.Add(prenomError);

                return string.Join(Environment.NewLine, errors);
            }
        }

        /// <summary>
        /// The equality guard keeps the frequent indexer calls from raising an event when validity
        /// has not changed.
        /// </summary>
        public bool AreGeneralPropertiesValid
        {
            get { return _areGeneralPropertiesValid; }
            set
            {
                if (_areGeneralPropertiesValid == value)
                    return;

                _areGeneralPropertiesValid = value;
                RaisePropertyChanged("AreGeneralPropertiesValid");
            }
        }

        private bool _areGeneralPropertiesValid;

        /// <summary>
        /// There is no equality guard here, so every ValidateNotes call raises an AreNotesValid
        /// event.
        /// </summary>
        public bool AreNotesValid
        {
            get { return _areNotesValid; }
            set
            {
                _areNotesValid = value;
                RaisePropertyChanged("AreNotesValid");
            }
        }

        private bool _areNotesValid;

        /// <summary>
        /// The list is created once and reused: ValidateNotes clears and refills this same
        /// instance.
        /// </summary>
        private readonly List<string> _invalidNotes = new List<string>();

        /// <summary>
        /// The caller gets the live internal list, not a copy, so a list held by a caller changes
        /// with the next ValidateNotes call.
        /// </summary>
        public List<string> GetInvalidNotes()
        {
            return _invalidNotes;
        }

        /// <summary>
        /// The names are recorded in GetAllNotes order. For example, if NoteCubes and NoteCode are
        /// invalid, the list holds Code's name, then Cubes'. AreNotesValid ends true only when no
        /// note failed. A note property set to null would throw here, because IsValid is read on
        /// each entry.
        /// </summary>
        internal void ValidateNotes()
        {
            //On valide l'ensemble des notes et on stocke les notes non valides
            var isOk = true;
            _invalidNotes.Clear();

            foreach (Note note in GetAllNotes())
            {
                if (!note.IsValid)
                {
                    isOk = false;
                    _invalidNotes.Add(note.Name);
                }
            }
            AreNotesValid = isOk;
        }

        #endregion

        #endregion

        #region Subtests Notes

        #region Properties

        /// <summary>
        /// The setters below accept any Note, null included, and do not set its Owner; only the
        /// constructor links notes to this subject.
        /// </summary>
        private Note _noteArithmetiques;
        private Note _noteBarrage;
        private Note _noteCode;
        private Note _noteCompletionImages;
        private Note _noteComprehension;
        private Note _noteCubes;
        private Note _noteIdentificationConcepts;
        private Note _noteInformation;
        private Note _noteMatrices;
        private Note _noteMemoireChiffres;
        private Note _noteRaisonnementVerbal;
        private Note _noteSequenceLettresChiffres;
        private Note _noteSimilitudes;
        private Note _noteSymboles;
        private Note _noteVocabulaire;

        public Note NoteArithmetiques
        {
            get { return _noteArithmetiques; }
            set
            {
                _noteArithmetiques = value;
                RaisePropertyChanged("NoteArithmetiques");
            }
        }

        public Note NoteBarrage
        {
            get { return _noteBarrage; }
            set
            {
                _noteBarrage = value;
                RaisePropertyChanged("NoteBarrage");
            }
        }

        public Note NoteCode
        {
            get { return _noteCode; }
            set
            {
                _noteCode = value;
                RaisePropertyChanged("NoteCode");
            }
        }

        public Note NoteCompletionImages
        {
            get { return _noteCompletionImages; }
            set
            {
                _noteCompletionImages = value;
                RaisePropertyChanged("NoteCompletionImages");
            }
        }

        public Note NoteComprehension
        {
            get { return _noteComprehension; }
            set
            {
                _noteComprehension = value;
                RaisePropertyChanged("NoteComprehension");
            }
        }

        public Note NoteCubes
        {
            get { return _noteCubes; }
            set
            {
                _noteCubes = value;
                RaisePropertyChanged("NoteCubes");
            }
        }

        public Note NoteIdentificationConcepts
        {
            get { return _noteIdentificationConcepts; }
            set
            {
                _noteIdentificationConcepts = value;
                RaisePropertyChanged("NoteIdentificationConcepts");
            }
        }

        public Note NoteInformation
        {
            get { return _noteInformation; }
            set
            {
                _noteInformation = value;
                RaisePropertyChanged("NoteInformation");
            }
        }

        public Note NoteMatrices
        {
            get { return _noteMatrices; }
            set
            {
                _noteMatrices = value;
                RaisePropertyChanged("NoteMatrices");
            }
        }

        public Note NoteMemoireChiffres
        {
            get { return _noteMemoireChiffres; }
            set
            {
                _noteMemoireChiffres = value;
                RaisePropertyChanged("NoteMemoireChiffres");
            }
        }

        public Note NoteRaisonnementVerbal
        {
            get { return _noteRaisonnementVerbal; }
            set
            {
                _noteRaisonnementVerbal = value;
                RaisePropertyChanged("NoteRaisonnementVerbal");
            }
        }

        public Note NoteSequenceLettresChiffres
        {
            get { return _noteSequenceLettresChiffres; }
            set
            {
                _noteSequenceLettresChiffres = value;
                RaisePropertyChanged("NoteSequenceLettresChiffres");
            }
        }

        public Note NoteSimilitudes
        {
            get { return _noteSimilitudes; }
            set
            {
                _noteSimilitudes = value;
                RaisePropertyChanged("NoteSimilitudes");
            }
        }

        public Note NoteSymboles
        {
            get { return _noteSymboles; }
            set
            {
                _noteSymboles = value;
                RaisePropertyChanged("NoteSymboles");
            }
        }

        public Note NoteVocabulaire
        {
            get { return _noteVocabulaire; }
            set
            {
                _noteVocabulaire = value;
                RaisePropertyChanged("NoteVocabulaire");
            }
        }

        #endregion

        /// <summary>
        /// A new list is built on each call, so callers may change it freely without affecting the
        /// subject. The fifteen notes follow the same order as ImportNoteValues and HasSameNotes.
        /// </summary>
        public IEnumerable<Note> GetAllNotes()
        {
            return new List<Note>()
                {
                    NoteArithmetiques,
                    NoteBarrage,
                    NoteCode,
                    NoteCompletionImages,
                    NoteComprehension,
                    NoteCubes,
                    NoteIdentificationConcepts,
                    NoteInformation,
                    NoteMatrices,
                    NoteMemoireChiffres,
                    NoteRaisonnementVerbal,
                    NoteSequenceLettresChiffres,
                    NoteSimilitudes,
                    NoteSymboles,
                    NoteVocabulaire
                };
        }

        /// <summary>
        /// These are the ten notes created with IsRequired = true, in a different order from
        /// GetAllNotes. They are also the only notes GetNoteTreshold gives a threshold for.
        /// </summary>
        public List<Note> Get10SubtestsNotes()
        {
            return new List<Note>
                {
                    NoteSimilitudes,
                    NoteVocabulaire,
                    NoteComprehension,
                    NoteCubes,
                    NoteIdentificationConcepts,
                    NoteMatrices,
                    NoteMemoireChiffres,
                    NoteSequenceLettresChiffres,
                    NoteCode,
                    NoteSymboles
                };
        }

        /// <summary>
        /// The argument is matched against each of the ten properties with ==. Any note that
        /// matches none, such as NoteBarrage, gets double.MaxValue.
        /// </summary>
        public double GetNoteTreshold(Note note)
        {
            if (note == NoteSimilitudes)
                return Consts.SeuilSimilitudes;
            if (note == NoteVocabulaire)
                return Consts.SeuilVocabulaire;
            if (note == NoteComprehension)
                return Consts.SeuilComprehension;
            if (note == NoteCubes)
                return Consts.SeuilCubes;
            if (note == NoteIdentificationConcepts)
                return Consts.SeuilIdentificationConcepts;
            if (note == NoteMatrices)
                return Consts.SeuilMatrices;
            if (note == NoteMemoireChiffres)
                return Consts.SeuilMemoireChiffres;
            if (note == NoteSequenceLettresChiffres)
                return Consts.SeuilSequenceLettresChiffres;
            if (note == NoteCode)
                return Consts.SeuilCode;
            if (note == NoteSymboles)
                return Consts.SeuilSymboles;
            return double.MaxValue;
        }
        /// <summary>
        /// Importe les valeurs de notes du sujet spécifié.
        /// </summary>
        /// <param name="source">Note possédant les valeurs de notes recherchées.</param>
        /// <param name="target">Note devant recevoir la valeur.</param>
        private void ImportNoteValue(Note source, Note target)
        {
            // Only Value is copied; the target keeps its own Name, Abbrev, IsRequired and Owner.
            target.Value = source.Value;
        }

        /// <summary>
        /// Each of the fifteen notes takes the value of the matching note in model. model and its
        /// notes must not be null, or the first property access throws NullReferenceException.
        /// </summary>
        public void ImportNoteValues(SubjectModel model)
        {
            ImportNoteValue(model.NoteArithmetiques, NoteArithmetiques);
            ImportNoteValue(model.NoteBarrage, NoteBarrage);
            ImportNoteValue(model.NoteCode, NoteCode);
            ImportNoteValue(model.NoteCompletionImages, NoteCompletionImages);
            ImportNoteValue(model.NoteComprehension, NoteComprehension);
            ImportNoteValue(model.NoteCubes, NoteCubes);
            ImportNoteValue(model.NoteIdentificationConcepts, NoteIdentificationConcepts);
            ImportNoteValue(model.NoteInformation, NoteInformation);
            ImportNoteValue(model.NoteMatrices, NoteMatrices);
            ImportNoteValue(model.NoteMemoireChiffres, NoteMemoireChiffres);
            ImportNoteValue(model.NoteRaisonnementVerbal, NoteRaisonnementVerbal);
            ImportNoteValue(model.NoteSequenceLettresChiffres, NoteSequenceLettresChiffres);
            ImportNoteValue(model.NoteSimilitudes, NoteSimilitudes);
            ImportNoteValue(model.NoteSymboles, NoteSymboles);
            ImportNoteValue(model.NoteVocabulaire, NoteVocabulaire);
        }
        /// <summary>
        /// Indique si tous les objets Note de ce sujet ont la même valeur que ceux du sujet fourni en entrée.
        /// </summary>
        public bool HasSameNotes(SubjectModel model)
        {
            // The && chain stops at the first note whose value differs. What counts as the same
            // value is left to Note.HasSameValue.
            return
                NoteArithmetiques.HasSameValue(model.NoteArithmetiques) &&
                NoteBarrage.HasSameValue(model.NoteBarrage) &&
                NoteCode.HasSameValue(model.NoteCode) &&
                NoteCompletionImages.HasSameValue(model.NoteCompletionImages) &&
                NoteComprehension.HasSameValue(model.NoteComprehension) &&
                NoteCubes.HasSameValue(model.NoteCubes) &&
                NoteIdentificationConcepts.HasSameValue(model.NoteIdentificationConcepts) &&
                NoteInformation.HasSameValue(model.NoteInformation) &&
                NoteMatrices.HasSameValue(model.NoteMatrices) &&
                NoteMemoireChiffres.HasSameValue(model.NoteMemoireChiffres) &&
                NoteRaisonnementVerbal.HasSameValue(model.NoteRaisonnementVerbal) &&
                NoteSequenceLettresChiffres.HasSameValue(model.NoteSequenceLettresChiffres) &&
                NoteSimilitudes.HasSameValue(model.NoteSimilitudes) &&
                NoteSymboles.HasSameValue(model.NoteSymboles) &&
                NoteVocabulaire.HasSameValue(model.NoteVocabulaire);
        }

        #endregion

        #region Nom / Prenom

        /// <summary>
        /// True only when both names are null or empty. These three computed properties raise no
        /// change events, so bound views do not refresh them on their own.
        /// </summary>
        public bool IsNomPrenomEmpty
        {
            get { return IsNomEmpty && IsPrenomEmpty; }
        }

        public bool IsPrenomEmpty
        {
            get { return String.IsNullOrEmpty(Prenom); }
        }

        public bool IsNomEmpty
        {
            get { return String.IsNullOrEmpty(Nom); }
        }
        #endregion
    }
}
