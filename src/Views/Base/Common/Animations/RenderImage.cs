using UnityEngine;

namespace Assets.Views.Base.Common.Animations
{
    /// <summary>
    /// Camera image effect: renders the camera's image through Shader with the brightness,
    /// saturation and contrast set here (1 leaves the image as it is). Without a shader it turns
    /// itself off.
    /// </summary>
    public class RenderImage : MonoBehaviour
    {
        public Shader Shader;
        [Range(0, 1.5f)]
        public float brightnessAmount = 1f;
        [Range(0, 2f)]
        public float saturationAmount = 1f;
        [Range(0, 3f)]
        public float contrastAmount = 1f;

        private Material _material;

        protected void Start()
        {
            if (Shader == null)
            {
                enabled = false;
                return;
            }
            _material = new Material(Shader);
        }

        protected void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            _material.SetFloat("_BrightnessAmount", brightnessAmount);
            _material.SetFloat("_SaturationAmount", saturationAmount);
            _material.SetFloat("_ContrastAmount", contrastAmount);
            Graphics.Blit(source, destination, _material);
        }
    }
}
