/*
 * Edits three ski settings (Speed, Stability, Jump) and keeps the adjust and slider handlers from
 * pushing their total above 100. The caller passes a baseline through SetSettings before
 * Initialize. Initialize copies that baseline into CurrentSettings, loads the screen layout and
 * wires every button and slider. Each adjust, slider or preset handler changes CurrentSettings,
 * and where needed Rebalance shifts the other two values to absorb the change. RefreshControls
 * then redraws labels, sliders and button states, while GetSettings and IsModified read the
 * working copy.
 */
using System;
using App.Controls;
using Configuration;
using LightmapTransfer;
using App.Globals;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace App.Achievements
{
	public class SkiAdvancedScreen : ServiceLocator
	{
		[System.Runtime.CompilerServices.SpecialName]
		public void SetSettings(SkiSettings m)
		{
			this.BaselineSettings = m;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public SkiSettings GetSettings()
		{
			return this.CurrentSettings;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public bool IsModified()
		{
			// Compares the working copy against the baseline kept from SetSettings; nothing in
			// this class edits the baseline afterwards.
			return !this.BaselineSettings.IsSameAs(this.CurrentSettings);
		}

		public override void Initialize()
		{
			base.Initialize();
			// Edits go to a copy so BaselineSettings stays intact for IsModified, which means
			// SetSettings must already have run.
			this.CurrentSettings = new SkiSettings(this.BaselineSettings);
			this.SetScreenState((ScreenState)GuiReader.LoadGui(this, "StateGameRaceSkiAdvanced", null));
			this.ButtonCarveMore.OnClick = new global::System.Action<global::Magic.Gui.Unity.Controls.Button>(this.OnAdjustButtonClicked);
			this.ButtonSpeedMore.OnClick = new global::System.Action<global::Magic.Gui.Unity.Controls.Button>(this.OnAdjustButtonClicked);
			this.ButtonCarveLess.OnClick = new global::System.Action<global::Magic.Gui.Unity.Controls.Button>(this.OnAdjustButtonClicked);
			this.ButtonSpeedLess.OnClick = new global::System.Action<global::Magic.Gui.Unity.Controls.Button>(this.OnAdjustButtonClicked);
			this.ButtonGripLess.OnClick = new global::System.Action<global::Magic.Gui.Unity.Controls.Button>(this.OnAdjustButtonClicked);
			this.ButtonGripMore.OnClick = new global::System.Action<global::Magic.Gui.Unity.Controls.Button>(this.OnAdjustButtonClicked);
			this.SliderSkiSpeed.ValueChanged = new global::System.Action<global::Magic.Gui.Unity.Controls.Slider>(this.OnSliderChanged);
			this.SliderSkiGrip.ValueChanged = new global::System.Action<global::Magic.Gui.Unity.Controls.Slider>(this.OnSliderChanged);
			this.SliderSkiCarve.ValueChanged = new global::System.Action<global::Magic.Gui.Unity.Controls.Slider>(this.OnSliderChanged);
			// Only ButtonBeginner is null-checked; when it exists, the other three preset buttons
			// are assumed to exist too.
			if (this.ButtonBeginner != null)
			{
				this.ButtonBeginner.OnClick = new global::System.Action<global::Magic.Gui.Unity.Controls.Button>(this.OnBeginnerClicked);
				this.ButtonClassic.OnClick = new global::System.Action<global::Magic.Gui.Unity.Controls.Button>(this.OnClassicClicked);
				this.ButtonExtreme.OnClick = new global::System.Action<global::Magic.Gui.Unity.Controls.Button>(this.OnExtremeClicked);
				this.ButtonAllround.OnClick = new global::System.Action<global::Magic.Gui.Unity.Controls.Button>(this.OnAllroundClicked);
			}
			// Syncs every control with the copied settings before any user input.
			this.RefreshControls();
		}

		/// <summary>
		/// Matches the sender by reference; a button that is none of the four applies no preset but
		/// still refreshes.
		/// </summary>
		private void ApplyPresetForButton(global::Magic.Gui.Unity.Controls.Button m)
		{
			if (m == this.ButtonBeginner)
			{
				this.CurrentSettings.ApplyPreset(SkiSettings.Preset.BEGINNER);
			}
			else if (m == this.ButtonClassic)
			{
				this.CurrentSettings.ApplyPreset(SkiSettings.Preset.CLASSIC);
			}
			else if (m == this.ButtonExtreme)
			{
				this.CurrentSettings.ApplyPreset(SkiSettings.Preset.EXTREME);
			}
			else if (m == this.ButtonAllround)
			{
				this.CurrentSettings.ApplyPreset(SkiSettings.Preset.ALLROUND);
			}
			this.RefreshControls();
		}

		/// <summary>
		/// Takes the axis m the user changed (0 Speed, 1 Stability, 2 Jump) and the snapshot n
		/// taken before that change. It splits the opposite of the change across the other two axes
		/// in proportion to their old values, then forces the three to sum to exactly 100. Example:
		/// old 40/30/30 with Speed slid to 60 gives a delta of −20, so each other axis gets −10,
		/// yielding 60/20/20.
		/// </summary>
		private void Rebalance(int m, SkiSettings n)
		{
			if (n == null)
			{
				return;
			}
			int[] array = new int[]
			{
				this.CurrentSettings.Speed,
				this.CurrentSettings.Stability,
				this.CurrentSettings.Jump
			};
			int num = (m + 1) % 3;
			int num2 = (m + 2) % 3;
			if (n != null)
			{
				int[] array2 = new int[]
				{
					n.Speed,
					n.Stability,
					n.Jump
				};
				float num3 = (float)array2[num];
				float num4 = (float)array2[num2];
				// If both other axes were zero there are no weights, so the change is split
				// evenly.
				if (num3 + num4 <= 0f)
				{
					num3 = (num4 = 1f);
				}
				float num5 = (float)(array2[m] - array[m]);
				// The cast truncates toward zero, so small deltas can vanish: old 40/30/30 with
				// Speed raised to 41 gives −0.5, which becomes 0 for both axes.
				int num6 = (int)(num5 * num3 / (num3 + num4));
				int num7 = (int)(num5 * num4 / (num3 + num4));
				array[num] = array2[num] + num6;
				array[num2] = array2[num2] + num7;
				if (array[m] + array[num] + array[num2] != 100)
				{
					// Rounding leftovers go to whichever other axis had the larger old value, with
					// ties going to num; in the 41/30/30 case Stability takes −1, giving 41/29/30.
					array[(array2[num] >= array2[num2]) ? num : num2] += 100 - array[m] - array[num] - array[num2];
				}
			}
			// A negative share is moved onto the other axis and the axis is set to 0, so the sum
			// is preserved.
			if (array[num] < 0)
			{
				array[num2] += array[num];
				array[num] = 0;
			}
			else if (array[num2] < 0)
			{
				array[num] += array[num2];
				array[num2] = 0;
			}
			this.CurrentSettings.Speed = array[0];
			this.CurrentSettings.Stability = array[1];
			this.CurrentSettings.Jump = array[2];
		}

		private void OnAdjustButtonClicked(global::Magic.Gui.Unity.Controls.Button m)
		{
			// Snapshot taken before the change, used as Rebalance's reference.
			SkiSettings bn = new SkiSettings(this.CurrentSettings);
			// Axis index for Rebalance: Carve buttons change Speed (0), Grip buttons change
			// Stability (1), Speed buttons change Jump (2).
			int num = 0;
			if (m == this.ButtonCarveMore)
			{
				this.CurrentSettings.Speed++;
			}
			else if (m == this.ButtonCarveLess)
			{
				this.CurrentSettings.Speed--;
			}
			else if (m == this.ButtonGripMore)
			{
				this.CurrentSettings.Stability++;
				num = 1;
			}
			else if (m == this.ButtonGripLess)
			{
				this.CurrentSettings.Stability--;
				num = 1;
			}
			else if (m == this.ButtonSpeedMore)
			{
				this.CurrentSettings.Jump++;
				num = 2;
			}
			else if (m == this.ButtonSpeedLess)
			{
				this.CurrentSettings.Jump--;
				num = 2;
			}
			// Only an overflow is redistributed; lowering a value just leaves the total below 100.
			if (this.CurrentSettings.GetTotal() > 100)
			{
				this.Rebalance(num, bn);
			}
			this.RefreshControls();
		}

		private void OnSliderChanged(global::Magic.Gui.Unity.Controls.Slider m)
		{
			SkiSettings bn = new SkiSettings(this.CurrentSettings);
			// All three values are read back from the sliders, with the carve slider feeding Speed
			// and the speed slider feeding Jump.
			this.CurrentSettings.Speed = (int)this.SliderSkiCarve.Value;
			this.CurrentSettings.Stability = (int)this.SliderSkiGrip.Value;
			this.CurrentSettings.Jump = (int)this.SliderSkiSpeed.Value;
			int num = 0;
			if (m == this.SliderSkiGrip)
			{
				num = 1;
			}
			else if (m == this.SliderSkiSpeed)
			{
				num = 2;
			}
			// Unlike the buttons, a slider move always rebalances, so the total is forced to 100
			// even when it was lower.
			this.Rebalance(num, bn);
			this.RefreshControls();
		}

		private void RefreshControls()
		{
			this.LabelCarveValue.SetText(string.Concat(this.CurrentSettings.Speed));
			this.LabelSpeedValue.SetText(string.Concat(this.CurrentSettings.Jump));
			this.LabelGripValue.SetText(string.Concat(this.CurrentSettings.Stability));
			this.SliderSkiSpeed.Value = (float)this.CurrentSettings.Jump;
			this.SliderSkiGrip.Value = (float)this.CurrentSettings.Stability;
			this.SliderSkiCarve.Value = (float)this.CurrentSettings.Speed;
			// Plus buttons disable at 100 and minus buttons at 0, which bounds button steps to
			// 0..100.
			this.ButtonSpeedMore.SetEnabled(this.CurrentSettings.Jump < 100);
			this.ButtonCarveMore.SetEnabled(this.CurrentSettings.Speed < 100);
			this.ButtonGripMore.SetEnabled(this.CurrentSettings.Stability < 100);
			this.ButtonSpeedLess.SetEnabled(this.CurrentSettings.Jump > 0);
			this.ButtonCarveLess.SetEnabled(this.CurrentSettings.Speed > 0);
			this.ButtonGripLess.SetEnabled(this.CurrentSettings.Stability > 0);
			// The sum label's localized text carries a %sum% placeholder, which is replaced with
			// the current total.
			string text = Localization.Get(this.LabelSum.GetQualifiedId());
			text = text.Replace("%sum%", string.Concat(this.CurrentSettings.GetTotal()));
			this.LabelSum.SetText(text);
		}

		private void OnBeginnerClicked(global::Magic.Gui.Unity.Controls.Button m)
		{
			this.ApplyPresetForButton(m);
		}

		private void OnClassicClicked(global::Magic.Gui.Unity.Controls.Button m)
		{
			this.ApplyPresetForButton(m);
		}

		private void OnExtremeClicked(global::Magic.Gui.Unity.Controls.Button m)
		{
			this.ApplyPresetForButton(m);
		}

		private void OnAllroundClicked(global::Magic.Gui.Unity.Controls.Button m)
		{
			this.ApplyPresetForButton(m);
		}

		[PlatformAttribute(new MagicPlatform[]
		{
		})]
		public Button ButtonAllround;

		[PlatformAttribute(new MagicPlatform[]
		{
		})]
		public Button ButtonBeginner;

		public Button ButtonCarveLess;

		public Button ButtonCarveMore;

		[PlatformAttribute(new MagicPlatform[]
		{
		})]
		public Button ButtonClassic;

		[PlatformAttribute(new MagicPlatform[]
		{
		})]
		public Button ButtonExtreme;

		public Button ButtonGripLess;

		public Button ButtonGripMore;

		public Button ButtonSpeedLess;

		public Button ButtonSpeedMore;

		public Label LabelCarve;

		public Label LabelCarveValue;

		public Label LabelGrip;

		public Label LabelGripValue;

		public Label LabelSpeed;

		public Label LabelSpeedValue;

		public Label LabelSum;

		public Slider SliderSkiCarve;

		public Slider SliderSkiGrip;

		public Slider SliderSkiSpeed;

		/// <summary>
		/// Working copy edited by all handlers and returned by GetSettings.
		/// </summary>
		protected SkiSettings CurrentSettings;

		/// <summary>
		/// Settings from SetSettings, kept unchanged as the comparison point for IsModified.
		/// </summary>
		protected SkiSettings BaselineSettings;
	}
}
