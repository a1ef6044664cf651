/*
 * Component that only holds three GameObject lists, each created empty, with no logic of its own.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ClientFeatures
{
	public class PrefabGroupHolder : MonoBehaviour
	{
		public List<GameObject> FirstObjects = new List<GameObject>();
		public List<GameObject> SecondObjects = new List<GameObject>();
		public List<GameObject> ThirdObjects = new List<GameObject>();
	}
}
