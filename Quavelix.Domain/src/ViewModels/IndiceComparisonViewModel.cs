/*
 * Holds the bindable result of comparing an indice: an integer difference, whether it is
 * significant, and whether the comparison could be made at all, with a reason when it could not.
 * Availability and reason are set together through SetAvailability. The Visibility property lets a
 * view show the unavailability message only when the comparison is unavailable.
 */
using System.Windows;

namespace Quavelix.Domain.ViewModels
{
    public class IndiceComparisonViewModel : CustomViewModel
    {
        private int _difference;
        private bool _isAvailable;
        private bool _isSignificant;
        private string _unavailabilityReason;

        public int Difference {
            get { return _difference; }
            set { _difference = value;
                RaisePropertyChanged("Difference");
            }
        }
        public bool IsSignificant
        {
            get { return _isSignificant; }
            set {
                _isSignificant = value;
                RaisePropertyChanged("IsSignificant");
            }
        }

        /// <summary>
        /// Also raises UnavailabilityVisibility, because that property is computed from IsAvailable
        /// and has no setter of its own that would notify the view.
        /// </summary>
        public bool IsAvailable {
            get { return _isAvailable; }
            private set {
                _isAvailable = value;
                RaisePropertyChanged("IsAvailable");
                RaisePropertyChanged("UnavailabilityVisibility");
            }
        }

        public string UnavailabilityReason {
            get { return _unavailabilityReason; }
            private set { 
                _unavailabilityReason = value;
                RaisePropertyChanged("UnavailabilityReason");
            }
        }

        /// <summary>
        /// IsAvailable is set before the reason, so bindings see the new availability first.
        /// Passing a null reason replaces any earlier message with null.
        /// </summary>
        public void SetAvailability(bool isAvailable, string reason) {
            IsAvailable = isAvailable;
            UnavailabilityReason = reason;
        }

        public Visibility UnavailabilityVisibility {
            get {
                if (IsAvailable) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }
    }
}
