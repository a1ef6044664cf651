/*
 * Abstract base for connection protocol handlers. The constructor stores the owning connection,
 * name and index, starts the handler active and IDLE, and registers it with the ProtocolManager
 * obtained from ServiceLocator. Subclasses supply the connect, send, reset and update behaviour.
 * The state queries here read GetState, which subclasses may override, except HasRetryableState,
 * which reads the stored field. SendError wraps one command in a RequestBatch and passes it to the
 * abstract batch Send.
 */
using System;
using Client.Network;
using LightmapTransfer;

namespace Circuits
{
  public abstract class ProtocolHandler
  {
    public string Title;
    public string Subtitle;
    protected IConnection owner;
    protected bool active;
    protected ProtocolState currentState;
    private string name;
    private int index;

    protected ProtocolHandler(IConnection owner, string name, int index)
    {
      this.Name = name;
      this.Index = index;
      this.owner = owner;
      this.active = true;
      this.currentState = ProtocolState.IDLE;
      // Registration runs inside the base constructor, so the manager sees the object before any
      // subclass constructor body has run.
      ServiceLocator.Get<ProtocolManager>().Register(this);
    }

    public abstract void Connect();

    public abstract void Disconnect();

    public abstract void Send(byte[] data);

    public abstract void SetActive(bool value);

    public abstract void Reset();

    public abstract void Send(RequestBatch batch);

    public abstract void Update();

    public string Name
    {
      get { return this.name; }
      private set { this.name = value; }
    }

    public int Index
    {
      get { return this.index; }
      private set { this.index = value; }
    }

    public bool HasRetryableState() {
      return this.currentState == ProtocolState.RETRYABLE;
    }

    public String Decode(string text) {
      // Reverses Encode. \92 is turned back into a backslash last, so the other escapes are
      // matched before it.
      return text.Replace("\\61", "=").Replace("\\38", "&").Replace("\\10", "\n").Replace("\\59", ";").Replace("\\92", "\\");
    }

    public String Encode(string text) {
      // The backslash is escaped first so the backslashes added by the later replacements are not
      // escaped again. For example, a=b becomes a\61b, and Decode turns it back.
      return text.Replace("\\", "\\92").Replace("=", "\\61").Replace("&", "\\38").Replace("\n", "\\10").Replace(";", "\\59");
    }

    public IConnection GetOwner() {
      return this.owner;
    }

    public virtual ProtocolState GetState() {
      return this.currentState;
    }

    public bool IsConnected() {
      return this.GetState() == ProtocolState.CONNECTED;
    }

    public bool IsConnecting() {
      return this.GetState() == ProtocolState.CONNECTING;
    }

    public bool IsRetrying() {
      return this.GetState() == ProtocolState.RETRYABLE;
    }

    public void SendError(ClientCommand command) {
      RequestBatch batch = new RequestBatch();
      batch.Add(command);
      this.Send(batch);
    }
  }
}
