using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.Views.Base.Common.Bindings.Core.Helpers {
public static class PropertyExtensions {
	/// <summary>
	/// PropertiesHelper.TryGetProperty in call form: property.TryGetProperty(out Property&lt;T&gt;).
	/// </summary>
	public static bool TryGetProperty<T>(this Property p, out Property<T> result) {
		return PropertiesHelper.TryGetProperty(p, out result);
	}
}
}
