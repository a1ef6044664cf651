/*
 * Forwards each frame's LateUpdate call to an assigned race camera controller.
 */
using UnityEngine;

public class RaceCamerasTrigger : MonoBehaviour
{
	public AmbientAudio.RaceCameraController Target;
	public RaceCamerasTrigger ()
	{
	}

	#region Monobehaviour callbacks
	public void LateUpdate()
	{
		// Skips the frame while no controller is assigned.
		if( Target != null ){
			Target.LateUpdate ();
		}
	}
	#endregion 

}
