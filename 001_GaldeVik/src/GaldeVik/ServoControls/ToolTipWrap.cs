/*
 * A ToolTip subclass that adds no members, so it behaves exactly like ToolTip.
 */
using GaldeVik.ViewModels;
using System.Windows.Controls;

namespace GaldeVik.ServoControls
{
    class ToolTipWrap : ToolTip
    {
        public ToolTipWrap()
        {

        }
    }
}
