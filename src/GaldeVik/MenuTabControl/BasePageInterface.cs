/*
 * The members every control strip shares with the main window: BindControlPage joins the strip to
 * the page it drives, IsCanExitPage and IsDataChanged let the host ask before the page is left,
 * and the connect, disconnect and login handlers let the host pass those events on to strips that
 * do not subscribe to them themselves.
 */
using System;
using System.Windows.Controls;
using GaldeVik.Protocol;

namespace GaldeVik.MenuTabControl
{
    public interface BasePageInterface
    {
        void BindControlPage(Page page);
        bool IsCanExitPage();
        bool IsDataChanged();
        bool DoShowAxisCombo();
        void AxisChanged(string axis);
        void ConnectedEvent(object sender, EventArgs e);
        void DisconnectedEvent(object sender, EventArgs e);
        void LoginEvent(object sender, SimpleEventArgs<byte> e);
    }
}
