using System.IO;
using System.Xml.Serialization;

namespace Quavelix.Data.Entities
{
    /// <summary>
    /// Persisted user settings: the licence key and the practitioner's details, kept as XML in the
    /// settings file.
    /// </summary>
    public class UserSettings
    {
        public string LicenceKey { get; set; }
        public string Titre { get; set; }
        public string Nom { get; set; }
        public string Prenom { get; set; }
        public string Institution { get; set; }
        public string Email { get; set; }
        public string NumeroAdeli { get; set; }
        public string Adresse { get; set; }
        public string Telephone { get; set; }

        /// <summary>
        /// Loads the settings file; a missing file gives empty settings, written at once so the
        /// next start is no longer a first use.
        /// </summary>
        public static UserSettings Initialize(string file)
        {
            if (!File.Exists(file))
            {
                var settings = new UserSettings();
                settings.SaveSettings(file);
                return settings;
            }

            using (var stream = File.OpenRead(file))
            {
                return (UserSettings)new XmlSerializer(typeof(UserSettings)).Deserialize(stream);
            }
        }

        public void SaveSettings(string file)
        {
            using (var stream = File.Create(file))
            {
                new XmlSerializer(typeof(UserSettings)).Serialize(stream, this);
            }
        }

        public UserInfos GetUserInfos()
        {
            return new UserInfos
            {
                Titre = Titre,
                Nom = Nom,
                Prenom = Prenom,
                Institution = Institution,
                Email = Email,
                NumeroAdeli = NumeroAdeli,
                Adresse = Adresse,
                Telephone = Telephone
            };
        }

        public void SetUserInfos(UserInfos userInfos)
        {
            Titre = userInfos.Titre;
            Nom = userInfos.Nom;
            Prenom = userInfos.Prenom;
            Institution = userInfos.Institution;
            Email = userInfos.Email;
            NumeroAdeli = userInfos.NumeroAdeli;
            Adresse = userInfos.Adresse;
            Telephone = userInfos.Telephone;
        }
    }
}
