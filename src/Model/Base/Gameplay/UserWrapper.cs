/*
 * Owns one User and builds each per-area wrapper over it lazily, the first time its property is
 * read, then returns that same instance on every later read. Many wrappers are given this
 * UserWrapper and so can reach their siblings through it. Others are given sibling wrappers
 * directly, so reading one property can create others first. For example, Workers creates Sector,
 * and ResourcesConversion creates Resources and Notifications. Buying has a re-entrancy guard
 * because its own construction reaches back into the wrappers.
 */
using Assets.Model.Base.Gameplay.Alliances;
using Assets.Model.Base.Gameplay.Users;

namespace Assets.Model.Base.Gameplay
{
    /// <summary>
    /// Owns one user and the wrappers over its data. Each wrapper is made on first use and then
    /// kept, so it lives as long as the user; the contexts hand them out.
    /// </summary>
    public class UserWrapper
    {
        /// <summary>
        /// Each of these fields stays null until its property is first read, and after that it
        /// keeps one instance.
        /// </summary>
        private Users.ResourceWrapper _resources;
        private Messages.MessageWrapper _messages;
        private Misc.KnownUserWrapper _knownUsers;
        private SectorScene.SectorWrapper _sector;
        private Technologies.DrawingWrapper _drawings;
        private Users.WorkerWrapper _workers;
        private Stats.StatsWrapper _stats;
        private Quests.GlobalEventsWrapper _globalEvents;
        private Quests.QuestWrapper _quests;
        private Technologies.TechnologyWrapper _technologies;
        private Units.TroopsWrapper _troops;
        private Units.UnitWrapper _units;
        private Shop.ShopWrapper _shop;
        private Locations.LocationWrapper _locations;
        private Users.ConstructionWrapper _construction;
        private Raids.RaidWrapper _raid;
        private Alliances.AllianceWrapper _alliance;
        private Shop.BlackMarket.BlackMarketWrapper _blackMarket;
        private Skills.SkillWrapper _skills;
        private Users.GameSettingsWrapper _gameSettings;
        private Misc.NotificationsWrapper _notifications;
        private LoyalityProgram.LoyalityProgramWrapper _loyalityProgram;
        private ResourcesConversion.ResourcesConversionWrapper _resourcesConversion;
        private Vip.VipWrapper _vip;
        private Invitation.InvitationWrapper _invitation;
        private Gems.GemWrapper _gem;
        private Chat.ChatSettingsWrapper _chatSettings;
        private SessionChest.SessionChestWrapper _sessionChest;
        private Map.MapWrapper _map;
        private Inventory.InventoryWrapper _inventory;
        private Character.CharacterWrapper _character;
        private Effects.EffectWrapper _effect;
        private Bluelight.BluelightWrapper _bluelight;
        private Users.ExperienceWrapper _experience;
        private Users.NormalizationWrapper _normalization;
        private Users.BuyingWrapper _buying;
        /// <summary>
        /// Set only while the BuyingWrapper constructor runs, so that a nested read of Buying
        /// returns null instead of building a second BuyingWrapper.
        /// </summary>
        private bool _buyingInConstruction;

        /// <summary>
        /// Every wrapper is built over this same User, which cannot change after construction.
        /// </summary>
        public User User { get; private set; }

        /// <summary>
        /// Edit contexts opened on this user so far; read contexts use it to tell their own changes
        /// from those of edits nested in them.
        /// </summary>
        internal int EditCount;

        /// <summary>
        /// A user seen from outside (a visit) may come with its alliance, which is bound at once.
        /// </summary>
        public UserWrapper(User user, Alliances.Data.Alliance alliance = null)
        {
            // Every wrapper getter passes User on, so a null user is rejected here rather than
            // failing later inside some wrapper.
            if (user == null)
                throw new System.ArgumentNullException("user");

            User = user;

            // Reading Alliance here creates the alliance wrapper at once, so the visited user's
            // alliance is bound before anything else reads it.
            if (alliance != null)
            {
                ((IAllianceWrapper)Alliance).InitImpl(alliance);
            }
        }

        public Users.ResourceWrapper Resources
        {
            // The ?? pattern builds the wrapper on the first read only, and every later read
            // returns the stored instance.
            get { return _resources ?? (_resources = new Users.ResourceWrapper(User)); }
        }

        public Messages.MessageWrapper Messages
        {
            get { return _messages ?? (_messages = new Messages.MessageWrapper(User)); }
        }

        public Misc.KnownUserWrapper KnownUsers
        {
            // Wrappers that get this as well as User can reach sibling wrappers through these
            // properties, which creates the siblings on demand.
            get { return _knownUsers ?? (_knownUsers = new Misc.KnownUserWrapper(User, this)); }
        }

        public SectorScene.SectorWrapper Sector
        {
            get { return _sector ?? (_sector = new SectorScene.SectorWrapper(User, this)); }
        }

        public Technologies.DrawingWrapper Drawings
        {
            get { return _drawings ?? (_drawings = new Technologies.DrawingWrapper(User)); }
        }

        public Users.WorkerWrapper Workers
        {
            // Passing Sector through its getter creates the sector wrapper first if needed, so
            // Workers and Locations share the one SectorWrapper.
            get { return _workers ?? (_workers = new Users.WorkerWrapper(User, Sector)); }
        }

        public Stats.StatsWrapper Stats
        {
            get { return _stats ?? (_stats = new Stats.StatsWrapper(User)); }
        }

        public Quests.GlobalEventsWrapper GlobalEvents
        {
            // GlobalEvents gets only this wrapper and no User, so it reaches user data only
            // through the other wrappers.
            get { return _globalEvents ?? (_globalEvents = new Quests.GlobalEventsWrapper(this)); }
        }

        public Quests.QuestWrapper Quests
        {
            get { return _quests ?? (_quests = new Quests.QuestWrapper(User, this)); }
        }

        public Technologies.TechnologyWrapper Technologies
        {
            get { return _technologies ?? (_technologies = new Technologies.TechnologyWrapper(User, this)); }
        }

        public Units.TroopsWrapper Troops
        {
            get { return _troops ?? (_troops = new Units.TroopsWrapper(User, this)); }
        }

        public Units.UnitWrapper Units
        {
            get { return _units ?? (_units = new Units.UnitWrapper(User, this)); }
        }

        public Shop.ShopWrapper Shop
        {
            get { return _shop ?? (_shop = new Shop.ShopWrapper(User, this)); }
        }

        public Locations.LocationWrapper Locations
        {
            // Locations shares the same SectorWrapper instance as Workers.
            get { return _locations ?? (_locations = new Locations.LocationWrapper(User, Sector)); }
        }

        public Users.ConstructionWrapper Construction
        {
            get { return _construction ?? (_construction = new Users.ConstructionWrapper(User)); }
        }

        public Raids.RaidWrapper Raid
        {
            get { return _raid ?? (_raid = new Raids.RaidWrapper(User, this)); }
        }

        public Alliances.AllianceWrapper Alliance
        {
            get { return _alliance ?? (_alliance = new Alliances.AllianceWrapper(User, this)); }
        }

        public Shop.BlackMarket.BlackMarketWrapper BlackMarket
        {
            get { return _blackMarket ?? (_blackMarket = new Shop.BlackMarket.BlackMarketWrapper(User, this)); }
        }

        public Skills.SkillWrapper Skills
        {
            get { return _skills ?? (_skills = new Skills.SkillWrapper(User)); }
        }

        public Users.GameSettingsWrapper GameSettings
        {
            get { return _gameSettings ?? (_gameSettings = new Users.GameSettingsWrapper(User)); }
        }

        public Misc.NotificationsWrapper Notifications
        {
            get { return _notifications ?? (_notifications = new Misc.NotificationsWrapper(User, this)); }
        }

        public LoyalityProgram.LoyalityProgramWrapper LoyalityProgram
        {
            get { return _loyalityProgram ?? (_loyalityProgram = new LoyalityProgram.LoyalityProgramWrapper(User)); }
        }

        public ResourcesConversion.ResourcesConversionWrapper ResourcesConversion
        {
            // The conversion wrapper is handed the shared Resources and Notifications instances,
            // so reading it creates those two first if needed.
            get { return _resourcesConversion ?? (_resourcesConversion = new ResourcesConversion.ResourcesConversionWrapper(User, Resources, Notifications)); }
        }

        public Vip.VipWrapper Vip
        {
            get { return _vip ?? (_vip = new Vip.VipWrapper(User)); }
        }

        public Invitation.InvitationWrapper Invitation
        {
            get { return _invitation ?? (_invitation = new Invitation.InvitationWrapper(User)); }
        }

        public Gems.GemWrapper Gem
        {
            get { return _gem ?? (_gem = new Gems.GemWrapper(User)); }
        }

        public Chat.ChatSettingsWrapper ChatSettings
        {
            get { return _chatSettings ?? (_chatSettings = new Chat.ChatSettingsWrapper(User)); }
        }

        public SessionChest.SessionChestWrapper SessionChest
        {
            // SessionChest uses the same Notifications instance as ResourcesConversion.
            get { return _sessionChest ?? (_sessionChest = new SessionChest.SessionChestWrapper(User, Notifications)); }
        }

        public Map.MapWrapper Map
        {
            get { return _map ?? (_map = new Map.MapWrapper(User)); }
        }

        public Inventory.InventoryWrapper Inventory
        {
            get { return _inventory ?? (_inventory = new Inventory.InventoryWrapper(User)); }
        }

        public Character.CharacterWrapper Character
        {
            get { return _character ?? (_character = new Character.CharacterWrapper(User)); }
        }

        public Effects.EffectWrapper Effect
        {
            get { return _effect ?? (_effect = new Effects.EffectWrapper(User)); }
        }

        public Bluelight.BluelightWrapper Bluelight
        {
            get { return _bluelight ?? (_bluelight = new Bluelight.BluelightWrapper(User)); }
        }

        public Users.ExperienceWrapper Experience
        {
            get { return _experience ?? (_experience = new Users.ExperienceWrapper(User, this)); }
        }

        public Users.NormalizationWrapper Normalization
        {
            get { return _normalization ?? (_normalization = new Users.NormalizationWrapper(User)); }
        }

        /// <summary>
        /// Null while the wrapper is being made: its first update asks the technologies, whose
        /// indexer falls back to Buying only when Buying is not null.
        /// </summary>
        public Users.BuyingWrapper Buying
        {
            get
            {
                // The flag check is what stops the recursion: a read made during construction
                // falls through and returns the still-null field.
                if (_buying == null && !_buyingInConstruction)
                {
                    _buyingInConstruction = true;
                    // The finally block clears the flag even if the constructor throws, so the
                    // field stays null and a later read tries again.
                    try { _buying = new Users.BuyingWrapper(User, this); }
                    finally { _buyingInConstruction = false; }
                }
                // This is null only during construction or after a constructor that threw;
                // otherwise it is the one stored instance.
                return _buying;
            }
        }
    }
}
