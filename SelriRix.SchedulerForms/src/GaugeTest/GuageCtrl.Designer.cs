namespace GaugeTest
{
    partial class GuageCtrl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            Infragistics.UltraGauge.Resources.BoxAnnotation boxAnnotation1 = new Infragistics.UltraGauge.Resources.BoxAnnotation();
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement8 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            Infragistics.UltraGauge.Resources.RadialGauge radialGauge2 = new Infragistics.UltraGauge.Resources.RadialGauge();
            Infragistics.UltraGauge.Resources.BrushElementGroup brushElementGroup2 = new Infragistics.UltraGauge.Resources.BrushElementGroup();
            Infragistics.UltraGauge.Resources.SimpleGradientBrushElement simpleGradientBrushElement3 = new Infragistics.UltraGauge.Resources.SimpleGradientBrushElement();
            Infragistics.UltraGauge.Resources.SimpleGradientBrushElement simpleGradientBrushElement4 = new Infragistics.UltraGauge.Resources.SimpleGradientBrushElement();
            Infragistics.UltraGauge.Resources.SimpleGradientBrushElement simpleGradientBrushElement5 = new Infragistics.UltraGauge.Resources.SimpleGradientBrushElement();
            Infragistics.UltraGauge.Resources.SimpleGradientBrushElement simpleGradientBrushElement6 = new Infragistics.UltraGauge.Resources.SimpleGradientBrushElement();
            Infragistics.UltraGauge.Resources.RadialGradientBrushElement radialGradientBrushElement1 = new Infragistics.UltraGauge.Resources.RadialGradientBrushElement();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GuageCtrl));
            Infragistics.UltraGauge.Resources.RadialGradientBrushElement radialGradientBrushElement2 = new Infragistics.UltraGauge.Resources.RadialGradientBrushElement();
            Infragistics.UltraGauge.Resources.BrushElementGroup brushElementGroup3 = new Infragistics.UltraGauge.Resources.BrushElementGroup();
            Infragistics.UltraGauge.Resources.RadialGradientBrushElement radialGradientBrushElement3 = new Infragistics.UltraGauge.Resources.RadialGradientBrushElement();
            Infragistics.UltraGauge.Resources.RadialGaugeScale radialGaugeScale1 = new Infragistics.UltraGauge.Resources.RadialGaugeScale();
            Infragistics.UltraGauge.Resources.NumericAxis numericAxis1 = new Infragistics.UltraGauge.Resources.NumericAxis();
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement9 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement10 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement11 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement12 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement13 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            Infragistics.UltraGauge.Resources.RadialGaugeNeedle radialGaugeNeedle1 = new Infragistics.UltraGauge.Resources.RadialGaugeNeedle();
            Infragistics.UltraGauge.Resources.RadialGradientBrushElement radialGradientBrushElement4 = new Infragistics.UltraGauge.Resources.RadialGradientBrushElement();
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement14 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement15 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement16 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement17 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement18 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            Infragistics.UltraGauge.Resources.RadialGaugeRange radialGaugeRange1 = new Infragistics.UltraGauge.Resources.RadialGaugeRange();
            Infragistics.UltraGauge.Resources.HatchBrushElement hatchBrushElement1 = new Infragistics.UltraGauge.Resources.HatchBrushElement();
            Infragistics.UltraGauge.Resources.StrokeElement strokeElement1 = new Infragistics.UltraGauge.Resources.StrokeElement();
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement19 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            Infragistics.UltraGauge.Resources.RadialGaugeRange radialGaugeRange2 = new Infragistics.UltraGauge.Resources.RadialGaugeRange();
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement20 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            Infragistics.UltraGauge.Resources.RadialGaugeRange radialGaugeRange3 = new Infragistics.UltraGauge.Resources.RadialGaugeRange();
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement21 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            Infragistics.UltraGauge.Resources.RadialGaugeRange radialGaugeRange4 = new Infragistics.UltraGauge.Resources.RadialGaugeRange();
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement22 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            Infragistics.UltraGauge.Resources.StrokeElement strokeElement2 = new Infragistics.UltraGauge.Resources.StrokeElement();
            Infragistics.UltraGauge.Resources.SegmentedDigitalGauge segmentedDigitalGauge1 = new Infragistics.UltraGauge.Resources.SegmentedDigitalGauge();
            Infragistics.UltraGauge.Resources.BrushElementGroup brushElementGroup4 = new Infragistics.UltraGauge.Resources.BrushElementGroup();
            Infragistics.UltraGauge.Resources.SimpleGradientBrushElement simpleGradientBrushElement7 = new Infragistics.UltraGauge.Resources.SimpleGradientBrushElement();
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement23 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            Infragistics.UltraGauge.Resources.StrokeElement strokeElement3 = new Infragistics.UltraGauge.Resources.StrokeElement();
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement24 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement25 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            this.ultraGauge1 = new Infragistics.Win.UltraWinGauge.UltraGauge();
            this.SuspendLayout();
            boxAnnotation1.Bounds = new System.Drawing.Rectangle(0, 10, 100, 100);
            boxAnnotation1.BoundsMeasure = Infragistics.UltraGauge.Resources.Measure.Percent;
            solidFillBrushElement8.Color = System.Drawing.Color.White;
            boxAnnotation1.Label.BrushElements.Add(solidFillBrushElement8);
            boxAnnotation1.Label.Font = new System.Drawing.Font("Franklin Gothic Medium", 9F);
            boxAnnotation1.Label.FormatString = "% Active";
            this.ultraGauge1.Annotations.Add(boxAnnotation1);
            this.ultraGauge1.BackColor = System.Drawing.Color.Transparent;
            this.ultraGauge1.Dock = System.Windows.Forms.DockStyle.Fill;
            simpleGradientBrushElement3.EndColor = System.Drawing.Color.DimGray;
            simpleGradientBrushElement3.RelativeBounds = new System.Drawing.Rectangle(0, 0, 100, 100);
            simpleGradientBrushElement3.RelativeBoundsMeasure = Infragistics.UltraGauge.Resources.Measure.Percent;
            simpleGradientBrushElement3.StartColor = System.Drawing.Color.DarkGray;
            simpleGradientBrushElement4.EndColor = System.Drawing.Color.LightGray;
            simpleGradientBrushElement4.RelativeBounds = new System.Drawing.Rectangle(2, 2, 96, 96);
            simpleGradientBrushElement4.RelativeBoundsMeasure = Infragistics.UltraGauge.Resources.Measure.Percent;
            simpleGradientBrushElement4.StartColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            simpleGradientBrushElement5.EndColor = System.Drawing.Color.Black;
            simpleGradientBrushElement5.RelativeBounds = new System.Drawing.Rectangle(3, 3, 94, 94);
            simpleGradientBrushElement5.RelativeBoundsMeasure = Infragistics.UltraGauge.Resources.Measure.Percent;
            simpleGradientBrushElement5.StartColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            simpleGradientBrushElement6.EndColor = System.Drawing.Color.Transparent;
            simpleGradientBrushElement6.RelativeBounds = new System.Drawing.Rectangle(5, 5, 90, 90);
            simpleGradientBrushElement6.RelativeBoundsMeasure = Infragistics.UltraGauge.Resources.Measure.Percent;
            simpleGradientBrushElement6.StartColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            radialGradientBrushElement1.CenterPoint = ((System.Drawing.PointF)(resources.GetObject("radialGradientBrushElement1.CenterPoint")));
            radialGradientBrushElement1.FocusScales = ((System.Drawing.PointF)(resources.GetObject("radialGradientBrushElement1.FocusScales")));
            radialGradientBrushElement1.RelativeBounds = new System.Drawing.Rectangle(5, 5, 90, 90);
            radialGradientBrushElement1.RelativeBoundsMeasure = Infragistics.UltraGauge.Resources.Measure.Percent;
            radialGradientBrushElement1.SurroundColor = System.Drawing.Color.Transparent;
            brushElementGroup2.BrushElements.Add(simpleGradientBrushElement3);
            brushElementGroup2.BrushElements.Add(simpleGradientBrushElement4);
            brushElementGroup2.BrushElements.Add(simpleGradientBrushElement5);
            brushElementGroup2.BrushElements.Add(simpleGradientBrushElement6);
            brushElementGroup2.BrushElements.Add(radialGradientBrushElement1);
            radialGauge2.Dial.BrushElements.Add(brushElementGroup2);
            radialGradientBrushElement2.CenterPoint = ((System.Drawing.PointF)(resources.GetObject("radialGradientBrushElement2.CenterPoint")));
            radialGradientBrushElement2.FocusScales = ((System.Drawing.PointF)(resources.GetObject("radialGradientBrushElement2.FocusScales")));
            radialGradientBrushElement2.SurroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(237)))), ((int)(((byte)(241)))), ((int)(((byte)(245)))));
            radialGauge2.Dial.StrokeElement.BrushElements.Add(radialGradientBrushElement2);
            radialGauge2.OverDial.BoundsMeasure = Infragistics.UltraGauge.Resources.Measure.Percent;
            radialGradientBrushElement3.CenterColor = System.Drawing.Color.FromArgb(((int)(((byte)(150)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            radialGradientBrushElement3.CenterPoint = ((System.Drawing.PointF)(resources.GetObject("radialGradientBrushElement3.CenterPoint")));
            radialGradientBrushElement3.FocusScales = ((System.Drawing.PointF)(resources.GetObject("radialGradientBrushElement3.FocusScales")));
            radialGradientBrushElement3.RelativeBounds = new System.Drawing.Rectangle(11, 11, 80, 80);
            radialGradientBrushElement3.RelativeBoundsMeasure = Infragistics.UltraGauge.Resources.Measure.Percent;
            radialGradientBrushElement3.SurroundColor = System.Drawing.Color.Transparent;
            brushElementGroup3.BrushElements.Add(radialGradientBrushElement3);
            radialGauge2.OverDial.BrushElements.Add(brushElementGroup3);
            radialGauge2.OverDial.CornerExtent = 0D;
            radialGauge2.OverDial.InnerExtent = 0D;
            radialGauge2.OverDial.StrokeElement.Thickness = 0D;
            numericAxis1.EndValue = 100;
            numericAxis1.TickmarkInterval = 20;
            radialGaugeScale1.Axes.Add(numericAxis1);
            radialGaugeScale1.BrushElements.Add(solidFillBrushElement9);
            radialGaugeScale1.EndAngle = 410D;
            solidFillBrushElement10.Color = System.Drawing.Color.White;
            radialGaugeScale1.Labels.BrushElements.Add(solidFillBrushElement10);
            radialGaugeScale1.Labels.Extent = 80D;
            radialGaugeScale1.Labels.Font = new System.Drawing.Font("Franklin Gothic Medium", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            radialGaugeScale1.Labels.Orientation = Infragistics.UltraGauge.Resources.RadialLabelOrientation.Tangential;
            radialGaugeScale1.Labels.Shadow.BrushElements.Add(solidFillBrushElement11);
            radialGaugeScale1.Labels.Shadow.Depth = 2;
            radialGaugeScale1.Labels.SpanMaximum = 20D;
            solidFillBrushElement12.Color = System.Drawing.Color.White;
            radialGaugeScale1.MajorTickmarks.BrushElements.Add(solidFillBrushElement12);
            radialGaugeScale1.MajorTickmarks.EndExtent = 70D;
            radialGaugeScale1.MajorTickmarks.EndWidth = 4;
            radialGaugeScale1.MajorTickmarks.StartExtent = 55D;
            radialGaugeScale1.MajorTickmarks.StartWidth = 4;
            solidFillBrushElement13.Color = System.Drawing.Color.White;
            radialGaugeScale1.MajorTickmarks.StrokeElement.BrushElements.Add(solidFillBrushElement13);
            radialGaugeScale1.MajorTickmarks.StrokeElement.Color = System.Drawing.Color.DimGray;
            radialGaugeNeedle1.AllowDrag = true;
            radialGradientBrushElement4.CenterColor = System.Drawing.Color.FromArgb(((int)(((byte)(30)))), ((int)(((byte)(30)))), ((int)(((byte)(30)))));
            radialGradientBrushElement4.CenterPoint = ((System.Drawing.PointF)(resources.GetObject("radialGradientBrushElement4.CenterPoint")));
            radialGradientBrushElement4.FocusScales = ((System.Drawing.PointF)(resources.GetObject("radialGradientBrushElement4.FocusScales")));
            radialGradientBrushElement4.SurroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(45)))), ((int)(((byte)(45)))), ((int)(((byte)(45)))));
            radialGaugeNeedle1.Anchor.BrushElements.Add(radialGradientBrushElement4);
            radialGaugeNeedle1.Anchor.Radius = 9D;
            solidFillBrushElement14.Color = System.Drawing.Color.FromArgb(((int)(((byte)(150)))), ((int)(((byte)(150)))), ((int)(((byte)(150)))));
            radialGaugeNeedle1.Anchor.StrokeElement.BrushElements.Add(solidFillBrushElement14);
            radialGaugeNeedle1.Anchor.StrokeElement.Color = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            radialGaugeNeedle1.Anchor.StrokeElement.Thickness = 2D;
            solidFillBrushElement15.Color = System.Drawing.Color.Black;
            radialGaugeNeedle1.BackAnchor.BrushElements.Add(solidFillBrushElement15);
            solidFillBrushElement16.Color = System.Drawing.Color.Black;
            radialGaugeNeedle1.BrushElements.Add(solidFillBrushElement16);
            radialGaugeNeedle1.EndExtent = 60D;
            radialGaugeNeedle1.EndWidth = 4D;
            radialGaugeNeedle1.MidExtent = 47D;
            radialGaugeNeedle1.MidWidth = 4D;
            radialGaugeNeedle1.Precision = 1;
            radialGaugeNeedle1.StartExtent = -10D;
            radialGaugeNeedle1.StartWidth = 4D;
            solidFillBrushElement17.Color = System.Drawing.Color.Transparent;
            radialGaugeNeedle1.StrokeElement.BrushElements.Add(solidFillBrushElement17);
            radialGaugeNeedle1.StrokeElement.Color = System.Drawing.Color.DimGray;
            radialGaugeNeedle1.Value = 0;
            radialGaugeScale1.Markers.Add(radialGaugeNeedle1);
            solidFillBrushElement18.Color = System.Drawing.Color.White;
            radialGaugeScale1.MinorTickmarks.BrushElements.Add(solidFillBrushElement18);
            radialGaugeScale1.MinorTickmarks.EndExtent = 63D;
            radialGaugeScale1.MinorTickmarks.EndWidth = 3;
            radialGaugeScale1.MinorTickmarks.Frequency = 0.25D;
            radialGaugeScale1.MinorTickmarks.StartExtent = 57D;
            radialGaugeScale1.MinorTickmarks.StartWidth = 3;
            hatchBrushElement1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(150)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            hatchBrushElement1.ForeColor = System.Drawing.Color.Transparent;
            hatchBrushElement1.HatchStyle = System.Drawing.Drawing2D.HatchStyle.Percent80;
            radialGaugeRange1.BrushElements.Add(hatchBrushElement1);
            radialGaugeRange1.EndValue = 100;
            radialGaugeRange1.InnerExtentEnd = 50D;
            radialGaugeRange1.InnerExtentStart = 50D;
            radialGaugeRange1.OuterExtent = 63D;
            radialGaugeRange1.StartValue = 0;
            solidFillBrushElement19.Color = System.Drawing.Color.FromArgb(((int)(((byte)(50)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            strokeElement1.BrushElements.Add(solidFillBrushElement19);
            strokeElement1.Color = System.Drawing.Color.FromArgb(((int)(((byte)(180)))), ((int)(((byte)(180)))), ((int)(((byte)(180)))));
            radialGaugeRange1.StrokeElement = strokeElement1;
            solidFillBrushElement20.Color = System.Drawing.Color.White;
            radialGaugeRange2.BrushElements.Add(solidFillBrushElement20);
            radialGaugeRange2.EndValue = 10;
            radialGaugeRange2.InnerExtentEnd = 65D;
            radialGaugeRange2.InnerExtentStart = 65D;
            radialGaugeRange2.OuterExtent = 70D;
            radialGaugeRange2.StartValue = 0;
            solidFillBrushElement21.Color = System.Drawing.Color.FromArgb(((int)(((byte)(141)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            radialGaugeRange3.BrushElements.Add(solidFillBrushElement21);
            radialGaugeRange3.EndValue = 85;
            radialGaugeRange3.InnerExtentEnd = 65D;
            radialGaugeRange3.InnerExtentStart = 65D;
            radialGaugeRange3.OuterExtent = 70D;
            radialGaugeRange3.StartValue = 75;
            solidFillBrushElement22.Color = System.Drawing.Color.FromArgb(((int)(((byte)(209)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            radialGaugeRange4.BrushElements.Add(solidFillBrushElement22);
            radialGaugeRange4.EndValue = 100;
            radialGaugeRange4.InnerExtentEnd = 65D;
            radialGaugeRange4.InnerExtentStart = 65D;
            radialGaugeRange4.OuterExtent = 70D;
            radialGaugeRange4.StartValue = 85;
            radialGaugeScale1.Ranges.Add(radialGaugeRange1);
            radialGaugeScale1.Ranges.Add(radialGaugeRange2);
            radialGaugeScale1.Ranges.Add(radialGaugeRange3);
            radialGaugeScale1.Ranges.Add(radialGaugeRange4);
            radialGaugeScale1.StartAngle = 130D;
            radialGauge2.Scales.Add(radialGaugeScale1);
            strokeElement2.Thickness = 0D;
            radialGauge2.StrokeElement = strokeElement2;
            segmentedDigitalGauge1.BoundsMeasure = Infragistics.UltraGauge.Resources.Measure.Percent;
            simpleGradientBrushElement7.EndColor = System.Drawing.Color.DarkGray;
            simpleGradientBrushElement7.StartColor = System.Drawing.Color.Black;
            brushElementGroup4.BrushElements.Add(simpleGradientBrushElement7);
            segmentedDigitalGauge1.BrushElements.Add(brushElementGroup4);
            segmentedDigitalGauge1.CornerExtent = 12D;
            segmentedDigitalGauge1.DigitSpacing = 4D;
            solidFillBrushElement23.Color = System.Drawing.Color.White;
            segmentedDigitalGauge1.FontBrushElements.Add(solidFillBrushElement23);
            segmentedDigitalGauge1.InnerMargin = new Infragistics.UltraGauge.Resources.Margin(10, 10, 10, 10, Infragistics.UltraGauge.Resources.Measure.Pixel);
            segmentedDigitalGauge1.Margin = new Infragistics.UltraGauge.Resources.Margin(40, 72, 40, 15, Infragistics.UltraGauge.Resources.Measure.Percent);
            segmentedDigitalGauge1.Mode = Infragistics.UltraGauge.Resources.SegmentMode.Detailed;
            segmentedDigitalGauge1.Square = true;
            solidFillBrushElement24.Color = System.Drawing.Color.Transparent;
            strokeElement3.BrushElements.Add(solidFillBrushElement24);
            segmentedDigitalGauge1.StrokeElement = strokeElement3;
            segmentedDigitalGauge1.Text = "0";
            solidFillBrushElement25.Color = System.Drawing.Color.FromArgb(((int)(((byte)(75)))), ((int)(((byte)(75)))), ((int)(((byte)(75)))));
            segmentedDigitalGauge1.UnlitBrushElements.Add(solidFillBrushElement25);
            this.ultraGauge1.Gauges.Add(radialGauge2);
            this.ultraGauge1.Gauges.Add(segmentedDigitalGauge1);
            this.ultraGauge1.Location = new System.Drawing.Point(0, 0);
            this.ultraGauge1.Name = "ultraGauge1";
            this.ultraGauge1.Size = new System.Drawing.Size(337, 186);
            this.ultraGauge1.TabIndex = 0;
            // 
            // GuageCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ultraGauge1);
            this.Name = "GuageCtrl";
            this.Size = new System.Drawing.Size(337, 186);
            this.ResumeLayout(false);

        }

        #endregion

        private Infragistics.UltraGauge.Resources.RadialGaugeNeedle _needle;
        
        private Infragistics.UltraGauge.Resources.DigitalGauge _digitalGuage;
        private Infragistics.Win.UltraWinGauge.UltraGauge ultraGauge1;
    }
}
