/*
 * A ToolTip subclass that adds no members, so it behaves exactly like ToolTip.
 */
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
