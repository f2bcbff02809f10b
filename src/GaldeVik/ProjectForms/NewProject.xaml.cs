/*
 * Runs the three-step new-project wizard. It builds the name, port and parameter-source pages,
 * gives them one shared ProjectConfig as DataContext, and moves between them in a Frame when
 * Previous or Next is pressed. A page is only left forward after its NewPrjInterface.HasFinished
 * passes, and the port page may open the serial link first. On the last page the Next button
 * becomes Finish, which creates the project folders, fills them from the drive or a CSV file, and
 * saves the user configuration. Closing without a true DialogResult stops any open link and passes
 * the project folder to DeleteFile.
 */
using Microsoft.Win32;
using GaldeVik.GeneralService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.IO;
using System.ComponentModel;
using GaldeVik.Communication;
using ModalDialogHandler = GaldeVik.ServoControls.ModalDialogHandler;
using EDialogTheme = GaldeVik.ServoControls.EDialogTheme;
using GaldeVik.Properties;
using Binding = System.Windows.Data.Binding;
using GaldeVik.ProtocolUpLayer.Protocol.ParaCtrl;
using System.Drawing.Imaging;
using Newtonsoft.Json;

namespace GaldeVik.ProjectForms
{
    /// <summary>
    /// NewProject.xaml 的交互逻辑
    /// </summary>
    public partial class NewProject : Window
    {
        /// <summary>
        /// Index of PortSetPage in pageList. Moving back onto this page closes an open link.
        /// </summary>
        private const int PortSetIndex = 1;

        /// <summary>
        /// Pages in step order. The same index selects the side marker in listStep, so the marker
        /// follows the page.
        /// </summary>
        List<Page> pageList = new List<Page>();
        /// <summary>
        /// The page currently shown, seen through NewPrjInterface. SetPages keeps it in step with
        /// curIndex.
        /// </summary>
        NewPrjInterface curPage;    //当前可演化的页面
        int curIndex = 0;

        /// <summary>
        /// A single instance shared by every page as DataContext. The pages write into it, and
        /// CreateNewProject reads from it.
        /// </summary>
        public ProjectConfig prjCfg = new ProjectConfig();

        /// <summary>
        /// While this is false, DeleteFile returns true and deletes nothing.
        /// </summary>
        bool hasCreateNewDir = false;

        ProjectNamePage prjnamepage = new ProjectNamePage();
        public NewProject()
        {
            InitializeComponent();
            // 判断图标
            string logString = "";
            // Reads Config.ser from the application folder and decrypts it with FileEncipher into
            // JSON text. If the file is missing, the StreamReader throws and the constructor
            // fails.
            using (StreamReader sr = new StreamReader(AppDomain.CurrentDomain.BaseDirectory + "/Config.ser"))
            {
                string configser = sr.ReadToEnd();
                logString = FileEncipher.DecryptStringFromBytes_Aes(configser);
            }
            List<JsonInfo> jsonList = new List<JsonInfo>();
            // Expects a JSON array of JsonInfo. A null result skips icon setup. Every entry titled
            // Servo sets the window icon from its base64 image, so with duplicate entries the last
            // one wins.
            jsonList = JsonConvert.DeserializeObject<List<JsonInfo>>(logString);

            if(jsonList != null)
            {
                foreach (JsonInfo item in jsonList)
                {
                    if (item.Title == "Servo")
                    {
                        byte[] imageBytes = Convert.FromBase64String(item.LogoImageBase64);
                        using (MemoryStream ms = new MemoryStream(imageBytes))
                        {
                            using (System.Drawing.Image image = System.Drawing.Image.FromStream(ms))
                            {
                                this.Icon = ImageTool.ConvertImageToBitmapImage(image);
                            }
                        }
                    }
                }
            }


            // The order of these calls defines the steps: 0 is the name page, 1 is the port page
            // (PortSetIndex), 2 is the parameter-source page. PortSetPage receives this window so
            // it can relabel NextBTN.
            Page curPage;

            curPage = prjnamepage;
            curPage.DataContext = prjCfg;
            pageList.Add(curPage);

            curPage = new PortSetPage(this);
            curPage.DataContext = prjCfg;
            pageList.Add(curPage);

            curPage = new FileSourcePage();
            curPage.DataContext = prjCfg;
            pageList.Add(curPage);

            // Starts on the first page. listStep must be filled before updateSideProgress runs,
            // because it indexes listStep by curIndex.
            this.curPage = (NewPrjInterface)pageList[0];
            prjFrame.Navigate(pageList[0]);
            listStep.Add(SideStep1);
            listStep.Add(SideStep2);
            listStep.Add(SideStep3);
            updateSideProgress();

        }

        /// <summary>
        /// Previous starts disabled because nothing lies behind the first page. This also creates
        /// the default project folder if needed, since ProjectConfig builds its default path and
        /// name from it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            PreviousBTN.IsEnabled = false;
            if (!Directory.Exists(GaldeVik.GeneralService.GlobalPara.DefaultPrjPath))
            {
                Directory.CreateDirectory(GaldeVik.GeneralService.GlobalPara.DefaultPrjPath);
            }
        }
        /// <summary>
        /// Moves one page forward or back. It returns whether another page lies beyond the new one
        /// in the same direction, which callers use to enable Previous or to turn Next into Finish.
        /// Example with three pages: going forward from index 1 shows index 2, then probes index 3,
        /// which is out of range, so it returns false. A move whose target is out of range changes
        /// nothing and returns false.
        /// </summary>
        private bool SetPages(bool isNext,bool isOnline)
        {
            int direction = isNext ? 1 : -1;
            int nextIndex = curIndex + direction;
            
                   
                if (nextIndex >= 0 && nextIndex < pageList.Count)
                    {
                    // Coming back onto the port page closes any link opened when it was left in
                    // online mode. Any other target resets Next to its plain label, since
                    // PortSetPage may have set a Connect label.
                    if (nextIndex == PortSetIndex)
                    {
                        if(!isNext && App.CommLayer.IsConnect)
                        { 
                            App.CommLayer.StopComm();//断开连接
                        }
                    }
                    else
                    {
                        NextBTN.Content = this.FindResource("NextBtn");
                    }
                    curPage = (NewPrjInterface)pageList[nextIndex];
                    prjFrame.Navigate(pageList[nextIndex]);
                    curIndex = nextIndex;

                    // Probes one more step in the same direction to tell the caller whether the
                    // end has been reached.
                    nextIndex += direction;
                    if (nextIndex >= 0 && nextIndex < pageList.Count)
                        return true;
                }
            return false;
        }
        private bool IsLastPage()
        {
            if (curIndex == pageList.Count - 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Going back always leaves Finish mode, so the button is reset to Next. Previous stays
        /// enabled only while a page remains before the new one; for example, moving from index 1
        /// to 0 disables it.
        /// </summary>
        private void PreviousBTN_Click(object sender, RoutedEventArgs e)
        {
            if (SetPages(false,true))
            {
                PreviousBTN.IsEnabled = true;
            }
            else
            {
                PreviousBTN.IsEnabled = false;
            }
            BTNFinishToNext();
            updateSideProgress();
        }

        /// <summary>
        /// isNext holds the Next/Finish mode set by BTNNextToFinish and BTNFinishToNext. In Next
        /// mode, the name page's path flag is checked before advancing; in Finish mode, the project
        /// is created. The side marker is refreshed afterwards unless the path check returns early.
        /// </summary>
        private void Next_Finish_BTN_Click(object sender, RoutedEventArgs e)
        {
            if (isNext)
            {
                if (prjnamepage.NotExistPathFlag)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information,
                                                                ResourceString.PleaseCkeckPathName,
                                                                EDialogTheme.ERROR, ResourceString.OKButtonText);
                    return;
                }
                NextBTN_Click(sender, e);
            }
            else
            {
                FinishBTN_Click(sender, e);
            }
            updateSideProgress();
        }
        /// <summary>
        /// In online mode on the port page, the link must open before the page can be left, and a
        /// failed link shows the connection error here. After that, only a page whose HasFinished
        /// passes is left. Reaching the last page turns Next into Finish, and Previous is enabled
        /// after any forward step.
        /// </summary>
        private void NextBTN_Click(object sender, RoutedEventArgs e)
        {
            if (curPage is PortSetPage && prjCfg.IsOnline)
            {
                PortSetPage portsetpage = curPage as PortSetPage;
                if (!portsetpage.ConnectToServo())
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information,
                                                                ResourceString.PleaseCkeckConnection,
                                                                EDialogTheme.ERROR, ResourceString.OKButtonText);
                    return;
                }
                
            }
            if (curPage.HasFinished())  //检查是否有选中/路径非法
            {
                if (SetPages(true, false))
                {
                    NextBTN.IsEnabled = true;
                    BTNFinishToNext();
                }
                else
                {
                    BTNNextToFinish();
                }
                PreviousBTN.IsEnabled = true;
            }
        }
        /// <summary>
        /// Folders come first, because the saves below write into Parameter and ConfigureFiles. For
        /// the drive source, it reads configuration and parameters over the open link, writes
        /// PrjPara.csv, and writes Configuration.xml only when the CSV save succeeded. For the file
        /// sources, it loads the chosen CSV into paraCtrl, writes it out as PrjPara.csv, and writes
        /// version info into Configuration.xml. The global project path and user configuration are
        /// saved last.
        /// </summary>
        private bool CreateNewProject()
        {
            // Fails when the project folder already exists or cannot be created. CreatePrjDir
            // shows an error only in the second case.
            if (!prjCfg.CreatePrjDir())  //创建文件夹
            {
                return false;
            }
            hasCreateNewDir = true;

            string prjPath = prjCfg.GetPrjPath();
            
            //参数地址---para

            if (prjCfg.GetParaSource() == ParaSource.fromServo)
            {
                if (App.CommLayer.IsConnect)
                {
                    App.ProtocolUpLayerMan1.ReadConfigAndPara();
                    bool result = App.ProtocolUpLayerMan1.paraCtrl.SaveParaToFile(prjPath + "\\Parameter\\PrjPara.csv");
                    // 保存配置文件
                    if(result)
                    {
                        ConfigurationProcess.SaveXmlFile(prjPath + "\\ConfigureFiles\\Configuration.xml",
                           App.ProtocolUpLayerMan1.channelCtrl.channelComCtrl.chInfoList,
                           App.ProtocolUpLayerMan1.selfLearnCtrl.slInfoList
                            );
                    }
                    // ConfigError is only considered after the parameter save succeeded.
                    if(result && App.ProtocolUpLayerMan1.ConfigError)
                    {
                        return false;
                    }
                }
                else
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information,
                                                           ResourceString.PleaseMakeSureServoConnected,
                                                           EDialogTheme.ERROR, ResourceString.OKButtonText);
                    return false;
                }
            }
            else  //标准 or 源文件
            {
                // A failed read shows an error, logs a warning and fails the step, leaving no
                // PrjPara.csv in the new folders.
                if (!App.ProtocolUpLayerMan1.paraCtrl.ReadParaFromFile(prjCfg.GetParaFilePath()))
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Error,
                                                           ResourceString.FailedToReadPara,
                                                           EDialogTheme.ERROR, ResourceString.OKButtonText);
                    Log4NetWrapper.Instance.LogWarn("NewProject", "CreateNewProject", "读取参数文件失败！");
                    return false;
                }
                App.ProtocolUpLayerMan1.paraCtrl.SaveParaToFile(prjPath + "\\Parameter\\PrjPara.csv");
                //保存伺服器版本信息
                ConfigurationProcess.SaveVersionInfoFile(prjPath + "\\ConfigureFiles\\Configuration.xml");

            }           

            // Slashes are stripped only from the stored project name, for example a/b becomes ab.
            // CurrentProject then refers to this same ProjectConfig object before the
            // configuration is saved under the project path.
            GlobalPara.ProjectPath = prjCfg.GetPrjPath();
            string tempName = RefreshName(prjCfg.PrjName);
            prjCfg.PrjName = tempName;
            UserConfiguration.ConfigDataInstance.CurrentProject = prjCfg;
            UserConfiguration.SaveAs(GlobalPara.ProjectPath);
           
            return true;



        }

        /// <summary>
        /// Name过滤特殊字符
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private string RefreshName(string name)
        {
            // Removes only forward and back slashes and keeps every other character in order. An
            // empty name returns empty, and a null name throws on Length.
            string newName = "";
            string strPath = name;
            for (int i = 0; i < strPath.Length; i++)
            {
                char ch = strPath[i];
                if (ch != '/' && ch != '\\')
                {
                    newName += ch.ToString();
                }
            }
            return newName;
        }

        private void FinishBTN_Click(object sender, RoutedEventArgs e)
        {          
             // Short-circuit evaluation means CreateNewProject runs only after HasFinished passes.
             // Setting DialogResult to true before Close makes Window_Closing skip its cleanup.
             // A failed Finish removes the folders it made, so a retry can make them again.
             if (curPage.HasFinished()&& CreateNewProject())
             {
                DialogResult = true;                
                Close();
            }
            else
            {
                DeleteFile(prjCfg.GetPrjPath());
                hasCreateNewDir = false;
            }            
        }
        
        /// <summary>
        /// 删除文件夹及其内容
        /// </summary>
        /// <param name="file">文件夹的绝对路径</param> 
        private bool DeleteFile(string file)
        {
            // Without hasCreateNewDir set, it returns true and touches nothing on disk.
            if (!hasCreateNewDir)
            {
                return true;
            }
            DirectoryInfo dir = new DirectoryInfo(file);
            dir.Attributes = FileAttributes.Normal & FileAttributes.Directory;
            File.SetAttributes(file, FileAttributes.Normal);
            //去除文件夹和子文件的只读属性
            //去除文件夹的只读属性

            if (Directory.Exists(file))//如果文件夹存在
            {
                // Deletes depth-first: files are deleted directly, subfolders by calling this
                // method again, and each folder is removed once it is empty. Returns false when
                // the path is not an existing directory.
                foreach (string d in Directory.GetFileSystemEntries(file))
                {
                    if (File.Exists(d))
                        File.Delete(d);//直接删除其中的文件
                    else
                        DeleteFile(d);//递归删除子文件夹
                }
                Directory.Delete(file);//删除已空文件夹
                return true;
            }
            else
                return false;

        }
        /// <summary>
        /// Any close that is not a successful Finish, including Cancel, stops an open link and
        /// passes the project folder to DeleteFile.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (DialogResult != true)
            {
                if (App.CommLayer.IsConnect)
                {
                    App.CommLayer.StopComm();
                }
                DeleteFile(prjCfg.GetPrjPath());
            }
        }
        #region 动态进度条
        /// <summary>
        /// Side step markers in page order. updateSideProgress highlights listStep[curIndex].
        /// </summary>
        List<Border> listStep = new List<Border>();
        /// <summary>
        /// True while the button means Next, false once it means Finish. Next_Finish_BTN_Click
        /// branches on this value.
        /// </summary>
        bool isNext = true;
        private void BTNNextToFinish()
        {
            NextBTN.Content = this.FindResource("Finish");
            isNext = false;
        }
        private void BTNFinishToNext()
        {
            NextBTN.Content = this.FindResource("NextBtn");
            isNext = true;
        }
        /// <summary>
        /// Paints every marker with the window brush, then the current one with the scrollbar
        /// brush. listStep must hold at least curIndex + 1 entries.
        /// </summary>
        private void updateSideProgress()
        {           
            foreach (var item in listStep)
            {
                item.Background = (System.Windows.Media.Brush)this.FindResource(System.Windows.SystemColors.WindowBrushKey);
            }
            listStep[curIndex].Background = (System.Windows.Media.Brush)this.FindResource(System.Windows.SystemColors.ScrollBarBrushKey);
        }
        #endregion
    }

    /// <summary>
    /// Holds the wizard's choices: project name and folder, online flag, parameter source,
    /// parameter file path and connection data. A new instance starts offline, with the
    /// standard-file source and a COM connection.
    /// </summary>
    public class ProjectConfig
    {
        private string prjName;
        public string PrjName   //主窗口pc
        {
            get => prjName;
            set
            {
                prjName = value;
                Notify("PrjName");
            }
        }
        private string prjPath;
        private string prjPathFather;
        private bool isOnline;
        public bool IsOnline
        {
            get { return isOnline; }
            set
            {
                isOnline = value;
                Notify("IsOnline");
            }
        }
        private ParaSource paSource;
        private string paraFilePath;
        private ConnData connCfg;
        public ConnData ConnCfg
        {
            get => connCfg;
            set
            {
                connCfg = value;
                Notify("ConnCfg");
            }
        }
        public void SetPrjPath(string path)
        {           
            prjPath = path;
        }
        public string GetPrjPath()
        {
            string path = prjPath;
            return prjPath;
        }
        public string GetPrjPath1()
        {
            return GlobalPara.ProjectPath;
        }

        /// <summary>
        /// Parent folder of prjPath, cut at the last backslash; for example, a\b\c gives a\b. With
        /// no backslash, it returns the value cached by an earlier call, which is null at first.
        /// </summary>
        public string GetPrjPathFather
        {
            get
            {
                int index = prjPath.LastIndexOf('\\');
                if (index > -1) prjPathFather = prjPath.Substring(0, index);
                return prjPathFather;
            }
        }
        public void SetParaSource(ParaSource src)
        {
            paSource = src;
        }
        public ParaSource GetParaSource()
        {
            return paSource;
        }
        public void SetParaFilePath(string path)
        {
            paraFilePath = path;
        }
        /// <summary>
        /// Every read also copies the path into MainWindow.GlobalVariables.firstFileName.
        /// </summary>
        public string GetParaFilePath()
        {
            MainWindow.GlobalVariables.firstFileName = paraFilePath;
            return paraFilePath;
        }
        /// <summary>
        /// Succeeds only for a folder that did not exist before, so an existing folder is never
        /// reused. It then adds the Parameter, Parameter\export, SampleFiles and ConfigureFiles
        /// subfolders that the save steps write into.
        /// </summary>
        public bool CreatePrjDir()
        {
            string prjPath = this.prjPath;
            if (!Directory.Exists(prjPath))
            {
                DirectoryInfo info = Directory.CreateDirectory(prjPath);
                if (!info.Exists)
                {
                    //异常捕获：文件夹无法创建
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Error,
                                                                ResourceString.FailedToCreateNewProjectFolder,
                                                                EDialogTheme.ERROR, ResourceString.OKButtonText);
                    Log4NetWrapper.Instance.LogWarn("NewProject", "CreateNewProject", "新建工程文件夹失败！");
                    return false;
                }
            }

            else return false;

            Directory.CreateDirectory(prjPath + "\\Parameter");
            Directory.CreateDirectory(prjPath + "\\Parameter"+ "\\export");
            Directory.CreateDirectory(prjPath + "\\SampleFiles");
            Directory.CreateDirectory(prjPath + "\\ConfigureFiles");
            return true;
        }

        /// <summary>
        /// Static, so the counter carries across wizard instances within one run, and each new
        /// config continues from the last value used.
        /// </summary>
        private static int newPrjCnt = 1;
        public ProjectConfig()
        {
            connCfg = new COMConnData();
            ResetCfg();

        }

        /// <summary>
        /// Picks the first newprojectN whose folder under the default path is free. For example,
        /// with newproject1 and newproject2 present, it yields newproject3. The other defaults are
        /// offline mode, the standard-file source and the standard parameter path.
        /// </summary>
        private void ResetCfg()
        {
            prjName = "newproject";
            prjPath = GlobalPara.DefaultPrjPath;
            //文件夹重命名
            while (Directory.Exists(prjPath + "\\" + prjName + newPrjCnt))
            {
                newPrjCnt++;
            }
            prjName = prjName + newPrjCnt;

            isOnline = false;
            paSource = ParaSource.fromStandardFile;
            paraFilePath = GlobalPara.StdParaPath;

        }
        private void Notify(string para)
        {
        }




    }
}
