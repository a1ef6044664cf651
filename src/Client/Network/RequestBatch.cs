/*
 * Holds the commands of one server batch in the order they were added. Once responses are in, it
 * reports which command failed first and delivers each result to its owner. Command errors take
 * priority over the batch-level Error set by SetError or SetErrorCode. A command counts as failed
 * when its error code is above zero, meaning not ERROR_OK. GetErrorCode, GetErrorMessage,
 * FindFirstErrorIndex and LastIsAuthorize all look at the first such command.
 */
using System.Collections.Generic;
using System.Linq;
using App.Globals;

/* Collects the commands to be sent to the server in one batch and gives
 * access to their responses and errors.
 */

namespace Client.Network
{
public class RequestBatch
{
	//--- Constants ---
	const Error		kDefaultError = Error.ERROR_NONE;

	
	//--- Nested Types ---
	public enum Error
	{
		ERROR_NONE,
		ERROR_CONNECTION,
		ERROR_COMMAND,
		ERROR_PROTOCOL,
		ERROR_STOPPED,
	};

	

	//--- Constructor ---
	public RequestBatch()
	{
		this._RequestsSent = new List<ClientCommand>();
	}

	
    //--- Methods ---
	public void Add(ClientCommand command)
	{
		this._RequestsSent.Add(command);
	}
	
	
	public void DispatchEvents()
	{
        // Results go out in the order the commands were added. Commands with no owner are skipped
        // without a log entry. Commands whose owner is not active are skipped and logged.
        foreach (ClientCommand command in this._RequestsSent)
		{
            if (command.owner != null)
			{
                if (command.owner.IsActive())
				{
                    command.owner.OnCommandResult(command);
				}
                else
                {
                    Global.LogCategoryMessage(LogCat.NETWORK, "BatchRequest.DispatchEventsAndCallbacks: skipping " + command.owner + ".OnMessage, state is not active", null);
                }
			}
		}
	}
	
	
	public ClientCommand FindByName(string command)
	{
		return this._RequestsSent.FirstOrDefault(r => r.GetCommandName() == command);
	}
	
	public ClientCommand GetAt(int index)
	{
		return this._RequestsSent[index];
	}
	
	public int GetCount()
	{
		return this._RequestsSent.Count;
	}
	
    
	public Error GetError()
	{
        // ERROR_COMMAND wins whenever any command failed. Otherwise the batch-level error set
        // earlier is returned.
        return this.FindFirstErrorIndex() > -1 ? Error.ERROR_COMMAND : this._Error;
	}
	
	public ClientCommand FindFirstFailed()
	{
		return this._RequestsSent.FirstOrDefault(r => r.GetErrorCode() > 0);
	}
	
    
    public ClientCommand.ErrorCodes GetErrorCode()
	{
        ClientCommand command = FindFirstFailed();
        if (command == null)
            return ClientCommand.ErrorCodes.ERROR_OK;

        return command.GetErrorCode();
	}

    public int FindFirstErrorIndex()
    {
        for (int i = 0; i < this._RequestsSent.Count; i++)
        {
            if (this._RequestsSent[i].GetErrorCode() > 0)
                return i;
        }

        return -1;
    }

	public string GetErrorMessage()
	{
        ClientCommand lCommand = FindFirstFailed();
        if (lCommand == null)
            return string.Empty;

        return lCommand.GetErrorMessage();
	}

    /// <summary>
    /// Compares by reference, so an equal but separate command object is not found.
    /// </summary>
    public int IndexOf(ClientCommand request)
    {
        for (int i = 0; i < this.GetCount(); i++)
        {
            if (this.GetAt(i) == request)
                return i;
        }

        return -1;
    }

    /// <summary>
    /// True only when the first failed command is an AuthorizeCommand. Later failures are not
    /// examined.
    /// </summary>
    public bool LastIsAuthorize()
    {
        int lIndex = this.FindFirstErrorIndex();
        if (lIndex > -1 && this._RequestsSent[lIndex] is AuthorizeCommand)
            return true;

        return false;
    }

    public void RemoveAuthorizeCommands()
    {
        // Walks backwards so that RemoveAt does not shift entries still to be visited. The loop
        // stops before index 0.
        for (int i = _RequestsSent.Count - 1; i > 0; i--)
        {
            if (this._RequestsSent[i] is AuthorizeCommand)
                _RequestsSent.RemoveAt(i);
        }
    }

	public void SetErrorCode(int error)
	{
		// The integer is cast without a range check. For example, 2 becomes ERROR_COMMAND, while
		// other numbers outside the named range produce an unnamed Error value.
		this._Error = (Error) error;
	}
	
	public void SetError(Error error)
	{
		this._Error = error;
	}
	
	/// <summary>
	/// Processes a received payload.
	/// </summary>
	/// <param name="buffer_a">Buffer_a.</param>
	public bool ProcessPayload(byte[] buffer_a)
	{
		return false;
	}




    //--- Members ---
    private Error				_Error = kDefaultError;
	private List<ClientCommand>	_RequestsSent;
    
}

}
