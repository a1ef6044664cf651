/*
 * Launches a gravity-driven physics sphere from this object's position and rotation each time Q is
 * pressed.
 */
using UnityEngine;

namespace AmbientAudio
{
    public class SphereLauncher : MonoBehaviour
    {
        bool m_ApplyPressed;
        public void Update()
        {   
            // GetKeyDown is true only on the press frame, so the flag set here lets the else
            // branch spawn one sphere on the following frame.
            if (Input.GetKeyDown("q") && !m_ApplyPressed)
            {
                m_ApplyPressed = true;
            }
            else if (!Input.GetKeyDown("q") && m_ApplyPressed)
            {
                m_ApplyPressed = false;
                GameObject pill = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                pill.transform.position = transform.position;
                pill.transform.localRotation = transform.rotation;
                pill.AddComponent(typeof(Rigidbody));
                pill.rigidbody.isKinematic = false;
                pill.rigidbody.useGravity = true;
                // Pushes along the sphere's local z, which matches this object's forward.
                pill.rigidbody.AddRelativeForce(0, 0, 1000);
            }
        }
    }
}
