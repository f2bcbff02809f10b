/*
 * GaldeVik's application class and entry point. OnStartup merges the styles and the culture
 * dictionary into the application's resources, builds the link layer and the protocol layer above
 * it, loads the standard parameter file so the pages find their parameter definitions when they are
 * built, and then shows the main window through HMILayer. On exit the link is stopped.
 */
using GaldeVik.GeneralService;
using GaldeVik.MenuTabControl;
using GaldeVik.ProtocolUpLayer;
using System;
using System.Windows;

namespace GaldeVik
{
    public class App : Application
    {
        internal static ProtocolUpLayerMan ProtocolUpLayerMan1;
        public static CommLayerMan CommLayer;
        public static HMILayerMng HMILayer;

        [STAThread]
        public static void Main()
        {
            App app = new App();
            app.Run();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The protocol layer creates hidden progress windows, so only the main window's close
            // ends the program.
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/Styles.xaml") });
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/Cultures/Culture_" + ConfigurationProcess.ConfigurationSoftware.Language + ".xaml") });

            CommLayer = new CommLayerMan();
            ProtocolUpLayerMan1 = new ProtocolUpLayerMan(CommLayer);
            ProtocolUpLayerMan1.paraCtrl.ReadParaFromFile(GlobalPara.StdParaPath);
            // The default project gets the folders the new-project wizard makes, so the pages can
            // save into it before any project is created.
            foreach (string folder in new[] { "\\Parameter\\export", "\\SampleFiles", "\\ConfigureFiles" })
                System.IO.Directory.CreateDirectory(GlobalPara.DefaultPrjPath + folder);

            HMILayer = new HMILayerMng();
            HMILayer.Run();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            CommLayer.StopComm();
            base.OnExit(e);
        }
    }
}
