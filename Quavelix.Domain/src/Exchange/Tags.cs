/*
 * Tag strings for the wordx report, gathered as constants in one static class. They cover
 * practitioner and subject details, image slots, item notes, general and composite index values,
 * inter-individual analysis and CHC analysis. Each value is an upper-case key wrapped in double
 * percent signs, for example %%VALEUR_QIT%%. Being const, each value is copied into calling
 * assemblies when they compile, so changing a key means rebuilding those callers and editing any
 * template text that still holds the old key.
 */
namespace Quavelix.Domain.Exchange
{
    /// <summary>
    /// Constantes de balises définies pour le rapport wordx.
    /// </summary>
    public static class Tags
    {
        #region Balises Infos Praticien.

        /// <summary>
        /// Key text must match the template exactly, percent signs and case included. Every key in
        /// the class is distinct, so no two constants stand for the same tag.
        /// </summary>
        public const string NOM_PSY = "%%NOM_PSY%%";
        public const string PRENOM_PSY = "%%PRENOM_PSY%%";
        public const string NOM_SUJET = "%%NOM_SUJET%%";
        public const string PRENOM_SUJET = "%%PRENOM_SUJET%%";
        public const string DATE_NAISSANCE = "%%DATE_NAISSANCE%%";
        public const string ECOLE = "%%ECOLE%%";
        /// <summary>
        /// %%CLASSE%% differs from the CLASSE_GF-style tags further down. Because the closing
        /// percent signs follow CLASSE directly, %%CLASSE%% never occurs inside %%CLASSE_GF%%.
        /// </summary>
        public const string CLASSE = "%%CLASSE%%";
        public const string DATE_CREATION = "%%DATE_CREATION%%";
        public const string DATE_PASSATION = "%%DATE_PASSATION%%";
        public const string TITRE_PSY = "%%TITRE_PSY%%";
        public const string REMARQUES_SUIVI_DOSSIER = "%%REMARQUES_SUIVI_DOSSIER%%";
        public const string REMARQUES_ANALYSE = "%%REMARQUES_ANALYSE%%";
        public const string NUMERO_ADELI = "%%NUMERO_ADELI%%";
        public const string TELEPHONE  = "%%TELEPHONE%%";
        public const string ADRESSE  = "%%ADRESSE%%";

        /// <summary>
        /// Image tags match the ScreenshotType flags by name, one for each flag except None and
        /// All. For example, ValeurIndicesGeneraux pairs with IMG_VALEUR_INDICES_GENERAUX, seven
        /// pairs in all.
        /// </summary>
        public const string IMG_ANALYSE_INTER_INDIVIDUELLE = "%%IMG_ANALYSE_INTER_INDIVIDUELLE%%";
        public const string IMG_ANALYSE_INDICES_COMPOSITES = "%%IMG_ANALYSE_INDICES_COMPOSITES%%";
        public const string IMG_VALEUR_INDICES_COMPOSITES = "%%IMG_VALEUR_INDICES_COMPOSITES%%";
        public const string IMG_VALEUR_INDICES_GENERAUX = "%%IMG_VALEUR_INDICES_GENERAUX%%";
        public const string IMG_ANALYSE_NORMATIVE_INDICES_COMPOSITES_CHC = "%%IMG_ANALYSE_NORMATIVE_INDICES_COMPOSITES_CHC%%";
        public const string IMG_ANALYSE_INDICES_GENERAUX_CHC = "%%IMG_ANALYSE_INDICES_GENERAUX_CHC%%";
        public const string IMG_ANALYSE_IPSATIVE_INDICES_COMPOSITES_CHC = "%%IMG_ANALYSE_IPSATIVE_INDICES_COMPOSITES_CHC%%";

        #endregion

        #region Balises Notes Item.

        /// <summary>
        /// Fifteen item tags. Keys drop the word break inside compound names, so
        /// NoteCompletionImages gives NOTE_COMPLETIONIMAGES and NoteMemoireChiffres gives
        /// NOTE_MEMOIRECHIFFRES.
        /// </summary>
        public const string NoteArithmetiques = "%%NOTE_ARITHMETIQUES%%";
        public const string NoteBarrage = "%%NOTE_BARRAGE%%";
        public const string NoteCode = "%%NOTE_CODE%%";
        public const string NoteCompletionImages = "%%NOTE_COMPLETIONIMAGES%%";
        public const string NoteComprehension = "%%NOTE_COMPREHENSION%%";
        public const string NoteCubes = "%%NOTE_CUBES%%";
        public const string NoteIdentificationConcepts = "%%NOTE_IDENTIFICATIONCONCEPTS%%";
        public const string NoteInformation = "%%NOTE_INFORMATION%%";
        public const string NoteMatrices = "%%NOTE_MATRICES%%";
        public const string NoteMemoireChiffres = "%%NOTE_MEMOIRECHIFFRES%%";
        public const string NoteRaisonnementVerbal = "%%NOTE_RAISONNEMENTVERBAL%%";
        public const string NoteSequenceLettresChiffres = "%%NOTE_SEQUENCELETTRESCHIFFRES%%";
        public const string NoteSimilitudes = "%%NOTE_SIMILITUDES%%";
        public const string NoteSymboles = "%%NOTE_SYMBOLES%%";
        public const string NoteVocabulaire = "%%NOTE_VOCABULAIRE%%";

        #endregion

        #region Balises valeurs indices généraux.

        /// <summary>
        /// Four general indices, QIT, IAG, ICC and QIFA. Each also has an Encadrement tag and a
        /// Rang tag, listed below in the same order.
        /// </summary>
        public const string ValeurQit = "%%VALEUR_QIT%%";
        public const string ValeurIag = "%%VALEUR_IAG%%";
        public const string ValeurIcc = "%%VALEUR_ICC%%";
        public const string ValeurQifa  = "%%VALEUR_QIFA%%";

        //encadrement

        public const string EncadrementQit = "%%ENCADREMENT_QIT%%";
        public const string EncadrementIag = "%%ENCADREMENT_IAG%%";
        public const string EncadrementIcc = "%%ENCADREMENT_ICC%%";
        public const string EncadrementQifa = "%%ENCADREMENT_QIFA%%";

        //Ranks

        public const string RangQit = "%%RANG_QIT%%";
        /// <summary>
        /// Rank keys share the RANG_ prefix with the composite and CHC rank tags further down, such
        /// as RANG_ICV and RANG_GF.
        /// </summary>
        public const string RangIag = "%%RANG_IAG%%";
        public const string RangIcc = "%%RANG_ICC%%";
        public const string RangQifa = "%%RANG_QIFA%%";

        #endregion

        #region Balises valeurs indices composites.

        /// <summary>
        /// Four composite indices, ICV, IRP, IMT and IVT. The same four appear again with Ecart,
        /// Signif, Rang and Interv tags.
        /// </summary>
        public const string ValeurIcv = "%%VALEUR_ICV%%";
        public const string ValeurIrp = "%%VALEUR_IRP%%";
        public const string ValeurImt = "%%VALEUR_IMT%%";
        public const string ValeurIvt = "%%VALEUR_IVT%%";

        //Ecart entre indice et moyenne Stanford-Binet = 100

        public const string EcartMoyIcv = "%%ECART_ICV%%";
        /// <summary>
        /// Keys shorten these names. EcartMoyIcv gives ECART_ICV with no MOY part, and
        /// SignificativiteIcv gives SIGNIF_ICV. EcartMoyenneGf further down keeps MOY, as
        /// ECART_MOY_GF.
        /// </summary>
        public const string EcartMoyIrp = "%%ECART_IRP%%";
        public const string EcartMoyImt = "%%ECART_IMT%%";
        public const string EcartMoyIvt = "%%ECART_IVT%%";
        public const string SignificativiteIcv = "%%SIGNIF_ICV%%";
        public const string SignificativiteIrp = "%%SIGNIF_IRP%%";
        public const string SignificativiteImt = "%%SIGNIF_IMT%%";
        public const string SignificativiteIvt = "%%SIGNIF_IVT%%";

        #endregion

        #region Balises analyse inter-individuelle.

        //Hétérogénéité des indices.

        public const string QitHeterogene = "%%QIT_HETEROGENE%%";
        /// <summary>
        /// Seven heterogeneity tags, for QIT, ICV, IRP, IAG, IMT, IVT and ICC. QIFA has none.
        /// </summary>
        public const string IcvHeterogene = "%%ICV_HETEROGENE%%";
        public const string IrpHeterogene = "%%IRP_HETEROGENE%%";
        public const string IagHeterogene = "%%IAG_HETEROGENE%%";
        public const string ImtHeterogene = "%%IMT_HETEROGENE%%";
        public const string IvtHeterogene = "%%IVT_HETEROGENE%%";
        public const string IccHeterogene = "%%ICC_HETEROGENE%%";

        //Bénéfices d'intelligence verbale, de gestion mentale etc.

        public const string DiffQitIag = "%%DIFF_QITIAG%%";
        /// <summary>
        /// These keys join the two index names with no separator, as in DIFF_QITIAG. The composite
        /// note differences further down separate them, as in DIFF_SIM_VOC.
        /// </summary>
        public const string DiffQitIcc = "%%DIFF_QITICC%%";
        public const string DiffIagIcc = "%%DIFF_IAGICC%%";

        //Signification des différences.

        public const string DiffQitIagSignif = "%%DIFF_QITIAG_SIGNIF%%";
        /// <summary>
        /// Each Signif key extends its difference key. Yet %%DIFF_QITIAG%% is not a substring of
        /// %%DIFF_QITIAG_SIGNIF%%, because an underscore, not the closing percent signs, follows
        /// QITIAG. So replacing one tag's text leaves the other whole.
        /// </summary>
        public const string DiffQitIccSignif = "%%DIFF_QITICC_SIGNIF%%";
        public const string DiffIagIccSignif = "%%DIFF_IAGICC_SIGNIF%%";
        #endregion

        #region Balises analyse indices composites.

        //Moyenne des indices composites

        public const string MoyenneIndicesStandard = "%%MOYENNE_INDICES_STD%%";

        //Moyenne des notes standards.

        public const string MoyenneNotes = "%%MOYENNE_NOTES%%";

        //Ecart entre moyenne de la meilleure des notes et la valeur float.

        public const string DiffMoyenneSim = "%%DIFF_MOY_SIM%%";
        /// <summary>
        /// Ten tags, one per subtest abbreviation. DiffMoyenneCon gives DIFF_MOY_IDCON, not
        /// DIFF_MOY_CON.
        /// </summary>
        public const string DiffMoyenneVoc = "%%DIFF_MOY_VOC%%";
        public const string DiffMoyenneCom = "%%DIFF_MOY_COM%%";
        public const string DiffMoyenneCub = "%%DIFF_MOY_CUB%%";
        public const string DiffMoyenneCon = "%%DIFF_MOY_IDCON%%";
        public const string DiffMoyenneMat = "%%DIFF_MOY_MAT%%";
        public const string DiffMoyenneMlc = "%%DIFF_MOY_MLC%%";
        public const string DiffMoyenneSlc = "%%DIFF_MOY_SLC%%";
        public const string DiffMoyenneCod = "%%DIFF_MOY_COD%%";
        public const string DiffMoyenneSym = "%%DIFF_MOY_SYM%%";

        //Rang percentile indices composites.

        public const string RangIcv = "%%RANG_ICV%%";
        public const string RangIrp = "%%RANG_IRP%%";
        public const string RangImt = "%%RANG_IMT%%";
        public const string RangIvt = "%%RANG_IVT%%";

        //Intervalle confiance indices composites.

        public const string IntervalleIcv= "%%INTERV_ICV%%";
        /// <summary>
        /// Keys use INTERV_, the same prefix as the CHC interval tags further down, although the C#
        /// names differ: Intervalle here, Interval there.
        /// </summary>
        public const string IntervalleIrp = "%%INTERV_IRP%%";
        public const string IntervalleImt = "%%INTERV_IMT%%";
        public const string IntervalleIvt = "%%INTERV_IVT%%";

        //Différences notes internes indices composites.

        public const string DiffSimVoc = "%%DIFF_SIM_VOC%%";
        /// <summary>
        /// Key spellings differ from the names. DiffCubIcon gives DIFF_CUB_ICON, and DiffCodSym
        /// gives DIFF_COD_SYMB with an extra B.
        /// </summary>
        public const string DiffVocCom = "%%DIFF_VOC_COM%%";
        public const string DiffComSim = "%%DIFF_COM_SIM%%";
        public const string DiffCubIcon = "%%DIFF_CUB_ICON%%";
        public const string DiffIconMat = "%%DIFF_ICON_MAT%%";
        public const string DiffMatCub = "%%DIFF_MAT_CUB%%";
        public const string DiffMchSlc = "%%DIFF_MCH_SLC%%";
        public const string DiffCodSym = "%%DIFF_COD_SYMB%%";

        //Balises force des notes en fonction de leur moyenne.

        public const string WeakStrongSim = "%%SIM_WEAK_STRONG%%";
        /// <summary>
        /// Keys put the abbreviation first and WEAK_STRONG last, the reverse of the C# names, so
        /// WeakStrongIdc gives IDC_WEAK_STRONG. Compare IDC here with IDCON in DiffMoyenneCon and
        /// ICON in DiffCubIcon: template text must use each exact spelling.
        /// </summary>
        public const string WeakStrongVoc = "%%VOC_WEAK_STRONG%%";
        public const string WeakStrongCom = "%%COM_WEAK_STRONG%%";
        public const string WeakStrongCub = "%%CUB_WEAK_STRONG%%";
        public const string WeakStrongIdc = "%%IDC_WEAK_STRONG%%";
        public const string WeakStrongMat = "%%MAT_WEAK_STRONG%%";
        public const string WeakStrongMlc = "%%MLC_WEAK_STRONG%%";
        public const string WeakStrongSlc = "%%SLC_WEAK_STRONG%%";
        public const string WeakStrongCod = "%%COD_WEAK_STRONG%%";
        public const string WeakStrongSym = "%%SYM_WEAK_STRONG%%";

        #endregion

        #region Balises analyse indices généraux.

        //Valeur CHC des indices généraux.

        public const string ValeurGf = "%%VALEUR_GF%%";
        /// <summary>
        /// Five CHC factors, GF, GV, GS, GSM and GC. They repeat in this order for the Interv, Rang
        /// and Classe tags.
        /// </summary>
        public const string ValeurGv = "%%VALEUR_GV%%";
        /// <summary>
        /// %%VALEUR_GS%% does not occur inside %%VALEUR_GSM%%, because the closing percent signs
        /// follow GS in one and M comes next in the other. The same holds for the INTERV, RANG,
        /// CLASSE and ECART_MOY pairs.
        /// </summary>
        public const string ValeurGs = "%%VALEUR_GS%%";
        public const string ValeurGsm = "%%VALEUR_GSM%%";
        public const string ValeurGc = "%%VALEUR_GC%%";

        //Intervalles de confiance des scores de l'étendue fournie par l'AWIS.

        public const string IntervalGf = "%%INTERV_GF%%";
        public const string IntervalGv = "%%INTERV_GV%%";
        public const string IntervalGs = "%%INTERV_GS%%";
        public const string IntervalGsm = "%%INTERV_GSM%%";
        public const string IntervalGc = "%%INTERV_GC%%";

        //Rang percentile des scores CHC.

        public const string RangGf = "%%RANG_GF%%";
        public const string RangGv = "%%RANG_GV%%";
        public const string RangGs = "%%RANG_GS%%";
        public const string RangGsm = "%%RANG_GSM%%";
        public const string RangGc = "%%RANG_GC%%";

        //Profondeur cognitive.

        public const string ClasseGf = "%%CLASSE_GF%%";
        public const string ClasseGv = "%%CLASSE_GV%%";
        public const string ClasseGs = "%%CLASSE_GS%%";
        public const string ClasseGsm = "%%CLASSE_GSM%%";
        public const string ClasseGc = "%%CLASSE_GC%%";

        #endregion

        #region Balises analyse normative et ipsative indices composites.

        //Indices composites.

        //Moyenne Ipsative

        public const string MoyenneIpsative = "%%MOY_IPSATIVE%%";

        //Ecart entre moyenne des composites et indice ipsatif.

        public const string EcartMoyenneGf = "%%ECART_MOY_GF%%";
        /// <summary>
        /// One ECART_MOY tag per CHC factor, in the same GF, GV, GS, GSM, GC order as the other CHC
        /// groups.
        /// </summary>
        public const string EcartMoyenneGv = "%%ECART_MOY_GV%%";
        public const string EcartMoyenneGs = "%%ECART_MOY_GS%%";
        public const string EcartMoyenneGsm = "%%ECART_MOY_GSM%%";
        public const string EcartMoyenneGc = "%%ECART_MOY_GC%%";

        #endregion
    }
}
