/*
 * Loading-screen view that exposes progress text, a progress value, size text and a
 * download-visibility flag through its own context.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Views.Base.Common.Bundles
{
	[AddComponentMenu("Braredex/Resources/Loading Progress")]
	public class LoadingProgress : BaseView
	{
		public class LoadingContext : Assets.ViewModel.Base.Common.Contextes.SimpleContext
		{
			public readonly StringProperty ProgressText = new StringProperty();
			public readonly FloatProperty Progress = new FloatProperty();
			public readonly StringProperty SizeText = new StringProperty();
			public readonly BoolProperty ShowDownloadinProgress = new BoolProperty();
		}

		private readonly LoadingContext _loadingContext = new LoadingContext();

		protected override void Awake()
		{
			base.Awake();

			// Set after base.Awake() so this context is in place before anything reads Context.
			Context = _loadingContext;
		}
	}
}
