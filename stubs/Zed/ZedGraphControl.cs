// Plain stand-in for the chart control of the customised chart library that the GaldeVik scope
// page hosts with assembly=Zed. It is a Windows Forms control that holds one GraphPane and the
// mouse settings the page makes; nothing is drawn, so no mouse, zoom or selection event is ever
// raised. Only the members the GaldeVik files call are here.
using System.Drawing;
using System.Windows.Forms;

namespace ZedGraph
{
    public class ZedGraphControl : Control
    {
        public delegate string PointValueHandler(ZedGraphControl sender, GraphPane pane, CurveItem curve, int iPt);
        public delegate bool ZedMouseEventHandler(ZedGraphControl sender, MouseEventArgs e);
        public delegate void ZoomEventHandler(ZedGraphControl sender, ZoomState oldState, ZoomState newState);

#pragma warning disable CS0067 // never raised: nothing is drawn, so there is no mouse or zoom
        public event PointValueHandler PointValueEvent;
        public event ZedMouseEventHandler MouseMoveEvent;
        public event ZoomEventHandler ZoomEvent;
#pragma warning restore CS0067

        public ZedGraphControl()
        {
            GraphPane = new GraphPane();
            GraphPane.Rect = new RectangleF(0, 0, Width, Height);
        }

        public GraphPane GraphPane { get; }
        public Selection Selection { get; } = new Selection();

        public bool IsShowHScrollBar { get; set; }
        public bool IsShowContextMenu { get; set; } = true;
        public bool IsShowPointValues { get; set; }
        public bool IsZoomOnMouseCenter { get; set; }
        public bool IsEnableHZoom { get; set; } = true;
        public bool IsEnableVZoom { get; set; } = true;
        public MouseButtons ZoomButtons { get; set; } = MouseButtons.Left;
        public MouseButtons PanButtons { get; set; } = MouseButtons.Middle;
        public Keys PanModifierKeys { get; set; } = Keys.None;
        /// <summary>True while the left button pans (the hand cursor) instead of zooming.</summary>
        public bool isHand { get; set; }
        public double ScrollMinX { get; set; }
        public double ScrollMaxX { get; set; }

        /// <summary>Recomputes the automatic axis ranges from the curves.</summary>
        public void AxisChange() => GraphPane.AxisChange();

        /// <summary>Puts every axis of the pane back on its automatic range.</summary>
        public void RestoreScale(GraphPane pane)
        {
            pane.SetAutoScales();
            pane.AxisChange();
        }

        /// <summary>
        /// Same as RestoreScale(pane), then places the cursors at cursorPos (X1, X2, Y1, Y2) when
        /// keepCursors is true, or back in their starting place inside the new ranges otherwise.
        /// </summary>
        public void RestoreScale(GraphPane pane, bool keepCursors, double[] cursorPos)
        {
            RestoreScale(pane);
            if (keepCursors && cursorPos != null && cursorPos.Length >= 4)
            {
                pane.CursorList.Initialize(cursorPos[0], cursorPos[1], cursorPos[2], cursorPos[3]);
                pane.CursorList.UpdateCusorData();
            }
            else
            {
                pane.CursorList.Reset();
            }
        }

        protected override void OnSizeChanged(System.EventArgs e)
        {
            base.OnSizeChanged(e);
            GraphPane.Rect = new RectangleF(0, 0, Width, Height);
        }
    }

    /// <summary>Zoom state passed to ZoomEvent; the stand-in never zooms, so it holds nothing.</summary>
    public class ZoomState
    {
    }
}
