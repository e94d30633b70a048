/*
 * Tracks a clipping panel's vertical scroll offset and, once the app model is active, records the
 * largest Y among the static tech or skill tree entries that TreeType selects. Update copies the
 * panel's clip offset y every frame and then calls ModelTest, which does the scan only while
 * ElementCount is still zero.
 */
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;

using UnityEngine;

namespace Assets.Views.NGUI.Controls {
    public class TechTreeElementCount : MonoBehaviour {
        // ===========================================================
        // Constants
        // ===========================================================
        // ===========================================================
        // Fields
        // ===========================================================

        public float ElementCount;
        /// <summary>
        /// Only "TechTree" and "SkillTree" select data; any other value leaves ElementCount at
        /// zero.
        /// </summary>
        public string TreeType = "none";
        public float CurrentOffset;

        /// <summary>
        /// Taken from the same GameObject in Start and read on every Update.
        /// </summary>
        private UIPanel panel;

        // ===========================================================
        // Constructors
        // ===========================================================
        // ===========================================================
        // Getter & Setter
        // ===========================================================
        // ===========================================================
        // Methods for/from SuperClass/Interfaces
        // ===========================================================

        protected void Start() {
            this.panel = this.gameObject.GetComponent<UIPanel>();
        }

        protected void Update() {
            this.CurrentOffset = this.panel.clipOffset.y;
            this.ModelTest();
        }

        // ===========================================================
        // Methods
        // ===========================================================
        protected void ModelTest() {
            // A positive ElementCount ends the check, so the scan normally runs once. If no entry
            // has Y above zero, the count stays zero and the scan repeats on later frames.
            if (!Assets.Model.Base.AppModel.IsActive || ElementCount > 0) {
                return;
            }

            // maxY starts at 0, so only positive Y values are recorded. For entries with Y of 3, 7
            // and 5, ElementCount ends at 7.
            var maxY = 0;
            if (TreeType == "TechTree") {
                foreach (var element in StaticData.Current.TechnologyTreeData) {
                    if (element.Y > maxY) {
                        maxY = element.Y;
                        ElementCount = element.Y;
                    }
                }
            } else if (TreeType == "SkillTree") {
                foreach (var element in StaticData.Current.SkillTreeData) {
                    if (element.Y > maxY) {
                        maxY = element.Y;
                        ElementCount = element.Y;
                    }
                }
            }
        }
        // ===========================================================
        // Inner and Anonymous Classes
        // ===========================================================
    }
}
