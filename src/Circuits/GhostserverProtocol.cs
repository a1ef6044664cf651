/*
 * Runs a line-based text request protocol over an IConnection. When active, every outgoing batch
 * of commands is preceded by an authorize command carrying a session id and followed by a hex
 * digest line. SetActive sends a lone authorize batch and enters CONNECTING; a new-session-id
 * error supplies the id, the pending request is resent as a second login, and a clean reply then
 * moves the state to CONNECTED. Update polls the connection, feeds received bytes through
 * Send(byte[]) for parsing, and while CONNECTED sends queued batches one at a time. A lost
 * connection sets RETRYABLE, and Reset resends the active request. When Name contains
 * "/encrypted", each outgoing line and each whole incoming reply pass through ByteCipher and
 * Base64.
 */
using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

using Configuration;
using App.Globals;
using LightmapTransfer;
using Client.Network;

namespace Circuits
{
    public class GhostserverProtocol : ProtocolHandler
    {

        /// <summary>
        /// Codes 0 to 16 run in sequence; the last two jump to 47 and 48.
        /// </summary>
        public enum HttpProtocolErrors
        {
            ERROR_HTTP_OK = 0,
            ERROR_HTTP_NOTAUTHORIZED = 1,
            ERROR_HTTP_NEWSESSIONID = 2,
            ERROR_HTTP_INVALIDVERSION = 3,
            ERROR_HTTP_WRONGNICKNAME = 4,
            ERROR_HTTP_WRONGPASSWORD = 5,
            ERROR_HTTP_ILLEGALTIMESTAMP = 6,
            ERROR_HTTP_WRONGARGUMENTS = 7,
            ERROR_HTTP_INTERNALERROR = 8,
            ERROR_HTTP_EXTERNALERROR = 9,
            ERROR_HTTP_MULTIPLEACCESS = 10,
            ERROR_HTTP_SEASONOVER = 11,
            ERROR_HTTP_INVALIDEDITION = 12,
            ERROR_HTTP_INVALIDCREDIT = 13,
            ERROR_HTTP_NOTOURNAMENT = 14,
            ERROR_HTTP_WRONGCOMMAND = 15,
            ERROR_HTTP_WRONGPACKETHASH = 16,
            ERROR_HTTP_NICK_TAKEN = 47,
            ERROR_HTTP_NICK_SSO = 48
        }

        /// <summary>
        /// One key serves both directions: EncryptIfEnabled and ParseResponse each build a
        /// ByteCipher from it.
        /// </summary>
        private static readonly byte[] CipherKey = Encoding.UTF8.GetBytes("REPLACE_WITH_24_BYTE_KEY");

        public string ServerHost;
        public string ServerPath;

        public int Version;
        public string Edition;

        public string Credit;
        public string Nickname;

        /// <summary>
        /// Written into each authorize command by CreateAuthorizeCommand; set to 1 on connect and
        /// on a new session id, and raised by one in every PrepareRequest call.
        /// </summary>
        protected int requestPhase;
        /// <summary>
        /// Zero means no session, which is exactly what HasSession tests; filled from the first
        /// failed command's response on a new-session-id error.
        /// </summary>
        private int sessionId;

        /// <summary>
        /// Batches waiting to go out in FIFO order; SendNextQueued takes index 0 only while
        /// CONNECTED and with nothing in flight.
        /// </summary>
        private List<RequestBatch> sendQueue = new List<RequestBatch>();

        /// <summary>
        /// The single batch in flight; it is cleared at the end of each handled reply, which lets
        /// SendNextQueued send the next one.
        /// </summary>
        private RequestBatch activeRequest;

        /// <summary>
        /// Authorize-only batch that replies are matched against while the state is CONNECTING.
        /// </summary>
        private RequestBatch connectRequest;

        /// <summary>
        /// Update returns at once while Global.PrimaryMetric is below this value; set to the metric
        /// plus 5 after certain command errors.
        /// </summary>
        private float retryBlockedUntil;

        public GhostserverProtocol(IConnection k, string l, int m)
            : base(k, l, m)
        {
        }

        /// <summary>
        /// Empty: the connection is opened in SetActive instead.
        /// </summary>
        public override void Connect()
        {
        }

        /// <summary>
        /// Returns to IDLE without clearing queued or active batches.
        /// </summary>
        public override void Disconnect()
        {
            Global.LogCategoryMessage(LogCat.NETWORK, "ProtocolGhostserver.Close()");
            owner.Cancel();
            currentState = ProtocolState.IDLE;
        }

        /// <summary>
        /// This is the receive path despite the name: Update passes each received byte array here
        /// to be parsed against the batch it answers.
        /// </summary>
        public override void Send(byte[] k)
        {
            if (k == null || k.Length == 0)
            {
                return;
            }

            // While CONNECTING the reply answers the authorize-only connectRequest; in every other
            // state it answers activeRequest.
            RequestBatch l = this.activeRequest;
            if (currentState == ProtocolState.CONNECTING)
            {
                l = this.connectRequest;
            }
            if (l == null)
            {
                Global.LogErrorCategory(LogCat.NETWORK, "error, no active/open request");
                return;
            }

            string m = string.Empty;
            try
            {
                m = Encoding.UTF8.GetString(k);
            }
            catch (Exception e)
            {
                Global.LogErrorCategory(LogCat.NETWORK, "Network: could not parse utf8 response, " + e.Message);
                this.activeRequest.SetError(RequestBatch.Error.ERROR_PROTOCOL);
            }
            // An empty decoded string ends handling without clearing activeRequest, so the same
            // batch stays in flight.
            if (m.Length == 0)
            {
                Global.LogCategoryMessage(LogCat.NETWORK, "network receive: empty string");
                return;
            }

            // ParseResponse records per-command errors, which the batch then reports through
            // GetError.
            this.ParseResponse(m, l);
            RequestBatch.Error n = l.GetError();
            switch (n)
            {
                // Fatal batch errors: the handler leaves the manager and its owner gets
                // FlagMessage(false).
                case RequestBatch.Error.ERROR_PROTOCOL:
                case RequestBatch.Error.ERROR_STOPPED:
                    {
                        currentState = ProtocolState.IDLE;
                        // Unregister only nulls the manager's slot, so calling it from inside the
                        // manager's Update loop does not shift the list it is iterating.
                        ServiceLocator.Get<ProtocolManager>().Unregister(owner);
                        owner.GetOwner().Send(new FlagMessage(false), true, true);
                        break;
                    }
                case RequestBatch.Error.ERROR_COMMAND:
                    {
                        // The listed server errors pause this handler's Update for 5 units of
                        // Global.PrimaryMetric; other codes pass through without a pause.
                        ClientCommand.ErrorCodes o = l.GetErrorCode();
                        switch (o)
                        {
                            case ClientCommand.ErrorCodes.ERROR_INVALIDVERSION:
                            case ClientCommand.ErrorCodes.ERROR_ILLEGALTIMESTAMP:
                            case ClientCommand.ErrorCodes.ERROR_WRONGARGUMENTS:
                            case ClientCommand.ErrorCodes.ERROR_INTERNALERROR:
                            case ClientCommand.ErrorCodes.ERROR_EXTERNALERROR:
                            case ClientCommand.ErrorCodes.ERROR_SEASONOVER:
                            case ClientCommand.ErrorCodes.ERROR_INVALIDEDITION:
                            case ClientCommand.ErrorCodes.ERROR_INVALIDCREDIT:
                            case ClientCommand.ErrorCodes.ERROR_NOTOURNAMENT:
                            case ClientCommand.ErrorCodes.ERROR_WRONGCOMMAND:
                            case ClientCommand.ErrorCodes.ERROR_WRONGPACKETHASH:
                            case ClientCommand.ErrorCodes.ERROR_QUALIFIER_NOTFOUND:
                            case ClientCommand.ErrorCodes.ERROR_DB:
                            case ClientCommand.ErrorCodes.ERROR_REQUESTLINEFORMAT:
                            case ClientCommand.ErrorCodes.ERROR_UNKNOWNCOMMAND:
                            case ClientCommand.ErrorCodes.ERROR_INVALID_STATE:
                            case ClientCommand.ErrorCodes.ERROR_INVALID_VALIDATION_CLIENT:
                                {
                                    this.retryBlockedUntil = Global.PrimaryMetric + 5;
                                    break;
                                }
                        }
                        // A new-session-id error delivers the session id; after it the request is
                        // resent with an authorize command carrying that id.
                        if (l.GetErrorCode() == ClientCommand.ErrorCodes.ERROR_NEWSESSIONID)
                        {
                            this.requestPhase = 1;
                            // The id is the first response value of the first failed command in
                            // the batch; a result of zero counts as failure through HasSession.
                            l.FindFirstFailed().GetResponseValue(0, out sessionId);
                            if (!this.HasSession())
                            {
                                Global.LogErrorCategory(LogCat.NETWORK, "Network error: could not get session id");
                                l.SetError(RequestBatch.Error.ERROR_PROTOCOL);
                                currentState = ProtocolState.IDLE;
                                // Only an active handler leaves the manager here, and it reports
                                // FlagMessage(true) rather than the false sent for protocol
                                // errors.
                                if (this.active)
                                {
                                    ServiceLocator.Get<ProtocolManager>().Unregister(owner);
                                    owner.GetOwner().Send(new FlagMessage(true), true, true);
                                }
                            }
                            else
                            {
                                Global.LogCategoryMessage(LogCat.NETWORK, "Network: authorize successful, got sessionid");
                                if (this.active)
                                {
                                    // Second login phase: the next clean reply moves CONNECTING2
                                    // to CONNECTED further down.
                                    currentState = ProtocolState.CONNECTING2;
                                    if (sendQueue.Count > 0)
                                    {
                                        Global.LogErrorCategory(LogCat.NETWORK, "Network, error: send queue not empty on connect");
                                    }
                                    // Queued batches are dropped here, so anything queued through
                                    // Send(RequestBatch) before the session existed is lost.
                                    sendQueue.Clear();
                                    if (activeRequest == null)
                                    {
                                        // With nothing to resend, an empty batch is sent;
                                        // PrepareRequest fills it with just the authorize command
                                        // for the new session.
                                        activeRequest = new RequestBatch();
                                        this.ResendActiveRequest();
                                        return;
                                    }
                                }
                                // Whether active or not, an existing request is re-prepared with
                                // the new session id and resent; returning skips the cleanup
                                // below, so it stays in flight.
                                if (activeRequest != null)
                                {
                                    Global.LogCategoryMessage(LogCat.NETWORK, "resending request for second login phase");
                                    this.ResendActiveRequest();
                                    return;
                                }
                            }
                        }
                        else if (l.FindFirstErrorIndex() == 0 && l.GetAt(0) is AuthorizeCommand)
                        {
                            owner.GetOwner().Send(new ErrorMessage(l.GetErrorCode(), l.GetErrorMessage()), true, true);
                        }
                        break;
                    }
            }
            // Runs for every reply, failed ones included; only authorize commands without errors
            // copy their fields.
            this.ApplySessionFields(l);
            // Reached only when no session-id resend returned early, so a clean reply in
            // CONNECTING2 completes the login.
            if (this.currentState == ProtocolState.CONNECTING2 && l.GetError() == RequestBatch.Error.ERROR_NONE)
            {
                Global.LogCategoryMessage(LogCat.NETWORK, "got response to second authorize, setting username.");
                currentState = ProtocolState.CONNECTED;
                owner.GetOwner().Send(new PlainMessage(), true, true);
            }
            if (activeRequest != null)
            {
                // The authorize commands came from PrepareRequest, so they are stripped before
                // events are dispatched for the caller's commands.
                activeRequest.RemoveAuthorizeCommands();
                activeRequest.DispatchEvents();
            }
            // Clearing both batches frees SendNextQueued to send the next queued batch on a later
            // Update.
            activeRequest = null;
            connectRequest = null;
        }

        public override void SetActive(bool k)
        {
            if (this.currentState != ProtocolState.IDLE)
            {
                Global.Fail("ProtocolGhostserver:Open: state is not idle");
            }

            // The owner's connection is opened before either branch.
            this.owner.Connect(base.Name, base.Index, false, null, null);

            this.active = k;
            // Active mode needs a login round trip; the inactive branch goes straight to
            // CONNECTED, and PrepareRequest then sends batches without authorize commands.
            if (this.active)
            {
                connectRequest = new RequestBatch();
                // Session id 0 is passed because no session exists yet.
                AuthorizeCommand l = this.CreateAuthorizeCommand(0);
                requestPhase = 1;
                connectRequest.Add(l);
                string m = this.SerializeRequest(connectRequest);
                byte[] n = Encoding.UTF8.GetBytes(m);
                owner.SendBinary(n);
                currentState = ProtocolState.CONNECTING;
                return;
            }
            currentState = ProtocolState.CONNECTED;
        }

        /// <summary>
        /// Retries the in-flight batch after a connection loss; ResetRequest is called on the
        /// connection before resending.
        /// </summary>
        public override void Reset()
        {
            if (currentState != ProtocolState.RETRYABLE)
            {
                Global.LogErrorCategory(LogCat.NETWORK, "called retry, but not in RETRYABLE state");
                return;
            }
            if (activeRequest != null)
            {
                Global.LogCategoryMessage(LogCat.NETWORK, "retrying last request");
                currentState = ProtocolState.CONNECTED;

                base.GetOwner().ResetRequest();

                this.ResendActiveRequest();
                return;
            }
            Global.LogErrorCategory(LogCat.NETWORK, "retrying last request: ERROR");
        }

        /// <summary>
        /// Only queues the batch; Update sends it once the state is CONNECTED and no batch is in
        /// flight.
        /// </summary>
        public override void Send(RequestBatch k)
        {
            sendQueue.Add(k);
        }

        public override void Update()
        {
            // While paused there is no polling, no receiving and no sending until
            // Global.PrimaryMetric reaches retryBlockedUntil.
            if(this.retryBlockedUntil > Global.PrimaryMetric)
                return;
            if (base.GetOwner().Update())
            {
                byte[] k = base.GetOwner().TryReceive();
                if (k != null && k.Length > 0)
                {
                    Global.LogCategoryMessage(LogCat.NETWORK, "update, received " + k.Length + " bytes");
                }
                // Null or empty data is ignored inside Send(byte[]), so this call needs no check.
                Send(k);
            }
            else if (currentState != ProtocolState.RETRYABLE)
            {
                // Failed connection update: this branch runs once, because RETRYABLE blocks it
                // until the state changes.
                if (activeRequest != null)
                {
                    Global.LogCategoryMessage(LogCat.NETWORK, "setting connection error");
                    activeRequest.SetError(RequestBatch.Error.ERROR_CONNECTION);
                }
                currentState = ProtocolState.RETRYABLE;
                Global.LogCategoryMessage(LogCat.NETWORK, "sending networkeventconnectionerror");
                // The owner learns of the loss through an EmptyMessage; Reset is the way back out.
                owner.GetOwner().Send(new EmptyMessage(), true, true);
            }
            if (currentState == ProtocolState.CONNECTED)
            {
                // At most one batch per update, and none while a reply is outstanding.
                this.SendNextQueued();
            }
        }

        /// <summary>
        /// Rebuilds a batch for sending. Authorize commands already in it are removed, and when
        /// active a new batch is built with a fresh authorize command for sessionId first, followed
        /// by the remaining commands. Example: [A, B] while active becomes [Authorize(sessionId),
        /// A, B]. A null batch becomes an empty one, which when active yields just [Authorize].
        /// requestPhase rises by one in both branches, after the authorize command has been
        /// created.
        /// </summary>
        protected RequestBatch PrepareRequest(RequestBatch k)
        {
            if (k == null)
            {
                k = new RequestBatch();
            }
            k.RemoveAuthorizeCommands();
            if (this.active)
            {
                RequestBatch l = new RequestBatch();
                l.Add(CreateAuthorizeCommand(sessionId));
                if (k.GetCount() > 0)
                {
                    Global.LogCategoryMessage(LogCat.NETWORK, "adding " + k.GetCount() + " commands to session request");
                    for (int m = 0; m < k.GetCount(); m++)
                    {
                        Global.LogCategoryMessage(LogCat.NETWORK, "command: " + k.GetAt(m).GetCommandName());
                        if (!(k.GetAt(m) is AuthorizeCommand))
                        {
                            l.Add(k.GetAt(m));
                        }
                    }
                }
                requestPhase++;
                return l;
            }

            requestPhase++;

            return k;
        }

        /// <summary>
        /// Parses one reply line of semicolon-separated columns: command name, error code, then
        /// values. Column 0 must match the request's command name, and column 1 must be "0" or an
        /// integer. Extra columns are stored under their offset past column 1 as keys "0", "1" and
        /// so on; on an error, offsets 2 and 3 are named "errormessage" and "errorurl" instead.
        /// Example: "login;5;bad;x;y;z" sets error 5 with message Decode("bad") and stores 0=bad,
        /// 1=x, errormessage=y, errorurl=z. Returns false on a format error after marking the
        /// command.
        /// </summary>
        protected bool ParseResponseLine(string k, ClientCommand l)
        {
            string[] m = k.Split(new char[] { ';' });
            if (m.Length < 2)
            {
                Global.LogErrorCategory(LogCat.NETWORK, "Network: Response command has not enough columns");
                this.SetCommandError(l, ClientCommand.ErrorCodes.ERROR_WRONGARGUMENTS);
                return false;
            }
            // The name is stored before the match check, so a mismatched reply still leaves its
            // name in the responses.
            l.AddResponse("commandname", m[0]);
            if (!l.GetCommandName().Equals(m[0]))
            {
                Global.LogErrorCategory(LogCat.NETWORK, "Network: Response command name and request command name do not match");
                this.SetCommandError(l, ClientCommand.ErrorCodes.ERROR_WRONGCOMMAND);
                return false;
            }
            l.AddResponse("errorcode", m[1]);
            bool n = false;
            // Because of Trim, " 0" also counts as success; any other text must parse as an
            // integer and must come with a message column.
            if (m[1].Trim() != "0")
            {
                n = true;
                int o;
                if (!int.TryParse(m[1].Trim(), out o))
                {
                    Global.LogErrorCategory(LogCat.NETWORK, "Network: response has invalid format, errorcode not int");
                    this.SetCommandError(l, ClientCommand.ErrorCodes.ERROR_WRONGARGUMENTS);
                    return false;
                }
                if (m.Length < 3)
                {
                    Global.LogErrorCategory(LogCat.NETWORK, "Network: response has invalid format, missing error message");
                    this.SetCommandError(l, ClientCommand.ErrorCodes.ERROR_WRONGARGUMENTS);
                    return false;
                }
                // The integer is cast straight to ClientCommand.ErrorCodes, so codes without a
                // named member are kept as raw values.
                this.SetCommandError(l, (ClientCommand.ErrorCodes)o);
                l.SetErrorMessage(this.Decode(m[2]));
            }
            for (int p = 0; p < m.Length - 2; p++)
            {
                string q = p.ToString();
                if (n)
                {
                    if (p == 2)
                    {
                        q = "errormessage";
                    }
                    else if (p == 3)
                    {
                        q = "errorurl";
                    }
                }
                l.AddResponse(q, this.Decode(m[p + 2]));
            }
            // ProcessResponse runs only after every column has parsed; format failures return
            // before reaching it.
            l.ProcessResponse();
            return true;
        }

        /// <summary>
        /// Splits a reply into lines and parses line r against command r of the batch, skipping
        /// empty lines. One line more than the command count is tolerated, which covers a trailing
        /// newline: two commands answered with "a;0\nb;0\n" give three strings, 3 is not above 2 +
        /// 1, and the empty third is skipped. In encrypted mode the whole reply is first
        /// Base64-decoded and deciphered as one block.
        /// </summary>
        public void ParseResponse(string k, RequestBatch l)
        {
            bool m = base.Name.Contains("/encrypted");
            if (m)
            {
                byte[] n = Convert.FromBase64String(k);
                ByteCipher o = new ByteCipher(CipherKey);
                byte[] p = o.Decrypt(n, 0);
                k = Encoding.UTF8.GetString(p);
            }
            Global.LogCategoryMessage(LogCat.NETWORK, "network receive: " + k);
            string[] q = k.Split(new char[] { '\n' });
            // Lines beyond that margin fail the whole batch with ERROR_PROTOCOL before any line is
            // parsed.
            if (q.Length > l.GetCount() + 1)
            {
                Global.Fail("got more response lines than commands sent: " + k);
                l.SetError(RequestBatch.Error.ERROR_PROTOCOL);
                return;
            }
            for (int r = 0; r < q.Length; r++)
            {
                if (q[r].Length != 0)
                {
                    this.ParseResponseLine(q[r], l.GetAt(r));
                }
            }
        }

        /// <summary>
        /// Builds "command=NAME" and then "&amp;name=value" for each parameter; names and values
        /// are paired by index and passed through Encode, while the command name is left as is.
        /// </summary>
        protected string SerializeCommand(ClientCommand k)
        {
            string l = "command=" + k.GetCommandName();
            for (int m = 0; m < k.GetParameterNames().Count; m++)
            {
                l += "&";
                l = l + this.Encode(k.GetParameterNames()[m]) + "=" + this.Encode(k.GetParameterValues()[m]);
            }
            return l;
        }

        /// <summary>
        /// Carries host, path, Title, Subtitle, Nickname, the given session id, the current
        /// requestPhase and Credit.
        /// </summary>
        public AuthorizeCommand CreateAuthorizeCommand(int k)
        {
			return new AuthorizeCommand(this.ServerHost, this.ServerPath, this.Title, this.Subtitle, this.Nickname, k, this.requestPhase, this.Credit);
        }

        /// <summary>
        /// Besides setting the command's own code, flags activeRequest (when set) with
        /// ERROR_COMMAND so that Send(byte[]) sees it through GetError.
        /// </summary>
        public void SetCommandError(ClientCommand k, ClientCommand.ErrorCodes l)
        {
            k.SetErrorCode(l);
            if (this.activeRequest != null)
            {
                this.activeRequest.SetError(RequestBatch.Error.ERROR_COMMAND);
            }
        }

        /// <summary>
        /// Each error-free authorize command overwrites Title, Credit, Version and Edition, so the
        /// last one wins; Title and Credit then feed later authorize commands through
        /// CreateAuthorizeCommand.
        /// </summary>
        protected void ApplySessionFields(RequestBatch k)
        {
            for (int l = 0; l < k.GetCount(); l++)
            {
                ClientCommand m = k.GetAt(l);
                if (m is AuthorizeCommand && !m.HasError())
                {
                    AuthorizeCommand n = m as AuthorizeCommand;
                    this.Title = n.accountName;
                    this.Credit = n.sessionToken;
                    this.Version = n.credits;
                    this.Edition = n.profileData;
                }
            }
        }

        public bool HasSession()
        {
            return this.sessionId != 0;
        }

        public void Index()
        {
        }

        /// <summary>
        /// Only replaces connectRequest with an empty batch; the state is not changed.
        /// </summary>
        public void HasRetryableState()
        {
            connectRequest = new RequestBatch();
        }

        /// <summary>
        /// Re-prepares activeRequest in place, so an authorize command with the current sessionId
        /// replaces the old one before the batch is resent.
        /// </summary>
        protected void ResendActiveRequest()
        {
            this.activeRequest = this.PrepareRequest(this.activeRequest);
            string k = this.SerializeRequest(this.activeRequest);
            byte[] l = Encoding.UTF8.GetBytes(k);
            this.owner.SendBinary(l);
        }

        /// <summary>
        /// Keeps one batch in flight: nothing is sent while activeRequest is set, and the queue
        /// entry is removed only after SendBinary.
        /// </summary>
        protected void SendNextQueued()
        {
            if (activeRequest != null)
            {
                return;
            }
            if (sendQueue.Count == 0)
            {
                return;
            }
            this.activeRequest = this.PrepareRequest(sendQueue[0]);
            string k = this.SerializeRequest(this.activeRequest);
            byte[] l = Encoding.UTF8.GetBytes(k);
            this.owner.SendBinary(l);
            sendQueue.RemoveAt(0);
        }

        /// <summary>
        /// The output is the serialized commands joined by newlines, then a last line holding the
        /// lowercase hex digest of all plain command strings concatenated without separators. When
        /// encryption is on, each command line and the digest line are encrypted separately, while
        /// the log gets plain text. Example: commands "c1" and "c2" give "c1\nc2\n" followed by the
        /// hex digest of "c1c2".
        /// </summary>
        protected string SerializeRequest(RequestBatch k)
        {
            System.IO.StringWriter stringWriter = new System.IO.StringWriter();
            string msg = string.Empty;
            string checkMsg = string.Empty;
            int m;
            for (m = 0; m < k.GetCount(); m++)
            {
                string value = this.SerializeCommand(k.GetAt(m));
                checkMsg += value;
                msg += this.EncryptIfEnabled(value);
                if (m != k.GetCount() - 1)
                {
                    msg += "\n";
                }
                stringWriter.Write(value);
                stringWriter.Write('\n');
            }
            byte[] hash;
            byte[] bts = Encoding.UTF8.GetBytes(checkMsg);
            // The digest's byte length sets the hex line's length, at two characters per byte.
            DigestHelper.ComputeDigestAlt(out hash, bts, bts.Length);
            msg += "\n";
            string value2 = string.Empty;
            for (int i = 0; i < hash.Length; i++)
            {
                value2 += hash[i].ToString("x2");
            }
            msg += this.EncryptIfEnabled(value2);
            Global.LogCategoryMessage(LogCat.NETWORK, "request: " + stringWriter);
            return msg;
        }

        /// <summary>
        /// Uses the same "/encrypted" test on Name as ParseResponse. When it is off the text passes
        /// through untouched; otherwise the result is Base64 of the ByteCipher output.
        /// </summary>
        private string EncryptIfEnabled(string k)
        {
            bool flag = base.Name.Contains("/encrypted");
            if (!flag)
            {
                return k;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(k);
            ByteCipher dT = new ByteCipher(CipherKey);
            return Convert.ToBase64String(dT.Encrypt(bytes, 0));
        }
    }
}
