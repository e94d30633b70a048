using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;

namespace Assets.Model.Base.Gameplay.Static.Data {
	/// <summary>
	/// The scene object types by kind.
	/// </summary>
	public class StaticObjectTypesData {
		private readonly List<SceneObjectType> _types;

		public StaticObjectTypesData(List<SceneObjectType> types) {
			_types = types;
		}

		/// <summary>
		/// Each technology with the drawing info of its drawing type (the type whose id is 100
		/// above it), null when it has no drawing.
		/// </summary>
		public IEnumerable<TechnologyType> Technologies {
			get {
				return _types.Where(t => t.IsTechnology).Select(t => {
					var drawing = StaticData.GetDrawingForTechnology(t.Id);
					return new TechnologyType { Id = t.Id, DrawingInfo = drawing == null ? null : drawing.DrawingInfo };
				});
			}
		}

		public class TechnologyType {
			public int Id;
			public DrawingTypeInfo DrawingInfo;
		}
	}
}
