using UnityEngine;
using Assets.Model.Base.Gameplay.Static;

namespace Assets.ViewModel.Base.Controls
{
    /// <summary>
    /// Publishes the panel's vertical clip offset and the tree's largest element Y.
    /// </summary>
    public class TechTreeElementCount : MonoBehaviour {
        
        public float ElementCount;
        public float CurrentOffset;
        public string TreeType = "none";

        private UIPanel _panel;
        
        // Use this for initialization
        protected void Start () {
            _panel = gameObject.GetComponent<UIPanel>();
        }
        
        // Update is called once per frame
        protected void Update () {
            CurrentOffset = _panel.clipOffset.y;
            ModelTest();
        }

        protected void ModelTest()
        {
            // Scans until ElementCount is positive, then never again. With no element above 0, or
            // another TreeType, it rescans every frame.
            if (!Assets.Model.Base.AppModel.IsActive || ElementCount > 0)
            {
                return;
            }
            const int top = 0;
            if (TreeType == "TechTree")
            {
                foreach (var el in StaticData.Current.TechnologyTreeData)
                {
                    // Only positive Y values count, e.g. Y values 0, 3 and 7 give ElementCount 7.
                    if (el.Y > top && el.Y > ElementCount)
                    {
                        ElementCount = el.Y;
                    }
                }
            }
            else if (TreeType == "SkillTree")
            {
                foreach (var el in StaticData.Current.SkillTreeData)
                {
                    if (el.Y > top && el.Y > ElementCount)
                    {
                        ElementCount = el.Y;
                    }
                }
            }
        }
    }
}
