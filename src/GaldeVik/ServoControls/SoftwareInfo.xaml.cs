/*
 * Fills an about window. The constructor loads release notes from Readme.txt in the monitor data
 * folder, and the Set methods fill in name, version, company and website. Two click handlers open
 * the manual PDF and the version-information file in their default programs. Each file access is
 * wrapped, so a failure shows an error dialog instead of throwing.
 */
using GaldeVik.GeneralService;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace GaldeVik.ServoControls
{
    /// <summary>
    /// SoftwareInfo.xaml 的交互逻辑
    /// </summary>
    public partial class SoftwareInfo : Window
    {
        public SoftwareInfo()
        {
            InitializeComponent();

            try
            {
                // The notes are decoded as GB2312. If reading fails, the dialog reports it, the
                // notes box stays empty and the window still opens.
                Encoding ANSIEncoding = Encoding.GetEncoding("gb2312");//通用ANSI字符
                Encoding utf8 = Encoding.UTF8;
                patchNotesTextBox.Text = (System.IO.File.ReadAllText(GlobalPara.MonitorDataPath + "\\Readme.txt", ANSIEncoding));
            }
            catch (Exception ex)
            {
                ModalDialogHandler.Instance.ShowModalWindow(GaldeVik.Properties.ResourceString.Information, ex.Message, EDialogTheme.ERROR, GaldeVik.Properties.ResourceString.OKButtonText, "", false, false);
            }
        }

        public void SetSoftwareName(string name)
        {
            SoftwareNameTxt.Text = name;
        }

        /// <summary>
        /// The parts are joined as version, then " Build: ", then the build string.
        /// </summary>
        public void SetSoftwareVersion(string version, string Build)
        {
            SoftwareVersionTxt.Text = version + " Build: " + Build;
        }

        public void SetCompany(string company)
        {
            CompanyNameTxt.Text = company;
        }

        public void SetWebsite(string website)
        {
            WebsiteTxt.Text = website;
        }

        private void btnInstroduction_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Process.Start hands the path to the shell, which opens it with the program tied
                // to its extension; a missing file or no such program ends in the error dialog.
                System.Diagnostics.Process.Start(GlobalPara.MonitorDataPath + "\\N2伺服调试说明书.pdf");
            }
            catch (Exception ex)
            {
                ModalDialogHandler.Instance.ShowModalWindow(GaldeVik.Properties.ResourceString.Information, ex.Message, EDialogTheme.ERROR, GaldeVik.Properties.ResourceString.OKButtonText, "", false, false);
            }
        }

        private void btnVerInfo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(GlobalPara.MonitorDataPath + "\\版本信息.txt");
            }
            catch (Exception ex)
            {
                ModalDialogHandler.Instance.ShowModalWindow(GaldeVik.Properties.ResourceString.Information, ex.Message, EDialogTheme.ERROR, GaldeVik.Properties.ResourceString.OKButtonText, "", false, false);
            }
        }
    }
}
