/*
 * The statistics box laid over the scope chart. The owner fills tLabel with one coloured line per
 * displayed channel (minimum, maximum, average and spread between the two cursors) each time a
 * cursor moves.
 */
using System.Windows.Controls;

namespace GaldeVik.ServoControls
{
    /// <summary>
    /// GraphTips.xaml 的交互逻辑
    /// </summary>
    public partial class GraphTips : UserControl
    {
        public GraphTips()
        {
            InitializeComponent();
        }
    }
}
