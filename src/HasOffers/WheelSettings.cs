/*
 * Per-wheel values read at attach time: NominalRadius and ContactScale by WheelBase, ReactionGain
 * and TireProfile by TireModel.
 */
using UnityEngine;
using AppControl;
using Geometry;
using App.Globals;
using LightmapTransfer;
using Circuits;

namespace HasOffers
{
	public class WheelSettings
	{
		public float Drag;

		public float NominalRadius = 15f;

		public float ReactionGain = 0.3f;

		public float ContactScale = 1.5f;

		public TireCurve TireProfile = new TireCurve();

		public float RollingFactor = 0.3f;
	}
}
