// Stand-in of the game's server: listens on 127.0.0.1, reads the batches that GhostserverProtocol posts and answers each command.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GameServerStandIn
{
	/// <summary>
	/// The game server stand-in. A request body is one line per command, "command=&lt;name&gt;&amp;k=v…", and a last line with the
	/// hex digest of the command lines; under a path that holds "/encrypted" each line is encrypted and base64 coded, and so is the
	/// whole answer. The answer has one line per command, "&lt;name&gt;;&lt;errorcode&gt;;&lt;values…&gt;".
	/// </summary>
	public partial class GameServer
	{
		private readonly object sync = new object();
		private TcpListener listener;
		private Thread acceptThread;
		private volatile bool running;
		private readonly Commands commands;

		public GameServer()
		{
			State = new ServerState();
			commands = new Commands(this);
			DefaultCountry = "DE";
		}

		/// <summary>Everything the server knows; lock <see cref="Sync"/> to read it while the server runs.</summary>
		public ServerState State { get; private set; }

		public object Sync
		{
			get { return sync; }
		}

		public int Port { get; private set; }

		/// <summary>The country that getcountry answers for a player who registered none (a real server looks at the address).</summary>
		public string DefaultCountry { get; set; }

		/// <summary>The calendar that getcompetitioncalendar hands out for each edition (signed by the game's publisher; none by default).</summary>
		public readonly Dictionary<string, string> Calendars = new Dictionary<string, string>();

		/// <summary>The message of the day that startqualifyingmode answers, as its operator set it (empty: none).</summary>
		public string MessageOfTheDay = string.Empty;

		public Action<string> Log;

		public string BaseUrl
		{
			get { return "http://127.0.0.1:" + Port; }
		}

		/// <summary>
		/// Starts listening on 127.0.0.1:port (0 picks a free port, see <see cref="Port"/>).
		/// </summary>
		public void Start(int port)
		{
			if (running)
			{
				throw new InvalidOperationException("server already started");
			}

			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			running = true;
			acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "GameServer" };
			acceptThread.Start();
		}

		public void Stop()
		{
			if (!running)
			{
				return;
			}

			running = false;
			listener.Stop();
			acceptThread.Join(2000);
		}

		private void AcceptLoop()
		{
			while (running)
			{
				TcpClient client;
				try
				{
					client = listener.AcceptTcpClient();
				}
				catch (SocketException)
				{
					break;
				}
				catch (ObjectDisposedException)
				{
					break;
				}

				Task.Run(() => Serve(client));
			}
		}

		private void Serve(TcpClient client)
		{
			using (client)
			{
				try
				{
					NetworkStream stream = client.GetStream();
					string method, target;
					Dictionary<string, string> headers;
					byte[] body;
					if (!ReadRequest(stream, out method, out target, out headers, out body))
					{
						WriteResponse(stream, 400, "Bad Request", Encoding.ASCII.GetBytes("bad request"));
						return;
					}

					int status;
					byte[] answer = Handle(method, target, body, out status);
					WriteResponse(stream, status, status == 200 ? "OK" : "Not Found", answer);
				}
				catch (IOException)
				{
				}
				catch (SocketException)
				{
				}
			}
		}

		private static bool ReadRequest(NetworkStream stream, out string method, out string target, out Dictionary<string, string> headers, out byte[] body)
		{
			method = target = null;
			headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			body = new byte[0];
			var data = new List<byte>();
			var buffer = new byte[8192];
			int headerEnd = -1;
			while (headerEnd < 0)
			{
				int read = stream.Read(buffer, 0, buffer.Length);
				if (read <= 0)
				{
					return false;
				}

				data.AddRange(buffer.Take(read));
				headerEnd = IndexOf(data, "\r\n\r\n");
			}

			string head = Encoding.ASCII.GetString(data.ToArray(), 0, headerEnd);
			string[] lines = head.Split(new[] { "\r\n" }, StringSplitOptions.None);
			string[] requestLine = lines[0].Split(' ');
			if (requestLine.Length < 3)
			{
				return false;
			}

			method = requestLine[0];
			target = requestLine[1];
			foreach (string line in lines.Skip(1))
			{
				int colon = line.IndexOf(':');
				if (colon > 0)
				{
					headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
				}
			}

			string lengthText;
			int length = 0;
			if (headers.TryGetValue("Content-Length", out lengthText) && !int.TryParse(lengthText, out length))
			{
				return false;
			}

			int bodyStart = headerEnd + 4;
			while (data.Count < bodyStart + length)
			{
				int read = stream.Read(buffer, 0, buffer.Length);
				if (read <= 0)
				{
					return false;
				}

				data.AddRange(buffer.Take(read));
			}

			body = data.Skip(bodyStart).Take(length).ToArray();
			return true;
		}

		private static int IndexOf(List<byte> data, string pattern)
		{
			byte[] p = Encoding.ASCII.GetBytes(pattern);
			for (int i = 0; i + p.Length <= data.Count; i++)
			{
				int j = 0;
				while (j < p.Length && data[i + j] == p[j])
				{
					j++;
				}

				if (j == p.Length)
				{
					return i;
				}
			}

			return -1;
		}

		private static void WriteResponse(NetworkStream stream, int status, string reason, byte[] body)
		{
			string head = "HTTP/1.1 " + status + " " + reason + "\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
			byte[] headBytes = Encoding.ASCII.GetBytes(head);
			stream.Write(headBytes, 0, headBytes.Length);
			stream.Write(body, 0, body.Length);
			stream.Flush();
		}

		private byte[] Handle(string method, string target, byte[] body, out int status)
		{
			status = 200;
			string path = target;
			string query = null;
			Uri absolute;
			if (!target.StartsWith("/", StringComparison.Ordinal) && Uri.TryCreate(target, UriKind.Absolute, out absolute))
			{
				path = absolute.AbsolutePath;
				query = absolute.Query.TrimStart('?');
			}
			else
			{
				int mark = target.IndexOf('?');
				if (mark >= 0)
				{
					path = target.Substring(0, mark);
					query = target.Substring(mark + 1);
				}
			}

			if (path.StartsWith("/ghost/", StringComparison.Ordinal))
			{
				int gameId;
				lock (sync)
				{
					GameRecord game = int.TryParse(path.Substring(7), out gameId) ? State.Games.FirstOrDefault(g => g.Id == gameId) : null;
					if (game == null)
					{
						status = 404;
						return Encoding.ASCII.GetBytes("no such ghost");
					}

					return Encoding.UTF8.GetBytes(game.Data);
				}
			}

			if (IsUpdatePath(path))
			{
				return ServeUpdate(path, out status);
			}

			if (path.EndsWith("IabRedeem.php", StringComparison.Ordinal))
			{
				return Redeem(query, out status);
			}

			string text = Encoding.UTF8.GetString(body);
			if (text.Length == 0 && !string.IsNullOrEmpty(query))
			{
				text = Uri.UnescapeDataString(query);
			}

			bool encrypted = path.Contains("/encrypted");
			string answer = Process(text, encrypted);
			if (Log != null)
			{
				Log("answer: " + answer.Replace("\n", " | "));
			}

			if (encrypted)
			{
				answer = Convert.ToBase64String(Crypto.Encrypt(Encoding.UTF8.GetBytes(answer)));
			}

			return Encoding.UTF8.GetBytes(answer);
		}

		/// <summary>
		/// Answers one batch: checks the digest line, runs the command lines in order (an authorize line makes its player the one
		/// the following commands run for) and joins their answer lines.
		/// </summary>
		public string Process(string text, bool encrypted)
		{
			List<string> lines = text.Split('\n').Select(l => l.TrimEnd('\r')).ToList();
			while (lines.Count > 0 && lines[lines.Count - 1].Length == 0)
			{
				lines.RemoveAt(lines.Count - 1);
			}

			if (encrypted)
			{
				for (int i = 0; i < lines.Count; i++)
				{
					try
					{
						lines[i] = Encoding.UTF8.GetString(Crypto.Decrypt(Convert.FromBase64String(lines[i])));
					}
					catch (FormatException)
					{
						lines[i] = string.Empty;
					}
				}
			}

			if (Log != null)
			{
				Log("request: " + string.Join(" | ", lines));
			}

			if (lines.Count < 2)
			{
				return lines.Count == 1 ? CommandName(lines[0]) + ";" + ErrorCode.REQUESTLINEFORMAT + ";request without digest line" : string.Empty;
			}

			string digest = lines[lines.Count - 1].Trim();
			List<string> commandLines = lines.Take(lines.Count - 1).ToList();
			bool digestOk = string.Equals(Crypto.Digest(string.Concat(commandLines)), digest, StringComparison.OrdinalIgnoreCase);

			var answers = new List<string>();
			lock (sync)
			{
				var context = new Commands.Context();
				foreach (string line in commandLines)
				{
					string name = CommandName(line);
					if (!digestOk)
					{
						answers.Add(name + ";" + ErrorCode.WRONGPACKETHASH + ";" + Wire.Encode("wrong packet hash"));
						continue;
					}

					Dictionary<string, string> parameters;
					if (!ParseLine(line, out parameters))
					{
						answers.Add(name + ";" + ErrorCode.REQUESTLINEFORMAT + ";" + Wire.Encode("invalid request line"));
						continue;
					}

					Reply reply = commands.Run(context, name, parameters);
					answers.Add(reply.Format(name));
				}
			}

			return string.Join("\n", answers);
		}

		private static string CommandName(string line)
		{
			string first = line.Split('&')[0];
			return first.StartsWith("command=", StringComparison.Ordinal) ? Wire.Decode(first.Substring(8)) : string.Empty;
		}

		private static bool ParseLine(string line, out Dictionary<string, string> parameters)
		{
			parameters = new Dictionary<string, string>();
			string[] pairs = line.Split('&');
			if (!pairs[0].StartsWith("command=", StringComparison.Ordinal))
			{
				return false;
			}

			foreach (string pair in pairs.Skip(1))
			{
				int equals = pair.IndexOf('=');
				if (equals <= 0)
				{
					return false;
				}

				parameters[Wire.Decode(pair.Substring(0, equals))] = Wire.Decode(pair.Substring(equals + 1));
			}

			return true;
		}
	}

	/// <summary>
	/// One answer line: an error code and either the values or the error message.
	/// </summary>
	public class Reply
	{
		public int Code;
		public List<string> Values = new List<string>();

		public static Reply Ok(params object[] values)
		{
			var reply = new Reply();
			reply.Values.AddRange(values.Select(Wire.Text));
			return reply;
		}

		public static Reply Error(int code, string message)
		{
			var reply = new Reply { Code = code };
			reply.Values.Add(message);
			return reply;
		}

		public string Format(string name)
		{
			var columns = new List<string> { name, Code.ToString() };
			columns.AddRange(Values.Select(Wire.Encode));
			return string.Join(";", columns);
		}
	}
}
