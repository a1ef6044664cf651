using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Globals;
using Geometry;
using LightmapTransfer;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using ProtoBuf;
using UnityEngine;
using Xunit;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

/// <summary>A screen of the test: loads its layout when opened and pushes itself on the menu stack, as the game's screens do.</summary>
public class GuiTestScreen : ServiceLocator
{
	public Canvas CanvasMenuBar;
	public Label LabelTitle;
	public Button ButtonOk;
	public TextInput TextInputName;
	public int Clicks;

	protected virtual string LayoutName { get { return "StateGuiTest"; } }

	public override void OnEnter()
	{
		base.OnEnter();
		SetScreenState(GuiReader.LoadGui(this, LayoutName, null));
		Get<MenuStack>().Push(this);
		ButtonOk.OnClick = b => Clicks++;
	}

	public override void OnExit()
	{
		Get<MenuStack>().Pop(this);
		base.OnExit();
	}
}

public class GuiTestOverlay : GuiTestScreen
{
	protected override string LayoutName { get { return "StateGuiTestOverlay"; } }
}

[Collection("Engine")]
public class GuiTests : IDisposable
{
	private const string Layout =
		"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
		"<mx:Application xmlns:fx=\"http://ns.adobe.com/mxml/2009\" xmlns:mx=\"library://ns.adobe.com/flex/mx\">\n" +
		"\t<mx:Canvas id=\"CanvasMenuBar\" left=\"0\" top=\"0\" width=\"800\" height=\"100\">\n" +
		"\t\t<mx:Label id=\"LabelTitle\" left=\"10\" top=\"10\" width=\"300\" height=\"30\"/>\n" +
		"\t</mx:Canvas>\n" +
		"\t<mx:Button id=\"ButtonOk\" left=\"300\" top=\"200\" width=\"120\" height=\"40\"/>\n" +
		"\t<mx:TextInput id=\"TextInputName\" left=\"300\" top=\"300\" width=\"200\" height=\"30\"/>\n" +
		"</mx:Application>\n";

	private readonly string dataPath;

	public GuiTests()
	{
		dataPath = Path.Combine(Path.GetTempPath(), "GuiTests-" + Guid.NewGuid().ToString("N"));
		string gui = Path.Combine(dataPath, "Resources", "Gui");
		Directory.CreateDirectory(gui);
		File.WriteAllText(Path.Combine(gui, "StateGuiTest.xml"), Layout);
		File.WriteAllText(Path.Combine(gui, "StateGuiTestOverlay.xml"), Layout);
		EngineHost.Setup(dataPath, Path.Combine(dataPath, "persistent"), RuntimePlatform.LinuxPlayer, 800, 600);
		EngineHost.Reset();
		Global.InitCachedSettings();
		LoadStrings(new Dictionary<string, string>
		{
			{ "StateGuiTest.LabelTitle", "Main title" },
			{ "StateGuiTest.ButtonOk", "OK" },
			{ "StateGuiTestOverlay.LabelTitle", "Overlay title" },
			{ "StateGuiTestOverlay.ButtonOk", "Close" },
		});
		AppRestarter.GetInstance();
		EngineHost.Frame();
	}

	public void Dispose()
	{
		EngineHost.Reset();
		Directory.Delete(dataPath, true);
	}

	/// <summary>The string tables as the game serializes them (StringTableList: field 1, tables; StringTable: field 2, values).</summary>
	[ProtoContract]
	public class Tables
	{
		[ProtoMember(1)]
		public List<Table> stringTables = new List<Table>();
	}

	[ProtoContract]
	public class Table
	{
		[ProtoMember(2)]
		public Dictionary<string, string> values = new Dictionary<string, string>();
	}

	private static void LoadStrings(Dictionary<string, string> values)
	{
		Tables tables = new Tables();
		tables.stringTables.Add(new Table { values = values });
		using (MemoryStream stream = new MemoryStream())
		{
			Serializer.Serialize(stream, tables);
			stream.Position = 0;
			Localization.Unserialize(stream);
		}
	}

	private static GuiTestScreen Open()
	{
		GuiTestScreen screen = AppRestarter.GetInstance().PushState<GuiTestScreen>();
		EngineHost.Frames(2);
		return screen;
	}

	[Fact]
	public void LayoutGivesTheControlTreeWithIdsAndTexts()
	{
		GuiTestScreen screen = Open();

		Control root = (Control)screen.GetScreenState();
		Assert.Equal("StateGuiTest", root.GetId());
		Assert.Equal(new[] { "CanvasMenuBar", "ButtonOk", "TextInputName" }, root.GetChildren().Select(c => c.GetId()).ToArray());
		Assert.IsType<Label>(root.GetChildren()[0].GetChildren()[0]);
		Assert.Same(screen.LabelTitle, root.GetControlById<Label>("LabelTitle"));
		Assert.Equal("Main title", screen.LabelTitle.GetText());
		Assert.Equal("OK", screen.ButtonOk.GetText());
		Assert.Equal(new Rect(300, 200, 120, 40), screen.ButtonOk.GetBounds());
		Assert.NotNull(EngineHost.FindDrawn("OK"));
	}

	[Fact]
	public void ClickOnTheButtonRunsItsHandler()
	{
		GuiTestScreen screen = Open();

		EngineHost.Click(10, 10);
		EngineHost.Frames(3);
		Assert.Equal(0, screen.Clicks);

		Rect rect = screen.ButtonOk.GetBounds();
		EngineHost.Click(rect.center.x, rect.center.y);
		EngineHost.Frames(3);
		Assert.Equal(1, screen.Clicks);
	}

	[Fact]
	public void ReopenedScreenBindsItsNewControls()
	{
		GuiTestScreen screen = Open();
		Button first = screen.ButtonOk;
		screen.NextState();
		EngineHost.Frames(2);

		Assert.Same(screen, Open());
		Assert.NotSame(first, screen.ButtonOk);
		Rect rect = screen.ButtonOk.GetBounds();
		EngineHost.Click(rect.center.x, rect.center.y);
		EngineHost.Frames(3);
		Assert.Equal(1, screen.Clicks);
	}

	[Fact]
	public void TypingIntoTheTextInputChangesItsText()
	{
		GuiTestScreen screen = Open();
		screen.TextInputName.constraint = "nickname";

		Rect rect = screen.TextInputName.GetBounds();
		EngineHost.Click(rect.center.x, rect.center.y);
		EngineHost.Frames(3);
		EngineHost.Type("ski_1!");
		EngineHost.Frames(2);

		Assert.Equal("ski_1", screen.TextInputName.GetText());
	}

	[Fact]
	public void MenuStackShowsOnlyTheTopScreen()
	{
		GuiTestScreen main = Open();
		GuiTestOverlay overlay = main.PushState<GuiTestOverlay>();
		EngineHost.Frames(2);

		Assert.False(main.CanvasMenuBar.isVisible);
		Assert.True(overlay.CanvasMenuBar.isVisible);
		Assert.NotNull(FindText("Overlay title"));
		Assert.Null(FindText("Main title"));

		overlay.NextState();
		EngineHost.Frames(2);

		Assert.True(main.CanvasMenuBar.isVisible);
		Assert.NotNull(FindText("Main title"));
		Assert.Null(FindText("Overlay title"));
	}

	private static DrawnItem FindText(string text)
	{
		return EngineHost.Drawn.FirstOrDefault(item => item.Text == text);
	}
}
