/*
 * Blends a working mesh between MeshFrom and MeshTo by interpolating each vertex, and optionally
 * each UV, by index. UpdateMeshes clones MeshFrom into CurrentMesh and puts it on the MeshFilter,
 * so the source assets are not edited. MeshData holds the reusable arrays that SetComplexMorph
 * writes into. Setting Value first passes CheckSetup, then morphs. The component also runs in edit
 * mode.
 */
using Assets.Views.Base.Common.Misc.Attributes;
using UnityEngine;

namespace Assets.Views.Base.Common.Animations
{
	[RequireComponent(typeof(MeshRenderer))]
	[RequireComponent(typeof(MeshFilter))]
	[ExecuteInEditMode]
	public class MeshMorpher : MonoBehaviour
	{
		/// <summary>
		/// Reusable buffers filled from a mesh once and then rewritten on every morph, so no new
		/// arrays are needed per call.
		/// </summary>
		public class MeshData
		{
			public readonly Vector3[] Vertices;
			public readonly Vector2[] UVs;

			public MeshData(Mesh mesh)
			{
				Vertices = mesh.vertices;
				UVs = mesh.uv;
			}
		}

		public bool MorphUVs = true;

		[ObservableProperty(EditedCallbackName = "UpdateMeshes")]
		public Mesh MeshFrom;

		[ObservableProperty(EditedCallbackName = "UpdateMeshes")]
		public Mesh MeshTo;

		[ObservablePropertyFloatRange(Min = 0, Max = 1, EditedCallbackName = "UpdateValue")]
		[SerializeField]
		private float _value;

		private MeshFilter _filter;

		public float Value
		{
			get { return _value; }
			set { SetValue(value); }
		}
		public Mesh CurrentMesh { get; private set; }
		private MeshData _curMeshData;

		public void SetComplexMorph(Mesh srcMesh, Mesh dstMesh, ref MeshData meshData, float t)
		{
			// A t outside 0..1 is clamped, for example 1.5 becomes 1, which gives exactly MeshTo.
			t = Mathf.Clamp01(t);

			var srcVertices = srcMesh.vertices;
			var dstVertices = dstMesh.vertices;

			var srcUVs = srcMesh.uv;
			var dstUVs = dstMesh.uv;

			// Callers must pass meshes with at least as many vertices and UVs as meshData holds;
			// on the Value path CheckSetup ensures the two vertex counts match.
			for (var i = 0; i < meshData.Vertices.Length; i++)
			{
				ref var vertex = ref meshData.Vertices[i];
				// Example: t = 0.25, source (0,0,0), target (4,0,0) writes (1,0,0) straight into
				// the buffer.
				vertex = Vector3.Lerp(srcVertices[i], dstVertices[i], t);

				if (MorphUVs)
				{
					ref var uv = ref meshData.UVs[i];
					uv = Vector2.Lerp(srcUVs[i], dstUVs[i], t);
				}
			}

			CurrentMesh.vertices = meshData.Vertices;

			if (MorphUVs)
			{
				CurrentMesh.uv = meshData.UVs;
			}

			// Bounds are recomputed so culling matches the morphed shape.
			CurrentMesh.RecalculateBounds();

		}
	
		public void SetMorph(float t)
		{
			SetComplexMorph(MeshFrom, MeshTo, ref _curMeshData, t);
		}

		private bool CheckSetup()
		{
			if (!_filter || !MeshFrom || !MeshTo || _curMeshData == null )
			{
				Debug.LogError("MeshMorpher mesh has not been setup correctly");
				return false;
			}

			if (MeshFrom.vertexCount != MeshTo.vertexCount)
			{
				Debug.LogError("Mesh doesn't have the same number of vertices as the first mesh");
				return false;
			}

			return true;
		}

		private void Awake()
		{
			Init();
		}

		public void Init()
		{
			_filter = GetComponent<MeshFilter>();

			if (MeshFrom)
			{
				_curMeshData = new MeshData(MeshFrom);
				// Reapplies the stored blend so the mesh shows the serialized Value as soon as the
				// component wakes.
				UpdateValue();
			}
		}

		private void SetValue(float value)
		{
			if (!CheckSetup())
			{
				return;
			}

			// The value is stored only after setup passes, so a failed call leaves the previous
			// value in place.
			_value = value;
			SetMorph(value);
		}

		public void UpdateMeshes()
		{
			if (!MeshFrom || !_filter)
			{
				return;
			}

			// Instantiate gives a separate mesh, so vertex writes do not alter the MeshFrom asset.
			CurrentMesh = Instantiate(MeshFrom);
			_filter.sharedMesh = CurrentMesh;

			_curMeshData = new MeshData(MeshFrom);
		}

		/// <summary>
		/// Returns a renamed copy of the mesh, or null when none is assigned.
		/// </summary>
		private static Mesh SerilizeMesh(Mesh mesh)
		{
			Mesh newMesh = null;
			if (mesh)
			{
				newMesh      = Instantiate(mesh);
				newMesh.name = mesh.name + "SerializedCopy";
			}
			return newMesh;
		}

		[ContextMenu("CopyMeshes")]
		private void CopyMeshes()
		{
			MeshFrom = SerilizeMesh(MeshFrom);
			MeshTo = SerilizeMesh(MeshTo);
		}
		
		/// <summary>
		/// Fills in missing buffers and the working mesh before validation, then reapplies _value.
		/// </summary>
		private void UpdateValue()
		{
			if ( _curMeshData == null && MeshFrom )
			{
				_curMeshData = new MeshData(MeshFrom);
			}

			if (!CurrentMesh)
			{
				UpdateMeshes();
			}

			if(!CheckSetup())
			{
				return;
			}

			SetValue(_value);
		}
	}
}
