/*
 * Session state shared by every page: whether the user has logged in, and the folders the program
 * reads and writes. The data files shipped with the program (configuration, fault and parameter
 * description workbooks, standard parameter file) sit in MonitorData beside the exe; new projects
 * go under Project beside the exe. ProjectPath is the open project's folder; NewProject sets it.
 */
using System;

namespace GaldeVik.GeneralService
{
    public static class GlobalPara
    {
        public static bool HasLogin = false;

        public static readonly string DefaultPrjPath = AppDomain.CurrentDomain.BaseDirectory + "Project";

        public static readonly string MonitorDataPath = AppDomain.CurrentDomain.BaseDirectory + "MonitorData";

        public static readonly string StdParaPath = MonitorDataPath + "\\StdPara.csv";

        /// <summary>
        /// Starts at the default project folder until a project is created or opened.
        /// </summary>
        public static string ProjectPath = DefaultPrjPath;

        /// <summary>
        /// The open project's sample folder, which NewProject creates with the project.
        /// </summary>
        public static string SamplePath
        {
            get { return ProjectPath + "\\SampleFiles"; }
        }
    }
}
