/*
 * Keeps the drive's parameter table in memory and runs every read, write, compare and restore on
 * it. ParaList is the live table, shared by reference with the file and single-parameter helpers.
 * InitParaList is a snapshot taken after each successful bulk read, write, file load or transfer;
 * compare, restore and change detection all measure against it. Serial traffic goes through
 * ParaComCtrl, and files go through ParaFileCtrl. Version checks pair up: CheckDifVersion caches
 * the drive's version, and VersionSetSame adopts it. OptModeChangEvent fires after the step
 * parameter or a whole-table operation changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using GaldeVik.MenuTabControl;
using GaldeVik.Protocol.ParaCtrl;
using GaldeVik.ServoControls;
using GaldeVik.ProtocolUpLayer.Protocol;
using GaldeVik.GeneralService;



namespace GaldeVik.Protocol
{
    public class ParaControl
    {
        /// <summary>
        /// ReadVersionThread hides this dialog through its dispatcher once version polling ends.
        /// </summary>
        WaitingDlg waitingDlg = new WaitingDlg();

        /// <summary>
        /// Version the in-memory table belongs to; a file load or VersionSetSame replaces it, and
        /// it is written into saved files.
        /// </summary>
        public ServoVersion servoVersion = new ServoVersion();

        public ServoVersion ServoVersion
        {
            get { return servoVersion; }
        }

        /// <summary>
        /// Queries the drive on every get rather than returning a cached value.
        /// </summary>
        public ServoVersion ServoComVersion
        {
            get { return paraComCtrl.ReadVersion(); }
        }

        public string FileNameExported
        {
            // The stamp has second resolution, so two exports within the same second get the same
            // name.
            get { return "ParameterFile"+"_"+ servoVersion.VersionStr+ "_" + DateTime.Now.ToString("yyMMddHHmmss");}

        }



        private Thread versionThread;
        private RunningTabCtrl runTabCtrl;
        private ParaComCtrl paraComCtrl;
        private ParaFileCtrl paraFileCtrl;
        public ParaSingleCtrl paraSingleCtrl;
        public EventHandler OptModeChangEvent;
        /// <summary>
        /// Brand index passed by ref to the bulk and file readers, which may update it;
        /// ChangeMotorBrand uses it as a key into the motor type sub-items.
        /// </summary>
        private ushort motorBrandInd = 0;
        public List<ParaDef> ParaList = new List<ParaDef>();
        public List<ParaDef> InitParaList = new List<ParaDef>();

        /// <summary>
        /// Last version read from the drive by CheckDifVersion or the polling loop; VersionSetSame
        /// copies it into servoVersion.
        /// </summary>
        private ServoVersion servoVersionTmp = null;

        public ushort MotorTypeCommentIndex
        {
            get
            {
                return motorBrandInd;
            }
            set
            {
                motorBrandInd = value;
            }
        }




        /// <summary>
        /// Both helpers get this ParaList instance, so ParaList must be edited in place rather than
        /// reassigned, or the helpers would keep the old list.
        /// </summary>
        public ParaControl(ProtocolManager ptclMng)
        {

            paraComCtrl = new ParaComCtrl(ptclMng);
            paraFileCtrl = new ParaFileCtrl(this,ParaList);
            paraSingleCtrl = new ParaSingleCtrl(this,ParaList);
            GroupDef.InitGroupInfo();
        }

        /// <summary>
        /// The copy deep-copies each ParaDef but shares the same ParaComCtrl, and so the same link.
        /// InitParaList and the named parameter fields stay empty until UpdateInitParaList runs on
        /// the copy.
        /// </summary>
        public ParaControl(ParaControl pc)
        {
            servoVersion = pc.servoVersion;
            MotorTypeCommentIndex = pc.MotorTypeCommentIndex;
            for (int i = 0; i < pc.ParaList.Count; i++)
            {
                ParaList.Add(new ParaDef(pc.ParaList[i]));
            }
            paraComCtrl = pc.paraComCtrl;
            paraFileCtrl = new ParaFileCtrl(this,ParaList);
            paraSingleCtrl = new ParaSingleCtrl(this,ParaList);


        }

        public void Close()
        {
            paraComCtrl.Close();
        }

        /// <summary>
        /// Waits 100 ms, then reads the drive version into servoVersionTmp. Returns true only when
        /// major/sub versions differ and the drive gave a version other than the all-zero string,
        /// which counts as no answer.
        /// </summary>
        public bool CheckDifVersion()
        {
            Thread.Sleep(100);
            servoVersionTmp = paraComCtrl.ReadVersion();
            if (servoVersionTmp.SameMajorSubVer(servoVersion) || servoVersionTmp.VersionStr == "0.0.0(0.0.0)" )
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Adopts the version cached by CheckDifVersion, and reads the drive only if nothing is
        /// cached yet.
        /// </summary>
        public void VersionSetSame()
        {

            if (servoVersionTmp == null)
                servoVersionTmp = paraComCtrl.ReadVersion();
            servoVersion = servoVersionTmp;
        }

        /// <summary>
        /// Polls every 10 ms while no real version is cached; i counts nominal milliseconds, so it
        /// gives up after 500 attempts. The hide goes through Invoke because the dialog belongs to
        /// the UI thread.
        /// </summary>
        private void ReadVersionThread()
        {
            int i = 0;
            while ((servoVersionTmp == null || servoVersionTmp.VersionStr == "0.0.0(0.0.0)")&& i <5000)
            {
                servoVersionTmp = paraComCtrl.ReadVersion();
                Thread.Sleep(10);
                i += 10;
            }
           waitingDlg.Dispatcher.Invoke(() =>
            {
                waitingDlg.Hide();

            });
        }

        public bool ReadParameterConfig()
        {
            // The snapshot is taken before the configuration read, so it reflects the table as it
            // was beforehand.
            UpdateInitParaList();
            return paraComCtrl.ReadParameterConfig(ref ParaList);
        }

        /// <summary>
        /// Finds the first entry whose paraInd matches and reads it from the drive. Returns false
        /// with both outputs at 0 if the index is absent or the read fails; otherwise it returns
        /// the scaled integer and its decimal-bit count.
        /// </summary>
        public bool ReadSingleParameter(ushort paraIndex, out int paraVal, out int dotBit)
        {
            ParaDef p = null;
            paraVal = 0;
            dotBit = 0;
            foreach (ParaDef pd in ParaList)
            {
                if (pd.ParaIndex.paraInd == paraIndex)
                {
                    p = pd;
                    break;
                }
            }
            if (p == null)
            {
                return false;
            }
            else
            {
                if(!ReadSingleParameter(ref p))
                {
                    return false;
                }
                dotBit = p.DotDividedBits;
                paraVal = p.GetParaIntValue();
                
            }
            return true;
        }

        /// <summary>
        /// Fails at once without a link. The brand index passed into the read is the previous one,
        /// and it is updated from para afterwards whether or not the read succeeded.
        /// </summary>
        public bool ReadSingleParameter(ref ParaDef para)
        {
            if (!App.CommLayer.IsConnect)
                return false;

            bool flag = true;
            flag = paraComCtrl.ReadSingleParameterValue(ref para, MotorTypeCommentIndex);
            if (para.ParaIndex.paraInd == (ushort)ParaDef.PARANDEXT.ParaMotorBrand)
            {
                MotorTypeCommentIndex = (ushort)para.GetParaIntValue();
            }

            if (flag && para.ParaIndex.paraInd == (ushort)ParaDef.PARANDEXT.ParaStep)
            {
                if (OptModeChangEvent != null)
                {
                    OptModeChangEvent(this, null);
                }
            }

            return flag;
        }

        /// <summary>
        /// With isAll the argument list is ignored and the whole table is read. If the drive's
        /// version differs from the stored one, and the stored one is not init-only, parameters are
        /// read one by one and the drive's version is adopted; otherwise one bulk read runs, which
        /// may update motorBrandInd. Only a successful full read fires the event and takes a new
        /// snapshot, so values from a partial read show up as edits.
        /// </summary>
        public bool ReadMultiParameters(bool isAll, List<ParaDef> paras = null)
        {
            bool flag = true;
            if (isAll)
            {
                paras = ParaList;
            }

            if (CheckDifVersion() && !servoVersion.IsOnlyInitVersion())
            {
                flag = paraComCtrl.ReadMultiParaByOne(paras);
                VersionSetSame();
            }
            else
            {
                flag = paraComCtrl.ReadMultiParameterValues(paras, ref motorBrandInd);
            }

            if (flag&&isAll)
            {
                if (OptModeChangEvent != null)
                {
                    OptModeChangEvent(this, null);
                }
                UpdateInitParaList();

            }


            return flag;
        }

        /// <summary>
        /// Filled by the comm controller during bulk transfers.
        /// </summary>
        public List<ParaDef> ErrorPara
        {
            get
            {
                return paraComCtrl.ErrorParaList;
            }
        }

        /// <summary>
        /// An empty list sends nothing, returns true and takes no snapshot. The event fires after
        /// any attempted write, even a failed one. A successful write snapshots the whole ParaList,
        /// so unsent edits to other parameters also stop counting as changes.
        /// </summary>
        public bool WriteMultiParameters(bool isAll, List<ParaDef> paras = null)
        {
            bool flag = true;
            if (isAll)
            {
                paras = ParaList;
            }
            if (paras.Count > 0)
            {
                flag = paraComCtrl.WriteMultiParametersValues(paras);
                if (OptModeChangEvent != null)
                {
                    OptModeChangEvent(this, null);
                }
            }
            if (flag)
            {
                if (paras.Count > 0)
                {
                    UpdateInitParaList();
                   
                }
            }
            return flag;
        }

        /// <summary>
        /// Same pattern for one parameter: it needs a link, fires the event only for the step
        /// parameter, and snapshots the whole table on success.
        /// </summary>
        public bool WriteSingleParameter(ParaDef para)
        {
            if (!App.CommLayer.IsConnect)
                return false;

            bool flag = true;

            flag = paraComCtrl.WriteSingleParametersValues(para);
            if (flag && para.ParaIndex.paraInd == (ushort)ParaDef.PARANDEXT.ParaStep)
            {
                if (OptModeChangEvent != null)
                {
                    OptModeChangEvent(this, null);
                }
            }

            if (flag)
            {
                UpdateInitParaList();

            }

            return flag;

        }
        public bool SaveParaToEEROMAndFile()
        {
            // Only the drive-side save runs here.
            return paraComCtrl.SaveParaToEEROM();
        }

        public bool ResetPara()
        {
            return paraComCtrl.ResetPara();
        }

        public bool SaveProjectParaFile()
        {
            // Writes under the project folder with the current version string.
            return paraFileCtrl.SaveParaToFile(GlobalPara.ProjectPath + "\\Parameter\\PrjPara.csv", servoVersion.VersionStr);
        }

        //receiving data from serial port
        public void ParaDataReceived(object sender, SimpleEventArgs<List<byte>> e)
        {
            paraComCtrl.ParaDataReceived(sender, e);
        }






        /// <summary>
        /// Finds the motor type parameter and sets its value to key 0 of the sub-item table at key
        /// motorBrandInd, but only if that index is below the table count. For example, with brand
        /// 2 and three tables it takes SubItemsDic[2][0]. Returns the parameter, or null if the
        /// table lacks it.
        /// </summary>
        public ParaDef ChangeMotorBrand()
        {
            foreach (ParaDef para in ParaList)
            {
                if (para.ParaIndex.paraInd == (ushort)ParaDef.PARANDEXT.ParaMotorType)
                {
                    if(motorBrandInd>=0 && motorBrandInd < para.SubItemsDic.Count)
                     para.ParaValue = para.SubItemsDic[motorBrandInd][0];
                    return para;
                }
            }
            return null;
        }

        /// <summary>
        /// Needs the fields bound by UpdateInitParaList. It copies twelve values from the first
        /// catalogue entry matching both brand and type; with no match, nothing changes.
        /// </summary>
        internal void UpdateMotorPara()
        {
            List <MotorInfo> list= ConfigurationProcess.ConfigInfoInstance.GetMotorInfoList();
            int motorBrand_ = motorBrand.GetParaIntValue();
            int motorType_= motorType.GetParaIntValue();
            foreach ( MotorInfo mi in list )
            {
                if(mi.brandID == motorBrand_ && mi.typeId == motorType_)
                {
                    MotorRP.SetParaValueFromInt(mi.MotoPe);
                    MotorRC.SetParaValueFromInt(mi.MotoIe);
                    MotorStaticCurr.SetParaValueFromInt(mi.MotoIs);
                    MotorRSpeed.SetParaValueFromInt(mi.MotoRpm);
                    MotorMaxSpeed.SetParaValueFromInt(mi.MotoRpmMax);
                    MotorPolePairs.SetParaValueFromInt(mi.MotoPn);
                    MotorTn.SetParaValueFromInt(mi.MotoTn);
                    MotorResistorS.SetParaValueFromInt(mi.MotoRs);
                    MotorDI.SetParaValueFromInt(mi.MotoLd);
                    MotorQI.SetParaValueFromInt(mi.MotoLq);
                    MotorInertia.SetParaValueFromInt(mi.MotoInertia);
                    MotorKe.SetParaValueFromInt(mi.MotoKe);
                    break;
                }

            }
        }



        #region Some Parameters
        public ParaDef MotorBrand
        {
            get
            {
                return motorBrand;
            }
        }

        /// <summary>
        /// These fields point into ParaList, so setting a value through them edits the live table.
        /// They stay null until a snapshot finds their index.
        /// </summary>
        ParaDef motorBrand;
        public ParaDef motorType, MotorDir, MotorRP, MotorRC, MotorStaticCurr, MotorRSpeed, MotorMaxSpeed, MotorPolePairs, MotorTn, MotorResistorS,
            MotorDI, MotorQI, MotorInertia, MotorKe;




        public ParaDef ParaBreakTiming,ParaBrakeODelay, ParaBrakeNDelay ;
        public ParaDef ParaNodeId;

        public ParaDef  ParaStiff;

        public ParaDef ParaPosKp;

        public ParaDef ParaVelKp ;
        public ParaDef ParaVelTi;

        public ParaDef ParaVelInPos;

        public ParaDef ParaAccInPos;

        public ParaDef ParaDecInPos;

        public ParaDef ParaAccInVel;
        public ParaDef ParaDecInVel;

  

        public ParaDef ParaVelType;
        public ParaDef ParaFaultSel;
        public ParaDef ParaFaultCode;
        public ParaDef ParaFaultTime;
        public ParaDef ParaServorVer;

        public ParaDef ParaCMDChannelIndex;

        public ParaDef ParaToreTime;

        public ParaDef ParaRationInertias;

        public ParaDef ParaGravitycompensation;

        public ParaDef ParaComp;

        /// <summary>
        /// For each entry it clears isChanged, copies ParaValue into SvroValue and appends a copy
        /// to InitParaList in the same order, which IsDataChanged relies on. It then rebinds the
        /// named fields to the live entries.
        /// </summary>
        public void UpdateInitParaList()
        {
            InitParaList.Clear();
            for (int i= 0;i < ParaList.Count; i++)
            {
                ParaList[i].isChanged = false;
                ParaList[i].SvroValue = ParaList[i].ParaValue;
                InitParaList.Add(new ParaDef(ParaList[i]));
 
                switch (ParaList[i].ParaIndex.paraInd)
                {
                    case (ushort)ParaDef.PARANDEXT.ParaMotorBrand :
                        // Keeps only key 0 of the brand's first sub-item table; that key must
                        // exist.
                        ParaDef tempPara = ParaList[i];
                        Dictionary<int, string> tempSubDic = tempPara.SubItemsDic[0];
                        Dictionary<int, string> newSubDic = new Dictionary<int, string>();
                        newSubDic[0] = tempSubDic[0];
                        ParaList[i].SubItemsDic[0] = newSubDic;
                        motorBrand = ParaList[i]; break;
                    case (ushort)ParaDef.PARANDEXT.ParaMotorType: motorType = ParaList[i]; break;
                    case (ushort)ParaDef.PARANDEXT.ParaRP: MotorRP = ParaList[i]; break;
                    case (ushort)ParaDef.PARANDEXT.ParaRC: MotorRC = ParaList[i]; break;
                    case (ushort)ParaDef.PARANDEXT.ParaMotorStaticCurr: MotorStaticCurr = ParaList[i]; break;
                    case (ushort)ParaDef.PARANDEXT.ParaRSpeed: MotorRSpeed = ParaList[i]; break;
                    case (ushort)ParaDef.PARANDEXT.ParaMaxSpeed: MotorMaxSpeed = ParaList[i]; break;
                    case (ushort)ParaDef.PARANDEXT.ParaMotorPolepairs: MotorPolePairs = ParaList[i]; break;
                    case (ushort)ParaDef.PARANDEXT.ParaTn: MotorTn = ParaList[i]; break;
                    case (ushort)ParaDef.PARANDEXT.ParaResistorS: MotorResistorS = ParaList[i]; break;
                    case (ushort)ParaDef.PARANDEXT.ParaMotorLD: MotorDI = ParaList[i]; break;
                    case (ushort)ParaDef.PARANDEXT.ParaMotorLQ: MotorQI = ParaList[i]; break;
                    case (ushort)ParaDef.PARANDEXT.ParaMotorInertia: MotorInertia = ParaList[i]; break;
                    case (ushort)ParaDef.PARANDEXT.ParaMotorKe: MotorKe = ParaList[i]; break;
                    case (ushort)ParaDef.PARANDEXT.ParaMotorDir: MotorDir = ParaList[i]; break;

                    case (ushort)ParaDef.PARANDEXT.ParaBreakTiming: ParaBreakTiming = ParaList[i]; break;
                    case (ushort)ParaDef.PARANDEXT.ParaBrakeNDelay: ParaBrakeNDelay = ParaList[i]; break;
                    case (ushort)ParaDef.PARANDEXT.ParaBrakeODelay: ParaBrakeODelay = ParaList[i]; break;

                    case (ushort)ParaDef.PARANDEXT.ParaStiff: ParaStiff = ParaList[i]; break;

                    case (ushort)ParaDef.PARANDEXT.ParaInposDesV: ParaVelInPos = ParaList[i]; break;
                    case (ushort)ParaDef.PARANDEXT.ParaInposDesA: ParaAccInPos = ParaList[i]; break;
                    case (ushort)ParaDef.PARANDEXT.ParaInposDesDec: ParaDecInPos = ParaList[i]; break;

                    case (ushort)ParaDef.PARANDEXT.ParaInspDesA: ParaAccInVel = ParaList[i]; break;
                    case (ushort)ParaDef.PARANDEXT.ParaInspDesDec: ParaDecInVel = ParaList[i]; break;
                    case (ushort)ParaDef.PARANDEXT.ParaInspType: ParaVelType = ParaList[i]; break;

                    case (ushort)ParaDef.PARANDEXT.ParaPosKp: ParaPosKp = ParaList[i]; break;
                    case (ushort)ParaDef.PARANDEXT.ParaVelKp: ParaVelKp = ParaList[i]; break;
                    case (ushort)ParaDef.PARANDEXT.ParaVelti: ParaVelTi = ParaList[i]; break;

                    case (ushort)ParaDef.PARANDEXT.ParaFaultCode: ParaFaultCode = ParaList[i]; break;
                    case (ushort)ParaDef.PARANDEXT.ParaFaultTime: ParaFaultTime = ParaList[i]; break;
                    case (ushort)ParaDef.PARANDEXT.ParaFaultSel: ParaFaultSel = ParaList[i]; break;

                    case (ushort)ParaDef.PARANDEXT.ParaNodeId: ParaNodeId = ParaList[i]; break;
                    case (ushort)ParaDef.PARANDEXT.ParaCMDChannelIndex: ParaCMDChannelIndex = ParaList[i]; break;
                    case (ushort)ParaDef.PARANDEXT.ParaServorVer: ParaServorVer = ParaList[i]; break;

                    case (ushort)ParaDef.PARANDEXT.ParaToreTime: ParaToreTime = ParaList[i]; break;
                    case (ushort)ParaDef.PARANDEXT.ParaRationInertias: ParaRationInertias = ParaList[i]; break;
                    case (ushort)ParaDef.PARANDEXT.ParaGravitycompensation: ParaGravitycompensation = ParaList[i]; break;
                    case (ushort)ParaDef.PARANDEXT.ParaComp: ParaComp = ParaList[i]; break;

                }

            }

            
        }

        /// <summary>
        /// Walks both lists in step, assuming both are ordered by ParaIndex. A match restores the
        /// snapshot value. When Compare returns 1, the live entry is absent from the snapshot and
        /// gets its default value. Any other result skips the snapshot entry. For example, snapshot
        /// [A,C] against live [A,B,C]: A is restored, B is reset to default, C is restored.
        /// </summary>
        internal void RestoreParaValue()
        {
            int j = 0;
            try
            {
                for (int i = 0; i < InitParaList.Count; i++)
                {
                    int tt = InitParaList[i].ParaIndex.Compare(ParaList[j].ParaIndex);
                    if (tt == 0)
                    {
                        ParaList[j].ParaValue = InitParaList[i].ParaValue;
                        j++;
                    }
                    else if (tt == 1)
                    {
                        ParaList[j].ParaValue = ParaList[j].DefaultValue.ToString();
                        j++;
                        while (j < ParaList.Count)
                        {
                            tt = InitParaList[i].ParaIndex.Compare(ParaList[j].ParaIndex);
                            if (tt == 1)
                            {
                                ParaList[j].ParaValue = ParaList[j].DefaultValue.ToString();
                            }
                            else if (tt == 0)
                            {
                                ParaList[j].ParaValue = InitParaList[i].ParaValue;
                                j++;
                                break;
                            }
                            else
                            {
                                break;
                            }
                            j++;
                        }
                    }
                    else
                    {
                        continue;
                    }


                }
            }
            catch
            {
                // Any exception, such as j running past ParaList, ends the restore partway; values
                // already restored stay in place.
                ModalDialogHandler.Instance.ShowModalWindow(Properties.ResourceString.Information, Properties.ResourceString.ParameterAreMismatch
                    , EDialogTheme.ERROR);
            }
        }

        /// <summary>
        /// Compare differnce with standard list
        /// </summary>
        internal bool ComparePara(ref List<ParaDef> editedParaList, ref ObservableCollection<ParaDifferent> differParaList)
        {
            // The snapshot is the old side and the live table is the new side.
            return CompareParaList( ref editedParaList, ref differParaList, InitParaList, ParaList );
        }


        /// <summary>
        /// Pairs entries by ParaEEPMapInd, scanning the new list forward from the last matched
        /// position, so order must agree; old entries with no partner are skipped. Values are
        /// compared as text, so "1.0" and "1" differ. Both outputs are cleared first, and on an
        /// exception they hold partial results while the method returns false.
        /// </summary>
        internal static bool CompareParaList(ref List<ParaDef> editedParaList, ref ObservableCollection<ParaDifferent> differParaList, List<ParaDef> collection1, List<ParaDef> collectionNew)
        {
            try
            {
                differParaList.Clear();
                editedParaList.Clear();
                int j = 0;
                for (int i = 0; i < collection1.Count; i++)
                {
                    for (int h = j; h < collectionNew.Count; h++)
                    {
                        if (collection1[i].ParaEEPMapInd == collectionNew[h].ParaEEPMapInd)
                        {
                            if (collection1[i].ParaValue != collectionNew[h].ParaValue)
                            {
                                ParaDifferent pd = new ParaDifferent(collection1[i], collectionNew[h]);
                                editedParaList.Add(collectionNew[h]);
                                differParaList.Add(pd);
                            }
                            j = h;
                            break;
                        }
                    }

                }
            }
            catch
            {
                return false;
            }
            return true;

        }

        #endregion

        public bool GetServoPara(List<ParaDef> servoParaCollection)
        {
            // A partial read, so it never takes a new snapshot.
            return ReadMultiParameters(false,servoParaCollection);

        }


        /// <summary>
        /// Compares by position over the shorter list, so both lists must share order.
        /// </summary>
        public bool IsDataChanged()
        {
            for (int i = 0; i < ParaList.Count && i < InitParaList.Count; i++)
            {
                if (InitParaList[i].ParaValue != ParaList[i].ParaValue)
                {

                    return true;
                }
            }

            return false;
        }




        public bool ReadParaFromFile( string filePath)
        {
            bool flag = false;
            // Default used if the file reader leaves the version untouched.
            string verStr = "V1.0.0";
            int res = paraFileCtrl.ReadParaFromFile(filePath, ref verStr, ref motorBrandInd);

            // A result of 0 means success: the file's version replaces servoVersion and the loaded
            // values become the snapshot, so they do not count as edits.
            if (res == 0)
            {
                flag = true;
                servoVersion = new ServoVersion(verStr);
                UpdateInitParaList();
            }
            return flag;
        }

        public bool SaveParaToFile(string filePath)
        {
            return paraFileCtrl.SaveParaToFile(filePath, servoVersion.VersionStr);
        }

        //transfer Exported para to ParaControl
        public bool TransferExportParaToParaControl()
        {
            // On success the transferred values become the new snapshot.
            if (paraFileCtrl.TransferExportParaToParactrl() )
            {

                UpdateInitParaList();
                return true;
            }
            return false;
            
        }
    }
}
