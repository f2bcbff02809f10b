/*
 * Draws servo drive signals on a ZedGraph chart hosted in a WPF page, taking curves either from
 * the live sampling buffers of the shared channel controller or from a curve file loaded into
 * curveCtrl. While sampling, a 200 ms dispatcher timer pulls new points, slides the X window and
 * rescales Y when the newest value leaves its axis. The m_isCurveAnalyzePage flag, set from the
 * tab control, decides which channel array every other method reads. Channels are paired onto
 * axes: even positions use YAxisList[i/2] on the left, odd positions Y2AxisList[i/2] on the right,
 * and that same i/2 mapping drives visibility, colour and axis grouping. Moving a cursor
 * recomputes the time and value readouts plus min, max, mean and range of each shown channel
 * between the cursors. In analysis mode the chart toggles between time curves and an FFT amplitude
 * spectrum, and cursorArr carries cursor positions across each switch.
 */
using GaldeVik.Communication;
using GaldeVik.GeneralService;
using GaldeVik.MenuTabControl;
using GaldeVik.Properties;
using GaldeVik.Protocol;
using GaldeVik.ServoControls;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ZedGraph;
using Complex = System.Numerics.Complex;

namespace GaldeVik.MenuTabFrame
{
	/// <summary>
	/// SignalGraphPage.xaml 的交互逻辑
	/// </summary>
	public partial class SignalGraphPage : Page
	{
		[DllImport("user32")]
		private static extern int SendMessage(IntPtr hwnd, int wMsg, int wParam, IntPtr lParam);
		private const int WM_SETREDRAW = 0xB;//引入控制刷新的API

		/// <summary>
		/// Assigned from App.ProtocolUpLayerMan1 in the constructor, so the page shares the live
		/// buffers (channelComCtrl.sampleData) and channel settings with the protocol layer instead
		/// of owning its own.
		/// </summary>
		private ChannelControl channelCtrl;		        //采样控制类
		/// <summary>
		/// Holds the curves loaded from a file; channelArray[i] and sampleDatas[i] describe the
		/// same curve, and all analysis-mode drawing reads from here.
		/// </summary>
		public CurveLoadControl curveCtrl = new CurveLoadControl();			//曲线数据控制类
		/// <summary>
		/// Runs only between StartStopSample(true) and StartStopSample(false); each tick queues one
		/// redraw of the live curves.
		/// </summary>
		private DispatcherTimer timer = new DispatcherTimer();//采样完成后图像实时更新计时器
		/// <summary>
		/// FrequencyTimeZoneChanged branches on this: true means the next call draws the time
		/// curves, false means it computes the spectrum.
		/// </summary>
		private bool m_curZoneIsFreq = false;                       //当前的曲线控件显示的是否为频域(FALSE为时域)
		/// <summary>
		/// Changed only in ManageSampleAnalyzeChange; selects curveCtrl (true) or channelCtrl
		/// (false) as the channel source for the cursor, axis group and display methods.
		/// </summary>
		private bool m_isCurveAnalyzePage = false;                  //当前显示的是否为曲线分析面板(FALSE为采样界面面板)
		/// <summary>
		/// Set inside the queued redraw and cleared in its finally block; a tick that finds it set
		/// skips its redraw instead of queuing a second one.
		/// </summary>
		private bool isUpdating = false;
		/// <summary>
		/// Set by the main-window preview handlers when they close a popup, so the button click
		/// from the same press only clears the flag and does not reopen the popup.
		/// </summary>
		private bool changeYGroupVisibility = false;	//修改Y轴分组
		private bool changeChSelectVisibility = false;//用于多种方式关闭采样控制界面或选择通道界面防止visibility的频繁变更
		private CurveAnalyTabCtrl myAnalyTab;       //曲线分析界面
		private SampleTabCtrl mySampleTab;		    //采样控制界面
		/// <summary>
		/// Per-channel trigger conditions, checked by SampleEventStop on every tick while
		/// IsEventTriggerSetOn is true.
		/// </summary>
		public EventTriggerSetData eventTriggerSetData = new EventTriggerSetData();         //采样时可设置的事件触发数据
		private int savecount = 0;      //计数变量
		public bool ifonlyTab0 = true;  //判断软件是否使用传感器功能
		/// <summary>
		/// Stored cursor positions in the order X1, X2, Y1, Y2. Each time/frequency switch writes
		/// the outgoing view's cursors here and reads back the ones the other view stored.
		/// </summary>
		private double[] cursorArr = new double[4];
		/// <summary>
		/// linesExist becomes true once a spectrum draw has stored cursorArr and is read by the
		/// next time draw; freqExist is the reverse. ResetZedgraph clears both.
		/// </summary>
		private bool linesExist = false;
		private bool freqExist = false;
		/// <summary>
		/// Zero while no trigger condition has matched; after a match it counts ticks until
		/// SampleEventStop fires TriggerComplete.
		/// </summary>
		private int waitTriggerStop = 0;
		/// <summary>
		/// channelCtrl must be assigned before ResetZedgraph and InitCursorChooseSet run at the
		/// end, because both read it.
		/// </summary>
		public SignalGraphPage()
		{
			InitializeComponent();
			channelCtrl = App.ProtocolUpLayerMan1.channelCtrl;
			//
			timer.Interval = TimeSpan.FromMilliseconds(200);
			// The tick handler only queues work on the dispatcher; the 200 ms interval sets the
			// live redraw rate.
			timer.Tick += new EventHandler(UpdateZedGraph_Sample);
			//
			GraphPane graphPane = this.zedGraphControl.GraphPane;
			// Five identical gradient stops turn the 45-degree fills below into a flat dark grey
			// for both the pane and the chart area.
			System.Drawing.Color[] color = new[] { System.Drawing.Color.FromArgb(53, 53, 53), System.Drawing.Color.FromArgb(53, 53, 53), System.Drawing.Color.FromArgb(53, 53, 53),
			System.Drawing.Color.FromArgb(53, 53, 53), System.Drawing.Color.FromArgb(53, 53, 53)};
			System.Drawing.Color graphScaleColor = System.Drawing.Color.FromArgb(86, 86, 86);
			graphPane.Fill = new ZedGraph.Fill(color, 45f);          //坐标区域背景
			graphPane.Chart.Fill = new ZedGraph.Fill(color, 45f);		//图形背景颜色
			graphPane.Chart.Border = new ZedGraph.Border(System.Drawing.Color.WhiteSmoke, 1f);
			graphPane.Title.IsVisible = false;							//暂不使用图形标题

			graphPane.XAxis.Title.IsVisible = true;						//显示横坐标标题
			graphPane.YAxis.Title.IsVisible = false;
			graphPane.Y2Axis.Title.IsVisible = false;

			graphPane.XAxis.Title.Text = "";							//暂无横坐标标题
			graphPane.XAxis.Title.FontSpec.Size = 11;					//横坐标字体大小
			graphPane.XAxis.Title.FontSpec.FontColor = System.Drawing.Color.WhiteSmoke;//横坐标名字颜色

			graphPane.XAxis.Color = graphScaleColor;
			graphPane.YAxis.Color = graphScaleColor;
			graphPane.XAxis.Scale.FontSpec.FontColor = System.Drawing.Color.White;//X轴字体颜色
			graphPane.YAxis.Scale.FontSpec.FontColor = System.Drawing.Color.White;//Y轴字体颜色
			graphPane.XAxis.Scale.FontSpec.Size = 11;
			graphPane.YAxis.Scale.FontSpec.Size = 11;
			graphPane.Y2Axis.Scale.FontSpec.Size = 11;

			this.zedGraphControl.IsShowHScrollBar = false;//控件不显示水平滑动条
			graphPane.Legend.IsVisible = false;                 //图例不可见

			graphPane.XAxis.MajorGrid.Color = graphScaleColor;               //主坐标网格颜色
			graphPane.XAxis.MinorGrid.Color = graphScaleColor;               //细坐标网格颜色

			graphPane.YAxis.MajorGrid.Color = graphScaleColor;               //Y轴主坐标网格颜色

			graphPane.XAxis.MajorGrid.DashOff = 0;                      //X轴网格线；为0时画实线，大于零按指定长度画虚线
			graphPane.YAxis.MajorGrid.DashOff = 0;                      //Y轴网格线；为0时画实线，大于零按指定长度画虚线

			graphPane.XAxis.MajorGrid.IsVisible = true;                //X轴主网格
			graphPane.YAxis.MajorGrid.IsVisible = true;                //Y轴主网格

			graphPane.XAxis.MajorTic.Color = graphScaleColor;                //坐标轴主刻度线的颜色
			graphPane.YAxis.MajorTic.Color = graphScaleColor;                //Y轴主坐标的颜色
			graphPane.XAxis.MinorTic.Color = graphScaleColor;                //细坐标的颜色

			graphPane.XAxis.MajorTic.IsOutside = false;                  //坐标轴主刻度线是否朝外
			graphPane.YAxis.MajorTic.IsOutside = true;                   //Y轴主刻度线是否朝外
			graphPane.XAxis.MinorTic.IsOutside = false;                  //细刻度线是否朝外


			zedGraphControl.IsZoomOnMouseCenter = true;//	滚轮放大缩小基于主图显示区域中点而非鼠标
			zedGraphControl.IsShowContextMenu = false;//	不显示默认的右键菜单
			// The right button pans with no modifier key until the pan toggle reassigns buttons;
			// the built-in context menu is off, so the right button is free for this.
			zedGraphControl.PanButtons = System.Windows.Forms.MouseButtons.Right;
			zedGraphControl.PanModifierKeys = System.Windows.Forms.Keys.None;
			// Point value tooltips stay on except while sampling: StartStopSample turns them off
			// at start and back on at stop.
			zedGraphControl.IsShowPointValues = true;//允许显示数值提示信息
			zedGraphControl.PointValueEvent += new ZedGraphControl.PointValueHandler(MyPointValueHandler);//自定义数值提示信息
			zedGraphControl.MouseMoveEvent += new ZedGraphControl.ZedMouseEventHandler(zedGraphControl_MouseMoveEvent);
			zedGraphControl.Selection.SelectionChangedEvent += new EventHandler(SeltctedCurvedChangedHandler);
			// Every cursor move runs CursorMoved, which rewrites the time and value labels and the
			// statistics panel.
			zedGraphControl.GraphPane.CursorList.MoveCursorEvent += new CursorLineList.ZedMoveCursorEventHandler(CursorMoved);
			// When no live sampling is running, this takes the branch that removes all curves,
			// keeps only axis 0 on each side and sets X to 0..5.
			ResetZedgraph();
			InitCursorChooseSet();
		}

		/// <summary>
		/// Checked handler of panButton: the left button switches from drag-zoom to panning. Every
		/// other toolbar handler unchecks panButton, which raises Unchecked and undoes this.
		/// </summary>
		public void enablePanBtn(object sender, RoutedEventArgs e)//平移开关按钮打开，开启图像平移功能
		{
			panButton.Background = new SolidColorBrush(Colors.LightSkyBlue);//颜色修改
			zedGraphControl.PanButtons = System.Windows.Forms.MouseButtons.Left;
			zedGraphControl.ZoomButtons = System.Windows.Forms.MouseButtons.None;
			zedGraphControl.isHand = true;
		}

		/// <summary>
		/// Drag-zoom returns to the left button and panning moves to the middle button, not the
		/// right button the constructor assigned.
		/// </summary>
		public void disablePanBtn(object sender, RoutedEventArgs e)//平移开关按钮关闭
		{
			panButton.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 221, 221, 221));//变灰
			zedGraphControl.ZoomButtons = System.Windows.Forms.MouseButtons.Left;
			zedGraphControl.PanButtons = System.Windows.Forms.MouseButtons.Middle;
			zedGraphControl.isHand = false;
		}

		/// <summary>
		/// Stores the panel so ShowSampleTab can add it again later; it has to run before
		/// ShowSampleTab, which adds the stored instance as it is.
		/// </summary>
		public void BindSampleTab(SampleTabCtrl sample)//将采样面板加载到曲线显示空间中
		{
			this.mySampleTab = sample;
			this.subgrid.Children.Clear();
			this.subgrid.Children.Add(mySampleTab);
		}

		public void BindAnaylTab(CurveAnalyTabCtrl anayl)//将曲线分析面板加载到曲线显示空间中
		{
			this.myAnalyTab = anayl;
			this.subgrid.Children.Clear();
			this.subgrid.Children.Add(myAnalyTab);
		}

		/// <summary>
		/// subgrid shows one panel at a time; clearing first keeps the analysis panel from staying
		/// underneath.
		/// </summary>
		public void ShowSampleTab()//显示采样控制面板
		{
			if (this.subgrid.Children.Count != 0)
			{
				this.subgrid.Children.Clear();
			}
			this.subgrid.Children.Add(mySampleTab);
		}

		public void ShowAnaylTab()//显示曲线分析面板
		{
			if (this.subgrid.Children.Count != 0)
			{
				this.subgrid.Children.Clear();
			}
			this.subgrid.Children.Add(myAnalyTab);
		}

		//控制面板切换事件*********************************
		private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Index 0 is the Sample tab and 1 the Analysis tab, in XAML order. The panel is
			// swapped first, then ManageSampleAnalyzeChange switches the channel source and resets
			// cursors and popups.
			switch (this.tabControl.SelectedIndex)
			{
				case 0:
					this.ShowSampleTab();
					this.ManageSampleAnalyzeChange(false);
					break;
				case 1:
					this.ShowAnaylTab();
					this.ManageSampleAnalyzeChange(true);
					break;
			}
		}

		//曲线选择事件
		void SeltctedCurvedChangedHandler(object sender, EventArgs e)
		{
			// Selection.Line is one shared style, so each pass overwrites it and the last curve in
			// the selection decides the highlight colour; width 3 makes selected lines stand out.
			Selection selection = (Selection)sender;//被选中的曲线集
			for (int i = 0; i < selection.Count; ++i)
			{
				Selection.Line.Color = selection[i].Color;
				Selection.Line.Width = 3;
			}
		}
		/// <summary>
		/// 定时器，定时更新采样波形
		/// </summary>
		private void UpdateZedGraph_Sample(object sender, EventArgs e)
		{
			// Dropping the tick keeps redraws from piling up on the dispatcher when a redraw takes
			// longer than the interval.
			if (isUpdating)
			{
				System.Diagnostics.Debug.WriteLine("Ignore     " + DateTime.Now.ToString("mm:ss.fff"));
				return;
			}
			else
			{
				this.Dispatcher.BeginInvoke(new Action(() =>
				{
					isUpdating = true;
					try
					{
						// After this call sampleData holds one buffer per switched-on channel, in
						// the same order the curves were bound to it in
						// ZedGraphStartConfig_Sample.
						channelCtrl.channelComCtrl.UpdateSamplePoints();//请求服务器→获取采样曲线数据
						// Checked before any indexing, because the trigger check and the X scroll
						// below both read the last point of channel 0.
						if (channelCtrl.channelComCtrl.sampleData.Count == 0
						|| channelCtrl.channelComCtrl.sampleData[0].Count == 0)
						{//采样点为空时，不进行图像更新，直接退出
						 //当无故重复画曲线过程时，先出此判断，避免函数继续执行导致卡机，特别注意channelComCtrl.sampleData[0]
							return;
						}
						//事件触发设置点判断
						if (eventTriggerSetData.IsEventTriggerSetOn)
						{
							// Trigger conditions are tested against the newest point before the
							// chart is redrawn.
							this.SampleEventStop();
						}
						//采样点不为0→根据数据个数修改显示，采样窗口时间滚动切换，延时0.2s画一次
						if (channelCtrl.channelComCtrl.sampleData[0].Count == 0)//是否为第1通道有数据，否则直接return
						{
							return;
						}
						double temp;//当前采样数据中的最后一个时间值（横坐标最大值）
						// The newest X of channel 0 stands for the latest time of all channels.
						temp = channelCtrl.channelComCtrl.sampleData[0][channelCtrl.channelComCtrl.sampleData[0].Count - 1].X;
						zedGraphControl.ScrollMaxX = temp;
						//判断实时采样数据图是否超过当前图像的可视范围，超过则将窗口零时刻右移，使新增采样点显示在窗口最右侧
						if (temp > zedGraphControl.GraphPane.XAxis.Scale.Max)
						{//左x轴右移
							zedGraphControl.GraphPane.XAxis.Scale.Min += (temp - zedGraphControl.GraphPane.XAxis.Scale.Max);
							zedGraphControl.GraphPane.XAxis.Scale.Max = temp;
							// Scrolling back is limited to the oldest point still held in channel
							// 0's rolling buffer.
							zedGraphControl.ScrollMinX = channelCtrl.channelComCtrl.sampleData[0][0].X;
							// AxisChange recomputes every auto-scaled axis, Y included, so the
							// separate Y check below is only needed when X did not move.
							zedGraphControl.AxisChange();
						}
						else
						{//Y轴检查
							bool needChangeAxis = false;//是否需要更改Y轴坐标范围
							// ii=0 checks YAxisList[0], ii=1 Y2AxisList[0], ii=2 YAxisList[1],
							// ii=3 Y2AxisList[1]. Only the newest point of each channel is
							// compared, and the first one outside its axis range ends the loop.
							for (int ii = 0; ii < channelCtrl.channelComCtrl.sampleData.Count; ++ii)
							{
								int lastIndex = channelCtrl.channelComCtrl.sampleData[ii].Count - 1;
								double yTemp = channelCtrl.channelComCtrl.sampleData[ii][lastIndex].Y;
								int zedIndex = ii / 2;//对应通道在pane.YAxisList和pane.Y2AxisList里的Index
								if (ii % 2 == 0)
								{//奇数
								 //判断是否超过Left YAxis的范围
									if (yTemp > zedGraphControl.GraphPane.YAxisList[zedIndex].Scale.Max
										|| yTemp < zedGraphControl.GraphPane.YAxisList[zedIndex].Scale.Min)
									{
										needChangeAxis = true;
										break;
									}
								}
								else
								{
									//判断是否超过Right Y2Axis的范围
									if (yTemp > zedGraphControl.GraphPane.Y2AxisList[zedIndex].Scale.Max
										|| yTemp < zedGraphControl.GraphPane.Y2AxisList[zedIndex].Scale.Min)
									{
										needChangeAxis = true;
										break;
									}
								}
							}
							if (needChangeAxis)
							{
								// One AxisChange covers all axes, however many channels left their
								// range.
								zedGraphControl.AxisChange();
							}
						}
						// Refresh runs on every tick even without an axis change, because new
						// points still have to be painted.
						zedGraphControl.Refresh();
					}
					catch (System.Exception)
					{
						Debug.WriteLine("ServoCtrlAndGraph.UpdateZedGraph出错！");
					}
					finally
					{
						isUpdating = false;
					}
				}));

			}
		}
		/// <summary>
		/// Has two modes. While sampling on the sample page, curves stay bound to the live buffers
		/// and only the buffers are emptied, so plotting restarts from new data. Otherwise all
		/// curves, graph objects and extra axes are removed and X goes back to 0..5.
		/// </summary>
		private void ResetZedgraph()
		{
			GraphPane pane = this.zedGraphControl.GraphPane;
			if (channelCtrl.IsSampling && !m_isCurveAnalyzePage)
			{
				//当前处于采样状态(但必须处于正常采样界面)，清理采样点数据，复位坐标，不清数据缓存
				foreach (RollingPointPairList _l in channelCtrl.channelComCtrl.sampleData)
				{
					_l.Clear();
					zedGraphControl.ScrollMinX = pane.XAxis.Scale.Min;
				}
			}
			else
			{
				pane.CurveList.Clear();
				pane.GraphObjList.Clear();
				//z判断获取得到的标度类型
				pane.Y2Axis.IsVisible = false;
				// RemoveRange(1, Count - 1) keeps index 0 of each list: channels 0 and 1 reuse
				// those axes and other methods index YAxisList[0] directly. With only one axis it
				// removes nothing.
				pane.YAxisList.RemoveRange(1, pane.YAxisList.Count - 1);
				pane.Y2AxisList.RemoveRange(1, pane.Y2AxisList.Count - 1);

				zedGraphControl.RestoreScale(pane);                         //重置坐标
				pane.XAxis.Scale.Max = 5;
				pane.XAxis.Scale.Min = 0;
			}
			// Clearing both flags keeps the next time/frequency switch from restoring cursor
			// positions left from older curves.
			linesExist = freqExist = false;
			zedGraphControl.AxisChange();
			zedGraphControl.Refresh();
		}

		/// <summary>
		/// 点击开始采样后各类控件初始化，并初始化显示控件zedgraph
		/// </summary>
		/// <param name="cycle">获取的当前采样周期</param>
		private int ZedGraphStartConfig_Sample(ref int cycle)
		{
			// Clears the chart before sending the start command, so a failed start still leaves an
			// empty chart. Returns 0 when curves were built and -1 otherwise.
			GraphPane pane = this.zedGraphControl.GraphPane;
			pane.CurveList.Clear();
			pane.GraphObjList.Clear();
			//清空标度相关属性
			pane.Y2Axis.IsVisible = false;
			pane.YAxisList.RemoveRange(1, pane.YAxisList.Count - 1);
			pane.Y2AxisList.RemoveRange(1, pane.Y2AxisList.Count - 1);

			// A negative result means the start failed; -3 is the only code with its own message.
			// A non-negative result is not used beyond that test.
			int multiple = channelCtrl.StartSampleCmd(cycle);
			if (multiple >= 0)
			{
				// _i counts only switched-on channels, so curves, buffers and axes follow the
				// compacted order. With channels 0, 2 and 3 on, they become _i 0, 1, 2 on
				// YAxis[0], Y2Axis[0] and YAxis[1].
				int _i = 0;
				for (int ii = 0; ii < channelCtrl.channelArray.Length; ++ii)
				{
					if (channelCtrl.channelArray[ii].switchOn)
					{
						System.Drawing.Color tempColor = System.Drawing.Color.FromArgb(
							channelCtrl.channelArray[ii].lineColor.A,
							channelCtrl.channelArray[ii].lineColor.R,
							channelCtrl.channelArray[ii].lineColor.G,
							channelCtrl.channelArray[ii].lineColor.B);
						// The curve is bound straight to the live RollingPointPairList, so points
						// added by UpdateSamplePoints need only a refresh to appear.
						LineItem myCurve =
								pane.AddCurve("Curve" + ii.ToString(),//图例标示
									channelCtrl.channelComCtrl.sampleData[_i],//曲线数据
										tempColor,//曲线颜色
											  SymbolType.None);//符号类型
						myCurve.Line.IsOptimizedDraw = true;//白天被遮挡遮挡问题
						if (!channelCtrl.channelArray[ii].isDisplay)
						{//不显示
							myCurve.IsVisible = false;//此曲线对象是否显示，可让用户选择曲线是否可见
						}
						int zedIndex = _i / 2;//对应通道在pane.YAxisList和pane.Y2AxisList里的Index
						myCurve.YAxisIndex = zedIndex;
						// Odd positions go to the right side. Positions 0 and 1 reuse axis 0 of
						// each list; from 2 on, one axis is appended per channel, and since _i
						// grows by one the new axis lands at zedIndex (at _i=2 YAxisList grows to
						// 2 entries and index 1 is used).
						if (_i % 2 == 1)
						{//奇数，使用右侧Y2轴，需新建
							if (_i > 1)
							{//第一个YAxis或Y2Axis提前创建，没有额外创建
								Y2Axis _y2 = new Y2Axis();
								// A hidden channel also hides its own axis, since each axis
								// carries exactly one curve.
								_y2.IsVisible = myCurve.IsVisible;
								_y2.Title.IsVisible = false;
								pane.Y2AxisList.Add(_y2);
								_y2.Color = tempColor;
								_y2.MajorTic.Color = tempColor;
								_y2.MinorTic.Color = tempColor;
								_y2.Scale.FontSpec.Size = 11;
							}
							// IsY2Axis and YAxisIndex together select Y2AxisList[zedIndex];
							// without the flag the index would point into the left list.
							myCurve.IsY2Axis = true;//注意！
							pane.Y2AxisList[zedIndex].IsVisible = myCurve.IsVisible;//转换为用户选择可见性
							pane.Y2AxisList[zedIndex].MajorTic.IsInside = false;//主坐标刻度向内
							pane.Y2AxisList[zedIndex].MinorTic.IsInside = false;//细坐标刻度向内
							pane.Y2AxisList[zedIndex].MajorTic.IsOpposite = false;//主坐标刻度指向中心
							pane.Y2AxisList[zedIndex].MinorTic.IsOpposite = false;//细坐标向中心
							pane.Y2AxisList[zedIndex].MajorGrid.IsZeroLine = false;//不画0纵坐标线
							pane.Y2AxisList[zedIndex].MajorTic.Color = tempColor;
							pane.Y2AxisList[zedIndex].Scale.FontSpec.FontColor = tempColor;
						}
						else
						{
							if (_i > 1)
							{//第一个YAxis或Y2Axis提前创建，没有额外创建
								YAxis _y = new YAxis();
								_y.IsVisible = myCurve.IsVisible;
								_y.Title.IsVisible = false;
								pane.YAxisList.Add(_y);
								_y.Color = tempColor;
								_y.MajorTic.Color = tempColor;
								_y.MinorTic.Color = tempColor;
								_y.Scale.FontSpec.Size = 11;
							}
							pane.YAxisList[zedIndex].IsVisible = myCurve.IsVisible;
							pane.YAxisList[zedIndex].MajorTic.IsInside = false;//主坐标刻度向内
							pane.YAxisList[zedIndex].MinorTic.IsInside = false;//细坐标刻度向内
							pane.YAxisList[zedIndex].MajorTic.IsOpposite = false;//主坐标刻度指向中心
							pane.YAxisList[zedIndex].MinorTic.IsOpposite = false;//细坐标向中
							pane.YAxisList[zedIndex].MajorGrid.IsZeroLine = false;
							pane.YAxisList[zedIndex].Scale.FontSpec.FontColor = tempColor;
						}
						++_i;//因为Axis（X,Y,Y2）跟CurveList没有关系
					}
				}

				// A fixed 0..5 window with major step 1 and minor step 0.2 gives five major
				// divisions; the live scroll keeps this width as data arrives.
				zedGraphControl.RestoreScale(pane);//采样周期变化，采样点数变化，横坐标单个区间显示时间变化
				pane.XAxis.Scale.Max = 5;
				pane.XAxis.Scale.Min = 0;
				pane.XAxis.Scale.MajorStep = 1;
				pane.XAxis.Scale.MinorStep = 0.2;
				zedGraphControl.AxisChange();			//自动调整当前坐标区域大小，使所有图像显示出来
				zedGraphControl.Refresh();

				return 0;
			}
			else
			{
				if (multiple == -3)
				{//代表采样周期过小
					bool ret1 = ModalDialogHandler.Instance.ShowModalWindow(GaldeVik.Properties.ResourceString.Error, GaldeVik.Properties.ResourceString.SamplingPeriodTooSmall1
						+ cycle.ToString() + GaldeVik.Properties.ResourceString.SamplingPeriodTooSmall2, EDialogTheme.WARNING);
				}
				// -1 tells StartStopSample not to start the timer.
				return -1;
			}
		}
		/// <summary>
		/// 光标及数值显示面板信息修改
		/// </summary>
		private void InitCursorShowSet()
		{
			// Recomputes the axes, puts both cursors back in their starting place and invalidates
			// so the control repaints on its next paint pass.
			zedGraphControl.AxisChange();
			zedGraphControl.GraphPane.CursorList.Reset();
			zedGraphControl.Invalidate();
		}
		/// <summary>
		/// 光标数据通道选择面板使能初始化
		/// </summary>
		private void InitCursorChooseSet()
		{
			// All channel buttons are disabled first, then enabled for displayed channels. In
			// analysis mode button ii follows loaded curve ii, and an index error for one curve is
			// logged without stopping the others.
			if (m_isCurveAnalyzePage)
			{
				for (int ii = 0; ii < cursorChooseSet.rbtn_CursorChSet.Length; ++ii)
				{
					cursorChooseSet.rbtn_CursorChSet[ii].IsEnabled = false;
				}
				for (int ii = 0; ii < curveCtrl.channelArray.Count; ++ii)
				{
					try
					{
						if (curveCtrl.channelArray[ii].isDisplay)
						{
							cursorChooseSet.rbtn_CursorChSet[ii].IsEnabled = true;
						}
					}
					catch (Exception e)
					{
						Log4NetWrapper.Instance.LogInfo("SignalGraphPage", "InitCursorChooseSet()", e.Message);
					}
				}
			}
			else
			{
				for (int ii = 0; ii < cursorChooseSet.rbtn_CursorChSet.Length; ++ii)
				{
					cursorChooseSet.rbtn_CursorChSet[ii].IsEnabled = false;
				}
				// Sample mode walks channelArray only until the first switched-off channel, so
				// only the leading run of switched-on channels can enable buttons; errors here are
				// rethrown.
				for (int ii = 0; ii < channelCtrl.channelArray.Length; ++ii)
				{
					try
					{
						if (channelCtrl.channelArray[ii].switchOn)
						{
							if (channelCtrl.channelArray[ii].isDisplay)
							{
								cursorChooseSet.rbtn_CursorChSet[ii].IsEnabled = true;
							}
						}
						else
						{
							break;
						}
					}
					catch (Exception)
					{

						throw;
					}

				}
			}
		}
		/// <summary>
		/// Disables and unchecks every channel button, leaving no cursor channel selected.
		/// </summary>
		private void ResetCursorChooseSet()
		{
			for (int ii = 0; ii < cursorChooseSet.rbtn_CursorChSet.Length; ++ii)
			{
				cursorChooseSet.rbtn_CursorChSet[ii].IsEnabled = false;
				cursorChooseSet.rbtn_CursorChSet[ii].IsChecked = false;
			}
		}

		/// <summary>
		/// 光标移动时实时更新信息记录界面
		/// </summary>
		private void CursorMoved()
		{
			// Reads cursor positions from the chart, writes the t and y labels, then rebuilds the
			// statistics panel from the live buffers (Sample tab) or the loaded curves (Analysis
			// tab).
			double tStart1, tEnd1;
			double x1mm = zedGraphControl.GraphPane.CursorList.X1Pos;//光标1时间坐标
			double x2mm = zedGraphControl.GraphPane.CursorList.X2Pos;//光标2时间坐标
			double y1mm = zedGraphControl.GraphPane.CursorList.Y1Pos;//光标1值坐标
			double y2mm = zedGraphControl.GraphPane.CursorList.Y2Pos;//光标2值坐标
			double y1 = zedGraphControl.GraphPane.CursorList.Y1posPix;//光标1数据
			double y2 = zedGraphControl.GraphPane.CursorList.Y2posPix;//光标2数据
			double deltaX = zedGraphControl.GraphPane.CursorList.XDiff;//光标之间时间差
			// Frequency of the cursor spacing: a Δt of 0.020 gives f = 50.000. With both cursors
			// at the same X, double division gives infinity rather than throwing.
			double delta = 1 / deltaX;
			double deltaY = zedGraphControl.GraphPane.CursorList.YDiff;//光标之间数据差
			tLabel.Text = "t1: " + x1mm.ToString("F3") + "\t" + "t2: " + x2mm.ToString("F3") + "\t"
				+ "Δt: " + deltaX.ToString("F3") + "\t" + "f: " + delta.ToString("F3");
			yLabel.Text = "y1: " + y1mm.ToString("F3") + "\t" + "y2: " + y2mm.ToString("F3") + "\t"
			+ "Δy: " + deltaY.ToString("F3");
			string str = "";
			// Setting Text removes the previous statistics runs before new ones are appended.
			GraphTipsForm.tLabel.Text = "";
			int tipCtrlCount = 0;
			int numSelectCtrl = 0;
			IList<PointPairList> sampleDatatemp;

			List<RollingPointPairList> channelComCtrlTemp;
			IList<PointPairList> someSampleDatas = new List<PointPairList>();
			PointPairList newSampleDatas = new PointPairList();
			sampleDatatemp = curveCtrl.sampleDatas;
			//获取光标区域数值，交换值，保证t2>t1
			if (x2mm <= x1mm)
			{
				tStart1 = x2mm;
				tEnd1 = x1mm;
			}
			else
			{
				tStart1 = x1mm;
				tEnd1 = x2mm;
			}//交换完毕
			try
			{
				if (tabControl.SelectedIndex == 0)
				{
					// curveLength is the channelArray index used for a buffer's colour and
					// isDisplay check; it advances on every path through the loop body, the
					// continue paths included.
					channelComCtrlTemp = channelCtrl.channelComCtrl.sampleData;
					int curveLength = 0;
					if (channelComCtrlTemp != null)
					{
						foreach (var currentChannel in channelComCtrlTemp)
						{
							if (currentChannel != null && currentChannel.mbuffer[0] != null)
							{
								var points = currentChannel.GetPointPairs();
								if (points == null || points.Length == 0) { curveLength++; continue; }
								var listPoints = points.ToList();
								var allTempPointPairs = listPoints.Where(p => p == null).ToList();
								//select pointpair between tStart1 and tEnd1
								var filteredPointPairs = listPoints.Where(p =>
																p != null && p.X >= tStart1 && p.X <= tEnd1).ToList();
								if (filteredPointPairs.Count() > 0)
								{
									// Points with Y 1, 3 and 2 inside the interval give Min 1.000,
									// Max 3.000, Avg 2.000 and Diff 2.000.
									str = "Min: " + filteredPointPairs.Min(point => point.Y).ToString("F3") +
									"  Max: " + filteredPointPairs.Max(point => point.Y).ToString("F3") +
									"  Avg:" + (filteredPointPairs.Sum(point => point.Y) / filteredPointPairs.Count).ToString("F3") +
									"  Diff:" + (filteredPointPairs.Max(point => point.Y) - filteredPointPairs.Min(point => point.Y)).ToString("F3");
									Run runTemp = new Run(str + "\r\n");
									Brush colorTemp = new SolidColorBrush(channelCtrl.channelArray[curveLength].lineColor);
									runTemp.Foreground = colorTemp;
									// Statistics are computed for every buffer but appended only
									// for displayed channels, each line in its channel colour.
									if (channelCtrl.channelArray[curveLength].isDisplay)
										this.GraphTipsForm.tLabel.Inlines.Add(runTemp);
								}
								else { curveLength++; continue; }
							}
							curveLength++;
						}
					}
				}
				else sampleDatatemp = curveCtrl.sampleDatas;

			}
			catch (Exception e)
			{
				// A failure is logged; the t and y labels written above stay updated.
				Log4NetWrapper.Instance.LogInfo("SignalGraphPage", "CursorMoved()", e.Message);
			}


			try
			{
				if (tabControl.SelectedIndex == 1)
				{
					// Covers at most 8 loaded curves. varTemp and tipCtrlCount start at 0 and rise
					// once per pass, so they always index the same curve.
					for (int varTemp = 0; varTemp < 8 && tipCtrlCount < sampleDatatemp.Count; varTemp++)
					{
						if ((tabControl.SelectedIndex == 0 && channelCtrl.channelArray[tipCtrlCount].isDisplay)
							|| (tabControl.SelectedIndex == 1 && curveCtrl.channelArray[tipCtrlCount].isDisplay))
						{
							double tStart3, tEnd3;//交换值，保证t2>t1
							if (x2mm <= x1mm)
							{
								tStart3 = x2mm;
								tEnd3 = x1mm;
							}
							else
							{
								tStart3 = x1mm;
								tEnd3 = x2mm;
							}//交换完毕
							//select pointpair between tStart3 and tEnd3
							if (sampleDatatemp.Count() > 0 && sampleDatatemp[varTemp] != null)
							{
								// Same inclusive filter and statistics as the sample branch,
								// applied to curveCtrl.sampleDatas.
								var filteredPointPairs = sampleDatatemp[varTemp].Where(p =>
																p.X >= tStart3 && p.X <= tEnd3).ToList();
								if (filteredPointPairs.Count() > 0)
								{
									str = "Min: " + filteredPointPairs.Min(point => point.Y).ToString("F3") +
									"  Max: " + filteredPointPairs.Max(point => point.Y).ToString("F3") +
									"  Avg:" + (filteredPointPairs.Sum(point => point.Y) / filteredPointPairs.Count).ToString("F3") +
									"  Diff:" + (filteredPointPairs.Max(point => point.Y) - filteredPointPairs.Min(point => point.Y)).ToString("F3");
									Run runTemp = new Run(str + "\r\n");
									Brush colorTemp;
									if (tabControl.SelectedIndex == 0)
										colorTemp = new SolidColorBrush(channelCtrl.channelArray[varTemp].lineColor);
									else
										colorTemp = new SolidColorBrush(curveCtrl.channelArray[varTemp].lineColor);
									runTemp.Foreground = colorTemp;
									this.GraphTipsForm.tLabel.Inlines.Add(runTemp);
								}
							}
						}
						tipCtrlCount++;
					}
				}
			}
			catch (Exception e)
			{
				Log4NetWrapper.Instance.LogInfo("SignalGraphPage", "CursorMoved()", e.Message);
			}
		}

		/// <summary>
		/// 自定义数值提示信息: the tooltip for the point under the mouse, its time and value in the
		/// same format as the cursor labels.
		/// </summary>
		private string MyPointValueHandler(ZedGraphControl sender, GraphPane pane, CurveItem curve, int iPt)
		{
			PointPair pt = curve.Points[iPt];
			return "t: " + pt.X.ToString("F3") + "\t" + "y: " + pt.Y.ToString("F3");
		}

		/// <summary>
		/// 鼠标移动事件,弃用
		/// </summary>
		private bool zedGraphControl_MouseMoveEvent(ZedGraphControl sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Returning false leaves ZedGraph's own mouse-move handling in effect.
			return false;
		}

		/// <summary>
		/// 当Y通道轴组设置界面状态变更时，保证界面充满之前的状态
		/// </summary>
		private void InitYScopeGroupSet()
		{
			// Four checkbox rows, one per Y range group, with column ii for channel ii. All are
			// disabled, then enabled for displayed channels under the same walk rules as
			// InitCursorChooseSet, except that errors propagate in both modes.
			for (int ii = 0; ii < YAxisGroupSetCtrl.yAxis_Group1.Length; ++ii)
			{
				YAxisGroupSetCtrl.yAxis_Group1[ii].IsEnabled = false;
				YAxisGroupSetCtrl.yAxis_Group2[ii].IsEnabled = false;
				YAxisGroupSetCtrl.yAxis_Group3[ii].IsEnabled = false;
				YAxisGroupSetCtrl.yAxis_Group4[ii].IsEnabled = false;
			}
			if (m_isCurveAnalyzePage)
			{
				for (int ii = 0; ii < curveCtrl.channelArray.Count; ++ii)	//此为使能轴组集控件
					{
					try
					{
						if (curveCtrl.channelArray[ii].isDisplay)	
						{
							YAxisGroupSetCtrl.yAxis_Group1[ii].IsEnabled = true;
							YAxisGroupSetCtrl.yAxis_Group2[ii].IsEnabled = true;
							YAxisGroupSetCtrl.yAxis_Group3[ii].IsEnabled = true;
							YAxisGroupSetCtrl.yAxis_Group4[ii].IsEnabled = true;
						}
					}
					catch (Exception)
					{

						throw;
					}

				}
			}
			else
			{
				for (int ii = 0; ii < channelCtrl.channelArray.Length; ++ii)
				{
					try
					{
						if (channelCtrl.channelArray[ii].switchOn)//当前通道处于站使用状态
						{
							if (channelCtrl.channelArray[ii].isDisplay)//当前通道被选中显示
							{
								YAxisGroupSetCtrl.yAxis_Group1[ii].IsEnabled = true;
								YAxisGroupSetCtrl.yAxis_Group2[ii].IsEnabled = true;
								YAxisGroupSetCtrl.yAxis_Group3[ii].IsEnabled = true;
								YAxisGroupSetCtrl.yAxis_Group4[ii].IsEnabled = true;
							}
						}
						else
						{
							break;
						}
					}
					catch (Exception)
					{

						throw;
					}
				}
			}
		}

		/// <summary>
		/// Y轴轴组集界面点击确定时状态修改
		/// </summary>
		private void YAxisScopeGroupSet()
		{
			// temp is the number of channels to assign: every loaded curve, or the leading run of
			// switched-on channels in sample mode.
			int temp = curveCtrl.channelArray.Count;
			if (!m_isCurveAnalyzePage)
			{
				temp = 0;
				for (int ii = 0; ii < channelCtrl.channelArray.Length; ++ii)
				{
					if (channelCtrl.channelArray[ii].switchOn)//有值，为null表示不通道不显示
						++temp;
					else break;
				}
			}

			for (int ii = 0; ii < temp; ++ii)
			{
				int jj = ii;//注意跳出
				// Stops once a channel has no left axis pair, e.g. ii=4 with two left axes. This
				// return also skips the rescale call at the end.
				if (ii / 2 >= this.zedGraphControl.GraphPane.YAxisList.Count) return;
				// The first checked group wins in order 1..4 and none checked means group 0. With
				// ii=3 and group 2 checked, Y2AxisList[1].AxisRangeGroupSet becomes 2.
				if (YAxisGroupSetCtrl.yAxis_Group1[jj].IsChecked == false &&
						YAxisGroupSetCtrl.yAxis_Group2[jj].IsChecked == false &&
						YAxisGroupSetCtrl.yAxis_Group3[jj].IsChecked == false &&
						YAxisGroupSetCtrl.yAxis_Group4[jj].IsChecked == false)
				{//全部未选中，默认选中0号区
					if (ii % 2 == 0)
					{
						this.zedGraphControl.GraphPane.YAxisList[ii / 2].AxisRangeGroupSet = 0;
					}
					else if (ii % 2 == 1)
					{
						this.zedGraphControl.GraphPane.Y2AxisList[ii / 2].AxisRangeGroupSet = 0;
					}
				}
				else if (YAxisGroupSetCtrl.yAxis_Group1[jj].IsChecked == true)
				{
					if (ii % 2 == 0)
					{
						this.zedGraphControl.GraphPane.YAxisList[ii / 2].AxisRangeGroupSet = 1;
					}
					else if (ii % 2 == 1)
					{
						this.zedGraphControl.GraphPane.Y2AxisList[ii / 2].AxisRangeGroupSet = 1;
					}
				}
				else if (YAxisGroupSetCtrl.yAxis_Group2[jj].IsChecked == true)
				{
					if (ii % 2 == 0)
					{
						this.zedGraphControl.GraphPane.YAxisList[ii / 2].AxisRangeGroupSet = 2;
					}
					else if (ii % 2 == 1)
					{
						this.zedGraphControl.GraphPane.Y2AxisList[ii / 2].AxisRangeGroupSet = 2;
					}
				}
				else if (YAxisGroupSetCtrl.yAxis_Group3[jj].IsChecked == true)
				{
					if (ii % 2 == 0)
					{
						this.zedGraphControl.GraphPane.YAxisList[ii / 2].AxisRangeGroupSet = 3;
					}
					else if (ii % 2 == 1)
					{
						this.zedGraphControl.GraphPane.Y2AxisList[ii / 2].AxisRangeGroupSet = 3;
					}
				}
				else if (YAxisGroupSetCtrl.yAxis_Group4[jj].IsChecked == true)
				{
					if (ii % 2 == 0)
					{
						this.zedGraphControl.GraphPane.YAxisList[ii / 2].AxisRangeGroupSet = 4;
					}
					else if (ii % 2 == 1)
					{
						this.zedGraphControl.GraphPane.Y2AxisList[ii / 2].AxisRangeGroupSet = 4;
					}
				}
			}
			// Rescales through the default-scale handler with the current cursor positions so the
			// new grouping shows at once.
			DefaultScopeZedBtn_Click(this, null);
		}

		/// <summary>
		/// 曲线分组界面切换，管理采样控制界面和曲线分析界面的各种状态切换
		/// </summary>
		/// <param name="isToCurveAnalyze">当前是否为曲线分析界面</param>
		public void ManageSampleAnalyzeChange(bool isToCurveAnalyze)
		{
			// Does nothing when the mode is unchanged, so selecting the same tab again does not
			// reset cursors.
			if (m_isCurveAnalyzePage == isToCurveAnalyze)
			{//已进入当前界面，直接退出
				return;
			}
			m_isCurveAnalyzePage = isToCurveAnalyze;
			//是否为曲线分析页面，均检查当前频域时域控制状态
			if (m_isCurveAnalyzePage)
			{//曲线分析界面
				// Leaving the flag false makes the next non-reset FrequencyTimeZoneChanged call
				// compute the spectrum.
				m_curZoneIsFreq = false;
			}
			//专属于两界面的光标及数值显示面板信息修改
			InitCursorShowSet();
			//光标数据通道选择面板使能初始化
			InitCursorChooseSet();
			//Y轴轴组集界面点击确定时状态修改
			InitYScopeGroupSet();
		}

		/// <summary>
		/// 响应启动停止采样按钮事件
		/// </summary>
		public int StartStopSample(bool isStart, ref int cycle)
		{
			// Start returns 0 only after the chart was rebuilt and the timer started; a failed
			// start returns -1. Stop only halts the timer, so the last curves and data stay on the
			// chart.
			if (isStart)
			{//采样界面启动采样，传入当前采样周期值；或曲线分析界面直接查看采样界面数据
				int ret = this.ZedGraphStartConfig_Sample(ref cycle);//反馈获取的采样周期
				if (ret != -1)
				{
					InitCursorChooseSet();//采样相关控件使能初始化
					InitYScopeGroupSet();
					timer.Start();
					this.zedGraphControl.IsShowPointValues = false; //开始采样的时候关闭显示坐标点
					// A new run starts with no trigger countdown left from the previous one.
					waitTriggerStop = 0;
					return ret;
				}
			}
			else
			{//中断采样
				this.timer.Stop();
				this.zedGraphControl.IsShowPointValues = true; //中断采样的时候可以打开显示坐标点
				return 0;
			}
			return -1;
		}

		/// <summary>
		/// 根据设置界面设置，曲线显示界面实时变化
		/// </summary>
		/// <param name="sigCnt">发送变化的数据</param>
		public void CurveDisplayChanged(int sigCnt)
		{
			// sigCnt is the number of channel entries to apply; nothing changes if the source has
			// fewer entries than that.
			if (this.zedGraphControl.GraphPane.CurveList.Count == 0) return;
			Channels[] curChannelArray;
			if (m_isCurveAnalyzePage)
			{
				curChannelArray = curveCtrl.channelArray.ToArray();
			}
			else
			{
				curChannelArray = channelCtrl.channelArray;
			}
			if (curChannelArray == null || curChannelArray.Length < sigCnt)
			{
				return;
			}
			// myI advances only for switched-on channels, matching the compacted curve order: with
			// channel 0 off and channel 1 on, channel 1 drives curve 0.
			int myI = 0;
			for (int ii = 0; ii < sigCnt
				&& myI < this.zedGraphControl.GraphPane.CurveList.Count; ++ii)
			{
				if (curChannelArray[ii].switchOn)
				{
					CurveItem myCurve = this.zedGraphControl.GraphPane.CurveList[myI];
					GraphPane pane = zedGraphControl.GraphPane;
					// Each axis carries exactly one curve, so the axis shows or hides together
					// with its curve.
					if (curChannelArray[ii].isDisplay)
					{
						myCurve.IsVisible = true;
						if (myCurve.IsY2Axis)
						{
							pane.Y2AxisList[myCurve.YAxisIndex].IsVisible = true;//主要出错点
						}
						else
						{
							pane.YAxisList[myCurve.YAxisIndex].IsVisible = true;
						}
					}
					else
					{
						myCurve.IsVisible = false;//主要出错点
						if (myCurve.IsY2Axis)
						{
							pane.Y2AxisList[myCurve.YAxisIndex].IsVisible = false;//主要出错点
						}
						else
						{
							pane.YAxisList[myCurve.YAxisIndex].IsVisible = false;
						}
					}
					++myI;
				}
			}
			zedGraphControl.Refresh();
			// Rebuilds the statistics panel so a hidden channel drops out and a shown one appears.
			CursorMoved();
		}

		/// <summary>
		/// 加载曲线文件
		/// </summary>
		/// <returns></returns>
		public bool LoadCurveEvent(string filePath)
		{
			//注意！对于未读取到数据的通道，之前解析文件头时已经将该通道标记为关闭isDisplay=false，关闭switchOn=false
			//之后，没有必须做CurveDisplayChanged，因为LoadCurveResultArray只包含打开的通道，关闭的通道没有数据！
			try
			{
				// Returns true only when the file was parsed and the chart rebuilt. A parse
				// failure shows an error dialog; an exception is only logged, and both return
				// false.
				if (curveCtrl.LoadCurveDataFromFile(filePath))//进程队列
				{
					InitZedGraphFromLoadCurveSet();
					InitCursorChooseSet();
				}
				else
				{
					ModalDialogHandler.Instance.ShowModalWindow(
						ResourceString.Error,
						ResourceString.FailedLoadingData,
						EDialogTheme.ERROR,
						ResourceString.OKButtonText);
					return false;
				}
				return true;
			}
			catch (Exception e)
			{
				Log4NetWrapper.Instance.LogInfo("SignalGraphPage", "LoadCurveEvent()", e.Message);
				return false;
			}
		}

		/// <summary>
		/// 成功导入曲线数据文件后，自动更新曲线显示
		/// </summary>
		/// <returns></returns>
		private void InitZedGraphFromLoadCurveSet()
		{
			// Same axis pairing as ZedGraphStartConfig_Sample, but every loaded curve gets one,
			// indexed by ii directly, and all axes are made visible; hidden channels only hide
			// their curve.
			GraphPane pane = this.zedGraphControl.GraphPane;

			// Resetting the flag makes the first toggle after a load compute the spectrum.
			this.m_curZoneIsFreq = false;
			linesExist = freqExist = false;

			pane.CurveList.Clear();
			pane.GraphObjList.Clear();
			//pane.YAxisList.Clear()会把第一个yAxis Clear掉，导致其他函数无法访问第0个yAxis
			//后期pane.Y2Axis.IsVisible = true;会导致不能更改在Y/Y2Axis通道可见变化
			pane.Y2Axis.IsVisible = false;//为了使第0个最大值点可显示

			pane.YAxisList.RemoveRange(1, pane.YAxisList.Count - 1);
			pane.Y2AxisList.RemoveRange(1, pane.Y2AxisList.Count - 1);

			for (int ii = 0; ii < curveCtrl.channelArray.Count; ++ii)
			{
				System.Drawing.Color tempColor = System.Drawing.Color.FromArgb(
					curveCtrl.channelArray[ii].lineColor.A,
					curveCtrl.channelArray[ii].lineColor.R,
					curveCtrl.channelArray[ii].lineColor.G,
					curveCtrl.channelArray[ii].lineColor.B);
				LineItem myCurve = pane.AddCurve("Curve" + ii.ToString(),//图例标示
									curveCtrl.sampleDatas[ii],//曲线数据
										tempColor,//曲线颜色
											SymbolType.None);//符号类型
				myCurve.Line.IsOptimizedDraw = true;//白天被遮挡遮挡问题
				int zedIndex = ii / 2;//对应通道在pane.YAxisList和pane.Y2AxisList里的Index
				myCurve.YAxisIndex = zedIndex;
				if (ii % 2 == 1)
				{//奇数，使用右侧Y2轴，需新建
					if (ii > 1)
					{//第一个YAxis或Y2Axis提前创建，没有额外创建
						Y2Axis _y2 = new Y2Axis();
						_y2.Title.IsVisible = false;
						this.zedGraphControl.GraphPane.Y2AxisList.Add(_y2);
						_y2.Color = tempColor;
						_y2.MajorTic.Color = tempColor;
						_y2.MinorTic.Color = tempColor;
						_y2.Scale.FontSpec.Size = 11;
					}
					myCurve.IsY2Axis = true;//注意！
					pane.Y2AxisList[zedIndex].IsVisible = true;//曲线分析时，所有线条和坐标轴必须可见，否则打开只显示部分
					pane.Y2AxisList[zedIndex].MajorTic.IsInside = false;//主坐标刻度向内
					pane.Y2AxisList[zedIndex].MinorTic.IsInside = false;//细坐标刻度向内
					pane.Y2AxisList[zedIndex].MajorTic.IsOpposite = false;//主坐标刻度指向中心
					pane.Y2AxisList[zedIndex].MinorTic.IsOpposite = false;//细坐标向中心
					pane.Y2AxisList[zedIndex].MajorGrid.IsZeroLine = false;//不画0纵坐标线
					pane.Y2AxisList[zedIndex].Scale.FontSpec.FontColor = tempColor;
				}
				else
				{
					if (ii > 1)
					{//第一个YAxis或Y2Axis提前创建，没有额外创建
						YAxis _y = new YAxis();
						_y.Title.IsVisible = false;
						this.zedGraphControl.GraphPane.YAxisList.Add(_y);
						_y.Color = tempColor;
						_y.MajorTic.Color = tempColor;
						_y.MinorTic.Color = tempColor;
						_y.Scale.FontSpec.Size = 11;
					}
					pane.YAxisList[zedIndex].IsVisible = true;
					pane.YAxisList[zedIndex].MajorTic.IsInside = false;//主坐标刻度向内
					pane.YAxisList[zedIndex].MinorTic.IsInside = false;//细坐标刻度向内
					pane.YAxisList[zedIndex].MajorTic.IsOpposite = false;//主坐标刻度指向中心
					pane.YAxisList[zedIndex].MinorTic.IsOpposite = false;//细坐标向中
					pane.YAxisList[zedIndex].MajorGrid.IsZeroLine = false;
					pane.YAxisList[zedIndex].Scale.FontSpec.FontColor = tempColor;
				}
				if (!curveCtrl.channelArray[ii].isDisplay)
				{//不显示
					myCurve.IsVisible = false;//此曲线对象是否显示，可让用户选择曲线是否可见
				}
			}

			// Axes are recomputed before the scale is restored.
			zedGraphControl.AxisChange();
			zedGraphControl.RestoreScale(pane);
		}

		/// <summary>
		/// 修改波形颜色的实时显示接口
		/// </summary>
		public void ChangeSelectedCurveColor(int chInd, System.Windows.Media.Color color)
		{
			// chInd is a curve index, not a channel index; its axis follows the same rule, so
			// curve 3 recolours Y2AxisList[1]. No refresh is done here.
			if (chInd >= 0 && chInd < this.zedGraphControl.GraphPane.CurveList.Count)
			{//有效值范围内，修改指定通道的曲线显示颜色
				CurveItem curItem = this.zedGraphControl.GraphPane.CurveList[chInd];
				System.Drawing.Color tempColor = System.Drawing.Color.FromArgb(
					color.A,
					color.R,
					color.G,
					color.B);

				curItem.Color = tempColor;

				int zdIdx = chInd / 2;
				//同步修改其所在的Y/Y2轴
				if (chInd % 2 == 0)
				{
					if (zdIdx < this.zedGraphControl.GraphPane.YAxisList.Count)
					{
						YAxis yAxis = this.zedGraphControl.GraphPane.YAxisList[zdIdx];
						yAxis.Color = tempColor;
						yAxis.MajorTic.Color = tempColor;
						yAxis.MinorTic.Color = tempColor;
						yAxis.Scale.FontSpec.FontColor = tempColor;
					}
				}
				else
				{
					if (zdIdx < this.zedGraphControl.GraphPane.Y2AxisList.Count)
					{
						Y2Axis yAxis = this.zedGraphControl.GraphPane.Y2AxisList[zdIdx];
						yAxis.Color = tempColor;
						yAxis.MajorTic.Color = tempColor;
						yAxis.MinorTic.Color = tempColor;
						yAxis.Scale.FontSpec.FontColor = tempColor;
					}
				}
			}
		}

		/// <summary>
		/// 曲线分析界面修改时域频域模式，图像刷新
		/// </summary>
		/// <param name="isReset">isReset 为true, 强制刷新显示</param>
		/// <returns>1表示为转换频域，其他为转换时域</returns>
		public int FrequencyTimeZoneChanged(bool isReset)
		{
			// Returns 0 when no file is loaded, 2 after drawing the time curves and 1 after
			// drawing the spectrum.
			if (!(curveCtrl.channelArray.Count > 0))
			{//尚未获得曲线文件数据时，直接退出
				return 0;
			}
			// Only curves and graph objects are cleared; the axes built at load remain, and the
			// new curves reattach to them by YAxisIndex.
			this.zedGraphControl.GraphPane.CurveList.Clear();
			this.zedGraphControl.GraphPane.GraphObjList.Clear();
			// isReset forces the time view whatever the current mode.
			if (this.m_curZoneIsFreq || isReset)
			{
				this.m_curZoneIsFreq = false;
				double t1, t2, y1, y2;
				const double tempY = 0;
				y1 = y2 = t2 = t1 = tempY;
				// Rebuilds the time curves with the same pairing but creates no axes, relying on
				// those made by InitZedGraphFromLoadCurveSet.
				for (int ii = 0; ii < curveCtrl.channelArray.Count; ++ii)
				{
					System.Drawing.Color tempColor = System.Drawing.Color.FromArgb(
						curveCtrl.channelArray[ii].lineColor.A,
						curveCtrl.channelArray[ii].lineColor.R,
						curveCtrl.channelArray[ii].lineColor.G,
						curveCtrl.channelArray[ii].lineColor.B);
					LineItem myCurve =
								this.zedGraphControl.GraphPane.AddCurve("Curve" + ii.ToString(),//图例标示
									curveCtrl.sampleDatas[ii],//曲线数据
										tempColor,//曲线颜色
											  SymbolType.None);//符号类型
					myCurve.Line.IsOptimizedDraw = true;//白天被遮挡遮挡问题
					int zedIndex = ii / 2;//对应通道在pane.YAxisList和pane.Y2AxisList里的Index
					myCurve.YAxisIndex = zedIndex;
					if (ii % 2 == 1)
					{//奇数，使用右侧Y2轴，需新建
						myCurve.IsY2Axis = true;//注意！
					}
					if (!curveCtrl.channelArray[ii].isDisplay)
					{//不显示
						myCurve.IsVisible = false;//此曲线对象是否显示，可让用户选择曲线是否可见
					}
					// At curve 0, positions stored by an earlier spectrum view (when linesExist is
					// true) are loaded for restoring, then the outgoing view's cursors are saved
					// to cursorArr in the order X1, X2, Y1, Y2.
					if (ii == 0)
					{//保存0号曲线的坐标，作为转换频域时的零时间点
						if (linesExist)
						{
							y1 = cursorArr[0];
							y2 = cursorArr[1];
							t2 = cursorArr[2];
							t1 = cursorArr[3];
						}
						cursorArr[0] = zedGraphControl.GraphPane.CursorList.X1Pos;  //Time1Pos = t1;	
						cursorArr[1] = zedGraphControl.GraphPane.CursorList.X2Pos;  //Time2Pos = t2;
						cursorArr[2] = zedGraphControl.GraphPane.CursorList.Y1Pos;  //Value1Pos = y1;
						cursorArr[3] = zedGraphControl.GraphPane.CursorList.Y2Pos;  //Value2Pos = y2;

						//光标是否创建
						freqExist = true;
					}
					double[] tempList = new double[] { y1, y2, t2, t1 };
					// Runs once per curve inside the loop; tempList holds restored positions from
					// curve 0 onward.
					zedGraphControl.RestoreScale(this.zedGraphControl.GraphPane, linesExist, tempList);//刷新时域图
					if (linesExist)
					{//保存时是否存在光标存在光标，保证读取时有值
						// Cursor lines are re-initialized only when positions were stored earlier;
						// otherwise they stay as they are.
						zedGraphControl.GraphPane.CursorList.Initialize(y1, y2, t2, t1);
						zedGraphControl.GraphPane.CursorList.UpdateCusorData();

					}
					//画一次曲线后，将界面设置为起始显示状态，否则可能出现纵坐标突然消失，重新出现需手动调节问题
					zedGraphControl.AxisChange();
					// Lets horizontal scrolling reach the end of the recomputed X range.
					zedGraphControl.ScrollMaxX = zedGraphControl.GraphPane.XAxis.Scale.Max;

				}
				zedGraphControl.Refresh();
				return 2;//跳出频域和时域切换按钮
			}
			else
			{//频谱分析需求判断
				this.m_curZoneIsFreq = true;
				double t1, t2, y1, y2;
				const double tempY = 0;
				y1 = y2 = t2 = t1 = tempY;
				for (int ii = 0; ii < curveCtrl.channelArray.Count; ++ii)
				{//由于时域点是平均分布，频谱X轴坐标只需按照0~f/2(f为采样频率)线性比例画出即可，不需额外用概率论计算
				 //FFT的X轴为n轴，与频率之间的关系为frq = i*samplerate/N(samplerate为采样频率，N为FFT求取的数据量)
					System.Drawing.Color tempColor = System.Drawing.Color.FromArgb(
						curveCtrl.channelArray[ii].lineColor.A,
						curveCtrl.channelArray[ii].lineColor.R,
						curveCtrl.channelArray[ii].lineColor.G,
						curveCtrl.channelArray[ii].lineColor.B);
					#region 计算幅值
					// Copies the Y values in sample order as the FFT input; the X values are not
					// used in the transform.
					double[] temp = new double[curveCtrl.sampleDatas[ii].Count];
					for (int a = 0; a < temp.Length; ++a)
					{//初始化时域点数
						temp[a] = curveCtrl.sampleDatas[ii][a].Y;
					}
					Complex[] comTemp = FFTTransform.FFT(temp, false);//FFT求出复数
					double[] db = FFTTransform.Cmp2Mdl(comTemp);
					double[] lastTemp = new double[db.Length];
					// Bin 0 and bin N/2 are divided by N and all others multiplied by 2/N. For N
					// = 8, bin 0 at 16 becomes 2 and bin 1 at 8 becomes 2.
					for (int a = 0; a < db.Length; ++a)
					{//将复数模转换为实际幅值
						if (a == 0 || a == (db.Length / 2))
						{
							lastTemp[a] = db[a] / db.Length;
						}
						else
						{
							lastTemp[a] = db[a] * 2.0 / db.Length;
						}
					}
					#endregion
					PointPairList pointList = new PointPairList();
					//集成频域
					double deltaTime;
					// The X of the sample at index comTemp.Length - 1 serves as the record length;
					// with one point or fewer it falls back to 1.
					if (comTemp.Length > 1)
					{
						deltaTime = curveCtrl.sampleDatas[ii][comTemp.Length - 1].X;
					}
					else
					{
						deltaTime = 1;
					}
					// Only the first half of the bins is plotted, with bin i at i/deltaTime: a
					// length of 2.0 puts bin 10 at 5 and gives a spacing of 0.5.
					for (int i = 0; i < (comTemp.Length / 2); i++)
					{
						pointList.Add(i / deltaTime, lastTemp[i]);
					}//集成频域完毕
					//绘出频域图
					LineItem myCurve =
						zedGraphControl.GraphPane.AddCurve("Curve" + ii.ToString(),//图例标示
						pointList,//曲线数据
						tempColor,//曲线颜色
						SymbolType.None);//符号类型
					myCurve.Line.IsOptimizedDraw = true;//白天被遮挡遮挡问题
					int zedIndex = ii / 2;//对应通道在pane.YAxisList和pane.Y2AxisList里的Index
					myCurve.YAxisIndex = zedIndex;
					if (ii % 2 == 1)
					{//奇数，使用右侧Y2轴
						myCurve.IsY2Axis = true;//注意！
					}
					if (!curveCtrl.channelArray[ii].isDisplay)
					{//不显示
						myCurve.IsVisible = false;//此曲线对象是否显示，可让用户选择曲线是否可见
					}

					// Mirrors the time branch: the time view's cursors are saved to cursorArr and
					// positions stored by an earlier time draw (freqExist) are loaded.
					if (ii == 0)
					{//保存0号曲线的坐标，作为转换频域时的零时间点
						if (freqExist)
						{
							y1 = cursorArr[0];
							y2 = cursorArr[1];
							t2 = cursorArr[2];
							t1 = cursorArr[3];
						}
						cursorArr[0] = zedGraphControl.GraphPane.CursorList.X1Pos;  //Time1Pos = t1;	
						cursorArr[1] = zedGraphControl.GraphPane.CursorList.X2Pos;  //Time2Pos = t2;
						cursorArr[2] = zedGraphControl.GraphPane.CursorList.Y1Pos;  //Value1Pos = y1;
						cursorArr[3] = zedGraphControl.GraphPane.CursorList.Y2Pos;  //Value2Pos = y2;

						//光标是否创建
						linesExist = true;
					}
					double[] tempList = new double[] { y1, y2, t2, t1 };
					// Unlike the time branch, the cursor lines are not re-initialized; only the
					// scale restore receives the positions.
					zedGraphControl.RestoreScale(zedGraphControl.GraphPane, freqExist, tempList);//刷新频域图
					zedGraphControl.AxisChange();
					zedGraphControl.ScrollMaxX = zedGraphControl.GraphPane.XAxis.Scale.Max;

				}
				zedGraphControl.Refresh();
				return 1;//常态化跳出按钮
			}
		}

		/// <summary>
		/// 实时采样事件触发时，采样完成
		/// </summary>
		private void SampleEventStop()
		{
			//循环检验是否已经达到点的触发点，多通道，多种不等式判定
			//若已到达触发点，发送停止触发命令，采样自动终止，之后获取需要的波点，之后响应点击停止按钮的状态
			//若某通道改变了，其他通道采样数据对应的波点，采用零阶保持
			for (int ii = 0; ii < channelCtrl.channelComCtrl.sampleData.Count; ++ii)
			{
				// For each triggered channel only the newest point is tested against the >=, ==
				// and <= thresholds, and any one match is enough. SampleChSetParaArray is indexed
				// in the compacted sampleData order.
				if (eventTriggerSetData.SampleChSetParaArray[ii].IsEventTriggerSet)
				{
					if (waitTriggerStop == 0)
					{
						//保证有采样数据再使用
						int lastNum = channelCtrl.channelComCtrl.sampleData[ii].Count - 1;
						//只要有一个达到就发送停止命令	
						if ((eventTriggerSetData.SampleChSetParaArray[ii].IsGreaterEqual && channelCtrl.channelComCtrl.sampleData[ii][lastNum].Y >= eventTriggerSetData.SampleChSetParaArray[ii].GreatEqualData) ||
							(eventTriggerSetData.SampleChSetParaArray[ii].IsEqual && channelCtrl.channelComCtrl.sampleData[ii][lastNum].Y == eventTriggerSetData.SampleChSetParaArray[ii].EqualData) ||
							(eventTriggerSetData.SampleChSetParaArray[ii].IsLessEqual && channelCtrl.channelComCtrl.sampleData[ii][lastNum].Y <= eventTriggerSetData.SampleChSetParaArray[ii].LessEqualData))
						{
							// The first match sets the counter to 1 and returns. From then on
							// every triggered channel adds 1 per tick, so with one trigger channel
							// TriggerComplete fires 20 ticks, about 4 s, after the match; with two
							// it fires about twice as soon.
							waitTriggerStop = 1;//这儿是伪触发过程
							return;
						}
					}
					else
					{
						if (waitTriggerStop >= 20)
						{
							waitTriggerStop = 0;
							eventTriggerSetData.TriggerComplete?.Invoke();
						}
						else++waitTriggerStop;
					}
				}
			}
		}

		private void ScopeXZedBtn_Click(object sender, RoutedEventArgs e)//放缩单选框来实现
		{
			// Turns X-only zoom on or off; switching it off restores zoom in both directions.
			// X-only and Y-only zoom exclude each other.
			if (ScopeXZedBtn.IsChecked)
			{
				ScopeXZedBtn.IsChecked = false;
				zedGraphControl.IsEnableHZoom = true;
				zedGraphControl.IsEnableVZoom = true;
			}
			else
			{
				ScopeXZedBtn.IsChecked = true;
				ScopeYZedBtn.IsChecked = false;
				zedGraphControl.IsEnableHZoom = true;
				zedGraphControl.IsEnableVZoom = false;
			}
			// Unchecking the pan toggle raises its Unchecked handler when it was on, so drag-zoom
			// returns to the left button.
			panButton.IsChecked = false;
		}

		private void ScopeYZedBtn_Click(object sender, RoutedEventArgs e)
		{
			// Mirror of the X zoom toggle for the vertical direction.
			if (ScopeYZedBtn.IsChecked)
			{
				ScopeYZedBtn.IsChecked = false;
				zedGraphControl.IsEnableHZoom = true;
				zedGraphControl.IsEnableVZoom = true;
			}
			else
			{
				ScopeYZedBtn.IsChecked = true;
				ScopeXZedBtn.IsChecked = false;
				zedGraphControl.IsEnableHZoom = false;
				zedGraphControl.IsEnableVZoom = true;
			}
			panButton.IsChecked = false;
		}
		private void ClearZedBtn_Click(object sender, RoutedEventArgs e)
		{
			// Channel buttons are cleared before the chart, so no cursor channel stays selected
			// for curves that are gone.
			ResetCursorChooseSet();
			ResetZedgraph();
			panButton.IsChecked = false;
		}

		private void ResetCursorLineBtn_Click(object sender, RoutedEventArgs e)
		{
			// Puts both cursors back in their starting place and repaints at once.
			zedGraphControl.GraphPane.CursorList.Reset();
			zedGraphControl.Refresh();
			panButton.IsChecked = false;
		}

		private void DefaultScopeZedBtn_Click(object sender, RoutedEventArgs e)
		{
			// Hands the current cursor positions, in the order X1, X2, Y1, Y2, to the scale
			// restore; YAxisScopeGroupSet also calls this after regrouping.
			double[] tempList = new double[4];
			tempList[0] = zedGraphControl.GraphPane.CursorList.X1Pos;
			tempList[1] = zedGraphControl.GraphPane.CursorList.X2Pos;
			tempList[2] = zedGraphControl.GraphPane.CursorList.Y1Pos;	//Value1Pos = y1;
			tempList[3] = zedGraphControl.GraphPane.CursorList.Y2Pos;		//Value2Pos = y2;
			zedGraphControl.RestoreScale(zedGraphControl.GraphPane, true, tempList);
			panButton.IsChecked = false;
		}//以默认坐标范围显示波点

		private void CursorLineVisZedBtn_Click(object sender, RoutedEventArgs e)//设置光标开或关
		{
			// The labels are Hidden rather than Collapsed, so the rows keep their height and the
			// chart does not move.
			zedGraphControl.GraphPane.CursorList.Visible = !zedGraphControl.GraphPane.CursorList.Visible;
			if (zedGraphControl.GraphPane.CursorList.Visible)
			{
				tLabel.Visibility = System.Windows.Visibility.Visible;
				yLabel.Visibility = System.Windows.Visibility.Visible;
			}
			else
			{
				tLabel.Visibility = System.Windows.Visibility.Hidden;
				yLabel.Visibility = System.Windows.Visibility.Hidden;
			}
			zedGraphControl.Invalidate();
			panButton.IsChecked = false;
		}

		private void DefaultCursorZedBtn_Click(object sender, RoutedEventArgs e)
		{
			// Same cursor reset as a switch between sample and analysis mode.
			InitCursorShowSet();
			panButton.IsChecked = false;
		}

		private void ChSelectZedBtn_Click(object sender, RoutedEventArgs e)
		{
			// When the preview handler already closed the popup on this press, the click only
			// clears the flag; otherwise it toggles the popup.
			if (changeChSelectVisibility)
			{
				changeChSelectVisibility = false;//此设计是为解决此按钮关闭事件的流畅性问题
			}
			else
			{
				if (cursorChooseSet.Visibility != System.Windows.Visibility.Visible) cursorChooseSet.Visibility = System.Windows.Visibility.Visible;
				else cursorChooseSet.Visibility = System.Windows.Visibility.Hidden;
				if (cursorChooseSet.Visibility == System.Windows.Visibility.Visible)
				{
					InitCursorChooseSet();
					// The null check attaches the handler only once across repeated openings.
					if (cursorChooseSet.CursorChooseSetEvent == null) { cursorChooseSet.CursorChooseSetEvent += ZedGraphCursorChooseSet; }
				}
				panButton.IsChecked = false;
			}

		}

		/// <summary>
		/// 根据光标选择增量设置修改
		/// </summary>
		/// <param name="whichCursorChoose">选择的通道</param>
		void ZedGraphCursorChooseSet(int whichCursorChoose)
		{
			// Stores the chosen channel, makes both Y cursors measure on that channel's axis, then
			// refreshes the labels and statistics.
			GraphPane pane = zedGraphControl.GraphPane;
			pane.CursorList._CursorId = whichCursorChoose;
			pane.CursorList.YCursor1.ChangeAxisMeasured(pane, whichCursorChoose);
			pane.CursorList.YCursor2.ChangeAxisMeasured(pane, whichCursorChoose);
			CursorMoved();
		}

		/// <summary>
		/// ch轴组选择按钮
		/// </summary>
		private void YGroupZedBtn_Click(object sender, RoutedEventArgs e)
		{
			// The click only opens the popup; it is closed, and the selection committed, by the
			// main-window preview handler.
			if (changeYGroupVisibility)
			{
				changeYGroupVisibility = false;//此设计是为解决此按钮关闭事件的流畅性问题
			}
			else
			{
				InitYScopeGroupSet();
				this.YAxisGroupSetCtrl.Visibility = System.Windows.Visibility.Visible;
				if (YAxisGroupSetCtrl.YAxisSetEvent == null) { YAxisGroupSetCtrl.YAxisSetEvent += YAxisScopeGroupSet; }//添加事件委托
				panButton.IsChecked = false;
			}
		}

		private void ShowTagBtn_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Toggles the statistics panel; Collapsed takes no space on the chart.
				if (ShowTagBtn.IsChecked)//抬起状态
				{
					ShowTagBtn.IsChecked = false;
					GraphTipsForm.Visibility = System.Windows.Visibility.Collapsed;//采样状态下FormCollapsedBtn点击事件隐藏事件筛选框
				}
				else//按下状态
				{
					ShowTagBtn.IsChecked = true;
					GraphTipsForm.Visibility = System.Windows.Visibility.Visible;
				}
				panButton.IsChecked = false;
			}
			catch (Exception exc)
			{
				Log4NetWrapper.Instance.LogInfo("SignalGraphPage", "ShowTagBtn_Click()", exc.Message);
			}
		}

		private void zedGraphControl_ZoomEvent(ZedGraphControl sender, ZoomState oldState, ZoomState newState)
		{

		}

		/// <summary>
		/// Any left press anywhere in the main window first passes the two preview handlers, which
		/// close an open popup. Page_Unloaded detaches them; a new delegate for the same target and
		/// method removes the stored one.
		/// </summary>
		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			if (App.HMILayer != null)
			{
				App.HMILayer.mainWindow.MainWin_PreviewMouseLeftButtonDown += new MouseButtonEventHandler(ChSelectZedBtn_PreviewMouseLeftButtonDown);
				App.HMILayer.mainWindow.MainWin_PreviewMouseLeftButtonDown += new MouseButtonEventHandler(YGroupZedBtn_PreviewMouseLeftButtonDown);
			}
		}

		private void Page_Unloaded(object sender, RoutedEventArgs e)
		{
			if (App.HMILayer != null)
			{
				App.HMILayer.mainWindow.MainWin_PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(ChSelectZedBtn_PreviewMouseLeftButtonDown);
				App.HMILayer.mainWindow.MainWin_PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(YGroupZedBtn_PreviewMouseLeftButtonDown);
			}
		}

		private void YGroupZedBtn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Closes the group popup, commits the checked groups through SetYAxisGroup, and marks
			// the press handled so it goes no further; the flag tells the button's click handler
			// not to reopen the popup.
			if (YAxisGroupSetCtrl.Visibility == System.Windows.Visibility.Visible)
			{
				YAxisGroupSetCtrl.Visibility = System.Windows.Visibility.Collapsed;
				YAxisGroupSetCtrl.SetYAxisGroup();//按照当前通道组选择
				changeYGroupVisibility = true;
				e.Handled = true;
			}
			else
			{
				changeYGroupVisibility = false;
			}
		}

		private void ChSelectZedBtn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Same close-on-press handling as above for the cursor channel popup, without a commit
			// step.
			if (cursorChooseSet.Visibility == System.Windows.Visibility.Visible)
			{
				cursorChooseSet.Visibility = System.Windows.Visibility.Collapsed;
				changeChSelectVisibility = true;
				e.Handled = true;
			}
			else
			{
				changeChSelectVisibility = false;
			}
		}
	}
}
