/*
 * Holds the request and response data shared by every server command. A subclass passes its owner
 * and command name to the constructor, queues request parameters with AddParameter, and implements
 * ProcessResponse to read its results. Request parameters and response entries are kept in two
 * separate pairs of parallel name/value lists, which stay the same length because both lists of a
 * pair are added to together. Responses can be read by position with GetResponseValue, which skips
 * the first two stored entries, or by name with TryGetResponse, which searches all entries. The
 * error code starts at ERROR_OK and changes only through SetErrorCode; HasError and RequestBatch
 * read it to decide whether a command failed.
 */
using App.Globals;
using LightmapTransfer;

namespace Client.Network
{

/// <summary>
/// Base class for all commands sent to the server
/// </summary>
public abstract class ClientCommand
{
    /// <summary>
    /// Values are explicit and not contiguous (56 jumps to 80, 84 to 151, and so on), so a number
    /// cast to this type may have no named member. RequestBatch counts any code above zero, that is
    /// anything but ERROR_OK, as a failed command.
    /// </summary>
    public enum ErrorCodes
    {
        ERROR_OK                                                = 0,
        ERROR_NOTAUTHORIZED                                     = 1,
        ERROR_NEWSESSIONID   	                                = 2,
        ERROR_INVALIDVERSION                                    = 3,
        ERROR_AUTHORIZEFAILED                                   = 4,
        ERROR_WRONGPASSWORD  	                                = 5,
        ERROR_ILLEGALTIMESTAMP                                  = 6,
        ERROR_WRONGARGUMENTS 	                                = 7,
        ERROR_INTERNALERROR  	                                = 8,
        ERROR_EXTERNALERROR  	                                = 9,
        ERROR_MULTIPLEACCESS 	                                = 10,
        ERROR_SEASONOVER     	                                = 11,
        ERROR_INVALIDEDITION 	                                = 12,
        ERROR_INVALIDCREDIT  	                                = 13,
        ERROR_NOTOURNAMENT   	                                = 14,
        ERROR_WRONGCOMMAND   	                                = 15,
        ERROR_WRONGPACKETHASH                                   = 16,
        ERROR_REG_NICK		                                  	= 17,
        ERROR_REG_PASSWORD	                                  	= 18,
        ERROR_REG_EMAIL		                                  	= 19,
        ERROR_REG_FIRSTNAME	                                  	= 20,
        ERROR_REG_LASTNAME	                                  	= 21,
        ERROR_REG_BIRTHDAY	                                  	= 22,
        ERROR_REG_COUNTRY	                                  	= 23,
        ERROR_REG_STREET	                                    = 24,
        ERROR_REG_STREETNO	                                  	= 25,
        ERROR_REG_PLACE		                                  	= 26,
        ERROR_REG_ZIP		                                      = 27,
        ERROR_REG_SECQUESTION                                   = 28,
        ERROR_REG_SECANSWER	                                  	= 29,
        ERROR_REG_PHONE		                                  	= 30,
        ERROR_TRACKNOTPAID                                      = 31,
        ERROR_TOURNAMENTOVER                                    = 32,
        ERROR_TOURNAMENTNOTSTARTED                              = 33,
        ERROR_NOTQUALIFIED                                      = 34,
        ERROR_REG_NICKNAMEEXISTS                                = 35,
        ERROR_REG_EMAILINUSE                                    = 36,
        ERROR_EXTERNALERRORMESSAGE                              = 37,
        ERROR_INVALIDLANGUAGE                                   = 38,
        ERROR_LANGUAGENOTSUPPORTED                              = 39,
        ERROR_PATTERN_TOO_SHORT                                 = 40,
        ERROR_CUSTOMTRACK_CHANGED                               = 41,
        ERROR_INVALID_VALIDATION_CLIENT                         = 42,
        ERROR_PRIVATETOURNAMENT_NOTSTARTED                      = 43,
        ERROR_PRIVATETOURNAMENT_OVER                            = 44,
        ERROR_PRIVATETOURNAMENT_ILLEGAL                         = 45,
        ERROR_QUALIFIER_NOTFOUND                                = 46,
        ERROR_NICK_TAKEN                                        = 47,
        ERROR_NICK_SSO                                          = 48,
        ERROR_PRIVATETOURNAMENT_DELETED                         = 49,
        ERROR_DB                                                = 50,
        ERROR_REQUESTLINEFORMAT                                 = 51,
        ERROR_UNKNOWNCOMMAND                                    = 52,
        ERROR_NOTLOGGEDIN                                       = 53,
        ERROR_PLAYERNOTFOUND                                    = 54,
        ERROR_INVALID_STATE                                     = 55,
        ERROR_LOGIN_DEVELOPERMODE                               = 56,
        ERROR_NO_GROUP                                          = 80,
        ERROR_QUALIFIER_NOTSTARTED                              = 81,
        ERROR_START_TIME_OVER                                   = 82,
        ERROR_GROUP_EXISTS                                      = 83,
        ERROR_INVALID_GROUP_ACTION                              = 84,
        ERROR_M_INVALIDEDITION                                  = 151,
        ERROR_M_INVALIDLANGUAGE                                 = 152,
        ERROR_M_LANGUAGENOTSUPPORTED                            = 153,
        ERROR_M_NICK_TAKEN                                      = 154,
        ERROR_M_REG_NICKNAMEEXISTS                              = 300,
        ERROR_M_REG_NICK                                        = 301,
        ERROR_M_REG_PASSWORD                                    = 302,
        ERROR_M_REG_EMAIL                                       = 303,
        ERROR_M_REG_FIRSTNAME                                   = 304,
        ERROR_M_REG_LASTNAME                                    = 305,
        ERROR_M_REG_BIRTHDAY                                    = 306,
        ERROR_M_REG_COUNTRY                                     = 307,
        ERROR_M_REG_FAILED                                      = 308,
        ERROR_M_REG_ZIPCODE                                     = 309,
        ERROR_DUEL_NOT_AVAILABLE                                = 900,
        ERROR_DUEL_MAX_CHALLENGES                               = 901,
        ERROR_DUEL_MULTIPLE_ACCEPT                              = 902,
        ERROR_GET_MULTI_GHOST                                   = 1700,
    };

    /// <summary>
    /// Receiver of the result. RequestBatch.DispatchEvents calls OnCommandResult on it while it is
    /// active. When this is null, the command's result is never dispatched.
    /// </summary>
    public ServiceLocator owner;

    string _Command;
    /// <summary>
    /// Request parameter names, paired by index with attribValue. AddParameter always appends to
    /// both lists together, so index i in one list always matches index i in the other.
    /// </summary>
    private System.Collections.Generic.List<string> _attribName = new System.Collections.Generic.List<string>();

    private System.Collections.Generic.List<string> attribValue = new System.Collections.Generic.List<string>();

    /// <summary>
    /// Response names and values, paired by index. AddResponse fills them, and GetResponseValue,
    /// GetResponseCount and TryGetResponse read them.
    /// </summary>
    private System.Collections.Generic.List<string> _parameterName = new System.Collections.Generic.List<string>();

    private System.Collections.Generic.List<string> _parameterValue = new System.Collections.Generic.List<string>();

    ClientCommand.ErrorCodes _ErrorCode;
    string _ErrorMessage;

    /// <summary>
    /// Constructor, is called before classes instantiated from this base class are constructed.
    /// </summary>
    /// <param name="callback">The owner notified when the batch is dispatched</param>
    /// <param name="command_a">The name of the command</param>
    protected ClientCommand(ServiceLocator callback, string command_a)
    {
        // A new command reports no error until SetErrorCode is called, so HasError is false before
        // any response has been stored.
        _ErrorCode = ClientCommand.ErrorCodes.ERROR_OK;
        owner = callback;
        _Command = command_a;
    }

    /// <summary>
    /// Processes the response from the server and sets the command's members.
    /// Implemented by each command.
    /// </summary>
    public abstract bool ProcessResponse();

    /// <summary>
    /// Gets the command, i.e. "login".
    /// </summary>
    /// <value>The command.</value>
    public string GetCommandName()
    {
        return _Command;
    }

    /// <summary>
    /// Returns the live request-name list, not a copy, so changes made by the caller alter what the
    /// command holds. It pairs by index with GetParameterValues.
    /// </summary>
    public System.Collections.Generic.List<string> GetParameterNames()
    {
        return _attribName;
    }

    public System.Collections.Generic.List<string> GetParameterValues()
    {
        return attribValue;
    }

    /// <summary>
    /// Adds a parameter to the command. If passed value is null, the parameter is skipped.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="value">Value.</param>
    public void AddParameter(string name, string value)
    {
        // A null name goes to Global.Fail and the pair is dropped. A null value is dropped
        // silently, so optional string arguments can be passed straight in.
        if (name == null)
        {
            Global.Fail("ClientCommand.AddParameter: name == null");
            return;
        }
        else if (value == null)
        {
            return;
        }

        this._attribName.Add(name);
        this.attribValue.Add(value);
    }

    /// <summary>
    /// Adds a parameter to the command.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="value">Value.</param>
    public void AddParameter(string name, int value)
    {
        if (name == null)
        {
            Global.Fail("ClientCommand.AddParameter: name == null");
            return;
        }

        this._attribName.Add(name);
        this.attribValue.Add(value.ToString());
    }

    /// <summary>
    /// Adds a parameter to the command.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="value">Value.</param>
    public void AddParameter(string name, long value)
    {
        if (name == null)
        {
            Global.Fail("ClientCommand.AddParameter: name == null");
            return;
        }

        this._attribName.Add(name);
        this.attribValue.Add(value.ToString());
    }

    /// <summary>
    /// Adds a parameter to the command.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="value">Value.</param>
    public void AddParameter(string name, bool value)
    {
        if (name == null)
        {
            Global.Fail("ClientCommand.AddParameter: name == null");
            return;
        }

        this._attribName.Add(name);
        // Booleans are sent as "1" or "0"; for example, AddParameter("developer", true) stores
        // "1".
        this.attribValue.Add(value == false ? "0" : "1");
    }


    /// <summary>
    /// Adds a parameter to the command. If passed value is null, the parameter is skipped.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="value">Value.</param>
    public void AddParameter(string name, bool? value)
    {
        // A null nullable adds nothing. Otherwise the non-nullable overload does the name check
        // and the conversion.
        if (value.HasValue)
        {
            this.AddParameter(name, value.Value);
        }
    }

    /// <summary>
    /// Adds a parameter to the command. If passed value is null, the parameter is skipped.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="value">Value.</param>
    public void AddParameter(string name, long? value)
    {
        if (value.HasValue)
        {
            this.AddParameter(name, value.Value);
        }
    }

    /// <summary>
    /// Adds a parameter to the command. If passed value is null, the parameter is skipped.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="value">Value.</param>
    public void AddParameter(string name, int? value)
    {
        if (value.HasValue)
        {
            this.AddParameter(name, value.Value);
        }
    }

    /// <summary>
    /// Gets the error code.
    /// </summary>
    /// <returns>The error code.</returns>
    public ClientCommand.ErrorCodes GetErrorCode()
    {
        return _ErrorCode;
    }

    /// <summary>
    /// Error returned from server.
    /// </summary>
    public string GetErrorMessage()
    {
        return _ErrorMessage;
    }

    /// <summary>
    /// Gets a response value by its index.
    /// </summary>
    public bool GetResponseValue(int indexOfParameterValue_a, out string value)
    {
        // Positional reads are offset by two, so index 0 reads the third stored response value. An
        // index outside the list makes the List indexer throw ArgumentOutOfRangeException instead
        // of returning false.
        value = this._parameterValue[indexOfParameterValue_a + 2]; // the first two values are skipped
        return true;
    }

    public bool GetResponseValue(int indexOfParameterValue_a, out int value)
    {
        // Returns false and sets value to 0 when the entry is not a valid Int32, such as "abc" or
        // "99999999999".
        return System.Int32.TryParse(this._parameterValue[indexOfParameterValue_a + 2], out value);

    }

    public int GetResponseCount()
    {
        // Counts only the entries GetResponseValue can reach. With 6 stored responses this returns
        // 4, and the valid indices are 0 to 3.
        return (this._parameterName.Count - 2);
    }

    public bool TryGetResponse(string name_a, out string value)
    {
        // The name lookup covers every stored entry, including the two that positional reads skip.
        // When a name repeats, the first match wins.
        int index = this._parameterName.IndexOf(name_a);
        if (index > -1)
        {
            value = this._parameterValue[index];
            return true;
        }

        // A missing name yields an empty string, never null.
        value = string.Empty;
        return false;
    }


    public bool TryGetResponse(string name_a, out int value)
    {
        string str;
        bool result = this.TryGetResponse(name_a, out str);
        if (result)
        {
            // Int32.TryParse sets value to 0 when parsing fails, so a missing entry and an
            // unparseable entry both leave 0.
            result = System.Int32.TryParse(str, out value);
            return result;
        }

        value = 0;
        return false;
    }

    public bool TryGetResponse(string name_a, out long value)
    {
        string str;
        bool result = this.TryGetResponse(name_a, out str);
        if (result)
        {
            result = System.Int64.TryParse(str, out value);
            return result;
        }

        value = 0;
        return false;
    }

    public System.Collections.Generic.List<string> CreateEmptyList()
    {
        System.Collections.Generic.List<string> tArray = new System.Collections.Generic.List<string>();
        return tArray;
    }

    public bool HasError()
    {
        // Any code other than ERROR_OK counts as an error.
        return !(_ErrorCode == ClientCommand.ErrorCodes.ERROR_OK);
    }

    public void SetErrorCode(ClientCommand.ErrorCodes iErrorCode)
    {
        _ErrorCode = iErrorCode;
    }

    public void SetErrorMessage(string iErrorMessage)
    {
        _ErrorMessage = iErrorMessage;
    }


    public void AddResponse(string key_a, string value_a)
    {
        // A null key or value is stored as an empty string. This keeps both response lists the
        // same length so their indices still line up.
        Global.Assert(key_a != null);

        this._parameterName.Add(key_a != null ? key_a : string.Empty);
        this._parameterValue.Add(value_a != null ? value_a : string.Empty);
    }

}

}
