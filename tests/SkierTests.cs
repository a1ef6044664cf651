using System.Collections.Generic;
using App.Controls;
using App.Registration;
using App.Replay;
using Circuits;
using Geometry;
using Xunit;

/// <summary>
/// The race data the game records and sends (RaceGameData, its rounds and their key events) and the physics data of the
/// plain track shipped under data/ (Physic/Kitzbuehel: a straight slope with five gates and a rock).
/// </summary>
[Collection("Engine")]
public class SkierTests
{
	internal const string PlainTrack = "Kitzbuehel";

	private static RaceGameData RecordedRace()
	{
		RaceEntryInfo entry = new RaceEntryInfo();
		entry.EntryName = "racer";
		SkiSettings settings = new SkiSettings();
		settings.Speed = 40;
		settings.Stability = 35;
		settings.Jump = 25;
		settings.Course = PlainTrack;
		RaceGameData data = new RaceGameData(RaceData.DataType.DATATYPE_QUALIFYING, 1234, entry, new SkierAppearance(), settings, Magic.Game.Common.User.GameMode.DEFAULT);
		for (int r = 0; r < 2; r++)
		{
			RaceRound round = new RaceRound();
			round.LaneIndex = r;
			round.FinalTime = 61234 + r;
			round.Distance = 600;
			round.Score = r;
			round.CheckPointTimes.AddRange(new int[] { 20100, 40200 + r });
			round.SetTopSpeed(31000);
			round.SetMaxJumpDistance(12000);
			round.KeyEvents.AddKeyEvent(10, 1, 0.5f);
			round.KeyEvents.AddKeyEvent(95, 2, -1f);
			round.KeyEvents.AddStateEvent(300, new Vector3Data(1f, -75f, 300f));
			data.Rounds.Add(round);
		}
		return data;
	}

	[Fact]
	public void RaceDataWrittenAndReadBackHoldsTheSameRoundsAndEvents()
	{
		RaceGameData sent = RecordedRace();

		RaceGameData read;
		Assert.True(RaceGameData.TryParse(sent.Serialize(), out read));

		Assert.Equal(1234, read.Credit);
		Assert.Equal("racer", read.Entry.EntryName);
		Assert.Equal(40, read.GetSettings().Speed);
		Assert.Equal(sent.GetTotalTime(), read.GetTotalTime());
		Assert.Equal(2, read.Rounds.Count);
		for (int r = 0; r < 2; r++)
		{
			RaceRound a = sent.Rounds[r];
			RaceRound b = read.Rounds[r];
			Assert.Equal(a.ToString(), b.ToString());
			Assert.Equal(a.CheckPointTimes, b.CheckPointTimes);
			Assert.Equal(a.Score, b.Score);
			Assert.Equal(a.KeyEvents.GetKeyEventCount(), b.KeyEvents.GetKeyEventCount());
			int key;
			float value;
			Assert.True(b.KeyEvents.ReadKeyEvent(10, out key, out value));
			Assert.Equal(1, key);
			Assert.Equal(0.5f, value);
			Assert.False(b.KeyEvents.ReadKeyEvent(94, out key, out value));
			Assert.True(b.KeyEvents.ReadKeyEvent(95, out key, out value));
			Assert.Equal(-1f, value);
			Vector3Data state;
			Assert.True(b.KeyEvents.ReadStateEvent(300, out state));
			Assert.Equal(new Vector3Data(1f, -75f, 300f), state);
		}
	}

	[Fact]
	public void DamagedOrForeignRaceDataIsRefused()
	{
		string text = RecordedRace().Serialize();
		RaceGameData read;
		Assert.False(RaceGameData.TryParse(text.Substring(0, text.Length / 2) + "!", out read));
		Assert.False(RaceGameData.TryParse(string.Empty, out read));
	}

	[Fact]
	public void KeyEventsCutFromAFrameOnAreDroppedAndTheStreamRewinds()
	{
		KeyEventStream stream = RecordedRace().Rounds[0].KeyEvents;
		stream.TruncateFrom(50);
		int key;
		float value;
		stream.RewindKeyTo(0);
		Assert.True(stream.ReadKeyEvent(10, out key, out value));
		Assert.True(stream.ReadKeyEvent(50, out key, out value));
		Assert.Equal(255, key);
		Assert.False(stream.ReadKeyEvent(95, out key, out value));
		Assert.Equal(50, stream.GetLastFrame());
	}

	[Fact]
	public void ThePlainTracksPhysicsDataLoadsIntoTheWorld()
	{
		GameData.Start();
		SweepPhysicsWorld world = new SweepPhysicsWorld();
		world.Initialize();
		UnityEngine.GameObject track = new UnityEngine.GameObject("Track");
		try
		{
			PhysicTrack physic = new PhysicTrack(world, PlainTrack);
			Assert.True(physic.LoadOrCreate(false));
			physic.RefreshObjects();
			PhysicTrackCurves curves = new PhysicTrackCurves(PlainTrack);
			Assert.True(curves.LoadOrCreate());
			FlagSet flags = new FlagSet(world, PlainTrack, curves.curves, true);
			Assert.True(flags.LoadOrBuild());

			Assert.Single(curves.curves);
			Assert.InRange(curves.curves[0].GetLength(), 600f, 640f);
			Assert.Equal(5, flags.Lanes[0].LaneFlags.Count);
			Assert.Equal(10, flags.Lanes[0].Bodies.Count);
			SweepHit hit;
			Assert.True(world.Sweep(out hit, new Vector3Data(0f, 100f, 250f), new Vector3Data(0f, -500f, 250f)));
			Assert.Equal(-62.5f, hit.point.Y, 1);
			Assert.Equal(0, hit.hitSurface.MaterialId);
		}
		finally
		{
			UnityEngine.Object.DestroyImmediate(track);
		}
	}
}
