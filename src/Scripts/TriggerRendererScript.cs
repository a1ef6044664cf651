/*
 * Shows the renderers of the listed Targets only while this component is enabled, and hides them
 * on Awake and on disable; null entries and objects without a renderer are skipped.
 */
using System.Collections.Generic;
using App.Globals;
using UnityEngine;

public class TriggerRendererScript : AdSlotHost
{
	public List<GameObject> Targets = new List<GameObject>();
	
	public override void Awake ()
	{
		base.Awake ();
		
		// Unity calls Awake before OnEnable, so the targets start hidden and OnEnable then shows
		// them.
		foreach (var current in Targets) {
			if (current != null && current.renderer != null) {
				current.renderer.enabled = false;
			}
		}
	}
	
	public override void OnDisable() {
		foreach (var current in Targets) {
			if (current != null && current.renderer != null) {
				current.renderer.enabled = false;
			}
		}
		// The targets are hidden before the base class's own OnDisable runs.
		base.OnDisable();
	}

	public override void OnEnable ()
	{
		base.OnEnable ();
		
		foreach (var current in Targets) {
			if (current != null && current.renderer != null) {
				current.renderer.enabled = true;
			}
		}
	}
}
