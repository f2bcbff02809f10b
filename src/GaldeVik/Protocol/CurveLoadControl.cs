/*
 * Holds recorded curves for display and lets the user rescale them linearly. Curves come either
 * from a compressed file, which a worker thread parses while a waiting dialog blocks the caller,
 * or from data copied from the sampling page. Both paths fill sourceDatas and sampleDatas with one
 * PointPairList per channel and rebuild transformedData with one ConversionPointPair per channel.
 * sourceDatas keeps the unscaled points and sampleDatas holds what is displayed. LinearTransformed
 * and ResetLinearTransform always rebuild sampleDatas from sourceDatas, so scaling never changes
 * the source points. ConversionPointPair applies a gain and offset per axis, and LinearConversion
 * stores those two values and raises change notifications.
 */
using GaldeVik.GeneralService;
using GaldeVik.ServoControls;
using GaldeVik.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using ZedGraph;

namespace GaldeVik.Protocol
{
    public class CurveLoadControl
    {
        
        /// <summary>
        /// Channel colours are assigned by position, so a channel list with more than eight entries
        /// makes a colouring loop throw.
        /// </summary>
        private Color[] colorArray = { Colors.SteelBlue, Colors.Red, Colors.Lime, Colors.Coral, Colors.Gold, Colors.BlueViolet, Colors.Brown, Colors.Magenta };
        public List<Channels> channelArray = new List<Channels>();
        /// <summary>
        /// The displayed points for each channel; they are rebuilt from sourceDatas on every
        /// transform or reset, so direct edits to them are lost at that point.
        /// </summary>
        public List<PointPairList> sampleDatas = new List<PointPairList>();
        /// <summary>
        /// Unscaled points as loaded, used as the input for every transform.
        /// </summary>
        private List<PointPairList> sourceDatas = new List<PointPairList>();
        /// <summary>
        /// One entry per channel in channelArray, created fresh on each load; LinearTransformed
        /// only processes indexes that exist in this list, in sourceDatas and in the conversion
        /// arrays.
        /// </summary>
        private List<ConversionPointPair> transformedData = new List<ConversionPointPair>();
        private WaitingDlg waitingDlg = new WaitingDlg();
        private Thread readThread;
        /// <summary>
        /// Set before the worker thread starts, because the thread reads the path from this field
        /// rather than from a parameter.
        /// </summary>
        string FileName;

        #region 本地数据读写
        /// <summary>
        /// 从本地文件读取曲线数据
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool LoadCurveDataFromFile(string fileName)
        {
            //清空原有数据
            sourceDatas.Clear();
            // Both point lists are cleared before the file check, so a missing file still removes
            // any previously loaded curve; channelArray keeps its old entries until the thread
            // replaces it.
            sampleDatas.Clear();

            FileName = fileName;
            if (File.Exists(fileName))
            {
                try
                {
                    using (StreamReader readFile = new StreamReader(fileName))
                    {
                        //线程读取提高启动速度
                        readThread = new Thread(ReadPointFromFileThread);
                        readThread.Start();

                        // ShowDialog blocks this call until the worker thread hides the dialog, so
                        // when this returns true the loaded data is already in place.
                        waitingDlg.Dispatcher.Invoke(new Action(() => {
                            waitingDlg.ShowDialog();
                        }));                     
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    // Only exceptions raised on this thread arrive here; parsing errors are caught
                    // and logged inside the worker thread.
                    GeneralService.Log4NetWrapper.Instance.LogWarn("CurveLoadControl", "LoadCurveData()", ex.Message);
                    return false;
                }
            }
            else
            {
                GeneralService.Log4NetWrapper.Instance.LogWarn("CurveLoadControl", "LoadCurveData()", "文件不存在");
                return false;
            }
        }

        /// <summary>
        /// 线程函数从文件读取数据
        /// </summary>
        private void ReadPointFromFileThread()
        {
            try
            {
                
                //文件加载
                MemoryStream temp = new MemoryStream();
                using (FileStream inputFile = new FileStream(FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    inputFile.CopyTo(temp);
                }
                using (MemoryStream inputFile = DirFiles.DeCompressMemoryStream(temp))
                {
                    using (StreamReader readFile1 = new StreamReader(inputFile, Encoding.UTF8))
                    {
                        //数据加载
                        string read = readFile1.ReadLine();
                        int channelCnt = 0;
                        // File layout: a line containing "PointPair" opens a new channel, each
                        // following "x,y" line adds a point to the newest channel, and the first
                        // blank line or line starting with "<" ends the point section. For
                        // example, "PointPair", "0,1.5", "1,2.0" gives one channel with the points
                        // (0,1.5) and (1,2.0).
                        while (read != null)
                        {                                                    
                            if (read.Trim()!="" &&read.Trim().StartsWith("<")==false)
                            {
                                if (read.Contains("PointPair"))
                                {
                                    sourceDatas.Add(new PointPairList());
                                    sampleDatas.Add(new PointPairList());
                                    channelCnt++;
                                    read = readFile1.ReadLine();
                                    continue;
                                }

                                string[] dataSplit = read.Split(',');
                                // A line without exactly one comma, or a point before any
                                // "PointPair" header, ends the thread at once; the lists keep what
                                // was parsed so far and channelArray is not replaced.
                                if (dataSplit.Length != 2 || channelCnt == 0)
                                {
                                    waitingDlg.Dispatcher.Invoke(new Action(() => {
                                        waitingDlg.Hide();
                                    }));
                                    return;
                                }

                                double x = Convert.ToDouble(dataSplit[0]);
                                double y = Convert.ToDouble(dataSplit[1]);

                                // Each point is added to both lists as a separate value, so
                                // sourceDatas keeps the raw copy that transforms are computed
                                // from.
                                sourceDatas[channelCnt - 1].Add(x, y);
                                sampleDatas[channelCnt - 1].Add(x, y);
                                read = readFile1.ReadLine();
                            }
                            else
                                break;

                        }
                        // The line that stopped the loop has already been read, so only the text
                        // after it is passed to the XML deserializer.
                        read = readFile1.ReadToEnd();

                        // channelArray is replaced by the deserialized list, and each entry's
                        // stored colour is overwritten with the colour for its position.
                        channelArray = XmlHelper.XmlDeserialize<List<Channels>>(read, Encoding.UTF8);
                        for (int i = 0; i < channelArray.Count(); i++)
                        {
                            channelArray[i].lineColor = colorArray[i];                            
                        }

                    }
                }

                // The number of transform slots follows the channel list, not the number of point
                // lists read above.
                transformedData.Clear();
                for (int i = 0; i < channelArray.Count; i++)
                {
                    transformedData.Add(new ConversionPointPair());
                }

                // Hiding through the dialog's Dispatcher is required because this code runs on the
                // worker thread and the dialog belongs to the UI thread.
                waitingDlg.Dispatcher.Invoke(new Action(() => {
                    waitingDlg.Hide();
                }));

            }
            catch (Exception ex)
            {
                GeneralService.Log4NetWrapper.Instance.LogInfo("CurveLoadControl", "ReadPointFromFileThread()", ex.Message);
                waitingDlg.Dispatcher.Invoke(new Action(() => {
                    waitingDlg.Hide();
                }));
            }
        }
        #endregion

        #region 本地数据读写
        /// <summary>
        /// 从OS界面拷贝曲线的数据
        /// </summary>
        /// <param name="sData"></param>
        /// <returns></returns>
        public bool LoadCurveDataFromOSPage(SampleDataForSave sData)
        {
            // sData.sampleChannels must have at least as many entries as sData.sampleData, because
            // both are read with the same index. The Channels objects are added by reference, so
            // later changes to them show through both lists.
            try
            {
                //清空原有数据
                sourceDatas.Clear();
                sampleDatas.Clear();
                channelArray.Clear();

                for (int i = 0; i < sData.sampleData.Count; i++)
                {
                    channelArray.Add(sData.sampleChannels[i]);
                    sourceDatas.Add(new PointPairList());
                    sampleDatas.Add(new PointPairList());
                    for (int j = 0; j < sData.sampleData[i].Count; j++)
                    {
                        // Coordinates are copied into new points, so later changes to the sampling
                        // page's rolling lists do not affect these curves.
                        sampleDatas[i].Add(sData.sampleData[i][j].X, sData.sampleData[i][j].Y);
                        sourceDatas[i].Add(sData.sampleData[i][j].X, sData.sampleData[i][j].Y);
                    }
                }

                transformedData.Clear();
                for (int i = 0; i < channelArray.Count; i++)
                {
                    transformedData.Add(new ConversionPointPair());
                }
                return true;
            }
            catch (Exception ex)
            {
                GeneralService.Log4NetWrapper.Instance.LogInfo("CurveLoadControl", "LoadCurveDataFromOSPage()", ex.Message);
                return false;
            }
        }

        #endregion

        #region 力曲线显示区线性变换

        /// <summary>
        /// 根据传入参数对源曲线数据执行变换
        /// </summary>
        /// <param name="sConv"></param>
        public bool LinearTransformed(LinearConversion[] linearConvX, LinearConversion[] linearConv)
        {
            try
            {
                // Only indexes present in linearConv, sourceDatas and transformedData are
                // processed. linearConvX uses the same index, so it must be at least as long as
                // linearConv; otherwise an exception ends the loop and the method returns false
                // with earlier channels already rebuilt.
                for (int i = 0; i < linearConv.Length && i < sourceDatas.Count && i < transformedData.Count; i++)
                {
                    // The displayed points are cleared and refilled, either with the scaled copies
                    // or with the source points when both conversions for this channel are the
                    // identity.
                    sampleDatas[i].Clear();
                    transformedData[i].SetTransformed(linearConvX[i],linearConv[i], sourceDatas[i]);
                    if (transformedData[i].IsTransformed == true)
                    {
                        for (int j = 0; j < sourceDatas[i].Count; j++)
                        {
                            sampleDatas[i].Add(transformedData[i].TransformedPointPairs[j]);
                        }
                    }
                    else
                    {
                        for (int j = 0; j < sourceDatas[i].Count; j++)
                        {
                            sampleDatas[i].Add(sourceDatas[i][j]);
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                GeneralService.Log4NetWrapper.Instance.LogInfo("CurveLoadControl", "LinearTransformed()", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 复位线性变换
        /// </summary>
        public void ResetLinearTransform()
        {
            try
            {
                // Restores every channel's displayed points from the source data; transformedData
                // is left as it is and is recomputed on the next LinearTransformed call.
                for (int i = 0; i < sourceDatas.Count && i < sampleDatas.Count; i++)
                {
                    sampleDatas[i].Clear();
                    for (int j = 0; j < sourceDatas[i].Count; j++)
                    {
                        sampleDatas[i].Add(sourceDatas[i][j]);
                    }
                }
            }
            catch (Exception ex)
            {
                GeneralService.Log4NetWrapper.Instance.LogInfo("CurveLoadControl", "ResetLinearTransform()", ex.Message);
            }
        }

        #endregion
    }

    /// <summary>
    /// 曲线数据转换结果,源数据是否发生过变化，及转换成功后的数据点
    /// </summary>
    public class ConversionPointPair
    {
        private bool isTransformed = false;
        /// <summary>
        /// 源数据是否发生了变化
        /// </summary>
        public bool IsTransformed { get { return isTransformed; } set { isTransformed = value; } }

        private LinearConversion converseValue = new LinearConversion();

        /// <summary>
        /// 线性变换公式
        /// </summary>
        public LinearConversion ConverseValue { get { return converseValue; } set { converseValue = value; } }

        /// <summary>
        /// 返回变换后的数据
        /// </summary>
        public PointPairList TransformedPointPairs = new PointPairList();

        /// <summary>
        /// 构像函数
        /// </summary>
        public ConversionPointPair() { }

        /// <summary>
        ///  构像函数
        /// </summary>
        /// <param name="converseVal"></param>
        /// <param name="points"></param>
        public ConversionPointPair(LinearConversion converseVal, PointPairList points)
        {
            converseValue = converseVal;
        }

        /// <summary>
        /// 传入的参数比对，如果发生变化重新执行计算
        /// </summary>
        /// <param name="converseValX"></param>
        /// <param name="converseVal"></param>
        /// <param name="points"></param>
        public void SetTransformed(LinearConversion converseValX, LinearConversion converseVal, PointPairList points)
        {
            // Gain 1 with offset 0 on both axes counts as no transform. The flag is cleared but
            // TransformedPointPairs keeps the result of any earlier call, so callers check
            // IsTransformed before reading it.
            if (converseValX.Gain == 1.0 && converseValX.Offset == 0 && converseVal.Gain == 1.0 && converseVal.Offset == 0)
            {
                isTransformed = false;
                return;
            }
            isTransformed = true;
            TransformedPointPairs.Clear();
            // Each point maps to (X*gainX + offsetX, Y*gain + offset); with gainX 1, offsetX 0,
            // gain 2 and offset 1, the point (3, 4) becomes (3, 9).
            foreach (PointPair point in points)
            {
                PointPair tPoint = new PointPair();
                tPoint.X = point.X * converseValX.Gain + converseValX.Offset;
                tPoint.Y = point.Y * converseVal.Gain + converseVal.Offset;
                TransformedPointPairs.Add(tPoint);
            }
        }

        /// <summary>
        /// 重置线性变换，清空转换公式，是否转换标志
        /// </summary>
        public void Reset()
        {
            // Clears the result and the flag but leaves ConverseValue unchanged.
            isTransformed = false;
            TransformedPointPairs.Clear();
        }
    }

    /// <summary>
    /// 线性变换
    /// y=gain*x+offset
    /// </summary>
    public class LinearConversion : System.ComponentModel.INotifyPropertyChanged
    {

        #region 成员变量
        double gain;
        double offset;
        #endregion

        #region 构像函数
        /// <summary>
        /// Defaults to gain 1 and offset 0, the identity that SetTransformed treats as no
        /// transform.
        /// </summary>
        public LinearConversion()
        {
            gain = 1.0;
            offset = 0.0;
        }
        #endregion

        #region 公共接口
        /// <summary>
        /// 增益
        /// </summary>
        public double Gain
        {
            get { return gain; }
            // PropertyChanged is raised on every assignment, even when the value does not change.
            set { gain = value; if (PropertyChanged != null) { PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Gain")); } }
        }

        /// <summary>
        /// 偏置
        /// </summary>
        public double Offset
        {
            get { return offset; }
            set { offset = value; if (PropertyChanged != null) { PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Offset")); } }
        }

        /// <summary>
        /// 重置
        /// </summary>
        public void Reset()
        {
            // Both fields are written before either notification fires, so a listener sees both
            // values already reset when the first event arrives.
            gain = 1.0;
            offset = 0.0;

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Offset"));
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Gain"));
            }
        }


        #endregion

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
