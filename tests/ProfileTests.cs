using System.Linq;
using App.Flow;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using LightmapTransfer;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class ProfileTests
{
	private static T NewInstance<T>() where T : Component
	{
		return new GameObject(typeof(T).Name + " (reloaded)").AddComponent<T>();
	}

	[Fact]
	public void SavedProfileComesBackWithItsPlayerData()
	{
		GameData.Start();
		ProfileManager profiles = ServiceLocator.Get<ProfileManager>();
		XmlProfile profile = profiles.Login("alice", "5f4dcc3b");
		profile.Player.SocialId = "fb-42";
		profile.Settings["shirt"] = "0.5-0.25-1";
		profiles.Save();

		ProfileManager reloaded = NewInstance<ProfileManager>();
		reloaded.Load();
		XmlProfile current = reloaded.GetCurrentProfile();

		Assert.Equal("alice", current.Player.Nickname);
		Assert.Equal("5f4dcc3b", current.Player.Password);
		Assert.Equal("fb-42", current.Player.SocialId);
		Assert.Equal("0.5-0.25-1", current.Settings["shirt"]);
		Assert.False(reloaded.GetConfig().ProfilList.Any(k => k.IsDefaultProfile));
	}

	[Fact]
	public void LoginOfAKnownNicknameSwitchesToItsProfile()
	{
		GameData.Start();
		ProfileManager profiles = ServiceLocator.Get<ProfileManager>();
		profiles.Login("alice", "a1");
		profiles.Login("bob", "b1");

		XmlProfile again = profiles.Login("alice", "a2");

		Assert.Equal(2, profiles.GetConfig().ProfilList.Count);
		Assert.Same(again, profiles.GetCurrentProfile());
		Assert.Equal("a2", again.Player.Password);
		Assert.Equal("bob", profiles.NextProfile().Player.Nickname);
		Assert.Equal("alice", profiles.NextProfile().Player.Nickname);
		Assert.Equal("bob", profiles.PreviousProfile().Player.Nickname);
	}

	[Fact]
	public void DeletingTheCurrentProfileSelectsAnother()
	{
		GameData.Start();
		ProfileManager profiles = ServiceLocator.Get<ProfileManager>();
		profiles.Login("alice", "a1");
		profiles.Login("bob", "b1");
		profiles.Login("carol", "c1");

		profiles.DeleteCurrentProfile();

		Assert.Equal(new[] { "alice", "bob" }, profiles.GetConfig().ProfilList.Select(k => k.Player.Nickname).ToArray());
		Assert.Equal("alice", profiles.GetCurrentProfile().Player.Nickname);
		Assert.True(profiles.HasNonDefaultProfiles());

		profiles.DeleteCurrentProfile();
		profiles.DeleteCurrentProfile();

		Assert.True(profiles.GetCurrentProfile().IsDefaultProfile);
	}

	[Fact]
	public void UserConfigKeepsAChangedSettingAcrossAReload()
	{
		GameData.Start();
		UserConfigSection config = ServiceLocator.Get<UserConfigSection>();
		XmlGameUserConfig user = Assert.IsType<XmlGameUserConfig>(config.GetConfig());
		Assert.Equal("en", user.Language);
		user.Language = "de";
		user.Vibration = true;
		config.Save();

		UserConfigSection reloaded = NewInstance<UserConfigSection>();
		reloaded.Load();
		XmlGameUserConfig again = Assert.IsType<XmlGameUserConfig>(reloaded.GetConfig());

		Assert.Equal("de", again.Language);
		Assert.True(again.Vibration);
	}

	[Fact]
	public void TrainingGhostStoredOfflineComesBack()
	{
		GameData.Start();
		ServiceLocator.Get<ProfileManager>().Login("alice", "a1");
		OfflineProfileService offline = ServiceLocator.Get<OfflineProfileService>();
		XmlGameOfflineProfile profile = Assert.IsType<XmlGameOfflineProfile>(offline.GetPlayerProfile());
		profile.SetTrainingGhost(new XmlGameOfflineProfile.GhostDataPair { Track = "Wengen", Weather = (Weather)1, GameMode = GameMode.DEFAULT, Time = 81234, Data = "Z2hvc3Q=" });
		offline.Save();

		OfflineProfileService reloaded = NewInstance<OfflineProfileService>();
		reloaded.Load();
		XmlGameOfflineProfile again = Assert.IsType<XmlGameOfflineProfile>(reloaded.GetConfig().ProfilList.Single(k => k.Nickname == "alice"));
		XmlGameOfflineProfile.GhostDataPair ghost = again.GetTrainingGhost("Wengen", (Weather)1, GameMode.DEFAULT);

		Assert.NotNull(ghost);
		Assert.Equal(81234, ghost.Time);
		Assert.Equal("Z2hvc3Q=", ghost.Data);
		Assert.Null(again.GetTrainingGhost("Kitzbuehel", (Weather)1, GameMode.DEFAULT));
		Assert.Null(reloaded.GetConfig().ProfilList.FirstOrDefault(k => k.IsDefaultProfile));
	}
}
