namespace Quavelix.Data.Entities
{
    /// <summary>
    /// The practitioner's details as the options screen edits them.
    /// </summary>
    public class UserInfos
    {
        public string Titre { get; set; }
        public string Nom { get; set; }
        public string Prenom { get; set; }
        public string Institution { get; set; }
        public string Email { get; set; }
        public string NumeroAdeli { get; set; }
        public string Adresse { get; set; }
        public string Telephone { get; set; }
    }
}
