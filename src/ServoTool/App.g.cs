#pragma warning disable 1591

using System;
using System.Linq;

namespace ServoTool {
    
    
    /// <summary>
    /// App
    /// </summary>
    public class App : System.Windows.Application {
        protected override void OnStartup(System.Windows.StartupEventArgs e) {
            DispatcherUnhandledException += (s, ex) => {
                LogCrash("UI", ex.Exception);
                ex.Handled = true;
            };
            System.AppDomain.CurrentDomain.UnhandledException += (s, ex) =>
                LogCrash("BG", ex.ExceptionObject as Exception);
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (s, ex) => {
                LogCrash("Task", ex.Exception); ex.SetObserved();
            };

            base.OnStartup(e);

            var main = new MainWindow();
            main.Hide();
            var win = new ScrewDriverWindow(
                main.serialPort, main.modbusSerialMaster, 1,
                () => main.PauseBackgroundDataRefresh(),
                () => main.ResumeBackgroundDataRefresh(),
                main);
            main._screwDriverWindow = win;
            win.Show();
        }

        private static void LogCrash(string src, Exception ex)
        {
            try
            {
                string p = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "crash_log.txt");
                string block = string.Format("[{0:yyyy-MM-dd HH:mm:ss}][{1}] {2}\r\n{3}\r\n---\r\n",
                    DateTime.Now, src, ex == null ? "unknown" : ex.ToString(),
                    ex == null || ex.StackTrace == null ? "" : ex.StackTrace);
                var lines = System.IO.File.Exists(p) ? System.IO.File.ReadAllLines(p).ToList() : new System.Collections.Generic.List<string>();
                lines.Add(block);
                while (lines.Count > 400) lines.RemoveAt(0);
                System.IO.File.WriteAllLines(p, lines);
            }
            catch { }
        }

        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main() {
            ServoTool.App app = new ServoTool.App();
            app.Run();
        }
    }
}

#pragma warning restore 1591
