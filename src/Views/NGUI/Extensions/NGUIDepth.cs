/*
 * Each frame, sets the listed renderers' shared-material render queue to match the panel draw call
 * whose depth range holds Depth, plus DrawCallQueueOffset. The panel is looked up once in Start,
 * so LateUpdate relies on it being found.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions {
    [AddComponentMenu("Effects/NGUIDepth")]
    public class NGUIDepth : MonoBehaviour {
        public int Depth = 1;
        public int DrawCallQueueOffset = -1;
        public Renderer[] Renderers;

        private UIPanel _panel;

        public void Start() {
            _panel = UIPanel.Find(gameObject.transform, true, gameObject.layer);
        }

        void LateUpdate() {
            List<UIDrawCall> drawCalls = _panel.drawCalls;

            for (int i = 0; i < drawCalls.Count; i++) {
                // Each draw call covers the gap up to its neighbours, and the first and last are
                // open-ended. Example: ranges [0,3], [4,6] and [8,9] make call 1 accept depths 4
                // to 7, so Depth 7 gets startingRenderQueue + 1 + offset.
                int currentDrawcallMinDepth = i == 0 ? int.MinValue : drawCalls[i - 1].depthEnd + 1;
                int currentDrawcallMaxDepth = i + 1 == drawCalls.Count ? int.MaxValue : drawCalls[i + 1].depthStart - 1;

                if (currentDrawcallMinDepth <= Depth && currentDrawcallMaxDepth >= Depth) {
                    foreach (var renderer in Renderers) {
                        // Writing sharedMaterial changes the queue for every renderer that shares
                        // that material.
                        renderer.sharedMaterial.renderQueue = _panel.startingRenderQueue + i + DrawCallQueueOffset;
                    }
                    return;
                }
            }

            // Reached only when no range matched, for example when the panel has no draw calls.
            foreach (var renderer in Renderers) {
                renderer.sharedMaterial.renderQueue = _panel.startingRenderQueue + DrawCallQueueOffset;
            }
        }
    }
}
