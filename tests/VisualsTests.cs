using System.Collections.Generic;
using System.IO;
using AmbientAudio;
using App.Controls;
using App.Replay;
using Geometry;
using LightmapTransfer;
using Magic.Game.Common.User;
using UnityEngine;
using Xunit;

/// <summary>
/// Cameras, sounds and dress of the race and avatar scenes. The skier is the race skier (SkierPhysicsController) built
/// as SkierPhysicsManager.AddSkier builds it, on a physics manager without a track, with the objects its scene would
/// hold made by the test.
/// </summary>
[Collection("Engine")]
public class VisualsTests
{
	private static ReplaySegment AddSegment (Transform root, Vector3 center, Vector3 size, Vector3 cameraPoint)
	{
		GameObject segmentObject = new GameObject ("segment");
		segmentObject.transform.parent = root;
		segmentObject.transform.position = center;
		segmentObject.transform.localScale = size;
		ReplaySegment segment = segmentObject.AddComponent<ReplaySegment> ();
		GameObject point = new GameObject ("camera point");
		point.transform.position = cameraPoint;
		segment.CameraPoint = point.transform;
		return segment;
	}

	[Fact]
	public void ReplayCameraTakesTheNextSegmentsCameraAtTheBoundary ()
	{
		GameObject line = new GameObject ("track spline");
		foreach (float z in new[] { 0f, 50f, 100f }) {
			GameObject point = new GameObject ("p");
			point.transform.position = new Vector3 (0f, 0f, z);
			point.transform.parent = line.transform;
		}
		SplineController spline = line.AddComponent<SplineController> ();

		GameObject segments = new GameObject ("segments");
		AddSegment (segments.transform, new Vector3 (0f, 0f, 25f), new Vector3 (20f, 20f, 50f), new Vector3 (10f, 5f, 25f));
		AddSegment (segments.transform, new Vector3 (0f, 0f, 75f), new Vector3 (20f, 20f, 50f), new Vector3 (-10f, 5f, 75f));

		GameObject skier = new GameObject ("skier");
		GameObject cameraObject = new GameObject ("replay camera");
		cameraObject.AddComponent<Camera> ();
		ReplayCameraControl replay = cameraObject.AddComponent<ReplayCameraControl> ();
		replay.TrackSpline = spline;
		replay.ReplaySegmentRoot = segments;
		replay.Target = skier.transform;
		replay.Start ();

		skier.transform.position = new Vector3 (0f, 0f, 48f);
		replay.LateUpdate ();
		Assert.Equal (new Vector3 (10f, 5f, 25f), cameraObject.transform.position);
		Vector3 look = cameraObject.transform.rotation * Vector3.forward;
		Assert.True (Vector3.Dot (look, (skier.transform.position - cameraObject.transform.position).normalized) > 0.999f);

		skier.transform.position = new Vector3 (0f, 0f, 52f);
		replay.LateUpdate ();
		Assert.Equal (new Vector3 (-10f, 5f, 75f), cameraObject.transform.position);
		look = cameraObject.transform.rotation * Vector3.forward;
		Assert.True (Vector3.Dot (look, (skier.transform.position - cameraObject.transform.position).normalized) > 0.999f);
	}

	/// <summary>
	/// A skier of the race base class, to dress a model as the race does.
	/// </summary>
	private class DressedSkier : SkierBase
	{
		public DressedSkier(RaceGameData context)
			: base("SkierLive_0", "skier", null, context, Weather.SUN, null, null)
		{
		}
	}

	private static SkierPhysicsController CreateSkier(Weather weather)
	{
		SkierPhysicsManager manager = new SkierPhysicsManager("track", GameMode.DEFAULT);
		manager.FinishCurves = new EndPositionFinder();
		manager.EndPosition = new FinishCurveLoader();
		RaceGameData data = new RaceGameData();
		data.Rounds.Add(new RaceRound());
		data.SetSettings(new SkiSettings(GameMode.DEFAULT, "track", weather));
		return new SkierPhysicsController("SkierLive_0", "skier", manager.PhysicsWorld, data, weather, new RowdyMode(), manager, true, null);
	}

	private static Transform SoundNode(string name)
	{
		GameObject node = new GameObject(name);
		node.AddComponent<AudioSource>();
		node.AddComponent<ScriptSoundGroup>();
		return node.transform;
	}

	[Fact]
	public void TheRaceCameraFollowsItsTargetSkierAsItMoves()
	{
		GameData.Start();
		SkierPhysicsController skier = CreateSkier(Weather.SUN);
		skier.CamTarget = new GameObject("cam target").transform;
		skier.CameraTrack.SetVector(new Vector3Data(Vector3.zero));
		skier.CameraTrack.SetRotation(new RotationData(Quaternion.identity));

		GameObject cameraObject = new GameObject("race camera");
		cameraObject.AddComponent<Camera>();
		SmoothFollowGame follow = cameraObject.AddComponent<SmoothFollowGame>();
		RaceCameraController controller = new RaceCameraController(cameraObject, false);
		controller.SetPaused(false);
		controller.SetSkier(skier);

		Transform camera = cameraObject.transform;
		Assert.Equal(new Vector3(0f, follow.Height, -follow.Distance), camera.position);

		Vector3 target = new Vector3(0f, -2f, 20f);
		skier.CameraTrack.Push(new Vector3Data(target), new RotationData(Quaternion.identity));
		controller.UpdateCameraFrame(1f, 0.1f, 1f);
		controller.ApplySkierState(1f);

		Assert.Equal(0f, camera.position.x, 3);
		Assert.Equal(target.z - follow.Distance, camera.position.z, 3);
		Assert.InRange(camera.position.y, target.y + follow.Height, follow.Height - 0.01f);
		Vector3 look = camera.rotation * Vector3.forward;
		Assert.True(Vector3.Dot(look, (target - camera.position).normalized) > 0.999f);

		Quaternion turned = Quaternion.Euler(0f, 90f, 0f);
		for (int i = 0; i < 60; i++)
		{
			skier.CameraTrack.Push(new Vector3Data(target), new RotationData(turned));
			controller.UpdateCameraFrame(1f + i * 0.1f, 0.1f, 1f);
			controller.ApplySkierState(1f);
		}
		Assert.Equal(target.x - follow.Distance, camera.position.x, 1);
		Assert.Equal(target.z, camera.position.z, 1);
		look = camera.rotation * Vector3.forward;
		Assert.True(Vector3.Dot(look, (target - camera.position).normalized) > 0.999f);
	}

	[Fact]
	public void TheSkierSoundsPickTheSkiSoundOfTheWeathersSurface()
	{
		string data = GameData.Start();
		string sounds = Path.Combine(data, "Resources", "Sounds", "Ski");
		Directory.CreateDirectory(sounds);
		foreach (string clip in new[] { "ski_kurve_schnell3a_loop.mp3", "ski_carve2a_loop.mp3", "ski_weich_langsamb_loop.mp3" })
		{
			File.WriteAllBytes(Path.Combine(sounds, clip), new byte[16]);
		}

		Dictionary<Weather, string> picked = new Dictionary<Weather, string>();
		foreach (Weather weather in new[] { Weather.SUN, Weather.SNOW, Weather.ICE })
		{
			SkierPhysicsController skier = CreateSkier(weather);
			SkierBaseSetup setup = new GameObject("skier base").AddComponent<SkierBaseSetup>();
			setup.SoundSki = SoundNode("ski");
			setup.SoundLanding = SoundNode("landing");
			setup.SoundCrashing = SoundNode("crash");
			setup.SoundFlagHit = SoundNode("flag");
			skier.BaseSetup = setup;

			skier.Driver = new SkierSounds(skier, weather);

			AudioSource ski = setup.SoundSki.GetComponent<AudioSource>();
			Assert.NotNull(ski.clip);
			Assert.False(ski.isPlaying);
			picked[weather] = ski.clip.name;
		}

		Assert.Equal("ski_carve2a_loop", picked[Weather.SUN]);
		Assert.Equal("ski_weich_langsamb_loop", picked[Weather.SNOW]);
		Assert.Equal("ski_kurve_schnell3a_loop", picked[Weather.ICE]);
	}

	[Fact]
	public void TheDressCustomizerAppliesTheColoursOfTheProfilesAppearanceToItsMaterials()
	{
		GameData.Start();
		((XmlGameEdition)ServiceLocator.Get<TrackCatalog>().Edition).DressCustomization = true;

		GameObject model = new GameObject("skier model");
		GameObject dress = new GameObject("dress");
		dress.transform.parent = model.transform;
		dress.SetActive(false);
		MaterialSwitcher switcher = dress.AddComponent<MaterialSwitcher>();
		Shader customizer = Shader.Find("Skier/Customizer");
		switcher.Materials = new Material[4];
		for (int i = 0; i < switcher.Materials.Length; i++)
		{
			switcher.Materials[i] = new Material(customizer);
			switcher.Materials[i].SetColor("_SecColor", Color.black);
		}
		switcher.Materials[0] = new Material(Shader.Find("Diffuse"));
		DressCustomizerMobile customizerMobile = dress.AddComponent<DressCustomizerMobile>();
		Texture2D plain = new Texture2D(4, 4);
		Texture2D striped = new Texture2D(4, 4);
		customizerMobile.ColorblendTextures = new List<Texture2D> { plain, striped };
		dress.SetActive(true);

		Color red = new Color(0.9f, 0.1f, 0.1f);
		Color blue = new Color(0.1f, 0.2f, 0.8f);
		RaceGameData context = new RaceGameData();
		context.Timing = new SkierAppearance { DressColor1 = red, DressColor2 = blue, DressIndex = 1 };
		DressedSkier skier = new DressedSkier(context);
		skier.ModelInstance = model;
		skier.RefreshCustomization();

		for (int i = 1; i < switcher.Materials.Length; i++)
		{
			Assert.Equal(red, switcher.Materials[i].GetColor("_Color"));
			Assert.Equal(blue, switcher.Materials[i].GetColor("_SecColor"));
			Assert.Same(striped, switcher.Materials[i].GetTexture("_MainTex"));
		}
		Assert.Equal(red, switcher.Materials[0].GetColor("_Color"));
		Assert.False(switcher.Materials[0].HasProperty("_SecColor"));
	}
}
