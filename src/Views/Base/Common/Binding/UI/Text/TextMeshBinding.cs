/*
 * Writes a bound property, of any type TextPropertiesHelper can read, into the TextMesh on the
 * same GameObject through Format. Bind subscribes only after the helper accepts the property, and
 * Unbind drops the helper, so OnChange writes nothing while unbound.
 */
using Assets.Model.Base.Common.Logging;
using Assets.Views.Base.Common.Binding.Core;
using Assets.Views.Base.Common.Binding.Core.Helpers;
using Assets.ViewModel.Base.Common.Contextes.Core;
using System;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.UI.Text
{
	public class TextMeshBinding : NguiBinding
	{
		public string Format = "{0}";

		protected TextMesh Target;
		private TextPropertiesHelper _helper;
		private Property _property;

		protected override void OnAwake()
		{
			Target = GetComponent<TextMesh>();
			if(!Target)
			{
				throw new NullReferenceException("Couldn't find TextMesh for binding");
			}
		}
	
		protected override void Bind ()
		{
			_property = FindProperty(Path);
			if (_property == null)
				return ;

			_helper = new TextPropertiesHelper();
			// If the helper cannot read this property type, no subscription is made and the text
			// is never updated.
			if (_helper.UpdateGetter(_property) == false)
				return ;

			_property.OnChange += OnChange;
		}

		protected override void Unbind ()
		{
			Unsubscribe(ref _property);

			_helper = null;
		}

		protected override void OnChange ()
		{
			if (Target && _helper != null)
			{
				Target.text = string.Format(Format, _helper.GetValue());
			}
		}
	}
}
