/*
 * Bundles one ragdoll joint: its constraint, the parent and child bodies, and the child bone's
 * rotation and offset in the parent bone's frame, which Ragdoll uses to rebuild the constraint
 * frames.
 */
using UnityEngine;

namespace App.Replay
{
    public class JointPair
    {
        public JointPair()
        {
        }

        public bool IsActive;

        public JointConstraint Joint;

        public Geometry.Vector3Data AnchorWorld;

        public Matrix3x3 RelativeRotation;

        public JointConstraint ChildConstraint;

        public RagdollBody ParentBody;

        public Geometry.Vector3Data ParentAnchor;

        public Matrix3x3 InitialRotation;

        public Geometry.Vector3Data InitialOffset;

        public RagdollBody ChildBody;
    }
}
