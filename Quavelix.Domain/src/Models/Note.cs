/*
 * Represents one subtest score whose optional Value must lie between 1 and 19, with strong and
 * weak flags derived from State. It implements IDataErrorInfo, so every validation read recomputes
 * the error, stores the outcome in IsValid and then asks the owning SubjectModel to validate all
 * its notes. Owner must therefore be set before any binding queries errors.
 */
using System.ComponentModel;
using Quavelix.Domain.Enums;

namespace Quavelix.Domain.Models
{
    /// <summary>
    /// Classe representant une note
    /// </summary>
    public class Note : INotifyPropertyChanged, IDataErrorInfo
    {
        private string _abbrev;
        private string _name;
        private NoteState _state;
        private int? _value;
        private bool _isValid;

        public bool HasSameValue(Note note)
        {
            // Only Value is compared, so two null values count as equal; a null note argument
            // throws.
            return Value == note.Value;
        }

        /// <summary>
        /// L'abbreviation du sous-test
        /// </summary>
        public string Abbrev
        {
            get { return _abbrev; }
            set 
            { 
                _abbrev = value;
                RaisePropertyChanged("Abbrev");
            }
        }

        /// <summary>
        /// Le nom du sous-test
        /// </summary>
        public string Name
        {
            get { return _name; }
            set 
            { 
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        /// <summary>
        /// L'etat du sous-test
        /// </summary>
        public NoteState State
        {
            get { return _state; }
            set 
            { 
                _state = value;
                RaisePropertyChanged("State");
                RaisePropertyChanged("IsStrongPoint");
                // IsStrongPoint and IsWeakPoint are both derived from State, so both are
                // re-announced here.
                RaisePropertyChanged("IsWeakPoint");
            }
        }

        /// <summary>
        /// La valeur du sous test
        /// </summary>
        public int? Value
        {
            get { return _value; }
            set 
            { 
                _value = value;
                // Only Value is raised. IsValid is refreshed the next time the binding engine
                // reads the validation indexer.
                RaisePropertyChanged("Value");
                
            }
        }

        public bool IsStrongPoint
        {
            get
            {
                return State == NoteState.Strong;
            }
        }

        public bool IsWeakPoint
        {
            get
            {
                return State == NoteState.Weak;
            }
        }

        public override string ToString()
        {
            return string.Format("Note {0} = {1}", Name, Value);
        }

        public bool IsRequired { get; set; }
        public SubjectModel Owner { get; set; }

        public bool IsValid 
        {
            get 
            {
                return _isValid;
            }
            set
            { 
                _isValid = value;
                RaisePropertyChanged("IsValid");
            }
        }
            
        public event PropertyChangedEventHandler PropertyChanged;


        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                var args = new PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, args);
            }
        }

        public string this[string columnName]
        {
            get
            {
                string message = null;

                // The column name is ignored, so every property gets the same check. A value below
                // 1 or above 19 fails. A null value passes this branch, because the lifted
                // comparisons are false, and fails only when IsRequired is set. Example: 20 fails,
                // and null with IsRequired false passes.
                if (Value.HasValue && (Value < 1) || (Value > 19))
                    message = "Veuillez saisir une valeur comprise entre 1 et 19";
                else if (IsRequired && (Value == null))
                    message = "Veuillez saisir une valeur comprise entre 1 et 19";

                // IsValid is written on each read, which raises PropertyChanged for IsValid every
                // time.
                IsValid = string.IsNullOrEmpty(message);

                // The owner is called after IsValid is updated, so it sees this note's new
                // validity; a null Owner throws here.
                Owner.ValidateNotes();
                return message;
            }
        }

        public string Error
        {
            get
            {
                // Error goes through the indexer, so reading it has the same side effects: IsValid
                // is updated and Owner.ValidateNotes runs.
                return this["Value"];
            }
        }
    }
}
