/*
 * Draws a progress bar as two quad meshes, one built from each sprite, and hands both to the
 * required MeshMorpher, whose Value blends between them. Awake initialises the morpher, builds the
 * meshes, applies the sorting order and pushes the stored value. The ObservableProperty callbacks
 * rerun the matching step when a field is edited, and because of ExecuteInEditMode this also
 * happens in the editor. SetValue is the only place that writes _value and forwards it to the
 * morpher.
 */
using Assets.Views.Base.Common.Animations;
using Assets.Views.Base.Common.Managing;
using Assets.Views.Base.Common.Misc.Attributes;
using UnityEngine;

namespace Assets.Views.Base.Common.UI
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(MeshMorpher))]
    public class SpriteProgressBar : ProgressBarBehaviour
    {

        #region Values

        /// <summary>
        /// The callback names are given as strings and must match the private methods below, so
        /// renaming one of those methods silently breaks its edit hook.
        /// </summary>
        [ObservableProperty(EditedCallbackName = "UpdateMeshes")]
        public Sprite SpriteFrom;

        [ObservableProperty(EditedCallbackName = "UpdateMeshes")]
        public Sprite SpriteTo;

        private MeshMorpher _progressMorpher;

        /// <summary>
        /// Serialized so the progress survives reloads. The 0..1 range is declared only on the
        /// attribute, and SetValue does not clamp what code passes in.
        /// </summary>
        [SerializeField]
        [ObservablePropertyFloatRange(EditedCallbackName = "UpdateValue", Min = 0, Max = 1)]
        private float _value;

        [ObservableProperty(EditedCallbackName = "UpdateLayer")]
        public int OrderInLayer;
        
        [ObservableProperty(EditedCallbackName = "UpdateNormals")]
        public bool UseNormals;

        #endregion

        public override float Value
        {
            get { return _value; }
            set { SetValue(value);} 
        }

        #region MainOperations

        protected void Awake()
        {
            _progressMorpher = GetComponent<MeshMorpher>();
            _progressMorpher.Init();
            UpdateMeshes();
            UpdateLayer();
            UpdateValue();
        }

        private void UpdateLayer()
        {
            this.GetComponent<Renderer>().sortingOrder = OrderInLayer;
        }

        protected void UpdateNormals()
        {
            // Normals are added only when UseNormals is on; switching it off leaves normals
            // already computed on the current mesh in place.
            if (UseNormals)
                if (_progressMorpher)
                    if (_progressMorpher.CurrentMesh)
                        _progressMorpher.CurrentMesh.RecalculateNormals();
        }

        private void UpdateValue()
        {
            SetValue(Value);
        }

        private void SetValue(float value)
        {
            _value = value;
            if (_progressMorpher)
                _progressMorpher.Value = _value;
        }

        #endregion

        #region Preparing

        /// <summary>
        /// Builds a two-triangle quad in the sprite's local bounds, with UVs taken from its pixel
        /// rect, or returns null for a missing sprite. Example: a 256x128 texture with rect x=64,
        /// y=32, width 64, height 32 gives px=1/256 and py=1/128, so uv[0]=(0.25,0.25) and
        /// uv[3]=(0.5,0.5).
        /// </summary>
        private static Mesh SpriteToMesh(Sprite sprite, bool generateNormals)
        {
            if (!sprite)
                return null;

            Rect rect = sprite.rect;
            float px = 1 / (float)sprite.texture.width;
            float py = 1 / (float)sprite.texture.height;

            Vector2[] uv = new Vector2[4];

            uv[0] = new Vector2(rect.x * px,    rect.y * py);
            uv[1] = new Vector2(rect.x * px,    rect.yMax * py);
            uv[2] = new Vector2(rect.xMax * px, rect.y * py);
            uv[3] = new Vector2(rect.xMax * px, rect.yMax * py);

            Vector3 bmin = sprite.bounds.min;
            Vector3 size = sprite.bounds.size;
            // Vertex order matches the UVs: bottom-left, top-left, bottom-right, top-right. The
            // first three come from Vector2 and get z 0, while the last keeps bmin.z plus size.z.
            Vector3[] vertices =
                {
                    new Vector2(bmin.x,          bmin.y),
                    new Vector2(bmin.x,          bmin.y + size.y),
                    new Vector2(bmin.x + size.x, bmin.y),
                    bmin + size,
                };

            Color[] colors = new Color[4];
            for (var i = 0; i < 4; ++i)
                colors[i] = Color.white;

            // Triangles 0-1-2 and 2-1-3 cover the quad with clockwise winding when x points right
            // and y points up.
            int[] triangles =
                {
                    0, 1, 2,
                    2, 1, 3,
                };

            Mesh mesh = new Mesh()
                            {
                                name = "(src) " + sprite.name,
                                vertices = vertices,
                                uv = uv,
                                colors = colors,
                                triangles = triangles,
                            };
            if (generateNormals)
                mesh.RecalculateNormals();

            return mesh;
        }

        [ContextMenu("ApplySpriteChanges")]
        private void UpdateMeshes()
        {
            // Covers calls from the context menu or an edit callback that arrive before Awake has
            // cached the morpher.
            if (!_progressMorpher)
                _progressMorpher = GetComponent<MeshMorpher>();

            _progressMorpher.MeshFrom = SpriteToMesh(SpriteFrom, UseNormals);
            _progressMorpher.MeshTo = SpriteToMesh(SpriteTo, UseNormals);
            _progressMorpher.UpdateMeshes();
            // Re-sends the stored value so the newly built meshes show the same progress.
            UpdateValue();

            if (SpriteFrom)
            {
                var renderer = gameObject.GetOrAddComponent<MeshRenderer>();
                if (!renderer.sharedMaterial)
                {
                    var material = new Material(Shader.Find("Sprites/Default"));
                    material.SetFloat("PixelSnap", 1);
                    renderer.sharedMaterial = material;
                }
                else if (renderer.sharedMaterial.HasProperty("PixelSnap"))
                    renderer.sharedMaterial.SetFloat("PixelSnap", 1);
                 
                // Only SpriteFrom's texture is bound, so SpriteTo's UVs map correctly only when it
                // comes from that same texture.
                renderer.sharedMaterial.mainTexture = SpriteFrom.texture;
            }
        }

        #endregion

    
    }
}
