/*
 * Holds the per-body state Ragdoll builds and reads: the simulated PhysicBody, its build-time
 * centre, axes and bind pose relative to the source bone, the source and target bones it drives,
 * and its links in the body tree. Ragdoll.LinkBodies sets ParentBody, ParentJoint and ChildBodies.
 */
using System.Collections.Generic;
using Geometry;

namespace App.Replay
{
    public class RagdollBody
    {
        public RagdollBody()
        {
            isKinematic = false;
        }

        public PhysicBody PhysicsBody;

        public bool useDamping;

        public Matrix3x3 RotationOffset;

        public BoneNode BoneNode;

        public BoneNode TargetBoneNode;

        public bool isKinematic;

        public Vector3Data TargetOffset;

        public bool isPinned;

        public Vector3Data WorldCenter;

        public Matrix3x3 BodyAxes;

        public Vector3Data LocalOffset;

        public Matrix3x3 BoneRotation;

        public bool isEnabled;

        public bool hasPhysics;

        public BoneNode SourceNode;

        public BoneNode HostNode;

        public Vector3Data AnchorPoint;

        public Matrix3x3 InitialRotation;

        public RagdollBody ParentBody;

        public JointPair ParentJoint;

        public Matrix3x3 BindPose;

        public Vector3Data BindOffset;

        public BoneNode ParentNode;

        public List<RagdollBody> ChildBodies = new List<RagdollBody>();
    }
}
