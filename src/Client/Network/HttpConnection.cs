/*
 * Sends one HTTP request at a time to the URL stored by Connect, either as a query string or as a
 * binary body, and lets the caller poll for progress. The caller sends with SendRequest or
 * SendBinary, calls Update regularly to handle errors, retries and the timeout, and calls
 * TryReceive until it returns the response bytes. _Request stays non-null from the send until the
 * response is taken, the request is cancelled or reset, or the timeout clears it, and no new send
 * is accepted in that time. The last query or payload is kept so Retry can resend it.
 */
using App.Globals;
using LightmapTransfer;

namespace Client.Network
{

public class HttpConnection : IConnection
{
    //--- Constants ---
    private const int kMaxRetries = 5;
    /// <summary>
    /// Seconds allowed after the most recent send or Connect before Update gives up.
    /// </summary>
    private const float kTimeout = 30f;

    //--- Members ---
    private int _RetryCount;
    /// <summary>
    /// The last query and payload are cleared when a response is received or on Cancel. Retry
    /// resends whichever one is still set, preferring the query.
    /// </summary>
    private byte[] _LastPayload;
    private string _LastQuery;
    /// <summary>
    /// Earliest ElapsedTime at which TryReceive may hand out data. Connect and each send set it to
    /// the current time plus the simulated network delay setting.
    /// </summary>
    private double _ReadyTime;
    /// <summary>
    /// Set once a request has been given up on, so the give-up message is logged only once. Update
    /// clears it when it sees a request without an error.
    /// </summary>
    private bool _HasFailed;
    private string _Url;
    private ServiceLocator _Owner;
    private bool _ReceiveErrorLogged;
    private ISession _Request;
    private bool _SendBusyLogged;
    private double _Deadline;

    //--- Constructor ---
    public HttpConnection(ServiceLocator owner)
    {
        _Request = null;
        _Owner = owner;
    }

    //--- Methods ---
    public ConnectionState State
    {
        // The state depends only on whether Connect has stored a URL.
        get { return _Url == null ? ConnectionState.DISCONNECTED : ConnectionState.CONNECTED; }
    }

    public ServiceLocator GetOwner()
    {
        return _Owner;
    }

    public void Connect(string url, int port, bool secure, object userData, object context)
    {
        _Url = url;
        _RetryCount = 0;
        _ReadyTime = Global.ElapsedTime + Global.SettingsDialog.GsSimulateNetworkDelay;
        _Deadline = Global.ElapsedTime + kTimeout;
    }

    public void Release()
    {
    }

    public void SendBinary(byte[] payload)
    {
        if (_Request != null)
        {
            // A send while busy is ignored. The error is logged once, and the flag is cleared by
            // the next accepted send.
            if (!_SendBusyLogged)
            {
                _SendBusyLogged = true;
                Global.LogErrorCategory(LogCat.NETWORK, "ConnectionHTTP.Send: last request has not finished", null);
            }
            return;
        }

        _SendBusyLogged = false;
        _RetryCount = 0;
        _LastPayload = payload;
        Global.LogCategoryMessage(LogCat.NETWORK, "sending (http binary) to " + _Url, null);
        _Request = ConnectionFactory.Create();
        _Request.Start(_Url, payload);
        // Each send restarts the simulated delay and the 30-second deadline, so a retry also gets
        // a fresh deadline.
        _ReadyTime = Global.ElapsedTime + Global.SettingsDialog.GsSimulateNetworkDelay;
        _Deadline = Global.ElapsedTime + kTimeout;
    }

    public void SendRequest(string query)
    {
        if (_Request != null)
        {
            Global.LogErrorCategory(LogCat.NETWORK, "ConnectionHTTP.Send: last request has not finished", null);
            return;
        }

        _RetryCount = 0;
        _LastQuery = query;
        // The query is appended after '?' exactly as given; no encoding is applied here.
        string url = _Url + "?" + query;
        Global.LogCategoryMessage(LogCat.NETWORK, "network request: " + _Url, null);
        _Request = ConnectionFactory.Create();
        _Request.Start(url);
        _ReadyTime = Global.ElapsedTime + Global.SettingsDialog.GsSimulateNetworkDelay;
        _Deadline = Global.ElapsedTime + kTimeout;
    }

    public bool Update()
    {
        if (_Request != null)
        {
            if (_Request.Error != null)
            {
                // Only errors with a negative ErrorStatus are retried, up to kMaxRetries times.
                // After five retries, the next error gives up, as does any other error. While the
                // request stays in error, each call returns false.
                if (_RetryCount < kMaxRetries && _Request.ErrorStatus < 0)
                {
                    if (_RetryCount == 0 && !_HasFailed)
                    {
                        Global.LogCategoryMessage(LogCat.NETWORK, string.Format("ConnectionHttp('{1}'): transmission error '{0}' occured, starting with retry", _Request.Error, _Url), null);
                    }

                    _RetryCount++;
                    this.Retry();
                }
                else
                {
                    if (!_HasFailed)
                    {
                        Global.LogErrorCategory(LogCat.NETWORK, string.Format("ConnectionHttp('{1}'): transmission error '{0}' occured, giving up", _Request.Error, _Url), null);
                        _HasFailed = true;
                    }
                    return false;
                }
            }
            else
            {
                _HasFailed = false;
            }

            // The deadline is checked even when the request has no error, and passing it drops the
            // request and returns false. For example, a request sent at 10.0 s with no response by
            // an Update at 40.5 s is abandoned.
            if (Global.ElapsedTime > _Deadline && !_HasFailed)
            {
                Global.LogErrorCategory(LogCat.NETWORK, "ConnectionHttp: a transmission timeout occured, giving up", null);
                _HasFailed = true;
                _Request = null;
                return false;
            }
        }

        return true;
    }

    public byte[] TryReceive()
    {
        // Nothing is returned before the simulated delay has passed, even if the request has
        // already finished.
        if (_ReadyTime > Global.ElapsedTime)
        {
            return null;
        }

        if (_Request != null)
        {
            // A request in error is left in place so Update can retry or abandon it. The error is
            // logged once until a response is received.
            if (_Request.Error != null)
            {
                if (!_ReceiveErrorLogged)
                {
                    _ReceiveErrorLogged = true;
                    Global.LogErrorCategory(LogCat.NETWORK, "ConnectionHTTP.Receive: " + _Request.Error, null);
                }
            }
            else if (_Request.Finished)
            {
                _ReceiveErrorLogged = false;
                byte[] data = _Request.ResponseBody;
                // Taking the response frees the connection for the next send. It also drops the
                // saved query and payload, so a later Retry has nothing to resend.
                _Request = null;
                _LastQuery = string.Empty;
                _LastPayload = null;
                return data;
            }
        }

        return null;
    }

    public void ResetRequest()
    {
        _Request = null;
        _RetryCount = 0;
    }

    public void Cancel()
    {
        Global.LogCategoryMessage(LogCat.NETWORK, "ConnectionHttp.Cancel()", null);
        _Request = null;
        _LastQuery = string.Empty;
        _LastPayload = null;
    }

    public bool IsIdle()
    {
        return _Request == null;
    }

    protected void Retry()
    {
        // SendRequest and SendBinary reset _RetryCount to 0 and refuse to send while _Request is
        // set. So the request is cleared first, and the retry count is restored afterwards.
        int retryCount = _RetryCount;
        _Request = null;
        if (!string.IsNullOrEmpty(_LastQuery))
        {
            this.SendRequest(_LastQuery);
        }
        else if (_LastPayload != null)
        {
            this.SendBinary(_LastPayload);
        }
        _RetryCount = retryCount;
    }
}

}
