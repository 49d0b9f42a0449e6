using System.Collections.Generic;
using System.Windows.Media;

namespace Quavelix.Controls
{
    /// <summary>
    /// One line of a radar chart: its points, one per axis, and how it is drawn.
    /// </summary>
    public class ChartLine
    {
        public string Name { get; set; }
        public Color LineColor { get; set; }
        public Brush LineBrush { get; set; }
        public Color FillColor { get; set; }
        public double LineThickness { get; set; }
        public List<double> PointDataSource { get; set; }
    }
}
