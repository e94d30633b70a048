/*
 * Binding over a list of paths; a null list registers nothing.
 */
using System.Collections.Generic;

namespace Assets.Views.Base.Common.Bindings.Core {
public abstract class MultiBinding : BaseBinding {
	public List<BindingPath> Paths;

	protected override void RegisterPaths() {
		if (Paths == null)
			return;

		for (int index = 0; index < Paths.Count; ++index) {
			var bindPath = Paths[index];
			// The path is copied out, updated by reference and stored back so changes made by
			// RegisterPath reach the list.
			RegisterPath(ref bindPath);
			Paths[index] = bindPath;
		}
	}
}
}
