using UnityEngine;

namespace Assets.Views.Base.Common.Rendering
{
    /// <summary>
    /// Holds the hsv (hue, saturation, value; 0, 1, 1 leaves the colours as they are) of the
    /// Renderer on this object and passes it to the renderer's material.
    /// </summary>
    public class RendererHsvControl : MonoBehaviour
    {
        private Vector3 _hsv = new Vector3(0f, 1f, 1f);

        public Vector3 CurrentHsv
        {
            get { return _hsv; }
        }

        public void SetHsv(Vector3 value)
        {
            _hsv = value;
            var targetRenderer = GetComponent<Renderer>();
            if (targetRenderer)
            {
                targetRenderer.material.SetVector("_Hsv", value);
            }
        }
    }
}
