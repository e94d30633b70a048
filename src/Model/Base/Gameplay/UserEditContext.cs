/*
 * Gives editing code writable access to every user component: each property hides the
 * UserReadContext member of the same name with `new` and returns the wrapper's writable component.
 * The first context built on a thread becomes that thread's Current. Contexts built while one is
 * active leave Current alone, and Dispose clears it only for the context that set it. The Update
 * methods apply server data to the user and the alliance through this context.
 */
using System;
using Assets.Model.Base.Network.GameServer.Dto;

namespace Assets.Model.Base.Gameplay
{
    public sealed class UserEditContext : UserReadContext
    {
        /// <summary>
        /// One value per thread because of ThreadStatic, so a context on one thread is never
        /// Current on another.
        /// </summary>
        [ThreadStatic]
        private static UserEditContext _current;

        public UserEditContext(UserWrapper wrapper, bool allowNestedContext = false, bool tryEnter = false)
            : base(wrapper, allowNestedContext, tryEnter)
        {
            // Nested contexts keep the outer context as Current.
            if (_current == null)
            {
                _current = this;
            }
        }

        /// <summary>
        /// Because of `new`, code holding this object as a UserReadContext still gets the base
        /// member, not this one.
        /// </summary>
        public new Users.ResourceWrapper Resources
        {
            get { return Wrapper.Resources; }
        }

        public new Messages.MessageWrapper Messages
        {
            get { return Wrapper.Messages; }
        }

        public new Misc.KnownUserWrapper KnownUsers
        {
            get { return Wrapper.KnownUsers; }
        }

        public new SectorScene.SectorWrapper Sector
        {
            get { return Wrapper.Sector; }
        }

        public new Technologies.DrawingWrapper Drawings
        {
            get { return Wrapper.Drawings; }
        }

        public new Users.WorkerWrapper Workers
        {
            get { return Wrapper.Workers; }
        }

        public new Stats.StatsWrapper Stats
        {
            get { return Wrapper.Stats; }
        }

        public new Quests.GlobalEventsWrapper GlobalEvents
        {
            get { return Wrapper.GlobalEvents; }
        }

        public new Quests.QuestWrapper Quests
        {
            get { return Wrapper.Quests; }
        }

        public new Technologies.TechnologyWrapper Technologies
        {
            get { return Wrapper.Technologies; }
        }

        public new Units.TroopsWrapper Troops
        {
            get { return Wrapper.Troops; }
        }

        public new Units.UnitWrapper Units
        {
            get { return Wrapper.Units; }
        }

        public new Shop.ShopWrapper Shop
        {
            get { return Wrapper.Shop; }
        }

        public new Locations.LocationWrapper Locations
        {
            get { return Wrapper.Locations; }
        }

        public new Users.ConstructionWrapper Construction
        {
            get { return Wrapper.Construction; }
        }

        public new Raids.RaidWrapper Raids
        {
            // Exposed as Raids but read from Wrapper.Raid.
            get { return Wrapper.Raid; }
        }

        public new Alliances.AllianceWrapper Alliance
        {
            get { return Wrapper.Alliance; }
        }

        public new Shop.BlackMarket.BlackMarketWrapper BlackMarket
        {
            get { return Wrapper.BlackMarket; }
        }

        public new Skills.SkillWrapper Skills
        {
            get { return Wrapper.Skills; }
        }

        public new Users.GameSettingsWrapper GameSettings
        {
            get { return Wrapper.GameSettings; }
        }

        public new Misc.NotificationsWrapper Notifications
        {
            get { return Wrapper.Notifications; }
        }

        public new LoyalityProgram.LoyalityProgramWrapper LoyalityProgram
        {
            get { return Wrapper.LoyalityProgram; }
        }

        public new ResourcesConversion.ResourcesConversionWrapper ResourcesConversion
        {
            get { return Wrapper.ResourcesConversion; }
        }

        public new Vip.VipWrapper Vip
        {
            get { return Wrapper.Vip; }
        }

        public new Invitation.InvitationWrapper Invitation
        {
            get { return Wrapper.Invitation; }
        }

        public new Gems.GemWrapper Gem
        {
            get { return Wrapper.Gem; }
        }

        public new Chat.ChatSettingsWrapper ChatSettings
        {
            get { return Wrapper.ChatSettings; }
        }

        public new SessionChest.SessionChestWrapper SessionChest
        {
            get { return Wrapper.SessionChest; }
        }

        public new Map.MapWrapper Map
        {
            get { return Wrapper.Map; }
        }

        public new Inventory.InventoryWrapper Inventory
        {
            get { return Wrapper.Inventory; }
        }

        public new Character.CharacterWrapper Character
        {
            get { return Wrapper.Character; }
        }

        public new Effects.EffectWrapper Effect
        {
            get { return Wrapper.Effect; }
        }

        public new Bluelight.BluelightWrapper Bluelight
        {
            get { return Wrapper.Bluelight; }
        }

        public new Users.ExperienceWrapper Experience
        {
            get { return Wrapper.Experience; }
        }

        public new Users.NormalizationWrapper Normalization
        {
            get { return Wrapper.Normalization; }
        }

        /// <summary>
        /// Null on a thread with no live context; while contexts are nested, it is the outer one.
        /// </summary>
        public static UserEditContext Current
        {
            get { return _current; }
        }

        public override void Dispose()
        {
            // Clears Current before base.Dispose runs; a nested context's Dispose leaves the outer
            // one as Current.
            if (_current == this)
            {
                _current = null;
            }
            base.Dispose();
        }
        
        public void UpdateOnFullUserRefresh(Users.Data.UserGameData userGameData)
        {
            // Passes this context so the game data update runs with edit access.
            Wrapper.User.GameData.Update(this, userGameData);
        }

        public void UpdateOnFullAllianceRefresh(AllianceResponseDto dto)
        {
            // Goes through the Alliance property, which returns Wrapper.Alliance.
            Alliance.Update(this, dto);
        }

        /// <summary>
        /// Merges the items of other into list in place, pairing items by match.
        /// </summary>
        public void UpdateAll<T>(ref System.Collections.Generic.List<T> list, System.Collections.Generic.List<T> other, Func<T, T, bool> match)
            where T : class, IUpdatable<T>
        {
            // Passing list by ref lets the helper assign a new list to the caller's variable.
            UpdatableUtils.UpdateAll(this, ref list, other, match);
        }
    }
}
