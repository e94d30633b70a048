using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;

namespace Assets.Model.Base.Gameplay.DatabaseEntities
{
	/// <summary>
	/// Works out a property of a scene object type.
	/// </summary>
	public static class Specifications
	{
		/// <summary>
		/// The property's value for the type on top of the base value. No kind of modifier is
		/// defined, so the modifiers change nothing.
		/// </summary>
		public static double Calc(Func<SceneObjectType, double> property, SceneObjectType type, IEnumerable<Modifier> modifiers, double baseValue)
		{
			return baseValue + property(type);
		}
	}
}
