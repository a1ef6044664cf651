/*
 * Mirrors a Unity Transform hierarchy as a tree of BoneNode objects, each carrying matrix-based
 * local and world poses, target poses and two pose interpolators. Build creates the tree
 * depth-first and fills world transforms from the top-level call only. The static recursive
 * helpers then walk the whole tree in pre-order to reparent or restore transforms, feed the
 * interpolators, or compose world and target poses from each parent down. A parent's values are
 * always written before a child reads them, so every composing pass must start at a node whose own
 * world or target pose is already set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace App.Replay
{
    public class BoneNode
    {
        /// <summary>
        /// World fields start as copies of the local pose, so a node with no parent has world equal
        /// to local; for children, UpdateWorldTransforms later replaces them. originalParent is
        /// captured here so Detach can restore the hierarchy after Reparent flattens it. Both
        /// interpolators are seeded from these same values.
        /// </summary>
        public BoneNode(Transform tr)
        {
            BoneTransform = tr;
            originalParent = tr.parent;
            WorldPosition = new Geometry.Vector3Data(BoneTransform.localPosition);
            WorldRotation = new Matrix3x3(BoneTransform.localRotation);
            InverseWorldRotation = WorldRotation.Transposed();
            LocalPosition = new Geometry.Vector3Data(tr.localPosition);
            LocalRotation = new Matrix3x3(tr.localRotation);
            LocalInterpolator.SetVector(LocalPosition);
            LocalInterpolator.SetRotation(LocalRotation.ToQuaternion());
            WorldInterpolator.SetVector(WorldPosition);
            WorldInterpolator.SetRotation(WorldRotation.ToQuaternion());
        }

        /// <summary>
        /// Children are built before the parent == null check. By the time the top-level call runs
        /// UpdateWorldTransforms, the whole subtree exists, and every descendant's world pose is
        /// composed once from the root's local-equals-world values.
        /// </summary>
        public static BoneNode Build(Transform tr, BoneNode parent)
        {
            BoneNode node = new BoneNode(tr);
            node.ParentNode = parent;
            int i = 0;
            int childCount = tr.childCount;
            while (i < childCount)
            {
                BoneNode child = BoneNode.Build(tr.GetChild(i), node);
                node.Children.Add(child);
                i++;
            }
            if (parent == null)
            {
                UpdateWorldTransforms(node);
            }
            return node;
        }

        /// <summary>
        /// Recursively empties the tree from the leaves up and drops the parent and transform
        /// links. Afterwards, any method that reads BoneTransform on a released node, such as
        /// FindChild, throws.
        /// </summary>
        public static void Release(BoneNode bn)
        {
            int i = 0;
            int count = bn.Children.Count;
            while (i < count)
            {
                BoneNode.Release(bn.Children[i]);
                i++;
            }
            bn.Children.Clear();
            bn.ParentNode = null;
            bn.BoneTransform = null;
        }

        /// <summary>
        /// Searches direct children only, not grandchildren, and returns the first name match or
        /// null; Ragdoll.FindNodeByName does the recursive search.
        /// </summary>
        public BoneNode FindChild(string _objectName)
        {
            foreach (BoneNode child in this.Children)
            {
                if (child.BoneTransform.name == _objectName)
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// Every descendant's transform becomes a direct child of local_parent, flattening the
        /// hierarchy; Unity's parent setter keeps each world pose, so nothing moves. The check
        /// skips the node whose own transform is local_parent, which would otherwise be made its
        /// own child.
        /// </summary>
        public static void Reparent(BoneNode bn, Transform local_parent)
        {
            if (bn.BoneTransform != local_parent)
            {
                bn.BoneTransform.parent = local_parent;
            }
            int i = 0;
            int count = bn.Children.Count;
            while (i < count)
            {
                BoneNode child = bn.Children[i];
                if (child != null)
                {
                    BoneNode.Reparent(child, local_parent);
                }
                i++;
            }
        }

        /// <summary>
        /// Undoes Reparent by putting each transform back under the parent recorded in the
        /// constructor.
        /// </summary>
        public static void Detach(BoneNode bn)
        {
            bn.BoneTransform.parent = bn.originalParent;
            int i = 0;
            int count = bn.Children.Count;
            while (i < count)
            {
                BoneNode child = bn.Children[i];
                if (child != null)
                {
                    BoneNode.Detach(child);
                }
                i++;
            }
        }

        public static void ApplyLocalState(BoneNode bn)
        {
            // The quaternion is a local copy, so anything Update writes to it does not reach
            // LocalRotation, while LocalPosition is passed by reference and can be changed.
            Geometry.RotationData rotation = bn.LocalRotation.ToQuaternion();
            bn.LocalInterpolator.Update(ref bn.LocalPosition, ref rotation);
            int i = 0;
            int count = bn.Children.Count;
            while (i < count)
            {
                BoneNode child = bn.Children[i];
                if (child != null)
                {
                    BoneNode.ApplyLocalState(child);
                }
                i++;
            }
        }

        /// <summary>
        /// Unlike ApplyLocalState, which goes through Update, this sets each node's local
        /// interpolator directly to its current local pose.
        /// </summary>
        public static void ApplyTargetState(BoneNode bn)
        {
            bn.LocalInterpolator.Set(bn.LocalPosition, bn.LocalRotation.ToQuaternion());
            int i = 0;
            int count = bn.Children.Count;
            while (i < count)
            {
                BoneNode child = bn.Children[i];
                if (child != null)
                {
                    BoneNode.ApplyTargetState(child);
                }
                i++;
            }
        }

        /// <summary>
        /// Composes each child's world pose from this node's: rotation = parentWorld * local,
        /// position = parentWorld * localPos + parentPos. Example: a parent at (1,0,0) with
        /// identity rotation and a child at localPos (0,2,0) give child world position (1,2,0). The
        /// inverse is stored as the transpose, which holds only while rotations stay orthonormal.
        /// </summary>
        public static void UpdateWorldTransforms(BoneNode bn)
        {
            Matrix3x3 worldRotation = bn.WorldRotation;
            Geometry.Vector3Data position = bn.WorldPosition;
            int i = 0;
            int count = bn.Children.Count;
            while (i < count)
            {
                BoneNode child = bn.Children[i];
                if (child != null)
                {
                    child.WorldRotation = worldRotation * child.LocalRotation;
                    Matrix3x3.Transpose(ref child.WorldRotation, ref child.InverseWorldRotation);
                    child.WorldPosition = worldRotation * child.LocalPosition + position;
                    BoneNode.UpdateWorldTransforms(child);
                }
                i++;
            }
        }

        /// <summary>
        /// Same composition as UpdateWorldTransforms, but into TargetLocalRotation and
        /// TargetPosition, starting from this node's targets, which the caller must set first
        /// (Ragdoll sets the root's from its local pose). snap chooses Set, which puts the world
        /// interpolator straight on the target, over Push.
        /// </summary>
        public static void PropagateTargets(BoneNode bn, bool snap)
        {
            int i = 0;
            int count = bn.Children.Count;
            while (i < count)
            {
                BoneNode child = bn.Children[i];
                if (child != null)
                {
                    Matrix3x3.Multiply(ref bn.TargetLocalRotation, ref child.LocalRotation, ref child.TargetLocalRotation);
                    Matrix3x3.Transform(ref bn.TargetLocalRotation, ref child.LocalPosition, out child.TargetPosition);
                    Geometry.Vector3Data.Add(ref child.TargetPosition, ref bn.TargetPosition, out child.TargetPosition);
                    Geometry.RotationData rotation = child.TargetLocalRotation.ToQuaternion();
                    if (snap)
                    {
                        child.WorldInterpolator.Set(child.TargetPosition, rotation);
                    }
                    else
                    {
                        child.WorldInterpolator.Push(child.TargetPosition, rotation);
                    }
                    BoneNode.PropagateTargets(child, snap);
                }
                i++;
            }
        }

        public Transform BoneTransform;

        /// <summary>
        /// Parent at construction time; Detach restores it.
        /// </summary>
        private Transform originalParent;

        public BoneNode ParentNode;

        public List<BoneNode> Children = new List<BoneNode>();

        public Geometry.Vector3Data LocalPosition;

        public Matrix3x3 LocalRotation;

        public Geometry.Vector3Data WorldPosition;

        public Matrix3x3 WorldRotation;

        public Geometry.DoubleBufferedPose LocalInterpolator = new Geometry.DoubleBufferedPose(true);

        /// <summary>
        /// Accumulated by PropagateTargets from the root down, so it holds the rotation in the
        /// root's parent space, not relative to this bone's parent.
        /// </summary>
        public Matrix3x3 TargetLocalRotation = new Matrix3x3();

        public Geometry.Vector3Data TargetPosition;

        public Geometry.DoubleBufferedPose WorldInterpolator = new Geometry.DoubleBufferedPose(true);

        /// <summary>
        /// Kept as the transpose of WorldRotation by UpdateWorldTransforms and Ragdoll; used to
        /// bring world vectors into this bone's frame.
        /// </summary>
        public Matrix3x3 InverseWorldRotation = new Matrix3x3();
    }
}
