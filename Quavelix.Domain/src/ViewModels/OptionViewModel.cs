/*
 * A settings screen that edits the user's identity fields, copied in from a UserInfos and handed
 * back as a new UserInfos by GetUserInfos. Each field setter raises a notification through the
 * overridden RaisePropertyChanged, which also marks the screen dirty. Validation goes through the
 * IDataErrorInfo indexer: each query checks one required field (Nom, Prenom or Email), caches its
 * result in a flag and recomputes ArePropertiesValid from all three flags. ApplyCommand reads that
 * cached validity and either shows an error dialog or sends the dirty flag in a modified message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Quavelix.Data;
using Quavelix.Data.Entities;
using Quavelix.Domain.Configuration;
using Quavelix.Domain.Tools;
using static Quavelix.Domain.Tools.Messages.MessageManager;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System.ComponentModel;
using System.Windows.Input;

namespace Quavelix.Domain.ViewModels
{
    public class OptionViewModel : CustomViewModel, IDataErrorInfo
    {
        /// <summary>
        /// Set by every field notification and cleared only at the end of the constructor, so it
        /// records whether any field changed since loading.
        /// </summary>
        private bool _isDirty = false;
        private string _nom;
        private string _prenom;
        private string _titre;
        private string _institution;
        private string _email;
        private string _numeroAdeli;
        private string _telephone;
        private string _adresse;
        /// <summary>
        /// These three flags start false and are updated only when the indexer is queried for their
        /// column, so ArePropertiesValid stays false until all three columns have been checked.
        /// </summary>
        private bool _isNomValid;
        private bool _isPrenomValid;
        private bool _isEmailValid;
        private bool _arePropertiesValid = false;

        #region CONSTRUCTORS

        /// <summary>
        /// Outside design mode, a null userInfos throws at the first read.
        /// </summary>
        public OptionViewModel(UserInfos userInfos)
        {
            ApplyCommand = new RelayCommand(OnApplyCommand);
            // The design-time branch returns before the reset below, so _isDirty stays true there.
            if (IsInDesignMode)
            {
                Nom = "Nom démo";
                Prenom = "Prénom démo";
                Titre = "Titre démo";
                Institution = "Institution démo";
                Email = "Email démo";
                return;
            }
            // Each assignment goes through a setter and the override below, setting _isDirty to
            // true.
            Nom = userInfos.Nom;
            Prenom = userInfos.Prenom;
            Titre = userInfos.Titre;
            Institution = userInfos.Institution;
            Email = userInfos.Email;
            NumeroAdeli = userInfos.NumeroAdeli;
            Adresse = userInfos.Adresse;
            Telephone = userInfos.Telephone;
            // Loading values is not an edit, so the flag is reset only after all eight
            // assignments.
            _isDirty = false;
        }
        #endregion

        #region COMMANDS
        public ICommand ApplyCommand { get; private set; }
        private void OnApplyCommand()
        {
            // Uses the cached validity from the last indexer query rather than checking the fields
            // again here.
            if (!ArePropertiesValid)
            {
                // The dialog callback does nothing, and the early return means no modified message
                // is sent.
                InfoMessageHelper.Send(new DialogMessage("Veuillez corriger les champs en rouge", result => { return; }));
                return;
            }
            // Sends whether anything changed, so an unchanged screen reports false.
            OptionMessageHelper.SendModified(_isDirty);
        }
        #endregion
        #region PROPERTIES
        /// <summary>
        /// These three pass-throughs to singletons raise no change notification of their own.
        /// </summary>
        public string DataFolderFullName => DataFileManager.Instance.DataFolderFullName;

        public string DatabaseFileName => DataFileManager.Instance.DatabaseFileFullName;
        
        public string LicenceKey => ConfigurationManager.Instance.UserSettings.LicenceKey;

        /// <summary>
        /// The indexer does not read this attribute; ValidateNom repeats the same message.
        /// </summary>
        [Required(ErrorMessage = "Veuillez saisir votre nom. Il sera utilisé dans les rapports")]
        public string Nom
        {
            get { return _nom; }
            set
            {
                _nom = value;
                RaisePropertyChanged("Nom");
            }
        }

        [Required(ErrorMessage = "Veuillez saisir votre prénom. Il sera utilisé dans les rapports")]
        public string Prenom
        {
            get { return _prenom; }
            set
            {
                _prenom = value;
                RaisePropertyChanged("Prenom");
            }
        }

        public string Titre
        {
            get { return _titre; }
            set
            {
                _titre = value;
                RaisePropertyChanged("Titre");
            }
        }

        public string Institution
        {
            get { return _institution; }
            set
            {
                _institution = value;
                RaisePropertyChanged("Institution");
            }
        }

        [Required(ErrorMessage = "Veuillez saisir une adresse email. Elle sera utilisée en cas d'erreur")]
        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                RaisePropertyChanged("Email");
            }
        }

        public string NumeroAdeli
        {
            get { return _numeroAdeli; }
            set
            {
                _numeroAdeli = value;
                RaisePropertyChanged("NumeroAdeli");
            }
        }

        public string Telephone
        {
            get { return _telephone; }
            set 
            { 
                _telephone = value;
                RaisePropertyChanged("Telephone");
            }
        }

        public string Adresse
        {
            get { return _adresse; }
            set 
            { 
                _adresse = value;
                RaisePropertyChanged("Adresse");
            }
        }
        #endregion
        #region VALIDATION
        /// <summary>
        /// Returns an empty string when valid and the error text when null or empty, and records
        /// the outcome in _isNomValid for the indexer. A value of a single space counts as filled.
        /// </summary>
        private string ValidateNom()
        {
            if (string.IsNullOrEmpty(Nom))
            {
                _isNomValid = false;
                return "Veuillez saisir votre nom. Il sera utilisé dans les rapports";
            }
            _isNomValid = true;
            return string.Empty;
        }

        /// <summary>
        /// Same pattern as ValidateNom, recording the outcome in _isPrenomValid.
        /// </summary>
        private string ValidatePrenom()
        {
            if (string.IsNullOrEmpty(Prenom))
            {
                _isPrenomValid = false;
                return "Veuillez saisir votre prénom. Il sera utilisé dans les rapports";
            }
            _isPrenomValid = true;
            return string.Empty;
        }

        /// <summary>
        /// Checks only that the value is not null or empty, so any non-empty text such as "abc" is
        /// accepted.
        /// </summary>
        private string ValidateEmail()
        {
            if (string.IsNullOrEmpty(Email))
            {
                _isEmailValid = false;
                return "Veuillez saisir une adresse email. Elle sera utilisée en cas d'erreur";
            }
            _isEmailValid = true;
            return string.Empty;
        }

        /// <summary>
        /// A column other than the three checked ones returns null, but ArePropertiesValid is still
        /// recomputed from the cached flags.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = null;
                switch (columnName)
                {
                    case "Nom":
                        result = ValidateNom();
                        break;
                    case "Prenom":
                        result = ValidatePrenom();
                        break;
                    case "Email":
                        result = ValidateEmail();
                        break;
                }
                // Example: if Nom and Prenom were last seen filled and Email empty, the result is
                // false.
                ArePropertiesValid = _isNomValid && _isPrenomValid & _isEmailValid;
                // Asks the command manager to re-query command state now that validity may have
                // changed.
                CommandManager.InvalidateRequerySuggested();
                return result;
            }
        }

        /// <summary>
        /// Queries the indexer for all three columns, which also refreshes every flag and
        /// ArePropertiesValid.
        /// </summary>
        public string Error
        {
            get
            {
                List<string> errorList = new List<string>();
                string nomError = this["Nom"];
                string prenomError = this["Prenom"];
                string emailError = this["Email"];
                if (!string.IsNullOrEmpty(nomError))
                {
                    errorList.Add(nomError);
                }
                if (!string.IsNullOrEmpty(prenomError))
                {
                    errorList.Add(prenomError);
                }
                if (!string.IsNullOrEmpty(emailError))
                {
                    errorList.Add(emailError);
                }
                // Example: with only Nom empty the result is that single message; with none empty
                // it is an empty string.
                return string.Join(Environment.NewLine, errorList);
            }
        }

        public bool ArePropertiesValid
        {
            get { return _arePropertiesValid; }
            set
            {
                // Returning early on an unchanged value avoids a redundant notification. The
                // notification goes through the base, so validation does not set the dirty flag.
                if (_arePropertiesValid == value) return;
                _arePropertiesValid = value;
                base.RaisePropertyChanged("ArePropertiesValid");
            }
        }

        #endregion
        /// <summary>
        /// Every change notification of a field marks the screen dirty. ArePropertiesValid
        /// notifies through the base, so validation alone does not set the dirty flag.
        /// </summary>
        public override void RaisePropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);
            _isDirty = true;
        }

        /// <summary>
        /// Builds a fresh UserInfos from the current field values, including ones that failed
        /// validation.
        /// </summary>
        public UserInfos GetUserInfos()
        {
            return new UserInfos()
                            {
                                Nom = Nom,
                                Prenom = Prenom,
                                Email = Email,
                                Titre = Titre,
                                Institution = Institution,
                                NumeroAdeli = NumeroAdeli,
                                Adresse = Adresse,
                                Telephone = Telephone
                            };
        }
    }
}
