// Plain stand-in for the point lists and curves of the customised chart library that the GaldeVik
// scope page uses (assembly=Zed). The lists hold their points so the project's own code computes
// on them (cursor statistics, spectra, axis ranges); curves keep their settings; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ZedGraph
{
    public class PointPair
    {
        public PointPair()
        {
        }

        public PointPair(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    /// <summary>What a curve reads its points from.</summary>
    public interface IPointList
    {
        int Count { get; }
        PointPair this[int index] { get; }
    }

    public class PointPairList : List<PointPair>, IPointList
    {
        public void Add(double x, double y)
        {
            Add(new PointPair(x, y));
        }
    }

    /// <summary>
    /// A point list of fixed capacity: once full, each added point replaces the oldest one.
    /// Index 0 is the oldest point held.
    /// </summary>
    public class RollingPointPairList : IPointList
    {
        /// <summary>The ring buffer; a slot that was never filled, or was cleared, is null.</summary>
        public PointPair[] mbuffer;
        private int head;   // slot of the oldest point
        private int count;

        public RollingPointPairList(int capacity)
        {
            if (capacity < 1) throw new ArgumentOutOfRangeException(nameof(capacity));
            mbuffer = new PointPair[capacity];
        }

        public int Count => count;

        public PointPair this[int index]
        {
            get
            {
                if (index < 0 || index >= count) throw new ArgumentOutOfRangeException(nameof(index));
                return mbuffer[(head + index) % mbuffer.Length];
            }
        }

        public void Add(double x, double y)
        {
            int slot = (head + count) % mbuffer.Length;
            mbuffer[slot] = new PointPair(x, y);
            if (count < mbuffer.Length) count++;
            else head = (head + 1) % mbuffer.Length;
        }

        /// <summary>Appends copies of all points of the list, in order.</summary>
        public void Add(IPointList points)
        {
            for (int i = 0; i < points.Count; i++)
                Add(points[i].X, points[i].Y);
        }

        public void Clear()
        {
            Array.Clear(mbuffer, 0, mbuffer.Length);
            head = count = 0;
        }

        /// <summary>The points held, oldest first.</summary>
        public PointPair[] GetPointPairs()
        {
            PointPair[] points = new PointPair[count];
            for (int i = 0; i < count; i++)
                points[i] = this[i];
            return points;
        }
    }

    public enum SymbolType
    {
        None
    }

    public class CurveList : List<CurveItem>
    {
    }

    public class CurveItem
    {
        internal CurveItem(IPointList points, Color color)
        {
            Points = points;
            Color = color;
        }

        /// <summary>The list the curve reads; it stays bound to it, so added points belong to the curve.</summary>
        public IPointList Points { get; }
        public Color Color { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsY2Axis { get; set; }
        /// <summary>Index into YAxisList, or into Y2AxisList when IsY2Axis is set.</summary>
        public int YAxisIndex { get; set; }
    }

    public class LineItem : CurveItem
    {
        internal LineItem(string label, IPointList points, Color color, SymbolType symbolType)
            : base(points, color)
        {
            Line.Color = color;
        }

        public Line Line { get; } = new Line();
    }

    public class Line
    {
        public Color Color { get; set; }
        public float Width { get; set; } = 1;
        public bool IsOptimizedDraw { get; set; }
    }

    /// <summary>
    /// The selected curves. Nothing is drawn, so nothing can be clicked: the set stays empty and
    /// SelectionChangedEvent never fires.
    /// </summary>
    public class Selection : CurveList
    {
        /// <summary>Line style of selected curves.</summary>
        public static Line Line { get; } = new Line();

#pragma warning disable CS0067 // never raised: no curve can be selected without drawing
        public event EventHandler SelectionChangedEvent;
#pragma warning restore CS0067
    }
}
