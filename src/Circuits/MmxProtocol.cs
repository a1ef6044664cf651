/*
 * Runs a batch protocol in which each incoming message starts with a one-byte type tag: 49 answers
 * the oldest pending batch, 50 carries a standalone command that is forwarded to the owner, and 51
 * is a bare notification. Outgoing batches wait in pendingBatches and are sent one at a time;
 * currentBatch marks the one in flight and is cleared when its reply arrives, which triggers
 * SendNext. Requests are "command=NAME&k=v" lines, and replies are "&"-separated key=value lines,
 * one per command. Update drains every received message on each tick.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

using Client.Network;
using App.Globals;
using LightmapTransfer;
using Configuration;

namespace Circuits
{
	public class MmxProtocol : ProtocolHandler
	{
		/// <summary>
		/// These tag values are the ones Send(byte[]) checks, written there as literals.
		/// </summary>
		private const byte ResponseBatch = 49;
		
		private const byte ResponseServerCommand = 50;
		
		private const byte ResponseNotify = 51;

		private RequestBatch currentBatch;

		private List<RequestBatch> pendingBatches = new List<RequestBatch>();

		public MmxProtocol (IConnection aVar, string str, int n):base(aVar, str, n)
		{
		}

		public override void Connect()
		{
			this.owner.ResetRequest();
		}

		public override void Disconnect()
		{
			this.owner.Cancel();
		}

		/// <summary>
		/// Derived from the connection's state rather than stored; any other connection state maps
		/// to IDLE.
		/// </summary>
		public override ProtocolState GetState()
		{
			switch (this.owner.State)
			{
			case ConnectionState.DISCONNECTED:
				return ProtocolState.IDLE;
			
			case ConnectionState.CONNECTING:
				return ProtocolState.CONNECTING;
			
			case ConnectionState.CONNECTED:
				return ProtocolState.CONNECTED;
			
			default:
				return ProtocolState.IDLE;
			}
		}

		/// <summary>
		/// Receive path: the first byte is the tag and the rest is copied into a payload without
		/// it. A one-byte batch message is ignored and leaves the batch pending.
		/// </summary>
		public override void Send(byte[] ba)
		{
			if (ba.Length == 0)
			{
				return;
			}
			byte b = ba[0];
			byte[] array = new byte[ba.Length - 1];
			for (int i = 0; i < array.Length; i++)
			{
				array[i]= ba[i + 1];
			}
			switch (b)
			{
			case 49:
				if (ba.Length == 1)
				{
					return;
				}
			
				RequestBatch bhVar = null;
				// A reply that arrives with no pending batch is logged as cancelled and otherwise
				// dropped.
				if (this.pendingBatches.Count > 0)
				{
					bhVar = this.pendingBatches[0];
				}
				if (bhVar == null)
				{
					Global.LogCategoryMessage(LogCat.NETWORK, "ProtocolMmx: batch request cancelled");
				}
				else if (this.ParseBatchResponse(array))
				{
					this.currentBatch.DispatchEvents();
				}
				else
				{
					// A parse failure closes the connection, yet the batch is still removed below.
					Global.LogErrorCategory(LogCat.NETWORK, "ProtocolMmx: batch response hat errors, closing connection");
					this.Disconnect();
				}
				// The answered batch leaves the queue whether parsing succeeded or not, and
				// SendNext then starts the next one.
				if (this.pendingBatches.Count > 0)
				{
					this.pendingBatches.RemoveAt(0);
				}
				this.currentBatch = null;
				this.SendNext();
				return;
			
			case 50:
				ServerCommand bos = this.ParseServerCommand(array);
				if (bos != null)
				{
					this.owner.GetOwner().Send(new PayloadMessage(bos), true, true);
				}
				return;
			
			case 51:
				this.owner.GetOwner().Send(new EmptyMessage(), true, true);
				return;
			
			default:
				Global.Fail("ProtocolMMX: an undefined response value was received");
				break;
			}
		}

		public override void SetActive(bool flag)
		{
			this.active = flag;
			this.owner.Connect(base.Name, this.Index, false, null, null);
		}

		/// <summary>
		/// Resends the in-flight batch unchanged; with nothing in flight it does nothing.
		/// </summary>
		public override void Reset()
		{
			if (this.currentBatch != null)
			{
				byte[] data = this.SerializeBatch(this.currentBatch);
				this.owner.SendBinary(data);
			}
		}

		/// <summary>
		/// Sends at once only when no batch is in flight; otherwise SendNext picks the batch up
		/// after the current reply.
		/// </summary>
		public override void Send(RequestBatch bhVar)
		{
			this.pendingBatches.Add(bhVar);
			if (this.currentBatch == null)
			{
				this.SendNext();
			}
		}
		
		public override void Update()
		{
			this.GetOwner().Update();
			// Loops until TryReceive returns null, so every message waiting on the connection is
			// handled in this tick.
			for (byte[] ba = this.GetOwner().TryReceive(); ba != null; ba = this.GetOwner().TryReceive())
			{
				this.Send(ba);
			}
		}

        /// <summary>
        /// Serializes a command as "command=NAME" followed by "&amp;"-joined name=value pairs
        /// passed through Encode, with no trailing separator; with no parameters it is just
        /// "command=NAME".
        /// </summary>
        protected string SendError(ClientCommand k)
		{
            string str = "command=" + k.GetCommandName() + (k.GetParameterNames().Count > 0 ? "&" : string.Empty);
            for (int i = 0; i < k.GetParameterNames().Count; i++)
			{
                str = str + Encode(k.GetParameterNames()[i]) + '=' + Encode(k.GetParameterValues()[i]);
                if (i != k.GetParameterNames().Count - 1)
				{
                    str = str + '&';
				}
			}
			return str;
		}

        /// <summary>
        /// Splits on '&amp;' and then '=', storing each pair under its key without decoding. A part
        /// without exactly one '=' fails the line, so values containing '=' and empty lines are
        /// rejected; ProcessResponse runs only if every part parses.
        /// </summary>
        private bool DecodeResponse(ClientCommand aVar, string str)
		{
			string[] array = str.Split(new char[]{'&'});
			for (int i = 0; i < array.Length; i++)
			{
				string[] array2 = array [i].Split(new char[]{'='});
				if (array2.Length != 2)
				{
                    Global.LogErrorCategory(LogCat.NETWORK, "ProtocolMmx: could not decode response " + array[i]);
					return false;
				}
				aVar.AddResponse(array2[0], array2[1]);
			}
			aVar.ProcessResponse();
			return true;
		}

		private bool ParseBatchResponse(byte[] data)
		{
			string str;
			try
			{
				str = Encoding.UTF8.GetString(data);
			}
			catch (Exception ex)
			{
				Global.LogErrorCategory(LogCat.NETWORK, "Network: could not parse utf8 response, " + ex.Message);
				this.currentBatch.SetError(RequestBatch.Error.ERROR_PROTOCOL);
				return false;
			}
			string[] array = str.Split(new char[]{'\n'});
			// The line count must equal the command count exactly, so a trailing newline counts as
			// an extra line and fails the batch.
			if (array.Length > this.currentBatch.GetCount())
			{
                Global.LogErrorCategory(LogCat.NETWORK, "ProtocolMmx: got more response lines than commands sent");
				return false;
			}
			if (array.Length < this.currentBatch.GetCount())
			{
				Global.LogErrorCategory(LogCat.NETWORK, "ProtocolMmx: not all commands have been answered");
				return false;
			}
			for (int i = 0; i < this.currentBatch.GetCount(); i++)
			{
                // Null command slots are skipped, but their lines still count toward the match.
                if (this.currentBatch.GetAt(i) != null && !this.DecodeResponse(this.currentBatch.GetAt(i), array[i]))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Only the first line is decoded, and its decode result is ignored, so a partly parsed
		/// command is still returned.
		/// </summary>
		private ServerCommand ParseServerCommand(byte[] data)
		{
			string str;
			try
			{
				str = Encoding.UTF8.GetString(data);
			}
			catch (Exception ex)
			{
				Global.LogErrorCategory(LogCat.NETWORK, "Network: could not parse utf8 response, " + ex.Message);
				this.currentBatch.SetError(RequestBatch.Error.ERROR_PROTOCOL);
				return null;
			}
			string[] array = str.Split(new char[]{'\n'});
			ServerCommand bos = new ServerCommand();
			this.DecodeResponse(bos, array[0]);
			return bos;
		}

		/// <summary>
		/// Commands are joined by '\n' with no trailing newline; an empty batch gives zero bytes.
		/// </summary>
		private byte[] SerializeBatch(RequestBatch bhVar)
		{
			string str = string.Empty;
			for (int i = 0; i < bhVar.GetCount(); i++)
			{
                str += this.SendError(bhVar.GetAt(i));
				if (i != bhVar.GetCount() - 1)
				{
                    str = str + '\n';
				}
			}
			return Encoding.UTF8.GetBytes(str);
		}

		/// <summary>
		/// currentBatch stays equal to pendingBatches[0] until its reply, so this does nothing
		/// while a reply is awaited.
		/// </summary>
		private void SendNext()
		{
			if (this.currentBatch != null)
			{
				return;
			}
			if (this.pendingBatches.Count == 0)
			{
				return;
			}
            this.currentBatch = this.pendingBatches[0];
            byte[] data = this.SerializeBatch(this.currentBatch);
			this.owner.SendBinary(data);
		}
	}
}
