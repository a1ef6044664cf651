/*
 * Shows the signup menu. On entry it blocks input, pushes itself onto the MenuStack, loads the
 * StateMenuSignup layout and wires the button handlers. On exit it pops itself before the base
 * exit runs. Back moves to the next state, Register switches to AgbScreen and Login switches to
 * LoginScreen.
 */
using App.Flow;
using App.Globals;
using App.Requests;
using AssetStreaming;
using Client.Network;
using Configuration;
using Geometry;
using LightmapTransfer;
using ProtoBuf;
using ProtoBuf.Meta;
using System;
using System.Collections.Generic;
using UnityEngine;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Magic.Game.Common;
using Magic.Gui.Unity;

#pragma warning disable 108, 114

namespace App.Registration
{
	public class SignupMenuState : ServiceLocator
	{
		public SignupMenuState()
		{
		}

		public override void OnEnter()
		{
			this.BlocksInput = true;
			Get<MenuStack>().Push(this);
			this.SetScreenState((ScreenState)GuiReader.LoadGui(this, "StateMenuSignup", this.GetGuiStateNames()));
			this.ButtonBack.OnClick = new Action<Magic.Gui.Unity.Controls.Button>(this.OnBackClicked);
			// The back handler is always wired, while the login and register handlers are wired
			// only when both buttons are present.
			if (this.ButtonLogin != null && this.ButtonRegister != null)
			{
				this.ButtonRegister.OnClick = new Action<Magic.Gui.Unity.Controls.Button>(this.OnRegisterClicked);
				this.ButtonLogin.OnClick = new Action<Magic.Gui.Unity.Controls.Button>(this.OnLoginClicked);
			}
		}

		public override void OnExit()
		{
			Get<MenuStack>().Pop(this);
			base.OnExit();
		}

		/// <summary>
		/// Subclasses can return extra GUI state names for LoadGui. The base returns an empty list.
		/// </summary>
		protected virtual List<string> GetGuiStateNames()
		{
			return new List<string>();
		}

		private void OnRegisterClicked(Magic.Gui.Unity.Controls.Button m)
		{
			this.ChangeState<AgbScreen>();
		}

		private void OnBackClicked(Magic.Gui.Unity.Controls.Button m)
		{
			this.NextState();
		}

		private void OnLoginClicked(Magic.Gui.Unity.Controls.Button m)
		{
			this.ChangeState<LoginScreen>();
		}

		public Magic.Gui.Unity.Controls.Button ButtonBack;

		[Platform(new MagicPlatform[] { })]
		public Magic.Gui.Unity.Controls.Button ButtonLogin;

		[Platform(new MagicPlatform[] { })]
		public Magic.Gui.Unity.Controls.Button ButtonRegister;
	}
}
