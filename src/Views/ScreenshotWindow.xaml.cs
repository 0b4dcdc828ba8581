/*
 * Shows one monitor's screenshot overlay and places a toolbar next to the user's selection. When
 * content first renders, the window takes its ScreenshotWindowViewModel from DataContext, adds a
 * Toolbar, subscribes to the Toolbar's static save and copy events, and initialises the model.
 * ScreenshotState.EShowToolBar reports the selection in physical pixels. The handler stores it in
 * the rect fields; if it lies on this window's monitor, it converts it to WPF coordinates to pick
 * a corner for the toolbar, and otherwise it hides the toolbar and zeroes the fields. Save and
 * copy act on the stored rect, and RemoveToolBar undoes the subscriptions and the model setup.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FendeNo.Common;
using FendeNo.Controls;
using FendeNo.Helpers;
using FendeNo.Launcher;
using FendeNo.Utils;
using FendeNo.ViewModels;

namespace FendeNo.Views
{
	/// <summary>
	/// ScreenshotWindow.xaml 的交互逻辑
	/// </summary>
	public partial class ScreenshotWindow : Window
	{
		private static readonly string TAG = "ScreenshotWindow";
		ScreenshotWindowViewModel DataModel;
		Toolbar _toolbar;
		/// <summary>
		/// Holds the selection from the latest EShowToolBar call, in physical pixels; all four are
		/// zero while the toolbar is hidden.
		/// </summary>
		int rect_x;
		int rect_y;
		int rect_width;
		int rect_height;
		public ScreenshotWindow()
		{
			InitializeComponent();
			// Removing before adding keeps a single subscription if this runs again; the static
			// event holds a reference to this window until RemoveToolBar unsubscribes.
			ContentRendered -= ScreenshotWindow_ContentRendered;
			ContentRendered += ScreenshotWindow_ContentRendered;
			ScreenshotState.EShowToolBar -= ScreenshotState_EShowToolBar;
			ScreenshotState.EShowToolBar += ScreenshotState_EShowToolBar;
		}
		/// <summary>
		/// Uses the same remove-then-add pattern, so repeated calls never double the shared
		/// ScreenshotHelper handlers.
		/// </summary>
		void AddMouseHandler()
		{
			this.MouseLeftButtonDown -= ScreenshotHelper.Mouse_LeftDown;
			this.MouseMove -= ScreenshotHelper.Mouse_Move;
			this.MouseLeftButtonUp -= ScreenshotHelper.Mouse_LeftUp;
			this.MouseRightButtonDown -= ScreenshotHelper.Mouse_RightDown;
			this.MouseRightButtonUp -= ScreenshotHelper.Mouse_RightUp;
			this.MouseLeftButtonDown += ScreenshotHelper.Mouse_LeftDown;
			this.MouseMove += ScreenshotHelper.Mouse_Move;
			this.MouseLeftButtonUp += ScreenshotHelper.Mouse_LeftUp;
			this.MouseRightButtonDown += ScreenshotHelper.Mouse_RightDown;
			this.MouseRightButtonUp += ScreenshotHelper.Mouse_RightUp;
		}
		void RemoveMouseHandler()
		{
			this.MouseLeftButtonDown -= ScreenshotHelper.Mouse_LeftDown;
			this.MouseMove -= ScreenshotHelper.Mouse_Move;
			this.MouseLeftButtonUp -= ScreenshotHelper.Mouse_LeftUp;
			this.MouseRightButtonDown -= ScreenshotHelper.Mouse_RightDown;
			this.MouseRightButtonUp -= ScreenshotHelper.Mouse_RightUp;
		}

		/// <summary>
		/// Any exception is only logged. If the content never rendered, DataModel is null, so the
		/// steps from RemoveEventHandler on are skipped after the earlier unsubscriptions have
		/// already run.
		/// </summary>
		public void RemoveToolBar()
		{
			try
			{
				ClipBox.ResetClipBox();
				toolBar.Children.Remove(_toolbar);
				_toolbar = null;
				Toolbar.ESaveSnapshotHandler -= Toolbar_ESaveSnapshotHandler;
				Toolbar.ECopyToClipBoard -= Toolbar_ECopyToClipBoard;
				ScreenshotState.EShowToolBar -= ScreenshotState_EShowToolBar;
				DataModel.State.RemoveEventHandler();
				DataModel.UnInitialize();
				this.DataContext = null;
			}
			catch(Exception e)
			{
				Logger.Debug(TAG, e.Message);
			}
		}

		private void ScreenshotWindow_ContentRendered(object sender, EventArgs e)
		{
			// DataContext must already be a ScreenshotWindowViewModel; otherwise DataModel is null
			// and the logging below throws.
			_toolbar = new Toolbar(this);
			toolBar.Children.Add(_toolbar);
			DataModel = this.DataContext as ScreenshotWindowViewModel;

			Toolbar.ESaveSnapshotHandler -= Toolbar_ESaveSnapshotHandler;
			Toolbar.ESaveSnapshotHandler += Toolbar_ESaveSnapshotHandler;
			Toolbar.ECopyToClipBoard -= Toolbar_ECopyToClipBoard;
			Toolbar.ECopyToClipBoard += Toolbar_ECopyToClipBoard;

			Logger.Debug(TAG, "PS: X:" + DataModel.MonitorInfo.PhysicalScreenRect.X.ToString() + " Y:" + DataModel.MonitorInfo.PhysicalScreenRect.Y.ToString() +" Width:" +  DataModel.MonitorInfo.PhysicalScreenRect.Width.ToString() +" Height:" + DataModel.MonitorInfo.PhysicalScreenRect.Height.ToString());
			Logger.Debug(TAG, "WsR: X:" + DataModel.MonitorInfo.WpfAxisScreenRect.X.ToString() + " Y:" + DataModel.MonitorInfo.WpfAxisScreenRect.Y.ToString() +" Width:" + DataModel.MonitorInfo.WpfAxisScreenRect.Width.ToString() +" Height:" + DataModel.MonitorInfo.WpfAxisScreenRect.Height.ToString());
			Logger.Debug(TAG, "ScaleX:" + DataModel.MonitorInfo.ScaleX.ToString() + " Y:" + DataModel.MonitorInfo.ScaleY.ToString());
			ScreenshotHelper.SetWindowRender();
			DataModel.Initialize();
			//变更窗体的Topmost属性至此(原构造函数中初始化save_bmp.c导致截图中包含自身窗口，所以需要延迟至此处变更topmost属性值)
			Topmost = true;
		}
		void Toolbar_ECopyToClipBoard()
		{
			// Every window subscribes to the static toolbar events, so only the window whose
			// toolbar is visible, the one holding the selection, copies. A zero width with a
			// nonzero height becomes 1, so 0x40 copies 1x40, while 0x0 copies nothing.
			if (toolBar.Visibility != Visibility.Visible)
			{
				return;
			}
			//与相应函数中逻辑保持一致
			if (rect_width == 0 && rect_height != 0)
			{
				rect_width = 1;
			}
			else if (rect_width != 0 && rect_height == 0)
			{
				rect_height = 1;
			}
			else if (rect_width == 0 && rect_height == 0)
			{
				return;
			}
			ScreenshotHelper.CloneScreenShot(rect_x, rect_y, rect_width, rect_height);
		}

		void Toolbar_ESaveSnapshotHandler(ScreenshotSaveInfo saveInfo)
		{
			// Uses the same visibility gate as copying; DoSaveBmp handles the size fix-up.
			if (toolBar.Visibility != Visibility.Visible)
			{
				return;
			}
			DoSaveBmp(saveInfo);
		}
		/// <summary>
		/// left, top, right and bottom are physical pixels, and phyRect names the monitor; only the
		/// window whose PhysicalScreenRect equals it shows the toolbar.
		/// </summary>
		void ScreenshotState_EShowToolBar(ReadOnlyRect phyRect, int left, int top, int right, int bottom, bool show)
		{
			try
			{
				if (this.DataModel == null)
				{
					return;
				}
				Logger.Debug(TAG, left.ToString() + " " + top.ToString() + " " + right.ToString() + " " + bottom.ToString() + "show:" + show.ToString());
				Logger.Debug(TAG, "PS: X:" + DataModel.MonitorInfo.PhysicalScreenRect.X.ToString() + " Y:" + DataModel.MonitorInfo.PhysicalScreenRect.Y.ToString() + " Width:" + DataModel.MonitorInfo.PhysicalScreenRect.Width.ToString() + " Height:" + DataModel.MonitorInfo.PhysicalScreenRect.Height.ToString());
				// Runs synchronously on the UI thread because it reads and sets toolBar
				// properties.
				Application.Current.Dispatcher.Invoke(() =>
				{
					if (show && this.DataModel.MonitorInfo.PhysicalScreenRect == phyRect)
					{
						// A selection with both sides zero counts as nothing to show and falls
						// through to hiding.
						if (right != left || top != bottom)
						{
							// Gap between the selection and the toolbar, scaled to the monitor; at
							// ScaleY 1.5 it is 7.5.
							double gap = 5 * DataModel.MonitorInfo.ScaleY;

							//if forget to save, this value will be used in drag,
							rect_x = left;
							rect_y = top;
							rect_width = (right - left);
							rect_height = (bottom - top);
							// Clips the selection to this monitor: with monitor X 1920 and Width
							// 1920, a selection from 1800 to 2100 gives r1 1920 and r2 2100.
							int r1 = Math.Max(left, DataModel.MonitorInfo.PhysicalScreenRect.X);
							int r2 = Math.Min(right, DataModel.MonitorInfo.PhysicalScreenRect.X + DataModel.MonitorInfo.PhysicalScreenRect.Width);
							int t1 = Math.Max(top, DataModel.MonitorInfo.PhysicalScreenRect.Y);
							int t2 = Math.Min(bottom, DataModel.MonitorInfo.PhysicalScreenRect.Y + DataModel.MonitorInfo.PhysicalScreenRect.Height);
							Logger.Debug(TAG, r1.ToString() + " " + t1.ToString() + " " + r2.ToString() + " " + t2.ToString());
							// r1..t2 become WPF coordinates padded for the pen, while the rect
							// fields keep physical values for save and copy.
							Adjust2WpfAxis(ref r1, ref t1, ref r2, ref t2);
							Logger.Debug(TAG, r1.ToString() + " " + t1.ToString() + " " + r2.ToString() + " " + t2.ToString());
							double marginLeft = -1;
							double marginTop = -1;
							/*寻找合适位置*/
							//右下
							if (DataModel.MonitorInfo.PhysicalScreenRect.Contains(right, bottom))
							{
								// The toolbar sits right-aligned below the selection; if it would
								// run past the bottom of the screen, it moves above the bottom
								// edge and shifts left by the pen thickness.
								marginLeft = r2 - toolBar.Width;
								marginTop = t2 + gap;
								Logger.Debug(TAG, "rb x:" + marginLeft.ToString() + " y:" + marginTop.ToString());
								if (marginTop + toolBar.Height > DataModel.MonitorInfo.WpfAxisScreenRect.Y + DataModel.MonitorInfo.WpfAxisScreenRect.Height)
								{
									marginTop = t2 - DataModel.MonitorInfo.WpfAxisScreenRect.Y - toolBar.Height - gap;
									marginLeft -= ScreenshotHelper.GetPenThickness();
								}
								// If the toolbar is wider than the space left of r2, it starts at
								// r1 instead, and at 0 if that is still negative.
								if (marginLeft < 0)
								{
									marginLeft = r1;
								}
								if (marginLeft < 0)
								{
									marginLeft = 0;
								}
							}
							//左下
							else if (DataModel.MonitorInfo.PhysicalScreenRect.Contains(left, bottom))
							{
								// The toolbar sits left-aligned below the selection; if it would
								// run past the right screen edge, it is pulled back so its right
								// edge meets that edge.
								marginLeft = r1;
								marginTop = t2 + gap;
								Logger.Debug(TAG, "lb x:" + marginLeft.ToString() + " y:" + marginTop.ToString());
								if (marginTop + toolBar.Height > DataModel.MonitorInfo.WpfAxisScreenRect.Y + DataModel.MonitorInfo.WpfAxisScreenRect.Height)
								{
									marginTop = t2 - DataModel.MonitorInfo.WpfAxisScreenRect.Y - toolBar.Height - gap;
									marginLeft += ScreenshotHelper.GetPenThickness();
								}
								if (marginLeft + toolBar.Width > DataModel.MonitorInfo.WpfAxisScreenRect.X + DataModel.MonitorInfo.WpfAxisScreenRect.Width)
								{
									marginLeft = DataModel.MonitorInfo.WpfAxisScreenRect.X + DataModel.MonitorInfo.WpfAxisScreenRect.Width - toolBar.Width;
								}
								if (marginLeft < 0)
								{
									marginLeft = 0;
								}
							}
							//右上
							else if (DataModel.MonitorInfo.PhysicalScreenRect.Contains(right, top))
							{
								marginLeft = r2 - toolBar.Width;
								// The toolbar sits above the selection; if that would leave the
								// top of the screen, it drops just below the selection's top edge.
								marginTop = t1 - toolBar.Height - gap;
								Logger.Debug(TAG, "rt x:" + marginLeft.ToString() + " y:" + marginTop.ToString());
								if (marginTop < DataModel.MonitorInfo.WpfAxisScreenRect.Y)
								{
									marginTop = t1 + gap;
									marginLeft -= ScreenshotHelper.GetPenThickness();
								}
								if (marginLeft < 0)
								{
									marginLeft = r1;
								}
								if (marginLeft < 0)
								{
									marginLeft = 0;
								}
							}
							//左上
							else if (DataModel.MonitorInfo.PhysicalScreenRect.Contains(left, top))
							{
								marginLeft = r1;
								marginTop = t1 - toolBar.Height - gap;
								Logger.Debug(TAG, "lt x:" + marginLeft.ToString() + " y:" + marginTop.ToString());
								if (marginTop < DataModel.MonitorInfo.WpfAxisScreenRect.Y)
								{
									marginTop = t1 + gap;
									marginLeft += ScreenshotHelper.GetPenThickness();
								}
								if (marginLeft + toolBar.Width > DataModel.MonitorInfo.WpfAxisScreenRect.X + DataModel.MonitorInfo.WpfAxisScreenRect.Width)
								{
									marginLeft = DataModel.MonitorInfo.WpfAxisScreenRect.X + DataModel.MonitorInfo.WpfAxisScreenRect.Width - toolBar.Width;
								}
								if (marginLeft < 0)
								{
									marginLeft = 0;
								}
							}
							Logger.Debug(TAG, "x:" + marginLeft.ToString() + " y:" + marginTop.ToString());
							// No corner lay on this monitor, so the toolbar is left as it was,
							// though the rect fields already hold the new selection.
							if (marginLeft == -1 || marginTop == -1)
							{
								return;
							}
							this.toolBar.Margin = new Thickness(marginLeft, marginTop, 0, 0);
							this.toolBar.Visibility = Visibility.Visible;
							return;
						}
					}
					//看不见直接不显示
					rect_x = 0;
					rect_y = 0;
					rect_width = 0;
					rect_height = 0;
					Logger.Debug(TAG, "Hidden");
					this.toolBar.Visibility = Visibility.Collapsed;
				});

			}
			catch(Exception e)
			{
				Logger.Debug(TAG, e.Message);
			}
		}
		/// <summary>
		/// Converts physical left/top/right/bottom to WPF coordinates and grows the box for the
		/// pen: the top-left moves out by half a pen width, and width and height grow by 1.5 pen
		/// widths. With pen 2 and a WPF box of (100, 50, 200, 80), the result is left 99, top 49,
		/// right 302, bottom 132.
		/// </summary>
		private void Adjust2WpfAxis(ref int left, ref int top, ref int right, ref int bottom)
		{
			var thickness = ScreenshotHelper.GetPenThickness() / 2.0;
			(var tmp_x, var tmp_y, var tmp_w, var tmp_h) = this.DataModel.MonitorInfo.ToWpfAxis(left, top, right - left, bottom - top);
			tmp_x -= thickness;
			tmp_y -= thickness;
			tmp_w += (ScreenshotHelper.GetPenThickness() + thickness);
			tmp_h += (ScreenshotHelper.GetPenThickness() + thickness);
			// Negative values are clamped to 0 before truncation to int.
			var _x = Math.Max(tmp_x, 0);
			var _y = Math.Max(tmp_y, 0);
			var _w = Math.Max(tmp_w, 0);
			var _h = Math.Max(tmp_h, 0);
			//可能不小于0
			left = (int)_x;
			top = (int)_y;
			right = (int)(_x + _w);
			bottom = (int)(_y + _h);
		}

		/// <summary>
		/// Clamps the stored selection to this monitor, then replaces the rect fields with WPF
		/// coordinates shifted by half a pen width, with negatives raised to 0.
		/// </summary>
		private void SelectRect()
		{
			var thickness = ScreenshotHelper.GetPenThickness() / 2.0;
			if (rect_x < DataModel.MonitorInfo.PhysicalScreenRect.X)
			{
				rect_x = DataModel.MonitorInfo.PhysicalScreenRect.X;
			}
			if (rect_x + rect_width > DataModel.MonitorInfo.PhysicalScreenRect.X + DataModel.MonitorInfo.PhysicalScreenRect.Width)
			{
				rect_width = DataModel.MonitorInfo.PhysicalScreenRect.Width - rect_x;
			}
			if (rect_y < DataModel.MonitorInfo.PhysicalScreenRect.Y)
			{
				rect_y = DataModel.MonitorInfo.PhysicalScreenRect.Y;
			}
			if (rect_y + rect_height > DataModel.MonitorInfo.PhysicalScreenRect.Y + DataModel.MonitorInfo.PhysicalScreenRect.Height)
			{
				rect_height = DataModel.MonitorInfo.PhysicalScreenRect.Height - rect_y;
			}
			(var tmp_x, var tmp_y, var tmp_w, var tmp_h) = this.DataModel.MonitorInfo.ToWpfAxis(rect_x, rect_y, rect_width, rect_height);
			tmp_x -= thickness;
			tmp_y -= thickness;
			var _w = Math.Max(tmp_w, 0);
			var _h = Math.Max(tmp_h, 0);
			//可能不小于0
			rect_x = (int)tmp_x;
			if (rect_x < 0)
			{
				rect_x = 0;
			}
			rect_y = (int)tmp_y;
			if (rect_y < 0)
			{
				rect_y = 0;
			}
			rect_width = (int)_w;
			rect_height = (int)_h;
		}
		/// <summary>
		/// This is public and skips the visibility check the toolbar handler applies; a zero side
		/// becomes 1, and 0x0 saves nothing.
		/// </summary>
		public void DoSaveBmp(ScreenshotSaveInfo saveInfo)
		{
			if (rect_width == 0 && rect_height != 0)
			{
				rect_width = 1;
			}
			else if (rect_width != 0 && rect_height == 0)
			{
				rect_height = 1;
			}
			else if(rect_width == 0 && rect_height == 0)
			{
				return;
			}
			ScreenshotHelper.SaveScreenShot(rect_x, rect_y, rect_width, rect_height, saveInfo);
		}
	}
}
