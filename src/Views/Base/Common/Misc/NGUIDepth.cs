/*
 * Each LateUpdate slots the listed renderers between a panel's draw calls. It finds the draw call
 * whose depth range, widened into the gaps on each side, contains Depth, and sets every renderer's
 * shared material render queue from that draw call's index. Start must have found the panel first.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Assets.Views.Base.Common.Misc {
	[AddComponentMenu("Effects/NGUIDepth")]
	public class NGUIDepth : MonoBehaviour {
		public Renderer[]  Renderers;
		public int	Depth					= 1;
		public int	DrawCallQueueOffset		= -1;
		
		private UIPanel	_panel;

		public void Start()
		{
			_panel = UIPanel.Find( gameObject.transform, true, gameObject.layer );
		}
		
		void LateUpdate()  
		{ 
			List<UIDrawCall> drawCalls = _panel.drawCalls;
			for( int i = 0; i < drawCalls.Count; i++ ){
				// Example: with draw calls spanning depths 0–2 and 5–8, Depth 3 or 4 matches index
				// 0 (its range runs up to 4). Depth 6 matches index 1, giving startingRenderQueue
				// + 1 + DrawCallQueueOffset.
				int curMin = i == (0) ? Int32.MinValue : drawCalls[i-1].depthEnd + 1;
				int curMax = i+1 == drawCalls.Count ? Int32.MaxValue : drawCalls[i+1].depthStart - 1;
				if( (curMin <= Depth ) && ( curMax >= Depth ) ){					
					foreach( Renderer renderer in Renderers ){
						renderer.sharedMaterial.renderQueue = _panel.startingRenderQueue + i + DrawCallQueueOffset;
					}
					return;
				}
			}
			
			// Reached when no draw call's range contains Depth, for example when the panel has no
			// draw calls.
			foreach( Renderer renderer in Renderers ){
				renderer.sharedMaterial.renderQueue = _panel.startingRenderQueue + DrawCallQueueOffset;
			}
		}
	}
}
