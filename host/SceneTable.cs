using System.Collections.Generic;
using AmbientAudio;
using App.Replay;
using AssetStreaming;
using UnityEngine;

namespace Host
{
	/// <summary>
	/// The scenes of the game as plain objects: no scene file and no art is shipped, so when a level loads, the engine
	/// stand-in calls Load with its name and it makes the bare GameObjects, with the game's own components, that the
	/// game's code looks up in that scene (by name or component).
	/// </summary>
	public static class SceneTable
	{
		/// <summary>
		/// Half the width of the clear slope on the tracks' crash maps: beyond it the skier crashes.
		/// </summary>
		public const float SlopeHalfWidth = 25f;

		/// <summary>
		/// The clips of the skier's animation (the clips by number are the skier's poses).
		/// </summary>
		private static readonly string[] SkierClips = { "bind_pose", "finish_loose", "finish_loose2", "finish_loose3", "finish_win", "finish_win2", "missed_flag_left", "missed_flag_right", "start", "start_prepare", "jump0", "jump1", "jump2" };

		/// <summary>
		/// Brings the objects of a level; a level that the game ships inside the application carries the precached
		/// suffix. A level not named here brings nothing.
		/// </summary>
		public static void Load(string level)
		{
			string scene = level.EndsWith(AssetBundleManager.PrecachedSuffix) ? level.Substring(0, level.Length - AssetBundleManager.PrecachedSuffix.Length) : level;
			switch (scene)
			{
				case "Init":
					Program.LoadInitScene();
					break;
				case "Menu":
					Menu();
					break;
				case "Hud":
					Hud();
					break;
				case "Skier":
					Skier();
					break;
				case "OptionsAvatar":
					OptionsAvatar();
					break;
				case "Kitzbuehel":
				case "Wengen":
				case "Bormio":
				case "Groeden":
				case "Schl":
				case "Bcr_sg":
				case "Stockholm":
				case "Muenchen":
					Track();
					break;
				case "Arcade":
					Arcade();
					break;
			}
		}

		/// <summary>
		/// The menu's scene: its root with the camera of the menu's ads and the listener that the menu switches on.
		/// </summary>
		private static void Menu()
		{
			GameObject menu = new GameObject("Menu");
			menu.AddComponent<AudioListener>();
			Part(menu, "CameraAds").gameObject.AddComponent<Camera>();
		}

		/// <summary>
		/// The HUD's elements (text over a texture) that the race HUD finds by name.
		/// </summary>
		private static readonly string[] HudElements = { "HudSpeed", "HudPlayer", "HudGhost", "HudOnlineTime", "HudReplay", "ButtonCamera" };

		/// <summary>
		/// The HUD's input node: each control scheme's touch areas (node, then its texture), and the replay's speed buttons
		/// and speed display (whose label SpeedText stands with its texture: the replay's controls show and fade them together).
		/// </summary>
		private static readonly string[][] HudInputs =
		{
			new[] { "InputPad", "InputPadBackground", "InputPadThumb" },
			new[] { "InputBrake", "Brake" },
			new[] { "InputThrottle", "Throttle" },
			new[] { "InputLeft", "Left" },
			new[] { "InputRight", "Right" },
			new[] { "Replay" },
			new[] { "ButtonSlower", "Slower" },
			new[] { "ButtonFaster", "Faster" },
			new[] { "ReplaySpeed", "Speed" },
		};

		/// <summary>
		/// The HUD's scene: its root with the HUD's elements, the input node with the touch controls and replay buttons,
		/// and its ad slot. The textures are blank placeholders of their size.
		/// </summary>
		private static void Hud()
		{
			GameObject hud = new GameObject("HudScene");
			foreach (string name in HudElements)
			{
				GameObject element = Part(hud, name).gameObject;
				element.AddComponent<GUIText>();
				element.AddComponent<GUITexture>().texture = new Texture2D(128, 32);
			}
			GameObject input = Part(hud, "Input").gameObject;
			foreach (string[] names in HudInputs)
			{
				GameObject node = Part(input, names[0]).gameObject;
				for (int i = 1; i < names.Length; i++)
				{
					Part(node, names[i]).gameObject.AddComponent<GUITexture>().texture = new Texture2D(64, 64);
				}
			}
			Part(input.transform.Find("ReplaySpeed").gameObject, "SpeedText").gameObject.AddComponent<GUIText>();
			AdSlotGui slot = Part(hud, "AdSlot").gameObject.AddComponent<AdSlotGui>();
			slot.SceneName = "Hud";
			slot.Id = 0;
			// Its campaign and texture (the ad that the finish screen's AdImage with adSlotGuiId 1 shows).
			slot.MxmlId = 1;
			slot.AdGroup = new AdGroup { Id = 1, Name = "Hud" };
			slot.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse")) { mainTexture = new Texture2D(256, 64) };
		}

		/// <summary>
		/// A track's scene: the track root with its camera (the camera components the race looks for on it), and the
		/// crash map posMap0, clear on the slope (|x| below SlopeHalfWidth, 750 m down) and marking everything beyond.
		/// </summary>
		private static void Track()
		{
			GameObject track = new GameObject("Track");
			GameObject camera = Part(track, "Camera").gameObject;
			camera.AddComponent<Camera>();
			camera.AddComponent<AudioListener>();
			camera.AddComponent<SmoothFollowGame>();
			camera.AddComponent<SmoothLookAtGame>();
			camera.AddComponent<ReplayCameraControl>();

			GameObject posMap = Part(track, "posMap0").gameObject;
			Mesh plane = new Mesh();
			plane.vertices = new Vector3[] { new Vector3(-30f, 0f, -50f), new Vector3(30f, 0f, -50f), new Vector3(-30f, 0f, 700f), new Vector3(30f, 0f, 700f) };
			plane.triangles = new int[] { 0, 2, 1, 1, 2, 3 };
			posMap.AddComponent<MeshFilter>().sharedMesh = plane;
			Texture2D bitmap = new Texture2D(60, 75);
			Color[] pixels = new Color[60 * 75];
			for (int y = 0; y < 75; y++)
			{
				for (int x = 0; x < 60; x++)
				{
					float worldX = 29.5f - x;
					pixels[y * 60 + x] = (Mathf.Abs(worldX) < SlopeHalfWidth) ? Color.white : new Color(0f, 0f, 0f, 0f);
				}
			}
			bitmap.SetPixels(pixels);
			FeatureMap map = posMap.AddComponent<FeatureMap>();
			map.Name = "CrashMap";
			map.Bitmap = bitmap;
			map.InitializeFromMesh();
		}

		/// <summary>
		/// The arcade mode's item templates (in the order of ArcadeMode.ItemKind), found by name under its symbols' root.
		/// </summary>
		private static readonly string[] ArcadeSymbols = { "star", "exclamation_mark", "ski_green", "ski_blue", "ski_red", "interrogation_mark" };

		/// <summary>
		/// The arcade mode's scene: the root of its symbols with the item templates, each with the renderer that the mode
		/// switches on and off.
		/// </summary>
		private static void Arcade()
		{
			GameObject symbols = new GameObject("MiniMode-Arcade-Symbols");
			foreach (string name in ArcadeSymbols)
			{
				Part(symbols, name).gameObject.AddComponent<MeshRenderer>();
			}
		}

		/// <summary>
		/// The skier's scene: the skier's base with its sound nodes, and the skier model
		/// with its rig, level-of-detail distances, animation clips, shadow blob caster and the snow emitters of its skis.
		/// </summary>
		private static void Skier()
		{
			GameObject root = new GameObject("SkierScene");
			GameObject skierBase = Part(root, "SkierModel_Base").gameObject;
			SkierBaseSetup baseSetup = skierBase.AddComponent<SkierBaseSetup>();
			baseSetup.CamTarget = Part(skierBase, "CamTarget");
			baseSetup.SoundBaseNode = Part(skierBase, "Sound");
			baseSetup.SkierMountPoint = Part(skierBase, "Mount");
			baseSetup.SoundLanding = Sound(skierBase, "Landing");
			baseSetup.SoundCrashing = Sound(skierBase, "Crashing");
			baseSetup.SoundFlagHit = Sound(skierBase, "FlagHit");
			baseSetup.SoundWindDesktop = Sound(skierBase, "Wind");
			baseSetup.SoundSki = Sound(skierBase, "Ski");
			baseSetup.SoundSkiDesktopHard = Sound(skierBase, "SkiHard");
			baseSetup.SoundSkiDesktopSoft = Sound(skierBase, "SkiSoft");

			GameObject model = Part(root, "SkierModel").gameObject;
			SkierSetup setup = model.AddComponent<SkierSetup>();
			setup.CamTargetRoot = Part(model, "CamTargetRoot");
			setup.SkierRig = Part(model, "Rig");
			setup.MeshesRoot = Part(setup.SkierRig.gameObject, "Meshes");
			setup.MeshesRoot.gameObject.AddComponent<LevelOfDetail>().Distances = new float[] { 20f, 60f, 150f };
			setup.LeftFoot = Part(setup.SkierRig.gameObject, "LeftFoot");
			setup.RightFoot = Part(setup.SkierRig.gameObject, "RightFoot");
			setup.SkierAnimationRoot = Part(model, "AnimationRoot");
			Animation animation = setup.SkierAnimationRoot.gameObject.AddComponent<Animation>();
			List<string> clips = new List<string>(SkierClips);
			for (int i = 10; i <= 156; i++)
			{
				clips.Add(i.ToString());
			}
			foreach (string clip in clips)
			{
				animation.AddClip(new AnimationClip(), clip);
			}
			setup.ShadowBlobMaterialSwitcher = Part(model, "ShadowBlob").gameObject;
			setup.ShadowBlobMaterialSwitcher.AddComponent<ShadowBlobCaster>();
			setup.ShadowBlobMaterial = new Material((Shader)null);
			setup.SkierSnowParticles = new ParticleEmitter[] { Part(model, "SnowParticles").gameObject.AddComponent<ParticleEmitter>() };
			setup.SkierLargeSnowParticles = new ParticleEmitter[] { Part(model, "LargeSnowParticles").gameObject.AddComponent<ParticleEmitter>() };

			// The suit: its material switcher (opaque, transparent, legacy, customizer) and the customizer of its colours
			// and colour-blend textures (one a dress of the edition), set up before they wake.
			GameObject suit = Part(setup.MeshesRoot.gameObject, "Suit").gameObject;
			suit.SetActive(false);
			suit.AddComponent<MaterialSwitcher>().Materials = new Material[] { new Material((Shader)null), new Material((Shader)null), new Material((Shader)null), new Material((Shader)null) };
			suit.AddComponent<DressCustomizerMobile>().ColorblendTextures = new List<Texture2D> { new Texture2D(64, 64), new Texture2D(64, 64) };
			suit.SetActive(true);
		}

		/// <summary>
		/// The avatar options' scene: its camera and the place the skier model is put on.
		/// </summary>
		private static void OptionsAvatar()
		{
			GameObject root = new GameObject("OptionsAvatar");
			Part(root, "OptionsAvatarCamera").gameObject.AddComponent<Camera>();
			Part(root, "SkierPosition");
		}

		private static Transform Sound(GameObject parent, string name)
		{
			Transform part = Part(parent, name);
			part.gameObject.AddComponent<ScriptSoundGroup>();
			return part;
		}

		private static Transform Part(GameObject parent, string name)
		{
			GameObject part = new GameObject(name);
			part.transform.parent = parent.transform;
			return part.transform;
		}
	}
}
