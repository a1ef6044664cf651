/*
 * Slides a panel vertically between a closed position at the screen bottom and an open position
 * read from the panel's bounds, toggled by a button. progress runs from 0 (closed) to 1 (open),
 * and direction tells whether a slide is under way and which way. Toggle starts or reverses a
 * slide, and Update, called each frame, advances it. The screen helpers mark a screen as
 * transitioning and defer a state change until a 0.25 slide has passed.
 */
using System;
using App.Globals;
using LightmapTransfer;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace App.Registration
{
	public class PanelSlider
	{
		private const float SlideDuration = 0.25f;

		/// <summary>
		/// Null while idle, true while opening, false while closing.
		/// </summary>
		private bool? direction;

		private float closedY;

		private float openY;

		private Action<float> onOpenPositionChanged;

		private float progress;

		private Button toggleButton;

		private Action onToggle;

		private Canvas panel;

		private Control arrow;

		private float lastTime;

		public PanelSlider(Button button, Canvas canvas, Control arrowControl = null, Action toggled = null, Action<float> openPositionChanged = null)
		{
			panel = canvas;
			toggleButton = button;
			arrow = arrowControl;
			toggleButton.OnClick = OnButtonClicked;
			onToggle = toggled;
			panel.isVisible = false;
			onOpenPositionChanged = openPositionChanged;
			// A negative value marks that no time sample has been taken yet.
			lastTime = -1f;
		}

		public bool IsClosed()
		{
			return progress == 0f;
		}

		public bool IsMoving()
		{
			return progress > 0f && progress < 1f;
		}

		public bool IsOpen()
		{
			return progress == 1f;
		}

		public void PushScreen<T>(ServiceLocator screen) where T : ServiceLocator
		{
			screen.SetTransitioning(true);
			Toggle();
			// The delay equals SlideDuration so the state push follows the end of the slide.
			screen.Scheduler.Schedule(delegate
			{
				screen.SetTransitioning(false);
				screen.PushState<T>();
			}, 0.25);
		}

		public bool TryBeginClose()
		{
			if (progress == 1f)
			{
				direction = false;
				panel.isVisible = true;
				return true;
			}
			return false;
		}

		public void Toggle()
		{
			// Mid-slide the direction reverses; at rest the panel opens when fully closed and
			// closes otherwise.
			direction = ((direction.HasValue) ? new bool?(!direction.Value) : new bool?(progress == 0f));
			panel.isVisible = true;
			if (onToggle != null)
			{
				onToggle();
			}
		}

		public void ReplaceScreen<T>(ServiceLocator screen) where T : ServiceLocator
		{
			screen.SetTransitioning(true);
			Toggle();
			screen.Scheduler.Schedule(delegate
			{
				screen.SetTransitioning(false);
				screen.ChangeState<T>();
			}, 0.25);
		}

		public void ToggleScreen(ServiceLocator screen, Action onComplete)
		{
			screen.SetTransitioning(true);
			// Only a fully open panel starts closing; in any other position onComplete runs at
			// once.
			if (TryBeginClose())
			{
				screen.Scheduler.Schedule(delegate
				{
					screen.SetTransitioning(false);
					onComplete();
				}, 0.25);
				return;
			}
			screen.SetTransitioning(false);
			onComplete();
		}

		public void Update(bool force)
		{
			bool value = true;
			// The first call only records the time, so its delta is 0.
			if (lastTime < 0f)
			{
				lastTime = Global.PrimaryMetric;
			}
			float deltaTime = Global.PrimaryMetric - lastTime;
			lastTime = Global.PrimaryMetric;
			if (panel == null || toggleButton == null)
			{
				return;
			}
			bool? currentDirection = direction;
			// While opening or fully open, a true E() with the pointer over neither the panel nor
			// the button toggles the panel.
			if ((currentDirection.GetValueOrDefault() == value && currentDirection.HasValue) || progress == 1f)
			{
				if (Input2.E() && !panel.IsMouseOver() && !toggleButton.IsMouseOver())
				{
					Toggle();
				}
			}
			if (!direction.HasValue && !force)
			{
				return;
			}
			if (!force)
			{
				// Each call moves progress by deltaTime / 0.25, clamped to 0..1; a delta of 0.05
				// moves it by 0.2.
				progress = Mathf.Clamp01(progress + deltaTime / SlideDuration * ((!direction.Value) ? (-1) : 1));
			}
			else
			{
				// A forced call remeasures both end positions and reports the new open position
				// instead of advancing the slide.
				closedY = Screen.height;
				openY = panel.GetBounds().y;
				if (onOpenPositionChanged != null)
				{
					onOpenPositionChanged(openY);
				}
			}
			if (deltaTime > 0f && direction.HasValue)
			{
				// Reaching either end clears the direction, but only on a call where time moved.
				if (progress == 0f || progress == 1f)
				{
					direction = null;
				}
			}
			// Linear blend of the two ends: with closedY 800, openY 200 and progress 0.5 the panel
			// sits at 500. The arrow turns from 0 to 180 degrees with progress.
			panel.SetY(closedY * (1f - progress) + openY * progress);
			panel.isVisible = !(progress == 0f);
			if (arrow != null)
			{
				arrow.SetRotationAngle(progress * 180f, true);
			}
		}

		private void OnButtonClicked(Button button)
		{
			Toggle();
		}
	}
}
