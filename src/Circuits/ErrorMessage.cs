/*
 * Message that carries a ClientCommand error code together with its text, both set once by the
 * constructor.
 */
using Client.Network;

namespace Circuits
{
  public class ErrorMessage : MessageBase
  {
    public ClientCommand.ErrorCodes ErrorCode;
    public string ErrorText;

    public ErrorMessage(ClientCommand.ErrorCodes errorCode, string errorText)
    {
      this.ErrorCode = errorCode;
      this.ErrorText = errorText;
    }
  }
}
