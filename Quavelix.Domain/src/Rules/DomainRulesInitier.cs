using System;
using System.Collections.Generic;
using System.Linq;
using Quavelix.Domain.Enums;
using Quavelix.Domain.Models;
using Quavelix.Domain.Tools;
using Quavelix.Domain.Tools.Managers;
using Quavelix.Domain.ViewModels;

namespace Quavelix.Domain.Rules
{
    /// <summary>
    /// Computes a subject's indices from its notes: each index is looked up in the norm table
    /// (AnnexeManager) by the sum of its subtests' scaled scores, then marked for heterogeneity,
    /// divergence, normative class and strength; the notes get their strong or weak state and the
    /// index comparisons their difference.
    /// </summary>
    public class DomainRulesInitier
    {
        /// <summary>
        /// Normative bounds: one standard deviation (15) around the mean of 100.
        /// </summary>
        private const int NormeBasse = 85;
        private const int NormeHaute = 115;

        /// <summary>
        /// Spread between the indices under a general index that makes it heterogeneous: 1.5
        /// standard deviations.
        /// </summary>
        private const int SeuilHeterogeneiteIndices = 23;

        /// <summary>
        /// Gap to the mean of the CHC indices that makes one of them a personal strength or
        /// weakness: one standard deviation.
        /// </summary>
        private const int SeuilIpsatif = 15;

        private readonly SubjectViewModel _subject;

        public DomainRulesInitier(SubjectViewModel subject)
        {
            _subject = subject;
        }

        #region Methods

        public void ComputeIndices()
        {
            SubjectModel model = _subject.Model;

            // Indices composites
            _subject.Icv = ComputeIndice(IndiceType.Icv, model.NoteSimilitudes, model.NoteVocabulaire, model.NoteComprehension);
            _subject.Irp = ComputeIndice(IndiceType.Irp, model.NoteCubes, model.NoteIdentificationConcepts, model.NoteMatrices);
            _subject.Imt = ComputeIndice(IndiceType.Imt, model.NoteMemoireChiffres, model.NoteSequenceLettresChiffres);
            _subject.Ivt = ComputeIndice(IndiceType.Ivt, model.NoteCode, model.NoteSymboles);

            // Indices généraux
            _subject.Qit = ComputeIndice(IndiceType.Qit, model.Get10SubtestsNotes().ToArray());
            _subject.Iag = ComputeIndice(IndiceType.Iag, model.NoteSimilitudes, model.NoteVocabulaire, model.NoteComprehension,
                                         model.NoteCubes, model.NoteIdentificationConcepts, model.NoteMatrices);
            _subject.Icc = ComputeIndice(IndiceType.Icc, model.NoteMemoireChiffres, model.NoteSequenceLettresChiffres, model.NoteCode, model.NoteSymboles);
            _subject.Qifa = ComputeIndice(IndiceType.Qifa, model.NoteSimilitudes, model.NoteVocabulaire, model.NoteCubes, model.NoteMatrices);

            // A general index is heterogeneous when the indices it gathers lie far apart
            _subject.Qit.IsHeterogene = IsSpreadOver(SeuilHeterogeneiteIndices, _subject.Icv, _subject.Irp, _subject.Imt, _subject.Ivt);
            _subject.Iag.IsHeterogene = IsSpreadOver(SeuilHeterogeneiteIndices, _subject.Icv, _subject.Irp);
            _subject.Icc.IsHeterogene = IsSpreadOver(SeuilHeterogeneiteIndices, _subject.Imt, _subject.Ivt);

            // Divergence of each composite index from their mean
            var composites = new[] { _subject.Icv, _subject.Irp, _subject.Imt, _subject.Ivt };
            if (composites.All(i => i.IsAvailable))
            {
                double moyenne = _subject.GetMoyenneIndicesStandard();
                foreach (Indice indice in composites)
                {
                    indice.IsDivergent = Math.Abs(indice.Value - moyenne) >= indice.Threshold.Value;
                    indice.State = GetState(indice.Value - moyenne, indice.Threshold.Value);
                }
            }

            // Indices Cattell-Horn-Carroll, only with every note they need
            bool hasInfoForChc = _subject.HasInfoForChc;
            _subject.Gf = ComputeChcIndice(hasInfoForChc, IndiceType.Gf, model.NoteMatrices, model.NoteIdentificationConcepts);
            _subject.Gv = ComputeChcIndice(hasInfoForChc, IndiceType.Gv, model.NoteCubes, model.NoteCompletionImages);
            _subject.Gs = ComputeChcIndice(hasInfoForChc, IndiceType.Gs, model.NoteCode, model.NoteSymboles);
            _subject.Gsm = ComputeChcIndice(hasInfoForChc, IndiceType.Gsm, model.NoteMemoireChiffres, model.NoteSequenceLettresChiffres);
            _subject.Gc = ComputeChcIndice(hasInfoForChc, IndiceType.Gc, model.NoteSimilitudes, model.NoteComprehension);
            var chc = new[] { _subject.Gf, _subject.Gv, _subject.Gs, _subject.Gsm, _subject.Gc };
            if (chc.All(i => i.IsAvailable))
            {
                double moyenneIpsative = _subject.GetMoyenneIpsative();
                foreach (Indice indice in chc)
                {
                    indice.State = GetState(indice.Value - moyenneIpsative, SeuilIpsatif);
                }
            }

            ComputeNoteStates(model);

            // Comparaisons d'indices
            Compare(_subject.IagQitDiff, _subject.Iag, _subject.Qit, Consts.TresholdIagQitDiff);
            Compare(_subject.QitQifaDiff, _subject.Qit, _subject.Qifa, Consts.TresholdQitQifaDiff);
            Compare(_subject.IagQifaDiff, _subject.Iag, _subject.Qifa, Consts.TresholdQitQifaDiff);
            Compare(_subject.QitIccDiff, _subject.Qit, _subject.Icc, Consts.TresholdQitIccDiff);
            Compare(_subject.IagIccDiff, _subject.Iag, _subject.Icc, Consts.TresholdIagIccDiff);

            // Informations
            _subject.QitInfoToolTip = _subject.Qit.IsHeterogene
                ? "Le QIT est hétérogène : les indices composites sont trop éloignés pour qu'il résume le profil."
                : null;
            _subject.IagInfoToolTip = _subject.Iag.IsHeterogene
                ? "L'IAG est hétérogène : l'ICV et l'IRP sont trop éloignés pour qu'il résume le profil."
                : _subject.IagQitDiff.IsSignificant ? "L'IAG diffère significativement du QIT." : null;
            _subject.IccInfoToolTip = _subject.Icc.IsHeterogene
                ? "L'ICC est hétérogène : l'IMT et l'IVT sont trop éloignés pour qu'il résume le profil."
                : null;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Looks the index up by the sum of its notes. With a note missing, the index stays
        /// unavailable and says why.
        /// </summary>
        private static Indice ComputeIndice(IndiceType type, params Note[] notes)
        {
            List<Note> missing = notes.Where(n => !n.Value.HasValue).ToList();
            if (missing.Any())
            {
                return new Indice(type)
                {
                    UnavailableToolTip = "Notes manquantes : " + string.Join(", ", missing.Select(n => n.Name))
                };
            }

            Indice indice = AnnexeManager.Instance.GetIndice(type, notes.Sum(n => n.Value.Value));
            // An index whose subtests lie far apart does not sum them up
            indice.IsHeterogene = notes.Max(n => n.Value.Value) - notes.Min(n => n.Value.Value) > Consts.SeuilIndice;
            if (indice.IsAvailable)
            {
                indice.NormativClass = indice.Value > NormeHaute
                    ? NormativClassType.Strong
                    : indice.Value < NormeBasse ? NormativClassType.Weak : NormativClassType.Medium;
            }
            return indice;
        }

        private static Indice ComputeChcIndice(bool hasInfoForChc, IndiceType type, params Note[] notes)
        {
            if (!hasInfoForChc)
            {
                return new Indice(type) { UnavailableToolTip = "Le profil CHC demande les dix notes qui le composent" };
            }
            return ComputeIndice(type, notes);
        }

        private static bool IsSpreadOver(int threshold, params Indice[] indices)
        {
            if (!indices.All(i => i.IsAvailable))
            {
                return false;
            }
            return indices.Max(i => i.Value) - indices.Min(i => i.Value) >= threshold;
        }

        private static IndiceState GetState(double ecart, double threshold)
        {
            if (ecart >= threshold) return IndiceState.Strong;
            if (ecart <= -threshold) return IndiceState.Weak;
            return IndiceState.None;
        }

        /// <summary>
        /// Each of the ten subtests is a strong or weak point when it lies from the mean of the ten
        /// by at least its own threshold.
        /// </summary>
        private void ComputeNoteStates(SubjectModel model)
        {
            List<Note> notes = model.Get10SubtestsNotes();
            bool complete = notes.All(n => n.Value.HasValue);
            double moyenne = _subject.GetMoyenne10SubtestsNotes();
            foreach (Note note in notes)
            {
                if (!complete)
                {
                    note.State = NoteState.None;
                    continue;
                }
                double threshold = model.GetNoteTreshold(note);
                double ecart = note.Value.Value - moyenne;
                note.State = ecart >= threshold ? NoteState.Strong : ecart <= -threshold ? NoteState.Weak : NoteState.None;
            }
        }

        private static void Compare(IndiceComparisonViewModel comparison, Indice first, Indice second, double threshold)
        {
            if (!first.IsAvailable || !second.IsAvailable)
            {
                comparison.Difference = 0;
                comparison.IsSignificant = false;
                comparison.SetAvailability(false, string.Format("Comparaison impossible : {0} ou {1} indisponible", first.Type, second.Type));
                return;
            }
            comparison.Difference = first.Value - second.Value;
            comparison.IsSignificant = Math.Abs(comparison.Difference) >= threshold;
            comparison.SetAvailability(true, null);
        }

        #endregion
    }
}
