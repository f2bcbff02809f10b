/*
 * Fetches the drive's alarm table and turns the reported alarm numbers into a current alarm list
 * and a timestamped history. ReadErrorConfig queues a read command and blocks up to five seconds
 * on an AutoResetEvent. ErrorDataReceived gets feedback function codes, stores the table and sets
 * that event on a 0x51 reply, and passes the alarm list of a 0x52 reply to ShowErrorInfo.
 * ShowErrorInfo maps each alarm byte to an entry of allErrorInfoFromFile, rebuilds the current
 * list on the UI dispatcher, adds first-seen alarms to the history and raises
 * ErrorStatusChangeEvent with the count. errorTempList keeps the previous alarm set between calls
 * so a repeating alarm is not logged again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Collections.ObjectModel;
using GaldeVik.ServoControls;
using static GaldeVik.MainWindow;
using GaldeVik.GeneralService;

namespace GaldeVik.Protocol.ErrorCtrl
{
    /// <summary>
    /// 错误（报警）控制类
    /// </summary>
    public class ErrorComCtrl
    {
        /// <summary>
        /// Milliseconds, passed to WaitOne.
        /// </summary>
        private const int WaitEventTime = 5000;                                             //报警配置表接收等待时间
        private ProtocolManager ptclManager;                                                //协议管理器
        private ProtocolCmdFactory prtCMD;                                                  //协议命令对象    
        private ProtocolFeedbackFactory prtFeedback;                                        //协议反馈对象
        /// <summary>
        /// Starts unsignaled and clears itself after releasing one waiter, so each Set wakes a
        /// single ReadErrorConfig wait.
        /// </summary>
        private AutoResetEvent m_ConnectEvent = new AutoResetEvent(false);                  //返回报警配置表事件
        private List<byte> errorIndexList = new List<byte>();                               //当前伺服发生的报警索引号
        private List<ErrorInfo> errorInfoList = new List<ErrorInfo>();                      //报警配置表信息链表
        private ProgressBarWindow progressWin = new ProgressBarWindow();                    //报警配置表读取中的提示窗体
        public ObservableCollection<Error> errorMemberCollection = new ObservableCollection<Error> { };        //当前伺服发生的报警
        public ObservableCollection<Error> historyErrorCollection = new ObservableCollection<Error> { };      //报警记录
        /// <summary>
        /// Indexed directly by the alarm bytes in ShowErrorInfo, so it must have an entry for every
        /// index the drive can report; a byte past its end throws ArgumentOutOfRangeException.
        /// </summary>
        public List<Error> allErrorInfoFromFile = new List<Error>();                        //报警配置表原始数据
        public List<Error> errorTempList = new List<Error>();                               //活动报警临时存放所有之前在报警之前的活动报警信息来确定是否有活动报警生成
        //当前有报警时与错误报警页面代码行可对应
        public ErrorStatus errorLabel = new ErrorStatus();

        //"ErrorStatusChangeEvent"事件，当前有多少个报警
        public EventHandler<SimpleEventArgs<byte>> ErrorStatusChangeEvent;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ptclMng">协议管理器，赋值给对应的成员变量</param>
        public ErrorComCtrl(ProtocolManager ptclMng)
        {
            ptclManager = ptclMng;                      //协议管理器赋值
            prtCMD = ptclManager.cmdData;               //协议命令对象赋值
            prtFeedback = ptclManager.feedbackData;     //协议反馈对象赋值
        }
        //SetErrorInfoFromCfgFile方法设置头条读取的报警配置文件列表
        public void SetErrorInfoFromCfgFile(List<ErrorInfo> errList)
        {
            errorInfoList = errList;
        }
        //报警配置表读取指令发送方法（ReadErrorConfig）
        public bool ReadErrorConfig()
        {
            //连接事件（连接前重置连接返回信后的情况）
            bool resetResult = m_ConnectEvent.Reset();

            // The event is reset first so that a signal left over from an earlier reply cannot end
            // the wait below before this request is answered.
            ReadErrorComm();                                //发送读取报警配置文件指令

            bool waitResult = m_ConnectEvent.WaitOne(WaitEventTime);

            if (waitResult)
            {
                // True needs both the signal and a non-empty table; a timeout or an empty table
                // gives false.
                if (errorInfoList.Count > 0) return true;
            }
            return false;
        }
        //有报警时初步筛查方法
        public void ErrorDataReceived(object sender, SimpleEventArgs<List<byte>> e)
        {
            if (e.Arg == null || e.Arg.Count == 0)
            {
                return;
            }
            bool hasError = false;

            //反馈句柄伴有发生报警时反馈句柄有值
            for (int i = 0; i < e.Arg.Count; i++)         // 1) RegisterSetSubscribe(fb,Process)接收方法中反馈读取报警配置文件的反馈标准为值"81"
            {
                // Every code in the batch is checked, so one batch can carry both a table reply
                // and an alarm reply, and they are handled in list order.
                switch (e.Arg[i])
                {
                    case (byte)FunctionCode.cmdReadErrorComment: //0x51==81
                        ReadErrorCommBack();            //下发反馈表1：
                        hasError = true;
                        break;
                    case (byte)FunctionCode.cmdReadError:        //0x52==82 
                        ReadErrorOccurBack(prtFeedback.fb_ReadError.ErrorList);     //下发反馈表2：
                        break;
                }

            }

            // 2) 接收事件使用控制类的公共事件变量指向线现使用的对象
            if (hasError)
            {
                // Only a table reply wakes ReadErrorConfig; batches with alarm codes alone leave
                // the event unsignaled.
                m_ConnectEvent.Set();
            }
        }

        //发送报警配置文件指令方法
        #region private method
        //发送读取报警配置指令
        private void ReadErrorComm()
        {
            prtCMD.Add(prtCMD.cmdReadErrorComment);
        }
        //接收读取报警配置指令反馈
        private void ReadErrorCommBack()
        {
            // Takes the feedback object's own list by reference, not a copy.
            errorInfoList = prtFeedback.fb_ReadErrorComment.errorInfoList;
        }
        //接收报警发生读取指令反馈
        private void ReadErrorOccurBack(List<byte> errOccurList)
        {
            ShowErrorInfo(errOccurList);
        }

        public void PutErrorInfoTogether()
        {
        }


        //在有报警后设置对应报警组装的进入监控的变量和错误页面的代码行
        public void ShowErrorInfo(List<byte> errOccurList)
        {
            // When disconnected the display is left as is, yet errorTempList is still rebuilt and
            // the count event still fires below.
            if (App.CommLayer.IsConnect)
            {
                PutErrorInfoTogether();
                //读取发生的报警个数
                int errorCnt = errOccurList.Count;
                //如果已报警个数和当前报警个数相等，且报警均相同则返回
                if (errorMemberCollection.Count == errorCnt)
                {
                    // Example: the current list holds alarms 3 and 5 and the drive reports [5, 3];
                    // both are found, sameCnt 2 equals errorCnt, and the method returns with no UI
                    // change and no ErrorStatusChangeEvent.
                    int sameCnt = 0;
                    for (int i = 0; i < errorCnt; i++)
                    {
                        if (errorMemberCollection.Contains(allErrorInfoFromFile[errOccurList[i]]))
                        {
                            //继续检出下一个报警
                            sameCnt++;
                        }
                        else
                        {
                            break;
                        }
                    }
                    if (sameCnt == errorCnt)
                    {
                        return;
                    }
                }

                // Invoke runs the block synchronously on the window's thread, so the collections
                // change there and the snapshot code after it sees the finished update.
                App.HMILayer.mainWindow.Dispatcher.Invoke(() =>
                {
                    //報警清除
                    this.errorMemberCollection.Clear();
                    this.errorLabel.ErrorCode = "";
                    // Inserting each alarm at index 0 reverses the order: reported [a, b, c] ends
                    // as [c, b, a], putting the last reported alarm on top, the same one
                    // errorLabel shows.
                    for (int cnt = 0; cnt < errorCnt; cnt++)
                    {
                        //使用Insert方法把新产生的报警放到数据最前面
                        errorMemberCollection.Insert(0, new Error(allErrorInfoFromFile[errOccurList[cnt]]));

                        //错误发生时间
                        errorMemberCollection[0].ErrorTime = System.DateTime.Now.ToString("HH:mm:ss:fff");

                        //判断当前的报警是否第一次出现
                        if (errorTempList.Contains(allErrorInfoFromFile[errOccurList[cnt]]))
                        {
                        }
                        else
                        {
                            // Only alarms absent from the previous snapshot reach the history and
                            // the log; the history grows until ClearErrorHistory.
                            historyErrorCollection.Insert(0, new Error(allErrorInfoFromFile[errOccurList[cnt]]));

                            //每次擦除后会有更新的报警记录使用如下时间记录active alarm/current alarm

                            historyErrorCollection[0].ErrorTime = System.DateTime.Now.ToString("yy/MM/dd HH:mm:ss:fff");

                            //日志中写入一次错误信息
                            Log4NetWrapper.Instance.LogError("ErrorWindow", "ErrorOccurred", allErrorInfoFromFile[errOccurList[cnt]].ErrorName);
                        }
                    }
                    //将最后一个报警值显示在端口上
                    if (errorCnt>0) errorLabel.ErrorCode = allErrorInfoFromFile[errOccurList[errorCnt - 1]].ErrorNumCode.ToString() + ":" + allErrorInfoFromFile[errOccurList[errorCnt - 1]].ErrorName;
                });
            }
            //把全局维护的报警临时存放成员中的之前所有报警信息备份为当前的临时报警备份成员变量
            errorTempList.Clear();
            // The snapshot is built from new Error copies of the current list and is compared on
            // the next call to decide what is new.
            for (int num = 0; num < errorMemberCollection.Count; num++)
            {
                errorTempList.Add(new Error(errorMemberCollection[num]));
            }
            //关联报警个数的事件
            if (ErrorStatusChangeEvent != null)
            {
                // The count is cast to byte, so it wraps above 255 alarms.
                ErrorStatusChangeEvent.Invoke(this, new SimpleEventArgs<byte>((byte)errOccurList.Count));
            }
        }
        #endregion


        //错误历史记录清除方法
        public void ClearErrorHistory()
        {
            historyErrorCollection.Clear();
        }

        /// <summary>
        /// 重置报警控制类
        /// </summary>
        public void ResetErrorComCtrl()
        {
            // New instances replace the old ones, so code still holding the previous collections
            // keeps the old objects; ClearCurrentErrorRecord instead empties them in place.
            errorInfoList = new List<ErrorInfo>();                      //切换窗口时，重置报警配置表信息链表
            //切换窗口时，要重置全部报警记录等
            errorMemberCollection = new ObservableCollection<Error>();        //切换窗口时当前伺服发生的报警
            historyErrorCollection = new ObservableCollection<Error>();      //切换窗口时报警记录
            errorTempList = new List<Error>();                     //切换窗口时报警临时存放所有之前在报警之前的活动报警信息来确定是否有活动报警生成
        }

        /// <summary>
        /// 方法：清除当前报警的记录，是为了清除报警
        /// </summary>
        public void ClearCurrentErrorRecord()
        {
            //当当前报警收起后，下次进入报警窗口时之前可能存在报警
            errorMemberCollection.Clear();
            //在清除报警时，实际的目的时为下次重置报警窗口时可能会有之前的错误存在的信息
            errorTempList.Clear();
        }

    }
}
