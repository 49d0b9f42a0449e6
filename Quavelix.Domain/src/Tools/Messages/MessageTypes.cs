namespace Quavelix.Domain.Tools.Messages
{
    /// <summary>
    /// Enumération des différents types de messages utilisés dans l'application.
    /// </summary>
    public enum MessageTypes
    {
        /// <summary>
        /// Message d'information.
        /// </summary>
        InfoMessage=0,
        /// <summary>
        /// Message d'erreur.
        /// </summary>
        ErrorMessage=1,
        /// <summary>
        /// Message de navigation vers la vue étude de cas.
        /// </summary>
        NavigateToSubjectViewModel=2,
        /// <summary>
        /// Message d'ajout de nouvelle étude de cas.
        /// </summary>
        NewSubject=3,
        /// <summary>
        /// Message d'étude de cas enregistrée.
        /// </summary>
        SubjectCreated = 4,
        /// <summary>
        /// Message de changement de contexte de l'étude de cas lors de la modification du sujet.
        /// </summary>
        ContextChanging=5,
        /// <summary>
        /// Message d'ouverture des fenêtres flottantes en fonction de l'item courant sélectionné.
        /// </summary>
        FloatingWindow = 6,
        /// <summary>
        /// Message de modification des notes.
        /// </summary>
        ModifyNotes = 7,
        /// <summary>
        /// Message de notes modifiées.
        /// </summary>
        NotesModified = 8,
        /// <summary>
        /// Message de mise à jour des options de chargement de l'application.
        /// </summary>
        OptionsModified = 9

    }
}
