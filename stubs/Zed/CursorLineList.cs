// Plain stand-in for the measuring cursors of the customised chart library that the GaldeVik scope
// page uses (assembly=Zed): two X cursors (times) and two Y cursors (values) that hold their
// positions, so the page computes its readouts and statistics on them. Nothing is drawn, so a
// cursor moves only when the page resets or places it; MoveCursorEvent reports those moves.
using System;
using System.Drawing;

namespace ZedGraph
{
    public class CursorLineList
    {
        public delegate void ZedMoveCursorEventHandler();

        /// <summary>Raised after Reset and UpdateCusorData, so the readouts follow the cursors.</summary>
        public event ZedMoveCursorEventHandler MoveCursorEvent;

        private readonly GraphPane pane;

        internal CursorLineList(GraphPane pane)
        {
            this.pane = pane;
        }

        public double X1Pos { get; private set; }
        public double X2Pos { get; private set; }
        public double Y1Pos => YCursor1.Position;
        public double Y2Pos => YCursor2.Position;
        /// <summary>Distance between the two X cursors.</summary>
        public double XDiff => Math.Abs(X2Pos - X1Pos);
        /// <summary>Distance between the two Y cursors.</summary>
        public double YDiff => Math.Abs(Y2Pos - Y1Pos);
        /// <summary>Pixel row of Y cursor 1 in the pane, from the axis it measures on.</summary>
        public double Y1posPix => YCursor1.ToPixel(pane);
        public double Y2posPix => YCursor2.ToPixel(pane);

        public bool Visible { get; set; } = true;
        /// <summary>The channel the Y cursors were last set to measure.</summary>
        public int _CursorId { get; set; }
        public CursorLine YCursor1 { get; } = new CursorLine();
        public CursorLine YCursor2 { get; } = new CursorLine();

        /// <summary>Sets the four positions; UpdateCusorData then reports the move.</summary>
        public void Initialize(double x1, double x2, double y1, double y2)
        {
            X1Pos = x1;
            X2Pos = x2;
            YCursor1.Position = y1;
            YCursor2.Position = y2;
        }

        public void UpdateCusorData()
        {
            MoveCursorEvent?.Invoke();
        }

        /// <summary>
        /// Puts the cursors back in their starting place: at one third and two thirds of the X
        /// range, and of the range of the axis each Y cursor measures on.
        /// </summary>
        public void Reset()
        {
            Scale x = pane.XAxis.Scale;
            Scale y1 = YCursor1.MeasuredAxis(pane).Scale;
            Scale y2 = YCursor2.MeasuredAxis(pane).Scale;
            Initialize(x.Min + (x.Max - x.Min) / 3, x.Min + (x.Max - x.Min) * 2 / 3,
                y1.Min + (y1.Max - y1.Min) / 3, y2.Min + (y2.Max - y2.Min) * 2 / 3);
            UpdateCusorData();
        }
    }

    /// <summary>One Y cursor: its value and the axis it is measured on.</summary>
    public class CursorLine
    {
        private bool isY2Axis;
        private int yAxisIndex;

        internal CursorLine()
        {
        }

        internal double Position { get; set; }

        /// <summary>Measures on the axis of curve curveIndex; an index with no curve changes nothing.</summary>
        public void ChangeAxisMeasured(GraphPane pane, int curveIndex)
        {
            if (curveIndex < 0 || curveIndex >= pane.CurveList.Count) return;
            isY2Axis = pane.CurveList[curveIndex].IsY2Axis;
            yAxisIndex = pane.CurveList[curveIndex].YAxisIndex;
        }

        internal Axis MeasuredAxis(GraphPane pane) => pane.AxisOf(isY2Axis, yAxisIndex);

        internal double ToPixel(GraphPane pane)
        {
            Scale s = MeasuredAxis(pane).Scale;
            RectangleF r = pane.Rect;
            if (s.Max == s.Min) return r.Top;
            return r.Top + (s.Max - Position) / (s.Max - s.Min) * r.Height;
        }
    }
}
