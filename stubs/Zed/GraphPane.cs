// Plain stand-in for the pane, axes and scales of the customised chart library that the GaldeVik
// scope page uses (assembly=Zed). Scales keep Min, Max and steps; AxisChange sets automatic
// ranges from the visible curves, and Y axes sharing a range group (AxisRangeGroupSet 1..4) get
// one common range. The look settings are only kept; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ZedGraph
{
    public class GraphPane
    {
        internal GraphPane()
        {
            CursorList = new CursorLineList(this);
        }

        public Fill Fill { get; set; }
        public Chart Chart { get; } = new Chart();
        public GapLabel Title { get; } = new GapLabel();
        public Legend Legend { get; } = new Legend();
        public XAxis XAxis { get; } = new XAxis();
        /// <summary>Left Y axes; index 0 is always there and is YAxis.</summary>
        public List<YAxis> YAxisList { get; } = new List<YAxis> { new YAxis() };
        /// <summary>Right Y axes; index 0 is always there and is Y2Axis.</summary>
        public List<Y2Axis> Y2AxisList { get; } = new List<Y2Axis> { new Y2Axis() };
        public YAxis YAxis => YAxisList[0];
        public Y2Axis Y2Axis => Y2AxisList[0];
        public CurveList CurveList { get; } = new CurveList();
        public List<object> GraphObjList { get; } = new List<object>();
        public CursorLineList CursorList { get; }

        /// <summary>The pane's area in the control, in pixels; the control keeps it at its size.</summary>
        internal RectangleF Rect { get; set; }

        public LineItem AddCurve(string label, IPointList points, Color color, SymbolType symbolType)
        {
            LineItem curve = new LineItem(label, points, color, symbolType);
            CurveList.Add(curve);
            return curve;
        }

        /// <summary>The axis a curve is drawn against, or YAxis when its index is out of range.</summary>
        internal Axis AxisOf(bool isY2Axis, int yAxisIndex)
        {
            if (isY2Axis)
                return yAxisIndex >= 0 && yAxisIndex < Y2AxisList.Count ? (Axis)Y2AxisList[yAxisIndex] : Y2Axis;
            return yAxisIndex >= 0 && yAxisIndex < YAxisList.Count ? YAxisList[yAxisIndex] : YAxis;
        }

        internal void SetAutoScales()
        {
            XAxis.Scale.SetAuto();
            foreach (YAxis y in YAxisList) y.Scale.SetAuto();
            foreach (Y2Axis y in Y2AxisList) y.Scale.SetAuto();
        }

        internal void AxisChange()
        {
            Fit(XAxis, c => true, p => p.X);
            List<Axis> yAxes = new List<Axis>();
            for (int i = 0; i < YAxisList.Count; i++)
            {
                int index = i;
                Fit(YAxisList[i], c => !c.IsY2Axis && c.YAxisIndex == index, p => p.Y);
                yAxes.Add(YAxisList[i]);
            }
            for (int i = 0; i < Y2AxisList.Count; i++)
            {
                int index = i;
                Fit(Y2AxisList[i], c => c.IsY2Axis && c.YAxisIndex == index, p => p.Y);
                yAxes.Add(Y2AxisList[i]);
            }
            // Axes of one range group (1..4) that are on automatic range share the widest range.
            for (int group = 1; group <= 4; group++)
            {
                double min = double.MaxValue, max = double.MinValue;
                foreach (Axis a in yAxes)
                {
                    if (a.AxisRangeGroupSet == group && a.Scale.IsAuto)
                    {
                        min = Math.Min(min, a.Scale.Min);
                        max = Math.Max(max, a.Scale.Max);
                    }
                }
                if (min > max) continue;
                foreach (Axis a in yAxes)
                {
                    if (a.AxisRangeGroupSet == group && a.Scale.IsAuto)
                        a.Scale.SetRange(min, max);
                }
            }
        }

        /// <summary>
        /// Sets an axis on automatic range to the span of the visible curves drawn against it; a
        /// flat span is widened by 1 each way, and an axis with no points keeps its range.
        /// </summary>
        private void Fit(Axis axis, Func<CurveItem, bool> onAxis, Func<PointPair, double> value)
        {
            if (!axis.Scale.IsAuto) return;
            double min = double.MaxValue, max = double.MinValue;
            foreach (CurveItem curve in CurveList)
            {
                if (!curve.IsVisible || !onAxis(curve) || curve.Points == null) continue;
                for (int i = 0; i < curve.Points.Count; i++)
                {
                    PointPair p = curve.Points[i];
                    if (p == null) continue;
                    double v = value(p);
                    if (double.IsNaN(v) || double.IsInfinity(v)) continue;
                    min = Math.Min(min, v);
                    max = Math.Max(max, v);
                }
            }
            if (min > max) return;
            if (min == max)
            {
                min -= 1;
                max += 1;
            }
            axis.Scale.SetRange(min, max);
        }
    }

    public class Axis
    {
        internal Axis()
        {
        }

        public bool IsVisible { get; set; } = true;
        public Color Color { get; set; } = Color.Black;
        public GapLabel Title { get; } = new GapLabel();
        public Scale Scale { get; } = new Scale();
        public GridLine MajorGrid { get; } = new GridLine();
        public GridLine MinorGrid { get; } = new GridLine();
        public Tic MajorTic { get; } = new Tic();
        public Tic MinorTic { get; } = new Tic();
        /// <summary>Range group of a Y axis: 0 keeps its own range, 1..4 share one range.</summary>
        public int AxisRangeGroupSet { get; set; }
    }

    public class XAxis : Axis
    {
        internal XAxis()
        {
        }
    }

    public class YAxis : Axis
    {
    }

    public class Y2Axis : Axis
    {
    }

    public class Scale
    {
        private double min = 0, max = 1;
        private bool minAuto = true, maxAuto = true;

        /// <summary>Setting Min takes the axis off its automatic range at the low end.</summary>
        public double Min
        {
            get { return min; }
            set { min = value; minAuto = false; }
        }

        /// <summary>Setting Max takes the axis off its automatic range at the high end.</summary>
        public double Max
        {
            get { return max; }
            set { max = value; maxAuto = false; }
        }

        public double MajorStep { get; set; } = 1;
        public double MinorStep { get; set; } = 0.2;
        public FontSpec FontSpec { get; } = new FontSpec();

        internal bool IsAuto => minAuto || maxAuto;

        internal void SetAuto()
        {
            minAuto = maxAuto = true;
        }

        /// <summary>Sets the ends that are still automatic.</summary>
        internal void SetRange(double newMin, double newMax)
        {
            if (minAuto) min = newMin;
            if (maxAuto) max = newMax;
        }
    }

    public class Fill
    {
        internal readonly Color[] Colors;
        internal readonly float Angle;

        public Fill(Color[] colors, float angle)
        {
            Colors = colors;
            Angle = angle;
        }
    }

    public class Border
    {
        internal readonly Color Color;
        internal readonly float Width;

        public Border(Color color, float width)
        {
            Color = color;
            Width = width;
        }
    }

    public class Chart
    {
        public Fill Fill { get; set; }
        public Border Border { get; set; }
    }

    public class Legend
    {
        public bool IsVisible { get; set; } = true;
    }

    public class GapLabel
    {
        public bool IsVisible { get; set; } = true;
        public string Text { get; set; } = "";
        public FontSpec FontSpec { get; } = new FontSpec();
    }

    public class FontSpec
    {
        public float Size { get; set; } = 12;
        public Color FontColor { get; set; } = Color.Black;
    }

    public class GridLine
    {
        public bool IsVisible { get; set; }
        public bool IsZeroLine { get; set; }
        public Color Color { get; set; } = Color.Gray;
        public float DashOff { get; set; }
    }

    public class Tic
    {
        public Color Color { get; set; } = Color.Black;
        public bool IsOutside { get; set; } = true;
        public bool IsInside { get; set; }
        public bool IsOpposite { get; set; }
    }
}
