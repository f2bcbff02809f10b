/*
 * A window whose constructor only builds the layout declared in its paired markup; it holds no
 * state of its own.
 */
namespace GaldeVik.GainAdjust
{
    // System
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// gainwin.xaml 的相互作用邏輯
    /// </summary>
    public partial class GainWin : Window
    {
        #region Construction.

        /// <summary>
        /// 生成器。
        /// </summary>
        public GainWin()
        {
            // Loads the markup layout, so any element the markup names is set only after this
            // call.
            this.InitializeComponent();
        }

        #endregion Construction.
    }
}
