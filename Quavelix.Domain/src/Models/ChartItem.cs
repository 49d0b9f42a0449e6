/*
 * Holds one data point of an evolution chart (an order, a label, an optional value and a tooltip),
 * and every setter raises PropertyChanged so bound views refresh. Each setter stores its field
 * first and then notifies by property name.
 */
using System.ComponentModel;

namespace Quavelix.Domain.Models
{
    /// <summary>
    /// Objet représentant une donnée d'un graphique d'evolution (Evolu)
    /// </summary>
    public class ChartItem : INotifyPropertyChanged
    {
        private int _order;
        private string _name;
        private int? _value;
        private string _tooltip;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event is raised only when a handler is attached. The names passed in must match the
        /// property names exactly, or bindings will not refresh.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// L'ordre (ex:1)
        /// </summary>
        public int Order
        {
            get { return _order; }
            set 
            { 
                _order = value;
                RaisePropertyChanged("Order");
            }
        }

        /// <summary>
        /// Le nom (ex:6-8ans)
        /// </summary>
        public string Name
        {
            get { return _name; }
            set 
            { 
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        /// <summary>
        /// La valeur (ex:114)
        /// </summary>
        public int? Value
        {
            get { return _value; }
            set 
            { 
                _value = value;
                RaisePropertyChanged("Value");
                // Tooltip is announced here as well, so bindings re-read the tooltip whenever the
                // value changes.
                RaisePropertyChanged("Tooltip");
            }
        }

        /// <summary>
        /// Une Tooltip associé au graphique (ex:Indice des stimuli visuel)
        /// </summary>
        public string Tooltip
        {
            get { return _tooltip; }
            set 
            { 
                _tooltip = value;
                RaisePropertyChanged("Tooltip");
            }
        }

        public override string ToString()
        {
            // With Name "6-8ans" and Value 114 this gives "Nom = 6-8ans, Valeur = 114"; a null
            // Value formats as empty text.
            return string.Format("Nom = {0}, Valeur = {1}", Name, Value);
        }
    }
}
