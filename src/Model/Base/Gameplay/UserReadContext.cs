/*
 * Gives a thread a locked, read-only view of one user's state. The constructor takes the wrapper's
 * monitor, or joins one this thread already holds, and Dispose releases it, so every context must
 * be disposed on every path. An outermost read records a hash of the user's game data when it
 * opens and compares it again in Dispose, logging an error if the data changed. The check is
 * skipped when an edit context was opened on the same wrapper in between, which the wrapper's edit
 * count shows. Everything else passes through to the wrapper's user data and its read-only
 * sub-wrappers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay.Artifacts;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay
{
    /// <summary>
    /// Read view of a user's state. The outermost context of a thread holds the wrapper's monitor
    /// until it is disposed, so other threads see the user only between whole reads and edits.
    /// </summary>
    public class UserReadContext : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(UserReadContext));

        /// <summary>
        /// Thread-static, so each thread has its own outermost context.
        /// </summary>
        [ThreadStatic]
        private static UserReadContext _current;

        /// <summary>
        /// Volatile because the switch may be flipped from another thread while contexts are open;
        /// it is read both at open and in Dispose, so turning it on mid-read also skips that read's
        /// final check.
        /// </summary>
        private static volatile bool _disableUserValidation;

        /// <summary>
        /// The lock object and the identity of the user; UserRef compares it to tell which user's
        /// context a reference came from.
        /// </summary>
        protected internal readonly UserWrapper Wrapper;

        /// <summary>
        /// True only when this context took the monitor; a nested context leaves unlocking and
        /// validation to the outer one.
        /// </summary>
        private readonly bool _entered;
        /// <summary>
        /// Game data hash taken at open, or null when no check will run: nested, edit, disabled, or
        /// data that could not be hashed.
        /// </summary>
        private readonly int? _hash;
        /// <summary>
        /// The wrapper's edit count as this context saw it at open.
        /// </summary>
        private readonly int _edits;
        private bool _disposed;

        /// <summary>
        /// A context opened while this thread already reads the same user is nested: it takes no
        /// lock and is allowed only with allowNestedContext. With tryEnter the monitor is not
        /// waited for; a user held by another thread then throws.
        /// </summary>
        public UserReadContext(UserWrapper wrapper, bool allowNestedContext = false, bool tryEnter = false)
        {
            if (wrapper == null)
                throw new ArgumentNullException("wrapper");

            Wrapper = wrapper;

            // Monitor.IsEntered is true only for the thread holding the lock, so this detects
            // re-entry by the same thread, not contention from others.
            if (Monitor.IsEntered(wrapper))
            {
                if (!allowNestedContext)
                    throw new InvalidOperationException("A user context is already open on this thread");
            }
            else
            {
                if (tryEnter)
                {
                    // TryEnter returns at once, so a busy user fails fast instead of blocking this
                    // thread.
                    if (!Monitor.TryEnter(wrapper))
                        throw new InvalidOperationException("The user is held by another thread");
                }
                else
                {
                    // Blocks until every other thread's outermost context on this user is
                    // disposed.
                    Monitor.Enter(wrapper);
                }
                _entered = true;
            }

            // Only the first context opened while none is current becomes Current; later ones,
            // nested or for another user, do not, and none takes over when it is disposed.
            if (_current == null)
            {
                _current = this;
            }

            // An edit opened inside a read changes the user on purpose; counting edits on the
            // wrapper lets the outer read tell that apart from a change made through a read.
            if (this is UserEditContext)
            {
                wrapper.EditCount++;
            }
            // Example: a read opens with EditCount 4, so _edits is 4; a nested UserEditContext
            // raises the count to 5; at Dispose 5 differs from 4 and the hash comparison is
            // skipped, since the change came from an edit.
            _edits = wrapper.EditCount;

            // Only an outermost read is validated: its user must hash the same on Dispose.
            if (_entered && !(this is UserEditContext) && !_disableUserValidation)
            {
                // Hashed only after the lock is held, so no other thread's context can change the
                // data between here and Dispose.
                _hash = CalcUserHash();
            }
        }

        /// <summary>
        /// The outermost open context of this thread, or null.
        /// </summary>
        public static UserReadContext Current
        {
            get { return _current; }
        }

        /// <summary>
        /// Turns off the check that a read context leaves the user unchanged.
        /// </summary>
        public static bool DisableUserValidation
        {
            get { return _disableUserValidation; }
            set { _disableUserValidation = value; }
        }

        /// <summary>
        /// Null when the user's data cannot be hashed; the check is then skipped.
        /// </summary>
        private int? CalcUserHash()
        {
            // GameData is read outside the try; a null result hashes as 0, so a user without game
            // data still validates.
            var data = Wrapper.User.GameData;
            try
            {
                return data == null ? 0 : data.CalcHash();
            }
            catch (Exception e)
            {
                // A null here at open leaves _hash empty and turns the check off for this context.
                Log.Warn("User validation skipped: " + e.Message);
                return null;
            }
        }

        public virtual void Dispose()
        {
            // Repeated calls are no-ops, so the monitor is exited at most once per entry.
            if (_disposed) return;
            _disposed = true;

            // Cleared before the nested return, so a context that became Current without taking
            // the lock still stops being Current.
            if (_current == this)
            {
                _current = null;
            }

            // A nested context holds no lock, so there is nothing to release or check.
            if (!_entered) return;

            try
            {
                if (_hash.HasValue && _edits == Wrapper.EditCount && !_disableUserValidation && _hash != CalcUserHash())
                {
                    Log.Error("User was changed inside a read context");
                }
            }
            finally
            {
                // In finally so the lock is released even if reading the user for the check
                // throws; otherwise other threads would wait on this user forever.
                Monitor.Exit(Wrapper);
            }
        }

        #region User data

        /// <summary>
        /// The properties in this region read the wrapper's User on every call, so they show the
        /// state as it is now, including in-place merges.
        /// </summary>
        public long Id
        {
            get { return Wrapper.User.Id; }
        }

        public UserGameData RawGameData
        {
            get { return Wrapper.User.GameData; }
        }

        public UserSocialData RawSocialData
        {
            get { return Wrapper.User.SocialData; }
        }

        public long Revision
        {
            get { return Wrapper.User.GameData.Revision; }
        }

        public MapPos MapPos
        {
            get { return Wrapper.User.GameData.MapPos; }
        }

        public ConstructionData ConstructionData
        {
            get { return Wrapper.User.GameData.ConstructionData; }
        }

        public UserArtifactData ArtifactData
        {
            get { return Wrapper.User.GameData.ArtifactData; }
        }

        /// <summary>
        /// The user's artifacts, as ArtifactData.
        /// </summary>
        public UserArtifactData Artifacts
        {
            get { return ArtifactData; }
        }

        /// <summary>
        /// The sequence the getter gives, or an empty one when it gives null.
        /// </summary>
        public IEnumerable<T> NotNull<T>(Func<UserReadContext, IEnumerable<T>> getter)
        {
            // The getter receives this context, so it can read any part of the user; a null result
            // becomes an empty sequence that callers can enumerate without a check.
            return getter(this) ?? Enumerable.Empty<T>();
        }

        #endregion

        #region Wrappers

        public Users.ResourceWrapperReadOnly Resources
        {
            // Each of these returns the wrapper's member under its read-only type; what keeps
            // other threads' contexts off the user during the read is this context's lock, held
            // until Dispose.
            get { return Wrapper.Resources; }
        }

        public Messages.MessageWrapperReadonly Messages
        {
            get { return Wrapper.Messages; }
        }

        public Misc.KnownUserWrapperReadOnly KnownUsers
        {
            get { return Wrapper.KnownUsers; }
        }

        public SectorScene.SectorWrapperReadOnly Sector
        {
            get { return Wrapper.Sector; }
        }

        public Technologies.DrawingWrapperReadOnly Drawings
        {
            get { return Wrapper.Drawings; }
        }

        public Users.WorkerWrapperReadOnly Workers
        {
            get { return Wrapper.Workers; }
        }

        public Stats.StatsWrapperReadOnly Stats
        {
            get { return Wrapper.Stats; }
        }

        public Quests.GlobalEventsWrapperReadOnly GlobalEvents
        {
            get { return Wrapper.GlobalEvents; }
        }

        public Quests.QuestWrapperReadOnly Quests
        {
            get { return Wrapper.Quests; }
        }

        public Technologies.TechnologyWrapperReadOnly Technologies
        {
            get { return Wrapper.Technologies; }
        }

        public Units.TroopsWrapperReadOnly Troops
        {
            get { return Wrapper.Troops; }
        }

        public Units.UnitWrapperReadOnly Units
        {
            get { return Wrapper.Units; }
        }

        public Shop.ShopWrapperReadOnly Shop
        {
            get { return Wrapper.Shop; }
        }

        public Locations.LocationWrapperReadOnly Locations
        {
            get { return Wrapper.Locations; }
        }

        public Users.ConstructionWrapperReadOnly Construction
        {
            get { return Wrapper.Construction; }
        }

        public Raids.RaidWrapperReadOnly Raids
        {
            get { return Wrapper.Raid; }
        }

        public Alliances.AllianceWrapperReadOnly Alliance
        {
            get { return Wrapper.Alliance; }
        }

        public Shop.BlackMarket.BlackMarketWrapperReadOnly BlackMarket
        {
            get { return Wrapper.BlackMarket; }
        }

        public Skills.SkillWrapperReadOnly Skills
        {
            get { return Wrapper.Skills; }
        }

        public Users.GameSettingsWrapperReadOnly GameSettings
        {
            get { return Wrapper.GameSettings; }
        }

        public Misc.NotificationsWrapperReadOnly Notifications
        {
            get { return Wrapper.Notifications; }
        }

        public LoyalityProgram.LoyalityProgramWrapperReadOnly LoyalityProgram
        {
            get { return Wrapper.LoyalityProgram; }
        }

        public ResourcesConversion.ResourcesConversionWrapperReadOnly ResourcesConversion
        {
            get { return Wrapper.ResourcesConversion; }
        }

        public Vip.VipWrapperReadOnly Vip
        {
            get { return Wrapper.Vip; }
        }

        public Invitation.InvitationWrapperReadOnly Invitation
        {
            get { return Wrapper.Invitation; }
        }

        public Gems.GemWrapperReadOnly Gem
        {
            get { return Wrapper.Gem; }
        }

        public Chat.ChatSettingsWrapperReadOnly ChatSettings
        {
            get { return Wrapper.ChatSettings; }
        }

        public SessionChest.SessionChestWrapperReadOnly SessionChest
        {
            get { return Wrapper.SessionChest; }
        }

        public Map.MapWrapperReadOnly Map
        {
            get { return Wrapper.Map; }
        }

        public Inventory.InventoryWrapperReadOnly Inventory
        {
            get { return Wrapper.Inventory; }
        }

        public Character.CharacterWrapperReadOnly Character
        {
            get { return Wrapper.Character; }
        }

        public Effects.EffectWrapperReadonly Effect
        {
            get { return Wrapper.Effect; }
        }

        public Bluelight.BluelightWrapperReadOnly Bluelight
        {
            get { return Wrapper.Bluelight; }
        }

        public Users.ExperienceWrapperReadOnly Experience
        {
            get { return Wrapper.Experience; }
        }

        public Users.NormalizationWrapperReadOnly Normalization
        {
            get { return Wrapper.Normalization; }
        }

        public Users.BuyingWrapper Buying
        {
            get { return Wrapper.Buying; }
        }

        public Network.Http.Portraits Portraits
        {
            // Unlike the wrapper members above, a new object is made on each call, and it does not
            // use this context.
            get { return new Network.Http.Portraits(); }
        }

        public Caravans.CaravansWrapperReadOnly Caravans
        {
            // A new caravans view is built on this context on each call, so it reads through a
            // context that releases the user on Dispose.
            get { return new Caravans.CaravansWrapperReadOnly(this); }
        }

        #endregion
    }
}
