/*
 * Item for one selectable avatar or character in a list. It holds the item's id, picture index and
 * selection flag, plus gender and race title when built from character data. OnSelect marks the
 * item selected and reports its id through the callback given to Set.
 */
using System;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.SelectAvatar;

namespace Assets.ViewModel.Nords.Forms.ChooseHeroForm
{
    public class NordsSelectAvatarItemContext : SelectAvatarItemContext
    {
        public readonly IntProperty Avatar = new IntProperty();
        public readonly StringProperty RaceTitle = new StringProperty();
        public readonly BoolProperty IsMale = new BoolProperty();
        public readonly BoolProperty Selected = new BoolProperty();
        public int Id { get; private set; }

        public NordsSelectAvatarItemContext()
        { }

        /// <summary>
        /// The id-only form leaves IsMale and RaceTitle at their previous values.
        /// </summary>
        public void Set(int avatarId, Action<int> callback, int currentIndex)
        {
            _onClick = callback;
            Id = avatarId;
            // Selected is true only for the item whose id matches currentIndex.
            Selected.Set(currentIndex == avatarId);
            Avatar.Set(avatarId);
        }

        public void Set(CharacterInfo data, Action<int> callback, int currentIndex)
        {
            _onClick = callback;
            Id = data.Id;
            Selected.Set(currentIndex == data.Id);
            Avatar.Set(data.Id);
            IsMale.Set(data.CharacterGender == Gender.Male);

            // Same race-to-title mapping as the choose character form; other races leave RaceTitle
            // unchanged.
            switch (data.CharacterRace)
            {
                case Race.Human:
                    RaceTitle.Set(Localizer.Instance.Localize("forms-common-troopsGroupIdInfantry"));
                    break;
                case Race.Orc:
                    RaceTitle.Set(Localizer.Instance.Localize("forms-common-troopsOrderIdArmoured"));
                    break;
                case Race.Elf:
                    RaceTitle.Set(Localizer.Instance.Localize("forms-common-troopsOrderIdArtillery"));
                    break;
            }
        }

        public void OnSelect()
        {
            Selected.Set(true);
            // Without a callback, selecting only sets the local flag.
            if (_onClick != null)
            {
                _onClick(Id);
            }
        }
    }
}
