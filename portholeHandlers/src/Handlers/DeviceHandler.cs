/*
 * Runs a console session with a remote device through a ShellRoutingHandler, and also makes REST
 * calls that report device status, reboot a device and list devices. The two session methods first
 * switch the console into virtual-terminal mode, saving the original modes so goBackToDefaultMode
 * can restore them. They then build the routing handler, whose events run in a chain: connect,
 * identity lookup, ports REST call, then route-set events that carry device output. A session ends
 * by setting shouldEndSession. In cmdlet mode, releaseSessionRead also unblocks the reading thread
 * and errors collect in Errors; the standalone tool prints and calls Environment.Exit instead.
 */
using RenlaDor.Networking;
using RenlaDor.Networking.Messages;
using RenlaDor.Networking.Messages.Responses;
using RenlaDor.Networking.RESTMessages;
using RenlaDor.ShellCore;
using RenlaDor.ShellCore.Networking;
using DalmeTor.Messages;
using porthole;
using porthole.Handlers;
using ShellCore.Networking;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;

namespace porthole.Handlers
{
// Handles communication with the device.

	public class DeviceHandler
	{
		/// <summary>
		/// Sent once, on the first route event. Handler_DispatchOnRouteSet recognises its echo by
		/// finding both "clear" and "TERM=" in the output.
		/// </summary>
		private const string INITIAL_MESSAGE = "export TERM=xterm\nclear\n";
		private const string ERROR_ID_CONNECTION_ERROR = "ConnectionError";
		private Timer sizeCheckTimer;
		private string portsUrl;
		private const int STD_INPUT_HANDLE = -10;
		private const int STD_OUTPUT_HANDLE = -11;
		/// <summary>
		/// These three flags are ORed into the saved console modes by both session methods, and
		/// removed again when goBackToDefaultMode writes back the saved values.
		/// </summary>
		private const UInt32 ENABLE_VIRTUAL_TERMINAL_PROCESSING = 0x0004;
		private const UInt32 DISABLE_NEWLINE_AUTO_RETURN = 0x0008;
		private const UInt32 ENABLE_VIRTUAL_TERMINAL_INPUT = 0x0200;
		/// <summary>
		/// Used by releaseSessionRead and the prompt branch of Handler_DispatchOnRouteSet to post a
		/// Return key-down to the main window.
		/// </summary>
		private const int VK_RETURN = 0x0D;
		private const int WM_KEYDOWN = 0x100;

		private Stream stdIn;
		private Stream stdOut;
		private IntPtr iStdIn;
		private IntPtr iStdOut;
		/// <summary>
		/// Guards the read loop in commandConnectToDevice and is set by every end path. The loop
		/// only tests it after ReadKey returns, which is why cmdlet mode also needs
		/// releaseSessionRead.
		/// </summary>
		private Boolean shouldEndSession;
		/// <summary>
		/// Holds the modes read before the virtual-terminal flags are added, so a restore returns
		/// the console to its earlier state.
		/// </summary>
		private UInt32 defaultInConsoleMode;
		private UInt32 defaultOutConsoleMode;
		private bool isCmdlet;
		private Timer sessionConnectionTimer;
		/// <summary>
		/// The thread that called a session method and is blocked reading a key. It is aborted to
		/// end a cmdlet session and then set to null so a second release does not abort it again.
		/// </summary>
		private Thread TerminalSessionThread;
		/// <summary>
		/// True while the saved modes still need restoring. goBackToDefaultMode does nothing when
		/// it is false and clears it once both restores succeed.
		/// </summary>
		private bool commandModeSet = false;
		/// <summary>
		/// Makes the initial message, and in interactive mode the resize timer, happen only on the
		/// first route event.
		/// </summary>
		private bool initialsSent = false;
		/// <summary>
		/// Set by either route handler; watchForTimeout reads it once, ten seconds after the
		/// session starts.
		/// </summary>
		private bool routeSet = false;
		/// <summary>
		/// Given six slots in commandConnectToDevice; Handler_OnRouteSet compares its contents with
		/// the six-byte exit pattern.
		/// </summary>
		private CircularBuffer<byte> exitOutputBuffer;
		/// <summary>
		/// Decoded text collected across route events in command mode, cleared each time a marker
		/// (initials echo, command echo) is found.
		/// </summary>
		private StringBuilder output = new StringBuilder();
		private int lastRows;
		private int lastCols;
		/// <summary>
		/// Together with issuedCommand and canDisplayOutput, these track the phases of command
		/// mode: waiting for the initials echo, command sent, and forwarding output.
		/// </summary>
		private bool waitingForInitials = false;
		private bool issuedCommand = false;
		private bool canDisplayOutput = false;
		private string commandToDispatch;
		/// <summary>
		/// Collects command output in cmdlet mode; it is copied into CommandOutput when the prompt
		/// is seen.
		/// </summary>
		private StringBuilder commandOutputBuilder = new StringBuilder();

		public Cmdlet Commandlet { get; set; }
		[DllImport("kernel32.dll")]
		static extern bool GetConsoleMode(IntPtr hConsoleHandle, out UInt32 lpMode);

		[DllImport("kernel32.dll")]
		static extern bool SetConsoleMode(IntPtr hConsoleHandle, UInt32 dwMode);

		[DllImport("kernel32.dll", SetLastError = true)]
		static extern IntPtr GetStdHandle(int nStdHandle);

		[DllImport("kernel32.dll")]
		public static extern UInt32 GetLastError();

		[DllImport("kernel32.dll")]
		private static extern bool CloseHandle(IntPtr hdl);

		[DllImport("User32.Dll")]
		extern static bool PostMessage(IntPtr hWnd, uint msg, int wParam, int lParam);

		/// <summary>
		/// Shared by the session methods and their event handlers. checkDeviceStatus, rebootDevice
		/// and displayDeviceList return their own new lists instead.
		/// </summary>
		public List<System.Management.Automation.ErrorRecord> Errors { get; private set; } = new List<System.Management.Automation.ErrorRecord>();

		/// <summary>
		/// isCmdlet decides how every method reports: true adds ErrorRecords and returns, false
		/// writes to the console and may call Environment.Exit.
		/// </summary>
		public DeviceHandler(bool isCmdlet)
		{
			this.isCmdlet = isCmdlet;
		}

		/// <summary>
		/// Interactive session: set up the console, start the connection, then send each key press
		/// until shouldEndSession is set or the read is aborted. It returns Errors once the loop
		/// has ended.
		/// </summary>
		public async Task<List<System.Management.Automation.ErrorRecord>> commandConnectToDevice(String serial)
		{
			this.portsUrl = ShellAPI.Instance().GetShellRESTService().getRESTUrl() + "devices/" + serial + "/ports/";
			iStdIn = GetStdHandle(STD_INPUT_HANDLE);
			iStdOut = GetStdHandle(STD_OUTPUT_HANDLE);


			// Any failed Get/SetConsoleMode reports the console as unsupported and returns before
			// a connection is opened; the standalone tool exits here.
			if (!GetConsoleMode(iStdIn, out uint inConsoleMode))
			{
				printConsoleNotSupported();
				if (!this.isCmdlet) Environment.Exit(7041);
				return this.Errors;
			}

			if (!GetConsoleMode(iStdOut, out uint outConsoleMode))
			{
				printConsoleNotSupported();
				if (!this.isCmdlet) Environment.Exit(7041);
				return this.Errors;
			}
			// Saved before the flags are ORed in, so that the restore writes back the original
			// values.
			defaultInConsoleMode = inConsoleMode;
			defaultOutConsoleMode = outConsoleMode;

			inConsoleMode |= ENABLE_VIRTUAL_TERMINAL_INPUT;
			outConsoleMode |= ENABLE_VIRTUAL_TERMINAL_PROCESSING | DISABLE_NEWLINE_AUTO_RETURN;
			if (!SetConsoleMode(iStdIn, inConsoleMode))
			{
				printConsoleNotSupported();
				if (!this.isCmdlet) Environment.Exit(7041);
				return this.Errors;
			}
			if (!SetConsoleMode(iStdOut, outConsoleMode))
			{
				printConsoleNotSupported();
				if (!this.isCmdlet) Environment.Exit(7041);
				return this.Errors;
			}
			this.commandModeSet = true;
			// Created before the handler starts, so the first route event finds a buffer ready.
			this.exitOutputBuffer = new CircularBuffer<byte>(6);

			// The await makes sure shellHandler is assigned and Open has been called before the
			// read loop uses it. All events are subscribed before Open, so none can fire
			// unhandled.
			await Task.Factory.StartNew(() => {
				shellHandler = new ShellRoutingHandler(serial);
				shellHandler.OnConnected += Handler_OnConnected;
				shellHandler.OnIdentityRetrieved += Handler_OnIdentityRetrieved;
				shellHandler.OnPortOpened += Handler_OnPortOpened;
				shellHandler.OnRouteSet += Handler_OnRouteSet;
				shellHandler.OnClosed += ShellHandler_OnClosed;
				shellHandler.OnError += ShellHandler_OnError;
				initConnection(null);
			});

			stdIn = Console.OpenStandardInput();
			stdOut = Console.OpenStandardOutput();
			Console.InputEncoding = Encoding.UTF8;
			Console.OutputEncoding = Encoding.UTF8;

			shouldEndSession = false;
			// Recorded so releaseSessionRead can abort this thread out of its blocking ReadKey.
			TerminalSessionThread = Thread.CurrentThread;

			sessionConnectionTimer = new Timer();
			sessionConnectionTimer.Elapsed += checkSessionConnection;
			sessionConnectionTimer.Interval = 1000;
			sessionConnectionTimer.Enabled = true;

			// Not awaited: the check runs ten seconds later while this thread sits in the read
			// loop.
			watchForTimeout();

			try
			{
				while (!shouldEndSession)
				{
					// Each key is sent as the UTF-8 bytes of its char.
					var info = Console.ReadKey(true);
					shellHandler.DispatchCommand(new ShellCommand(currentDeviceConnection, M2MCode.REQUEST_SEND, Encoding.UTF8.GetBytes(new[] { info.KeyChar })));
				}
			}
			catch (ThreadAbortException)
			{
				// The session was ended from another thread, which aborts this read; the errors
				// are still returned.
				Thread.ResetAbort();
			}
			catch (Exception e)
			{
				// In standalone mode the exception only reaches debug output; the loop ends and
				// Errors is returned.
				Debug.WriteLine(e);
				if (this.isCmdlet)
				{
					this.Errors.Add(new System.Management.Automation.ErrorRecord(e, ERROR_ID_CONNECTION_ERROR, ErrorCategory.ConnectionError, null));
				}
			}
			sessionConnectionTimer.Dispose();
			// The null-conditional is needed because sizeCheckTimer is only created by the first
			// route event, which may never arrive.
			sizeCheckTimer?.Dispose();
			return this.Errors;
		}

		private void checkSessionConnection(object source, ElapsedEventArgs e)
		{

		}

		public String CommandOutput { get; set; }
		/// <summary>
		/// Runs one command on the device. It uses the same console setup, but subscribes
		/// Handler_DispatchOnRouteSet and starts neither timer. It then blocks on a single ReadKey,
		/// which the user's key or the posted Return ends, and restores the console modes before
		/// returning Errors.
		/// </summary>
		public async Task<List<System.Management.Automation.ErrorRecord>> issueCommand(String deviceId, String command)
		{

			iStdIn = GetStdHandle(STD_INPUT_HANDLE);
			iStdOut = GetStdHandle(STD_OUTPUT_HANDLE);

			if (!GetConsoleMode(iStdIn, out uint inConsoleMode))
			{
				printConsoleNotSupported();
				if (!this.isCmdlet) Environment.Exit(7041); 
				return this.Errors;
			}

			if (!GetConsoleMode(iStdOut, out uint outConsoleMode))
			{
				printConsoleNotSupported();
				if (!this.isCmdlet) Environment.Exit(7041);
				return this.Errors;
			}
			defaultInConsoleMode = inConsoleMode;
			defaultOutConsoleMode = outConsoleMode;
			this.commandModeSet = true;
			inConsoleMode |= ENABLE_VIRTUAL_TERMINAL_INPUT;
			outConsoleMode |= ENABLE_VIRTUAL_TERMINAL_PROCESSING | DISABLE_NEWLINE_AUTO_RETURN;
			if (!SetConsoleMode(iStdIn, inConsoleMode))
			{
				printConsoleNotSupported();
				if (!this.isCmdlet) Environment.Exit(7041); 
				return this.Errors;
			}
			if (!SetConsoleMode(iStdOut, outConsoleMode))
			{
				printConsoleNotSupported();
				if (!this.isCmdlet) Environment.Exit(7041); 
				return this.Errors;
			}

			this.portsUrl = ShellAPI.Instance().GetShellRESTService().getRESTUrl() + "devices/" + deviceId + "/ports/";
			// Stored before the handler starts, because Handler_DispatchOnRouteSet sends it once
			// the initials echo is seen.
			commandToDispatch = command;
			await Task.Factory.StartNew(() => {
				shellHandler = new ShellRoutingHandler(deviceId);
				shellHandler.OnConnected += Handler_OnConnected;
				shellHandler.OnIdentityRetrieved += Handler_OnIdentityRetrieved;
				shellHandler.OnPortOpened += Handler_OnPortOpened;
				shellHandler.OnRouteSet += Handler_DispatchOnRouteSet;
				shellHandler.OnClosed += ShellHandler_OnClosed;
				shellHandler.OnError += ShellHandler_OnError;
				initConnection(null);
			});
			TerminalSessionThread = Thread.CurrentThread;
			stdIn = Console.OpenStandardInput();
			stdOut = Console.OpenStandardOutput();
			Console.InputEncoding = Encoding.UTF8;
			Console.OutputEncoding = Encoding.UTF8;
			watchForTimeout();
			Console.ReadKey();
			this.goBackToDefaultMode();
			return this.Errors;
		}

		/// <summary>
		/// Fire-and-forget async void that runs one check, 10000 ms after being called. If no route
		/// event has arrived by then, the session is ended through onTimeout.
		/// </summary>
		private async void watchForTimeout()
		{
			await Task.Delay(10000);
			if (!this.routeSet)
			{
				this.onTimeout();
			}
		}

		/// <summary>
		/// Both branches set shouldEndSession and restore the console. Only the cmdlet branch
		/// records a "ConnectionTimeout" error and releases the read; in the standalone tool the
		/// loop ends after the next key press has been dispatched.
		/// </summary>
		private void onTimeout()
		{
			if (this.isCmdlet)
			{
				shouldEndSession = true;
				goBackToDefaultMode();
				this.Errors.Add(new System.Management.Automation.ErrorRecord(new System.Runtime.InteropServices.ExternalException("Connection timed out."), "ConnectionTimeout", ErrorCategory.ConnectionError, null));
				releaseSessionRead();
			}
			else
			{
				shouldEndSession = true;
				goBackToDefaultMode();
				Console.WriteLine("Connection timed out.");
			}
		}

		/// <summary>
		/// Restores input first, then output. If the input restore fails the output one is skipped,
		/// and commandModeSet stays true, so a later call tries again.
		/// </summary>
		private void goBackToDefaultMode()
		{
			if (!this.commandModeSet) return;
			if (!SetConsoleMode(iStdIn, defaultInConsoleMode))
			{
				printConsoleNotSupported();
				if (!this.isCmdlet) Environment.Exit(7041); 
			}
			else if (!SetConsoleMode(iStdOut, defaultOutConsoleMode))
			{
				printConsoleNotSupported();
				if (!this.isCmdlet) Environment.Exit(7041); 
			}
			else this.commandModeSet = false;
		}

		/// <summary>
		/// Posting Return to the main window unblocks the pending ReadKey; the reading thread is
		/// then aborted so the cmdlet can return its errors. Used whenever a cmdlet session ends.
		/// </summary>
		private void releaseSessionRead()
		{
			// Queued to a pool thread, so the event handler that calls this returns at once rather
			// than doing the post and abort itself.
			ThreadPool.QueueUserWorkItem((object o) => {
				var windowHandle = Process.GetCurrentProcess().MainWindowHandle;
				PostMessage(windowHandle, WM_KEYDOWN, VK_RETURN, 0);
				if (TerminalSessionThread != null)
				{
					TerminalSessionThread.Abort();
					TerminalSessionThread = null;
				}
			});
		}

		/// <summary>
		/// Gives the same guidance text either way: as a "ConsoleNotSupported" ErrorRecord in
		/// cmdlet mode, or as console lines otherwise.
		/// </summary>
		private void printConsoleNotSupported()
		{
			if (this.isCmdlet) {
				StringBuilder message = new StringBuilder("This function requires a version of Windows 10 TH2 (1511) or Windows Server 2016 Technical Preview or newer. If you are already running a recent version of Windows, you may need to disable the use of the legacy console.\r\n");
				message.Append("To do so:\r\n");
				message.Append("- Open cmd.exe\r\n");
				message.Append("- Right click the title bar, go to Properties\r\n");
				message.Append("- Uncheck “Use Legacy Console” \r\n");
				message.Append("- Click OK and close the terminal\r\n");
				message.Append("- Try again in a new terminal\r\n");
				this.Errors.Add(new System.Management.Automation.ErrorRecord(new System.NotSupportedException(message.ToString()), "ConsoleNotSupported", ErrorCategory.NotImplemented, null));

			}
			else
			{
				Console.WriteLine("This function requires a version of Windows 10 TH2 (1511) or Windows Server 2016 Technical Preview or newer. If you are already running a recent version of Windows, you may need to disable the use of the legacy console.");
				Console.WriteLine("To do so:");
				Console.WriteLine("- Open cmd.exe");
				Console.WriteLine("- Right click the title bar, go to Properties");
				Console.WriteLine("- Uncheck “Use Legacy Console” ");
				Console.WriteLine("- Click OK and close the terminal");
				Console.WriteLine("- Try again in a new terminal");
			}
		}


		/// <summary>
		/// Open starts the connection; everything after that moves forward through the handler's
		/// events, beginning with OnConnected.
		/// </summary>
		private void initConnection(String deviceSerial)
		{
			shellHandler.Open();
		}

		/// <summary>
		/// A fresh handler is created by each session method, with that method's event handlers
		/// attached.
		/// </summary>
		private ShellRoutingHandler shellHandler { get; set; }
		/// <summary>
		/// Replaced by Handler_OnPortOpened and again by a successful ports response; every
		/// ShellCommand uses whichever value is current when it is built.
		/// </summary>
		private DeviceConnection currentDeviceConnection { get; set; }
		private String identity { get; set; }

#pragma warning disable IDE0060 // Remove unused parameter
		/// <summary>
		/// Called when the connection ends, including a normal close; the standalone tool exits
		/// with 1226, the cmdlet's pending read is released.
		/// </summary>
		private void ShellHandler_OnClosed(object sender, EventArgs e)
		{
			shouldEndSession = true;
			goBackToDefaultMode();
			if (!this.isCmdlet)
			{
				Console.WriteLine("Connection closed");
				Environment.Exit(1226);
			}
			else
			{
				releaseSessionRead();
			}
		}

		/// <summary>
		/// The standalone tool prints the message and exits with 10054; cmdlet mode records a
		/// "WSConnectionError" ErrorRecord and releases the read.
		/// </summary>
		private void ShellHandler_OnError(object sender, string e)
		{
			shouldEndSession = true;
			goBackToDefaultMode();
			if (!this.isCmdlet)
			{
				Console.WriteLine($"Connection error: {e}");
				Environment.Exit(10054);
			}
			else
			{
				this.Errors.Add(new System.Management.Automation.ErrorRecord(new System.Runtime.InteropServices.ExternalException($"Connection error: {e}"), "WSConnectionError", ErrorCategory.ConnectionError, null));
				releaseSessionRead();
			}
		}
#pragma warning restore IDE0060 // Remove unused parameter

		/// <summary>
		/// First link of the chain: once connected, ask for the device identity, which arrives in
		/// Handler_OnIdentityRetrieved.
		/// </summary>
		private void Handler_OnConnected(object sender, EventArgs e)
		{
			shellHandler.GetIdentifierForDevice();
		}
		private void Handler_OnPortOpened(object sender, int e)
		{
			// Pairs the opened port with the identity known at this moment.
			currentDeviceConnection = new DeviceConnection(identity, e);
		}

		/// <summary>
		/// Async void: stores the identity, then calls the ports REST service for the terminal
		/// service type. Success updates the connection and the routing port. A non-ok response and
		/// a thrown exception are handled separately, with different exit codes and exception
		/// types.
		/// </summary>
		private async void Handler_OnIdentityRetrieved(object sender, string e)
		{
			identity = e;
			try
			{
				RESTHTTPResponse<RESTPortsResponse> response = await ShellAPI.Instance().GetShellRESTService().callPorts(portsUrl, identity, null, ShellRESTService.M2MServiceType.TERMINAL);

				// OK
				if (response.ok())
				{
					RESTPortsResponse deviceConnectionInfo = response.getExpectedResponse();
					if (deviceConnectionInfo != null)
					{
						// If the response body is null, neither the connection nor the routing
						// port is replaced.
						currentDeviceConnection = new DeviceConnection(identity, deviceConnectionInfo.Port);
						shellHandler.RoutingPort = deviceConnectionInfo.Port;
					}
				}
				// ERROR HANDLING
				else
				{
					// The error text falls back to "no data" when the response carries no error
					// object.
					Debug.WriteLine("OpenTerminalResponse error: " + (response.getError() != null ? response.getError().getMessage() : "no data"));

					if (!this.isCmdlet)
					{
						shouldEndSession = true;
						goBackToDefaultMode();
						Console.WriteLine("Connection error: " + (response.getError() != null ? response.getError().getMessage() : "no data"));
						Environment.Exit(10061);
					}
					else
					{
						shouldEndSession = true;
						goBackToDefaultMode();
						this.Errors.Add(new System.Management.Automation.ErrorRecord(new System.Runtime.InteropServices.ExternalException("Connection error: " + (response.getError() != null ? response.getError().getMessage() : "no data")), ERROR_ID_CONNECTION_ERROR, ErrorCategory.ConnectionError, null));
						releaseSessionRead();
					}
				}
			}
			catch (Exception exc)
			{
				Debug.WriteLine(exc.Message);
				if (!this.isCmdlet)
				{
					shouldEndSession = true;
					goBackToDefaultMode();
					Console.WriteLine("Connection error.");
					Environment.Exit(13816);
				}
				else
				{
					shouldEndSession = true;
					goBackToDefaultMode();
					this.Errors.Add(new System.Management.Automation.ErrorRecord(new System.InvalidOperationException("Connection error", exc), ERROR_ID_CONNECTION_ERROR, ErrorCategory.ConnectionError, null));
					releaseSessionRead();
				}
			}
		}

#pragma warning disable IDE0060 // Remove unused parameter
		/// <summary>
		/// Output handler for interactive sessions. It writes the raw bytes to stdout, feeds each
		/// byte into exitOutputBuffer and ends the session when the last six bytes match the exit
		/// echo. The first event also sends the initial message and starts resize polling.
		/// </summary>
		private void Handler_OnRouteSet(object sender, RouteInfo e)
		{
			routeSet = true;

			Debug.WriteLine("got chars:" + BitConverter.ToString(e.Route));
			stdOut.Write(e.Route, 0, e.Route.Length);
			for (var i = 0; i < e.Route.Length; i++)
			{
				exitOutputBuffer.Enqueue(e.Route[i]);
			}
			var currentBufferArr = exitOutputBuffer.ToArray();
			// The check runs only once six bytes are held. For example, after the device echoes
			// the exit line followed by CR LF, the buffer holds exactly those six bytes; with
			// shorter output the check is skipped.
			if (currentBufferArr.Length == 6)
			{
				//Check for exit
				if (currentBufferArr[0] == 101 && currentBufferArr[1] == 120 && //exit
					currentBufferArr[2] == 105 && currentBufferArr[3] == 116 &&
					currentBufferArr[4] == 0x0D && currentBufferArr[5] == 0x0A) //CRLF
				{
					shouldEndSession = true;
					this.goBackToDefaultMode();
					if (!this.isCmdlet)
					{
						Environment.Exit(0);
					}
					else
					{
						releaseSessionRead();
					}
				}
			}

			// Happens on the first route event only. It sends INITIAL_MESSAGE, starts one-second
			// size polling, and pushes the current size once right away.
			if (!initialsSent)
			{
				initialsSent = true;
				byte[] initialData = System.Text.Encoding.UTF8.GetBytes(INITIAL_MESSAGE);
				shellHandler.DispatchCommand(new ShellCommand(currentDeviceConnection, M2MCode.REQUEST_SEND, initialData));

				sizeCheckTimer = new Timer();
				sizeCheckTimer.Elapsed += checkSize;
				sizeCheckTimer.Interval = 1000;
				sizeCheckTimer.Enabled = true;
				updateTerminalSize();
			}
		}
#pragma warning restore IDE0060 // Remove unused parameter

		/// <summary>
		/// Records the size checkSize compares against, then sends it as a serialized
		/// DimensionMessage (height, width) with REQUEST_SEND_CONTROL, separate from keystroke
		/// data.
		/// </summary>
		private void updateTerminalSize()
		{
			this.lastCols = System.Console.WindowWidth;
			this.lastRows = System.Console.WindowHeight;
			DimensionMessage dim = new DimensionMessage(System.Console.WindowHeight, System.Console.WindowWidth);
			shellHandler.DispatchCommand(new ShellCommand(currentDeviceConnection, M2MCode.REQUEST_SEND_CONTROL, Encoding.UTF8.GetBytes(dim.Serialize())));
		}

		private void checkSize(object source, ElapsedEventArgs e)
		{
			// Sends only on a change: going from 120x30 to 100x30 triggers one update, and later
			// ticks at 100x30 send nothing.
			if (this.lastCols != System.Console.WindowWidth || this.lastRows != System.Console.WindowHeight)
			{
				updateTerminalSize();
			}
		}

		public List<RESTShellDevice> StatusResult { get; set; }

		/// <summary>
		/// Fetches every device and then either picks the one whose serial equals deviceId or uses
		/// them all. Standalone prints aligned rows, while cmdlet mode fills StatusResult. It
		/// returns its own error list, not Errors.
		/// </summary>
		public async Task<List<System.Management.Automation.ErrorRecord>> checkDeviceStatus(String deviceId)
		{
			List<System.Management.Automation.ErrorRecord> records = new List<System.Management.Automation.ErrorRecord>();
			int col0Longest = 0;
			int col1Longest = 0;
			// Fixed at 8, wide enough for "Online", "Offline" or "?".
			int col2Longest = 8;

			Console.WriteLine("Checking device...");
			RESTHTTPResponse<List<RESTShellDevice>> response = await ShellAPI.Instance().GetShellRESTService().getDevices();
			if (response.isValid())
			{
				if (!String.IsNullOrEmpty(deviceId))
				{
					RESTShellDevice specified = null;
					foreach (RESTShellDevice device in response.getExpectedResponse())
					{
						// An exact, case-sensitive comparison; the first match wins.
						if (device.Serial.Equals(deviceId))
						{
							specified = device;
							break;
						}
					}
					// Reset even when no device matches, so in cmdlet mode StatusResult is empty
					// and an error record is returned.
					StatusResult = new List<RESTShellDevice>();
					if (specified != null)
					{
						if (!this.isCmdlet) {
							col0Longest = specified.Name.Length;
							col1Longest = specified.Serial.Length;
							Console.WriteLine();
							// Negative alignment left-justifies. The widths come from this one
							// device, so a name "pi" gives the format "{0,-2} …".
							Console.WriteLine(string.Format("{0," + -col0Longest + "} {1," + -col1Longest + "} {2," + -col2Longest + "}", specified.Name, specified.Serial, specified.Online.HasValue ? (specified.Online.Value ? "Online" : "Offline") : "?"));
						} else
						{
							StatusResult.Add(specified);
						}
					} else
					{
						if (!this.isCmdlet)
						{
							Console.Write("Specified device with ID " + deviceId + " doesn't exist.");
							Environment.Exit(1162);
						} else
						{
							records.Add(new System.Management.Automation.ErrorRecord(new System.ArgumentException("Specified device with ID " + deviceId + " doesn't exist."), "NoSuchDevice", ErrorCategory.ResourceUnavailable, null));
						}
					}
				} else
				{
					// Two passes: the first finds the widest name and serial (starting from 0,
					// with no header row), the second prints every device padded to those widths.
					if (!this.isCmdlet) { 
						foreach (RESTShellDevice device in response.getExpectedResponse())
						{
							if (device.Name.Length > col0Longest)
							{
								col0Longest = device.Name.Length;
							}
							if (device.Serial.Length > col1Longest)
							{
								col1Longest = device.Serial.Length;
							}
						}
						Console.WriteLine();
						foreach (RESTShellDevice device in response.getExpectedResponse())
						{
							Console.WriteLine(string.Format("{0," + -col0Longest + "} {1," + -col1Longest + "} {2," + -col2Longest + "}", device.Name, device.Serial, device.Online.HasValue ? (device.Online.Value ? "Online" : "Offline") : "?"));
						}
					} else
					{
						this.StatusResult = new List<RESTShellDevice>();
						this.StatusResult.AddRange(response.getExpectedResponse());
					}
				}

            }
            else
            {
				if (!this.isCmdlet)
				{
					Console.Write("Error checking status: ");
					// Uses the error message, or "unknown" when the response carries no error
					// object, then exits.
					Console.Write((response.getError() != null ? response.getError().getMessage() : "unknown"));
					Environment.Exit(13816);
				}
				else
				{
					records.Add(new System.Management.Automation.ErrorRecord(new System.Runtime.InteropServices.ExternalException("Error checking status:  " + (response.getError() != null ? response.getError().getMessage() : "unknown")), ERROR_ID_CONNECTION_ERROR, ErrorCategory.ConnectionError, null));
				}
			}
			return records;
		}

#pragma warning disable IDE0060 // Remove unused parameter
		/// <summary>
		/// Command-mode state machine. The first event sends INITIAL_MESSAGE; later events collect
		/// text until its echo is seen, then send the command plus CRLF, wait for the command's
		/// echo, and pass output on until a prompt pattern appears.
		/// </summary>
		private void Handler_DispatchOnRouteSet(object sender, RouteInfo e)
		{
			routeSet = true;

			Debug.WriteLine("got chars:" + BitConverter.ToString(e.Route));
			if (!initialsSent)
			{
				waitingForInitials = true;
				initialsSent = true;
				byte[] initialData = System.Text.Encoding.UTF8.GetBytes(INITIAL_MESSAGE);
				shellHandler.DispatchCommand(new ShellCommand(currentDeviceConnection, M2MCode.REQUEST_SEND, initialData));
			}

			else
			{
				this.output.Append(Encoding.UTF8.GetString(e.Route));
				// Both markers are required, and output builds up across events, so an echo split
				// over several chunks is still found.
				if (this.output.ToString().Contains("clear") && this.output.ToString().Contains("TERM="))
				{
					this.output.Clear();
					this.waitingForInitials = false;
				}

				if (!waitingForInitials)
				{
					if (!this.issuedCommand)
					{
						this.issuedCommand = true;
						byte[] command = System.Text.Encoding.UTF8.GetBytes(this.commandToDispatch + "\r\n");
						shellHandler.DispatchCommand(new ShellCommand(currentDeviceConnection, M2MCode.REQUEST_SEND, command));
					}
					else
					{
						// The echoed command line marks where output starts. Clearing output lets
						// the prompt regex see only command output, and the return means the bytes
						// in this chunk are not forwarded.
						if (this.output.ToString().Contains(this.commandToDispatch + "\r\n"))
						{
							//About to start writing output
							this.output.Clear();
							this.canDisplayOutput = true;
							return;
						} else
						{
							// Matches a newline followed by text, a colon, more text and a dollar
							// sign, the shape of a shell prompt such as "\nuser@host:~$".
							Regex regex = new Regex(@"\n.*:.*\$", RegexOptions.IgnoreCase);
							if (regex.IsMatch(this.output.ToString()))
							{
								this.goBackToDefaultMode();
								if (!this.isCmdlet)
								{
									Environment.Exit(0);
								}
								else
								{
									// Clearing canDisplayOutput before the block below means the
									// chunk holding the prompt is not added to CommandOutput. The
									// builder is copied before the thread is aborted and Return is
									// posted.
									this.canDisplayOutput = false;
                                    if (this.TerminalSessionThread != null)
                                    {
                                        this.CommandOutput = this.commandOutputBuilder.ToString();
                                        this.TerminalSessionThread.Abort();
                                        this.TerminalSessionThread = null;
                                        ThreadPool.QueueUserWorkItem((object o) => {
                                            var windowHandle = Process.GetCurrentProcess().MainWindowHandle;
                                            PostMessage(windowHandle, WM_KEYDOWN, VK_RETURN, 0);
                                        });
                                    }
                                }
							}
						}
						if (this.canDisplayOutput)
						{
							if (!this.isCmdlet)
							{
								stdOut.Write(e.Route, 0, e.Route.Length);
							} else
							{
								this.commandOutputBuilder.Append(Encoding.UTF8.GetString(e.Route));
							}
						}

					}
				}
			}
		}
#pragma warning restore IDE0060

		public async Task<List<System.Management.Automation.ErrorRecord>> rebootDevice(String deviceId)
		{
			List<System.Management.Automation.ErrorRecord> errors = new List<System.Management.Automation.ErrorRecord>();
			Console.WriteLine("Rebooting device...");
			// The reboot URL is built from the REST base URL and the device ID. On success, only
			// standalone mode prints anything; cmdlet mode gets an empty list.
			RESTHTTPResponse<AbstractMessage> response = await ShellAPI.Instance().GetShellRESTService().callReboot(ShellAPI.Instance().GetShellRESTService().getRESTUrl() + "devices/" + deviceId + "/reboot/");
			if (response.ok())
			{
				if (!this.isCmdlet)
				{
					Console.WriteLine("Reboot successful.");
				}
			}
			else
			{
				if (!this.isCmdlet)
				{
					Console.Write("Error rebooting: ");
					Console.Write((response.getError() != null ? response.getError().getMessage() : "unknown"));
					Environment.Exit(13816);
				} else
				{
					errors.Add(new System.Management.Automation.ErrorRecord(new System.Runtime.InteropServices.ExternalException("Error rebooting: " + (response.getError() != null ? response.getError().getMessage() : "unknown")), ERROR_ID_CONNECTION_ERROR, ErrorCategory.ConnectionError, null));
				}
			}
			return errors;
		}

		/// <summary>
		/// Set only in cmdlet mode, to the raw device list from the REST response.
		/// </summary>
		public List<RESTShellDevice> DeviceListResponse { get; private set; }

		/// <summary>
		/// Widths start at the header lengths, so headers always fit; "Status  " is padded to 8 for
		/// "Offline". A first pass widens the columns to the longest values and a second pass
		/// prints the rows, while cmdlet mode stores the list instead.
		/// </summary>
		public async Task<List<System.Management.Automation.ErrorRecord>> displayDeviceList()
		{
			List<System.Management.Automation.ErrorRecord> errors = new List<System.Management.Automation.ErrorRecord>();
			string col0 = "Device name";
			string col1 = "Device ID";
			string col2 = "Status  ";
			string col3 = "Machine type";
			string col4 = "Agent version";
			int col0Longest = col0.Length;
			int col1Longest = col1.Length;
			int col2Longest = col2.Length;
			int col3Longest = col3.Length;
			int col4Longest = col4.Length;

			System.Console.WriteLine("Checking devices...");
			RESTHTTPResponse<List<RESTShellDevice>> response = await ShellAPI.Instance().GetShellRESTService().getDevices();
			if (response.isValid())
			{
				if (!this.isCmdlet)
				{
					foreach (RESTShellDevice device in response.getExpectedResponse())
					{
						if (device.Name.Length > col0Longest)
						{
							col0Longest = device.Name.Length;
						}
						if (device.Serial.Length > col1Longest)
						{
							col1Longest = device.Serial.Length;
						}
						if (device.MachineTypeDisplay.Length > col3Longest)
						{
							col3Longest = device.MachineTypeDisplay.Length;
						}
						if (device.AgentVersion.Length > col4Longest)
						{
							col4Longest = device.AgentVersion.Length;
						}
					}
					Console.WriteLine();
					// The header row uses the same widths as the data rows, with a blank line
					// before and after it.
					Console.WriteLine(string.Format("{0," + -col0Longest + "} {1," + -col1Longest + "} {2," + -col2Longest + "} {3," + -col3Longest + "} {4," + -col4Longest + "}", col0, col1, col2, col3, col4));
					Console.WriteLine();
					foreach (RESTShellDevice device in response.getExpectedResponse())
					{
						Console.WriteLine(string.Format("{0," + -col0Longest + "} {1," + -col1Longest + "} {2," + -col2Longest + "} {3," + -col3Longest + "} {4," + -col4Longest + "}", device.Name, device.Serial, device.Online.HasValue ? (device.Online.Value ? "Online" : "Offline") : "?", device.MachineTypeDisplay, device.AgentVersion));
					}
				} else
				{
					this.DeviceListResponse = response.getExpectedResponse();
				}
			}
			else
			{
				if (!this.isCmdlet)
				{
					Console.Write("Error loading devices: ");
					Console.Write((response.getError() != null ? response.getError().getMessage() : "unknown"));
					Environment.Exit(13816);
				}
				else
				{
					errors.Add(new System.Management.Automation.ErrorRecord(new System.Runtime.InteropServices.ExternalException("Error loading devices: " + (response.getError() != null ? response.getError().getMessage() : "unknown")), ERROR_ID_CONNECTION_ERROR, ErrorCategory.ConnectionError, null));
				}
			}
			return errors;
		}
	}
}
