/*
 * A Button that keeps a selected state shared with other radio buttons that have the same
 * GroupName anywhere under the root control. Selecting one through SetEnabled deselects the others
 * of its group by walking the tree. OnPositionChanged recomputes whether a button has any group
 * partner and stores the result in IsFirstInGroup, which both selection and click handling
 * consult. Selected buttons draw with a separate style built from the active background or a
 * selected skin.
 */
using System;
using System.Linq;
using System.Xml;
using LightmapTransfer;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	public class RadioButton : Button
	{
		public string GroupName;
		/// <summary>
		/// True when GroupName is empty or no other RadioButton under the root shares it. Such a
		/// button toggles on every click and never deselects others.
		/// </summary>
		public bool IsFirstInGroup;
		private bool _isSelected;
		private GUIStyle _selectedStyle;

		private RadioButton(ServiceLocator application, XmlNode data) : base(application, data)
		{
			GuiReader.TryGetAttribute(data, "groupName", out this.GroupName, string.Empty);
			GuiReader.TryGetBool(data, "selected", out this._isSelected, false);
			
			string skinSelected;
			GuiReader.TryGetAttribute(data, "selectedSkin", out skinSelected, string.Empty);
			string selectedColor;
			GuiReader.TryGetAttribute(data, "selectedColor", out selectedColor, string.Empty);

			// The selected style copies the normal style and shows the active background in its
			// normal and hover states. A loaded selectedSkin image replaces that background, and
			// only then does selectedColor set the text colour.
			Texture2D sprite = GuiHelper.CreateImage(this.GetState(), skinSelected, true);
			this._selectedStyle = new GUIStyle(this.style);
			this._selectedStyle.normal.background = this.style.active.background;
			this._selectedStyle.hover.background = this.style.active.background;
			if (sprite != null)
			{
				this._selectedStyle.normal.background = sprite;
				this._selectedStyle.hover.background = sprite;
				if(!string.IsNullOrEmpty(selectedColor)) {
					this._selectedStyle.hover.textColor = this._selectedStyle.normal.textColor = GuiHelper.GetColor(selectedColor);
				}
			}
		}

		public RadioButton(RadioButton toggle)
			: base(toggle)
		{
		}
		
		//
		// Public Properties
		//
		
		// whether this radio button is selected
		public bool IsSelected()
		{
			return this._isSelected;
		}

		// selects or deselects this radio button
		public new void SetEnabled(bool value)
		{
			// Hides Button.SetEnabled: it changes selection, not enabled state, and acts only on a
			// real change. Deselecting a partner calls this with false, which never triggers a
			// further search.
			if (this._isSelected != value)
			{
				this._isSelected = value;
				if (this._isSelected && !this.IsFirstInGroup)
				{ 
					this.DeselectOthersInGroup(this.GetRoot());
				}
			}
		}

		protected override void Draw2()
		{
			if (!this.IsEffectivelyEnabled() || this.GetState().IsTransitioning() || ServiceLocator.IsInputBlocked())
			{
				// Without a DisabledStyle, an inactive button falls through and is drawn normally.
				if (this.DisabledStyle != null)
				{
					GUI.enabled = true;
					GUI.Box(this.bounds, this.GetText(), this.DisabledStyle);
					return;
				}
			}
			// An occluded button is drawn as a plain label and ignores clicks.
			if (this.isOccluded)
			{
				GUI.enabled = true;
				GUI.Label(this.bounds, this.GetText(), this.style);
				this.DrawTextShadow(this.style);
				return;
			}
			GUI.enabled = (GUI.enabled && !ServiceLocator.IsInputBlocked());
			GUI.SetNextControlName(this.GetId());
			bool x = GUI.Button(this.bounds, new GUIContent(this.GetText(), this.tooltipText), !this.IsSelected() ? this.ApplyFocusStyle(this.style) : this._selectedStyle);
			this.DrawTextShadow(this.style);
			
			if (x && !ServiceLocator.IsClickHandled())
			{
				// A click always acts on an unselected or groupless button. Clicking an already
				// selected group member acts only while an action is pending and the mouse is over
				// the button, and then deselects it.
				bool forceTrigger = (x && (!this.IsSelected())) || this.IsFirstInGroup;
				if (forceTrigger || (ActionQueue.PendingAction != null && this.IsMouseOver()))
				{
					this.SetEnabled(!this.IsSelected());

					if (this.OnClick != null)
					{
						// OnClick is queued as the pending action instead of being called during
						// drawing.
						ActionQueue.PendingAction = new Action(this.InvokeOnClick);
					}

					if (!string.IsNullOrEmpty(this.ClickSound))
					{
						GameObject soundObj = GameObject.Find(this.ClickSound);
						if (soundObj != null && soundObj.audio != null && soundObj.audio.clip != null)
						{
							soundObj.audio.PlayOneShot(soundObj.audio.clip);
						}
					}
				}
			}
		}

		protected override void OnPositionChanged(int x, int y, bool force)
		{
			base.OnPositionChanged(x, y, force);
			
			// The whole tree from the root is searched each time the position changes.
			this.IsFirstInGroup = (string.IsNullOrEmpty(this.GroupName)) || (!this.HasOtherGroupMember(this, this.GetRoot()));
		}

		public override void SetSkins(string skin, string extension)
		{
			base.SetSkins(skin, extension);
			this._selectedStyle = new GUIStyle(this.style);
			
			// Looks for a texture named after the skin with "Selected" appended, falling back to
			// the active background.
			string skinSelectedSkin = "Textures/" + skin + "Selected" + "." + extension;
			Texture2D sprite = GuiHelper.CreateImage(this.GetState(), skinSelectedSkin, false);
			
			this._selectedStyle.normal.background = sprite ?? this.style.active.background;
			this._selectedStyle.hover.background = sprite ?? this.style.active.background;
		}

		//
		// Radio Methods
		//
		
		public override string ToString()
		{
			return  base.ToString() + " groupName " + this.GroupName;
		}

		//
		// Static Methods
		//
		
		public new static Control Create(ServiceLocator application, XmlNode data)
		{
			if (data == null || data.Name != "mx:RadioButton")
			{
				return null;
			}
			else
			{
				return new RadioButton(application, data);
			}
		}

		//
		// RadioButton Methods
		//

		private bool HasOtherGroupMember(RadioButton group, Control control)
		{
			RadioButton g;
			
			// Depth-first search: returns true if the control or any descendant is a RadioButton,
			// other than group, with the same GroupName.
			return ((g = control as RadioButton) != null && g != group && g.GroupName == group.GroupName) || control.GetChildren().Any(x => this.HasOtherGroupMember(group, x));
		}
		
		private void DeselectOthersInGroup(Control root)
		{
			// There is nothing to deselect without a group name or when the button has no partner.
			if (root == null || string.IsNullOrEmpty(this.GroupName) || this.IsFirstInGroup)
			{
				return;
			}
			
			foreach (Control child in root.GetChildren())
			{
				RadioButton radioButton = child as RadioButton;
				if (radioButton != null && radioButton != this && radioButton.IsSelected())
				{
					if (radioButton.GroupName == this.GroupName)
					{
						radioButton.SetEnabled(false);
					}
				}
				// Recurses into every child, so buttons nested at any depth are reached.
				this.DeselectOthersInGroup(child);
			}
		}

		private void InvokeOnClick()
		{
			// Wrapped as a parameterless Action so it can be stored in ActionQueue.PendingAction.
			this.OnClick(this);
		}
	}
}
