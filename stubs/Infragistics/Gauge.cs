// Stand-in for Infragistics.Win.UltraWinGauge and Infragistics.UltraGauge.Resources (NetAdvantage
// Windows Forms, not served): plain, with only the members 010 uses. The gauge holds its settings and
// values and draws nothing of its own.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Infragistics.UltraGauge.Resources;

namespace Infragistics.UltraGauge.Resources
{
    /// <summary>
    /// Models each gauge as a tree of plain settings objects. Constructors create the child parts
    /// and brush collections up front, so callers fill them in place through get-only properties.
    /// The UltraGauge control only keeps the lists of gauges and annotations it is given.
    /// </summary>
    public enum Measure { Percent, Pixel }
    public enum RadialLabelOrientation { Tangential }
    public enum SegmentMode { Detailed }

    public class BrushElement
    {
    }

    public class BrushElementCollection : List<BrushElement>
    {
    }

    public class SolidFillBrushElement : BrushElement
    {
        public Color Color { get; set; }
    }

    public class SimpleGradientBrushElement : BrushElement
    {
        public Color StartColor { get; set; }
        public Color EndColor { get; set; }
        public Rectangle RelativeBounds { get; set; }
        public Measure RelativeBoundsMeasure { get; set; }
    }

    public class RadialGradientBrushElement : BrushElement
    {
        public Color CenterColor { get; set; }
        public PointF CenterPoint { get; set; }
        public PointF FocusScales { get; set; }
        public Rectangle RelativeBounds { get; set; }
        public Measure RelativeBoundsMeasure { get; set; }
        public Color SurroundColor { get; set; }
    }

    public class HatchBrushElement : BrushElement
    {
        public Color BackColor { get; set; }
        public Color ForeColor { get; set; }
        public HatchStyle HatchStyle { get; set; }
    }

    public class BrushElementGroup : BrushElement
    {
        public BrushElementGroup()
        {
            BrushElements = new BrushElementCollection();
        }

        public BrushElementCollection BrushElements { get; private set; }
    }

    /// <summary>
    /// Something painted with brush elements.
    /// </summary>
    public class Element
    {
        public Element()
        {
            BrushElements = new BrushElementCollection();
        }

        public BrushElementCollection BrushElements { get; private set; }
    }

    public class StrokeElement : Element
    {
        public Color Color { get; set; }
        public double Thickness { get; set; }
    }

    /// <summary>
    /// Something painted with brush elements and outlined by a stroke.
    /// </summary>
    public class StrokedElement : Element
    {
        public StrokedElement()
        {
            StrokeElement = new StrokeElement();
        }

        public StrokeElement StrokeElement { get; set; }
    }

    public struct Margin
    {
        /// <summary>
        /// The four sides and the measure are dropped, so every Margin here is the same empty
        /// value, whereas the library's Margin keeps each side and its measure.
        /// </summary>
        public Margin(double left, double top, double right, double bottom, Measure measure)
        {
        }
    }

    public class AnnotationLabel : Element
    {
        public Font Font { get; set; }
        public string FormatString { get; set; }
    }

    public class Annotation
    {
    }

    public class BoxAnnotation : Annotation
    {
        public BoxAnnotation()
        {
            Label = new AnnotationLabel();
        }

        public Rectangle Bounds { get; set; }
        public Measure BoundsMeasure { get; set; }
        public AnnotationLabel Label { get; private set; }
    }

    public class Gauge : StrokedElement
    {
        public Measure BoundsMeasure { get; set; }
        public double CornerExtent { get; set; }
        public Margin Margin { get; set; }
    }

    public class GaugeDial : StrokedElement
    {
    }

    public class GaugeOverDial : StrokedElement
    {
        public Measure BoundsMeasure { get; set; }
        public double CornerExtent { get; set; }
        public double InnerExtent { get; set; }
    }

    public class RadialGauge : Gauge
    {
        public RadialGauge()
        {
            Dial = new GaugeDial();
            OverDial = new GaugeOverDial();
            Scales = new List<RadialGaugeScale>();
        }

        public GaugeDial Dial { get; private set; }
        public GaugeOverDial OverDial { get; private set; }
        public List<RadialGaugeScale> Scales { get; private set; }
    }

    public class NumericAxis
    {
        public object EndValue { get; set; }
        public object TickmarkInterval { get; set; }
    }

    public class Shadow : Element
    {
        public int Depth { get; set; }
    }

    public class RadialGaugeLabels : Element
    {
        public RadialGaugeLabels()
        {
            Shadow = new Shadow();
        }

        public double Extent { get; set; }
        public Font Font { get; set; }
        public RadialLabelOrientation Orientation { get; set; }
        public Shadow Shadow { get; private set; }
        public double SpanMaximum { get; set; }
    }

    public class Tickmarks : StrokedElement
    {
        public double EndExtent { get; set; }
        public double EndWidth { get; set; }
        public double Frequency { get; set; }
        public double StartExtent { get; set; }
        public double StartWidth { get; set; }
    }

    public class GaugeMarker : StrokedElement
    {
        public object Value { get; set; }
    }

    public class NeedleAnchor : StrokedElement
    {
        public double Radius { get; set; }
    }

    public class RadialGaugeNeedle : GaugeMarker
    {
        public RadialGaugeNeedle()
        {
            Anchor = new NeedleAnchor();
            BackAnchor = new NeedleAnchor();
        }

        public bool AllowDrag { get; set; }
        public NeedleAnchor Anchor { get; private set; }
        public NeedleAnchor BackAnchor { get; private set; }
        public double EndExtent { get; set; }
        public double EndWidth { get; set; }
        public double MidExtent { get; set; }
        public double MidWidth { get; set; }
        public double Precision { get; set; }
        public double StartExtent { get; set; }
        public double StartWidth { get; set; }
    }

    public class RadialGaugeRange : StrokedElement
    {
        public object EndValue { get; set; }
        public object StartValue { get; set; }
        public double InnerExtentEnd { get; set; }
        public double InnerExtentStart { get; set; }
        public double OuterExtent { get; set; }
    }

    public class RadialGaugeScale : Element
    {
        public RadialGaugeScale()
        {
            Axes = new List<NumericAxis>();
            Labels = new RadialGaugeLabels();
            MajorTickmarks = new Tickmarks();
            MinorTickmarks = new Tickmarks();
            Markers = new List<GaugeMarker>();
            Ranges = new List<RadialGaugeRange>();
        }

        public List<NumericAxis> Axes { get; private set; }
        public double EndAngle { get; set; }
        public double StartAngle { get; set; }
        public RadialGaugeLabels Labels { get; private set; }
        public Tickmarks MajorTickmarks { get; private set; }
        public Tickmarks MinorTickmarks { get; private set; }
        public List<GaugeMarker> Markers { get; private set; }
        public List<RadialGaugeRange> Ranges { get; private set; }
    }

    public class DigitalGauge : Gauge
    {
        public int Digits { get; set; }
        public string Text { get; set; }
    }

    public class SegmentedDigitalGauge : DigitalGauge
    {
        public SegmentedDigitalGauge()
        {
            FontBrushElements = new BrushElementCollection();
            UnlitBrushElements = new BrushElementCollection();
        }

        public double DigitSpacing { get; set; }
        public BrushElementCollection FontBrushElements { get; private set; }
        public Margin InnerMargin { get; set; }
        public SegmentMode Mode { get; set; }
        public bool Square { get; set; }
        public BrushElementCollection UnlitBrushElements { get; private set; }
    }
}

namespace Infragistics.Win.UltraWinGauge
{
    public class UltraGauge : Control
    {
        public UltraGauge()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            Annotations = new List<Annotation>();
            Gauges = new List<Gauge>();
        }

        public List<Annotation> Annotations { get; private set; }
        public List<Gauge> Gauges { get; private set; }
    }
}
