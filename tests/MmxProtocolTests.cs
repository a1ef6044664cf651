using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Circuits;
using Client.Network;
using Xunit;

namespace Tests
{
	/// <summary>
	/// MmxProtocol as a caller of the protocol library uses it: over WwwConnection to a small /mux listener on a free
	/// loopback port, which answers each command line with the values of its parameters.
	/// </summary>
	[Collection("Network")]
	public class MmxProtocolTests : NetworkTestBase, IDisposable
	{
		private readonly HttpListener mux = new HttpListener();

		private readonly List<string> received = new List<string>();

		private readonly Queue<byte[]> outgoing = new Queue<byte[]>();

		private readonly int port;

		public MmxProtocolTests()
		{
			var free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			mux.Prefixes.Add("http://127.0.0.1:" + port + "/");
			mux.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		private void Serve()
		{
			while (mux.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = mux.GetContext();
				}
				catch (HttpListenerException)
				{
					return;
				}
				string[] parts = context.Request.Url.Query.TrimStart('?').Split('&');
				byte[] answer;
				lock (outgoing)
				{
					if (parts[0] == "open")
					{
						answer = Encoding.ASCII.GetBytes("open1");
					}
					else if (parts[0] == "send")
					{
						string packet = Encoding.UTF8.GetString(Unpack(parts[3].Substring(1)));
						if (packet.Length > 0)
						{
							received.Add(packet);
							// Each command line is answered with its parameters, the nick also as the nickname.
							string lines = string.Join("\n", packet.Split('\n').Select(line => line.Replace("nick=", "nickname=") + "&message=hello&xmppid=" + received.Count));
							outgoing.Enqueue(new byte[] { 49 }.Concat(Encoding.UTF8.GetBytes(lines)).ToArray());
						}
						answer = Encoding.ASCII.GetBytes("ok");
					}
					else
					{
						var data = new List<byte>(Encoding.ASCII.GetBytes("data"));
						while (outgoing.Count > 0)
						{
							byte[] packet = outgoing.Dequeue();
							data.Add((byte)(packet.Length & 0xff));
							data.Add((byte)(packet.Length >> 8));
							data.AddRange(packet);
						}
						answer = data.ToArray();
					}
				}
				context.Response.OutputStream.Write(answer, 0, answer.Length);
				context.Response.Close();
			}
		}

		/// <summary>
		/// Reads WwwConnection's packet encoding (six bits a character: 0-9, A-Z, a-z, '.', '-').
		/// </summary>
		private static byte[] Unpack(string text)
		{
			const string digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz.-";
			var bytes = new List<byte>();
			int bits = 0, value = 0;
			foreach (char c in text)
			{
				value = (value << 6) | digits.IndexOf(c);
				bits += 6;
				if (bits >= 8)
				{
					bits -= 8;
					bytes.Add((byte)(value >> bits));
				}
			}
			return bytes.ToArray();
		}

		[Fact]
		public void Two_batches_are_sent_one_after_the_other_each_with_its_command_name_and_login_reads_its_named_answer()
		{
			var protocol = new MmxProtocol(new WwwConnection(probe), "127.0.0.1:" + port, 0);
			protocol.SetActive(true);
			Pump(protocol, () => protocol.IsConnected());

			var first = new LoginCommand("int", "en", "anna", "pw", "hash", false, 2) { owner = probe };
			var second = new LoginCommand("int", "en", "bert", "pw", "hash", false, 2) { owner = probe };
			protocol.SendError(first);
			protocol.SendError(second);
			Pump(protocol, () => probe.Answered.Contains(second));

			Assert.Equal(2, received.Count);
			Assert.StartsWith("command=login&nick=anna&", received[0]);
			Assert.StartsWith("command=login&nick=bert&", received[1]);
			Assert.Equal(new ClientCommand[] { first, second }, probe.Answered);
			Assert.Equal("anna", first.nickname);
			Assert.Equal("hello", first.message);
			Assert.Equal(1, first.xmppId);
			Assert.Equal("bert", second.nickname);
			Assert.Equal(2, second.xmppId);
		}

		void IDisposable.Dispose()
		{
			mux.Stop();
			Dispose();
		}
	}
}
