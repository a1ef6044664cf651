/*
 * Carries binary packets over HTTP or HTTPS requests to a "/mux?" endpoint, using polled Unity WWW
 * requests. Connect resets the per-connection state and issues an open request; the caller must
 * then call Update regularly. While CONNECTING, Update polls the open request. Once the server
 * answers "open" with a connection id, Update keeps one receive request and at most one send
 * request in flight. Outgoing packets wait in a list while a send is pending, and incoming "data"
 * responses are split into packets and queued for DequeuePacket. Send and receive sequence numbers
 * go into the URLs and, when a cipher is set, into each packet's encryption.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using App.Globals;
using Circuits;
using LightmapTransfer;

namespace Client.Network
{
	public class WwwConnection : IConnection
	{
	    /// <summary>
	    /// Pending open request, polled only in the CONNECTING state.
	    /// </summary>
	    private UnityEngine.WWW openRequest;
	    private WwwConnection.PacketQueue receivedPackets;
	    private ConnectionState state;
	    private ServiceLocator owner;
	    /// <summary>
	    /// Set by RequestClose; UpdateConnected sends the close request only once no send request
	    /// is in flight.
	    /// </summary>
	    private bool closeRequested;
	    /// <summary>
	    /// Number of sends the server has answered with "ok". It goes into each send URL and serves
	    /// as the cipher sequence, so a retried send reuses the same number.
	    /// </summary>
	    private int sendSequence = 0;
	    private string baseUrl;
	    private double receiveTimeout = 0;
	    /// <summary>
	    /// Rises with every receive request, retries included, so each retry URL differs;
	    /// StartReceive resets it.
	    /// </summary>
	    private int receiveAttempt = 0;
	    /// <summary>
	    /// Packets waiting for the current send request to finish; UpdateConnected sends one per
	    /// free send slot, oldest first.
	    /// </summary>
	    private List<byte[]> pendingPackets;
	    private int index = 0;
	    private UnityEngine.WWW sendRequest;
	    private double sendTimeout = 0;
	    private string host;
	    private UnityEngine.WWW receiveRequest;
	    /// <summary>
	    /// Counts the packets received; it is sent in each receive URL and used as the decryption
	    /// sequence.
	    /// </summary>
	    private int receiveSequence = 0;
	    private int connectAttempts = 0;
	    /// <summary>
	    /// Until Global.ElapsedTime passes this time, DequeuePacket hands out nothing. Connect and
	    /// each SendBytes push it forward by the configured simulated delay.
	    /// </summary>
	    private double receiveDelayUntil = 0;
	    private long connectionId = 0;
	    /// <summary>
	    /// Time of the last open attempt or accepted send; UpdateConnected sends an empty ping once
	    /// more than PingInterval has passed since then.
	    /// </summary>
	    private double lastActivityTime = 0;
	    /// <summary>
	    /// Timeouts and the ping interval use the units of Global.ElapsedTime; a receive or send
	    /// request not finished within RequestTimeout closes the connection.
	    /// </summary>
	    private const int RequestTimeout = 120;
	    private const int MaxConnectAttempts = 5;
	    private const string HexDigits = "0123456789ABCDEF";
	    private const int BytesPerLine = 16;
	    /// <summary>
	    /// Largest packet SendPacket accepts, checked before encryption and encoding.
	    /// </summary>
	    private const int MaxPacketSize = 1024;
	    private const double PingInterval = 30;
	    /// <summary>
	    /// ASCII prefixes that server responses are matched against with StartsWith.
	    /// </summary>
	    private static readonly byte[] CloseResponse = new ASCIIEncoding().GetBytes("close");
	    private static readonly byte[] DataResponse = new ASCIIEncoding().GetBytes("data");
	    private static readonly byte[] OkResponse = new ASCIIEncoding().GetBytes("ok");
	    private static readonly byte[] OpenResponse = new ASCIIEncoding().GetBytes("open");
	    private Configuration.ConnectionCipher cipher;
	    private object cryptoContext;
	    public WwwConnection(ServiceLocator k)
		{
	        this.owner = k;
	        this.State = ConnectionState.DISCONNECTED;
		}

		public ServiceLocator Owner
		{
	        get { return this.owner; }
		}

		ServiceLocator IConnection.GetOwner()
		{
	        return this.owner;
		}

		void IConnection.SendBinary(byte[] payload)
		{
	        this.SendBytes(payload);
		}

		byte[] IConnection.TryReceive()
		{
	        return this.DequeuePacket();
		}

		void IConnection.ResetRequest()
		{
	        this.ClearSendRequest();
		}

		void IConnection.Cancel()
		{
	        this.Close();
		}

		public ConnectionState State
	    {
	        get { return this.state; }
	        private set { this.state = value; }
	    }

		/// <summary>
		/// Starts a new connection: k is the host, l the index sent with the open request, and m
		/// chooses https over http. n is handed to the cipher's handshake, and o is used as the
		/// cipher only if it is a ConnectionCipher. All sequences, attempts, queues and the close
		/// flag are reset before Open sends the first request.
		/// </summary>
		public void Connect(string k, int l, bool m, object n, object o)
		{
	        this.host = k;
	        this.index = l;
	        this.cryptoContext = n;
	        this.cipher = o as Configuration.ConnectionCipher;
	        this.State = ConnectionState.CONNECTING;
	        this.connectionId = 0;
	        this.sendSequence = 0;
	        this.receiveSequence = 0;
	        this.connectAttempts = 0;
	        this.closeRequested = false;
	        this.baseUrl = (m ? "https://" : "http://") + this.host + "/mux?";
	        this.receivedPackets = new WwwConnection.PacketQueue();
	        this.pendingPackets = new List<byte[]>();
	        this.receiveDelayUntil = Global.ElapsedTime + Global.SettingsDialog.GsSimulateNetworkDelay;
	        this.Open();
		}

		public void RequestClose()
		{
	        this.closeRequested = true;
		}

		/// <summary>
		/// Returns the oldest received packet, or null while the simulated delay runs or the queue
		/// is empty, so callers must poll it.
		/// </summary>
		public byte[] DequeuePacket()
		{
	        if (this.receiveDelayUntil > Global.ElapsedTime)
	        {
	            return null;
	        }

	        if (!this.receivedPackets.HasItems())
	        {
	            return null;
			}

	        return this.receivedPackets.Dequeue();
		}

		public void SendText(string k)
		{
	        byte[] l = Encoding.UTF8.GetBytes(k);
	        this.SendBytes(l);
		}

		/// <summary>
		/// Queues the packet when a send request is already in flight, otherwise starts the send at
		/// once; only SendPacket checks the state and the size.
		/// </summary>
		public void SendBytes(byte[] k)
		{
	        if (this.sendRequest != null)
	        {
	            this.pendingPackets.Add(k);
	        }
	        else
	        {
	            this.SendPacket(k);
	        }

	        this.receiveDelayUntil = Global.ElapsedTime + Global.SettingsDialog.GsSimulateNetworkDelay;
		}

		/// <summary>
		/// Advances the connection one step and must be called repeatedly. Nothing happens while
		/// DISCONNECTED, and the result is true in every state.
		/// </summary>
		public bool Update()
		{
	        switch (this.State)
	        {
	        case ConnectionState.DISCONNECTED:
	            break;
	        case ConnectionState.CONNECTING:
	            this.UpdateConnecting();
	            break;
	        case ConnectionState.CONNECTED:
	            this.UpdateConnected();
	            break;
	        }

	        return true;
		}

		/// <summary>
		/// Goes straight to the close request, which requires the CONNECTED state; RequestClose
		/// instead defers it to an Update with no send pending.
		/// </summary>
		public void Close()
		{
	        this.SendCloseRequest();
		}

		public void ClearSendRequest()
		{
	        this.sendRequest = null;
		}

		/// <summary>
		/// Disposes whichever WWW requests exist; the fields keep their references.
		/// </summary>
		public void Release()
		{
	        if (this.openRequest != null)
	        {
	            this.openRequest.Dispose();
	        }

	        if (this.receiveRequest != null)
	        {
	            this.receiveRequest.Dispose();
	        }

	        if (this.sendRequest != null)
	        {
	            this.sendRequest.Dispose();
	        }
		}

		public static void DumpPacket(string k, string l, byte[] m)
		{
	        WwwConnection.DumpPacket(k, l, m, m.Length);
		}

		/// <summary>
		/// Logs the first n bytes of m in lines of BytesPerLine bytes. k prefixes the first line
		/// and l the rest, followed by the bytes as characters and then as hex pairs, with a space
		/// after each group of four. A short last line is padded with spaces.
		/// </summary>
		public static void DumpPacket(string k, string l, byte[] m, int n)
		{
			for (int o = 0; o < n; o += WwwConnection.BytesPerLine)
			{
				StringBuilder p = new StringBuilder();

				p.Append(o == 0 ? k : l);

				for (int q = o; q < o + WwwConnection.BytesPerLine; q++)
				{
					if (q >= n)
					{
						p.Append(" ");
					}
					else
					{
	                    char r = (char)m[q];
						// Bytes below a space are shown as dots; since no byte exceeds 0xff, all
						// others print as themselves.
						if (r >= ' ' && r <= (char)(0xff))
						{
							p.Append(r);
						}
						else
						{
							p.Append(".");
						}
					}
				}

				p.Append(" ");

				for (int s = o; s < o + WwwConnection.BytesPerLine; s++)
				{
					if (s >= n)
					{
						p.Append("  ");
					}
					else
					{
	                    int t = m[s] & (0xff);
						// BytesPerLine is 16, so dividing by it splits the byte into hex digits:
						// 0x4F gives 79, 79 / 16 = 4 and 79 % 16 = 15, printed "4F".
						p.Append(WwwConnection.HexDigits[t / WwwConnection.BytesPerLine]);
	                    p.Append(WwwConnection.HexDigits[t % WwwConnection.BytesPerLine]);
					}

					if (s % 4 == 3)
					{
						p.Append(" ");
					}
				}

	            Global.LogCategoryMessage(LogCat.NETWORK_RAW, p.ToString());
			}
		}

		/// <summary>
		/// True when k begins with the bytes of l, compared position by position; an empty l
		/// matches any k.
		/// </summary>
		private static bool StartsWith(byte[] k, byte[] l)
		{
			if (k.Length < l.Length)
			{
				return false;
			}

			return !l.Where(delegate(byte n, int o)
		    {
		        return k[o] != n;
		    }).Any();
		}

		/// <summary>
		/// Sends "close&amp;&lt;id&gt;" in the send slot with a fresh timeout, and UpdateSend
		/// handles its answer like any other send. Fails without sending unless CONNECTED.
		/// </summary>
		private void SendCloseRequest()
		{
	        if (this.State != ConnectionState.CONNECTED)
	        {
	            Global.Fail("ScriptConnectionWww.Close: invalid state " + this.State);
	            return;
	        }

	        this.sendTimeout = Global.ElapsedTime + WwwConnection.RequestTimeout;
	        this.sendRequest = new UnityEngine.WWW(this.baseUrl + "close&" + this.connectionId);
	        this.LogClosed();
		}

		/// <summary>
		/// Begins a new receive cycle. The attempt counter and the timeout are reset only here, so
		/// retries in UpdateReceive share one RequestTimeout window.
		/// </summary>
		private void StartReceive()
		{
	        if (this.receiveRequest != null)
	        {
	            Global.Fail("ScriptConnectionWww.Receive: already receiving");
	            this.SendCloseRequest();
	            return;
	        }

	        this.receiveAttempt = 0;
	        this.receiveTimeout = Global.ElapsedTime + WwwConnection.RequestTimeout;
	        this.SendReceiveRequest();
		}

		/// <summary>
		/// Sends one packet as "send&amp;&lt;id&gt;&amp;&lt;sendSequence&gt;&amp;*" followed by the
		/// packet encoded at six bits per character. The packet is logged before encryption, so the
		/// raw log shows plaintext. An oversized packet closes the connection instead.
		/// </summary>
		private void SendPacket(byte[] packet)
		{
	        if (this.State != ConnectionState.CONNECTED)
	        {
	            Global.Fail("ScriptConnectionWww.SendPacket: invalid state " + this.State);
	            return;
	        }

	        if (packet.Length > WwwConnection.MaxPacketSize)
	        {
	            Global.Fail("ScriptConnectionWww.SendPacket: packet size > " + WwwConnection.MaxPacketSize);
	            this.SendCloseRequest();
	            return;
	        }

	        StringBuilder url = new StringBuilder(this.baseUrl);
	        this.LogOutgoing(packet);

	        if (this.cipher != null)
	        {
	            packet = this.cipher.Encrypt(packet, this.sendSequence);
	        }

	        url.Append("send&");
	        url.Append(this.connectionId);
	        url.Append("&");
	        url.Append(this.sendSequence);
	        url.Append("&*");
	        WwwConnection.AppendEncoded(url, packet, 0, packet.Length);

	        this.sendTimeout = Global.ElapsedTime + WwwConnection.RequestTimeout;
	        this.sendRequest = new UnityEngine.WWW(url.ToString());
		}

		/// <summary>
		/// Maps the low six bits of value to '0'-'9' (0-9), 'A'-'Z' (10-35), 'a'-'z' (36-61), '.'
		/// (62) or '-' (63); for example, 16 gives 'G'. The mask lets callers pass shifted values
		/// that carry higher bits.
		/// </summary>
		private static void AppendEncodedChar(StringBuilder builder, int value)
		{
	        value &= 63;

	        if (value <= 9)
	        {
	            builder.Append((char)('0' + value));
	        }
	        else if (value <= 35)
	        {
	            builder.Append((char)('A' + (value - 10)));
	        }
	        else if (value <= 61)
	        {
	            builder.Append((char)('a' + (value - 36)));
	        }
	        else if (value == 62)
	        {
	            builder.Append('.');
	        }
	        else
	        {
	            builder.Append('-');
	        }
		}

		/// <summary>
		/// Packs every three bytes into four six-bit characters, high bits first, with no padding.
		/// Two trailing bytes give three characters and a single byte gives two. For 0x01 0x02 0x03
		/// the values are 0, 16, 8 and 3, giving "0G83".
		/// </summary>
		private static void AppendEncoded(StringBuilder builder, byte[] data, int offset, int count)
		{
	        while (count >= 3)
	        {
	            int first = data[offset++] & 0xff;
	            int second = data[offset++] & 0xff;
	            int third = data[offset++] & 0xff;
	            WwwConnection.AppendEncodedChar(builder, first >> 2);
	            WwwConnection.AppendEncodedChar(builder, first << 4 | second >> 4);
	            WwwConnection.AppendEncodedChar(builder, second << 2 | third >> 6);
	            WwwConnection.AppendEncodedChar(builder, third);
	            count -= 3;
	        }

	        if (count == 2)
	        {
	            int first = data[offset++] & 0xff;
	            int second = data[offset] & 0xff;
	            WwwConnection.AppendEncodedChar(builder, first >> 2);
	            WwwConnection.AppendEncodedChar(builder, first << 4 | second >> 4);
	            WwwConnection.AppendEncodedChar(builder, second << 2);
	        }
	        else if (count == 1)
	        {
	            int first = data[offset] & 0xff;
	            WwwConnection.AppendEncodedChar(builder, first >> 2);
	            WwwConnection.AppendEncodedChar(builder, first << 4);
	        }
		}

		private void LogClosed()
		{
	        if (Global.IsCategoryEnabled(LogCat.NETWORK_RAW))
	        {
	            Global.LogCategoryMessage(LogCat.NETWORK_RAW, "CLOSED");
	        }
		}

		private void LogIncoming(byte[] packet)
		{
	        if (Global.IsCategoryEnabled(LogCat.NETWORK_RAW))
	        {
	            WwwConnection.DumpPacket(" IN ", "  + ", packet);
	        }
		}

		private void LogOutgoing(byte[] packet)
		{
	        if (Global.IsCategoryEnabled(LogCat.NETWORK_RAW))
	        {
	            WwwConnection.DumpPacket("OUT ", "  + ", packet);
	        }
		}

		/// <summary>
		/// Removes this connection from the ProtocolManager and sends the owner a FlagMessage
		/// saying whether the server closed it.
		/// </summary>
		private void NotifyClosed(bool byServer)
		{
	        ServiceLocator.Get<ProtocolManager>().Unregister(this);
	        this.Owner.Send(new FlagMessage(byServer), true, true);
		}

		/// <summary>
		/// Reads decimal digits from offset until a non-digit or the end; "open123" from offset 4
		/// gives 123, and no digits give 0.
		/// </summary>
		private static long ParseNumber(byte[] data, int offset)
		{
	        long value = 0;

	        while (offset < data.Length && data[offset] >= '0' && data[offset] <= '9')
	        {
	            value = value * 10 + (data[offset] - '0');
	            offset++;
	        }

	        return value <= 0 ? 0 : value;
		}

		/// <summary>
		/// Makes one connect attempt with a new random nonce; after MaxConnectAttempts it sends the
		/// owner a BareMessage and gives up in the DISCONNECTED state. Without a cipher the URL is
		/// "open&amp;&lt;index&gt;&amp;&lt;nonce&gt;". With one it is
		/// "cryptoopen&amp;&lt;index&gt;&amp;&lt;nonce&gt;", then "&amp;&lt;key id&gt;" if the
		/// cipher has one, then "&amp;$" and the cipher's handshake.
		/// </summary>
		private void Open()
		{
	        if (this.connectAttempts >= WwwConnection.MaxConnectAttempts)
	        {
	            this.Owner.Send(new BareMessage(), true, true);
	            this.State = ConnectionState.DISCONNECTED;
	            Global.LogErrorCategory(LogCat.NETWORK, "ConnectionWww: connecting to " + this.host + " (Index " + this.index + ") failed");
	            return;
	        }

	        this.connectAttempts++;
	        this.lastActivityTime = Global.ElapsedTime;

	        Random random = new Random();
	        long nonce = random.Next();
	        // Two non-negative Random.Next values fill the high and low halves of the nonce.
	        nonce = (nonce << 32) + random.Next();

	        if (nonce < 0)
	        {
	            nonce = -nonce;
	        }

	        StringBuilder url = new StringBuilder(this.baseUrl);

	        if (this.cipher == null)
	        {
	            url.Append("open&");
	            url.Append(this.index);
	            url.Append("&");
	            url.Append(nonce);
	        }
	        else
	        {
	            string keyId = this.cipher.GetKeyId();
	            url.Append("cryptoopen&");
	            url.Append(this.index);
	            url.Append("&");
	            url.Append(nonce);

	            if (keyId != null)
	            {
	                url.Append("&");
	                url.Append(keyId);
	            }

	            url.Append("&$");
	            this.cipher.AppendHandshake(url, this.cryptoContext);
	        }

	        Global.LogCategoryMessage(LogCat.NETWORK, "ConnectionMux: opening connection: " + url);
	        this.openRequest = new UnityEngine.WWW(url.ToString());
		}

		/// <summary>
		/// Requests "receive&amp;&lt;id&gt;&amp;&lt;receiveSequence&gt;&amp;1&amp;&lt;attempt&gt;".
		/// The attempt number rises with each call, so the first request of a cycle carries 0 and
		/// each retry a new value.
		/// </summary>
		private void SendReceiveRequest()
		{
	        StringBuilder url = new StringBuilder(this.baseUrl);
	        url.Append("receive&");
	        url.Append(this.connectionId);
	        url.Append("&");
	        url.Append(this.receiveSequence);
	        url.Append("&1&");
	        url.Append(this.receiveAttempt++);

	        if (Global.IsCategoryEnabled(LogCat.NETWORK_RAW))
	        {
	            Global.LogCategoryMessage(LogCat.NETWORK_RAW, "REQUEST " + url);
	        }

	        this.receiveRequest = new UnityEngine.WWW(url.ToString());
		}

		/// <summary>
		/// Order matters here. An idle ping is started first. Then either the running send is
		/// polled, the deferred close is sent, or one queued packet is sent, so at most one send is
		/// ever in flight. Finally a receive request is started if none is pending, and it is
		/// polled.
		/// </summary>
		private void UpdateConnected()
		{
	        double idleTime = Global.ElapsedTime - this.lastActivityTime;

	        if (idleTime > WwwConnection.PingInterval && this.sendRequest == null)
	        {
	            if (Global.IsCategoryEnabled(LogCat.NETWORK_RAW))
	            {
	                Global.LogCategoryMessage(LogCat.NETWORK_RAW, "sending ping");
	            }

	            // An empty packet encodes to nothing, so the ping is a send with an empty body
	            // that still needs the server's "ok".
	            this.SendBytes(new byte[0]);
	        }

	        if (this.sendRequest != null)
	        {
	            this.UpdateSend();
	        }
	        else if (this.closeRequested)
	        {
	            this.SendCloseRequest();
	        }
	        else if (this.pendingPackets.Count > 0)
	        {
	            this.SendPacket(this.pendingPackets[0]);
	            this.pendingPackets.RemoveAt(0);
	        }

	        if (this.receiveRequest == null)
	        {
	            this.StartReceive();
	        }

	        this.UpdateReceive();
		}

		/// <summary>
		/// A failed open request is retried through Open, which counts attempts. A finished one
		/// must start with "open" followed by a nonzero id; then the owner gets a PlainMessage and
		/// the state becomes CONNECTED. Any other answer ends in DISCONNECTED with a BareMessage.
		/// </summary>
		private void UpdateConnecting()
		{
	        if (this.openRequest.error != null)
	        {
	            Global.LogWarningCategory(LogCat.NETWORK, "connecting attempt " + this.connectAttempts + " of " + WwwConnection.MaxConnectAttempts + " failed, error " + this.openRequest.error + ", url=" + this.openRequest.url);
	            this.Open();
	            return;
	        }

	        if (!this.openRequest.isDone)
	        {
	            return;
	        }

	        byte[] response = this.openRequest.bytes;
	        this.LogIncoming(response);

	        if (response != null && WwwConnection.StartsWith(response, WwwConnection.OpenResponse))
	        {
	            this.connectionId = WwwConnection.ParseNumber(response, WwwConnection.OpenResponse.Length);

	            if (this.connectionId != 0)
	            {
	                Global.LogCategoryMessage(LogCat.NETWORK, "ConnectionMux: open succeeded");
	                this.Owner.Send(new PlainMessage(), true, true);
	                this.State = ConnectionState.CONNECTED;
	                this.openRequest = null;
	                return;
	            }
	        }

	        this.openRequest = null;
	        this.State = ConnectionState.DISCONNECTED;
	        this.Owner.Send(new BareMessage(), true, true);
	        Global.LogErrorCategory(LogCat.NETWORK, "ConnectionWww: connecting to " + this.host + " (Index " + this.index + ") failed, invalid response");
		}

		/// <summary>
		/// Polls the receive request. A timeout or an unknown answer closes the connection, an
		/// error retries with a new attempt number, and "close" ends the connection as closed by
		/// the server.
		/// </summary>
		private void UpdateReceive()
		{
	        if (this.receiveTimeout < Global.ElapsedTime)
	        {
	            this.receiveRequest = null;
	            Global.LogErrorCategory(LogCat.NETWORK, "receive request timed out");
	            this.NotifyClosed(false);
	            this.State = ConnectionState.DISCONNECTED;
	            return;
	        }

	        if (this.receiveRequest.error != null)
	        {
	            Global.LogCategoryMessage(LogCat.NETWORK, "request '" + this.receiveRequest.url + "' failed: " + this.receiveRequest.error + ", trying again");
	            this.SendReceiveRequest();
	            return;
	        }

	        if (!this.receiveRequest.isDone)
	        {
	            return;
	        }

	        byte[] response = this.receiveRequest.bytes;

	        if (response != null && WwwConnection.StartsWith(response, WwwConnection.CloseResponse))
	        {
	            Global.LogErrorCategory(LogCat.NETWORK, "closed by server");
	            this.State = ConnectionState.DISCONNECTED;
	            this.NotifyClosed(true);
	            return;
	        }

	        // A "data" answer holds zero or more frames, each a two-byte little-endian length
	        // followed by that many bytes.
	        if (response != null && WwwConnection.StartsWith(response, WwwConnection.DataResponse))
	        {
	            int offset = WwwConnection.DataResponse.Length;

	            while (offset + 2 <= response.Length)
	            {
	                // For example, bytes 0x05 0x01 give 5 + 1 * 256 = 261.
	                int length = (response[offset] & 0xff) + (response[offset + 1] & 0xff) * 256;

	                // A frame running past the end of the response is dropped, along with
	                // everything after it.
	                if (offset + 2 + length > response.Length)
	                {
	                    break;
	                }

	                byte[] packet = new byte[length];
	                Array.Copy(response, offset + 2, packet, 0, length);

	                if (this.cipher != null)
	                {
	                    // Each packet is decrypted with its own sequence number, which then rises
	                    // by one per packet.
	                    packet = this.cipher.Decrypt(packet, this.receiveSequence);
	                }

	                this.LogIncoming(packet);
	                this.receivedPackets.Enqueue(packet);
	                this.receiveSequence++;
	                offset += 2 + length;
	            }

	            // Clearing the request makes the next UpdateConnected start a new receive cycle.
	            this.receiveRequest = null;
	            return;
	        }

	        Global.LogErrorCategory(LogCat.NETWORK, "unknown server response");
	        this.State = ConnectionState.DISCONNECTED;
	        this.NotifyClosed(false);
		}

		/// <summary>
		/// Polls the send request. A timeout closes the connection, and an error re-issues the same
		/// URL, so the sequence number does not change. An "ok" answer advances sendSequence, frees
		/// the send slot and counts as activity; any other answer closes the connection.
		/// </summary>
		private void UpdateSend()
		{
	        if (this.sendTimeout < Global.ElapsedTime)
	        {
	            this.sendRequest = null;
	            Global.LogErrorCategory(LogCat.NETWORK, "send request timed out");
	            this.NotifyClosed(false);
	            this.State = ConnectionState.DISCONNECTED;
	            return;
	        }

	        if (this.sendRequest.error != null)
	        {
	            Global.LogCategoryMessage(LogCat.NETWORK, "request failed '" + this.sendRequest.error + "', trying again");
	            this.sendRequest = new UnityEngine.WWW(this.sendRequest.url);
	            return;
	        }

	        if (!this.sendRequest.isDone)
	        {
	            return;
	        }

	        byte[] response = this.sendRequest.bytes;

	        if (response != null && WwwConnection.StartsWith(response, WwwConnection.OkResponse))
	        {
	            this.sendSequence++;
	            this.sendRequest = null;
	            this.lastActivityTime = Global.ElapsedTime;
	            return;
	        }

	        if (response != null && WwwConnection.StartsWith(response, WwwConnection.CloseResponse))
	        {
	            Global.LogErrorCategory(LogCat.NETWORK, "connection closed by server");
	        }
	        else
	        {
	            Global.LogErrorCategory(LogCat.NETWORK, "unknown server response");
	        }

	        this.State = ConnectionState.DISCONNECTED;
	        this.NotifyClosed(false);
		}

		/// <summary>
		/// Growable FIFO of packets, backed by an array that starts with ten slots and doubles when
		/// full.
		/// </summary>
		private class PacketQueue
		{
	        private byte[][] items;
	        private int count;

	        public PacketQueue()
	        {
	            this.items = new byte[10][];
	            this.count = 0;
	        }

	        public void Enqueue(byte[] packet)
	        {
	            if (this.count >= this.items.Length)
	            {
	                byte[][] grown = new byte[this.items.Length * 2][];
	                Array.Copy(this.items, grown, this.items.Length);
	                this.items = grown;
	            }

	            this.items[this.count++] = packet;
	        }

	        /// <summary>
	        /// Takes the first item and shifts the rest down one place. Callers must check HasItems
	        /// first, since an empty queue is not guarded.
	        /// </summary>
	        public byte[] Dequeue()
	        {
	            byte[] first = this.items[0];

	            for (int i = 0; i < this.count - 1; i++)
	            {
	                this.items[i] = this.items[i + 1];
	            }

	            this.count--;
	            return first;
	        }

	        public bool HasItems()
	        {
	            return this.count > 0;
	        }
		}
	}
}
