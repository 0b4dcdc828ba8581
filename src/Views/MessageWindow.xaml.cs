/*
 * Runs as a single window that starts screenshot work on request and tracks how far that work has
 * gone. Requests arrive three ways: the startup argument, a hotkey message caught by the window
 * procedure, and a fixed byte command sent over a local named pipe by one specific executable. All
 * three feed HandleCommandlineArgs, which reads and updates _WorkStage so that background setup
 * runs at most once and a foreground capture starts only when the stage allows it. The pipe serves
 * one connection at a time, and each instance is disposed before the next one is created.
 */
using System;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using Microsoft.VisualStudio.Threading;
using FendeNo.Helpers;
using FendeNo.Utils;
using System.IO;
using System.Security;

namespace FendeNo.Views
{
	/// <summary>
	/// MessageWindow.xaml 的交互逻辑
	/// </summary>
	public partial class MessageWindow : Window
	{
		private static readonly string TAG = "MessageWindow";
		/// <summary>
		/// Parsed form of the startup argument; Foreground and Click are handled alike, and Unknown
		/// only logs.
		/// </summary>
		private enum ArgType
		{
			Background,
			Foreground,
			Click,
			Unknown
		}
		/// <summary>
		/// Selects which work DoWork runs; All runs the background work first, then the foreground
		/// work.
		/// </summary>
		private enum WorkTodo
		{
			Background,
			Foreground,
			All //Background + Foreground
		}
		/// <summary>
		/// Progress marker read and written by HandleCommandlineArgs; it starts at Zero as the
		/// field default and is never set back to Zero.
		/// </summary>
		private enum CurrentStage
		{
			Zero,
			Background,
			Foreground
		};
		/// <summary>
		/// Set once by GetInstance under locker; it is volatile so the unlocked null check sees a
		/// fully published reference.
		/// </summary>
		private static volatile MessageWindow Instance;
		private static readonly object locker = new object();
		private CurrentStage _WorkStage;
		private IntPtr WindowInteropHandle = IntPtr.Zero;
		/// <summary>
		/// A client is served only if its executable path equals this string exactly, by ordinal
		/// case-sensitive comparison; %PROGRAMFILES% is expanded when the window is constructed.
		/// </summary>
		private readonly string PipeClientOfficialPath = Path.Combine(Environment.ExpandEnvironmentVariables("%PROGRAMFILES%"), @"Evritra\AIScreenshotAddin\AIScreenshotAgent.exe");
		/// <summary>
		/// Set by CloseServer once a pipe is disposed; the pipe loop waits on it before creating
		/// the next instance, because the pipe allows only one instance at a time.
		/// </summary>
		readonly AsyncAutoResetEvent ServerDisposeSig = new AsyncAutoResetEvent(false);

		/// <summary>
		/// Both declarations bind the same native export, and the out parameter type picks the
		/// overload: int in GetNamedPipeClientInfo and UInt32 in GetNamedPipeClientProcID.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		[DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
		internal static extern bool GetNamedPipeClientProcessId(IntPtr Pipe, out int clientProcessId);

		[DllImport("kernel32.dll", SetLastError = true)]
		internal static extern bool GetNamedPipeClientProcessId(IntPtr Pipe, out UInt32 ClientProcessId);

		/// <summary>
		/// Returns null for a null pipe and an empty string when the client process id cannot be
		/// read or an exception occurs; otherwise it returns whatever GeneralUtil.GetPathToApp
		/// gives for that id.
		/// </summary>
		private string GetNamedPipeClientInfo(NamedPipeServerStream pipe)
		{
			// Get client proc Id
			if (pipe == null)
			{
				return null;
			}
			string pipeClientExePath = "";   // 管道客户端进程的全路径
			try
			{
				if (GetNamedPipeClientProcessId(pipe.SafePipeHandle.DangerousGetHandle(), out int clientProcessId))  // 获取管道客户端进程ID
				{
					pipeClientExePath = GeneralUtil.GetPathToApp((uint)clientProcessId);    // 通过进程ID获取管道客户端进程的全路径
				}
				return pipeClientExePath;
			}
			catch (Exception ex)
			{
				Logger.Exception("GetNamedPipeClientInfo", ex);
				return "";
			}
		}

		/// <summary>
		/// Uses double-checked locking, so the argument matters only on the first call; later calls
		/// return the existing window and ignore arg.
		/// </summary>
		public static MessageWindow GetInstance(string arg)
		{
			if (Instance == null)
			{
				lock (locker)
				{
					if (Instance == null)
					{
						Instance = new MessageWindow(arg);
					}
				}
			}
			return Instance;
		}
		public MessageWindow(string arg)
		{
			InitializeComponent();
			Logger.Debug(TAG, "");
			Logger.Debug(TAG, "                  Start                    ");
			Logger.Debug(TAG, "");
			// Runs on a thread pool thread so the constructor returns at once; the startup
			// argument is handled before the pipe loop begins, and that loop then blocks this
			// thread while it waits for the first client.
			Task.Run(() =>
			{
				var type = GetArgType(arg);
				HandleCommandlineArgs(type);
				Logger.Debug(TAG, $"HandleCommandlineArgs({type}) is invoked when app boots.");

				GetCmdFromPipeClient();
			});
		}

		/// <summary>
		/// Matching is exact and case-sensitive; null or any other text gives Unknown.
		/// </summary>
		private ArgType GetArgType(string arg)
		{
			if (arg == "-background")
			{
				return ArgType.Background;
			}
			else if (arg == "-foreground")
			{
				return ArgType.Foreground;
			}
			else if (arg == "-click")
			{
				return ArgType.Click;
			}
			else
			{
				return ArgType.Unknown;
			}
		}

		/// <summary>
		/// Returns 0 when the native call fails.
		/// </summary>
		private UInt32 GetNamedPipeClientProcID(NamedPipeServerStream pipeServer)
		{
			if (GetNamedPipeClientProcessId(pipeServer.SafePipeHandle.DangerousGetHandle(), out UInt32 clientPID))
			{
				return clientPID;
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Signals ServerDisposeSig last, after the stream is released, so the pipe loop cannot
		/// create a new instance while the old one still exists.
		/// </summary>
		private void CloseServer(NamedPipeServerStream server)
		{
			if (server == null)
			{
				return;
			}
			server.Disconnect();
			server.Close();
			server.Dispose();
			ServerDisposeSig.Set();
		}
		/// <summary>
		/// Serves one client per pipe instance and re-creates the instance after each command read,
		/// right or not. A client that fails the trust check or runs from another path ends the loop,
		/// and no further instance is created.
		/// </summary>
		private async void GetCmdFromPipeClient()
		{
			NamedPipeServerStream _server = null;
			while (true)
			{
				if (_server != null)
				{
					// 确保前一个管道被销毁
					await ServerDisposeSig.WaitAsync();  // 在前一个管道销毁之前此处被卡住
				}

				// For Authenticated Users
				SecurityIdentifier sidAuthNUser = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
				PipeSecurity pipeSecu = new PipeSecurity();

				// Authenticated users get read, write, attribute and create-instance rights;
				// SetAccessRule replaces any earlier rule for that SID, and the network SID then
				// gets an explicit deny on read.
				PipeAccessRights Server_AuthNUser_Rights = PipeAccessRights.ReadData | PipeAccessRights.WriteData
					| PipeAccessRights.ReadAttributes | PipeAccessRights.WriteAttributes
					| PipeAccessRights.ReadExtendedAttributes | PipeAccessRights.WriteExtendedAttributes
					| PipeAccessRights.CreateNewInstance | PipeAccessRights.ReadPermissions;
				pipeSecu.SetAccessRule(new PipeAccessRule(sidAuthNUser, Server_AuthNUser_Rights, AccessControlType.Allow));
				// For Network
				SecurityIdentifier sidNetwork = new SecurityIdentifier(WellKnownSidType.NetworkSid, null);
				pipeSecu.AddAccessRule(new PipeAccessRule(sidNetwork, PipeAccessRights.Read, AccessControlType.Deny));
				// Allows one instance, message mode, asynchronous I/O and 4096-byte buffers; a
				// second Create while the previous instance is alive would fail, which is why the
				// loop waits on ServerDisposeSig first.
				_server = NamedPipeServerStreamAcl.Create(
					"AIScreenshotPipe",
					PipeDirection.InOut,
					1,
					PipeTransmissionMode.Message,
					PipeOptions.Asynchronous,
					4096,   //inBufferSize
					4096,   //outBufferSize
					pipeSecu,
					HandleInheritability.None);
				// Blocks the calling thread until a client connects.
				_server.WaitForConnection();

				var ID = GetNamedPipeClientProcID(_server);

				var ExecPath = GetNamedPipeClientInfo(_server);

                if (!GeneralUtil.IsExecutableTrusted(ExecPath))
				{
					Logger.Debug(TAG + " : GetCmdFromPipeClient", $", not trusted pipe client! " + ExecPath);
					CloseServer(_server);
					return;
				}
				// Even a trusted executable is refused unless it runs from PipeClientOfficialPath.
				if (PipeClientOfficialPath != ExecPath)
				{
					Logger.Debug(TAG + " : GetCmdFromPipeClient", $", pipe client's exectable file path is not the official one! " + ExecPath + " != " + PipeClientOfficialPath);
					CloseServer(_server);
					return;
				}
				// Only the first six bytes of the buffer are compared. The read is not awaited, so
				// the loop moves on at once and waits on ServerDisposeSig until this continuation
				// closes the pipe.
				var buff = new byte[20];
				_server.ReadAsync(buff, 0, buff.Length).ContinueWith(t =>
				{
					if (buff[0] == 0x0B &&
						buff[1] == 0x49 &&
						buff[2] == 0x9E &&
						buff[3] == 0x5E &&
						buff[4] == 0x1A &&
						buff[5] == 0x1E)
					{
						// The foreground request runs on its own task, so closing the pipe is not
						// held up by the screenshot work.
						Task.Run(() => { HandleCommandlineArgs(ArgType.Foreground); } );
						CloseServer(_server);
						return;
					}
					else
					{
						Logger.Debug(TAG + " : GetCmdFromPipeClient", $", data received is not right!");
						CloseServer(_server);
						return;
					}
				});
			}
		}

		private void DoWork(WorkTodo todo)
		{
			Logger.Debug(TAG, $"DoWork: {todo}");
			if (todo == WorkTodo.Background)
			{
				DoBackgroundWork();
			}
			else if (todo == WorkTodo.Foreground)
			{
				DoForegroundWork();
			}
			else
			{
				DoBackgroundWork();
				DoForegroundWork();
			}
		}

		private void DoBackgroundWork()
		{
			// OCR is initialised before background data collection is launched.
			OCRUtil.RecognizeInit();
			DataCollector.Instance.LaunchBackground();
		}

		private void DoForegroundWork()
		{
			// Invoke runs the capture start synchronously on the UI thread, and nothing happens if
			// Application.Current is null; GotoBackground is handed over as the callback.
			Application.Current?.Dispatcher.Invoke(() =>
			{
				ScreenshotHelper.StartScreenshot(GotoBackground);
			});
		}

		/// <summary>
		/// Moving back to Background lets the next foreground request start a capture again instead
		/// of being ignored.
		/// </summary>
		private void GotoBackground()
		{
			_WorkStage = CurrentStage.Background;
		}

		/// <summary>
		/// Example: from Zero, Background runs the background work and sets Background; a following
		/// Foreground runs only the foreground work and sets Foreground; a second Foreground does
		/// nothing until GotoBackground or a Background request sets Background again. From Zero,
		/// Click runs both.
		/// </summary>
		private void HandleCommandlineArgs(ArgType type)
        {
            switch (type)
            {
				case ArgType.Background:
				{
					switch (_WorkStage)
					{
						case CurrentStage.Zero:
							Logger.Debug(TAG, $"Get arg: {type}. Start from zero, so do background work now");
							DoWork(WorkTodo.Background);
							Logger.Debug(TAG, $"Get arg: {type}. Start from zero, so do background work now...done");
							break;
						default:
							Logger.Debug(TAG, $"Get arg: {type}. Background work has been done, so do nothing");
							break;
					}
					// This is set even when the stage was Foreground, so a later foreground
					// request starts a new capture.
					_WorkStage = CurrentStage.Background;
					Logger.Debug(TAG, $"After work done, set _WorkStage to {_WorkStage}");
					break;
				}
				case ArgType.Foreground:
				case ArgType.Click:
				{
					switch (_WorkStage)
					{
						case CurrentStage.Zero:
							Logger.Debug(TAG, $"Get arg: {type}. Start from zero, so do all work");
							DoWork(WorkTodo.All);
							Logger.Debug(TAG, $"Get arg: {type}. Start from zero, so do all work...done");
							break;
						case CurrentStage.Background:
							Logger.Debug(TAG, $"Get arg: {type}. Background work has been done, so just do foreground work");
							DoWork(WorkTodo.Foreground);
							Logger.Debug(TAG, $"Get arg: {type}. Background work has been done, so just do foreground work...done");
							break;
						default:
							Logger.Debug(TAG, $"Get arg: {type}. Foreground work has been done, so do nothing");
							break;
					}
					_WorkStage = CurrentStage.Foreground;
					Logger.Debug(TAG, $"After work done, set _WorkStage to {_WorkStage}");
					break;
				}
				default:
				{
					Logger.Debug(TAG, $"Get arg: {type}. Invoked by unknown argument");
					break;
				}
            }
        }

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			// The hook needs the window handle, which exists only once the source is initialised.
			var source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
			source?.AddHook(WndProc);
		}
		private const int WM_HOTKEY = 0x0312;
		/// <summary>
		/// Hotkey requests run synchronously on the UI thread; handled stays false and zero is
		/// returned, so every message still goes on to other hooks and default processing.
		/// </summary>
		private IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wideParam, IntPtr longParam, ref bool handled)
		{
			switch (msg)
			{
				case WM_HOTKEY:
				{
					Logger.Debug(TAG, "HotKey launch, send command: Foreground");
					HandleCommandlineArgs(ArgType.Foreground);
					break;
				}
			}
			return IntPtr.Zero;
		}

	}
}
