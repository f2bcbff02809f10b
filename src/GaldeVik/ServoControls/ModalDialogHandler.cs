/*
 * Shows one message dialog at a time over the application's main window and reports what the user
 * chose. ShowModalWindow builds the dialog on the UI thread and blocks there until it closes. It
 * then reads either the clicked button or the check box. Instance is the single shared handler.
 * The current dialog is kept in a field so that ModalDialogDismissed, Close and the optional timer
 * can hide or close it later, always through the dialog's own dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using GaldeVik.Properties;

namespace GaldeVik.ServoControls
{
    public class ModalDialogHandler
    {       
        /// <summary>
        /// Created on the first access of Instance. The getter takes no lock.
        /// </summary>
        private static ModalDialogHandler instance;
        /// <summary>
        /// Replaced on every ShowModalWindow call, so Close, ModalDialogDismissed and the timer act
        /// only on the newest dialog.
        /// </summary>
        private MessageDialog m_ModalDialog;
        private DispatcherTimer timer;
        private bool isReportingError;
        private ModalDialogHandler(){}

        public static ModalDialogHandler Instance
        {
            get 
            {
                if (instance == null)
                {
                    instance = new ModalDialogHandler();
                }
                return instance;
            }
        }

        /// <summary>
        /// Returns true when the dialog was left with the OK button. When _isShowCheckBox is set,
        /// it instead returns true when the check box is ticked, and the button is ignored.
        /// </summary>
        public bool ShowModalWindow(string _header, object _body, EDialogTheme _eTheme, string _btnYES = "", string _btnNO = "", bool _isShowCheckBox = false, bool _isSetTimer = false)
        {    
            try
            {
                bool ret = false;
                // Invoke is synchronous, so the lambda has written ret before ret is returned. A
                // worker thread that calls this is blocked until the user closes the dialog.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                        () =>
                        {
                            m_ModalDialog = new MessageDialog();
                            MessageDialog dialog = m_ModalDialog;
                            if (m_ModalDialog != Application.Current.MainWindow)
                            {
                                m_ModalDialog.Owner = Application.Current.MainWindow;                                
                            }
                            m_ModalDialog.SetModalDialog(_header, _body, _eTheme, _btnYES, _btnNO, _isShowCheckBox);

                            // The timer has to start before ShowDialog, because ShowDialog blocks
                            // until the dialog closes. Once started, the timer closes the dialog
                            // on its own.
                            if (_isSetTimer)
                            {
                                StartTimer();
                            }

                            m_ModalDialog.ShowDialog();


                            if (_isShowCheckBox == false)
                            {
                                ret = dialog.ClickedButton == EButtons.OK ? true : false; 
                            }
                            else
                            {
                                ret = dialog.CHECK_IsShowThisMessageAgain.IsChecked == true ? true : false;
                            }

                            dialog.Owner = null;                            
                            dialog.Close();
                        }));
                
                return ret;
            }
            catch(Exception ex)
            {
                // On any failure, the exception text is shown through a second call with no check
                // box and no timer, unless that second call is itself failing, and false is returned.
                if (!isReportingError)
                {
                    isReportingError = true;
                    try
                    {
                        Instance.ShowModalWindow(ResourceString.Information, "Failed to show error message - " + ex.Message, EDialogTheme.INFO, ResourceString.OKButtonText, "", false, false);
                    }
                    finally
                    {
                        isReportingError = false;
                    }
                }
                return false;
            }
                       
        }        

        /// <summary>
        /// Hides the current dialog without closing it. It does nothing before the first dialog has
        /// been created. Its signature lets it be attached directly as an event handler.
        /// </summary>
        public void ModalDialogDismissed(object sender, EventArgs e)
        {
            if(m_ModalDialog == null)
            {
                return;
            }

            m_ModalDialog.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                    () =>
                    {
                        m_ModalDialog.Visibility = Visibility.Hidden;
                    }));
        }

        /// <summary>
        /// Creates a new timer on each call. Its first tick, after 500 ms, closes the dialog.
        /// </summary>
        private void StartTimer()
        {            
            timer = new DispatcherTimer();
            timer.Tick += TimerTick;
            timer.Interval = new TimeSpan(0, 0, 0, 0, 500); // set the interval of "ticking"

            timer.Start();     
        }

        private void TimerTick(Object sender, EventArgs e)
        {
            // Stopping first means the dialog is closed only once.
            timer.Stop();
            
            m_ModalDialog.Close();
        }

        /// <summary>
        /// Closes the current dialog from any thread by running the close on the dialog's own
        /// dispatcher. Returns quietly when no dialog has been shown yet.
        /// </summary>
        public void Close()
        {
            if (m_ModalDialog == null)
            {
                return;
            }

            m_ModalDialog.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                    () =>
                    {
                        m_ModalDialog.Owner = null;
                        m_ModalDialog.Close();                
                    }));                        
        }
    }
}
