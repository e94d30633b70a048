/*
 * Registers each instance in a static map keyed by its animation type, so other code can look up
 * the group for a type. A later Awake with the same type replaces the earlier entry.
 */
using System.Collections.Generic;
using Assets.Views.Base.Common;
using Assets.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Views.Base.Controls
{
	public class UnitAnimationsGroups : MonoBehaviour
	{
		public static readonly Dictionary<int, UnitAnimationsGroups> Groups = new Dictionary<int, UnitAnimationsGroups>();
		public enum AnimationTypeList
		{
			Recon = 0,
			Pikeman = 1,
			Cavalry = 2,
			Lich = 3,
			Dragon = 4,
			TradeCar = 5,
		}

		public AnimationTypeList Type;

		public List<int> Ids = new List<int>(1);

		protected void Awake()
		{
			// The enum cast keys the map, so Recon registers under 0 and Dragon under 4.
			Groups[ (int)Type ] = this;
		}

		protected void OnDestroy()
		{
			Groups.Remove((int)Type);
		}
	}
}
