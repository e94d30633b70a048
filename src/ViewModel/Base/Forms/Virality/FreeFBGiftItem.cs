/*
 * Represents one entry in a list of free gifts or Facebook friends, holding selection state, name,
 * avatar and gift resources. One Set fills it from a Facebook note and a user note. The other
 * fills it from a FreeGift: it resolves the sender's social id through the Facebook friends list
 * and notes, checks whether the gift still earns a bonus, and starts a ticker. RefreshOnNormalized
 * re-checks the bonus on each tick and shows the time left until it expires, stopping once the
 * bonus is gone. Toggling selection raises SelectionChanged, while SetItemSelection ignores dummy
 * entries.
 */
using System;
using System.Globalization;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.SocialInteraction.Facebook;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Misc.FreeGifts;
using Assets.Model.Base.Gameplay.Stats;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;

namespace Assets.ViewModel.Base.Forms.Virality
{
    public class FreeFBGiftItem : RefreshableContext
    {
        private string _socialId;
        /// <summary>
        /// The FacebookId setter and both Set methods keep _fbId and _fbIdStr in step; the string
        /// uses the invariant culture, so no locale-specific digits or separators appear.
        /// </summary>
        private long _fbId;
        private string _fbIdStr;
        private string _socialRequestId;
        private FreeGift _gift;
        private Resources _giftResources = new Resources();
        public readonly BoolProperty IsDummy = new BoolProperty();
        public readonly BoolProperty Selected = new BoolProperty();
        public readonly BoolProperty HasBonus = new BoolProperty();
        public readonly StringProperty NickName = new StringProperty();
        public NameProperty Name = new NameProperty();
        public readonly StringProperty BonusTime = new StringProperty();
        public readonly AvatarContext Avatar = new AvatarContext();
        public readonly ResourcesContext Resources = new ResourcesContext();
        public event Action SelectionChanged;
        public string SocialIdType, PortraitUrl, ShortPortraitUrl, ShortPortraitId;
        public bool FacebookSigned;
        public UserCardPreRenderedOptions Options;

        public FreeFBGiftItem() { }

        public Resources GiftResources { get { return _giftResources; } set { _giftResources = value; } }
        public long FacebookId
        {
            get
            {
                return _fbId;
            }
            set { _fbId = value; _fbIdStr = value.ToString(CultureInfo.InvariantCulture); }
        }

        public string FacebookIdStr
        {
            get
            {
                return _fbIdStr;
            }
        }

        public string SocialId { get { return _socialId; } set { _socialId = value; } }

        /// <summary>
        /// Returns the same field as SocialId. After the gift Set, this can be the friend's
        /// resolved id rather than the gift's raw FromSocialId.
        /// </summary>
        public string FromSocialId
        {
            get
            {
                return _socialId;
            }
        }

        public string SocialRequestId
        {
            get
            {
                return _socialRequestId;
            }
        }

        public FreeFBGiftItem Set(FacebookNote note, UserNote userNote)
        {
            // A null note leaves the item unchanged.
            if (note == null)
            {
                return this;
            }

            this._socialId = note.SocialId;
            this._fbId = note.Id;
            this._fbIdStr = note.Id.ToString(CultureInfo.InvariantCulture);

            // The nickname is empty when there is no user note, and the name is wrapped in
            // parentheses, so X becomes "(X)".
            this.NickName.Set(userNote == null ? string.Empty : userNote.SectorName);
            this.Name.Set(string.Format("({0})", note.Name));
            this.Avatar.Set(userNote);

            // Friend entries start selected.
            this.Selected.Set(true);
            return this;
        }

        public FreeFBGiftItem Set(Assets.Model.Base.Gameplay.UserReadContext user, FreeGift gift, bool isDummy = false, bool forViber = false)
        {
            // Dummy entries start unselected and skip all gift data; real gifts start selected.
            this.IsDummy.Set(isDummy);
            this.Selected.Set(!isDummy);

            if (!this.IsDummy)
            {
                this._gift = gift;
                this._socialId = gift.FromSocialId;
                this._socialRequestId = gift.SocialRequestId;
                this._giftResources = gift.Resources;
                this.Resources.Set(gift.Resources);

                FacebookNote friend;
                // For an id starting with "fb", the prefix is stripped and the rest is parsed as a
                // number, so "fb123" gives 123. A friend with that id supplies its own SocialId.
                // If parsing fails, there is no friends list, or no friend matches, the gift's id
                // is kept.
                if (gift.FromSocialId.StartsWith("fb"))
                {
                    long fbId;
                    if (long.TryParse(gift.FromSocialId.Remove(0, "fb".Length), out fbId) &&
                        AppModel.Social.Facebook.Friends != null)
                    {
                        friend = AppModel.Social.Facebook.Friends.FirstOrDefault(item => item.Id == fbId);

                        if (friend != null)
                        {
                            this._socialId = friend.SocialId;
                        }
                    }
                }

                // Both lookups use the id as resolved above.
                var note = AppModel.Social.Facebook.Notes.GetBySocialId(this._socialId);
                var unote = AppModel.UserNotes.GetBySocialId(this._socialId);

                if (note != null)
                {
                    this._fbId = note.Id;
                    this._fbIdStr = note.Id.ToString(CultureInfo.InvariantCulture);

                    this.NickName.Set(unote == null ? string.Empty : unote.SectorName);
                    this.Name.Set(string.Format("({0})", note.Name));
                }
                else
                {
                    // With no Facebook note, the name is blank and the Facebook id fields keep
                    // their earlier values.
                    this.Name.Set(string.Empty);
                }

                this.Avatar.Set(unote);

                // The bonus is checked before the ticker starts, so the first display is already
                // current.
                this.CheckBonus(user);

                this.Subscriber.EnableOnNormalized(user);
            }

            return this;
        }
        
        protected override void RefreshOnNormalized(UserReadContext user)
        {
            this.CheckBonus(user);
            if ((bool)this.HasBonus)
            {
                // Time left is the gift's creation time plus the bonus period, minus the user's
                // normalized time; for a gift created at 12:00 with a one-hour period, at 12:20
                // this gives 40 minutes.
                var timeleft = this._gift.DateCreatedRaw.Add(StatsWrapperReadOnly.BonusPeriod) - user.Normalization.Time;
                this.BonusTime.Set(FormatHelper.GetDateTimeString(timeleft,DateFormatModes.Full, false, false, false, false));
            }
            else
            {
                // Stops the ticker once the gift no longer earns a bonus.
                this.Subscriber.DisableOnNormalized();
            }
        }

        private void CheckBonus(Assets.Model.Base.Gameplay.UserReadContext user)
        {
            this.HasBonus.Set(this._gift != null && user.Stats.IsBonusGiftRequest(this._gift.DateCreated));
            // A gift flagged as a bonus that no longer qualifies gets its resources recalculated
            // by the stats. These replace both the stored and the displayed resources.
            var shouldRefreshGiftResources = this._gift != null && !user.Stats.IsBonusGiftRequest(this._gift.DateCreated) && this._gift.Bonus;
            if (shouldRefreshGiftResources)
            {
                this._giftResources = user.Stats.RecalculateExpiredGift(this._gift);
                this.Resources.Set(this._giftResources);
            }
        }

        /// <summary>
        /// Dummy entries keep their current selection.
        /// </summary>
        public void SetItemSelection(bool selected)
        {
            if (this.IsDummy)
            {
                return;
            }

            this.Selected.Set(selected);
        }

        /// <summary>
        /// Toggles even dummy entries, then notifies any listeners.
        /// </summary>
        public void SelectItem()
        {
            this.Selected.Set(!this.Selected.Value);
            if (this.SelectionChanged != null)
            {
                this.SelectionChanged();
            }
        }

        public void OnSendInvites()
        {
            AppModel.Social.Facebook.SendInvites();
        }

        /// <summary>
        /// The name's property, which a plain string converts to (a new property holding it).
        /// </summary>
        public class NameProperty : StringProperty
        {
            /// <summary>
            /// Each conversion builds a new property, so assigning a string to the public Name
            /// field replaces the property object instead of setting the value of the existing one.
            /// </summary>
            public static implicit operator NameProperty(string value)
            {
                var property = new NameProperty();
                property.Set(value);
                return property;
            }
        }
    }
}
