/*
 * Records key input and state snapshots per frame for later playback, as two frame-ordered lists,
 * each with its own read cursor. Recording appends through AddKeyEvent and AddStateEvent, which
 * store the gap to the previous event's frame as FrameDelta. Playback calls ReadKeyEvent and
 * ReadStateEvent for each frame. The Advance and Rewind methods move a cursor to the first event
 * at or after a frame. Slice copies out a frame range, Append copies in another stream's events,
 * and TruncateFrom drops everything from a frame onward.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using App.Globals;

namespace Geometry
{
		[ProtoContract]
		public class KeyEventStream
		{
			/// <summary>
			/// Key code of the pair of events, with values 1 then 0, that TruncateFrom appends at
			/// the cut frame.
			/// </summary>
			public const char Sentinel = 'ÿ';

			private const int DEFAULT_VERSION = 2;

			/// <summary>
			/// Serialized version number; the constructor sets 2 for streams created here.
			/// </summary>
			[ProtoMember(1)]
			public int Version
			{
				get
				{
					return this.m_version;
				}
				protected set
				{
					this.m_version = value;
				}
			}

			[ProtoMember(3)]
			protected int LastKeyFrame;

			[ProtoMember(4)]
			protected int LastStateFrame;

			/// <summary>
			/// Index of the next event to play back. These cursors are not serialized, so a loaded
			/// stream starts at 0.
			/// </summary>
			protected int KeyReadIndex;

			protected int StateReadIndex;

			private int m_version;

			[ProtoMember(2)]
			protected List<KeyEventStream.KeyEvent> KeyEvents = new List<KeyEventStream.KeyEvent>();

			[ProtoMember(5)]
			protected List<KeyEventStream.StateEvent> StateEvents = new List<KeyEventStream.StateEvent>();

			public KeyEventStream()
			{
				this.Version = DEFAULT_VERSION;
			}

			public int GetKeyEventCount()
			{
				return this.KeyEvents.Count;
			}

			public KeyEventStream.KeyEvent GetKeyEvent(int index)
			{
				return this.KeyEvents[index];
			}

			/// <summary>
			/// Events are re-added through AddKeyEvent and AddStateEvent, so their FrameDelta is
			/// recomputed against this stream's last event. A null other does nothing.
			/// </summary>
			public void Append(ref KeyEventStream other)
			{
				if (other != null)
				{
					for (int i = 0; i < other.GetKeyEvents().Count; i++)
					{
						KeyEventStream.KeyEvent keyEvent = other.GetKeyEvents()[i];
						this.AddKeyEvent(keyEvent.Frame, keyEvent.KeyCode, keyEvent.Value);
					}
					for (int j = 0; j < other.StateEvents.Count; j++)
					{
						this.AddStateEvent(other.StateEvents[j].Frame, other.StateEvents[j].State);
					}
				}
			}

			public void Reset()
			{
				this.KeyReadIndex = 0;
				this.StateReadIndex = 0;
				this.LastKeyFrame = 0;
				this.LastStateFrame = 0;
				this.KeyEvents.Clear();
				this.StateEvents.Clear();
			}

			/// <summary>
			/// Removes from the tail every event with Frame &gt;= toFrame and moves both cursors to
			/// the new ends. If any key event was removed, it appends two Sentinel events at
			/// toFrame. E.g. key frames [2,5,9] cut at 5 become [2,5,5].
			/// </summary>
			public void TruncateFrom(int toFrame)
			{
				int count = this.KeyEvents.Count;
				int i;
				// Scanning from the end relies on frame order: the first earlier event stops the
				// loop.
				for (i = this.KeyEvents.Count - 1; i >= 0; i--)
				{
					if (this.KeyEvents[i].Frame < toFrame)
					{
						break;
					}
					this.KeyEvents.RemoveAt(i);
				}
				this.KeyReadIndex = this.KeyEvents.Count;
				for (i = this.StateEvents.Count - 1; i >= 0; i--)
				{
					if (this.StateEvents[i].Frame < toFrame)
					{
						break;
					}
					this.StateEvents.RemoveAt(i);
				}
				this.StateReadIndex = this.StateEvents.Count;
				if (this.KeyEvents.Count < count)
				{
					this.AddKeyEvent(toFrame, Sentinel, 1f);
					this.AddKeyEvent(toFrame, Sentinel, 0f);
				}
			}

            /// <summary>
            /// Copies events with fromFrame &lt;= Frame &lt; toFrame into a new stream. FrameDelta
            /// is recomputed, so the first copied delta counts from frame 0.
            /// </summary>
            public KeyEventStream Slice(int fromFrame, int toFrame)
			{
				KeyEventStream inAppParams = new KeyEventStream();
				for (int i = 0; i < this.KeyEvents.Count; i++)
				{
					if (this.KeyEvents[i].Frame >= fromFrame && this.KeyEvents[i].Frame < toFrame)
					{
						inAppParams.AddKeyEvent(this.KeyEvents[i].Frame, this.KeyEvents[i].KeyCode, this.KeyEvents[i].Value);
					}
				}
				for (int i = 0; i < this.StateEvents.Count; i++)
				{
					if (this.StateEvents[i].Frame >= fromFrame && this.StateEvents[i].Frame < toFrame)
					{
						inAppParams.AddStateEvent(this.StateEvents[i].Frame, this.StateEvents[i].State);
					}
				}
				return inAppParams;
			}

			/// <summary>
			/// Moves the state cursor forward only, past events before frame, stopping at the first
			/// event with Frame &gt;= frame or at the end. E.g. frames [0,4,8], cursor 0 and frame
			/// 5 leave the cursor at 2.
			/// </summary>
			public void AdvanceStateTo(int frame)
			{
				if (this.StateEvents.Count == 0)
				{
					return;
				}
				// A cursor past the end, e.g. after events were removed, is clamped to Count
				// first.
				if (this.StateReadIndex >= this.StateEvents.Count)
				{
					this.StateReadIndex = this.StateEvents.Count;
				}
				bool flag;
				do
				{
					flag = true;
					if (this.StateReadIndex >= this.StateEvents.Count)
					{
						this.StateReadIndex = this.StateEvents.Count;
						flag = false;
					}
					else
					{
						KeyEventStream.StateEvent frameState = this.StateEvents[this.StateReadIndex];
						int frame2 = frameState.Frame;
						if (frame2 >= frame)
						{
							flag = false;
						}
						else
						{
							this.StateReadIndex++;
						}
					}
				}
				while (flag);
			}

			/// <summary>
			/// Same walk as AdvanceStateTo, applied to the key cursor.
			/// </summary>
			public void AdvanceKeyTo(int frame)
			{
				if (this.KeyEvents.Count == 0)
				{
					return;
				}
				if (this.KeyReadIndex >= this.KeyEvents.Count)
				{
					this.KeyReadIndex = this.KeyEvents.Count;
				}
				bool flag;
				do
				{
					flag = true;
					if (this.KeyReadIndex >= this.KeyEvents.Count)
					{
						this.KeyReadIndex = this.KeyEvents.Count;
						flag = false;
					}
					else if (this.KeyEvents[this.KeyReadIndex].Frame >= frame)
					{
						flag = false;
					}
					else
					{
						this.KeyReadIndex++;
					}
				}
				while (flag);
			}

			public List<KeyEventStream.KeyEvent> GetKeyEvents()
			{
				return this.KeyEvents;
			}

			/// <summary>
			/// The larger of the last key frame and the last state frame, or 0 when both lists are
			/// empty; it relies on each list ending with its highest frame.
			/// </summary>
			public int GetLastFrame()
			{
				int num = 0;
				if (this.KeyEvents.Count > 0)
				{
					num = this.KeyEvents[this.GetKeyEventCount() - 1].Frame;
				}
				if (this.StateEvents.Count > 0)
				{
					KeyEventStream.StateEvent frameState = this.StateEvents[this.StateEvents.Count - 1];
					int frame = frameState.Frame;
					if (frame > num)
					{
						num = this.StateEvents[this.StateEvents.Count - 1].Frame;
					}
				}
				return num;
			}

			/// <summary>
			/// -1 means every key event has been read.
			/// </summary>
			public int GetCurrentKeyFrame()
			{
				if (this.KeyReadIndex >= this.GetKeyEventCount())
				{
					return -1;
				}
				return this.KeyEvents[this.KeyReadIndex].Frame;
			}

			public List<KeyEventStream.StateEvent> GetStateEvents()
			{
				return this.StateEvents;
			}

			/// <summary>
			/// FrameDelta is measured from the previous key event, or from 0 for the first; e.g.
			/// frames 3 then 7 give deltas 3 and 4. Nothing is sorted, so events must be added in
			/// frame order.
			/// </summary>
			public void AddKeyEvent(int frame, int key, float value)
			{
				KeyEventStream.KeyEvent item = default(KeyEventStream.KeyEvent);
				item.Frame = frame;
				item.KeyCode = key;
				item.Value = value;
				int num = 0;
				if (this.KeyEvents.Count > 0)
				{
					KeyEventStream.KeyEvent keyFrameEvent = this.KeyEvents[this.KeyEvents.Count - 1];
					num = keyFrameEvent.Frame;
				}
				item.FrameDelta = frame - num;
				this.KeyEvents.Add(item);
			}

			public void AddStateEvent(int frame, Vector3Data state)
			{
				KeyEventStream.StateEvent item = default(KeyEventStream.StateEvent);
				int num = 0;
				if (this.StateEvents.Count > 0)
				{
					num = this.StateEvents[this.StateEvents.Count - 1].Frame;
				}
				item.Frame = frame;
				item.FrameDelta = frame - num;
				item.State = state;
				this.StateEvents.Add(item);
			}

			/// <summary>
			/// Returns at most one event per call, so call it repeatedly with the same frame to
			/// read several events on that frame. If the next event is for a later frame, it
			/// returns false and the cursor stays. If it is for an earlier frame, it logs a
			/// missed-event error and the cursor also stays until it is advanced.
			/// </summary>
			public bool ReadKeyEvent(int frame, out int key, out float value)
			{
				key = -1;
				value = 0f;
				if (this.KeyReadIndex >= this.GetKeyEventCount())
				{
					return false;
				}
				KeyEventStream.KeyEvent keyFrameEvent = this.KeyEvents[this.KeyReadIndex];
				if (keyFrameEvent.Frame == frame)
				{
					key = keyFrameEvent.KeyCode;
					value = keyFrameEvent.Value;
					this.KeyReadIndex++;
				}
				else
				{
					if (frame > keyFrameEvent.Frame)
					{
						Global.LogErrorMessage("KeyEventStream::ReadEvent: missed events, frame=" + frame + ", event=" + keyFrameEvent.Frame, null);
					}
					return false;
				}
				return true;
			}

			public bool ReadStateEvent(int frame, out Vector3Data gameState)
			{
				// Same contract as ReadKeyEvent; gameState is Vector3Data.Zero whenever the result
				// is false.
				gameState = Vector3Data.Zero;
				if (this.StateReadIndex >= this.StateEvents.Count)
				{
					return false;
				}
				KeyEventStream.StateEvent frameState = this.StateEvents[this.StateReadIndex];
				if (frameState.Frame == frame)
				{
					gameState = frameState.State;
					this.StateReadIndex++;
				}
				else
				{
					if (frame > frameState.Frame)
					{
						Global.LogErrorMessage("KeyEventStream::ReadState: missed events, frame=" + frame + ", event=" + frameState.Frame, null);
					}
					return false;
				}
				return true;
			}

			/// <summary>
			/// Scans backward from the cursor and leaves it just after the last event with Frame
			/// &lt; frame, or at 0 when it reaches the start.
			/// </summary>
			public void RewindStateTo(int frame)
			{
				if (this.StateEvents.Count == 0)
				{
					return;
				}
				if (this.StateReadIndex >= this.StateEvents.Count)
				{
					this.StateReadIndex = this.StateEvents.Count - 1;
				}
				bool flag;
				do
				{
					flag = true;
					this.StateReadIndex--;
					if (this.StateReadIndex < 0)
					{
						this.StateReadIndex = 0;
						flag = false;
					}
					else
					{
						KeyEventStream.StateEvent frameState = this.StateEvents[this.StateReadIndex];
						int frame2 = frameState.Frame;
						if (frame2 < frame)
						{
							this.StateReadIndex++;
							flag = false;
						}
					}
				}
				while (flag);
			}

			/// <summary>
			/// Same walk as RewindStateTo, applied to the key cursor.
			/// </summary>
			public void RewindKeyTo(int frame)
			{
				if (this.KeyEvents.Count == 0)
				{
					return;
				}
				if (this.KeyReadIndex >= this.KeyEvents.Count)
				{
					this.KeyReadIndex = this.KeyEvents.Count - 1;
				}
				bool flag;
				do
				{
					flag = true;
					this.KeyReadIndex--;
					if (this.KeyReadIndex < 0)
					{
						this.KeyReadIndex = 0;
						flag = false;
					}
					else if (this.KeyEvents[this.KeyReadIndex].Frame < frame)
					{
						this.KeyReadIndex++;
						flag = false;
					}
				}
				while (flag);
			}

			/// <summary>
			/// Frame is absolute, while FrameDelta is the gap to the previous event at the time it
			/// was added.
			/// </summary>
			[ProtoContract]
			public struct KeyEvent
			{
				[ProtoMember(1)]
				public int Frame;

				[ProtoMember(2)]
				public int FrameDelta;

				[ProtoMember(3)]
				public int KeyCode;

				[ProtoMember(4)]
				public float Value;
			}

			[ProtoContract]
			public struct StateEvent
			{
				[ProtoMember(1)]
				public int Frame;

				[ProtoMember(2)]
				public int FrameDelta;

				[ProtoMember(3)]
				public Vector3Data State;
			}
		}
}
