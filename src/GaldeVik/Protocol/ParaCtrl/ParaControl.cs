/*
 * Runs the parameter exchange with a servo drive over a command queue and a reply callback. Each
 * request fills a command object on prtCMD and queues it. The caller then resets the shared
 * AutoResetEvent and waits up to five seconds for ParaDataReceived to set it, which happens after
 * a *Back handler has copied the parsed reply from prtFeedback into ParaDef objects. Bulk
 * operations run a worker thread over RWParaList while the caller sits in the modal progress
 * window, and the shared readDone flag carries the outcome back, with -1 meaning failure. ParaDef
 * holds one parameter's limits, scaling and option tables and converts between raw integers and
 * display text.
 */
using GaldeVik.GeneralService;
using GaldeVik.Protocol.ParaCtrl;
using GaldeVik.ServoControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using GaldeVik.Properties;
using System.Windows.Controls;


namespace GaldeVik.Protocol.ParaCtrl
{
    /// <summary>
    /// All operations share tempPara, RWParaList, the index cursors, readDone and m_ConnectEvent,
    /// so each reply is interpreted against whichever operation set them most recently; two
    /// overlapping operations would mix their state.
    /// </summary>
    public class ParaComCtrl
    {
        /// <summary>
        /// Target of single-value reads; ReadSingleParaBack writes the decoded text into whatever
        /// object this refers to.
        /// </summary>
        private ParaDef tempPara;
        /// <summary>
        /// Batch size in WriteMultiParaThread; because the last index is inclusive, a batch spans
        /// first to first + 10, so up to 11 parameters.
        /// </summary>
        private const int ParaCntPerMultiPack = 10;

        Thread optionThread;
        /// <summary>
        /// Milliseconds passed to every WaitOne, so each request waits at most five seconds for its
        /// reply.
        /// </summary>
        const int WaitEventTime = 5000;
        /// <summary>
        /// The list the current operation walks; during ReadParameterConfig it is the caller's own
        /// list, so added definitions appear there directly.
        /// </summary>
        List<ParaDef> RWParaList = new List<ParaDef>();
        /// <summary>
        /// Set by ReadParaCountBack; bounds the info and comment requests and the configuration
        /// read loop.
        /// </summary>
        ushort paraCount = 0;
        int curFirstIndex = 0; // Index of the first parameter while reading or writing multiple parameters.
        int curLastIndex = 0; // Index of the last parameter while reading or writing multiple parameters.
        int curParaIndex = 0; // Which parameter is being read or written.
        /// <summary>
        /// Chooses which option table decodes parameters with more than one table; read replies for
        /// parameter 0x1001 with a single table overwrite it.
        /// </summary>
        ushort m_MotorTypeIndex = 0;
        /// <summary>
        /// Which option table of the current parameter the next comment reply fills or appends.
        /// </summary>
        ushort readCommentIndex = 0;
        /// <summary>
        /// Phase of ReadParaConfigThread: count first, then one info request per parameter, then
        /// the comment tables.
        /// </summary>
        ParaProcStatus procStat = ParaProcStatus.ReadParaCnt;
        /// <summary>
        /// Worker threads write it, and callers read it after ShowDialog returns.
        /// </summary>
        int readDone = 0; // done readParaConfig process, = -1 ==> error occured. = 1 ==> success. =0==> reading or writing.
        /// <summary>
        /// Set by ParaDataReceived once a recognised reply arrives; being auto-reset, one Set
        /// releases one WaitOne and rearms.
        /// </summary>
        AutoResetEvent m_ConnectEvent = new AutoResetEvent(false);
        /// <summary>
        /// One window reused for every bulk operation until Close.
        /// </summary>
        ProgressBarWindow progressWin = new ProgressBarWindow();
        enum ParaProcStatus
        {
            ReadParaCnt = 0,
            ReadParaInfo,
            ReadParaComm,
        };
        ProtocolManager ptclManager;
        ProtocolCmdFactory prtCMD;
        ProtocolFeedbackFactory prtFeedback;
        /// <summary>
        /// Parameters whose write reply reported failure or timed out during WriteSingleParaThread;
        /// cleared at the start of each run.
        /// </summary>
        List<ParaDef> errorParaList = new List<ParaDef>();
        public List<ParaDef> ErrorParaList
        {
            get
            {
                return errorParaList;
            }
        }

        /// <summary>
        /// Every request is queued on the manager's command data, and every reply is read from its
        /// feedback data.
        /// </summary>
        public ParaComCtrl(ProtocolManager ptclMng)
        {
            ptclManager = ptclMng;
            prtCMD = ptclManager.cmdData;
            prtFeedback = ptclManager.feedbackData;
        }
        public void Close()
        {
            progressWin.Close();
        }

        //Read All Parameters Configration
        public bool ReadParameterConfig(ref List<ParaDef> paraList)
        {
            // Restarts the state machine, starts ReadParaConfigThread and blocks in the modal
            // progress dialog; on return, readDone tells whether all counts, infos and comments
            // arrived.
            try
            {
                readDone = 0;
                curParaIndex = 0;
                readCommentIndex = 0;
                procStat = ParaProcStatus.ReadParaCnt;
                // ReadParaInfomationBack adds every parameter to GroupDef again, so the group
                // lists are emptied first.
                GroupDef.ResetSubParaList();
                // A null list gets a new instance, and an existing one is emptied; either way,
                // through ref, the caller ends up holding the same object the worker fills.
                if (paraList == null)
                {
                    paraList = new List<ParaDef>();
                }
                else
                {
                    paraList.Clear();
                }
                RWParaList = paraList;

                progressWin.isUpdatingData = true;

                optionThread = new Thread(ReadParaConfigThread);
                optionThread.Start();
                // ShowDialog runs on the window's dispatcher and blocks this call until the window
                // closes.
                progressWin.Dispatcher.Invoke(new Action(() =>
                {
                    progressWin.ProgValue = 0;
                    progressWin.SetTipText(ResourceString.ReadingParaCfgTip);
                    progressWin.ShowDialog();
                }));
                progressWin.isUpdatingData = false;
                // The error dialog appears only for -1; any other value returns true.
                if (readDone == -1)
                {
                    ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.ParameterUploadFailed, EDialogTheme.ERROR, "", "", false, false);
                    
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions raised while starting the thread or showing the window end up here,
                // and their message is shown in an error dialog.
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ex.Message, EDialogTheme.ERROR, ResourceString.OKButtonText, "", false, false);
                return false;
            }
        }

      

        //read single parameter value
        public bool ReadSingleParameterValue(ref ParaDef para, UInt16 motorInd)
        {
            // tempPara and para are the same object, so ReadSingleParaBack decodes straight into
            // para; motorInd selects the option table for multi-table parameters.
            readDone = 0;
            tempPara = para;
            m_MotorTypeIndex = motorInd;
            m_ConnectEvent.Reset();
            ReadSinglePara(para.ParaIndex.paraInd);
            // On timeout the method returns false, and ParaValue keeps its previous text.
            var ret = m_ConnectEvent.WaitOne(WaitEventTime);
            if (ret)
            {
                para.ParaValue = tempPara.ParaValue;
                return true;
            }
            else
            {
                return false;
            }

          
           
        }

        // read multi parameters
        public bool ReadMultiParameterValues(List<ParaDef> paras, ref UInt16 motorInd)
        {
            // Reads all of paras with one multi-read request; motorInd goes in and comes back
            // possibly changed by ReadMultiParaBack.
            readDone = 0;
            m_MotorTypeIndex = motorInd;
            // A null or empty list returns false before anything is sent.
            if (paras != null && paras.Count > 0)
            {
                RWParaList = paras;
            }
            else
            {
                return false;
            }

            optionThread = new Thread(ReadParaValueMultiThread);
            optionThread.Start();
            progressWin.Dispatcher.Invoke(new Action(() =>
            {
                progressWin.ProgValue = 0;
                progressWin.SetTipText(ResourceString.ReadingParaTip);
                progressWin.ShowDialog();
            }));
            if (readDone == -1)
                return false;
            else
            {
                // Returns the motor index that ReadMultiParaBack may have replaced while decoding
                // parameter 0x1001.
                motorInd = m_MotorTypeIndex;
                return true;
            }
        }

        // read one parameter one times
        public bool ReadMultiParaByOne(List<ParaDef> paras)
        {
            // Reads each entry with its own request through ReadParaValueSingleThread;
            // m_MotorTypeIndex is not set here, so multi-table parameters decode with the index
            // left by the previous operation.
            readDone = 0;
            if (paras != null && paras.Count > 0)
            {
                RWParaList = paras;
            }
            else
            {
                return false;
            }
            optionThread = new Thread(ReadParaValueSingleThread);
            optionThread.Start();
            progressWin.Dispatcher.Invoke(new Action(() =>
            {
                progressWin.ProgValue = 0;
                progressWin.SetTipText(ResourceString.ReadingParaTip);
                progressWin.ShowDialog();
            }));
            if (readDone == -1)
                return false;
            else
                return true;
        }

        //Write multiple parameters
        public bool WriteMultiParametersValues(List<ParaDef> paras)
        {
            // Writes the entries one request at a time through WriteSingleParaThread, then saves
            // to permanent memory only if no write failed or timed out.
            readDone = 0;
            if (paras != null && paras.Count > 0)
            {
                RWParaList = paras;
            }
            else
            {
                return false;
            }

            progressWin.isUpdatingData = true;

            optionThread = new Thread(WriteSingleParaThread);
            optionThread.Start();
            progressWin.Dispatcher.Invoke(new Action(() =>
            {
                progressWin.ProgValue = 0;
                progressWin.SetTipText(ResourceString.WritingParaTip);
                progressWin.ShowDialog();
            }));

            progressWin.isUpdatingData = false;

            // Callers can inspect ErrorParaList to see which parameters caused a false result
            // here.
            if (readDone == -1 || errorParaList.Count > 0)
            {
                return false;
            }
            else
            {
                // SaveParaToEEROM shows its own success or failure dialog.
                if (SaveParaToEEROM())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

        }
        //Write Singleparameters
        public bool WriteSingleParametersValues(ParaDef para)
        {
            // Converts the display text back to the raw integer: option text gives its leading
            // number, and plain text is scaled by 10 to the power DotDividedBits.
            int paraValue = para.GetParaIntValue();


            m_ConnectEvent.Reset();
            WriteSinglePara(para.ParaIndex.paraInd, paraValue);


            var ret = m_ConnectEvent.WaitOne(WaitEventTime);


            // The result only tells whether a reply arrived within the wait time.
            if (ret)
            {
                // ready para update
                UpdateParaToServoRAM();
                return true;

            }
            else
            {
                return false;
            }
        }

        void ReadParaConfigThread()
        {
            // The protocol layer stays in SCHEDULE mode while the loop runs and is switched to
            // INDEPENT after it.
            App.ProtocolUpLayerMan1.SetCommandMode(CMDSendingMode.SCHEDULE);
            readDone = 0;
            // Each pass handles one step of procStat; the loop ends once a step sets readDone to 1
            // or -1.
            while (readDone == 0)
            {

                bool ret;
                bool breturn = false;
                switch (procStat)
                {
                    case ParaProcStatus.ReadParaCnt:  // parameter count.
                        ret = m_ConnectEvent.Reset();
                        ReadParaCount();


                        breturn = m_ConnectEvent.WaitOne(WaitEventTime);

                        // A timeout or a count of zero fails the whole configuration read.
                        if (breturn && paraCount>0)
                        {
                            procStat = ParaProcStatus.ReadParaInfo;
                        }
                        else
                        {
                            readDone = -1;
                            // This break leaves only the switch; the loop stops because readDone
                            // is now -1.
                            break;
                        }
                        progressWin.ProgValue = 10;
                        break;

                    case ParaProcStatus.ReadParaInfo: // parameter information
                        // Returns false only when curParaIndex has reached paraCount.
                        m_ConnectEvent.Reset();
                        if (!ReadParaInfomation(curParaIndex))
                        {
                            readDone = -1;
                        }
                        else
                        {
                            breturn = m_ConnectEvent.WaitOne(WaitEventTime);
                            if (breturn)
                            {
                                // By the time the event fires, ReadParaInfomationBack has already
                                // appended this parameter, because ParaDataReceived runs the
                                // handler before Set.
                                curParaIndex++;
                                
                                // After the last info reply, the comment phase restarts from the
                                // first parameter.
                                if (curParaIndex == paraCount)
                                {
                                    curParaIndex = 0;
                                    readCommentIndex = 0;
                                    procStat = ParaProcStatus.ReadParaComm;
                                }
                                else
                                    progressWin.ProgValue = 10 + 50 * curParaIndex / paraCount;
                            }
                            else
                            {
                                readDone = -1;
                            }
                        }
                        break;

                    case ParaProcStatus.ReadParaComm:   // parameter Comments.
                        // Skips parameters with no option tables, since subCommentMode 0 needs no
                        // comment request.
                        while (curParaIndex < RWParaList.Count && RWParaList[curParaIndex].subCommentMode == 0)
                        {
                            curParaIndex++;
                        }

                        // With paraCount 200 and curParaIndex 100, the bar shows 59 + 4000 / 200 =
                        // 79.
                        progressWin.ProgValue = 59 + 40 * curParaIndex / paraCount; //push jindu
                        
                        // Passing the last parameter ends the read successfully.
                        if (curParaIndex >= paraCount)
                        {
                            readDone = 1;
                            break;
                        }

                        readCommentIndex = 0;
                        // Sends one request per option table, subCommentMode times; for parameter
                        // 0x1002 that count may already have been raised by ReadCommentBack while
                        // 0x1001's comments were read.
                        for (; readCommentIndex < RWParaList[curParaIndex].subCommentMode; readCommentIndex++)
                        {
                            m_ConnectEvent.Reset();
                            if (!ReadComment((ushort)curParaIndex, readCommentIndex))
                            {
                                readDone = -1;
                                break;
                            }
                            breturn = m_ConnectEvent.WaitOne(WaitEventTime);
                            
                            // A timeout abandons the remaining tables; breturn stays false, so the
                            // whole read fails below.
                            if (!breturn)
                            {
                                break;
                            }
                        }
                        // The read moves to the next parameter only after every table of this one
                        // has arrived.
                        if (breturn)
                        {
                            curParaIndex++;
                        }
                        else
                        {
                            readDone = -1;
                        }
                        break;
                    default:

                        break;
                }

            }
            progressWin.ProgValue = 100;
            App.ProtocolUpLayerMan1.SetCommandMode(CMDSendingMode.INDEPENT);
        }


        void ReadParaValueMultiThread()
        {
            App.ProtocolUpLayerMan1.SetCommandMode(CMDSendingMode.SCHEDULE);
            readDone = 0;
            // The slice bounds tell ReadMultiParaBack which entries the reply values map onto,
            // here the whole list.
            curFirstIndex = 0;
            curLastIndex = RWParaList.Count - 1;

            // Both branches set readDone to a nonzero value, so the loop runs once.
            while (readDone == 0)
            {
                bool ret = false;
                // A null index list makes ReadMultiPara request RWParaList.Count values.
                m_ConnectEvent.Reset();
                ReadMultiPara(null);
                
                ret = m_ConnectEvent.WaitOne(WaitEventTime);
                if (ret)
                {
                    progressWin.ProgValue = 99;
                    readDone = 1;
                }
                else
                {
                    readDone = -1;
                }
            }
            progressWin.ProgValue = 100;
            App.ProtocolUpLayerMan1.SetCommandMode(CMDSendingMode.INDEPENT);
        }

        // read one at one time.
        void ReadParaValueSingleThread()
        {
            // readDone is not reset here; it relies on ReadMultiParaByOne having set it to 0
            // before starting the thread.
            App.ProtocolUpLayerMan1.SetCommandMode(CMDSendingMode.SCHEDULE);
            curParaIndex = 0;
            while (readDone == 0)
            {
                bool ret = false;
                m_ConnectEvent.Reset();
                // tempPara is pointed at the entry before the request goes out, so the reply
                // decodes into it.
                tempPara = RWParaList[curParaIndex];
                ReadSinglePara(tempPara.ParaIndex.paraInd);

                ret = m_ConnectEvent.WaitOne(WaitEventTime);
                if (ret)
                {
                    curParaIndex++;
                    if (RWParaList.Count == 0)
                    {
                        readDone = -1;
                        break;
                    }
                    // With 8 entries and 3 done, the bar shows 300 / 8 = 37.
                    progressWin.ProgValue = 100 * curParaIndex / RWParaList.Count;
                    if (curParaIndex == RWParaList.Count)
                    {
                        curParaIndex = 0;
                        readDone = 1;
                    }
                }
                else
                {
                    readDone = -1;
                }
            }
            progressWin.ProgValue = 100;
            App.ProtocolUpLayerMan1.SetCommandMode(CMDSendingMode.INDEPENT);
        }

        /// <summary>
        /// Writes consecutive batches with one multi-write request each, addressing parameters by
        /// ParaEEPMapInd rather than ParaIndex.paraInd.
        /// </summary>
        void WriteMultiParaThread()
        {
            App.ProtocolUpLayerMan1.SetCommandMode(CMDSendingMode.SCHEDULE);
            curLastIndex = -1;
            while (readDone == 0)
            {
                bool ret = false;
                // With 25 entries, the batches are 0–10, 11–21 and 22–24, the last one clipped to
                // Count - 1.
                curFirstIndex = curLastIndex + 1;
                int tep = curFirstIndex + ParaCntPerMultiPack;
                curLastIndex = tep < RWParaList.Count ? tep : RWParaList.Count - 1;

                List<UInt16> indList = new List<UInt16>();
                List<int> valList = new List<int>();
                for (int ind = curFirstIndex; ind <= curLastIndex; ind++)
                {
                    ParaDef para = RWParaList[ind];
                    indList.Add(para.ParaEEPMapInd);
                    var paraValue = para.GetParaIntValue();
                    valList.Add(paraValue);
                }

                m_ConnectEvent.Reset();
                WriteMultiPara(indList, valList);
                ret = m_ConnectEvent.WaitOne(WaitEventTime);
                if (ret)
                {
                    progressWin.ProgValue += 1000 * 1.0 / RWParaList.Count;
                    // After the final batch, the loop is left by break with readDone still 0, so
                    // -1 marks only a timeout.
                    if (curLastIndex >= RWParaList.Count - 1)
                    {
                        readDone = 0;
                        break;
                    }
                }
                else
                {
                    readDone = -1;
                }
            }
            // Hides the progress window from the worker so the caller's ShowDialog returns.
            progressWin.HideAsyncThread();
            App.ProtocolUpLayerMan1.SetCommandMode(CMDSendingMode.INDEPENT);
        }

        void WriteSingleParaThread()
        {
            App.ProtocolUpLayerMan1.SetCommandMode(CMDSendingMode.SCHEDULE);
            curParaIndex = 0;
            // Each write run starts with an empty error list.
            errorParaList.Clear();
            while (readDone == 0)
            {
                bool ret = false;
                ParaDef para = RWParaList[curParaIndex];
                int paraValue = para.GetParaIntValue();

                m_ConnectEvent.Reset();

                WriteSinglePara(para.ParaIndex.paraInd, paraValue);


                ret = m_ConnectEvent.WaitOne(WaitEventTime);
                if (ret)
                {
                    // A reply that reports failure records the parameter, but writing continues
                    // with the next one.
                    if (!prtFeedback.fb_WriteSinglePara.IsSuccess)
                    {
                        errorParaList.Add(para);
                    }
                    curParaIndex++;

                    // Floating progress: with 8 entries, each completed write adds 12.5.
                    progressWin.ProgValue = curParaIndex * 100.0 / RWParaList.Count;
                    if (curParaIndex >= RWParaList.Count)
                    {
                        curParaIndex = 0;
                        // Success leaves readDone at 0, so the caller can only detect failure
                        // through -1 or a non-empty errorParaList.
                        readDone = 0;
                        break;
                    }
                }
                else
                {
                    // A timeout records the parameter and stops the run; the remaining entries are
                    // not written.
                    errorParaList.Add(para); 
                    readDone = -1;
                }
            }
            progressWin.HideAsyncThread();
            App.ProtocolUpLayerMan1.SetCommandMode(CMDSendingMode.INDEPENT);
        }

        /// <summary>
        /// The argument is a list of reply header bytes; each recognised header runs its handler,
        /// which reads the already parsed data from prtFeedback.
        /// </summary>
        public void ParaDataReceived(object sender, SimpleEventArgs<List<byte>> e)
        {
            if (e.Arg == null || e.Arg.Count == 0)
            {
                return;
            }

            bool found = false;

            for (int i = 0; i < e.Arg.Count; i++)
            {
                // Write-multi, reset, update and save replies count only when their IsSuccess flag
                // is true, so a failed reply leaves the waiter to time out; unknown headers are
                // ignored.
                switch (e.Arg[i])
                {
                    case (byte)EProtCmdTypeHeader.ReadSinglePara:
                        ReadSingleParaBack();
                        found = true;
                        break;
                    case (byte)EProtCmdTypeHeader.ReadMultiPara:
                        ReadMultiParaBack();
                        found = true;
                        break;
                    case (byte)EProtCmdTypeHeader.ReadParaCnt:
                        ReadParaCountBack();
                        found = true;
                        break;
                    case (byte)EProtCmdTypeHeader.ReadParaInfomation:
                        ReadParaInfomationBack();
                        found = true;
                        break;
                    case (byte)EProtCmdTypeHeader.ReadComment:
                        ReadCommentBack();
                        found = true;
                        break;
                    case (byte)EProtCmdTypeHeader.ReadVersion:
                        found = true;
                        break;
                    case (byte)EProtCmdTypeHeader.WriteSinglePara:
                        found = true;
                        break;
                    case (byte)EProtCmdTypeHeader.WriteMultiPara:
                        if (WriteMultiParaBack())
                            found = true;
                        break;
                    case (byte)EProtCmdTypeHeader.ResetPara:
                        if (ResetParaBack())
                            found = true;
                        break;
                    case (byte)EProtCmdTypeHeader.UpdatePara:
                        if (UpdateParaBack())
                            found = true;
                        break;
                    case (byte)EProtCmdTypeHeader.saveParaInEEPROM:
                        if (SaveParaBack())
                            found = true;
                        break;
                    default:
                        break;
                }
            }
            // The event is set once, even when the list carries several recognised headers.
            if (found)
            {
                m_ConnectEvent.Set();
            }
        }

        private bool UpdateParaToServoRAM()
        {
            return true;
        }


        // Save parameters to Servo's EEROM
       public bool SaveParaToEEROM()
        {
            // Queues the save command and waits; after a first timeout it waits up to three more
            // times, so a reply is awaited for up to 20 seconds in total.
            m_ConnectEvent.Reset();
            prtCMD.Add(prtCMD.cmdSavePara);
            var ret = m_ConnectEvent.WaitOne(WaitEventTime);
            int retryTimes = 0;
            // The loop ends as soon as a wait succeeds, because ret is then true.
            while (!ret && retryTimes < 3)
            {
                ret = m_ConnectEvent.WaitOne(WaitEventTime);
                if (ret)
                {
                    retryTimes++;
                    continue;
                }
                retryTimes++;
            }

            // Both outcomes are reported to the user in a dialog before returning.
            if (ret)
            {
              ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.WriteEEPROMsuccessfully, EDialogTheme.INFO, "", "", false, true);
                return true;
            }
            else
            {
                ModalDialogHandler.Instance.ShowModalWindow(ResourceString.Information, ResourceString.WriteEEPROMFailed, EDialogTheme.ERROR, "", "", false, true);
  
                return false; 
            }


           
        }


        void WriteSinglePara(UInt16 ind, int val)
        {
            // Reuses the single shared write command, setting its index and raw value before
            // queuing it.
            prtCMD.cmdWriteSinglePara.ParaInd = ind;
            prtCMD.cmdWriteSinglePara.Para = val;
            prtCMD.Add(prtCMD.cmdWriteSinglePara);
        }

        bool WriteMultiPara(List<UInt16> indList, List<int> valList)
        {
            // Null lists, empty lists and lists of different lengths are rejected before anything
            // is queued.
            if (indList == null || valList == null || indList.Count == 0 || indList.Count != valList.Count)
            {
                return false;
            }
            prtCMD.cmdWriteMultPara.paraInd = indList;
            prtCMD.cmdWriteMultPara.para = valList;
            // The count is sent as a byte; the batches built by WriteMultiParaThread hold at most
            // 11 entries.
            prtCMD.cmdWriteMultPara.ParaCnt = (byte)indList.Count;
            prtCMD.Add(prtCMD.cmdWriteMultPara);
            return true;
        }

       bool ReadSinglePara(UInt16 eepInd)
        {
            // Always returns true; whether the read worked shows only through the event and the
            // reply.
            prtCMD.cmdReadSinglePara.ParaInd = eepInd;
            prtCMD.Add(prtCMD.cmdReadSinglePara);
            return true;
        }

        bool ReadMultiPara(List<UInt16> indList)
        {
            // A non-null empty list is rejected, while null means every entry of RWParaList.
            if (indList != null && indList.Count == 0)
            {
                return false;
            }
            // Both arguments are RWParaList.Count when indList is null; otherwise the first is the
            // list's own count.
            if (indList == null)
                prtCMD.cmdReadMultPara.ParaCnt((ushort)RWParaList.Count, (ushort)RWParaList.Count);
            else
                prtCMD.cmdReadMultPara.ParaCnt((ushort)indList.Count, (ushort)RWParaList.Count);

            prtCMD.cmdReadMultPara.paraInd = indList;

            prtCMD.Add(prtCMD.cmdReadMultPara);
            return true;
        }

       // reset parameter value to factory default. also save to EEPROM immediately.
        public bool ResetPara()
        {
            // Because ParaDataReceived sets the event only for a successful reset reply, true
            // means such a reply arrived within five seconds.
            m_ConnectEvent.Reset();
            prtCMD.Add(prtCMD.cmdParaReset);
            var ret = m_ConnectEvent.WaitOne(WaitEventTime);
            if (ret)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

       void ReadParaCount()
        {
            // The reply reaches ReadParaCountBack, which stores paraCount.
            prtCMD.Add(prtCMD.cmdReadParaCnt);
        }

       // comment style
        bool ReadComment(UInt16 paraInd, UInt16 commentMotorInd)
        {
            // curParaIndex is moved to paraInd so ReadCommentBack stores the reply in the right
            // entry; commentMotorInd names the table to fetch.
            if (paraInd < paraCount)
            {
                if (curParaIndex != paraInd)
                {
                    curParaIndex = paraInd;
                }
                prtCMD.cmdReadParaComment.CommentMotorBrandInd = commentMotorInd;
                prtCMD.cmdReadParaComment.ParaInd = paraInd;
                prtCMD.Add(prtCMD.cmdReadParaComment);
                return true;
            }
            else
                return false;
        }

       // parameter information  -- such as min, max, upper, lower, unit
        bool ReadParaInfomation(int ind)
        {
            // Like ReadComment, this keeps curParaIndex aligned with the request so the reply
            // handler appends in order.
            if (ind < paraCount)
            {
                if (curParaIndex != ind)
                {
                    curParaIndex = ind;
                }
                prtCMD.cmdReadParaInfo.ParaInd = (UInt16)ind;
                prtCMD.Add(prtCMD.cmdReadParaInfo);   
                return true;
            }
            else
                return false;
        }

        void ReadSingleParaBack()
        {
            // Decoding rules: mode 1 looks the raw value up in table 0; mode above 1 uses the
            // table at m_MotorTypeIndex; anything else, or a value missing from the table, is
            // shown as a scaled decimal.
            if(tempPara!=null)
            {
                int paraValue = prtFeedback.fb_ReadSinglePara.ParaValue;
                if (tempPara.subCommentMode == 1 && tempPara.SubItemsDic != null && tempPara.SubItemsDic.Count > 0 
                    && tempPara.SubItemsDic[0].ContainsKey(paraValue))
                    {
                        tempPara.ParaValue = tempPara.SubItemsDic[0][paraValue];
                       // A single-table read of 0x1001 stores its raw value as the index for
                       // decoding later multi-table parameters.
                       if (tempPara.ParaIndex.paraInd == 0x1001)
                        {
                            m_MotorTypeIndex = (UInt16)paraValue;
                        }
                    }
                    else if (tempPara.subCommentMode > 1 && tempPara.SubItemsDic != null 
                        && tempPara.SubItemsDic.Count > (int)m_MotorTypeIndex && m_MotorTypeIndex >= 0
                        && tempPara.SubItemsDic[(int)m_MotorTypeIndex].ContainsKey(paraValue))
                    {
                            // A negative raw value found in the table is shown as "0" instead of
                            // its text.
                            if (paraValue >= 0)
                            {
                            tempPara.ParaValue = tempPara.SubItemsDic[(int)m_MotorTypeIndex][paraValue];
                            }
                            else
                            {
                                tempPara.ParaValue = "0";
                            }
                    }
                    else
                    {
                        // With DotDividedBits 2, raw 1234 becomes 12.34 and is formatted with F2
                        // as "12.34".
                        string formatString = "F" + tempPara.DotDividedBits.ToString();
                        tempPara.ParaValue = (paraValue / Math.Pow(10, tempPara.DotDividedBits)).ToString(formatString);
                    }
            }
            
        }

       void ReadMultiParaBack()
        {
            int tepParaCount = prtFeedback.fb_ReadMultPara.ParaCnt;
            // The reply is decoded only if its count equals the slice length; otherwise no entry
            // changes.
            if (curFirstIndex < RWParaList.Count && curLastIndex < RWParaList.Count && tepParaCount == curLastIndex - curFirstIndex + 1)
            {
                List<int> tepList = prtFeedback.fb_ReadMultPara.ParaValue;
                int tepParaInd = 0;
                for (var ind = curFirstIndex; ind <= curLastIndex; ind++)
                {
                    ParaDef para = RWParaList[ind];
                    // Reply values are taken in order and matched to entries from curFirstIndex to
                    // curLastIndex.
                    int paraValue = tepList[tepParaInd++];
                    if (para.subCommentMode == 1 && para.SubItemsDic != null && para.SubItemsDic.Count > 0 
                        && para.SubItemsDic[0].ContainsKey(paraValue))
                    {
                        para.ParaValue = para.SubItemsDic[0][paraValue];
                        if (para.ParaIndex.paraInd == 0x1001)
                        {
                            // Because decoding follows list order, a new motor index here affects
                            // only multi-table entries after 0x1001 in the same reply.
                            m_MotorTypeIndex = (UInt16)paraValue;
                        }
                    }
                    else if (para.subCommentMode > 1 && para.SubItemsDic != null 
                        && para.SubItemsDic.Count > (int)m_MotorTypeIndex && m_MotorTypeIndex >= 0
                        && para.SubItemsDic[(int)m_MotorTypeIndex].ContainsKey(paraValue))
                    {
                            // Unlike the single read, a negative raw value here leaves ParaValue
                            // unchanged.
                            if (paraValue >= 0)
                            {
                            para.ParaValue = para.SubItemsDic[(int)m_MotorTypeIndex][paraValue];
                            }
                    }
                    else
                    {
                        string formatString = "F" + para.DotDividedBits.ToString();
                        para.ParaValue = (paraValue / Math.Pow(10, para.DotDividedBits)).ToString(formatString);
                    }
                }

            }
        }

       bool WriteMultiParaBack()
        {
            // Its return decides whether ParaDataReceived releases the waiting writer.
            if (prtFeedback.fb_WriteMultPara.IsSuccess)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

       bool ResetParaBack()
        {
            if (prtFeedback.fb_ResetPara.IsSuccess)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

       bool UpdateParaBack()
        {
            if (prtFeedback.fb_UpdatePara.IsSuccess)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

       bool SaveParaBack()
        {           
            if (prtFeedback.fb_SavePara.IsSuccess)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        ushort ReadParaCountBack()
        {
            // Stores the count that bounds the info and comment phases.
            paraCount = prtFeedback.fb_ReadParaCnt.ParaCn;
            return paraCount;
        }

        void ReadParaInfomationBack()
        {
            // Replies beyond paraCount are ignored, so at most paraCount definitions are built.
            if (curParaIndex < paraCount)
            {
                ParaDef tempPara = new ParaDef();

                tempPara.ParaIndex = prtFeedback.fb_ReadParaInfo.HmiInd;
                tempPara.ParaEEPMapInd = prtFeedback.fb_ReadParaInfo.RamEEPInd;
                // HasComment becomes subCommentMode, the number of option tables to fetch later.
                tempPara.subCommentMode = prtFeedback.fb_ReadParaInfo.HasComment;
                tempPara.DotDividedBits = prtFeedback.fb_ReadParaInfo.DotCnt;
                tempPara.DefaultValue = prtFeedback.fb_ReadParaInfo.DefaultValue;
                tempPara.MAX = prtFeedback.fb_ReadParaInfo.MaxValue;
                tempPara.MIN = prtFeedback.fb_ReadParaInfo.MinValue;
                tempPara.Unit = prtFeedback.fb_ReadParaInfo.Unit;
                tempPara.ParaName = prtFeedback.fb_ReadParaInfo.Comment;
                tempPara.SaftyLevel = prtFeedback.fb_ReadParaInfo.SaftyLevel;
                tempPara.ReadOnly = prtFeedback.fb_ReadParaInfo.ReadOnly;
                tempPara.EffectImmediate = prtFeedback.fb_ReadParaInfo.EffectImmediate;
                tempPara.NeedUpdate = prtFeedback.fb_ReadParaInfo.NeedUpdate;
                tempPara.EditOnline = prtFeedback.fb_ReadParaInfo.EditOnline;
                // A freshly read definition has no user edit, saved value or drive value yet.
                tempPara.isChanged = false;
                tempPara.savedValue = null;
                tempPara.SvroValue = null;
                tempPara.DefaultShowValue = null;

                // Parameters with tables get an empty list for ReadCommentBack to fill; the others
                // keep SubItemsDic null, which the decoders treat as plain numbers.
                if (tempPara.subCommentMode > 0)
                {
                    tempPara.SubItemsDic = new List<Dictionary<int, string>>();
                }

                // Appending in reply order keeps list position equal to curParaIndex for the
                // comment phase.
                RWParaList.Add(tempPara);

                // A parameter that GroupDef does not place gets an empty group name.
                if(!GroupDef.AddParaToList(ref tempPara))
                {
                    tempPara.GroupCatogary = "";
                }
            }
        }

        void ReadCommentBack()
        {
            if (curParaIndex < RWParaList.Count)
            {
                // The entry is chosen by curParaIndex, which ReadComment set before sending.
                ParaDef tempPara = RWParaList[curParaIndex];
                // A parameter without a table list ignores comment replies.
                if (tempPara.SubItemsDic == null)
                    return;
                // An existing slot is replaced and a new one appended, so a repeated read does not
                // grow the list.
                if (readCommentIndex < tempPara.SubItemsDic.Count)
                {
                    // new Dictionary copies the reply's entries, so later comment replies cannot
                    // change this table.
                    tempPara.SubItemsDic[readCommentIndex] = new Dictionary<int, string>(prtFeedback.fb_ReadParaComment.commentList);
                }
                else
                {
                    tempPara.SubItemsDic.Add(new Dictionary<int, string>(prtFeedback.fb_ReadParaComment.commentList));
                }

                // fill the number of motor brand for motor type.
                if (RWParaList[curParaIndex].ParaIndex.paraInd == 0x1001)
                {
                    // Only the first 0x1002 at or after this position is updated, and the search
                    // stops there.
                    for (int i = curParaIndex; i < RWParaList.Count; i ++)
                    {
                        if (RWParaList[i].ParaIndex.paraInd == 0x1002)
                        {
                            ParaDef subPara = RWParaList[i];
                            // With keys 0, 1 and 3, this sets subCommentMode to 4, so the comment
                            // phase fetches four tables for 0x1002.
                            subPara.subCommentMode = (int)(prtFeedback.fb_ReadParaComment.commentList.Keys.Max()) + 1;
                            break;
                        }
                    }
                }

            }
        }
        public ServoVersion ReadVersion()
        {
            // Sends nothing; it builds the version from the last version reply held in
            // prtFeedback.
            ServoVersion version = new ServoVersion();
            version.InitFromServo(prtFeedback.fb_ReadVerion.Version);

            return version;
        }
    }
    //single parameter
    public class ParaDef
    {
        /// <summary>
        /// Numbers of the parameters ParaControl keeps shortcuts to (see ProtocolParaIndex).
        /// </summary>
        public enum PARANDEXT : ushort
        {
            ParaMotorBrand = ProtocolParaIndex.MotorBrandEEPInd,
            ParaMotorType = ProtocolParaIndex.MotorTypeIDEEPInd,
            ParaRP = ProtocolParaIndex.MotorRPIndex,
            ParaRC = ProtocolParaIndex.MotorRCIndex,
            ParaMotorStaticCurr = ProtocolParaIndex.MotorStaticCurrIndex,
            ParaRSpeed = ProtocolParaIndex.MotorRSpeedIndex,
            ParaMaxSpeed = ProtocolParaIndex.MotorMaxSpeedIndex,
            ParaMotorPolepairs = ProtocolParaIndex.MotorPolePairsIndex,
            ParaTn = ProtocolParaIndex.MotorTnIndex,
            ParaResistorS = ProtocolParaIndex.MotorResistorSInd,
            ParaMotorLD = ProtocolParaIndex.MotorDIIndex,
            ParaMotorLQ = ProtocolParaIndex.MotorQIIndex,
            ParaMotorInertia = ProtocolParaIndex.MotorInertiaIndex,
            ParaMotorKe = ProtocolParaIndex.MotorKeIndex,
            ParaMotorDir = ProtocolParaIndex.MotorDir,
            ParaBrakeODelay = ProtocolParaIndex.BreakOpenDelayIndex,
            ParaBrakeNDelay = ProtocolParaIndex.BreakLockDelayIndex,
            ParaBreakTiming = ProtocolParaIndex.BreakTimeingIndex,
            ParaStiff = ProtocolParaIndex.StiffnessIndex,
            ParaPosKp = ProtocolParaIndex.PosKp,
            ParaVelKp = ProtocolParaIndex.VelKp,
            ParaVelti = ProtocolParaIndex.VelTi,
            ParaInposDesV = ProtocolParaIndex.PosVelocityIndex,
            ParaInposDesA = ProtocolParaIndex.PosAccIndex,
            ParaInposDesDec = ProtocolParaIndex.PosDecIndex,
            ParaInspType = ProtocolParaIndex.VelTypeIndex,
            ParaInspDesA = ProtocolParaIndex.VelAccIndex,
            ParaInspDesDec = ProtocolParaIndex.VelDecIndex,
            ParaFaultSel = ProtocolParaIndex.FaultSaveSel,
            ParaFaultCode = ProtocolParaIndex.FaultCode,
            ParaFaultTime = ProtocolParaIndex.FaultTime,
            ParaNodeId = ProtocolParaIndex.NodeIndexIndex,
            ParaCMDChannelIndex = ProtocolParaIndex.CmdChannelIndex,
            ParaServorVer = ProtocolParaIndex.VersionSoftW,
            ParaToreTime = ProtocolParaIndex.TorTime,
            ParaRationInertias = ProtocolParaIndex.InertiaRatio,
            ParaGravitycompensation = ProtocolParaIndex.GravityCompensation,
            ParaComp = ProtocolParaIndex.ViscosityCompensation,
            ParaStep = ProtocolParaIndex.ModeParaIndex,
        }

        /// <summary>
        /// Cleared when a definition is read from the drive and copied by the copy constructor.
        /// </summary>
        public bool isChanged { get; set; } = false;

        /// <summary>
        /// paraInd addresses single read and write requests; the copy constructor also checks
        /// ParaIndexStr.
        /// </summary>
        public GroupParaIndex ParaIndex { get; set; }

        /// <summary>
        /// Address used by multi-write requests instead of paraInd.
        /// </summary>
        public UInt16 ParaEEPMapInd { get; set; }

        public string ParaName { get; set; }

        public double MIN { get; set; }
        public double MAX { get; set; }

        /// <summary>
        /// Number of decimal places: raw integer = displayed value × 10^DotDividedBits.
        /// </summary>
        public int DotDividedBits { get; set; }

        private  string paraValue;
        /// <summary>
        /// Display text, either an option text from SubItemsDic or a formatted decimal;
        /// GetParaIntValue parses it back.
        /// </summary>
        public string ParaValue { get { return paraValue; } set { paraValue = value;} }

        public string savedValue { get; set; } = null;

        public string SvroValue { get; set; } = null;

        public int DefaultValue { get; set; }

        public string DefaultShowValue { get; set; } = null;
       
        public int SaftyLevel { get; set; }

        public bool ReadOnly { get; set; }

        public bool EffectImmediate { get; set; }

        public bool NeedUpdate { get; set; }

        public bool EditOnline { get; set; }

        public string Unit { get; set; }
        /// <summary>
        /// Number of option tables: 0 none, 1 one shared table, more than 1 chosen by the motor
        /// type index.
        /// </summary>
        public int subCommentMode { get; set; }
       
        public string GroupCatogary { get; set; }

        /// <summary>
        /// One raw value to text map per table; null when the parameter has no tables.
        /// </summary>
        public List<Dictionary<int, string>> SubItemsDic;
        private List<Dictionary<int, string>> _subItemsDic = new List<Dictionary<int, string>>();

        public ParaDef()
        { }
        /// <summary>
        /// Copies every field, builds new table dictionaries rather than sharing them, and
        /// recomputes DefaultShowValue instead of copying it.
        /// </summary>
        public ParaDef(ParaDef pd)
        {
            ParaIndex = pd.ParaIndex;
            ParaEEPMapInd = pd.ParaEEPMapInd;
            ParaName = pd.ParaName;
            MIN = pd.MIN;
            MAX = pd.MAX;
            isChanged = pd.isChanged;
            DotDividedBits = pd.DotDividedBits;
            ParaValue = pd.ParaValue;
            DefaultValue = pd.DefaultValue;
            SaftyLevel = pd.SaftyLevel;
            ReadOnly = pd.ReadOnly;
            EffectImmediate = pd.EffectImmediate;
            NeedUpdate = pd.NeedUpdate;
            EditOnline = pd.EditOnline;
            Unit = pd.Unit;
            subCommentMode = pd.subCommentMode;
            GroupCatogary = pd.GroupCatogary;
            isChanged = pd.isChanged;
            savedValue = pd.savedValue;
            SvroValue = pd.SvroValue;
            string formatString = "F" + pd.DotDividedBits.ToString();
            // With DefaultValue 500 and DotDividedBits 1, this gives 50 and is formatted as
            // "50.0".
            DefaultShowValue = (pd.DefaultValue / Math.Pow(10, pd.DotDividedBits)).ToString(formatString);
            if (pd.SubItemsDic != null)
            {
                SubItemsDic = new List<Dictionary<int, string>>();
                foreach (Dictionary<int, string> kvp in pd.SubItemsDic)
                {
                    // Null tables are skipped, so table positions in the copy can shift.
                    if (kvp != null)
                    {
                        // For P10.01, each table is cut to its first entry in enumeration order.
                        if (pd.ParaIndex.ParaIndexStr.Equals("P10.01"))
                        {
                            Dictionary<int, string> tempDics = new Dictionary<int, string>();
                            int count = 0;
                            foreach (KeyValuePair<int, string> kvpTemp in kvp)
                            {
                                tempDics.Add(kvpTemp.Key, kvpTemp.Value);
                                count ++;
                                if (count >= 1)
                                {
                                    break;
                                }
                            }
                            SubItemsDic.Add(tempDics);
                        }
                        else
                        {
                            Dictionary<int, string> tempDic = new Dictionary<int, string>();
                            foreach (KeyValuePair<int, string> kvpTemp in kvp)
                            {
                                tempDic.Add(kvpTemp.Key, kvpTemp.Value);
                            }
                            SubItemsDic.Add(tempDic);
                        }
                        
                    }
                }
            }
        }

        public int GetParaIntValue()
        {
            return GetParaIntValue(this);
        }

        public int GetParaInd()
        {
            // Returns the position, in enumeration order, of the current text in table 0, not its
            // key; -1 if the text is absent or there are no tables.
            if(SubItemsDic != null && SubItemsDic.Count > 0)
            {
                int count = 0;
                foreach(var kvp in SubItemsDic[0])
                {
                    if (kvp.Value == paraValue)
                        return count;
                    count++;
                }
                return -1;
            }
            return -1;
        }

        private static int GetParaIntValue(ParaDef pDef)
        {
            int ret = -1;
            // With tables, the raw value is the number before the colon in the text; without them,
            // the text is parsed as a number, so non-numeric text throws FormatException.
            if (pDef.SubItemsDic != null && pDef.SubItemsDic.Count > 0)
            {
                
                ret = ParaDef.GetParaValIndexFromValue(pDef.ParaValue);
                
            }
            else if (pDef.DotDividedBits == 0)
            {
                ret = Convert.ToInt32(pDef.ParaValue);
            }
            else
            {
                // The product is rounded before the cast: "1.5" with one decimal place gives 15,
                // and "1.13" with two gives 113, although the product is 112.99999999999999.
                ret = (int)Math.Round(Convert.ToDouble(pDef.ParaValue) * Math.Pow(10, pDef.DotDividedBits));
            }
            
            return ret;
        }


        public static int GetParaValIndexFromValue(string val)
        {
            // "3: text" is cut to "3" and gives 3, "7" gives 7, and text with no leading number
            // gives -1.
            int ret = val.IndexOf(":");
            if (ret > -1)
            {
                val = val.Substring(0,ret).Trim();
            }
            try
            {
                ret = Convert.ToInt32(val);
                return ret;
            }
            catch (FormatException)
            {

                return -1;
            }
        }

        public static List<string> DictionaryToList(Dictionary<int,string> dic)
        {
            // Values come out in enumeration order; a null or empty map returns null, not an empty
            // list.
            if (dic != null && dic.Count > 0)
            {
                List<string> retList = new List<string>();
                foreach (KeyValuePair<int, string> kvp in dic)
                {
                    retList.Add(kvp.Value);
                }
                return retList;
            }
            return null;
        }

        public static Dictionary<int,string> ListToDictionary(List<string> list)
        {
            // Keys come from each entry's leading number; two entries with the same key, such as
            // two non-numeric ones both giving -1, make Add throw ArgumentException.
            if(list!=null && list.Count > 0)
            {
                Dictionary<int, string> dic = new Dictionary<int, string>();
                foreach(string val in list)
                {
                    int key = GetParaValIndexFromValue(val);
                    dic.Add(key, val);
                }
                return dic;
            }
            return null;
        }

        public void SetParaValueFromInt(int value)
        {
            // Uses the same scaling as read replies and ignores option tables: raw -25 with one
            // decimal place becomes "-2.5".
            string formatString = "F" + DotDividedBits.ToString();
            ParaValue = (value / Math.Pow(10, DotDividedBits)).ToString(formatString);
        }

    }

    /// <summary>
    /// Holds index, name and value as plain text, with no link back to ParaDef.
    /// </summary>
    public class ExportParaDef
    {
        public string ParameterIndex { get; set; }
        public string ParameterName { get; set; }
        public string ParameterValue { get; set; }
    }
}
