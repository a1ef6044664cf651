/*
 * Drives a ragdoll over two BoneNode trees of the same skeleton. sourceRoot supplies bone poses
 * for building bodies and joint frames, and targetRoot receives the posed result. Callers add
 * every body with AddBody, then call LinkBodies once to find parents through the transform
 * hierarchy, pick the root body and create joints. SolveJoints and SolveConstraints run the
 * joints. ResetToRest writes body attitudes into bone rotations and pushes targets into the
 * interpolators, and ApplyPose samples those interpolators onto the transforms.
 */
using System.Collections.Generic;
using Circuits;
using Geometry;
using UnityEngine;

namespace App.Replay
{
    public class Ragdoll
    {
        /// <summary>
        /// Set by AddBody. ResetToRest writes body poses into bones only while this is true, and
        /// needs LinkBodies to have set the root body by then.
        /// </summary>
        public bool HasPendingBodies;

        private BoneNode sourceRoot;

        private bool isFrozen;

        private BoneNode targetRoot;

        private RagdollBody rootBody;

        private PhysicsWorld world;

        private bool active;

        private List<RagdollBody> bodies = new List<RagdollBody>();

        private List<JointPair> joints = new List<JointPair>();

        public Ragdoll(PhysicsWorld physicsWorld, BoneNode source, BoneNode target, bool isActive)
        {
            targetRoot = target;
            sourceRoot = source;
            world = physicsWorld;
            isFrozen = false;
            Active = isActive;
        }

        /// <summary>
        /// Setting this restructures the target transforms immediately, including from the
        /// constructor. true makes every target bone a direct child of the root's parent, the space
        /// in which PropagateTargets expresses world targets. false restores the original parents
        /// for local posing.
        /// </summary>
        public bool Active
        {
            get
            {
                return active;
            }
            set
            {
                active = value;
                if (active)
                {
                    BoneNode.Reparent(targetRoot, targetRoot.BoneTransform.parent);
                }
                else
                {
                    BoneNode.Detach(targetRoot);
                }
            }
        }

        /// <summary>
        /// A body spans from the lower bone to the optional upper bone and is centred at their
        /// midpoint. Its up axis runs from lower to upper, and whichever of Right or Back is less
        /// parallel to up completes the basis. Without an upper bone, the body is centred on the
        /// lower bone with identity axes. offset is added in body axes. lowerRef must name a source
        /// bone, or reading its position throws. Example: bones at (0,0,0) and (0,2,0) give centre
        /// (0,1,0) and up (0,1,0).
        /// </summary>
        public RagdollBody AddBody(string lowerRef, string upperRef, Vector3Data offset, float mass, Matrix3x3 initialRotation, Matrix3x3 rotationOffset, bool bias, float lowerLimit, float upperLimit, bool hasLimitedMotor, Vector3Data targetOffset, Vector3Data anchorPoint, bool pinned, bool damping = true)
        {
            BoneNode lower = FindNodeByName(sourceRoot, lowerRef);
            BoneNode upper = null;
            if (!string.IsNullOrEmpty(upperRef))
            {
                upper = FindNodeByName(sourceRoot, upperRef);
            }
            Vector3Data a = new Vector3Data(lower.WorldPosition);
            Vector3Data b = a;
            if (upper != null)
            {
                b = new Vector3Data(upper.WorldPosition);
            }
            Vector3Data center = (a + b) / 2f;
            Matrix3x3 axes = Matrix3x3.Identity();
            Vector3Data up, right, back;
            if (upper != null)
            {
                up = b - a;
                up.NormalizeInPlace();
                right = Vector3Data.Right;
                back = Vector3Data.Back;
                if (Mathf.Abs(right.Dot(up)) < Mathf.Abs(back.Dot(up)))
                {
                    back = right.Cross(up);
                    right = up.Cross(back);
                }
                else
                {
                    right = up.Cross(back);
                    back = right.Cross(up);
                }
                back.NormalizeInPlace();
                right.NormalizeInPlace();
                axes = new Matrix3x3(right, up, back, true);
            }
            center += axes * offset;
            PhysicBody physicBody = new PhysicBody(initialRotation, mass, center, axes);
            RagdollBody result = new RagdollBody();
            result.PhysicsBody = physicBody;
            // BindOffset and BindPose store the lower bone's position and rotation in body axes,
            // so Position + Attitude·BindOffset and Attitude·BindPose recover the bone's world
            // pose from the simulated body, as writeBodyPose does.
            result.BindOffset = axes.Transposed() * (a - center);
            result.InitialRotation = initialRotation;
            result.RotationOffset = rotationOffset;
            result.LocalOffset = a;
            result.isEnabled = true;
            result.WorldCenter = center;
            result.BodyAxes = axes;
            result.useDamping = damping;
            result.BoneRotation = new Matrix3x3(lower.WorldRotation);
            result.BindPose = result.BodyAxes.Transposed() * result.BoneRotation;
            result.BoneNode = lower;
            result.ParentNode = upper;
            result.TargetBoneNode = FindNodeByName(targetRoot, lowerRef);
            result.TargetOffset = targetOffset;
            result.AnchorPoint = anchorPoint;
            result.isPinned = pinned;
            result.hasPhysics = true;
            result.isEnabled = true;
            HasPendingBodies = true;
            bodies.Add(result);
            return result;
        }

        /// <summary>
        /// Needs body.ParentBody set, so it runs from LinkBodies. The anchor is placed at the child
        /// bone's origin. InitialRotation and InitialOffset give the child bone in the parent
        /// bone's frame, and the parent's BindPose and BindOffset carry them into parent body space
        /// as frameA and anchorA. The same frame and point, taken through world space into child
        /// body space, give frameB and anchorB. The constructor's maxImpulse argument receives
        /// parentAnchor.
        /// </summary>
        public JointPair AddJoint(RagdollBody body, Vector3Data parentAnchor, Vector3Data anchorWorld, Vector3Data limits, bool applyToParent)
        {
            JointPair pair = new JointPair();
            joints.Add(pair);
            pair.AnchorWorld = anchorWorld;
            pair.ParentAnchor = parentAnchor;
            pair.ParentBody = body.ParentBody;
            pair.ChildBody = body;
            pair.Joint = new JointConstraint(pair.ParentBody.PhysicsBody, pair.ChildBody.PhysicsBody, limits, parentAnchor, applyToParent);
            pair.InitialRotation = new Matrix3x3(pair.ParentBody.BoneNode.WorldRotation).Transposed() * new Matrix3x3(pair.ChildBody.BoneNode.WorldRotation);
            pair.InitialOffset = new Matrix3x3(pair.ParentBody.BoneNode.WorldRotation).Transposed() * new Vector3Data(pair.ChildBody.BoneNode.WorldPosition - pair.ParentBody.BoneNode.WorldPosition);
            Matrix3x3 frameA = pair.ParentBody.BindPose * pair.InitialRotation;
            Vector3Data anchorA = pair.ParentBody.BindPose * pair.InitialOffset + pair.ParentBody.BindOffset;
            Matrix3x3 worldFrame = pair.ParentBody.BodyAxes * frameA;
            Vector3Data worldAnchor = pair.ParentBody.BodyAxes * anchorA + pair.ParentBody.WorldCenter;
            Matrix3x3 frameB = pair.ChildBody.BodyAxes.Transposed() * worldFrame;
            Vector3Data anchorB = pair.ChildBody.BodyAxes.Transposed() * (worldAnchor - pair.ChildBody.WorldCenter);
            pair.Joint.AnchorA = anchorA;
            pair.Joint.AnchorB = anchorB;
            pair.Joint.LocalFrameA = frameA;
            pair.Joint.LocalFrameB = frameB;
            pair.Joint.IsDamped = pair.ChildBody.useDamping;
            pair.IsActive = body.hasPhysics;
            // A kinematic child gets a simplified joint, which snaps it rigidly to its parent in
            // SolveVelocity instead of applying impulses.
            pair.Joint.IsSimplified = body.isKinematic;
            pair.ChildConstraint = null;
            return pair;
        }

        /// <summary>
        /// Each body's force is the vector times its own mass, so every body gets the same per-mass
        /// push.
        /// </summary>
        public void ApplyLinearImpulse(Vector3Data impulse)
        {
            for (int i = 0; i < bodies.Count; i++)
            {
                bodies[i].PhysicsBody.ApplyForce(impulse * bodies[i].PhysicsBody.Mass);
            }
        }

        public virtual bool IsSettled()
        {
            return false;
        }

        public void OnBodyAttached(PhysicBody body)
        {
        }

        /// <summary>
        /// Depth-first search that returns the first node whose transform name matches, or null. It
        /// tests each child's name before descending into it, and the recursive call then tests
        /// that name again.
        /// </summary>
        public static BoneNode FindNodeByName(BoneNode currentlink, string _findName)
        {
            if (currentlink.BoneTransform.name == _findName)
            {
                return currentlink;
            }
            foreach (BoneNode child in currentlink.Children)
            {
                if (child.BoneTransform.name == _findName)
                {
                    return child;
                }
                BoneNode found = FindNodeByName(child, _findName);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Walks the body tree from rootBody and snaps every jointed body onto its parent with
        /// SolvePosition, parents before children, so each child follows an already placed parent.
        /// Requires LinkBodies first.
        /// </summary>
        public void DeactivateRootBody()
        {
            solveChain(rootBody);
        }

        /// <summary>
        /// Only the upper bound is checked, so a negative index reaches the list indexer and
        /// throws.
        /// </summary>
        public RagdollBody GetBody(int _index)
        {
            if (GetBodyCount() <= _index)
            {
                return null;
            }
            return bodies[_index];
        }

        public int GetBodyCount()
        {
            return bodies.Count;
        }

        /// <summary>
        /// A body whose bone has no ancestor bone with a body becomes rootBody; if several do, the
        /// last in list order wins. Joints are created only after every parent link exists. Calling
        /// this twice would add duplicate child links and joints.
        /// </summary>
        public void LinkBodies()
        {
            for (int i = 0; i < bodies.Count; i++)
            {
                RagdollBody parent = findParentBody(bodies[i]);
                bodies[i].ParentBody = parent;
                if (parent == null)
                {
                    rootBody = bodies[i];
                }
                else
                {
                    parent.ChildBodies.Add(bodies[i]);
                }
            }
            for (int j = 0; j < bodies.Count; j++)
            {
                RagdollBody body = bodies[j];
                if (body.ParentBody != null)
                {
                    // AnchorPoint is passed as both anchor arguments, TargetOffset as the axis
                    // limits and isPinned as applyToParent.
                    body.ParentJoint = AddJoint(body, body.AnchorPoint, body.AnchorPoint, body.TargetOffset, body.isPinned);
                }
            }
        }

        public virtual void SolveJoints()
        {
            foreach (RagdollBody body in bodies)
            {
                if (body.ParentJoint != null && body.ParentJoint.Joint != null)
                {
                    body.ParentJoint.Joint.SolveVelocity(world, 1, 1);
                }
            }
        }

        /// <summary>
        /// Body attitudes are written into bone local rotations from the root body down, starting
        /// from identity because the root's rotation is expressed relative to the root bone's
        /// parent space. The root bone's target is then its own local pose, and PropagateTargets
        /// composes every other bone's target from it, using Push rather than Set.
        /// </summary>
        public virtual void ResetToRest()
        {
            if (HasPendingBodies)
            {
                writeBodyPose(rootBody, Matrix3x3.Identity());
            }
            targetRoot.TargetPosition = targetRoot.LocalPosition;
            targetRoot.TargetLocalRotation = targetRoot.LocalRotation;
            targetRoot.WorldInterpolator.Push(targetRoot.TargetPosition, targetRoot.TargetLocalRotation.ToQuaternion());
            BoneNode.ApplyLocalState(targetRoot);
            BoneNode.PropagateTargets(targetRoot, false);
        }

        public virtual void OnSolverStep(PhysicsWorld physicsWorld)
        {
        }

        /// <summary>
        /// Skipped while frozen. Reads the source transforms and composes world poses with the
        /// root's world equal to its local. MathHelper must come after that, because it reads those
        /// world poses to refresh joint frames. Local poses are then copied to the target tree.
        /// </summary>
        public virtual void Initialize()
        {
            if (!isFrozen)
            {
                readLocalState(sourceRoot);
                sourceRoot.WorldRotation = sourceRoot.LocalRotation;
                Matrix3x3.Transpose(ref sourceRoot.WorldRotation, ref sourceRoot.InverseWorldRotation);
                sourceRoot.WorldPosition = sourceRoot.LocalPosition;
                updateWorldFromLocal(sourceRoot);
                MathHelper();
                copyLocalState(sourceRoot, targetRoot);
            }
        }

        /// <summary>
        /// t is passed to the interpolators' sample calls. active selects world targets for the
        /// flattened hierarchy and local poses otherwise.
        /// </summary>
        public void ApplyPose(float t)
        {
            applyNodePose(targetRoot, t, active);
        }

        /// <summary>
        /// true puts each joint whose child body is enabled on the SolvePosition snap path, and
        /// false returns it to impulse solving. Joints of disabled children keep their setting.
        /// </summary>
        public void SetJointsEnabled(bool enabled)
        {
            for (int i = 0; i < joints.Count; i++)
            {
                if (!joints[i].ChildBody.isEnabled)
                {
                    continue;
                }
                joints[i].Joint.IsSimplified = enabled;
            }
        }

        /// <summary>
        /// Simplified joints return immediately from SolvePositionError, so only impulse-solved
        /// joints are corrected here.
        /// </summary>
        public virtual void SolveConstraints(PhysicsWorld physicsWorld)
        {
            for (int i = 0; i < joints.Count; i++)
            {
                joints[i].Joint.SolvePositionError(physicsWorld);
            }
        }

        public void OnEnabledChanged(bool enabled)
        {
        }

        /// <summary>
        /// The flag only blocks Initialize. Every body's orientation is reset to its
        /// InitialRotation on each call, whether freezing or unfreezing.
        /// </summary>
        public void SetFrozen(bool frozen)
        {
            isFrozen = frozen;
            OnEnabledChanged(false);
            for (int i = 0; i < bodies.Count; i++)
            {
                bodies[i].PhysicsBody.SetOrientation(bodies[i].InitialRotation);
            }
        }

        public void Logger()
        {
        }

        /// <summary>
        /// Same sequence as ResetToRest but without reading bodies, using Set and snap so both
        /// interpolators go straight to the current pose.
        /// </summary>
        public void SnapToTargets()
        {
            copyLocalState(sourceRoot, targetRoot);
            BoneNode.ApplyTargetState(targetRoot);
            targetRoot.TargetPosition = targetRoot.LocalPosition;
            targetRoot.TargetLocalRotation = targetRoot.LocalRotation;
            targetRoot.WorldInterpolator.Set(targetRoot.TargetPosition, targetRoot.TargetLocalRotation.ToQuaternion());
            BoneNode.PropagateTargets(targetRoot, true);
        }

        /// <summary>
        /// Places every body at its build-time centre and axes, rotated by rotation and moved by
        /// position, with momentum and torque zeroed.
        /// </summary>
        public void SetBodyStates(Vector3Data position, Matrix3x3 rotation)
        {
            for (int i = 0; i < bodies.Count; i++)
            {
                RagdollBody body = bodies[i];
                body.PhysicsBody.Position = rotation * body.WorldCenter + position;
                body.PhysicsBody.Attitude = rotation * body.BodyAxes;
                body.PhysicsBody.Momentum = Vector3Data.Zero;
                body.PhysicsBody.Torque = Vector3Data.Zero;
            }
        }

        /// <summary>
        /// Recomputes joint data from the current bone world poses for joints with enabled
        /// children, using AddJoint's formulas with InverseWorldRotation in place of a transpose.
        /// LocalFrameB and AnchorB keep their build-time values.
        /// </summary>
        public void MathHelper()
        {
            Vector3Data offset;
            for (int i = 0; i < joints.Count; i++)
            {
                JointPair pair = joints[i];
                if (!pair.ChildBody.isEnabled)
                {
                    continue;
                }
                Matrix3x3.Multiply(ref pair.ParentBody.BoneNode.InverseWorldRotation, ref pair.ChildBody.BoneNode.WorldRotation, ref pair.InitialRotation);
                Vector3Data.Subtract(ref pair.ChildBody.BoneNode.WorldPosition, ref pair.ParentBody.BoneNode.WorldPosition, out offset);
                Matrix3x3.Transform(ref pair.ParentBody.BoneNode.InverseWorldRotation, ref offset, out pair.InitialOffset);
                Matrix3x3.Multiply(ref pair.ParentBody.BindPose, ref pair.InitialRotation, ref pair.Joint.LocalFrameA);
                Matrix3x3.Transform(ref pair.ParentBody.BindPose, ref pair.InitialOffset, out offset);
                Vector3Data.Add(ref offset, ref pair.ParentBody.BindOffset, out pair.Joint.AnchorA);
            }
        }

        public void SetDampingEnabled(bool use)
        {
            for (int i = 0; i < joints.Count; i++)
            {
                joints[i].Joint.IsDamped = use;
            }
        }

        public virtual bool RequiresSimulation()
        {
            return true;
        }

        /// <summary>
        /// Copies each Transform's local position and rotation into the node's matrix fields,
        /// recursively.
        /// </summary>
        private void readLocalState(BoneNode node)
        {
            node.LocalPosition = new Vector3Data(node.BoneTransform.localPosition);
            node.LocalRotation.SetFromUnityQuaternion(node.BoneTransform.localRotation);
            for (int i = 0; i < node.Children.Count; i++)
            {
                if (node.Children[i] != null)
                {
                    readLocalState(node.Children[i]);
                }
            }
        }

        /// <summary>
        /// The target root keeps its own local pose, and only descendants copy. Children are
        /// matched by index, so both trees must share structure, or the target child lookup throws.
        /// </summary>
        private void copyLocalState(BoneNode source, BoneNode target)
        {
            if (target != targetRoot)
            {
                target.LocalPosition.Set(ref source.LocalPosition);
                target.LocalRotation.CopyFrom(source.LocalRotation);
            }
            for (int i = 0; i < source.Children.Count; i++)
            {
                if (source.Children[i] != null)
                {
                    BoneNode targetChild = target.Children[i];
                    if (targetChild != null)
                    {
                        copyLocalState(source.Children[i], targetChild);
                    }
                }
            }
        }

        private void applyNodePose(BoneNode node, float t, bool useWorld)
        {
            if (useWorld)
            {
                node.BoneTransform.localPosition = node.WorldInterpolator.SampleVector(t).ToVector3();
                node.BoneTransform.localRotation = node.WorldInterpolator.SampleRotation(t).ToQuaternion();
            }
            else
            {
                node.BoneTransform.localPosition = node.LocalInterpolator.SampleVector(t).ToVector3();
                node.BoneTransform.localRotation = node.LocalInterpolator.SampleRotation(t).ToQuaternion();
            }
            for (int i = 0; i < node.Children.Count; i++)
            {
                if (node.Children[i] != null)
                {
                    applyNodePose(node.Children[i], t, useWorld);
                }
            }
        }

        private RagdollBody findBodyByTransform(Transform transform)
        {
            for (int i = 0; i < bodies.Count; i++)
            {
                if (bodies[i].BoneNode.BoneTransform == transform)
                {
                    return bodies[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Starts from the bone's parent so a body never finds itself, and returns the body of the
        /// nearest ancestor bone that has one.
        /// </summary>
        private RagdollBody findParentBody(RagdollBody body)
        {
            Transform parent = body.BoneNode.BoneTransform.parent;
            RagdollBody result = null;
            while (parent != null && result == null)
            {
                result = findBodyByTransform(parent);
                parent = parent.parent;
            }
            return result;
        }

        private void solveChain(RagdollBody body)
        {
            if (body.ParentBody != null)
            {
                body.ParentJoint.Joint.SolvePosition();
            }
            for (int i = 0; i < body.ChildBodies.Count; i++)
            {
                solveChain(body.ChildBodies[i]);
            }
        }

        /// <summary>
        /// Multiplies LocalRotation from node up to, but not including, ancestor, giving the
        /// ancestor-to-node rotation; node equal to ancestor gives identity. ancestor must lie on
        /// node's parent chain, or the walk reaches null and throws.
        /// </summary>
        private Matrix3x3 accumulateRotation(BoneNode ancestor, BoneNode node)
        {
            BoneNode current = node;
            Matrix3x3 result = Matrix3x3.Identity();
            while (current != ancestor)
            {
                result = current.LocalRotation * result;
                current = current.ParentNode;
            }
            return result;
        }

        /// <summary>
        /// parentRotation is the accumulated rotation of the parent body's bone in the root's
        /// parent space. The bones between that bone and this one are folded in, and this bone's
        /// local rotation becomes parentRotationᵀ·Attitude·BindPose. Example: with identity
        /// parentRotation and an attitude equal to BodyAxes, the result is
        /// BodyAxes·BodyAxesᵀ·BoneRotation, the rotation recorded in AddBody.
        /// </summary>
        private void writeBodyPose(RagdollBody body, Matrix3x3 parentRotation)
        {
            Matrix3x3 localRotation;
            if (body.ParentBody != null)
            {
                Matrix3x3 shift = accumulateRotation(body.ParentBody.BoneNode, body.BoneNode.ParentNode);
                parentRotation *= shift;
                localRotation = parentRotation.Transposed() * body.PhysicsBody.Attitude * body.BindPose;
                // Disabled bodies leave their bones unchanged, but the computed rotation is still
                // folded into parentRotation for their children.
                if (body.isEnabled)
                {
                    body.TargetBoneNode.LocalRotation = localRotation;
                    body.BoneNode.LocalRotation = body.TargetBoneNode.LocalRotation;
                }
                parentRotation *= localRotation;
            }
            else
            {
                // Only the root body sets a position: the bone origin recovered through
                // BindOffset.
                Vector3Data position = body.PhysicsBody.Position + body.PhysicsBody.Attitude * body.BindOffset;
                body.TargetBoneNode.LocalPosition = position;
                body.BoneNode.LocalPosition = body.TargetBoneNode.LocalPosition;
                localRotation = parentRotation.Transposed() * body.PhysicsBody.Attitude * body.BindPose;
                if (body.isEnabled)
                {
                    body.TargetBoneNode.LocalRotation = localRotation;
                    body.BoneNode.LocalRotation = body.TargetBoneNode.LocalRotation;
                }
                parentRotation *= localRotation;
            }
            for (int i = 0; i < body.ChildBodies.Count; i++)
            {
                writeBodyPose(body.ChildBodies[i], parentRotation);
            }
        }

        /// <summary>
        /// Same composition as BoneNode.UpdateWorldTransforms: each child's world pose comes from
        /// its parent's world pose and its own local pose, pre-order.
        /// </summary>
        private void updateWorldFromLocal(BoneNode node)
        {
            for (int i = 0; i < node.Children.Count; i++)
            {
                BoneNode child = node.Children[i];
                if (child != null)
                {
                    Matrix3x3.Multiply(ref node.WorldRotation, ref child.LocalRotation, ref child.WorldRotation);
                    Matrix3x3.Transpose(ref child.WorldRotation, ref child.InverseWorldRotation);
                    Matrix3x3.Transform(ref node.WorldRotation, ref child.LocalPosition, out child.WorldPosition);
                    Vector3Data.Add(ref node.WorldPosition, ref child.WorldPosition, out child.WorldPosition);
                    updateWorldFromLocal(child);
                }
            }
        }

        /// <summary>
        /// Snapshots the source tree's Unity local transforms into a NodePose tree and writes them
        /// back. Restore needs a prior Save on a tree with the same child order.
        /// </summary>
        public class PoseSaver
        {
            private Ragdoll.NodePose source;

            public PoseSaver()
            {
            }

            public void Restore(Ragdoll ragdoll)
            {
                restoreNode(ragdoll.sourceRoot, source);
            }

            public void Save(Ragdoll ragdoll)
            {
                source = new Ragdoll.NodePose();
                saveNode(ragdoll.sourceRoot, source);
            }

            private void restoreNode(BoneNode node, Ragdoll.NodePose pose)
            {
                node.BoneTransform.localPosition = pose.Position;
                node.BoneTransform.localRotation = pose.Rotation;
                for (int i = 0; i < pose.ChildPoses.Count; i++)
                {
                    restoreNode(node.Children[i], pose.ChildPoses[i]);
                }
            }

            private void saveNode(BoneNode node, Ragdoll.NodePose pose)
            {
                pose.Position = node.BoneTransform.localPosition;
                pose.Rotation = node.BoneTransform.localRotation;
                for (int i = 0; i < node.Children.Count; i++)
                {
                    Ragdoll.NodePose childPose = new Ragdoll.NodePose();
                    saveNode(node.Children[i], childPose);
                    pose.ChildPoses.Add(childPose);
                }
            }
        }

        /// <summary>
        /// One bone's Unity local position and rotation, plus the poses of its children in child
        /// order.
        /// </summary>
        public class NodePose
        {
            public Vector3 Position;

            public Quaternion Rotation;

            public List<Ragdoll.NodePose> ChildPoses = new List<Ragdoll.NodePose>();

            public NodePose()
            {
            }
        }
    }
}
