using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs a state's actions after a delay, repeatedly, or at the end of a later frame. The owning state drives it
/// once a frame; delays are in real seconds, so a paused game (time scale 0) still counts down.
/// </summary>
public class Scheduler
{
	private readonly List<Entry> entries = new List<Entry>();

	private readonly List<FrameEntry> frameEntries = new List<FrameEntry>();

	private int frame;

	/// <summary>
	/// Runs the action once, the given number of seconds from now.
	/// </summary>
	public void Schedule(Action action, double seconds)
	{
		entries.Add(new Entry { Action = action, Due = Now() + seconds });
	}

	/// <summary>
	/// Calls the action count times, with the tick number 0, 1, ..., the first after delay seconds and then every
	/// interval seconds.
	/// </summary>
	public void Repeat(Action<int> action, double delay, double interval, int count)
	{
		if (count <= 0)
		{
			return;
		}
		entries.Add(new Entry { Tick = action, Due = Now() + delay, Interval = interval, Remaining = count });
	}

	/// <summary>
	/// Runs the action at the end of the frame that comes the given number of frames from now.
	/// </summary>
	public void InvokeAfterEndOfFrame(Action action, int frames)
	{
		frameEntries.Add(new FrameEntry { Action = action, Frame = frame + Math.Max(0, frames) });
	}

	/// <summary>
	/// Drops every timed and repeated action.
	/// </summary>
	public void Cancel()
	{
		entries.Clear();
	}

	/// <summary>
	/// Drops every action, the end-of-frame ones too.
	/// </summary>
	public void CancelAll()
	{
		entries.Clear();
		frameEntries.Clear();
	}

	/// <summary>
	/// Runs the end-of-frame actions now instead of later.
	/// </summary>
	public void FlushPrioritizedExecutions()
	{
		while (frameEntries.Count > 0)
		{
			FrameEntry entry = frameEntries[0];
			frameEntries.RemoveAt(0);
			entry.Action();
		}
	}

	/// <summary>
	/// Runs the timed actions that are due.
	/// </summary>
	public void Update()
	{
		double now = Now();
		foreach (Entry entry in entries.ToArray())
		{
			if (entry.Due > now || !entries.Contains(entry))
			{
				continue;
			}
			if (entry.Tick == null)
			{
				entries.Remove(entry);
				entry.Action();
				continue;
			}
			int tick = entry.Count++;
			entry.Remaining--;
			entry.Due += entry.Interval;
			if (entry.Remaining <= 0)
			{
				entries.Remove(entry);
			}
			entry.Tick(tick);
		}
	}

	/// <summary>
	/// Runs the end-of-frame actions whose frame has come; called once at the end of each frame.
	/// </summary>
	public void EndOfFrame()
	{
		foreach (FrameEntry entry in frameEntries.ToArray())
		{
			if (entry.Frame <= frame && frameEntries.Remove(entry))
			{
				entry.Action();
			}
		}
		frame++;
	}

	private static double Now()
	{
		return Time.realtimeSinceStartup;
	}

	private class Entry
	{
		public Action Action;
		public Action<int> Tick;
		public double Due;
		public double Interval;
		public int Remaining;
		public int Count;
	}

	private class FrameEntry
	{
		public Action Action;
		public int Frame;
	}
}
