/*
 * Lets the app exchange commands with an external process over a line-based text protocol.
 * Subclasses of ServerLink supply the transport through four abstract methods. ReadInput splits
 * incoming text into lines: lines starting with '<' become replies to this side's commands, and
 * lines starting with '>' become incoming requests. HandleRequest runs each request through the
 * static CommandHandler table and writes the answer back. Outgoing traffic takes one of three
 * paths: blocking RequestSync round trips, a queue that Update moves one step per call, or
 * throttled RequestAsync polls over that queue. NativeMethods declares libc bindings and the
 * fd_set and timeval layouts that Select takes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Globals;
using UnityEngine;
using Object = UnityEngine.Object;

namespace AppControl {
/// <summary>
/// Base class for named handlers of incoming requests. Constructing an instance registers it in a
/// static table that all handlers share, and Dispatch finds it there by the command name taken from
/// a request line.
/// </summary>
public class CommandHandler
{
	public CommandHandler( string commandName )
	{
		this.commandName = commandName;
		// Dictionary.Add throws if the name is already registered, so only one handler per command
		// name can exist until Unregister removes it.
		handlers.Add( commandName, this );
	}

	public void Unregister()
	{
		if ( handlers.ContainsKey( commandName ) )
		{
			handlers.Remove( commandName );
		}
	}

	/// <summary>
	/// By default the command succeeds with no results, and subclasses override this. Because
	/// results is an out parameter, it must be assigned on every path.
	/// </summary>
	protected virtual bool Execute(List< string > arguments, out List< string > results)
	{
		results = new List< string >();
		return true;
	}

	protected string commandName;
	private static Dictionary< string, CommandHandler > handlers = new Dictionary< string, CommandHandler >();



	/// <summary>
	/// ServerLink.HandleRequest calls this. An unknown name returns false with an empty list, which
	/// turns the reply into "&gt;ERROR".
	/// </summary>
	public static bool Dispatch(string name, List< string > arguments, out List< string > results)
	{
		if ( handlers.ContainsKey( name ) )
			return handlers[ name ].Execute( arguments, out results );

		results = new List< string >();
		return false;
	}
} // CommandHandler
} // AppControl

namespace AppControl {
public class QuitCommand : CommandHandler
{
	public QuitCommand() : base( "AppQuit" )
	{
	}

	protected override bool Execute(List< string > arguments, out List< string > results)
	{
		Global.LogInfo( "AppQuit" );
		Application.Quit();
		results = new List< string >();
		return true;
	}
} // QuitCommand
} // AppControl

namespace AppControl {
public class FullscreenCommand : CommandHandler
{
	public FullscreenCommand() : base( "SetFullscreen" )
	{
	}

	protected override bool Execute(List< string > arguments, out List< string > results)
	{
		if ( arguments.Count >= 1 )
		{
			Global.LogInfo( "SetFullscreen: " + arguments[ 0 ] );
			// Only the text "1" gives true. The case-insensitive compare changes nothing for a
			// digit, so "true" or "yes" give false.
			bool fullscreen = arguments[ 0 ].Equals( "1", System.StringComparison.OrdinalIgnoreCase );
			// The flag reaches Global.SetSilent only when debug is enabled. Otherwise the command
			// is just logged, and it still reports success.
			if ( Global.IsDebugEnabled() )
				Global.SetSilent( fullscreen );
		}

		results = new List< string >();
		return true;
	}
} // FullscreenCommand
} // AppControl

namespace AppControl {
public class MuteCommand : CommandHandler
{
	public MuteCommand() : base( "SetMute" )
	{
	}

	protected override bool Execute(List< string > arguments, out List< string > results)
	{
		// A missing argument is not an error: the command still returns true with no results.
		if ( arguments.Count >= 1 )
		{
			Global.LogInfo( "SetMute: " + arguments[ 0 ] );
			bool mute = arguments[ 0 ].Equals( "1", System.StringComparison.OrdinalIgnoreCase );
			// The "1" rule is the same as for SetFullscreen. The audio service is looked up
			// through the service locator on each call.
			LightmapTransfer.ServiceLocator.Get< LightmapTransfer.AudioService >().SetMuted(mute);
		}

		results = new List< string >();
		return true;
	}
} // MuteCommand
} // AppControl

namespace AppControl {
public class VisibleCommand : CommandHandler
{
	public VisibleCommand() : base( "SetVisible" )
	{
	}

	protected override bool Execute(List< string > arguments, out List< string > results)
	{
		// Only logs the argument, and success is reported either way.
		if ( arguments.Count >= 1 )
		{
			Global.LogInfo( "SetVisible: " + arguments[ 0 ] );
		}

		results = new List< string >();
		return true;
	}
} // VisibleCommand
} // AppControl

namespace AppControl {
/// <summary>
/// libc bindings plus managed layouts of fd_set and timeval, as taken by the Select declaration
/// below.
/// </summary>
public class NativeMethods
{
	public const int OpenNonBlock = 4;
	public const int OpenReadOnly = 0;
	public const int OpenReadWrite = 2;
	public const int OpenWriteOnly = 1;
	public const int OpenCreate = 512;

	public struct FdSet
	{
		private const int BitsPerInt = 32;
		public const int MaxFds = 1024;

		[System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = MaxFds )]
		public int[] bits;
		/// <summary>
		/// The bit for descriptor fd sits in bits[fd / 32] at position fd % 32. For fd 37 that is
		/// bits[1], bit 5. Allocate must run first, because bits is null in a default struct.
		/// </summary>
		public void ClearBit(int fd)
		{
			bits[ fd / BitsPerInt ] &= ~( 1 << ( fd % BitsPerInt & 31 ) );
		}

		public void Allocate()
		{
			bits = new int[ NativeMethods.FdSet.MaxFds ];
		}

		/// <summary>
		/// Returns the masked int, not a bool, and it is nonzero when the bit is set. With fd 37
		/// set, the result is 1 &lt;&lt; 5 = 32.
		/// </summary>
		public int IsSet( int fd )
		{
			return bits[ fd / BitsPerInt ] & 1 << fd % FdSet.BitsPerInt;
		}

		public void SetBit(int fd)
		{
			bits[ fd / BitsPerInt ] |= 1 << ( fd % BitsPerInt & 31 );
		}
	}

	/// <summary>
	/// Passed by ref to Select as its timeout.
	/// </summary>
	public struct TimeVal
	{
		public long Seconds;
		public long Microseconds;
	}

	[System.Runtime.InteropServices.DllImport( "libc.dylib", EntryPoint = "close" )]
	public static extern int Close(int fd);

	[System.Runtime.InteropServices.DllImport( "libc.dylib", EntryPoint = "fclose" ) ]
	public static extern int FClose(IntPtr stream);

	[System.Runtime.InteropServices.DllImport( "libc.dylib", EntryPoint = "fdopen" ) ]
	public static extern IntPtr FDOpen(int fildes, string mode);

	[System.Runtime.InteropServices.DllImport( "libc.dylib", EntryPoint = "fflush" ) ]
	public static extern int FFlush(IntPtr stream);

	[System.Runtime.InteropServices.DllImport( "libc.dylib", EntryPoint = "fgets" ) ]
	public static extern IntPtr FGets([System.Runtime.InteropServices.Out] byte[] buffer, int size, IntPtr stream);

	[System.Runtime.InteropServices.DllImport( "libc.dylib", EntryPoint = "fwrite" ) ]
	public static extern int FWrite(byte[] buffer, int size, int count, IntPtr stream);

	[System.Runtime.InteropServices.DllImport( "libc.dylib", EntryPoint = "open" ) ]
	public static extern int Open(string path, int flags);

	[System.Runtime.InteropServices.DllImport( "libc.dylib", EntryPoint = "select" ) ]
	public static extern int Select(int nfds, ref NativeMethods.FdSet readfds, IntPtr writefds, IntPtr errorfds, ref NativeMethods.TimeVal timeout);
} // NativeMethods
} // AppControl

namespace AppControl {
/// <summary>
/// Protocol engine over a line transport supplied by subclasses. It must be driven by calling
/// Update regularly; each call either answers one incoming request or advances the command queue.
/// </summary>
public abstract class ServerLink
{
	// abstract WinWatchdogStub base

	protected enum CommandState
	{
		Idle = 0, // just created
		Sending = 1, // trying to send
		Sent = 2, // trying to get response
		Received = 3,
		Succeeded = 4, // ok, finished
		Failed = 5, // failed, finished
	}

	/// <summary>
	/// One queued command. ProcessCommandQueue moves its State from Idle to Sending, then Sent,
	/// then Succeeded or Failed. The constructor copies Arguments, so later changes to the caller's
	/// sequence are not sent.
	/// </summary>
	protected class CommandEntry
	{
		public CommandEntry(string name, IEnumerable< string > arguments)
		{
			Name = name;
			Arguments = new List< string >();
			Arguments.AddRange( arguments );
			Results = new List< string >();
			Response = string.Empty;
			State = CommandState.Idle;
		}

		public string Name;
		public CommandState State;
		public List< string > Arguments;
		public List< string > Results;
		public string Response;
	}

	/// <summary>
	/// Minimum gap before the same async request key is queued again. It is compared against
	/// differences of Global.PrimaryMetric.
	/// </summary>
	private const double RequestInterval = 0.1;
	/// <summary>
	/// How long ReadResponseLine waits in blocking calls, measured with Time.realtimeSinceStartup.
	/// </summary>
	private const float ResponseTimeout = 3.0f;

	protected List< CommandEntry > commands = new List< CommandEntry >();

	/// <summary>
	/// Async entries keyed by request key. An entry stays here until a RequestAsync call collects
	/// its finished state, even after it has left commands.
	/// </summary>
	private Dictionary< string, CommandEntry > pendingRequests = new Dictionary< string, CommandEntry >();

	protected double elapsedTime;

	/// <summary>
	/// Set by the latest ReadResponseLine when no reply arrived within its timeout. RequestSync and
	/// ReceiveResponse both check it.
	/// </summary>
	protected bool timedOut;
	/// <summary>
	/// Holds a partial incoming line across TryReadLine chunks until a newline completes it.
	/// </summary>
	protected string lineBuffer;

	private Dictionary< string, double > lastRequestTimes = new Dictionary< string, double >();

	private string parameterLine;

	/// <summary>
	/// Result of the last HandleRequest. When it is true, the queue is not advanced, so one call
	/// does one exchange.
	/// </summary>
	private bool requestHandled;
	private Dictionary< string, string > parameters = new Dictionary< string, string >();

	/// <summary>
	/// While this is set, Update does not handle incoming requests, and they stay buffered in
	/// requestLines.
	/// </summary>
	private bool commandInProgress;
	protected List< string > requestLines = new List< string >();

	protected List< string > responseLines = new List< string >();

	protected ServerLink()
	{
	}

	protected abstract bool TryReadLine(out string line);

	protected abstract bool WriteLine(string line);

	protected abstract bool SendLineChecked(string line, out bool wait);

	protected abstract bool PollReady(out bool wait);

	public virtual bool Connect()
	{
		return true;
	}

	/// <summary>
	/// All five slots are always sent, and a null argument goes out as an empty field. The call
	/// blocks up to ResponseTimeout, and the results are discarded.
	/// </summary>
	public bool ExecuteCommand(string command, string arg1, string arg2, string arg3, string arg4)
	{
		List< string > arguments;

		List< string > list = new List< string >();
		list.Add( command );
		list.Add( arg1 );
		list.Add( arg2 );
		list.Add( arg3 );
		list.Add( arg4 );
		arguments = list;

		return RequestSync( "Execute", arguments, out var results );
	}

	/// <summary>
	/// Reads without blocking (timeout 0). If no line is ready, timedOut is set and the method
	/// returns true with the entry still Sent, so the next Update tries again.
	/// </summary>
	protected bool ReceiveResponse(CommandEntry entry)
	{
		entry.Response = ReadResponseLine( 0f );
		if ( timedOut )
			return true;

		entry.State = CommandState.Succeeded;
		// ReadResponseLine also returns an empty string at end of input, so EOF marks the command
		// Failed here.
		if ( entry.Response.Length <= 0 )
		{
			Global.LogInfo( "error: response data is empty" );
			entry.State = CommandState.Failed;
			return false;
		}

		var parts = entry.Response.Split( new []{ ';'} );
		List< string > values = new List< string >( parts );
		for ( int i = 0; i < values.Count; i++ )
		{
			string value;
			// A bad escape returns false and leaves only the text decoded up to that point. The
			// return value is ignored, so the field ends up truncated.
			UnescapeValue(out value, values[i]);
			values[ i ] = value;
		}

		if ( values.Count < 1 )
		{
			Global.LogInfo( "error: response has wrong format2: " + entry.Response );
			entry.State = CommandState.Failed;
			return false;
		}

		if ( values[ 0 ] != "OK" )
		{
			Global.LogInfo( "error: server respond with error." + entry.Response );
			entry.State = CommandState.Failed;
			return false;
		}

		// Unlike RequestSync, a bare "OK" with no values counts as success here.
		values.RemoveAt( 0 );
		entry.Results.AddRange( values );
		return true;
	}

	public string GetValue(string key)
	{
		if ( parameters.ContainsKey( key ) )
			return parameters[ key ];
		else
			return string.Empty;
	}

	public string GetParameterLine()
	{
		return parameterLine;
	}

	/// <summary>
	/// Blocking. Only the first result field is parsed: it is split on '-', the first token is the
	/// key, and the second token or "1" is the value, with the first occurrence winning. "-w 800
	/// -fs -w 1024" gives w=800 and fs=1. A value containing '-' is split as well, so "-p a-b"
	/// gives p=a and b=1.
	/// </summary>
	public bool LoadParameters()
	{
		List< string > results;
		List< string > arguments = new List< string >();
		var ok = RequestSync( "GetParameters", arguments, out results );

		if ( !ok )
		{
			Global.LogErrorMessage( "GetParameters failed" );
			return false;
		}

		if ( results.Count > 0 )
		{
			parameterLine = results[ 0 ];
			var options = results[ 0 ].Split( new [] { '-' } );
			foreach ( var option in options )
			{
				List< string > tokens = option.Trim().Split( new [] { ' '}, System.StringSplitOptions.RemoveEmptyEntries ).ToList();
				if ( tokens.Count >= 1 )
				{
					if ( parameters.ContainsKey( tokens[ 0 ] ) )
						continue;

					if ( tokens.Count >= 2 )
						parameters[ tokens[ 0 ] ] = tokens[ 1 ];
					else
						parameters[ tokens[ 0 ] ] = "1";
				}
			}
		}

		return true;
	}

	/// <summary>
	/// RequestSync already strips the leading OK, so pending clears only when the next field is
	/// also "OK". "OK;OK;x;y" gives values [x, y]. "OK;busy" leaves pending true and still returns
	/// true. The method returns false only when the request itself fails.
	/// </summary>
	public bool GetResponse(int id, out bool pending, out List< string > values)
	{
		pending = true;
		values = new List< string >();
		List< string > arguments;

		List< string > list = new List< string >();
		list.Add( id.ToString() );
		arguments = list;
		var ok = RequestSync( "GetResponse", arguments, out var results );
		if ( !ok )
			return false;

		if ( results.Count < 1 )
			return true;

		if ( results[ 0 ] != "OK" )
			return true;

		pending = false;
		for ( int i = 1; i < results.Count; i++ )
			values.Add( results[ i ] );

		return true;
	}

	/// <summary>
	/// Does not block. It returns true only on the call that collects a finished reply of exactly
	/// two fields, with a non-empty name and an integer value. Every other call returns false, so
	/// callers poll.
	/// </summary>
	public bool GetStreamingInfo(out string name, out int value)
	{
		name = string.Empty;
		value = 0;
		List< string > arguments;
		List< string > results;

		List< string > list = new List< string >();
		arguments = list;

		var ok = RequestAsync( "StreamingInfo", arguments, out results, string.Empty );
		if ( ok && results.Count == 2 && results[ 0 ] != string.Empty )
		{
			// If parsing fails, TryParse sets value to 0.
			var parsed = int.TryParse( results[ 1 ], out value );
			if ( parsed )
			{
				name = results[ 0 ];
				return true;
			}
		}

		return false;
	}

	public bool IsReady()
	{
		return CanProcess();
	}

	protected virtual bool CanProcess()
	{
		return true;
	}

	public bool IsBlockValid(string block)
	{
		List< string > results;
		List< string > arguments;

		List< string > list = new List< string >();
		list.Add( block );
		arguments = list;

		var ok = RequestAsync( "IsBlockValid", arguments, out results, string.Empty );
		// The reply must echo the queried block as its first field and carry "1" as its second.
		if ( ok && results.Count == 2 && results[ 0 ].Equals( block ) && results[ 1 ].Equals( "1" ) )
			return true;

		// Advances the queue here as well, unless the last Update handled a request, so the queued
		// query progresses between Updates.
		if ( !requestHandled )
			ProcessCommandQueue();

		return false;
	}

	public bool IsProcessFinished(string process, out bool finished, out int exitCode)
	{
		finished = false;
		exitCode = 0;
		List< string > results;
		List< string > arguments;

		List< string > list = new List< string >();
		list.Add( process );
		arguments = list;
		var ok = RequestSync( "IsProcessFinished", arguments, out results );
		if ( !ok || results.Count != 2 )
			return false;

		// Any first field other than "0" means finished. The return value only says whether the
		// exit code parsed.
		finished = results[ 0 ] != "0";
		ok = int.TryParse( results[ 1 ], out exitCode );
		return ok;
	}

	public void LogToConsole(string message)
	{
		List< string > arguments;
		List< string > list = new List< string >();
		list.Add( message );
		arguments = list;

		AddCommand( "LogToConsole", arguments );
	}

	public void OpenHelpPage(string page)
	{
		List< string > arguments = new List< string >();

		// An empty page sends no arguments. A null page is added and goes out as an empty field.
		if ( page != string.Empty )
			arguments.Add( page );

		AddCommand( "OpenHelpCMS", arguments );
	}

	public void ScheduleCommand(string command, string arg1, string arg2, string arg3, string arg4)
	{
		List< string > arguments;
		List< string > list = new List< string >();
		list.Add( command );
		list.Add( arg1 );
		list.Add( arg2 );
		list.Add( arg3 );
		list.Add( arg4 );
		arguments = list;

		this.AddCommand( "Schedule", arguments );
	}

	/// <summary>
	/// Builds "&lt;Name;arg1;arg2" with each argument escaped. If the transport asks to wait, the
	/// entry stays Sending and SendPoll finishes it on later calls.
	/// </summary>
	protected bool SendCommand(CommandEntry entry)
	{
		string line = "<";
		line += entry.Name;
		if ( entry.Arguments != null )
		{
			foreach ( string argument in entry.Arguments )
			{
				line += ";";
				line += EscapeValue( argument );
			}
		}

		entry.State = CommandState.Sending;
		var sent = SendLineChecked( line, out var wait );
		if ( !sent )
		{
			entry.State = CommandState.Failed;
			Global.LogInfo( "error: could not send command." );
			return false;
		}

		if ( wait )
			return true; // wait

		entry.State = CommandState.Sent;
		return true;
	}

	/// <summary>
	/// Used for entries that are still Sending. A failure marks the entry Failed, and a further
	/// wait leaves its state unchanged.
	/// </summary>
	protected bool SendPoll(CommandEntry entry)
	{
		var ok = PollReady( out var wait );
		if ( !ok )
		{
			entry.State = CommandState.Failed;
			Global.LogInfo( "error: could not send command." );
			return false;
		}

		if ( wait )
			return true; // wait

		entry.State = CommandState.Sent;
		return true;
	}

	public int SendRequest(string target, string request, List< string > extraArguments)
	{
		List< string > arguments;

		List< string > list = new List< string >();
		list.Add( target );
		list.Add( request );
		arguments = list;

		if ( extraArguments != null )
			arguments.AddRange( extraArguments );

		AddCommand( "SendRequest", arguments );
		// Always 1, because the command is only queued here and not sent.
		return 1;
	}

	public void SetMessageWindow(uint window)
	{
		List< string > arguments;
		List< string > list = new List< string >();
		list.Add( window.ToString() );
		arguments = list;

		AddCommand( "SetMsgWindow", arguments );
	}

	public void RequestBlock(string block)
	{
		List< string > arguments;
		List< string > list = new List< string >();
		list.Add( block );
		arguments = list;

		AddCommand( "NeededBlock", arguments );
	}

	public void SetParameter(string key, string value)
	{
		List< string > arguments;
		List< string > list = new List< string >();
		list.Add( key );
		list.Add( value );
		arguments = list;

		AddCommand( "SetParameter", arguments );
	}

	/// <summary>
	/// The key leaves out the value. While an update for a name is pending, newer values for that
	/// name are not queued, and the result is never returned.
	/// </summary>
	public void SetStreamingInfo(string name, int value)
	{
		List< string > results;
		List< string > arguments;

		List< string > list = new List< string >();
		list.Add( name );
		list.Add( value.ToString() );
		arguments = list;

		string requestKey = "SetStreamingInfo#";
		requestKey += name;

		RequestAsync( "SetStreamingInfo", arguments, out results, requestKey );
	}

	public void SetValidBlock(string block)
	{
		List< string > arguments;
		List< string > list = new List< string >();
		list.Add( block );
		arguments = list;

		AddCommand( "SetValidBlock", arguments );
	}

	/// <summary>
	/// If no queued command is mid-exchange, one incoming request is answered. If none was waiting,
	/// or a command is in flight, the queue moves one step.
	/// </summary>
	public void Update()
	{
		if ( !commandInProgress )
			requestHandled = HandleRequest();

		if ( !requestHandled )
			ProcessCommandQueue();
	}

	/// <summary>
	/// Picks the first entry already in flight (Sending up to Received), or else the first Idle
	/// one, so commands complete one at a time in order. With states [Idle, Sent], index becomes 1.
	/// </summary>
	protected void ProcessCommandQueue()
	{
		int index = -1;

		for ( int i = 0; i < commands.Count; i++ )
		{
			if ( commands[ i ].State == CommandState.Idle && index < 0 )
			{
				index = i;
			}
			else if ( commands[ i ].State > CommandState.Idle && commands[ i ].State < CommandState.Succeeded )
			{
				index = i;
				break;
			}
		}

		if ( index < 0 )
		{
			commandInProgress = false;
			return;
		}

		commandInProgress = true;

		if ( commands[ index ].State == CommandState.Idle )
		{
			SendCommand(commands[index]);
		}
		else if ( commands[ index ].State == CommandState.Sending )
		{
			SendPoll(commands[index]);
		}

		// Checked after sending, so a command that finished sending at once can read its reply in
		// the same call.
		if ( commands[ index ].State == CommandState.Sent )
		{
			ReceiveResponse(commands[index]);
			if ( commands[ index ].State >= CommandState.Succeeded )
			{
				commandInProgress = false;
				// A finished entry leaves the queue, but an async one can still be reached through
				// pendingRequests.
				commands.RemoveAt( index );
			}
		}
	}

	/// <summary>
	/// Each of ; = \ &amp; and newline becomes a backslash plus two decimal digits, the same codes
	/// UnescapeValue accepts. For example, "a;b" becomes "a\59b". A null value gives an empty
	/// string.
	/// </summary>
	private string EscapeValue(string value)
	{
		string escaped = string.Empty;
		if ( value != null )
		{
			char c;
			var text = value;
			for(var i = 0; i < text.Length; i++)
			{
				c = text[i];
				switch(c)
				{
					case ';':
						escaped += "\\59";
						continue;
					case '=':
						escaped += "\\61";
						continue;
					case '\\':
						escaped += "\\92";
						continue;
					case '&':
						escaped += "\\38";
						continue;
					case '\n':
						escaped += "\\10";
						continue;
				}
				escaped += c;
			}
		}
		return escaped;
	}

	private bool SplitAndUnescape(out string[] values, string line)
	{
		bool ok = true;

		values = line.Split( new char[] { ';' } );
		for ( int i = 0; i < values.Length; i++ )
		{
			string part = values[ i ];
			if ( !this.UnescapeValue(out values[i], part) )
			{
				ok = false;
			}
		}

		return ok;
	}

	/// <summary>
	/// Reverses EscapeValue: a backslash must be followed by two digits forming one of the five
	/// codes, so "a\59b" gives "a;b". A lone "\5" at the end, non-digits, or any other code returns
	/// false, with value holding what was decoded so far.
	/// </summary>
	private bool UnescapeValue(out string value, string text)
	{
		value = string.Empty;
		for ( int i = 0; i < text.Length; i++ )
		{
			char c;

			if ( text[ i ] == '\\' )
			{
				if ( i + 2 >= text.Length )
					return false;

				int high = text[ i + 1 ] - 48;
				int low = text[ i + 2 ] - 48;

				if ( high < 0 || high > 9 || low < 0 || low > 9 )
					return false;

				int code = high * 10 + low;
				switch ( code )
				{
				case 59:
					{
						c = ';';
						break;
					}
				case 61:
					{
						c = '=';
						break;
					}
				case 92:
					{
						c = '\\';
						break;
					}
				case 38:
					{
						c = '&';
						break;
					}
				case 10:
					{
						c = '\n';
						break;
					}
				default: return false;
				}
				// Skips both digits; the loop increment then moves past the escape.
				i += 2;
			}
			else
			{
				c = text[ i ];
			}
			value += c;
		}

		return true;
	}

	/// <summary>
	/// Reverses SplitAndUnescape by escaping each value and joining them with ';'. An empty list
	/// gives an empty string.
	/// </summary>
	private void JoinEscaped(out string line, List< string > values)
	{
		line = string.Empty;
		for ( int i = 0; i < values.Count; i++ )
		{
			if ( i != 0 )
				line += ";";

			line += EscapeValue( values[ i ] );
		}
	}

	private bool RequestSync(string command, IEnumerable< string > arguments, out List< string > results)
	{
		results = new List< string >();

		// If the previous read timed out, this waits up to ResponseTimeout and discards one line,
		// so a late reply is not paired with this request. If still nothing arrives, the call
		// gives up.
		if ( timedOut )
		{
			ReadResponseLine(ResponseTimeout);
			if ( timedOut )
				return false;
		}

		string line = "<";
		line += command;

		if ( arguments != null )
		{
			foreach ( string argument in arguments )
			{
				line += ";";
				line += EscapeValue( argument );
			}
		}

		// The WriteLine result is not checked, so a failed write shows up only as an empty or
		// timed-out response.
		WriteLine( line );
		string response;

		response = ReadResponseLine(ResponseTimeout);

		var parts = response.Split( new [] { ';'} );
		List< string > values = new List< string >( parts );

		for ( int i = 0; i < values.Count; i++ )
		{
			string value;
			UnescapeValue(out value, values[i]);
			values[ i ] = value;
		}

		// At least one value must follow OK. A bare "OK" or an empty response gives false, while
		// "OK;a;b" gives [a, b].
		if ( values.Count < 2 )
			return false;

		if ( values[ 0 ] != "OK" )
			return false;

		values.RemoveAt( 0 );
		results = values;
		return true;
	}

	private CommandEntry AddCommand(string command, IEnumerable< string > arguments)
	{
		Global.LogInfo( "Add CommandEntry: " + command );
		CommandEntry entry = new CommandEntry( command, arguments );
		commands.Add( entry );
		return entry;
	}

	/// <summary>
	/// Never blocks, and finished is never changed. True comes back only from the call that
	/// collects a Succeeded entry.
	/// </summary>
	private bool RequestAsync(string command, IEnumerable< string > arguments, out List< string > results, string requestKey = "")
	{
		results = new List< string >();
		bool finished = false;

		if ( requestKey.Length == 0 )
		{
			requestKey = command;
			foreach ( string argument in arguments ) {
				requestKey += "#";
				requestKey += argument;
			}
		}

		double now = Global.PrimaryMetric;

		// On the first use of a key, the time is backdated by 0.2, which exceeds RequestInterval,
		// so that first call queues immediately.
		if ( !lastRequestTimes.ContainsKey( requestKey ) )
			lastRequestTimes[ requestKey ] = now - 0.2;

		if ( pendingRequests.ContainsKey( requestKey ) )
		{
			CommandEntry entry = pendingRequests[ requestKey ];

			if ( entry.State >= CommandState.Succeeded )
			{
				pendingRequests.Remove( requestKey );
				if ( entry.State == CommandState.Succeeded )
				{
					results = entry.Results;
					return true;
				}
				return false;
			}
		}

		// A key is re-queued at most once per RequestInterval, and never while an entry for it is
		// still pending.
		if ( now - lastRequestTimes[ requestKey ] >= RequestInterval )
		{
			if ( !pendingRequests.ContainsKey( requestKey ) )
				pendingRequests[ requestKey ] = AddCommand( command, arguments );

			lastRequestTimes[ requestKey ] = now;
		}
		return finished; // does not wait!
	}

	private bool TryGetRequestLine(out string line)
	{
		line = string.Empty;

		ReadInput();

		if ( requestLines.Count > 0 )
		{
			line = requestLines[ 0 ];
			Global.LogMessage( "got request line " + line );
			requestLines.RemoveAt( 0 );
			return true;
		}

		return false;
	}

	/// <summary>
	/// Polls ReadInput every 5 ms until a response line arrives, input ends, or the timeout passes.
	/// Request lines that arrive meanwhile stay in requestLines. End of input returns an empty
	/// string without setting timedOut.
	/// </summary>
	private string ReadResponseLine(float timeout = ResponseTimeout)
	{
		timedOut = false;
		double start = Time.realtimeSinceStartup;
		double waited = 0;
		while ( responseLines.Count == 0 )
		{
			if ( !ReadInput() )
			{
				Global.LogErrorMessage( "WinWatchdogStub: eof" );
				break;
			}
			if ( responseLines.Count == 0 )
			{
				waited = Time.realtimeSinceStartup - start;
				if ( waited > timeout )
				{
					// A zero timeout is the non-blocking use from ReceiveResponse, so it is not
					// logged.
					if ( timeout > 0.0 )
						Global.LogErrorMessage( "WinWatchdogStub: timeout " + waited );
					timedOut = true;
					break;
				}
				System.Threading.Thread.Sleep( 5 );
			}
		}

		if ( responseLines.Count <= 0 )
			return string.Empty;

		string line = responseLines[ 0 ];
		responseLines.RemoveAt( 0 );
		Global.LogInfo( "ResponseLine: " + line );
		return line;
	}

	/// <summary>
	/// Answers one buffered request. The first field is the command name and the rest are
	/// arguments. The reply is "&gt;OK" or "&gt;ERROR", plus ';' and the escaped results when there
	/// are any. Returns false only when no request was waiting.
	/// </summary>
	private bool HandleRequest()
	{
		var gotLine = TryGetRequestLine(out var line);
		if ( !gotLine )
			return false;

		// Escape errors are ignored here. Split always yields at least one element, so
		// arguments[0] exists.
		SplitAndUnescape(out var parts, line);
		var arguments = new List< string >( parts );

		var command = arguments[ 0 ];
		arguments.RemoveAt( 0 );

		var ok = CommandHandler.Dispatch( command, arguments, out var results );

		JoinEscaped(out var resultText, results);

		if ( !ok )
			Global.LogErrorMessage( "command '" + command + "' failed, '" + resultText + "'" );

		var reply = ok ? ">OK" : ">ERROR";

		if ( results.Count > 0 )
			reply += ";" + resultText;

		WriteLine( reply );
		return true;
	}

	/// <summary>
	/// Removes the prefix and routes the line: '&lt;' to responseLines, '&gt;' to requestLines. Any
	/// other prefix is logged and dropped.
	/// </summary>
	private void ProcessLine()
	{
		if ( lineBuffer.Length <= 0 )
		{
			Global.LogErrorMessage( "got empty line from server" );
			return;
		}
		switch ( lineBuffer[ 0 ] )
		{
			case '<':
				responseLines.Add( lineBuffer.Substring( 1 ) );
				break;
			case '>':
				requestLines.Add( lineBuffer.Substring( 1 ) );
				break;
			default:
				Global.LogErrorMessage( "got line with wrong format " + lineBuffer );
				break;
		}
		lineBuffer = string.Empty;
	}

	/// <summary>
	/// A newline completes a line and '\r' is dropped. Text without a newline stays in lineBuffer
	/// for the next call, and one chunk may hold several lines. Returns false when TryReadLine
	/// fails, which ReadResponseLine treats as end of input.
	/// </summary>
	private bool ReadInput()
	{
		var ok = TryReadLine(out var input);
		if ( !ok )
			return false;

		char c;
		var text = input;
		for ( var i = 0; i < text.Length; i++ )
		{
			c = text[i];
			if ( c == '\r' )
				continue;
			if ( c == '\n' )
				ProcessLine();
			else
				lineBuffer += c;
		}

		return true;
	}
} // ServerLink
} // AppControl
