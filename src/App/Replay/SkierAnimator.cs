/*
 * Poses a skier model through its legacy Unity Animation component, using values placed in the
 * public fields. Update advances smoothed crouch, lean, lateral lean, tuck and sway amounts, first
 * copying each one into a Prev field. Animate takes an interpolation factor alpha and disables
 * every pose and jump clip. It then plays the prepare, start and finish clips on status changes
 * and ramps ActiveBlend while those clips hand over. While airborne it also runs the missed-flag
 * fade. Finally it weights a grid of numbered pose clips and jump clips from values between the
 * Prev and current amounts. AnimatorSnapshot copies this state and the finish clip position so
 * that Restore can return to it.
 */
using System.Collections.Generic;
using UnityEngine;

using App.Globals;

namespace App.Replay {
	
	public class SkierAnimator {
		
		protected const string BindPose = "bind_pose";
		
		protected const string FinishLoose = "finish_loose";
		protected const string FinishLoose2 = "finish_loose2";
		protected const string FinishLoose3 = "finish_loose3";
		
		protected const string FinishWin = "finish_win";
		protected const string FinishWin2 = "finish_win2";
		
		private const float StartBlendDuration = 1f;
		private const float FinishFadeDuration = 0.25f;
		
		protected const string MissedFlagLeft = "missed_flag_left";
		protected const string MissedFlagRight = "missed_flag_right";
		
		protected const string StartAnimation = "start";
		protected const float StartBlendTime = 3.3f;
		protected const float DefaultScale = 1f;
		
		protected const string StartPrepare = "start_prepare";
		
		private const float MissedFlagFadeDuration = 0.25f;
		
		private const float MaxCrouch = 0.85f;
		private const float MidCrouch = 0.7f;
		private const float MinCrouch = 0.1f;
		
		protected const int MaxAnimationIndex = 156;
		protected const int JumpAnimationOffset = 18;
		
		protected const int MinAnimationIndex = 10;
		
		/// <summary>
		/// UpdateState reads the targets and input amounts in these public fields, and Animate
		/// reads the airborne and missed-flag inputs; FinishTriggered is cleared as soon as it is
		/// read while airborne.
		/// </summary>
		public bool AutoLeanEnabled;
		public float TargetLean;
		public bool IsReversed;
		public float TargetSway;
		public float LateralInput;
		public Vector3 Heading;
		public float BalanceInput;
		public float TurnInput;
		public float LastTurnInput;
		public bool FinishTriggered;
		public bool IsMissedLeft;
		public bool IsAirborne;
		public bool UseDynamicSway;
		
		private string FinishAnimationName;
		private string MissedFlagAnimationName;
		private float MissedFlagTimer;
		private FinishBlendState MissedFlagState;
		protected float LeanAmount;
		private float LeanVelocity;
		protected float PrevLeanAmount;
		protected float LeanBase;
		private float FinishFadeTime;
		protected float CrouchAmount;
		protected float PrevCrouchAmount;
		protected float TuckAmount;
		protected AnimationState JumpAnimZero;
		protected AnimationState JumpAnimOne;
		protected AnimationState JumpAnimTwo;
		private AnimationState[] JumpAnimations;
		protected float PrevTuck;
		protected float LateralLean;
		protected float PrevLateralLean;
		private float MissedFlagEndTime;
		protected float ActiveBlend;
		protected SkierBase.SkierStatus LastStatus;
		protected float PrevSmoothedInput;
		protected SkierBase Skier;
		protected AnimationState[] AnimationStates;
		protected GameObject SkierObject;
		protected bool StartDone;
		private float SmoothedTurn;
		private bool HasJumpGrid;
		
		public bool UseAlternateFinish = true;
		private readonly float LeanResponse = 1f;
		private readonly float CrouchResponse = 5f;
		
		private readonly float TuckRate = 0.75f;
		private readonly float TurnResponse = 4f;

		/// <summary>
		/// Lerp rate per second for LateralLean on the ground; a step is capped at 1, so large
		/// deltaTime snaps to the target.
		/// </summary>
		protected float LateralResponse = 1.5f;
		
		/// <summary>
		/// Starts at 0.5, the floor UpdateState keeps it at while UseDynamicSway is on.
		/// </summary>
		private float SmoothedInput = 0.5f;
		
		/// <summary>
		/// Used only for the missed-flag clip, which goes from FadeIn through Blending, Holding and
		/// FadingOut back to Idle.
		/// </summary>
		private enum FinishBlendState
		{
			Idle = 0,
			FadeIn,
			Blending,
			Holding,
			FadingOut
		}

		/// <summary>
		/// The missed-flag state, clip weights and the public input fields other than the three
		/// flags are not captured here.
		/// </summary>
		public struct AnimatorSnapshot
		{
			public bool SavedAlternateFinish;
			
			public bool SavedAirborne;
			public bool SavedDynamicSway;
			
			private string SavedFinishAnimation;

			private float SavedLeanAmount;
			private float SavedLeanVelocity;
			private float SavedPrevLeanAmount;
			private float SavedLeanBase;
			private float SavedFinishFadeTime;
			private float SavedCrouchAmount;
			private float SavedPrevCrouchAmount;
			private float SavedTuckAmount;
			private float SavedPrevTuck;
			private float SavedLateralLean;
			private float SavedPrevLateralLean;
			private float SavedActiveBlend;
			private SkierBase.SkierStatus SavedLastStatus;
			private float SavedSmoothedInput;
			private float SavedPrevSmoothedInput;
			private bool SavedStartDone;
			private float SavedSmoothedTurn;
			private float SavedFinishAnimationTime;

			/// <summary>
			/// A finish clip that is running now is stopped only when the snapshot holds none; the
			/// saved finish clip is then replayed from its saved time at full weight.
			/// </summary>
			public void Restore(SkierAnimator animator)
			{
				animator.UseAlternateFinish = SavedAlternateFinish;
				animator.IsAirborne = SavedAirborne;
				animator.UseDynamicSway = SavedDynamicSway;
				if (!string.IsNullOrEmpty(animator.FinishAnimationName) && string.IsNullOrEmpty(SavedFinishAnimation))
				{
					animator.SkierObject.animation[animator.FinishAnimationName].enabled = false;
					animator.SkierObject.animation[animator.FinishAnimationName].weight = 0f;
					animator.SkierObject.animation.Stop(animator.FinishAnimationName);
				}
				
				animator.FinishAnimationName = SavedFinishAnimation;
				if (!string.IsNullOrEmpty(SavedFinishAnimation))
				{
					animator.SkierObject.animation[SavedFinishAnimation].time = SavedFinishAnimationTime;
					animator.SkierObject.animation[SavedFinishAnimation].enabled = true;
					animator.SkierObject.animation[SavedFinishAnimation].weight = 1f;
					animator.SkierObject.animation.Play(SavedFinishAnimation);
				}
				
				animator.LeanAmount = SavedLeanAmount;
				animator.LeanVelocity = SavedLeanVelocity;
				animator.PrevLeanAmount = SavedPrevLeanAmount;
				animator.LeanBase = SavedLeanBase;
				animator.FinishFadeTime = SavedFinishFadeTime;
				animator.CrouchAmount = SavedCrouchAmount;
				animator.PrevCrouchAmount = SavedPrevCrouchAmount;
				animator.TuckAmount = SavedTuckAmount;
				animator.PrevTuck = SavedPrevTuck;
				animator.LateralLean = SavedLateralLean;
				animator.PrevLateralLean = SavedPrevLateralLean;
				animator.ActiveBlend = SavedActiveBlend;
				animator.LastStatus = SavedLastStatus;
				animator.SmoothedInput = SavedSmoothedInput;
				animator.PrevSmoothedInput = SavedPrevSmoothedInput;
				animator.StartDone = SavedStartDone;
				animator.SmoothedTurn = SavedSmoothedTurn;
			}

			public void Capture(SkierAnimator animator)
			{
				SavedAlternateFinish = animator.UseAlternateFinish;
				SavedAirborne = animator.IsAirborne;
				SavedDynamicSway = animator.UseDynamicSway;
				SavedFinishAnimation = animator.FinishAnimationName;
				// The clip time is read only when a finish name is set; otherwise the saved time
				// keeps its old value and Restore does not use it.
				if (!string.IsNullOrEmpty(SavedFinishAnimation))
				{
					SavedFinishAnimationTime = animator.SkierObject.animation[SavedFinishAnimation].time;
				}
				
				SavedLeanAmount = animator.LeanAmount;
				SavedLeanVelocity = animator.LeanVelocity;
				SavedPrevLeanAmount = animator.PrevLeanAmount;
				SavedLeanBase = animator.LeanBase;
				SavedFinishFadeTime = animator.FinishFadeTime;
				SavedCrouchAmount = animator.CrouchAmount;
				SavedPrevCrouchAmount = animator.PrevCrouchAmount;
				SavedTuckAmount = animator.TuckAmount;
				SavedPrevTuck = animator.PrevTuck;
				SavedLateralLean = animator.LateralLean;
				SavedPrevLateralLean = animator.PrevLateralLean;
				SavedActiveBlend = animator.ActiveBlend;
				SavedLastStatus = animator.LastStatus;
				SavedSmoothedInput = animator.SmoothedInput;
				SavedPrevSmoothedInput = animator.PrevSmoothedInput;
				SavedStartDone = animator.StartDone;
				SavedSmoothedTurn = animator.SmoothedTurn;
			}
		}

		/// <summary>
		/// Clips named "10" to "156" that exist are packed in order, so an index into
		/// AnimationStates is its position among the found clips, not its name minus 10.
		/// </summary>
		public SkierAnimator(SkierBase skier)
		{
			Skier = skier;
			SkierObject = Skier.Setup.SkierAnimationRoot.gameObject;
			List<AnimationState> list = new List<AnimationState>();
			for (int i = 10; i <= 156; i++)
			{
				if (SkierObject.animation[i.ToString()] != null)
				{
					list.Add(SkierObject.animation[i.ToString()]);
				}
			}
			
			AnimationStates = list.ToArray();
			// The presence of "jump0_0" selects the nine-clip jump grid; otherwise BlendPose uses
			// the three single jump clips.
			if (SkierObject.animation.GetClip("jump0_0") != null)
			{
				HasJumpGrid = true;
				List<AnimationState> jumpList = new List<AnimationState>();
				for (int j = 0; j < 3; j++)
				{
					for (int k = 0; k < 3; k++)
					{
						// Stored at j*3+k, which matches BlendPose's lookup of
						// sideIndex*3+crouchIndex.
						jumpList.Add(SkierObject.animation["jump" + j + "_" + k]);
					}
				}
				
				JumpAnimations = jumpList.ToArray();
			}
			else
			{
				JumpAnimZero = SkierObject.animation["jump0"];
				JumpAnimOne = SkierObject.animation["jump1"];
				JumpAnimTwo = SkierObject.animation["jump2"];
			}
			Reset();
		}

		public float UprightAmount
		{
			get { return 1f - CrouchAmount; }
		}

		/// <summary>
		/// Animate calls this first each frame, so only clips that BlendPose enables again in the
		/// same frame keep any weight. The single jump clips also get speed 0, so they stay at the
		/// time BlendPose sets.
		/// </summary>
		public void DisableAllAnimations()
		{
			AnimationState[] animationStates = AnimationStates;
			foreach (AnimationState animationState in animationStates)
			{
				animationState.enabled = false;
				animationState.weight = 0f;
			}

			if (HasJumpGrid)
			{
				for (int i = 0; i < JumpAnimations.Length; i++)
				{
					JumpAnimations[i].enabled = false;
					JumpAnimations[i].weight = 0f;
				}
			}
			else
			{
				JumpAnimZero.weight = 0f;
				JumpAnimZero.enabled = false;
				JumpAnimZero.speed = 0f;
				JumpAnimOne.weight = 0f;
				JumpAnimOne.enabled = false;
				JumpAnimOne.speed = 0f;
				JumpAnimTwo.weight = 0f;
				JumpAnimTwo.enabled = false;
				JumpAnimTwo.speed = 0f;
			}
		}

		public float GetLateralLean()
		{
			return LateralLean;
		}

		/// <summary>
		/// alpha blends the Prev values with the current values from the last UpdateState;
		/// deltaTime drives only the start, finish and missed-flag fades here.
		/// </summary>
		public void Animate(float deltaTime, float alpha)
		{
			DisableAllAnimations();
			SkierBase.SkierStatus status = Skier.GetStatus();
			// Crash states stop the special clips and skip posing, so none of the pose or jump
			// clips get weight.
			if (status == SkierBase.SkierStatus.CRASHING || status == SkierBase.SkierStatus.FINISHEDCRASH)
			{
				StopSpecialAnimations();
				return;
			}

			// The branch runs once per status transition, because LastStatus is updated right
			// after it.
			if (status != LastStatus)
			{
				if (status == SkierBase.SkierStatus.BEFORE_START)
				{
					ActiveBlend = 0f;
					SkierObject.animation[StartPrepare].enabled = true;
					SkierObject.animation[StartPrepare].weight = 1f;
					SkierObject.animation.Play(StartPrepare);
				}
				else if (status == SkierBase.SkierStatus.STARTANIMATION)
				{
					ActiveBlend = 0f;
					SkierObject.animation.Stop(StartPrepare);
					SkierObject.animation[StartPrepare].enabled = false;
					SkierObject.animation[StartPrepare].weight = 0f;
					SkierObject.animation[StartAnimation].enabled = true;
					SkierObject.animation[StartAnimation].weight = 1f;
					SkierObject.animation.Play(StartAnimation);
				}
				else if (status == SkierBase.SkierStatus.RACING)
				{
					// Entering RACING straight from the enum's zero value skips the start clip, so
					// the pose grid gets full weight at once.
					if (LastStatus == default(SkierBase.SkierStatus))
					{
						ActiveBlend = 1f;
						StartDone = true;
					}
				}
				else if (status == SkierBase.SkierStatus.FINISHANIMATION)
				{
					FinishFadeTime = 0f;
					ActiveBlend = 0f;
					// When airborne, the finish clip is picked at random: one of two win clips or
					// one of three loose clips, depending on UseAlternateFinish. Otherwise the
					// first clip of that set is used.
					if (IsAirborne)
					{
						if (UseAlternateFinish)
						{
							int winIndex = UnityEngine.Random.Range(0, 2);
							FinishAnimationName = winIndex != 0 ? FinishWin2 : FinishWin;
						}
						else
						{
							int looseIndex = UnityEngine.Random.Range(0, 3);
							switch (looseIndex)
							{
							case 0:
								FinishAnimationName = FinishLoose;
								break;
							case 1:
								FinishAnimationName = FinishLoose2;
								break;
							case 2:
								FinishAnimationName = FinishLoose3;
								break;
							}
						}
					}
					else
					{
						FinishAnimationName = !UseAlternateFinish ? FinishLoose : FinishWin;
					}

					SkierObject.animation[FinishAnimationName].enabled = true;
					SkierObject.animation[FinishAnimationName].weight = 1f;
					SkierObject.animation.Play(FinishAnimationName);
				}
			}

			LastStatus = status;
			// Relies on the enum order, covering every status from STARTANIMATION on. After 3.3 s
			// of the start clip, ActiveBlend grows by 1 per second; at 3.8 s it is 0.5 and the
			// start clip's weight is also 0.5. When the clip stops playing, the blend goes
			// straight to 1.
			if (LastStatus >= SkierBase.SkierStatus.STARTANIMATION && !StartDone)
			{
				if (SkierObject.animation.IsPlaying(StartAnimation))
				{
					float startTime = SkierObject.animation[StartAnimation].time;
					if (startTime > StartBlendTime)
					{
						ActiveBlend = (startTime - StartBlendTime) / 1f;
						ActiveBlend = Mathf.Min(ActiveBlend, 1f);
						SkierObject.animation[StartAnimation].weight = 1f - ActiveBlend;
					}
				}
				else
				{
					SkierObject.animation[StartAnimation].enabled = false;
					SkierObject.animation[StartAnimation].weight = 0f;
					ActiveBlend = 1f;
					StartDone = true;
				}
			}

			// The finish clip fades in over 0.25 s while the pose grid fades out. After 0.1 s the
			// fade is 0.4 and ActiveBlend is 0.6.
			if (status == SkierBase.SkierStatus.FINISHANIMATION && FinishFadeTime < 0.25f)
			{
				FinishFadeTime += deltaTime;
				FinishFadeTime = Mathf.Min(0.25f, FinishFadeTime);
				float fade = 4f * FinishFadeTime;
				SkierObject.animation[FinishAnimationName].weight = fade;
				ActiveBlend = 1f - fade;
			}

			// A trigger starts a new missed-flag clip only when none is running; a trigger that
			// arrives mid-sequence is cleared and lost. The sequence advances only while airborne.
			if (IsAirborne)
			{
				if (FinishTriggered)
				{
					FinishTriggered = false;
					if (MissedFlagState == FinishBlendState.Idle)
					{
						MissedFlagState = FinishBlendState.FadeIn;
						MissedFlagAnimationName = !IsMissedLeft ? MissedFlagRight : MissedFlagLeft;
					}
				}
				UpdateMissedFlag(deltaTime);
			}

			// With ActiveBlend at 0, the pose and jump clips stay disabled from
			// DisableAllAnimations.
			if (ActiveBlend > 0f)
			{
				BlendPose(deltaTime, alpha);
			}
		}

		/// <summary>
		/// Each Prev value is set equal to its current value, so the next blend does not jump;
		/// TuckAmount, LeanVelocity and SmoothedInput are left as they are.
		/// </summary>
		public void Reset()
		{
			LeanAmount = 0f;
			PrevLeanAmount = LeanAmount;
			LeanBase = 0f;
			LateralLean = 0f;
			PrevLateralLean = LateralLean;
			CrouchAmount = 0.5f;
			PrevCrouchAmount = CrouchAmount;
			SmoothedTurn = 0f;
			StopSpecialAnimations();
		}

		public void Update(float detlaTime)
		{
			UpdateState(detlaTime);
		}

		/// <summary>
		/// Maps a 0..1 target to a crouch amount. Below 0.5 it eases out up to 0.7; for example,
		/// 0.25 gives 0.7*(1-0.5²) = 0.525. Above 0.5 it rises linearly from 0.7 to 0.85; for
		/// example, 0.75 gives 0.775.
		/// </summary>
		private float CurveCrouch(float lean)
		{
			float result;
			if (lean < 0.5f)
			{
				float rise = 1f - lean * 2f;
				rise = 1f - rise * rise;
				result = rise * 0.7f;
			}
			else
			{
				float blend = (lean - 0.5f) * 2f;
				result = 0.85f * blend + 0.7f * (1f - blend);
			}
			return result;
		}
		

		/// <summary>
		/// Also returns the missed-flag sequence to Idle; the missed-flag clip is touched only if a
		/// name was ever picked.
		/// </summary>
		private void StopSpecialAnimations()
		{
			SkierObject.animation.Stop(StartPrepare);
			SkierObject.animation.Stop(StartAnimation);
			SkierObject.animation.Stop(BindPose);
			if (!string.IsNullOrEmpty(MissedFlagAnimationName))
			{
				SkierObject.animation.Stop(MissedFlagAnimationName);
				SkierObject.animation[MissedFlagAnimationName].weight = 0f;
				SkierObject.animation[MissedFlagAnimationName].enabled = false;
			}

			MissedFlagState = FinishBlendState.Idle;
		}
		
		/// <summary>
		/// The missed-flag clip is not among the pose or jump clips, so DisableAllAnimations leaves
		/// its weight alone and only this method changes it.
		/// </summary>
		private void UpdateMissedFlag(float deltaTime)
		{
			if (MissedFlagState == FinishBlendState.Idle)
			{
				return;
			}

			switch (MissedFlagState)
			{
			// A one-frame setup: the clip starts at weight 0 and the hold is set to end one second
			// before the clip's length.
			case FinishBlendState.FadeIn:
				MissedFlagState = FinishBlendState.Blending;
				MissedFlagTimer = 0.25f;
				SkierObject.animation[MissedFlagAnimationName].enabled = true;
				SkierObject.animation[MissedFlagAnimationName].weight = 0f;
				MissedFlagEndTime = SkierObject.animation[MissedFlagAnimationName].length - 1f;
				SkierObject.animation.Play(MissedFlagAnimationName);
				break;
			// Weight ramps up over 0.25 s; after 0.1 s the timer is 0.15 and the weight is 0.4.
			case FinishBlendState.Blending:
				MissedFlagTimer -= deltaTime;
				if (0f >= MissedFlagTimer)
				{
					MissedFlagTimer = 0f;
					MissedFlagState = FinishBlendState.Holding;
				}
				float fadeIn = 1f - MissedFlagTimer / 0.25f;
				SkierObject.animation[MissedFlagAnimationName].weight = fadeIn;
				break;
			case FinishBlendState.Holding:
			{
				bool playing = SkierObject.animation.IsPlaying(MissedFlagAnimationName);
				if (!playing || SkierObject.animation[MissedFlagAnimationName].time >= MissedFlagEndTime)
				{
					MissedFlagState = FinishBlendState.FadingOut;
					// A clip that is still playing fades out over 1 s; one that has already
					// stopped gets a zero timer and is disabled on the next frame.
					MissedFlagTimer = (playing ? 1f : 0f);
				}
				break;
			}
			case FinishBlendState.FadingOut:
				MissedFlagTimer -= deltaTime;
				if (0f >= MissedFlagTimer)
				{
					MissedFlagTimer = 0f;
					MissedFlagState = FinishBlendState.Idle;
					SkierObject.animation[MissedFlagAnimationName].weight = 0f;
					SkierObject.animation[MissedFlagAnimationName].enabled = false;
				}
				else
				{
					float fadeOut = MissedFlagTimer / 1f;
					SkierObject.animation[MissedFlagAnimationName].weight = fadeOut;
				}
				break;
			}
		}
		
		/// <summary>
		/// The Prev copies must come first, because BlendPose interpolates from them toward the
		/// values computed below.
		/// </summary>
		private void UpdateState(float deltaTime)
		{
			PrevCrouchAmount = CrouchAmount;
			PrevLateralLean = LateralLean;
			PrevLeanAmount = LeanAmount;
			PrevTuck = TuckAmount;
			PrevSmoothedInput = SmoothedInput;
			if (!IsAirborne)
			{
				// Crouch lerps toward TargetLean at 5 per second. With deltaTime 0.02 the step is
				// 0.1, so 0.5 toward 1 becomes 0.55.
				float targetCrouch = TargetLean;
				if (targetCrouch != CrouchAmount)
				{
					float crouchStep = Mathf.Min(CrouchResponse * deltaTime, 1f);
					CrouchAmount = Mathf.Lerp(CrouchAmount, targetCrouch, crouchStep);
					CrouchAmount = Mathf.Min(CrouchAmount, 1f);
					CrouchAmount = Mathf.Max(CrouchAmount, 0f);
				}

				// SmoothedTurn moves toward TurnInput by at most 4 per second, 0.08 at deltaTime
				// 0.02, and lands exactly on the target when it is closer than one step.
				if (SmoothedTurn != TurnInput)
				{
					float turnStep = TurnResponse * deltaTime;
					turnStep *= ((!(SmoothedTurn < TurnInput)) ? -1f : 1f);
					float turnGap = TurnInput - SmoothedTurn;
					if (Mathf.Abs(turnGap) < Mathf.Abs(turnStep))
					{
						turnStep = turnGap;
					}
					SmoothedTurn += turnStep;
					SmoothedTurn = Mathf.Clamp(SmoothedTurn, -1f, 1f);
				}

				// Whichever of BalanceInput and SmoothedTurn has the larger magnitude drives lean
				// through that magnitude and lateral lean through its sign.
				float balance = BalanceInput;
				float balanceMagnitude = Mathf.Abs(BalanceInput);
				float turnMagnitude = Mathf.Abs(SmoothedTurn);
				if (balanceMagnitude < turnMagnitude)
				{
					balanceMagnitude = turnMagnitude;
					balance = SmoothedTurn;
				}

				if (balanceMagnitude != LeanAmount)
				{
					// Lean falls twice as fast as it rises and never drops below 0.3 on the
					// ground.
					float response = ((!(balanceMagnitude < LeanAmount)) ? LeanResponse : (LeanResponse * 2f));
					float leanStep = Mathf.Min(response * deltaTime, 1f);
					LeanAmount = Mathf.Lerp(LeanAmount, balanceMagnitude, leanStep);
					LeanAmount = Mathf.Min(LeanAmount, 1f);
					LeanAmount = Mathf.Max(LeanAmount, 0.3f);
				}

				// Equal to balance minus TargetSway.
				float lateralTarget = (TargetSway - balance) * -1f;
				if (lateralTarget != LateralLean)
				{
					float lateralStep = Mathf.Min(LateralResponse * deltaTime, 1f);
					LateralLean = Mathf.Lerp(LateralLean, lateralTarget, lateralStep);
					LateralLean = Mathf.Min(LateralLean, 1f);
					LateralLean = Mathf.Max(LateralLean, -1f);
				}
			}
			else
			{
				// Airborne lean accelerates instead of lerping. With no turn input, LeanVelocity
				// restarts from 0 and falls 0.5 per second, shrinking lean in proportion. With
				// input, it grows 0.2 per second and pulls lean toward 1. Lean is then kept in
				// 0..0.7.
				bool turningLeft = TurnInput < 0f || BalanceInput < -0.3f;
				bool turningRight = TurnInput > 0f || BalanceInput > 0.3f;
				if (!turningLeft && !turningRight)
				{
					if (LeanVelocity > 0f)
					{
						LeanVelocity = 0f;
					}

					LeanVelocity -= deltaTime * 0.5f;
					LeanAmount += LeanAmount * LeanVelocity;
					LeanVelocity = Mathf.Max(LeanVelocity, -1f);
				}
				else
				{
					if (LeanVelocity < 0f)
					{
						LeanVelocity = 0f;
					}

					LeanVelocity += deltaTime * 0.2f;
					LeanAmount += (1f - LeanAmount) * LeanVelocity;
					LeanVelocity = Mathf.Min(LeanVelocity, 1f);
				}
				LeanAmount = Mathf.Min(LeanAmount, 0.7f);
				LeanAmount = Mathf.Max(LeanAmount, 0f);
				// In the air, lateral lean snaps to the negated TargetSway instead of easing.
				float swayTarget = TargetSway * -1f;
				if (swayTarget != LateralLean)
				{
					LateralLean = swayTarget;
					LateralLean = Mathf.Min(LateralLean, 1f);
					LateralLean = Mathf.Max(LateralLean, -1f);
				}
				// With AutoLeanEnabled, crouch rises 0.8 per second, four times faster below 0.5;
				// at deltaTime 0.02, 0.3 becomes 0.364. Otherwise it follows CurveCrouch. The
				// result is kept in 0.1..0.85.
				float crouchTarget = ((!AutoLeanEnabled) ? CurveCrouch(TargetLean) : (PrevCrouchAmount + deltaTime * 0.8f * ((PrevCrouchAmount < 0.5f) ? 4f : 1f)));
				if (crouchTarget != CrouchAmount)
				{
					CrouchAmount = crouchTarget;
					CrouchAmount = Mathf.Min(CrouchAmount, 0.85f);
					CrouchAmount = Mathf.Max(CrouchAmount, 0.1f);
				}
			}

			// Tuck rises 1.5 per second while IsReversed is set and falls 3 per second otherwise,
			// staying in 0..1.
			TuckAmount += ((!IsReversed) ? (-TuckRate * deltaTime * 4f) : (TuckRate * deltaTime * 2f));
			TuckAmount = Mathf.Min(TuckAmount, 1f);
			TuckAmount = Mathf.Max(TuckAmount, 0f);
			if (UseDynamicSway)
			{
				// Exponential average taking 3% of the new lateral input magnitude each step, kept
				// in 0.5..1.
				SmoothedInput = SmoothedInput * 0.97f + 0.03f * Mathf.Abs(LateralInput);
				SmoothedInput = Mathf.Max(SmoothedInput, 0.5f);
				SmoothedInput = Mathf.Min(SmoothedInput, 1f);
			}
		}

		/// <summary>
		/// Weights a grid of pose clips by interpolation along several axes. The index is crouch +
		/// side*3 + lean*9, plus sway*18 with dynamic sway or a fixed 18 without it. Along each
		/// axis two neighbouring cells share weight w and 1-w; each loop flips its weight after
		/// every pass, so the products sum to (1-tuck)*ActiveBlend.
		/// </summary>
		private void BlendPose(float deltaTime, float alpha)
		{
			float crouch = Mathf.Lerp(PrevCrouchAmount, CrouchAmount, alpha);
			float lateral = Mathf.Lerp(PrevLateralLean, LateralLean, alpha);
			float lean = Mathf.Lerp(PrevLeanAmount, LeanAmount, alpha);
			float tuck = Mathf.Lerp(PrevTuck, TuckAmount, alpha);
			float sway = Mathf.Lerp(SmoothedInput, PrevSmoothedInput, alpha);
			// Side cell 0 is full negative, 1 is centre and 2 is full positive. A lateral lean of
			// -0.25 gives cell 0 a weight of 0.25 and cell 1 a weight of 0.75.
			float sideWeight = (!(lateral < 0f)) ? (1f - lateral) : (-lateral);
			int sideStride = 3;
			int sideBase = (lateral < 0f) ? 0 : 1;
			float crouchWeight = crouch;
			int crouchBase;
			int crouchStride = 1;
			if (IsAirborne)
			{
				// Airborne crouch uses three cells spaced at 0.5. A crouch of 0.7 scales to 1.4,
				// which gives cell 1 a weight of 0.6 and cell 2 a weight of 0.4.
				float scaled = 2 * crouchWeight;
				crouchBase = (scaled <= 1f) ? 0 : 1;
				crouchWeight = 1f - (scaled - crouchBase);
			}
			else
			{
				// Ground crouch places cell 1 at one third. A crouch of 0.5 scales to 1.5, which
				// gives cell 1 a weight of 0.75 and cell 2 a weight of 0.25.
				float scaled = 3 * crouchWeight;
				crouchBase = (scaled <= 1f) ? 0 : 1;
				float range = (!(scaled <= 1f)) ? 2f : 1f;
				crouchWeight = 1f - (scaled - crouchBase) / range;
			}

			float initialCrouchWeight = crouchWeight;
			float leanOffset = 0f;
			float leanWeight = 1f - (lean + leanOffset);
			int leanStride = 9;
			float swayWeight = 1f - sway;
			int swayStride = JumpAnimationOffset;
			for (int leanIndex = 0; leanIndex <= 1; leanIndex++)
			{
				for (int crouchIndex = crouchBase; crouchIndex <= crouchBase + 1; crouchIndex++)
				{
					for (int sideIndex = sideBase; sideIndex <= sideBase + 1; sideIndex++)
					{
						int swayIndex = 0;
						while (swayIndex <= ((!UseDynamicSway) ? 0 : 1))
						{
							int index = crouchIndex * crouchStride + sideIndex * sideStride + leanIndex * leanStride;
							float weight = sideWeight * crouchWeight * leanWeight * (1f - tuck) * ActiveBlend;
							if (UseDynamicSway)
							{
								index += swayIndex * swayStride;
								weight *= swayWeight;
							}
							else
							{
								index += JumpAnimationOffset;
							}

							if (index < AnimationStates.Length)
							{
								AnimationState animationState = AnimationStates[index];
								if (weight > 0f)
								{
									animationState.enabled = true;
									// Clip time is pinned, so each clip acts as a still pose:
									// frame 1 on the ground and frame 0 in the air.
									animationState.time = (!IsAirborne) ? 1f : 0f;
									animationState.weight = weight;
								}
							}
							else
							{
								Global.LogErrorMessage("Animation not found: " + index, null);
							}

							swayWeight = 1f - swayWeight;
							swayIndex++;
						}

						sideWeight = 1f - sideWeight;
					}

					crouchWeight = 1f - crouchWeight;
				}

				leanWeight = 1f - leanWeight;
			}

			// Whatever weight tuck takes from the pose grid goes to the jump clips.
			if (tuck > 0f)
			{
				if (!HasJumpGrid)
				{
					// Half the lateral lean splits weight between the centre and side jump clips;
					// a lateral lean of 0.6 gives the centre 0.7 and JumpAnimTwo 0.3.
					float jumpTime = (!IsAirborne) ? (crouch * 0.1f) : (crouch * 0.5f);
					float halfLateral = lateral / 2f;
					float centerWeight = 1f - Mathf.Abs(halfLateral);
					float leftWeight = Mathf.Max(0f - halfLateral, 0f);
					float rightWeight = Mathf.Max(halfLateral, 0f);
					if (centerWeight > 0f)
					{
						JumpAnimOne.time = jumpTime;
						JumpAnimOne.weight = centerWeight * tuck * ActiveBlend;
						JumpAnimOne.enabled = true;
					}

					if (leftWeight > 0f)
					{
						JumpAnimZero.time = jumpTime;
						JumpAnimZero.weight = leftWeight * tuck * ActiveBlend;
						JumpAnimZero.enabled = true;
					}

					if (rightWeight > 0f)
					{
						JumpAnimTwo.time = jumpTime;
						JumpAnimTwo.weight = rightWeight * tuck * ActiveBlend;
						JumpAnimTwo.enabled = true;
					}
				}
				else
				{
					// The weights are rebuilt from lateral lean and the saved crouch weight,
					// because the loops above left them flipped.
					sideWeight = (!(lateral < 0f)) ? (1f - lateral) : (-lateral);
					crouchWeight = initialCrouchWeight;
					for (int sideIndex = sideBase; sideIndex <= sideBase + 1; sideIndex++)
					{
						for (int crouchIndex = crouchBase; crouchIndex <= crouchBase + 1; crouchIndex++)
						{
							float weight = sideWeight * crouchWeight * tuck * ActiveBlend;
							int index = sideIndex * 3 + crouchIndex;
							if (index < JumpAnimations.Length)
							{
								AnimationState jumpState = JumpAnimations[index];
								if (weight > 0f)
								{
									jumpState.enabled = true;
									jumpState.time = 0f;
									jumpState.weight = weight;
								}
							}
							else
							{
								Global.LogErrorMessage("Jump Animation not found: jump" + sideIndex + "_" + crouchIndex, null);
							}

							crouchWeight = 1f - crouchWeight;
						}

						sideWeight = 1f - sideWeight;
					}
				}
			}
		}
	}
}
