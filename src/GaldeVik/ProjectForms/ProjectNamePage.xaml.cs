/*
 * First wizard page: the project's name and the folder the project folder is made in. The name
 * box is bound to ProjectConfig.PrjName; the folder box starts at the path ProjectConfig was reset
 * to, the default project folder. NotExistPathFlag follows the folder box as it changes, and the
 * wizard reads it before it leaves this page. HasFinished checks the name and that no project
 * folder of that name exists yet, then stores folder\name as the project path.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using GaldeVik.Properties;
using ModalDialogHandler = GaldeVik.ServoControls.ModalDialogHandler;
using EDialogTheme = GaldeVik.ServoControls.EDialogTheme;

namespace GaldeVik.ProjectForms
{
    /// <summary>
    /// ProjectNamePage.xaml 的交互逻辑
    /// </summary>
    public partial class ProjectNamePage : Page, NewPrjInterface
    {
        /// <summary>
        /// True while the folder box names no existing folder.
        /// </summary>
        public bool NotExistPathFlag = false;

        public ProjectNamePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The folder is taken from ProjectConfig only on the first show; later shows keep what
        /// the user typed.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ProjectConfig prjCfg = (ProjectConfig)this.DataContext;
            if (PrjFolderTxt.Text == "")
            {
                PrjFolderTxt.Text = prjCfg.GetPrjPath();
            }
        }

        private void PrjFolderTxt_TextChanged(object sender, TextChangedEventArgs e)
        {
            NotExistPathFlag = !Directory.Exists(PrjFolderTxt.Text);
        }

        private void ScanFolderBTN_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderDialog.Description = ResourceString.SelectFolderToSave;
            folderDialog.SelectedPath = PrjFolderTxt.Text;
            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                PrjFolderTxt.Text = folderDialog.SelectedPath;
            }
        }

        /// <summary>
        /// The name must be a valid folder name, and the project folder must not exist yet, since
        /// the wizard only creates a new one. For example, folder D:\Prj and name axis1 give the
        /// project path D:\Prj\axis1.
        /// </summary>
        public bool HasFinished()
        {
            string name = PrjNameTxt.Text.Trim();
            if (name == "" || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information,
                                                            ResourceString.PleaseNotInclude,
                                                            EDialogTheme.ERROR, ResourceString.OKButtonText);
                return false;
            }

            string prjPath = PrjFolderTxt.Text.TrimEnd('\\') + "\\" + name;
            if (Directory.Exists(prjPath))
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information,
                                                            ResourceString.SelectDifferentFolder,
                                                            EDialogTheme.ERROR, ResourceString.OKButtonText);
                return false;
            }

            ProjectConfig prjCfg = (ProjectConfig)this.DataContext;
            prjCfg.PrjName = name;
            prjCfg.SetPrjPath(prjPath);
            return true;
        }
    }
}
