/*
 * Saves and loads a parameter list as a CSV file written by CSVFileHelper.SaveCSVEncrpt, with a
 * companion XML file of the same name that holds each enumerated parameter's option labels.
 * Loading reads the CSV, then uses the XML labels to turn raw stored numbers into display text,
 * and refills the caller's list in place before refiling every parameter into its GroupDef
 * category. A separate export path writes only index, name and value, and can read such a file
 * back and copy values onto the list by position. Parameter descriptions come from a workbook
 * chosen by the software language.
 */
using GaldeVik.GeneralService;
using static GaldeVik.GeneralService.ConfigurationProcess;
using static GaldeVik.MainWindow;
using GaldeVik.ServoControls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GaldeVik.Protocol.ParaCtrl
{
    public class ParaFileCtrl
    {
        /// <summary>
        /// The caller's list object, not a copy; ReadParaFromFile clears and refills it, so every
        /// holder of that list sees the loaded parameters.
        /// </summary>
        List<ParaDef> internParaList;
        /// <summary>
        /// Kept across parameters and across calls: set while the 0x1001 parameter is processed and
        /// used to pick the label set for every later parameter with subCommentMode above 1, so
        /// that parameter must come earlier in the file.
        /// </summary>
        private ushort tmp_MotorTypeIndex;
        /// <summary>
        /// Filled by ReadExportParaFromFile and consumed by TransferExportParaToParactrl, which
        /// must be called after it.
        /// </summary>
        private List<ExportParaDef> exportParaList = new List<ExportParaDef>();

        public ParaFileCtrl(ParaControl paraCtrl,List<ParaDef> list)
        {
            this.internParaList = list;
        }
        /// <summary>
        /// 保存参数
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="varsion"></param>
        /// <returns></returns>
        public bool SaveParaToFile(string filePath, string varsion)
        {
            // The CSV is written first; false is returned at once if that fails, and no companion
            // file is written.
            if (CSVFileHelper.SaveCSVEncrpt<ParaDef>(varsion, internParaList, filePath))
            {
                List<ParaXmlDef> paraDesList = new List<ParaXmlDef>();

                foreach (ParaDef item in internParaList)
                {
                    try
                    {
                        // Sets GlobalVariables.lanflag from this parameter's label: only an exact
                        // match of the first label gives 0, of the second gives 1, and any other
                        // text, including different spacing, gives 2.
                        if (item.ParaIndex.ParaIndexStr == "P00.04")
                        {
                            if (item.ParaValue.Equals("0:  中文"))
                            {
                                GlobalVariables.lanflag = 0;
                            }
                            else if (item.ParaValue.Equals("1:  英文"))
                            {
                                GlobalVariables.lanflag = 1;

                            }
                            else
                            {
                                GlobalVariables.lanflag = 2;
                            }
                        }
                        // Only parameters with option labels go into the companion file; a failure
                        // on one parameter is logged and that parameter is left out while the rest
                        // are still written.
                        if (item.subCommentMode > 0)
                        {
                            ParaXmlDef xmlDef = new ParaXmlDef();
                            xmlDef.ind = item.ParaIndex.paraInd;

                            xmlDef.SubItems = new List<List<string>>();
                            // Each dictionary becomes a list through ParaDef.DictionaryToList;
                            // null results are dropped, so the XML can hold fewer label sets than
                            // the parameter.
                            foreach (Dictionary<int, string> d in item.SubItemsDic)
                            {
                                List<string> list = ParaDef.DictionaryToList(d);
                                if (list != null)
                                {
                                    xmlDef.SubItems.Add(list);
                                }
                            }
                            paraDesList.Add(xmlDef);
                        }
                    }
                    catch (Exception e)
                    {
                        Log4NetWrapper.Instance.LogWarn("ConfigurationProcess", "SaveXmlFile()", e.Message);
                    }
                }

                // At this point the CSV already exists; a path without the .csv ending only
                // returns false and leaves it without a companion file.
                if (!filePath.EndsWith(".csv"))
                {
                    return false;
                }

                // Replaces the four-character extension, so "set1.csv" pairs with "set1.xml";
                // ReadParaFromFile derives the same name.
                string desFileName = filePath.Substring(0, filePath.Length - 4) + (".xml");
                try
                {
                    XmlHelper.XmlSerializeToFile(paraDesList, desFileName, Encoding.UTF8);
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// 将参数保存到record 文件夹与配置文件信息一致
        /// </summary>
        /// <returns></returns>
        public bool SaveExportParaToFile(string filePath,string varsion)
        {
            // This local list hides the field of the same name, so saving an export never changes
            // what TransferExportParaToParactrl will copy.
            List<ExportParaDef>exportParaList = new List<ExportParaDef>();
            for (int i = 0; i < internParaList.Count; i++)
            {
                exportParaList.Add(new ExportParaDef
                {
                    ParameterIndex = internParaList[i].ParaIndex.ParaIndexStr,
                    ParameterName = internParaList[i].ParaName,
                    ParameterValue = internParaList[i].ParaValue
                });
            }
            if (CSVFileHelper.SaveCSVEncrpt<ExportParaDef>(varsion, exportParaList, filePath))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool ReadExportParaFromFile(string filePath, ref string version)
        {
            // A missing file leaves the previous exportParaList untouched and still returns true.
            if (System.IO.File.Exists(filePath))
            {
                exportParaList = CSVFileHelper.OpenCSVEnc<ExportParaDef>(filePath, ref version);

            }
            return true;
        }

        public bool TransferExportParaToParactrl()
        {
            // Values are copied only when both lists have the same length; a null list or a length
            // mismatch copies nothing and returns false.
            if (exportParaList != null && exportParaList.Count == internParaList.Count)
            {
                for (int i = 0; i < exportParaList.Count; i++)
                {
                    // Matching is by position: the first index that differs returns false, and
                    // values already copied for earlier rows stay changed.
                    if (internParaList[i].ParaIndex.ParaIndexStr == exportParaList[i].ParameterIndex)
                    {
                        internParaList[i].ParaValue = exportParaList[i].ParameterValue;
                    }
                    else
                    {
                        return false;
                    }
                }

            }
            else
                return false;
            return true;
        }
        /// <summary>
        /// 展示配置文件信息的
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="version"></param>
        /// <param name="motorTypIdind"></param>
        /// <returns></returns>
        public int ReadParaFromFile(string filePath, ref string version, ref ushort motorTypIdind)
        {
            // Result codes: 0 loaded, 1 CSV gave no list, 2 no companion file, 3 companion file
            // empty, 5 CSV missing, 7 exception while reading or attaching labels; on any nonzero
            // code the caller's list and the categories are left as they were.
            List<ParaDef> paraLists = null;
            if (File.Exists(filePath))
            {
                try
                {
                    paraLists = CSVFileHelper.OpenCSVEnc<ParaDef>(filePath, ref version);
                }
                catch (Exception e)
                {
                    Log4NetWrapper.Instance.LogError("ParaFileCtrl", "ReadParaFromFile", e.Message);
                    return 7;
                }
                if (paraLists == null)
                {
                    return 1;
                }

                string desFileName = "";
                string json = "";
                string dirName = Path.GetDirectoryName(filePath);
                // Same naming rule as SaveParaToFile: the last four characters are swapped for
                // ".xml".
                json = filePath.Substring(0, filePath.Length - 4) + ".xml";
                try
                {
                    if (File.Exists(json))
                    {
                        desFileName = json;
                    }
                }
                catch (Exception e)
                {
                    Log4NetWrapper.Instance.LogError("ParaFileCtrl", "ReadParaFromFile", e.Message);
                }

                //获取需要替换的枚举参数条目
                bool fExiteDes = File.Exists(desFileName);

                // Without the label file nothing is loaded, even for a parameter set that has no
                // enumerated parameters.
                if (!fExiteDes)
                {
                    return 2;
                }
                List<ParaXmlDef> paraDesList = XmlHelper.XmlDeserializeFromFile<List<ParaXmlDef>>(desFileName, Encoding.UTF8);

                if (paraDesList == null || paraDesList.Count == 0)
                {
                    return 3;
                }

                // For each parameter with labels, the first XML entry with the same paraInd
                // replaces its label sets, and the raw integer from the CSV is then turned into
                // display text.
                for (int i = 0; i < paraLists.Count; i++)
                {
                    if (paraLists[i].subCommentMode > 0)//设置描述
                    {
                        for (int ii = 0; ii < paraDesList.Count; ii++)
                        {
                            if (paraLists[i].ParaIndex.paraInd == paraDesList[ii].ind)
                            {

                                paraLists[i].SubItemsDic = new List<Dictionary<int, string>>();
                                foreach (List<string> s in paraDesList[ii].SubItems)
                                {
                                    Dictionary<int, string> d = ParaDef.ListToDictionary(s);
                                    if (d != null)
                                    {
                                        // For this parameter each label set is cut to its first
                                        // entry in the dictionary's enumeration order.
                                        if (paraLists[i].ParaIndex.ParaIndexStr.Equals("P10.01"))
                                        {
                                            Dictionary<int, string> ds2 = new Dictionary<int, string>();
                                            foreach (int InParaInd in d.Keys)
                                            {
                                                ds2[InParaInd] = d[InParaInd];
                                                break;
                                            }
                                            paraLists[i].SubItemsDic.Add(ds2);
                                        }
                                        else
                                        {
                                            try
                                            {
                                                paraLists[i].SubItemsDic.Add(d);

                                            }
                                            catch (Exception)
                                            {
                                                return 7;
                                            }
                                        }
                                    }
                                    }
                                // The raw number decides the text: mode 1 looks it up in label set
                                // 0, a higher mode looks it up in the set at tmp_MotorTypeIndex,
                                // and when neither lookup finds the key the number is formatted as
                                // a decimal.
                                int value = paraLists[i].GetParaIntValue();
                                if (paraLists[i].subCommentMode == 1 && paraLists[i].SubItemsDic != null
                                    && paraLists[i].SubItemsDic.Count > 0  && paraLists[i].SubItemsDic[0].ContainsKey(value))
                                {
                                    paraLists[i].ParaValue = paraLists[i].SubItemsDic[0][value];
                                    // Remembers the chosen index so later parameters with mode
                                    // above 1 read their labels from the matching set.
                                    if (paraLists[i].ParaIndex.paraInd == 0x1001)      //解决问题MTD#8565
                                    {
                                        tmp_MotorTypeIndex = (ushort)value;
                                    }
                                }

                                else if (paraLists[i].subCommentMode > 1 && paraLists[i].SubItemsDic != null
                                    && paraLists[i].SubItemsDic.Count > tmp_MotorTypeIndex&&tmp_MotorTypeIndex >= 0
                                    && paraLists[i].SubItemsDic[tmp_MotorTypeIndex].ContainsKey(value))
                                {
                                    // A negative key found in the set is shown as "0" instead of
                                    // its label.
                                    if (value >= 0)
                                    {
                                        paraLists[i].ParaValue = paraLists[i].SubItemsDic[tmp_MotorTypeIndex][value];
                                    }
                                    else if (value < 0)
                                    {
                                        paraLists[i].ParaValue = "0";
                                    }
                                }
                                else
                                {
                                    // The integer is scaled by DotDividedBits decimal places: with
                                    // 2 places, 1234 becomes 12.34 and is printed as "12.34".
                                    string formatstr = "F" + paraLists[i].DotDividedBits.ToString();
                                    double d = System.Math.Pow(10, (double)paraLists[i].DotDividedBits);
                                    paraLists[i].ParaValue = ((double)value / d).ToString(formatstr);
                                }
                                // Stops at the first matching XML entry, so a duplicate ind later
                                // in the file is ignored.
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                return 5;
            }
            // Reached only after a successful read, so the caller's list is replaced only when the
            // whole file has loaded; the categories are emptied here for the same reason.
            GroupDef.ResetSubParaList();
            internParaList.Clear();

            for (int i = 0; i < paraLists.Count; i++)
            {
                ParaDef para = paraLists[i];
                internParaList.Add(para);
                // Refiles each loaded parameter into the categories emptied above and sets its
                // category text.
                GroupDef.AddParaToList(ref para);
                // motorTypIdind is written only when this parameter has a non-empty first label
                // set; otherwise the caller's value is left unchanged.
                if (para.ParaIndex.paraInd == 0x1001)
                {
                    if (para.SubItemsDic != null && para.SubItemsDic.Count > 0
                        && para.SubItemsDic[0] != null && para.SubItemsDic[0].Count > 0)
                    {
                        int cind = para.GetParaIntValue();
                        // A result of -1 is mapped to index 0 so it fits the unsigned output.
                        if (cind == -1) cind = 0;
                        motorTypIdind = (ushort)cind;
                    }
                }
            }
            return 0;
        }


        public List<ParameterDiscription> ReadParaDiscriptionFromFile()
        {
            // Picks the English workbook only when the language setting is exactly "en-US"; every
            // other language uses the default file.
            string xlsFilePath = GlobalPara.MonitorDataPath + "\\ParameterDiscription.xlsx";
            if (ConfigurationProcess.ConfigurationSoftware.Language == "en-US")
            {
                xlsFilePath = GlobalPara.MonitorDataPath + "\\ParameterDiscription.en-US.xlsx";
            }
            List<ParameterDiscription> paraDisList = new List<ParameterDiscription>();
            try
            {
                using (FileExcelHelper excelFile = new FileExcelHelper(xlsFilePath))
                {
                    // Columns are read by position: address, display name, parameter name and
                    // message from columns 0 to 3 of the named sheet.
                    System.Data.DataTable dataTable = excelFile.ExcelToDataTable("ParameterDiscriptionSheet", true);
                    foreach (System.Data.DataRow dataRow in dataTable.Rows)
                    {
                        paraDisList.Add(new ParameterDiscription
                        {
                            ParaAddress = dataRow[0].ToString(),
                            ParaDisplayName = dataRow[1].ToString(),
                            ParameterName = dataRow[2].ToString(),
                            ParameterMessage = dataRow[3].ToString()
                        });

                    }
                }
            }
            catch (Exception e)
            {
                // Errors are shown in a modal dialog rather than thrown, and the rows added before
                // the failure, often none, are still returned.
                ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Error, e.Message,
                    EDialogTheme.ERROR, Properties.ResourceString.OKButtonText, "", false, false);
            }

            return paraDisList;
        }
    }
}
