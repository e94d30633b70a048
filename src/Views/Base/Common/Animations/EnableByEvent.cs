/*
 * Handles an animation event named UnitEvent. The listed objects and behaviours are shown and
 * enabled when the event string equals ActiveString, and hidden or disabled for any other string.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.Base.Common.Animations {
	public class EnableByEvent : MonoBehaviour {
		[Header( "Use animation event called UnitEvent" )]
		public string ActiveString;

		public List<GameObject> ObjectsToHide;
		public List<Behaviour> ComponentsToHide;

		public void UnitEvent( string stateName ) {
			if ( ObjectsToHide != null ) {
				foreach (var go in ObjectsToHide)
					go.SetActive( stateName == ActiveString );
			}
			if ( ComponentsToHide != null ) {
				foreach (var comp in ComponentsToHide)
					comp.enabled = stateName == ActiveString;
			}
		}
	}
}
