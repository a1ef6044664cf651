/*
 * Uploads the project's option files to a profile exchange server and shows its progress as an
 * on-screen label. Start moves the component under the root node and builds the archive with
 * BuildProfile. It then serializes the archive with protobuf, encrypts it and hands it to a
 * protocol as an UploadProfileCommand under a generated id. Connection messages arriving in
 * HandleEvent and the command's outcome in OnCommandResult both update the status string, which
 * DrawStatus draws each time it runs.
 */
using System;
using System.IO;
using LightmapTransfer;
using ProtoBuf;

namespace Client.Network
{
	public class ProfileUploader : ServiceLocator
	{
	    private string status;
	    private Circuits.GhostserverProtocol protocol;
	    private string uploadId;
	    public override void Start()
		{
			base.Start();

			if (this.GetParentNode() != global::Configuration.GameMessage.GetRootNode() )
			{
				this.GetParentNode().RemoveChild(this);
				global::Configuration.GameMessage.GetRootNode().AddChild(this);
			}

			// Without a configured server the upload is skipped, and the status says why.
			string k = global::LightmapTransfer.ServiceLocator.Get<global::App.Globals.AppRestarter>().ProfileExchangeServer;

			if (k == null)
			{
				this.status = "Overload MagicApplication.ProfileExchangeServer to enable this feature";
				return;
			}

			HttpConnection l = new HttpConnection(this);
	        this.protocol = new Circuits.GhostserverProtocol(l, k, 0);
	        this.protocol.SetActive(false);

			this.status = "Uploading Profile...";

			int m = System.DateTime.Now.Millisecond;
			// DateTime.Millisecond is 0-999, so the suffix is 0-998; user "dev" at 512 ms gets
			// "dev512". OnCommandResult reports ERROR_WRONGARGUMENTS as a possible clash with an
			// id already in use.
			this.uploadId = System.Environment.UserName + (m % 999);

	        MemoryStream p = new MemoryStream();
	        byte[] q = null;

			try
			{
		        Serializer.Serialize<LiveAssetArchive>(p, this.BuildProfile());

				// GetBuffer returns the whole internal buffer, which can be longer than the
				// written data, so exactly Length bytes are copied out.
				q = new byte[p.Length];
	            Array.Copy(p.GetBuffer(), q, p.Length);

	            this.protocol.SendError(new UploadProfileCommand(this, this.uploadId, global::AppControl.EncryptedFiles.Encrypt(q)));
        	}
			finally
			{
				if (p != null)
				{
					((IDisposable)p).Dispose();
				}
			}
		}

		public override void HandleEvent(object m, ref bool n)
		{
			base.HandleEvent (m, ref n);

			global::App.Globals.Global.Log(m);

			if (m is Circuits.BareMessage)
			{
				this.status = "Could not establish a connection to the server.";
			}
			else if (m is Circuits.FlagMessage)
			{
		        this.status = "Connection closed.";
			}
			else if (m is Circuits.EmptyMessage)
			{
				this.status = "Connection error.";
			}
		}

		public override void DrawStatus()
		{
			base.DrawStatus ();

			UnityEngine.GUI.Label(new UnityEngine.Rect(0, 0, 300, 50), this.status);
		}

		/// <summary>
		/// Only UploadProfileCommand results are handled. On success the id is logged and
		/// AssetLoader.StopPlaying is called. On failure the status carries the error code and
		/// message and is logged as an error.
		/// </summary>
		public override void OnCommandResult(object m)
		{
			base.OnCommandResult (m);

	        UploadProfileCommand n = m as UploadProfileCommand;

	        if (n != null)
	        {
	            if (n.HasError())
	            {
					if(n.GetErrorCode() == ClientCommand.ErrorCodes.ERROR_WRONGARGUMENTS)
					{
						this.status = "Upload failed, the randomized ID " + this.uploadId + " might be in use, try again.  Details: " + n.GetErrorCode() + " " + n.GetErrorMessage();
					}
					else
					{
						this.status = "Upload failed, Details: " + n.GetErrorCode() + " " + n.GetErrorMessage();
					}
					global::App.Globals.Global.LogErrorMessage(this.status);
	            }
	            else
	            {
	                global::App.Globals.Global.LogMessage("Upload finished, ID=" + this.uploadId);

	                global::LightmapTransfer.AssetLoader.StopPlaying();
	            }
	        }
		}

		/// <summary>
		/// Saves the settings dialog first so the files read below are current, then collects every
		/// "ProjectOptions" entry ending in ".protobuf.bytes". Names and Contents are filled in the
		/// same order, so index i of one belongs to index i of the other.
		/// </summary>
		public LiveAssetArchive BuildProfile()
		{
			global::Configuration.ProjectConfig.Save(global::App.Globals.Global.SettingsDialog);

			global::System.Collections.Generic.List<string> k = new global::System.Collections.Generic.List<global::System.String>();
			global::System.Collections.Generic.List<byte[]> l = new global::System.Collections.Generic.List<global::System.Byte[]>();

			foreach (string m in global::App.Globals.Global.GetDirectoryContent2("ProjectOptions", false))
			{
				if (!m.EndsWith(".protobuf.bytes")) continue;

				byte[] n = global::App.Globals.Global.ReadAllBytes(new global::System.IO.FileInfo(m));
				// For example, "ProjectOptions/a.protobuf.bytes" is stored as
				// "Assets/Resources/__CONFIG_PROJECT__/a.protobuf.bytes".
				string o = m.Replace("ProjectOptions/", "Assets/Resources/__CONFIG_PROJECT__/");

				k.Add(o);
				l.Add(n);
			}

			LiveAssetArchive p = new LiveAssetArchive();
			p.Names = k;
			p.Contents = l;

			return p;
		}
	}
}
