/*
 * Shows each listed splash image full-screen over a black backdrop, fading it in and out, then
 * moves to the next state. OnEnter saves the GUI color, resets the timer and builds a 1x1 black
 * texture. OnUpdate advances the per-image timer and alpha, while OnGUI draws, loads the current
 * image on demand and calls Finish once every image has been shown or the left mouse button is
 * pressed. OnExit restores the saved GUI color.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Globals;
using Configuration;
using LightmapTransfer;
using UnityEngine;

namespace App.Registration
{
	public class SplashScreen : ServiceLocator
	{
		private const float FadeDuration = 0.7f;

		private const float HoldDuration = 1.6f;

		private Rect screenRect;

		private readonly List<string> splashFiles = new List<string>
		{
			"Splash01.png",
			"Splash02.png"
		};

		private Texture2D currentTexture;

		private Texture2D blackTexture;

		private int splashIndex;

		private Color savedGuiColor;

		private int screenHeight;

		private int screenWidth;

		private float elapsed;

		private float alpha;

		private float totalDuration;

		public SplashScreen()
		{
		}

		public override void OnExit()
		{
			GUI.color = savedGuiColor;
			base.OnExit();
		}

		public override void OnEnter()
		{
			base.OnEnter();
			savedGuiColor = GUI.color;
			ResetFade();
			blackTexture = new Texture2D(1, 1);
			blackTexture.SetPixels(new Color[1]
			{
				Color.black
			});
			blackTexture.filterMode = FilterMode.Point;
			blackTexture.Apply(updateMipmaps: false, makeNoLongerReadable: true);
		}

		public override void OnGUI()
		{
			base.OnGUI();
			UpdateScreenSize();
			screenRect = new Rect(0f, 0f, screenWidth, screenHeight);
			GUI.DrawTexture(screenRect, blackTexture, ScaleMode.ScaleAndCrop);
			// A texture loaded here is first drawn on the next GUI call, so this call shows only
			// the black backdrop.
			if (currentTexture == null && splashFiles.Count > splashIndex)
			{
				currentTexture = LoadSplashTexture(splashFiles[splashIndex]);
			}
			else
			{
				if (splashFiles.Count == splashIndex || currentTexture == null)
				{
					Finish();
					return;
				}
				GUI.color = Color.white * alpha;
				GUI.DrawTexture(screenRect, currentTexture, ScaleMode.ScaleAndCrop);
			}
			if (Input.GetMouseButtonDown(0))
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			// Moves to the next image only after the fade-out has reached zero; clearing
			// currentTexture makes OnGUI load the next file.
			if (elapsed > totalDuration && alpha <= 0f)
			{
				currentTexture = null;
				splashIndex++;
				ResetFade();
			}
			elapsed += Time.deltaTime;
			// With totalDuration 3, the image fades in over 0.7 s, holds until 2.3 s (0.7 + 1.6)
			// and fades out over the last 0.7 s; at elapsed 2.65, alpha is (3 - 2.65) / 0.7 = 0.5.
			if (elapsed < FadeDuration)
			{
				alpha = Math.Min(elapsed / FadeDuration, 1f);
			}
			else if (elapsed > 2.3f)
			{
				alpha = Math.Max((totalDuration - elapsed) / FadeDuration, 0f);
			}
			else
			{
				alpha = 1f;
			}
		}

		public static Texture2D LoadSplashTexture(string file)
		{
			// Outside the editor, the image is loaded from Resources by its name without the
			// extension.
			if (!Application.isEditor)
			{
				return Resources.Load(StripExtension(file)) as Texture2D;
			}
			string buildPackage = Global.SettingsDialog.BsSelectedPackage;
			XmlAppPackage packageTemplate = AppConfig.GetSection<XmlAppSectionPackages>().GetPackageTemplate(Global.BuildTarget, buildPackage);
			string target = "Assets/Resources/" + file;
			if (packageTemplate.Preprocessing != null && packageTemplate.Preprocessing.FileMappings != null)
			{
				// Takes the source of the first file mapping whose target is this Resources path
				// and whose platform list is absent or includes the current build target.
				string text = packageTemplate.Preprocessing.FileMappings.Where((XmlAppFileMapping mapping) => mapping.Target.Equals(target) && (mapping.Platforms == null || BuildTargetExtensions.ContainsTarget(mapping.Platforms, Global.BuildTarget))).Select((XmlAppFileMapping mapping) => mapping.Source).FirstOrDefault();
				if (text != null)
				{
					return AssetLoader.LoadAsset(text) as Texture2D;
				}
			}
			return null;
		}

		private void UpdateScreenSize()
		{
			int width = 0;
			int height = 0;
			// A zero size from DisplayInfo, or debug mode, falls back to the Unity Screen size.
			if (!Global.IsDebugEnabled())
			{
				width = DisplayInfo.GetScreenWidth();
				height = DisplayInfo.GetScreenHeight();
			}
			if (width == 0)
			{
				width = Screen.width;
			}
			if (height == 0)
			{
				height = Screen.height;
			}
			if (width != screenWidth || height != screenHeight)
			{
				screenWidth = width;
				screenHeight = height;
			}
		}

		private void Finish()
		{
			NextState();
			AssetStreaming.AssetBundleManager.ReleaseOwnerAssets(this);
		}

		private static string StripExtension(string file)
		{
			int num = file.LastIndexOf('.');
			// "Splash01.png" becomes "Splash01"; a name with no dot, or with its only dot at index
			// 0, is returned unchanged.
			return (num <= 0) ? file : file.Remove(num);
		}

		private void ResetFade()
		{
			elapsed = 0f;
			totalDuration = 3f;
			alpha = 0f;
		}
	}
}
