/*
 * Models one test index: its type, score, confidence bounds, percentile rank, flags for
 * heterogeneity, divergence and availability, and a state, all observable through PropertyChanged.
 * Setters of stored values notify their own name and every derived property that reads them, so
 * ToolTip, Range and the two Visibility properties stay current in WPF bindings. Type and
 * NormativClass have internal setters that reject None and raise no notification. Threshold looks
 * up a fixed constant by Type.
 */
using System.ComponentModel;
using System.Windows;
using Quavelix.Domain.Enums;
using Quavelix.Domain.Tools;

namespace Quavelix.Domain.Models
{
    /// <summary>
    /// Classe representant un indice
    /// </summary>
    public class Indice : INotifyPropertyChanged
    {
        private bool _isHeterogene;
        private bool _isDivergent;
        private int _maximum;
        private int _minimum;
        private string _rangPercentile;
        private int _value;
        private bool _isAvailable;
        private string _unavailableToolTip;
        private IndiceType _type;
        private NormativClassType _normativClass;
        private IndiceState _state;

        #region Constructors

        /// <summary>
        /// Crée un indice
        /// </summary>
        public Indice()
        {
        }

        /// <summary>
        /// Crée un indice d'un certain type
        /// </summary>
        /// <param name="type">le type d'indice</param>
        public Indice(IndiceType type)
        {
            // None is rejected before assigning, and the setter repeats the same check, so None
            // cannot be stored through either path.
            if (type == IndiceType.None) throw new System.ArgumentException("Indice none is not supported");
            Type = type;
        }

        #endregion

        #region Data members

        /// <summary>
        /// Le type de l'indice
        /// </summary>
        public IndiceType Type
        {
            get { return _type; }
            // Only code in the same assembly can change the type. No PropertyChanged is raised, so
            // bindings on Type or Threshold will not see a later change.
            internal set 
            {
                if (value == IndiceType.None) throw new System.ArgumentException("Indice none is not supported");
                _type = value;
            }
        }

        /// <summary>
        /// La valeur obtenue pour l'indice
        /// </summary>
        public int Value
        {
            get { return _value; }
            set 
            {
                _value = value;
                RaisePropertyChanged("Value");
                // ToolTip is computed from Value, so it must be announced here too, or a bound
                // tooltip would keep the old score.
                RaisePropertyChanged("ToolTip");
            }
        }

        /// <summary>
        /// Le rang percentile associé à l'indice
        /// </summary>
        public string RangPercentile
        {
            get { return _rangPercentile; }
            set 
            {
                _rangPercentile = value;
                RaisePropertyChanged("RangPercentile");
                // RangPercentile is the last field formatted into ToolTip, so ToolTip is
                // re-announced for the same reason.
                RaisePropertyChanged("ToolTip");
            }
        }
        
        /// <summary>
        /// L'intervalle de confiance minimum de l'indice
        /// </summary>
        public int Minimum
        {
            get { return _minimum; }
            set 
            {
                _minimum = value;
                RaisePropertyChanged("Minimum");
                // Range and ToolTip both format Minimum and Maximum, so both are re-announced; the
                // Maximum setter does the same.
                RaisePropertyChanged("Range");
                RaisePropertyChanged("ToolTip");
            }
        }

        /// <summary>
        /// L'intervalle de confiance maximum de l'indice
        /// </summary>
        public int Maximum
        {
            get { return _maximum; }
            set 
            { 
                _maximum = value;
                RaisePropertyChanged("Maximum");
                RaisePropertyChanged("Range");
                RaisePropertyChanged("ToolTip");
            }
        }

        /// <summary>
        /// Vrai si l'indice d'hétérogénéité est significatif (Inhomogénéité du profile)
        /// </summary>
        public bool IsHeterogene
        {
            get { return _isHeterogene; }
            set 
            { 
                _isHeterogene = value;
                RaisePropertyChanged("IsHeterogene");
                // HeterogeneousVisibility is derived from this flag, so it needs its own
                // notification.
                RaisePropertyChanged("HeterogeneousVisibility");
            }
        }

        /// <summary>
        /// Vrai si l'indice de divergence est significatif (discordance des valeurs des sous-test)
        /// </summary>
        public bool IsDivergent
        {
            get { return _isDivergent; }
            set 
            { 
                _isDivergent = value;
                // No derived property reads IsDivergent, so only its own name is raised.
                RaisePropertyChanged("IsDivergent");
            }
        }

        /// <summary>
        /// Vrai si l'indice est disponible, faux sinon
        /// </summary>
        public bool IsAvailable
        {
            get { return _isAvailable; }
            set 
            { 
                _isAvailable = value;
                RaisePropertyChanged("IsAvailable");
                // UnavailableVisibility is computed from this flag and is re-announced with it.
                RaisePropertyChanged("UnavailableVisibility");
            }
        }


        /// <summary>
        /// Le seuil pour chaque type d'indice
        /// </summary>
        public double? Threshold
        {
            get
            {
                // Icv, Irp, Imt and Ivt each map to their own constant from Consts, and any other
                // type yields null. The value is recomputed on each read and is never notified.
                switch (Type)
                {
                    case IndiceType.Icv:
                        return Consts.TresholdIcv;
                    case IndiceType.Irp:
                        return Consts.TresholdIrp;
                    case IndiceType.Imt:
                        return Consts.TresholdImt;
                    case IndiceType.Ivt:
                        return Consts.TresholdIvt;
                    default:
                        return null;
                }
            }
        }
        #endregion

        #region Derived members

        /// <summary>
        /// Renvoit la tooltip de l'indice
        /// </summary>
        public string ToolTip
        {
            get
            {
                // Example: Value 105, Minimum 98, Maximum 112 and RangPercentile "63" give three
                // lines split by \n, ending with "Intervalle de confiance = 98-112, " and "Rang
                // percentile = 63".
                return string.Format("Valeur = {0}, \nIntervalle de confiance = {1}-{2}, \nRang percentile = {3}", Value, Minimum, Maximum, RangPercentile);
            }
        }

        /// <summary>
        /// Renvoit l'interval de confiance de l'indice
        /// </summary>
        public string Range
        {
            get
            {
                // With Minimum 98 and Maximum 112 this returns "98-112". Nothing checks that
                // Minimum is below Maximum.
                return string.Format("{0}-{1}", Minimum, Maximum);
            }
        }

        /// <summary>
        /// Renvoit la visibilité (en fonction de l'hétérogeneité) de l'indice
        /// </summary>
        public Visibility HeterogeneousVisibility
        {
            get
            {
                // Collapsed rather than Hidden, so a non-heterogeneous index takes no layout
                // space.
                if (IsHeterogene)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        
        public Visibility UnavailableVisibility
        {
            get
            {
                // The logic is inverted: the marker is visible when the index is not available and
                // collapsed when it is.
                if (!IsAvailable)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// This text is stored separately, and changing it does not affect UnavailableVisibility.
        /// </summary>
        public string UnavailableToolTip
        {
            get { return _unavailableToolTip; }
            set 
            { 
                _unavailableToolTip = value;
                RaisePropertyChanged("UnavailableToolTip");
            }
        }

        public NormativClassType NormativClass
        {
            get { return _normativClass; }
            internal set 
            {
                // Uses the same guard as Type: None is rejected, and assignment is internal and
                // raises no notification.
                if (value == NormativClassType.None) throw new System.ArgumentException("NormativClassType none is not supported");
                _normativClass = value;
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// State is stored and notified on its own; no derived property in this class reads it.
        /// </summary>
        public IndiceState State
        {
            get { return _state; }
            set 
            {
                _state = value;
                RaisePropertyChanged("State");
            }
        }

        public override string ToString()
        {
            // Example: type Icv with Value 105 gives "Indice Icv = 105".
            return string.Format("Indice {0} = {1}", Type, Value);
        }
    }
}
