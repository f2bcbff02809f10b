/*
 * Third wizard page: the user chooses whether project parameters come from the connected drive or
 * from a CSV file. The choice and the chosen file path are stored in the ProjectConfig that the
 * wizard sets as this page's DataContext. Page_Loaded restores the radio buttons from the stored
 * source, the Checked handlers write the choice back, and the browse button stores the picked
 * path. HasFinished is the wizard's check before this page can be accepted. The three converters
 * turn a ParaSource value into a bool for binding a radio button's IsChecked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using GaldeVik.GeneralService;
using System.Resources;
using GaldeVik.Properties;
using Binding = System.Windows.Data.Binding;
using ModalDialogHandler = GaldeVik.ServoControls.ModalDialogHandler;
using EDialogTheme = GaldeVik.ServoControls.EDialogTheme;
namespace GaldeVik.ProjectForms
{
    /// <summary>
    /// FileSourcePage.xaml 的交互逻辑
    /// </summary>
    public partial class FileSourcePage : Page, NewPrjInterface
    {
        /// <summary>
        /// Start folder for the file dialog. It is seeded with the standard-parameter file's folder
        /// and then replaced by the folder of the last file picked.
        /// </summary>
        private string prevStdParaPath;
        public FileSourcePage()
        {
            InitializeComponent();
            // Read once per page instance, so later changes to GlobalPara.StdParaPath do not reach
            // this page.
            prevStdParaPath = System.IO.Path.GetDirectoryName(GlobalPara.StdParaPath);
        }


        /// <summary>
        /// Blocks the wizard only when the File option is checked and the text box is empty or
        /// names no existing file. The Servo option always passes. The check reads the text box,
        /// not the path held in ProjectConfig.
        /// </summary>
        public bool HasFinished()
        {
            if (TheFileRBTN.IsChecked == true && (paraPathTxt.Text == "" || !System.IO.File.Exists(paraPathTxt.Text)))
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information,
                                                           ResourceString.ParameterFileDoesNotExist,
                                                           EDialogTheme.ERROR, ResourceString.OKButtonText);
                return false;
            }
            return true;
        }

        private void ScanPathBTN_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.InitialDirectory = prevStdParaPath;
            openFileDialog.Filter = "CSV File|*.csv";

            // Only an OK result updates the text box, the next start folder and the config.
            // Cancelling leaves all three unchanged.
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                paraPathTxt.Text = openFileDialog.FileName;
                prevStdParaPath = System.IO.Path.GetDirectoryName(openFileDialog.FileName);
                // DataContext must be the wizard's ProjectConfig here, because the as-cast yields
                // null for any other type.
                ProjectConfig source = DataContext as ProjectConfig;
                source.SetParaFilePath(openFileDialog.FileName);
            }
        }

        /// <summary>
        /// Syncs the radio buttons to the stored source each time the page is shown. When a button
        /// was not already checked, setting IsChecked raises its Checked handler, which writes a
        /// source back. Both file sources map to the File button, so a stored fromStandardFile
        /// becomes fromTheFile on first load.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ProjectConfig prjCfg = (ProjectConfig)this.DataContext;
            switch (prjCfg.GetParaSource())
            {
                case ParaSource.fromServo:
                    ServoRBTN.IsChecked = true;
                    break;
                case ParaSource.fromStandardFile:
                case ParaSource.fromTheFile:
                    TheFileRBTN.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// Each handler writes its source into the shared ProjectConfig.
        /// NewProject.CreateNewProject later reads that source to choose between reading the drive
        /// and reading a file.
        /// </summary>
        private void ServoRBTN_Checked(object sender, RoutedEventArgs e)
        {
            ProjectConfig prjCfg = (ProjectConfig)this.DataContext;
            prjCfg.SetParaSource(ParaSource.fromServo);
        }

        /// <summary>
        /// fromStandardFile is handled by CreateNewProject the same way as fromTheFile: both read
        /// the path from GetParaFilePath.
        /// </summary>
        private void StandardRBTN_Checked(object sender, RoutedEventArgs e)
        {
            ProjectConfig prjCfg = (ProjectConfig)this.DataContext;
            prjCfg.SetParaSource(ParaSource.fromStandardFile);
        }

        private void TheFileRBTN_Checked(object sender, RoutedEventArgs e)
        {
            ProjectConfig prjCfg = (ProjectConfig)this.DataContext;
            prjCfg.SetParaSource(ParaSource.fromTheFile);
        }
    }

    /// <summary>
    /// Convert returns true only when the bound value equals fromServo; for example, fromTheFile
    /// gives false. ConvertBack ignores its input and always returns fromServo.
    /// </summary>
    public class SourceServoConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var enumValue = (ParaSource)value;
            return enumValue == ParaSource.fromServo;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ParaSource.fromServo;
        }
    }
    /// <summary>
    /// Same pattern as SourceServoConverter, for fromStandardFile.
    /// </summary>
    public class SourceStdFileConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var enumValue = (ParaSource)value;
            return enumValue == ParaSource.fromStandardFile;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            return ParaSource.fromStandardFile;
        }
    }
    /// <summary>
    /// Same pattern as SourceServoConverter, for fromTheFile.
    /// </summary>
    public class SourceTheFileConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var enumValue = (ParaSource)value;
            return enumValue == ParaSource.fromTheFile;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ParaSource.fromTheFile;
        }
    }
}
