/*
 * Plays a numbered run of textures as an animated image. The constructor splits the source path
 * into folder, base name, trailing number and extension. It treats the number as the last frame
 * index and loads every frame from zero up to it with the same zero padding. Each draw picks a
 * frame from the elapsed time and FrameRate and hands it to SetTexture before the base draws.
 * SetFrame freezes on one frame, and Start resumes looping from frame zero.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using App.Globals;
using LightmapTransfer;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	public class ImageSequence : Image
	{
		/// <summary>
		/// Frames per second; the frameRate attribute overrides the default of 20.
		/// </summary>
		public float FrameRate = 20;
		/// <summary>
		/// A negative value makes the next looping draw record the current time as the start.
		/// </summary>
		private float _playAnimationStartTime = -1;
		private Texture2D[] _sequence;
		private bool _sequenceLoopForever;
		
		private ImageSequence(ServiceLocator application, XmlNode data) : base(application, data)
		{
			GuiReader.TryGetFloat(data, "frameRate", out this.FrameRate, this.FrameRate);
			//
			// read all textures
			//
			string texturePath = this.source;
			string texturePrefix = string.Empty;
			texturePath.Replace('\\', '/');
			int posLastSlash = texturePath.LastIndexOf('/');
			// For example, "ui/anim/frame_12.png" gives prefix "ui/anim/", name "frame_12",
			// extension ".png", base "frame_" and number "12". That loads 13 frames, frame_00.png
			// to frame_12.png.
			if (posLastSlash >= 0 && posLastSlash < texturePath.Length - 1)
			{
				texturePrefix = texturePath.Substring(0, posLastSlash + 1);
				texturePath = texturePath.Substring(posLastSlash + 1);
			}
			int posLastCharDot = texturePath.LastIndexOf('.');
			if (posLastCharDot < 0 || posLastCharDot >= texturePath.Length - 1)
			{
				Global.LogErrorMessage("ImageSequence: name parsing error: " + this.source, null);
				// On a parse error only the source texture set by the base constructor is shown,
				// because looping stays off.
				return;
			}
			string extension = texturePath.Substring(posLastCharDot);
			texturePath = texturePath.Substring(0, posLastCharDot);
			// extract frame number
			string numberRegex = "[0-9]+$";
			Regex regex = new Regex(numberRegex);
			Match matchResult = regex.Match(texturePath);
			if (!matchResult.Success)
			{
				Global.LogErrorMessage("ImageSequence: no sequence number found: " + this.source, null);
				return;
			}
			string number = matchResult.Value;
			texturePath = texturePath.Substring(0, texturePath.Length - number.Length);
			// number of textures
			int frameCount = int.Parse(number) + 1;
			// fill data
			int zerosLength = number.Length;
			string extended_textYPath = string.Empty;
			for (int i = 0; i < zerosLength; i++)
			{
				// The zeros become a custom numeric format, so frame 3 with a two-digit number
				// prints as "03".
				extended_textYPath += "0";
			}
			this._sequence = new Texture2D[frameCount];
			Dictionary<string, string> temp = new Dictionary<string, string>();
			for (int k=0; k < frameCount; k++)
			{
				string extended_number = k.ToString(extended_textYPath);
				string path = texturePrefix + texturePath + extended_number + extension;
				this._sequence[k] = GuiHelper.CreateImage(this.GetState(), path, temp, true);
			}
			this._sequenceLoopForever = true;
		}

		public override void DrawDebugOutline()
		{
			if (this._sequenceLoopForever)
			{
				float time = Time.time;
				if (this._playAnimationStartTime < 0)
				{
					this._playAnimationStartTime = time;
				}
				time -= this._playAnimationStartTime;
				time *= this.FrameRate;
				// For example, at 20 frames per second, 1.0 s after the start gives 20, and with
				// 13 frames 20 % 13 shows frame 7.
				int texturePosition = (int)time % this._sequence.Length;
				this.SetTexture(this._sequence[texturePosition]);
			}
			base.DrawDebugOutline();
		}
		
		public void SetFrame(int number)
		{
			_sequenceLoopForever = false;
			// Turning looping off keeps DrawDebugOutline from overwriting the chosen frame.
			this.SetTexture(this._sequence[number]);
		}
		
		public void Start()
		{
			_playAnimationStartTime = -1;
			_sequenceLoopForever = true;
		}
		
		public new static Control CreateImage(ServiceLocator application, XmlNode data)
		{
			if (data != null && data.Name == "mx:Image")
			{
				bool value;
				GuiReader.TryGetBool(data, "isSequence", out value, false);
				if (value)
				{
					return new ImageSequence(application, data);
				}
			}
			return null;
		}
	}
}
