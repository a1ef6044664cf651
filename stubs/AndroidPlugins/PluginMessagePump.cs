// Stand-in of UnityPlayer.UnitySendMessage: a Java plugin's answer reaches the named GameObject on the next frame.
using System.Collections.Generic;
using UnityEngine;

namespace AndroidPlugins
{
	/// <summary>Delivers the plugins' answers as the engine delivers UnitySendMessage: on the main thread, during the next frame.</summary>
	public class PluginMessagePump : MonoBehaviour
	{
		private struct PendingMessage
		{
			public string GameObjectName;
			public string MethodName;
			public string Message;
		}

		private static PluginMessagePump s_Instance;

		private readonly Queue<PendingMessage> m_Queue = new Queue<PendingMessage>();

		/// <summary>Queues a message for the GameObject of that name.</summary>
		public static void Post(string gameObjectName, string methodName, string message)
		{
			if (s_Instance == null)
			{
				GameObject go = new GameObject("AndroidPluginMessages");
				Object.DontDestroyOnLoad(go);
				s_Instance = go.AddComponent<PluginMessagePump>();
			}
			s_Instance.m_Queue.Enqueue(new PendingMessage { GameObjectName = gameObjectName, MethodName = methodName, Message = message });
		}

		private void Update()
		{
			int count = m_Queue.Count;
			for (int i = 0; i < count; i++)
			{
				PendingMessage pending = m_Queue.Dequeue();
				GameObject receiver = GameObject.Find(pending.GameObjectName);
				if (receiver == null)
				{
					Debug.LogWarning("UnitySendMessage: no GameObject '" + pending.GameObjectName + "' for " + pending.MethodName + "(" + pending.Message + ")");
					continue;
				}
				receiver.SendMessage(pending.MethodName, pending.Message);
			}
		}
	}
}
