/*
 * Represents one selectable favorite-user category, with its icon type id and localized title. A
 * click raises OnSelect with the stored type and then marks this item active; deactivating other
 * items is left to whoever handles the event.
 */
using System;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Misc;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;

namespace Assets.ViewModel.Base.Forms.CommandCenter.Contacts
{
	public class FavoriteUserTypeItemContext: SimpleContext
	{
		public readonly BoolProperty IsActive = new BoolProperty();
		public readonly StringProperty Title = new StringProperty();
		public readonly IntProperty TypeId = new IntProperty();

		public event Action<FavoriteUserTypeId> OnSelect; 

		public FavoriteUserTypeId FavoriteTypeId { get; private set; }

		public void Set(FavoriteUserTypeId typeId, string title)
		{
			int favUserType = AvatarHelper.GetFavoriteUserIconTypeId(typeId);
			// Types without an icon (-1) are ignored, and the item keeps its previous type, icon
			// and title.
			if (favUserType == -1)
			{
				return;
			}

			FavoriteTypeId = typeId;
			TypeId.Set(favUserType);
			Title.Set(Localizer.Instance.Localize(title));
		}

		public void Activate()
		{
			IsActive.Set(true);
		}

		public void Deactivate()
		{
			IsActive.Set(false);
		}

		public void OnClick()
		{
			if (OnSelect != null)
			{
				// The event fires before Activate, so handlers see this item as still inactive.
				OnSelect(FavoriteTypeId);
			}
			Activate();
		}
	}
}
