/*
 * Shows another player's public data taken from AppModel.UserNotes. Set stores the id, Subscribe
 * listens for changes to that user's note, and Refresh copies the avatar, name, sector skin,
 * all-time rating, alliance rank and map position. OnGoToOnMap opens the map at the note. Without
 * an id or a note, every method leaves the properties untouched.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base.Forms.Ratings;

namespace Assets.ViewModel.Base.Forms.UserInfo
{
    public class AnotherUserProfileContext : RefreshableContext
    {
        /// <summary>
        /// Stays null until Set is called, and every method below returns early in that case.
        /// </summary>
        private long? _userId;
		
		public readonly AvatarContext AvatarContext = new AvatarContext();
        
		public readonly StringProperty Name = new StringProperty();
        
		public readonly StringProperty MapPos = new StringProperty();

        /// <summary>
        /// Starts at -1 until a note provides a skin.
        /// </summary>
        public readonly IntProperty SectorSkinId = new IntProperty(-1);

        public readonly StringProperty RankString = new StringProperty();

        public readonly OwnRatingSimpleContext OweRaitingContext = new OwnRatingSimpleContext();

        public void Set(long userId)
        {
            _userId = userId;
        }

        protected override void Subscribe(Model.Base.Gameplay.UserReadContext user)
        {
            if (!_userId.HasValue)
            {
                return;
            }

            // The filter passes only note changes for this user's id; it reads _userId when the
            // event fires.
            Subscriber.Enable<long>(
                AppModel.UserNotes.NoteChanged,
                id => { return _userId.GetValueOrDefault() == id && _userId.HasValue; });
        }

        protected override void Refresh(Model.Base.Gameplay.UserReadContext user)
        {
            if (!_userId.HasValue)
            {
                return;
            }

            var userNote = AppModel.UserNotes[_userId.Value];

            if (userNote == null)
            {
                return;
            }

            AvatarContext.Set(userNote);
            Name.Set(userNote.SectorName);

            SectorSkinId.Set(GlobalMapSectorsHelper.GetSectorSkin(userNote));

            OweRaitingContext.Set(_userId.Value, RatingPeriod.AllTime);

            // Empty when the player has no alliance rank.
            RankString.Set(!userNote.AllianceRankId.HasValue ? string.Empty : userNote.AllianceRankId.Value.ToString());

            // A null map position keeps the previously shown value.
            if (userNote.MapPos != null)
            {
                MapPos.Set(userNote.MapPos.ToString());
            }
        }

        public void OnGoToOnMap()
        {
            if (!_userId.HasValue)
            {
                return;
            }

            var userNote = AppModel.UserNotes[_userId.Value];

            if (userNote == null)
            {
                return;
            }

	        AppViewModel.MainScene.OpenMap(userNote);
        }
    }
}
