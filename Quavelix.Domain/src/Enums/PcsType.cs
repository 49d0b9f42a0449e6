/*
 * Socio-professional categories of a subject, coded 1 to 8, with None at 0 as the value of an
 * unset field.
 */
namespace Quavelix.Domain.Enums
{
    //Catégorie socio-professionnelles INSEE.
    public enum PcsType
    {
        None = 0,
        AgriculteursExploitants = 1,
        ArtisansCommercantsChefsEntreprise = 2,
        CadresProfessionsIntellectuellesSuperieures = 3,
        ProfessionsIntermediaires = 4,
        Employes = 5,
        Ouvriers = 6,
        Retraites = 7,
        /// <summary>
        /// This identifier contains an accented letter, which C# allows, so code that refers to it
        /// must spell it with the accent.
        /// </summary>
        AutresPersonnesSansActivitéProfessionnelle = 8

    }
}
