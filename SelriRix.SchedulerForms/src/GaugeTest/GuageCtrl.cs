/*
 * Wraps a designer-built gauge control and exposes two write-only properties that push values into
 * it. The constructor builds the gauges, then caches the needle and the digital readout; the
 * setters write through those cached references and log any exception instead of throwing.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Infragistics.UltraGauge.Resources;
using Infragistics.Win.UltraWinGauge;
using log4net;

namespace GaugeTest
{
    public partial class GuageCtrl : UserControl
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public GuageCtrl()
        {
            InitializeComponent();

            // Must run after InitializeComponent; the needle is the first marker of the first
            // scale on gauge 0.
            _needle = ((this.ultraGauge1.Gauges[0] as RadialGauge).Scales[0].Markers[0]) as RadialGaugeNeedle;
            _digitalGuage = (DigitalGauge)this.ultraGauge1.Gauges[1];
        }

        #region Public Properties

        public float NeedleValue
        {
            set
            {
                try
                {
                    // Values outside the axis range 0–100 reset the needle to 0, e.g. 150 shows 0.
                    if ((value < 0) || (value > 100))
                        _needle.Value = 0;
                    else
                        _needle.Value = value;
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Error setting needle value: {0}", ex.ToString());
                }
            }
        }

        public int DigialValue
        {
            set
            {
                try
                {
                    this._digitalGuage.Text = value.ToString();

                    // Digits grow with magnitude, e.g. 4321 gives 4; negatives get 2, and a
                    // million or more leaves Digits unchanged.
                    if (value < 100)
                        this._digitalGuage.Digits = 2;
                    else if (value < 1000)
                        this._digitalGuage.Digits = 3;
                    else if (value < 10000)
                        this._digitalGuage.Digits = 4;
                    else if (value < 100000)
                        this._digitalGuage.Digits = 5;
                    else if (value < 1000000)
                        this._digitalGuage.Digits = 6;
                }
                catch(Exception ex)
                {
                    log.ErrorFormat("Error setting digital value: {0}", ex.ToString());
                }
            }
        }

        #endregion

        
    }
}
