/*
 * Holds the display state for one player row of a rating list: point text, a place number or
 * top-three cup flags, an optional prize and one rating icon flag. One constructor only sets a
 * rating name. The other fills points, cup mode, user note and place number from a RatingItem.
 */
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.Dependencies.Utility;
using Assets.ViewModel.Base.Forms.Ratings;

namespace Assets.ViewModel.Base.Forms.Ratings
{
    public class PlayerRatingItemContext : SimpleContext
    {
        public readonly StringProperty 
            Points = new StringProperty(),
            Prize = new StringProperty(), 
            PlaceNumber = new StringProperty();

        public readonly UserNoteContext UserNote = new UserNoteContext();
        public readonly BoolProperty 
            ShowCup = new BoolProperty(), 
            ShowPrize = new BoolProperty();

        public readonly BoolProperty
            ShowFirstPlaceCup = new BoolProperty(),
            ShowSecondPlaceCup = new BoolProperty(),
            ShowThirdPlaceCup = new BoolProperty();

        public readonly StringProperty RatingName = new StringProperty();

        public readonly BoolProperty
            ShowAttackIcon = new BoolProperty(),
            ShowDefenseIcon = new BoolProperty(),
            ShowRobberIcon = new BoolProperty(),
            ShowRaidIcon = new BoolProperty();

        public enum RatingIcon { Attack, Defense, Robber, Raid }

        /// <summary>
        /// Creates an item that carries only a rating name, with no points or place.
        /// </summary>
        public PlayerRatingItemContext(string ratingName)
        {
            RatingName.Set(ratingName);
        }

        public PlayerRatingItemContext(RatingItem item, int place)
        {
            SetCorrectPointsValue(item.Points);
            SetPlaceMode(place);
            UserNote.Set(item.EntityId);
            // The place number is set for every place, including 1 to 3, where SetPlaceMode sets
            // only the cup flags.
            PlaceNumber.Set(place);
        }

        public void SetCorrectPointsValue(long points)
        {
            // Points above 1000 are shown as unrounded thousands with a localized suffix: 2500
            // gives 2.5 plus the suffix and 1234 gives 1.234 plus it. 1000 gives a value of 1,
            // fails the test and shows as 1000.
            double value = points;
            value = value/1000;


            if (value > 1)
            {
                Points.Set(string.Format("{0}{1}",  value, 
                    Localizer.Instance.Localize("command-shortening-thousand")));
            }
            else
            {
                Points.Set(string.Format("{0}", points));
            }
        }

        public void SetPlaceMode(int place)
        {
            // Places 1 to 3 set ShowCup and their own cup flag; any other place, including 0 or a
            // negative one, sets only the number.
            switch (place)
            {
                case 1:
                    ShowFirstPlaceCup.Set(true);
                    ShowCup.Set(true);
                    break;
                case 2:
                    ShowSecondPlaceCup.Set(true);
                    ShowCup.Set(true);
                    break;
                case 3:
                    ShowThirdPlaceCup.Set(true);
                    ShowCup.Set(true);
                    break;
                default:
                    PlaceNumber.Set(place);
                    break;
            }
        }

        public void SetPrize(int prize)
        {
            ShowPrize.Set(true);
            Prize.Set(prize.ToString());
        }

        /// <summary>
        /// Sets only the matching flag to true and clears none of the others.
        /// </summary>
        public void SetRatingIcon(RatingIcon icon)
        {
            switch (icon)
            {
                case RatingIcon.Attack:
                    ShowAttackIcon.Set(true);
                    break;
                case RatingIcon.Defense:
                    ShowDefenseIcon.Set(true);
                    break;
                case RatingIcon.Robber:
                    ShowRobberIcon.Set(true);
                    break;
                case RatingIcon.Raid:
                    ShowRaidIcon.Set(true);
                    break;
            }
        }
    }
}
