using System.Windows;

namespace GaldeVik.MenuTabControl
{
    /// <summary>
    /// mainWindow stays null until Run is called.
    /// </summary>
    public class HMILayerMng
    {
        public MainWindow mainWindow;
        
        public HMILayerMng()
        {
            
        }
        /// <summary>
        /// Run needs an existing Application, because it registers the window through
        /// Application.Current before showing it.
        /// </summary>
        public void Run()
        {
            mainWindow = new MainWindow();

            Application.Current.MainWindow = mainWindow;
            mainWindow.Show();
        }
    }
}
