/*
 * Minimal HTTP/1.1 client that sends one GET or POST over a raw IPv4 TCP socket using asynchronous
 * Begin/End calls; callers poll it through Finished, Error and ResponseBody. Start checks the
 * scheme, builds the request bytes, resolves the host and calls ConnectNext. OnConnect sends the
 * request and OnSend starts receiving. Each OnReceive appends to responseData, parses the header
 * block once it is complete, then tries to finish the body by Content-Length or chunked framing.
 * Every failure goes through Fail, which sets error and finished together, and the first read of
 * Error or Finished after a failure logs it once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using App.Globals;
using UnityEngine;

namespace Client.Network
{
    public class HttpRequest : ISession
    {
        /// <summary>
        /// Scratch buffer that each BeginReceive fills; OnReceive copies the bytes into
        /// responseData before starting the next receive.
        /// </summary>
        private byte[] receiveBuffer = new byte[65536];

        /// <summary>
        /// Chunk payloads collected across receives while a chunked body is incomplete; set back to
        /// null once the body is assembled.
        /// </summary>
        private List<byte[]> chunks;

        /// <summary>
        /// Position in responseData where the next chunk-size line starts, kept between receives so
        /// parsing resumes rather than restarts.
        /// </summary>
        private int chunkOffset;

        private string error;

        /// <summary>
        /// Null until a complete header block parses; OnReceive uses this to decide whether to
        /// parse headers or the body.
        /// </summary>
        private Dictionary<string, string> headers;

        /// <summary>
        /// Index in responseData just past the blank line that ends the headers.
        /// </summary>
        private int bodyOffset;

        /// <summary>
        /// The HTTP status when a non-200 response caused the failure, otherwise -1.
        /// </summary>
        private int errorStatus;

        /// <summary>
        /// IPv4 addresses still to try; ConnectNext takes them from the front.
        /// </summary>
        private List<IPAddress> addresses;

        private bool finished;

        private bool errorLogged;

        /// <summary>
        /// Every byte received so far, headers included, regrown on each receive.
        /// </summary>
        private byte[] responseData;

        private byte[] requestData;

        private byte[] responseBody;

        private Socket socket;

        private UriBuilder uriBuilder;

        public HttpRequest()
        {
        }

        public byte[] ResponseBody
        {
            get
            {
                return responseBody;
            }
        }

        /// <summary>
        /// Reading this, or Finished, is what triggers the one-time failure log.
        /// </summary>
        public string Error
        {
            get
            {
                LogFailureOnce();
                return error;
            }
        }

        public int ErrorStatus
        {
            get
            {
                return errorStatus;
            }
        }

        public bool Finished
        {
            get
            {
                LogFailureOnce();
                return finished;
            }
        }

        /// <summary>
        /// Only the http scheme is accepted, and only IPv4 addresses from DNS are kept, because
        /// ConnectNext always opens an InterNetwork socket. A DNS exception or an empty address
        /// list fails the request before any socket exists.
        /// </summary>
        public void Start(string uri, byte[] data)
        {
            uriBuilder = new UriBuilder(uri);
            if (!uriBuilder.Scheme.Equals("http", StringComparison.OrdinalIgnoreCase))
            {
                Fail("invalid uri scheme " + uri, -1);
                return;
            }

            BuildRequest(data);
            if (socket != null)
            {
                Global.LogErrorMessage("request already started", (UnityEngine.Object)null);
                return;
            }

            addresses = new List<IPAddress>();
            try
            {
                addresses.AddRange(Dns.GetHostAddresses(uriBuilder.Host).Where(a => a.AddressFamily == AddressFamily.InterNetwork));
                if (addresses.Count == 0)
                {
                    Fail("no IPv4 address for host " + uriBuilder.Host, -1);
                    return;
                }
            }
            catch (System.Exception ex)
            {
                Fail(ex.GetType().Name + ": " + ex.Message, -1);
                return;
            }

            ConnectNext();
        }

        /// <summary>
        /// Starts a GET: a null body makes BuildRequest emit a request without Content-Length.
        /// </summary>
        public void Start(string host) { Start(host, null); }

        /// <summary>
        /// Precondition: addresses is non-empty, which both callers check first. Each attempt
        /// replaces socket with a new one.
        /// </summary>
        private void ConnectNext()
        {
            var address = addresses[0];
            addresses.RemoveAt(0);
            var ipEndPoint = new IPEndPoint(address, uriBuilder.Port);
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.BeginConnect(ipEndPoint, OnConnect, null);
        }

        /// <summary>
        /// Returns null until the blank line arrives. For a 100-byte header block, bodyOffset
        /// becomes 104, skipping the four CR LF CR LF bytes. The search restarts at 0 on each
        /// receive.
        /// </summary>
        private string ReadHeaderBlock()
        {
            int headerLength = IndexOf("\r\n\r\n", responseData);
            if (headerLength < 0)
            {
                return null;
            }

            var header = new byte[headerLength];
            System.Array.Copy(responseData, header, headerLength);
            bodyOffset = headerLength + 4;
            return Encoding.ASCII.GetString(header);
        }

        /// <summary>
        /// Compares the pattern byte by byte at every position from start. Returns the first match,
        /// or -1 once the pattern no longer fits in the remaining data.
        /// </summary>
        private int IndexOf(string pattern, byte[] data, int start = 0)
        {
            byte[] patternBytes = Encoding.ASCII.GetBytes(pattern);
            int position = start;
            while (true)
            {
                if (position + patternBytes.Length > data.Length)
                {
                    break;
                }

                if (!Enumerable.Any(Enumerable.Where(patternBytes, (row, i) => data[position + i] != row)))
                {
                    return position;
                }

                position++;
            }

            return -1;
        }

        /// <summary>
        /// The request line carries the full URI from UriBuilder, and the Host header adds the port
        /// only when it is not 80. A POST is sent as form data, with Content-Length set to the
        /// body's byte count and the body appended after the headers. The whole request is logged
        /// raw.
        /// </summary>
        private void BuildRequest(byte[] body)
        {
            var stringBuilder = new StringBuilder();
            if (body == null)
            {
                stringBuilder.Append("GET ");
                stringBuilder.Append(uriBuilder.Uri);
                stringBuilder.Append(" HTTP/1.1\r\nHost: ");
                stringBuilder.Append(uriBuilder.Host);
                if (uriBuilder.Port != 80)
                {
                    stringBuilder.Append(":");
                    stringBuilder.Append(uriBuilder.Port);
                }

                stringBuilder.Append("\r\n\r\n");
                byte[] headerBytes = Encoding.ASCII.GetBytes(stringBuilder.ToString());
                requestData = new byte[headerBytes.Length];
                System.Array.Copy(headerBytes, 0, requestData, 0, headerBytes.Length);
            }
            else
            {
                stringBuilder.Append("POST ");
                stringBuilder.Append(uriBuilder.Uri);
                stringBuilder.Append(" HTTP/1.1\r\nHost: ");
                stringBuilder.Append(uriBuilder.Host);
                if (uriBuilder.Port != 80)
                {
                    stringBuilder.Append(":");
                    stringBuilder.Append(uriBuilder.Port);
                }

                stringBuilder.Append("\r\n");
                stringBuilder.Append("Content-Type: application/x-www-form-urlencoded\r\n");
                stringBuilder.Append("Content-Length: ");
                stringBuilder.Append(body.Length);
                stringBuilder.Append("\r\n\r\n");
                byte[] headerBytes = Encoding.ASCII.GetBytes(stringBuilder.ToString());
                requestData = new byte[headerBytes.Length + body.Length];
                System.Array.Copy(headerBytes, 0, requestData, 0, headerBytes.Length);
                System.Array.Copy(body, 0, requestData, headerBytes.Length, body.Length);
            }

            LogRaw(requestData);
        }

        /// <summary>
        /// Runs once per failure: it logs the raw response received so far, if any, and then the
        /// error message.
        /// </summary>
        private void LogFailureOnce()
        {
            if (error != null && !errorLogged)
            {
                errorLogged = true;
                if (responseData != null)
                {
                    LogRaw(responseData);
                }

                Global.LogCategoryMessage(LogCat.NETWORK, "MagicWww request failed, error = " + error, null);
            }
        }

        /// <summary>
        /// Logs in 512-byte ASCII blocks, so 1200 bytes log as 512, 512 and 176. The do-while logs
        /// one empty block for an empty array.
        /// </summary>
        private static void LogRaw(byte[] data)
        {
            int offset = 0;
            int blockSize = 512;
            do
            {
                var block = new byte[(blockSize >= data.Length - offset) ? (data.Length - offset) : blockSize];
                System.Array.Copy(data, offset, block, 0, block.Length);
                Global.LogCategory(LogCat.NETWORK_RAW, Encoding.ASCII.GetString(block));
                offset += blockSize;
            }
            while (offset < data.Length);
        }

        /// <summary>
        /// When the socket ends up not connected, the next address is tried, and the request fails
        /// only when none remain. An exception from EndConnect fails at once, without trying the
        /// rest.
        /// </summary>
        private void OnConnect(System.IAsyncResult result)
        {
            try
            {
                socket.EndConnect(result);
                if (socket.Connected)
                {
                    socket.BeginSend(requestData, 0, requestData.Length, SocketFlags.None, OnSend, null);
                }
                else if (addresses.Count == 0)
                {
                    Fail("Unable to connect to host", -1);
                }
                else
                {
                    ConnectNext();
                }
            }
            catch (System.Exception ex)
            {
                Fail("Unable to connect to host, " + ex.GetType().Name + ": " + ex.Message, -1);
            }
        }

        /// <summary>
        /// A zero-byte read means the server closed the connection before the response was
        /// complete, since receiving stops once finished is set.
        /// </summary>
        private void OnReceive(System.IAsyncResult result)
        {
            try
            {
                int received = socket.EndReceive(result);
                if (received > 0)
                {
                    byte[] combined;
                    if (responseData == null)
                    {
                        combined = new byte[received];
                    }
                    else
                    {
                        combined = new byte[responseData.Length + received];
                        System.Array.Copy(responseData, 0, combined, 0, responseData.Length);
                    }

                    // The new bytes go at the end of the regrown array, after the ones already
                    // stored.
                    System.Array.Copy(receiveBuffer, 0, combined, combined.Length - received, received);
                    responseData = combined;
                    if (headers == null)
                    {
                        // Headers stay null while the block is incomplete, so the next receive
                        // tries again. A malformed or non-200 header sets error and stops
                        // receiving.
                        ProcessHeaders();
                        if (error != null)
                        {
                            return;
                        }
                    }

                    if (headers != null)
                    {
                        ProcessBody();
                    }

                    // ProcessBody sets finished when the body is complete or on failure; otherwise
                    // reading continues.
                    if (!finished)
                    {
                        socket.BeginReceive(receiveBuffer, 0, receiveBuffer.Length, SocketFlags.None, OnReceive, null);
                    }
                }
                else if (error == null)
                {
                    Fail("not all data received", -1);
                }
            }
            catch (System.Exception ex)
            {
                Fail("Unable to receive from host, " + ex.GetType().Name + ": " + ex.Message, -1);
            }
        }

        /// <summary>
        /// Requires the whole request to go out in one send; a partial send fails rather than
        /// sending the rest.
        /// </summary>
        private void OnSend(System.IAsyncResult result)
        {
            try
            {
                int sent = socket.EndSend(result);
                if (sent == requestData.Length)
                {
                    socket.BeginReceive(receiveBuffer, 0, receiveBuffer.Length, SocketFlags.None, OnReceive, null);
                }
                else
                {
                    Fail("Not all data sent to host " + sent + "/" + requestData.Length, -1);
                }
            }
            catch (System.Exception ex)
            {
                Fail("Unable to send to host, " + ex.GetType().Name + ": " + ex.Message, -1);
            }
        }

        /// <summary>
        /// Each line after the status line must split on ": " into exactly two parts, or the whole
        /// parse returns null, so a value containing ": " fails it. Later duplicates overwrite
        /// earlier ones. Keys keep their case under the default case-sensitive comparer, so
        /// ProcessBody finds only the exact spellings it looks up.
        /// </summary>
        private Dictionary<string, string> ParseHeaders(string header, int start)
        {
            string text = header.Substring(start);
            var dictionary = new Dictionary<string, string>();
            string[] lines = text.Split(new string[]
            {
                "\r\n"
            }, StringSplitOptions.None);
            foreach (var line in lines)
            {
                string[] parts = line.Split(new string[]
                {
                    ": "
                }, StringSplitOptions.None);
                if (parts == null || parts.Length != 2)
                {
                    return null;
                }

                dictionary[parts[0]] = parts[1];
            }

            return dictionary;
        }

        /// <summary>
        /// For a block starting HTTP/1.1 200 OK, the spaces are at 8 and 12, the status text is
        /// "200", and headersStart points just past the first CRLF after it. The header block
        /// excludes the final blank line, so a response with no header lines has no CRLF here and
        /// is rejected.
        /// </summary>
        private bool ParseStatusLine(string header, out int status, out int headersStart)
        {
            status = -1;
            headersStart = -1;
            if (!header.StartsWith("HTTP/"))
            {
                return false;
            }

            int firstSpace = header.IndexOf(' ');
            if (firstSpace < 0)
            {
                return false;
            }

            int secondSpace = header.IndexOf(' ', firstSpace + 1);
            if (secondSpace < 0)
            {
                return false;
            }

            status = Global.ParseIntOrDefault(header.Substring(firstSpace + 1, secondSpace - firstSpace - 1), -1, 10);
            if (status < 0)
            {
                return false;
            }

            headersStart = header.IndexOf("\r\n", secondSpace + 1);
            if (headersStart < 0)
            {
                return false;
            }

            headersStart += 2;
            return true;
        }

        /// <summary>
        /// Also sets finished, so pollers stop waiting. ErrorStatus is -1 except when a non-200
        /// status caused the failure.
        /// </summary>
        private void Fail(string message, int status)
        {
            error = message;
            errorStatus = status;
            finished = true;
        }

        private string GetAsciiString(byte[] data, int offset, int count)
        {
            var bytes = new byte[count];
            System.Array.Copy(data, offset, bytes, 0, count);
            return Encoding.ASCII.GetString(bytes);
        }

        /// <summary>
        /// Chunked framing is chosen only when Transfer-Encoding is exactly "chunked"; otherwise
        /// Content-Length is required. With bodyOffset 104 and Content-Length 50, the body is
        /// complete once 154 bytes are buffered. The socket is then closed, and everything after
        /// bodyOffset becomes ResponseBody.
        /// </summary>
        private void ProcessBody()
        {
            bool chunked = false;
            string transferEncoding;
            if (headers.TryGetValue("Transfer-Encoding", out transferEncoding) && transferEncoding.Equals("chunked"))
            {
                chunked = true;
            }

            if (chunked)
            {
                ProcessChunkedBody();
                return;
            }

            string contentLengthText;
            if (!headers.TryGetValue("Content-Length", out contentLengthText))
            {
                Fail("missing http header Content-Length", -1);
                return;
            }

            int contentLength = Global.ParseIntOrDefault(contentLengthText, -1, 10);
            if (contentLength < 0)
            {
                Fail("invalid Content-Length", -1);
                return;
            }

            if (responseData.Length >= contentLength + bodyOffset)
            {
                socket.Close();
                responseBody = new byte[responseData.Length - bodyOffset];
                System.Array.Copy(responseData, bodyOffset, responseBody, 0, responseBody.Length);
                finished = true;
            }
        }

        /// <summary>
        /// Each chunk is a hex size line, CRLF, the data and another CRLF, so the next size line
        /// starts at lineEnd + 2 + size + 2; "1a" means 26 bytes. A size line or chunk not yet
        /// fully received returns to wait for more data, and so does a size that does not parse. A
        /// zero size ends the body, and any trailer after it is not read.
        /// </summary>
        private void ProcessChunkedBody()
        {
            if (chunks == null)
            {
                chunks = new List<byte[]>();
                chunkOffset = bodyOffset;
            }

            while (true)
            {
                int lineEnd = IndexOf("\r\n", responseData, chunkOffset);
                if (lineEnd < 0)
                {
                    return;
                }

                string sizeText = GetAsciiString(responseData, chunkOffset, lineEnd - chunkOffset);
                int chunkSize = Global.ParseIntOrDefault(sizeText, -1, 16);
                if (chunkSize == 0)
                {
                    break;
                }

                if (chunkSize < 0)
                {
                    return;
                }

                // Requires the data plus its trailing CRLF to be present before the chunk is
                // consumed.
                if (lineEnd + 4 + chunkSize > responseData.Length)
                {
                    return;
                }

                var chunk = new byte[chunkSize];
                System.Array.Copy(responseData, lineEnd + 2, chunk, 0, chunkSize);
                chunks.Add(chunk);
                chunkOffset = lineEnd + chunkSize + 4;
            }

            // Joins the chunks, in order, into one array.
            socket.Close();
            int totalLength = 0;
            foreach (var part in chunks)
            {
                totalLength += part.Length;
            }

            responseBody = new byte[totalLength];
            int position = 0;
            foreach (var part in chunks)
            {
                System.Array.Copy(part, 0, responseBody, position, part.Length);
                position += part.Length;
            }

            chunks = null;
            finished = true;
        }

        /// <summary>
        /// Only status 200 is accepted; any other status fails with that code in ErrorStatus.
        /// </summary>
        private void ProcessHeaders()
        {
            string header = ReadHeaderBlock();
            if (header == null)
            {
                return;
            }

            int status;
            int headersStart;
            if (!ParseStatusLine(header, out status, out headersStart))
            {
                Fail("server response is no valid HTTP", -1);
                return;
            }

            if (status != 200)
            {
                Fail("http request failed " + status, status);
                return;
            }

            headers = ParseHeaders(header, headersStart);
            if (headers == null)
            {
                Fail("http request failed, could not parse attributes", -1);
            }
        }
    }
}
