/*
 * Message that wraps one ServerCommand, handed in through its constructor.
 */
using Client.Network;

namespace Circuits
{
  public class PayloadMessage : MessageBase
  {
    public ServerCommand Payload;

    public PayloadMessage(ServerCommand payload)
    {
      this.Payload = payload;
    }
  }
}
