/*
 * Wraps a SubjectModel for WPF binding and exposes its scores as Indice properties, comparison
 * view models, chart sources and Visibility flags for warnings. The indices are not computed here.
 * In design mode the constructor hands itself to DomainRulesInitier.ComputeIndices, and otherwise
 * they are assigned from outside, with IsInitialized gating the getters that read them. The
 * constructor subscribes to the model's PropertyChanged to set IsDirty and re-raise the warning
 * visibilities. Setters raise notifications for computed properties that depend on them, such as
 * each tooltip raising its visibility. RefreshChcRadar reads Gf to Gc, so it has to run after
 * those are set.
 */
namespace Quavelix.Domain.ViewModels
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Windows;
	using System.Windows.Media;
	using Quavelix.Controls;
	using GalaSoft.MvvmLight;
	using Quavelix.Domain.Models;
	using Quavelix.Domain.Enums;
	using Quavelix.Domain.Rules;
	using Quavelix.Domain.Tools;

	public class SubjectViewModel : CustomViewModel
	{

		#region Models

		private SubjectModel _model;
		public SubjectModel Model
		{
			get { return _model; }
			// Only "Model" is raised. The constructor's change handler is attached to whichever
			// model is held at that moment, so assigning a new model here does not re-subscribe
			// it.
			set { _model = value; RaisePropertyChanged("Model"); }
		}

		#endregion

		#region Bindings
		#region Bindings WPF

		public Visibility PassationDateWarningVisibility
		{
			get
			{
				if (IsInDesignModeStatic)
				{
					return Visibility.Visible;
				}

				// Hidden when there is no passation date or when it is later than the current date
				// and time, so only past passations can trigger the warning.
				if ((Model.DatePassation.HasValue && Model.DatePassation > DateTime.Now) ||
					(!Model.DatePassation.HasValue))
				{
					return Visibility.Hidden;
				}


				// The elapsed days are added to 1 January of year 1, so Year - 1 counts whole
				// elapsed years using the calendar's own leap years. For example, 730 days lands
				// on 1 January of year 3, giving 2 and Visible, while 729 days stays in year 2,
				// giving 1 and Hidden.
				TimeSpan timeSpan = DateTime.Today - Model.DatePassation.Value;
				DateTime timeSpanInDateTime = new DateTime(1, 1, 1) + timeSpan;

				if (timeSpanInDateTime.Year - 1 >= 2)
				{
					return Visibility.Visible;
				}

				return Visibility.Hidden;
			}
		}

		/// <summary>
		/// Reads Model without a null check, so a model must be set. It is re-raised by the
		/// constructor's handler when Nom or Prenom changes.
		/// </summary>
		public Visibility NomPrenomEmptyVisibility
		{
			get
			{
				if (IsInDesignModeStatic)
				{
					return Visibility.Visible;
				}
				if (Model.IsNomPrenomEmpty)
				{
					return Visibility.Visible;
				}
				return Visibility.Collapsed;
			}
		}

		/// <summary>
		/// The IagQitDiff setter raises only "IagQitDiff", so changing that object or its
		/// IsSignificant raises nothing for this property here. Hidden keeps the element's layout
		/// space, unlike Collapsed.
		/// </summary>
		public Visibility IsIagQitImpactVisibility
		{
			get
			{
				if (IsInDesignModeStatic)
				{
					return Visibility.Visible;
				}
				if (IagQitDiff.IsSignificant)
				{
					return Visibility.Visible;
				}
				else
				{
					return Visibility.Hidden;
				}
			}
		}

		public Visibility QitInfoVisibility
		{
			get
			{
				if (IsInDesignModeStatic) return Visibility.Visible;
				// Visibility is derived from the tooltip text. The QitInfoToolTip setter raises
				// both names, so a binding on this property follows every tooltip change.
				return !String.IsNullOrEmpty(QitInfoToolTip) ? Visibility.Visible : Visibility.Hidden;
			}
		}

		public Visibility IagInfoVisibility
		{
			get
			{
				if (IsInDesignModeStatic) return Visibility.Visible;
				return !String.IsNullOrEmpty(IagInfoToolTip) ? Visibility.Visible : Visibility.Hidden;
			}
		}

		public Visibility IccInfoVisibility
		{
			get
			{
				if (IsInDesignModeStatic) return Visibility.Visible;
				return !String.IsNullOrEmpty(IccInfoToolTip) ? Visibility.Visible : Visibility.Hidden;
			}
		}

		#endregion

		#region Bindings


		#region Indices généraux

		/// <summary>
		/// Tooltip texts are assigned from outside. A null or empty value hides the matching info
		/// marker.
		/// </summary>
		private string _qitInfoToolTip;
		public string QitInfoToolTip
		{
			get { return _qitInfoToolTip; }
			set { _qitInfoToolTip = value; RaisePropertyChanged("QitInfoToolTip"); RaisePropertyChanged("QitInfoVisibility"); }
		}

		private string _iagInfoToolTip;
		public string IagInfoToolTip
		{
			get { return _iagInfoToolTip; }
			set { _iagInfoToolTip = value; RaisePropertyChanged("IagInfoToolTip"); RaisePropertyChanged("IagInfoVisibility"); }
		}

		private string _iccInfoToolTip;
		public string IccInfoToolTip
		{
			get { return _iccInfoToolTip; }
			set { _iccInfoToolTip = value; RaisePropertyChanged("IccInfoToolTip"); RaisePropertyChanged("IccInfoVisibility"); }
		}

		#endregion

		#region Profils

		/// <summary>
		/// Assigned by RefreshChcRadar from GetMoyenneIpsative, so it holds the mean drawn by the
		/// radar's average line.
		/// </summary>
		private double _averageChcValue;
		public double AverageChcValue
		{
			get { return _averageChcValue; }
			set { _averageChcValue = value; RaisePropertyChanged("AverageChcValue"); }
		}

		#endregion

		#region Signalements

		/// <summary>
		/// Starts Collapsed at the end of the constructor. The setter raises only its own name, and
		/// SwitchQifaVisibility raises the dependent properties.
		/// </summary>
		private Visibility _qifaVisibility;
		public Visibility QifaVisibility
		{
			get { return _qifaVisibility; }
			set { _qifaVisibility = value; RaisePropertyChanged("QifaVisibility"); }
		}
		/// <summary>
		/// The label follows QifaVisibility but is only re-raised by SwitchQifaVisibility, so
		/// setting QifaVisibility directly leaves a bound label stale.
		/// </summary>
		public string SetQifaVisibilityText
		{
			get
			{
				return QifaVisibility == Visibility.Visible
					? "Masquer le Qifa"
					: "Afficher le Qifa";
			}
		}

		public Visibility NomWarningVisibility
		{
			get
			{
				// Null-safe, unlike NomPrenomEmptyVisibility. RefreshNomPrenomWarningVisibility
				// re-raises this and PrenomWarningVisibility together.
				return Model != null && Model.IsNomEmpty ? Visibility.Visible : Visibility.Collapsed;
			}
		}
		public Visibility PrenomWarningVisibility
		{
			get
			{
				return Model != null && Model.IsPrenomEmpty ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		#endregion

		#region Aptitudes intellectuelles

		// Indices généraux
		private Indice _qit;
		/// <summary>
		/// Every Indice field starts null. ChcStrongPoints, ChcWeakPoints, RefreshChcRadar and the
		/// average methods dereference them, so they must be assigned before those run.
		/// </summary>
		public Indice Qit
		{
			get { return _qit; }
			set { _qit = value; RaisePropertyChanged("Qit"); }
		}
		private Indice _iag;
		public Indice Iag
		{
			get { return _iag; }
			set { _iag = value; RaisePropertyChanged("Iag"); }
		}
		private Indice _qifa;
		public Indice Qifa
		{
			get { return _qifa; }
			set { _qifa = value; RaisePropertyChanged("Qifa"); }
		}

		// Indices composites
		private Indice _icv;
		public Indice Icv
		{
			get { return _icv; }
			set { _icv = value; RaisePropertyChanged("Icv"); }
		}
		private Indice _irp;
		public Indice Irp
		{
			get { return _irp; }
			set { _irp = value; RaisePropertyChanged("Irp"); }
		}
		private Indice _imt;
		public Indice Imt
		{
			get { return _imt; }
			set { _imt = value; RaisePropertyChanged("Imt"); }
		}
		private Indice _ivt;
		public Indice Ivt
		{
			get { return _ivt; }
			set { _ivt = value; RaisePropertyChanged("Ivt"); }
		}
		private Indice _icc;
		public Indice Icc
		{
			get { return _icc; }
			set { _icc = value; RaisePropertyChanged("Icc"); }
		}

		// Indices Cattel-Horm-Carol
		private Indice _gf;
		public Indice Gf
		{
			get { return _gf; }
			set { _gf = value; RaisePropertyChanged("Gf"); }
		}
		private Indice _gv;
		public Indice Gv
		{
			get { return _gv; }
			set { _gv = value; RaisePropertyChanged("Gv"); }
		}
		private Indice _gs;
		public Indice Gs
		{
			get { return _gs; }
			set { _gs = value; RaisePropertyChanged("Gs"); }
		}
		private Indice _gsm;
		public Indice Gsm
		{
			get { return _gsm; }
			set { _gsm = value; RaisePropertyChanged("Gsm"); }
		}
		private Indice _gc;
		public Indice Gc
		{
			get { return _gc; }
			set { _gc = value; RaisePropertyChanged("Gc"); }
		}

		#endregion

		#region Comparaisons d'indices

		/// <summary>
		/// The constructor assigns all five comparison view models before the design-mode block, so
		/// the visibility getters that read them do not meet null after construction.
		/// </summary>
		private IndiceComparisonViewModel _iagQitDiff;
		public IndiceComparisonViewModel IagQitDiff
		{
			get { return _iagQitDiff; }
			set
			{
				_iagQitDiff = value;
				RaisePropertyChanged("IagQitDiff");
			}
		}

		private IndiceComparisonViewModel _iagQifaDiff;
		public IndiceComparisonViewModel IagQifaDiff
		{
			get { return _iagQifaDiff; }
			set
			{
				_iagQifaDiff = value;
				RaisePropertyChanged("IagQifaDiff");
			}
		}

		private IndiceComparisonViewModel _qitQifaDiff;
		public IndiceComparisonViewModel QitQifaDiff
		{
			get { return _qitQifaDiff; }
			set
			{
				_qitQifaDiff = value;
				RaisePropertyChanged("QitQifaDiff");
			}
		}

		private IndiceComparisonViewModel _iagIccDiff;
		public IndiceComparisonViewModel IagIccDiff
		{
			get { return _iagIccDiff; }
			set
			{
				_iagIccDiff = value;
				RaisePropertyChanged("IagIccDiff");
			}
		}

		private IndiceComparisonViewModel _qitIccDiff;
		public IndiceComparisonViewModel QitIccDiff
		{
			get { return _qitIccDiff; }
			set
			{
				_qitIccDiff = value;
				RaisePropertyChanged("QitIccDiff");
			}
		}

		public Visibility QitQifaDiffVisibility
		{
			get
			{
				// A Qifa comparison shows only while the Qifa itself is shown. In that case the
				// comparison's own UnavailabilityVisibility decides.
				return QifaVisibility == Visibility.Visible ? QitQifaDiff.UnavailabilityVisibility : Visibility.Collapsed;
			}
		}

		public Visibility IagQifaDiffVisibility
		{
			get
			{
				return QifaVisibility == Visibility.Visible ? IagQifaDiff.UnavailabilityVisibility : Visibility.Collapsed;
			}
		}

		#endregion

		#region Graphiques

		/// <summary>
		/// There are three outcomes: an empty list in the designer, null before IsInitialized is
		/// set, and otherwise Qit, Iag and Qifa in that fixed order, including any that are still
		/// null. A new list is built on every read.
		/// </summary>
		public List<Indice> GeneralIndicesChartSource
		{
			get
			{
				if (IsInDesignModeStatic)
				{
					return new List<Indice>();
				}

				if (!IsInitialized)
				{
					return null;
				}

				var returnValue = new List<Indice>
								{
									Qit,
									Iag,
									Qifa
								};

				return returnValue;
			}
		}

		/// <summary>
		/// Same rules as GeneralIndicesChartSource, for the four composite indices Icv, Irp, Imt
		/// and Ivt in that order.
		/// </summary>
		public List<Indice> CompositeIndicesChartSource
		{
			get
			{
				if (IsInDesignModeStatic)
				{
					return new List<Indice>();
				}

				if (!IsInitialized)
				{
					return null;
				}

				var returnValue = new List<Indice>
								{
									Icv,
									Irp,
									Imt,
									Ivt,
								};

				return returnValue;
			}
		}

		#region Profil de notes

		/// <summary>
		/// No IsInitialized check is made; the getter reads the model's notes directly. Each item
		/// keeps its fixed Order from 0 to 14 even when earlier notes are skipped.
		/// </summary>
		public IEnumerable<ChartItem> ProfilNotesStandard
		{
			get
			{
				List<ChartItem> list = new List<ChartItem>();

				// Le principe de la méthode "AddNote" est qu'elle n'ajoute pas à la liste les notes qui sont nulles.
				// Du coup, comme on ajoute dans l'ordre, l'ordre, lui, est conservé. Des notes nulles feront des "trous" dans la liste, représentant l'absence d'infos.

				AddNote(list, new ChartItem() { Order = 0, Name = Model.NoteSimilitudes.Abbrev, Value = Model.NoteSimilitudes.Value });
				AddNote(list, new ChartItem() { Order = 1, Name = Model.NoteVocabulaire.Abbrev, Value = Model.NoteVocabulaire.Value});
				AddNote(list, new ChartItem() { Order = 2, Name = Model.NoteComprehension.Abbrev, Value = Model.NoteComprehension.Value });
				AddNote(list, new ChartItem() { Order = 3, Name = Model.NoteInformation.Abbrev, Value = Model.NoteInformation.Value });
				AddNote(list, new ChartItem() { Order = 4, Name = Model.NoteRaisonnementVerbal.Abbrev, Value = Model.NoteRaisonnementVerbal.Value });
				AddNote(list, new ChartItem() { Order = 5, Name = Model.NoteCubes.Abbrev, Value = Model.NoteCubes.Value });
				AddNote(list, new ChartItem() { Order = 6, Name = Model.NoteIdentificationConcepts.Abbrev, Value = Model.NoteIdentificationConcepts.Value });
				AddNote(list, new ChartItem() { Order = 7, Name = Model.NoteMatrices.Abbrev, Value = Model.NoteMatrices.Value });
				AddNote(list, new ChartItem() { Order = 8, Name = Model.NoteCompletionImages.Abbrev, Value = Model.NoteCompletionImages.Value });
				AddNote(list, new ChartItem() { Order = 9, Name = Model.NoteMemoireChiffres.Abbrev, Value = Model.NoteMemoireChiffres.Value });
				AddNote(list, new ChartItem() { Order = 10, Name = Model.NoteSequenceLettresChiffres.Abbrev, Value = Model.NoteSequenceLettresChiffres.Value });
				AddNote(list, new ChartItem() { Order = 11, Name = Model.NoteArithmetiques.Abbrev, Value = Model.NoteArithmetiques.Value });
				AddNote(list, new ChartItem() { Order = 12, Name = Model.NoteCode.Abbrev, Value = Model.NoteCode.Value });
				AddNote(list, new ChartItem() { Order = 13, Name = Model.NoteSymboles.Abbrev, Value = Model.NoteSymboles.Value });
				AddNote(list, new ChartItem() { Order = 14, Name = Model.NoteBarrage.Abbrev, Value = Model.NoteBarrage.Value });
				
				return list;
			}
		}

		/// <summary>
		/// Items whose Value is null are dropped, so the list can hold fewer than the fifteen items
		/// offered.
		/// </summary>
		private void AddNote(List<ChartItem> chartItemList, ChartItem chartItem)
		{
			if (chartItem.Value.HasValue)
			{
				chartItemList.Add(chartItem);
			}
		}

		#endregion

		#region Indices généraux

		/// <summary>
		/// Returns fixed sample values that do not depend on the model, as a new collection on each
		/// read.
		/// </summary>
		public ObservableCollection<ChartItem> SourceIndiceGeneraux
		{
			get
			{
				var returnValue = new ObservableCollection<ChartItem>
				{
					new ChartItem { Name = "Quotient intellectuel total", Value = 110 },
					new ChartItem { Name = "Indice d'aptitude général", Value = 120 },
					new ChartItem { Name = "Quotient intellectuel forme abrégée", Value = 110 }
				};

				return returnValue;
			}
		}

		#endregion

		#region Profil CHC

		/// <summary>
		/// Filters Gf, Gv, Gs, Gsm and Gc by State in that order. Because an Indice has a single
		/// State, no index can appear in both this list and ChcWeakPoints.
		/// </summary>
		public List<Indice> ChcStrongPoints
		{
			get
			{
				if (!IsInitialized) return null;

				List<Indice> returnValue = new List<Indice>();

				if (Gf.State == IndiceState.Strong) returnValue.Add(Gf);
				if (Gv.State == IndiceState.Strong) returnValue.Add(Gv);
				if (Gs.State == IndiceState.Strong) returnValue.Add(Gs);
				if (Gsm.State == IndiceState.Strong) returnValue.Add(Gsm);
				if (Gc.State == IndiceState.Strong) returnValue.Add(Gc);

				return returnValue;
			}
		}

		public List<Indice> ChcWeakPoints
		{
			get
			{
				if (!IsInitialized) return null;

				List<Indice> returnValue = new List<Indice>();

				if (Gf.State == IndiceState.Weak) returnValue.Add(Gf);
				if (Gv.State == IndiceState.Weak) returnValue.Add(Gv);
				if (Gs.State == IndiceState.Weak) returnValue.Add(Gs);
				if (Gsm.State == IndiceState.Weak) returnValue.Add(Gsm);
				if (Gc.State == IndiceState.Weak) returnValue.Add(Gc);

				return returnValue;
			}
		}

		public List<Note> StrongPoints
		{
			get
			{
				if (!IsInitialized) return null;

				List<Note> returnValue = new List<Note>();
				// The strong and weak tests are delegated to each note's IsStrongPoint and
				// IsWeakPoint, applied to the notes from Get10SubtestsNotes.
				returnValue.AddRange(Model.Get10SubtestsNotes().Where(note => note.IsStrongPoint));
				
				return returnValue;
			}
		}

		public List<Note> WeakPoints
		{
			get
			{
				if (!IsInitialized) return null;

				List<Note> returnValue = new List<Note>();
				returnValue.AddRange(Model.Get10SubtestsNotes().Where(note => note.IsWeakPoint));

				return returnValue;
			}
		}

		/// <summary>
		/// The setter also raises ChcModelBottomLimit and ChcModelTopLimit, so the limit lines are
		/// redrawn whenever the items are replaced.
		/// </summary>
		private List<List<ChartItem>> _chcModelItems;
		public List<List<ChartItem>> ChcModelItems
		{
			get { return _chcModelItems; }
			set
			{
				_chcModelItems = value;
				RaisePropertyChanged("ChcModelItems");
				RaisePropertyChanged("ChcModelBottomLimit");
				RaisePropertyChanged("ChcModelTopLimit");
			}
		}

		private string[] _chcRadarAxes;
		public string[] ChcRadarAxes
		{
			get { return _chcRadarAxes; }
			set { _chcRadarAxes = value; RaisePropertyChanged("ChcRadarAxes"); }
		}

		private ObservableCollection<ChartLine> _chcRadarLines;
		public ObservableCollection<ChartLine> ChcRadarLines
		{
			get { return _chcRadarLines; }
			set { _chcRadarLines = value; RaisePropertyChanged("ChcRadarLines"); }
		}

		/// <summary>
		/// Builds six named entries that all share the same value, so a limit of 7 or 13 draws a
		/// flat line across those categories.
		/// </summary>
		private List<ChartItem> GetChcModelLimit(int limit)
		{
			var returnValue = new List<ChartItem>
			{
				new ChartItem {Name = Consts.IntelligenceCritallisee, Value = limit},
				new ChartItem {Name = Consts.RapiditeTraitement, Value = limit},
				new ChartItem {Name = Consts.IntelligenceFluide, Value = limit},
				new ChartItem {Name = Consts.TraitementVisuel, Value = limit},
				new ChartItem {Name = Consts.MemoireCourtTerme, Value = limit},
				new ChartItem {Name = Consts.ConnaissanceQuantitative, Value = limit}
			};

			return returnValue;
		}

		#endregion

		/// <summary>
		/// Adds one item per note from GetAllNotes, named by its abbreviation and set to the limit.
		/// Unlike ProfilNotesStandard, notes without a value are included.
		/// </summary>
		private List<ChartItem> GetNoteLimit(int limit)
		{
			List<ChartItem> returnValue = new List<ChartItem>();
			
			foreach (Note note in Model.GetAllNotes())
			{
				returnValue.Add(new ChartItem { Name = note.Abbrev, Value = limit});
			}

			return returnValue;
		}

		public List<ChartItem> NoteBottomLimit
		{
			// The bounds 7 and 13 are also used by the CHC limit lines, giving a band between a
			// bottom and a top line on both charts.
			get { return GetNoteLimit(7); }
		}

		public List<ChartItem> NoteTopLimit
		{
			get { return GetNoteLimit(13); }
		}

		public List<ChartItem> ChcModelBottomLimit
		{
			get { return GetChcModelLimit(7); }
		}

		public List<ChartItem> ChcModelTopLimit
		{
			get { return GetChcModelLimit(13); }
		}

		#endregion

		#endregion

		#endregion

		/// <summary>
		/// Builds a dashed stroke as a new brush on each access. With Absolute mapping, one cycle
		/// spans 3 units along x and repeats. The first 0.75 of a cycle is transparent, then 1.5
		/// units are solid black, then the last 0.75 fades from black to transparent.
		/// </summary>
		private Brush _averageChcLineBrush
		{
			get
			{
				var returnValue = new LinearGradientBrush
					{
						StartPoint = new Point(0, 0),
						EndPoint = new Point(3, 0),
						SpreadMethod = GradientSpreadMethod.Repeat,
						MappingMode = BrushMappingMode.Absolute
					};

				var stop1 = new GradientStop(Colors.Transparent, 0);
				var stop2 = new GradientStop(Colors.Transparent, .25);
				var stop3 = new GradientStop(Colors.Black, .25);
				var stop4 = new GradientStop(Colors.Black, .75);
				var stop5 = new GradientStop(Colors.Transparent, 1);

				returnValue.GradientStops.Add(stop1);
				returnValue.GradientStops.Add(stop2);
				returnValue.GradientStops.Add(stop3);
				returnValue.GradientStops.Add(stop4);
				returnValue.GradientStops.Add(stop5);

				return returnValue;
			}
		}

		/// <summary>
		/// True only if all ten listed notes have a value, and false at the first missing one.
		/// Notes that are not checked here, such as NoteVocabulaire or NoteBarrage, do not affect
		/// the result.
		/// </summary>
		public bool HasInfoForChc
		{
			get
			{
				if (!Model.NoteMatrices.Value.HasValue) return false;
				if (!Model.NoteIdentificationConcepts.Value.HasValue) return false;
				if (!Model.NoteCubes.Value.HasValue) return false;
				if (!Model.NoteCompletionImages.Value.HasValue) return false;
				if (!Model.NoteCode.Value.HasValue) return false;
				if (!Model.NoteSymboles.Value.HasValue) return false;
				if (!Model.NoteMemoireChiffres.Value.HasValue) return false;
				if (!Model.NoteSequenceLettresChiffres.Value.HasValue) return false;
				if (!Model.NoteSimilitudes.Value.HasValue) return false;
				if (!Model.NoteComprehension.Value.HasValue) return false;

				return true;
			}
		}

		public double GetMoyenneIndicesStandard()
		{
			// A plain mean of the four composite indices, for example (100 + 90 + 110 + 100) / 4 =
			// 100.
			double returnValue = (Icv.Value + Irp.Value + Imt.Value + Ivt.Value) / 4d;
			return returnValue;
		}

		/// <summary>
		/// The call to ToList makes GetAllNotes run once for both the sum and the count. If no note
		/// has a value, the double division 0 / 0 yields NaN instead of throwing.
		/// </summary>
		public double GetMoyenneAllNotes()
		{
			List<Note> allNotes = Model.GetAllNotes().ToList();

			double total = 0;
			foreach (Note note in allNotes)
			{
				if (note.Value.HasValue)
				{
					total += note.Value.Value;
				}
			}

			// Missing notes add nothing to the total and do not count in the divisor. For example,
			// 15 notes where 14 sum to 140 give 140 / 14 = 10.
			return total / allNotes.Count(note => note.Value.HasValue);
		}

		public double GetMoyenne10SubtestsNotes()
		{
			List<Note> allNotes = Model.Get10SubtestsNotes().ToList();

			double total = 0;
			foreach (Note note in allNotes)
			{
				if (note.Value.HasValue)
				{
					total += note.Value.Value;
				}
			}

			// The same divisor rule applies: only the notes from Get10SubtestsNotes that have a
			// value count.
			return total / allNotes.Count(note => note.Value.HasValue);
		}

		public double GetMoyenneIpsative()
		{
			// A plain mean of the five CHC indices, for example (100 + 90 + 110 + 80 + 120) / 5 =
			// 100. RefreshChcRadar stores the result in AverageChcValue.
			double returnValue = (Gf.Value + Gv.Value + Gs.Value + Gsm.Value + Gc.Value) / 5d;
			return returnValue;
		}

		#region Constructeur

		/// <summary>
		/// Set from outside. While it is false, the chart sources and point lists return null
		/// instead of reading unset indices.
		/// </summary>
		public bool IsInitialized { get; set; }

		public SubjectViewModel(SubjectModel model)
		{
			Model = model;

			// The handler is a lambda, so it cannot be detached later, and it keeps this view
			// model reachable from the model it was attached to.
			Model.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == "Nom" ||
				    e.PropertyName == "Prenom" ||
					e.PropertyName == "DateNaissance" ||
				    e.PropertyName == "DatePassation" ||
				    e.PropertyName == "Remarques" ||
				    e.PropertyName == "Classe" ||
				    e.PropertyName == "SexeType" ||
				    e.PropertyName == "Ecole" ||
				    e.PropertyName == "PcsType" ||
				    e.PropertyName == "RemarquesSuiviDossier" ||
				    e.PropertyName == "RemarquesAnalyse")
				{
					// IsDirty is only ever set to true in this class, and every tracked field
					// refreshes both name warnings, not only Nom and Prenom.
					IsDirty = true;
					RefreshNomPrenomWarningVisibility();
				}

				if (e.PropertyName == "DatePassation")
				{
					RaisePropertyChanged("PassationDateWarningVisibility");
				}

				if (e.PropertyName == "Nom" || e.PropertyName == "Prenom")
				{
					RaisePropertyChanged("NomPrenomEmptyVisibility");
				}
			};

			// initialisation des modèles de comparaison d'indices
			IagQitDiff = new IndiceComparisonViewModel();
			QitQifaDiff = new IndiceComparisonViewModel();
			IagQifaDiff = new IndiceComparisonViewModel();
			IagIccDiff = new IndiceComparisonViewModel();
			QitIccDiff = new IndiceComparisonViewModel();

			// In the designer the model passed in is replaced by a fresh demo model, while the
			// change handler stays on the original. The indices and the radar are then filled in
			// so the bindings have data.
			if (IsInDesignMode)
			{
				Model = new SubjectModel();
				DesignHelper.FillWithDemoData(Model);
				new DomainRulesInitier(this).ComputeIndices();

				RefreshChcRadar();

			}

			// Set last, so the Qifa starts hidden and SetQifaVisibilityText offers the "Afficher"
			// label.
			QifaVisibility = Visibility.Collapsed;
		}
		
		#endregion

		private bool _isDirty;
		public bool IsDirty
		{
			get { return _isDirty; }
			set
			{
				// Setting the same value again returns early, so no notification is raised.
				if (_isDirty == value) return;
				
				_isDirty = value;
				RaisePropertyChanged("IsDirty");
			}
		}

		#region Commandes

		/// <summary>
		/// Rebuilds the radar's five axes and two lines. The point order Gf, Gv, Gs, Gsm, Gc
		/// matches the axis order. The average line repeats one value on each axis, drawing a
		/// regular pentagon. ChcRadarLines is replaced with a new collection rather than updated in
		/// place.
		/// </summary>
		public void RefreshChcRadar()
		{
			ChcRadarAxes = new[] { 
				"Indice de raisonnement fluide - Gf", 
                "Indice de traitement visuel - Gv", 
                "Indice de vitesse de traitement - Gs", 
                "Indice de mémoire à court terme - Gsm", 
                "Indice de compréhension - connaissance (intelligence cristallisée) - Gc" };

			ChartLine indicesLine;
			ChartLine averageLine;

			// The designer gets fixed sample points, so no indices need to exist.
			if (IsInDesignMode)
			{
				indicesLine = new ChartLine
				{
					LineColor = Colors.Red,
					LineBrush = new SolidColorBrush(Colors.Red),
					FillColor = Colors.LightPink,
					LineThickness = 3.0,
					PointDataSource = new List<double>
					{
						100,
						80,
						100,
						80,
						60
					},
					Name = "Indices"
				};

				averageLine = new ChartLine
				{
					LineColor = Colors.Black,
					LineBrush = _averageChcLineBrush,
					FillColor = Colors.Transparent,
					LineThickness = 2.0,
					PointDataSource = new List<double>
					{
						70,70,70,70,70
					},
					Name = "Moyenne"
				};
			}
			else
			{
				indicesLine = new ChartLine
				{
					LineColor = Colors.Crimson,
					LineBrush = new SolidColorBrush(Colors.Crimson),
					FillColor = Color.FromArgb(64, 0xFF, 0x00, 0x00),
					LineThickness = 3.0,
					PointDataSource = new List<double>
					{
						Gf.Value, 
						Gv.Value, 
						Gs.Value, 
						Gsm.Value, 
						Gc.Value
					},
					Name = "Indices"
				};

				// Stored before the line is built, so the bound AverageChcValue and the dashed
				// line show the same number.
				AverageChcValue = GetMoyenneIpsative();

				averageLine = new ChartLine
				{
					LineColor = Colors.Black,
					LineBrush = _averageChcLineBrush,
					FillColor = Colors.Transparent,
					LineThickness = 2.0,
					PointDataSource = new List<double> { AverageChcValue, AverageChcValue, AverageChcValue, AverageChcValue, AverageChcValue },
					Name = "Moyenne"
				};
			}

			ChcRadarLines = new ObservableCollection<ChartLine> { indicesLine, averageLine };
		}

		/// <summary>
		/// Toggles between Visible and Collapsed. It then raises the three dependent properties
		/// that the QifaVisibility setter does not raise.
		/// </summary>
		public void SwitchQifaVisibility()
		{
			if (QifaVisibility == Visibility.Visible)
			{
				QifaVisibility = Visibility.Collapsed;
			}
			else
			{
				QifaVisibility = Visibility.Visible;
			}

			RaisePropertyChanged("SetQifaVisibilityText");
			RaisePropertyChanged("QitQifaDiffVisibility");
			RaisePropertyChanged("IagQifaDiffVisibility");
		}


		#endregion

		#region Méthodes privées

		/// <summary>
		/// Raises both name warnings together, since either one may change when the model's fields
		/// change.
		/// </summary>
		private void RefreshNomPrenomWarningVisibility()
		{
			RaisePropertyChanged("NomWarningVisibility");
			RaisePropertyChanged("PrenomWarningVisibility");
		}

		#endregion

	}
}
