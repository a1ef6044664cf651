using System;
using System.Collections.Generic;
using App.Globals;
using UnityEngine;

namespace Configuration
{
	/// <summary>
	/// A node of the application's control tree (the log calls it ControlNode). Every state and service hangs below
	/// the one root node; a node is active while it is attached, through its parents, to the root.
	/// </summary>
	public class GameMessage : AdSlotHost
	{
		private static GameMessage rootNode;

		private readonly List<GameMessage> children = new List<GameMessage>();

		private GameMessage parentNode;

		private bool isActiveNode;

		/// <summary>
		/// Counts the changes of the tree: a node was attached or detached.
		/// </summary>
		public static int TreeVersion { get; private set; }

		/// <summary>
		/// The children of this node, in the order they were added.
		/// </summary>
		public IEnumerable<GameMessage> Children
		{
			get { return children.ToArray(); }
		}

		/// <summary>
		/// Returns the root of the tree, creating it on first use.
		/// </summary>
		public static GameMessage GetRootNode()
		{
			if (rootNode == null)
			{
				foreach (GameMessage node in FindObjectsOfType(typeof(GameMessage)))
				{
					if (node.GetType() == typeof(GameMessage) && node.parentNode == null)
					{
						rootNode = node;
						break;
					}
				}
				if (rootNode == null)
				{
					rootNode = new GameObject("ControlNode").AddComponent<GameMessage>();
				}
				rootNode.isActiveNode = true;
				DontDestroyOnLoad(rootNode.gameObject);
			}
			return rootNode;
		}

		/// <summary>
		/// Hands a message to every active node, from the root down, until one of them handles it.
		/// </summary>
		/// <param name="message">The message object.</param>
		/// <param name="recursive">false to hand it to the root only.</param>
		public static bool Broadcast(object message, bool recursive)
		{
			return GetRootNode().Send(message, recursive, true);
		}

		/// <summary>
		/// Hands a message to this node and, if recursive, to the nodes below it.
		/// </summary>
		/// <returns>true once a node handled it.</returns>
		public bool Send(object message, bool recursive, bool stopWhenHandled)
		{
			bool handled = false;
			HandleEvent(message, ref handled);
			if (handled && stopWhenHandled)
			{
				return true;
			}
			if (recursive)
			{
				foreach (GameMessage child in children.ToArray())
				{
					if (child != null && child.Send(message, true, stopWhenHandled))
					{
						handled = true;
						if (stopWhenHandled)
						{
							return true;
						}
					}
				}
			}
			return handled;
		}

		/// <summary>
		/// Makes this node the root: it survives level loads and stays active.
		/// </summary>
		public virtual void Initialize()
		{
			if (rootNode == null && parentNode == null)
			{
				rootNode = this;
			}
			if (rootNode == this)
			{
				isActiveNode = true;
				DontDestroyOnLoad(gameObject);
			}
		}

		/// <summary>
		/// True while this node hangs, through its parents, below the root.
		/// </summary>
		public bool IsActive()
		{
			return isActiveNode;
		}

		public GameMessage GetParentNode()
		{
			return parentNode;
		}

		/// <summary>
		/// Attaches a node below this one, taking it from its former parent; it is entered if this node is active.
		/// </summary>
		public void AddChild(GameMessage child)
		{
			if (child == null || child == this || child.parentNode == this)
			{
				return;
			}
			if (child.parentNode != null)
			{
				child.parentNode.RemoveChild(child);
			}
			child.parentNode = this;
			children.Add(child);
			TreeVersion++;
			DontDestroyOnLoad(child.gameObject);
			if (isActiveNode)
			{
				child.EnterTree();
			}
		}

		/// <summary>
		/// Detaches a child node; it and the nodes below it are left.
		/// </summary>
		public void RemoveChild(GameMessage child)
		{
			if (child == null || child.parentNode != this)
			{
				return;
			}
			children.Remove(child);
			TreeVersion++;
			if (child.isActiveNode)
			{
				child.LeaveTree();
			}
			child.parentNode = null;
		}

		/// <summary>
		/// Puts a node in the place of a child.
		/// </summary>
		public virtual void ReplaceChild(GameMessage child, GameMessage replacement)
		{
			RemoveChild(child);
			AddChild(replacement);
		}

		/// <summary>
		/// Returns the node opened over this one (PushState makes it a child) that matches: the finish screens ask it
		/// whether a popup they opened still shows.
		/// </summary>
		public GameMessage FindAncestor(Predicate<GameMessage> match)
		{
			return FindChild(match);
		}

		/// <summary>
		/// Returns the first child node that matches.
		/// </summary>
		public GameMessage FindChild(Predicate<GameMessage> match)
		{
			foreach (GameMessage child in children)
			{
				if (child != null && match(child))
				{
					return child;
				}
			}
			return null;
		}

		/// <summary>
		/// A broadcast message reached this node; set handled to stop it here.
		/// </summary>
		public virtual void HandleEvent(object message, ref bool handled)
		{
		}

		public virtual void Update()
		{
		}

		public virtual void OnApplicationQuit()
		{
		}

		public virtual void OnDestroy()
		{
			if (parentNode != null)
			{
				parentNode.RemoveChild(this);
			}
			if (rootNode == this)
			{
				rootNode = null;
			}
		}

		/// <summary>
		/// Called when this node becomes active.
		/// </summary>
		protected virtual void OnNodeEntered()
		{
		}

		/// <summary>
		/// Called when this node stops being active.
		/// </summary>
		protected virtual void OnNodeLeft()
		{
		}

		private void EnterTree()
		{
			isActiveNode = true;
			OnNodeEntered();
			foreach (GameMessage child in children.ToArray())
			{
				if (child != null && child.parentNode == this && !child.isActiveNode && isActiveNode)
				{
					child.EnterTree();
				}
			}
		}

		private void LeaveTree()
		{
			foreach (GameMessage child in children.ToArray())
			{
				if (child != null && child.isActiveNode)
				{
					child.LeaveTree();
				}
			}
			isActiveNode = false;
			OnNodeLeft();
		}
	}
}
