/*
 * Loads the drive's fault table from a spreadsheet when constructed and passes the rows to one
 * ErrorComCtrl, which also handles the alarm packets forwarded here. ErrorControl itself keeps no
 * other state: receiving, resetting and clearing records all go straight to that one ErrorComCtrl
 * instance. Error is the record for one fault row, and two records match by code and name only.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

using System.Windows;

namespace GaldeVik.Protocol
{
    class ErrorControl
    {
        /// <summary>
        /// Created before the file is read, because the loader appends its rows to this object's
        /// allErrorInfoFromFile list.
        /// </summary>
        public ErrorCtrl.ErrorComCtrl errorComCtrl;

        /// <summary>
        /// 构造函数，从文件中读取信息
        /// </summary>
        public ErrorControl(ProtocolManager ptclMng)
        {
            errorComCtrl = new ErrorCtrl.ErrorComCtrl(ptclMng);
            // The bool result is dropped, so a failed load leaves an empty or partial fault list
            // and is reported only through the dialog the loader shows.
            ReadErrorCauseAndProcessFromFile();
        }
        /// <summary>
        /// 报警接收处理
        /// </summary>
        /// <param name="e"></param>
        public void ErrorDataReceived(object sender, SimpleEventArgs<List<byte>> e)
        {
            // Missing or empty packets stop here, so ErrorComCtrl only receives data with at least
            // one byte.
            if (e.Arg == null || e.Arg.Count == 0)
            {
                return;
            }

            errorComCtrl.ErrorDataReceived(sender, e);
        }

        /// <summary>
        /// 从本地文件中读入错误代码，错误原因，处理办法，并将数据保存
        /// </summary>
        /// <returns></returns>
        private bool ReadErrorCauseAndProcessFromFile()
        {
            // Fault.xls is used, or Fault.en-US.xls when the language is en-US; only when that
            // .xls file is absent does the name switch to the matching .xlsx, which is used
            // without a second existence check.
            string filePath = GeneralService.GlobalPara.MonitorDataPath + "\\" + "Fault.xls";

            if(GeneralService.ConfigurationProcess.ConfigurationSoftware.Language== "en-US")
            {
                filePath = GeneralService.GlobalPara.MonitorDataPath + "\\" + "Fault.en-US.xls";
            }
            
            try{
                if (File.Exists(filePath) == false)
                {
                    filePath = GeneralService.GlobalPara.MonitorDataPath + "\\" + "Fault.xlsx";

                    if (GeneralService.ConfigurationProcess.ConfigurationSoftware.Language == "en-US")
                    {
                        filePath = GeneralService.GlobalPara.MonitorDataPath + "\\" + "Fault.en-US.xlsx";
                    }
                }
                using (GeneralService.FileExcelHelper excelBook = new GeneralService.FileExcelHelper(filePath))
                {
                    // Columns 1 to 4 of the sheet named Fault become code, name, cause and
                    // handling, and column 0 is skipped; a sheet with fewer than five columns
                    // throws and ends the load.
                    DataTable sheetDT = excelBook.ExcelToDataTable("Fault", true);
                    // Rows are appended to the list without clearing it first; this loader runs
                    // only from the constructor.
                    foreach (DataRow rowData in sheetDT.Rows)
                    {
                        errorComCtrl.allErrorInfoFromFile.Add(new Error()
                        {
                            ErrorNumCode = rowData[1].ToString(),
                            ErrorName = rowData[2].ToString(),
                            ErrorCause = rowData[3].ToString(),
                            ErrorProcess = rowData[4].ToString()                            
                        });                       
                    }
                }
            }
            catch(Exception ex)
            {
                // The dialog theme depends on whether the main window is already visible: an error
                // dialog once the UI is up, an information dialog before that. Rows added before
                // the exception stay in the list.
                if(App.HMILayer!=null&&App.HMILayer.mainWindow!=null&&App.HMILayer.mainWindow.Visibility==Visibility.Visible)
                {
                    ServoControls.ModalDialogHandler.Instance.ShowModalWindow(GaldeVik.Properties.ResourceString.Error, ex.Message, ServoControls.EDialogTheme.ERROR, Properties.ResourceString.OKButtonText, "", false, false);
                }
                else
                {
                    ServoControls.ModalDialogHandler.Instance.ShowModalWindow(GaldeVik.Properties.ResourceString.Information, ex.Message, ServoControls.EDialogTheme.INFO, Properties.ResourceString.OKButtonText, "", false, false);
                }
                
                return false;
            }
          
            return true;
        }

        /// <summary>
        /// 重置
        /// </summary>
        public void ResetErrorControl()
        {
            errorComCtrl.ResetErrorComCtrl();
        }

        /// <summary>
        /// 清除当前故障记录
        /// </summary>
        public void ClearCurrentErrorRecord()
        {
            errorComCtrl.ClearCurrentErrorRecord();
        }
    }
    /// <summary>
    /// 故障
    /// </summary>
    public class Error
    {
        /// <summary>
        /// 故障代码
        /// </summary>
        public string ErrorNumCode { get; set; }
        /// <summary>
        /// 故障名称
        /// </summary>
        public string ErrorName { get; set; }
        /// <summary>
        /// 故障原因
        /// </summary>
        public string ErrorCause { get; set; }
        /// <summary>
        /// 故障处理办法
        /// </summary>
        public string ErrorProcess { get; set; }
        /// <summary>
        /// 故障发生时间，或者故障消除时间
        /// </summary>
        public string ErrorTime { get; set; }

        public Error()
        {
        }

        /// <summary>
        /// Copies all five fields into a separate record, so setting ErrorTime on the copy leaves
        /// the source row untouched.
        /// </summary>
        public Error(Error error)
        {
            ErrorNumCode = error.ErrorNumCode;
            ErrorName = error.ErrorName;
            ErrorCause = error.ErrorCause;
            ErrorProcess = error.ErrorProcess;
            ErrorTime = error.ErrorTime;
        }

        /// <summary>
        /// Hash and equality use only ErrorNumCode and ErrorName, so records of the same fault with
        /// different times count as equal; both fields must be non-null.
        /// </summary>
        public override int GetHashCode()
        {
            return ErrorNumCode.GetHashCode() + ErrorName.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            else
            {
                if (GetType() != obj.GetType())
                {
                    return false;
                }
            }

            Error e = (Error)obj;
            if (ErrorNumCode.Equals(e.ErrorNumCode)
                && ErrorName.Equals(e.ErrorName))
            {
                return true;
            }
            return false;
        }
    }
}
