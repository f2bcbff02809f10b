// Plain stand-in for the PlotView control of the OxyPlot.Wpf library, which the package registry
// does not serve. It holds the PlotModel that ServoTool binds or assigns and takes the calls
// ServoTool makes; it draws nothing.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    public class PlotView : Control
    {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register(nameof(Model), typeof(PlotModel), typeof(PlotView),
                new PropertyMetadata(null, (d, e) => ((System.Windows.UIElement)d).InvalidateVisual()));

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        /// <summary>The model in use: the one set in Model.</summary>
        public PlotModel ActualModel => Model;

        public void InvalidatePlot(bool updateData = true)
        {
            InvalidateVisual();
        }

        /// <summary>No tracker is ever shown, so there is nothing to hide.</summary>
        public void HideTracker()
        {
        }
    }
}
