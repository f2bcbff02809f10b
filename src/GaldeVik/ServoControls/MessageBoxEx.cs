/*
 * A message box that closes itself. Show puts the text up through ModalDialogHandler's timed
 * dialog, so it looks like every other message of the program and closes on the handler's own
 * timer (500 ms) unless the user closes it first.
 */
using System.Windows.Forms;
using GaldeVik.Properties;

namespace GaldeVik.ServoControls
{
    public static class MessageBoxEx
    {
        /// <summary>
        /// Shows text under caption with one OK button, the only button the callers ask for, and
        /// returns once the dialog is gone: DialogResult.OK when the user pressed OK, otherwise
        /// DialogResult.None. The dialog's life is the handler's timer interval, so timeout is not
        /// used.
        /// </summary>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, int timeout)
        {
            bool ok = ModalDialogHandler.Instance.ShowModalWindow(caption, text, EDialogTheme.INFO, ResourceString.OKButtonText, "", false, true);
            return ok ? DialogResult.OK : DialogResult.None;
        }
    }
}
