using System.Collections.Generic;
using System.IO;
using App.Globals;
using Configuration;
using LightmapTransfer;
using UnityEngine;
using Xunit;

/// <summary>
/// A state that records what the framework calls on it.
/// </summary>
public class RecordingState : ServiceLocator
{
	public readonly List<string> Calls = new List<string>();
	public int Updates;
	public GameMessage ClosedChild;
	public bool HandlesEvents;
	public readonly List<object> Events = new List<object>();

	public override void OnEnter()
	{
		base.OnEnter();
		Calls.Add("enter");
	}

	public override void OnExit()
	{
		Calls.Add("exit");
		base.OnExit();
	}

	protected override void OnLateEnable()
	{
		base.OnLateEnable();
		Calls.Add("late");
	}

	public override void OnUpdate()
	{
		base.OnUpdate();
		Updates++;
	}

	public override void HandleMessage(GameMessage child)
	{
		base.HandleMessage(child);
		ClosedChild = child;
	}

	public override void HandleEvent(object message, ref bool handled)
	{
		base.HandleEvent(message, ref handled);
		Events.Add(message);
		if (HandlesEvents)
		{
			handled = true;
		}
	}
}

public class ParentState : RecordingState
{
}

public class ChildState : RecordingState
{
}

public class ReplacementState : RecordingState
{
}

[Collection("Engine")]
public class FrameworkTests
{
	public FrameworkTests()
	{
		EngineHost.Reset();
		EngineHost.Setup(Path.GetTempPath(), Path.Combine(Path.GetTempPath(), "framework-tests"), RuntimePlatform.LinuxPlayer, 800, 480);
		// The framework alone: no start program's scene table brings a level's objects.
		EngineHost.LevelLoading = null;
	}

	private static T OpenBelowRoot<T>() where T : ServiceLocator
	{
		T state = ServiceLocator.Get<T>();
		GameMessage.GetRootNode().AddChild(state);
		return state;
	}

	[Fact]
	public void PushedStateIsEnteredUpdatedAndItsParentHearsWhenItCloses()
	{
		ParentState parent = OpenBelowRoot<ParentState>();
		ChildState child = parent.PushState<ChildState>();

		Assert.Same(parent, child.GetParentNode());
		Assert.True(child.IsActive());
		Assert.Equal(new[] { "enter" }, child.Calls);

		EngineHost.Frames(3);
		Assert.Equal(3, child.Updates);
		Assert.Equal(new[] { "enter", "late" }, child.Calls);

		child.NextState();
		Assert.False(child.IsActive());
		Assert.Null(child.GetParentNode());
		Assert.Equal("exit", child.Calls[child.Calls.Count - 1]);
		Assert.Same(child, parent.ClosedChild);

		EngineHost.Frames(2);
		Assert.Equal(3, child.Updates);
		Assert.Equal(5, parent.Updates);
	}

	[Fact]
	public void ClosingAParentLeavesTheStatesItOpened()
	{
		ParentState parent = OpenBelowRoot<ParentState>();
		ChildState child = parent.PushState<ChildState>();

		GameMessage.GetRootNode().RemoveChild(parent);

		Assert.False(child.IsActive());
		Assert.Equal(new[] { "enter", "exit" }, child.Calls);
		Assert.Same(parent, child.GetParentNode());
		EngineHost.Frames(1);
		Assert.Equal(0, child.Updates);
	}

	[Fact]
	public void ChangeStateReplacesTheStateBelowTheSameParent()
	{
		ParentState parent = OpenBelowRoot<ParentState>();
		ChildState first = parent.PushState<ChildState>();

		ReplacementState second = first.ChangeState<ReplacementState>();

		Assert.False(first.IsActive());
		Assert.Equal(new[] { "enter", "exit" }, first.Calls);
		Assert.True(second.IsActive());
		Assert.Same(parent, second.GetParentNode());
		Assert.Same(first, second.PreviousState);
		Assert.DoesNotContain(first, parent.Children);
		Assert.Null(parent.ClosedChild);
		Assert.Same(second, ServiceLocator.Get<ReplacementState>());
	}

	[Fact]
	public void BroadcastStopsAtTheNodeThatHandlesIt()
	{
		ParentState parent = OpenBelowRoot<ParentState>();
		ChildState handler = parent.PushState<ChildState>();
		ReplacementState later = parent.PushState<ReplacementState>();
		handler.HandlesEvents = true;
		object message = new object();

		Assert.True(GameMessage.Broadcast(message, true));

		Assert.Contains(message, parent.Events);
		Assert.Contains(message, handler.Events);
		Assert.DoesNotContain(message, later.Events);

		handler.HandlesEvents = false;
		object unhandled = new object();
		Assert.False(GameMessage.Broadcast(unhandled, true));
		Assert.Contains(unhandled, later.Events);
	}

	[Fact]
	public void BackKeyGoesToTheLatestStateFirst()
	{
		ParentState parent = OpenBelowRoot<ParentState>();
		BackHandlingState top = parent.PushState<BackHandlingState>();

		Assert.True(ServiceLocator.PressBack());
		Assert.False(top.IsActive());
		Assert.Same(top, parent.ClosedChild);
		Assert.False(ServiceLocator.PressBack());
	}

	[Fact]
	public void BootLoaderInitializesTheRootAndLeavesOnlyOne()
	{
		GameMessage first = new GameObject("ControlNode").AddComponent<GameMessage>();
		new GameObject("Boot").AddComponent<BootLoader>();
		new GameObject("ControlNode").AddComponent<GameMessage>();

		EngineHost.Frame();
		EngineHost.Frame();

		Object[] nodes = Object.FindObjectsOfType(typeof(GameMessage));
		Assert.Single(nodes);
		Assert.Same(first, nodes[0]);
		Assert.Same(first, GameMessage.GetRootNode());
		Assert.True(first.IsActive());
		Assert.Empty(Object.FindObjectsOfType(typeof(BootLoader)));
		Assert.Equal("Init__PRECACHED__", Application.loadedLevelName);

		ChildState state = ServiceLocator.Get<ChildState>();
		first.AddChild(state);
		Assert.True(state.IsActive());
	}
}

/// <summary>
/// Closes itself on the back key, as the game's popups do.
/// </summary>
public class BackHandlingState : RecordingState
{
	public override void HandleBackPressed(ref bool handled)
	{
		handled = true;
		NextState();
	}
}
