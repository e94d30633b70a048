/*
 * Authorization popup that, on Start, sets its own UIWidget, if one exists, to recompute its
 * anchors on every update.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	public class NordsAuthorizationPopup : Popup<NordsAuthorizationContext>
	{
		public override PopupType Type
		{
			get { return PopupType.AuthorizationPopup; }
		}

		public void Start()
		{
			var widget = GetComponent<UIWidget>();

			if (widget != null) {
				widget.updateAnchors = UIRect.AnchorUpdate.OnUpdate;
			}
		}
	}
}
