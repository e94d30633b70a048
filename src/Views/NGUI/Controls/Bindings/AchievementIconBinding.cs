/*
 * Shows an achievement icon on this GameObject's UISprite. It binds to an int property at Path
 * and, on each change, maps the id through a fixed table to an AchievementIcons value whose number
 * is a position in SpriteNames. An id with no matching icon, or with a position outside
 * SpriteNames, gets the sprite name q_ followed by the id.
 */
using System.Collections.Generic;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Bindings.Core.Helpers;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.Bindings
{
    [AddComponentMenu("Braredex/Bindings/Achievement Quest Icon Binding")]
    public class AchievementIconBinding : Binding
    {
        /// <summary>
        /// The numeric values are positions in SpriteNames, so reordering that list in the
        /// Inspector changes which sprite each icon uses.
        /// </summary>
        protected enum AchievementIcons
        {
            RatingTop = 0,
            SteelResources = 1,
            Rainforcement = 2,
            GoldResources = 3,
            Technology = 4,
            MeatResources = 5,
            Caravan = 6,
            AllianceDailyQuest = 7,
            PersonalDailyQuest = 8,
            Attack = 9,
            AllianceRating = 10,
            AllResources = 11,
            Worker = 12,
            MeatLocation = 13,
            SteelLocation = 14,
            GoldLocation = 15,
            CrystalLocation = 16,
            RaidAttack = 17,
            Defense = 18,
            Bunker = 19,
            CreateAlliance = 20,
            FacebookId = 21,
            Virality = 22,
            BraredexId = 23,
            BindAccount = 24,
            BeaconsMap = 25,
        }

        public List<string> SpriteNames;
        public bool PixelPerfect;

        // DO NOT DELETE & CHANGE THE NAME it's generated in json config
        protected Property<int> SpriteNameIndex;

        private UISprite _uiSprite;
        

        #region unity events

        protected override void OnAwake()
        {
            // This throws at once when the GameObject has no UISprite, because every change writes
            // to it.
            _uiSprite = gameObject.GetComponent<UISprite>();

            if (_uiSprite == null)
            {
                throw new System.NullReferenceException("UISprite == null");
            }
        }

        #endregion

        #region binding events

        protected override void Bind()
        {
            var property = FindProperty(Path);
            if (property == null)
            {
                return;
            }

            // Nothing is subscribed when the path has no property or TryGetProperty fails.
            if (!property.TryGetProperty(out SpriteNameIndex))
            {
                return;
            }

            property.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            this.Unsubscribe(ref SpriteNameIndex);
        }

        #endregion

        protected override void OnChange()
        {
            if (SpriteNameIndex == null) return;
            
            var achievementId = SpriteNameIndex.Value;
            _uiSprite.spriteName = GetSpriteName(achievementId);
            // With PixelPerfect the sprite is resized to its atlas size. Otherwise its size is
            // left alone and only the atlas entry for the new name is looked up.
            if (PixelPerfect)
            {
                _uiSprite.MakePixelPerfect();
            }
            else
            {
                _uiSprite.GetAtlasSprite();
            }
            base.OnChange();
        }

        protected virtual string GetSpriteName(int id)
        {
            // Every check runs in turn, and a later match overwrites an earlier one: 110 is first
            // set to Attack and then to RaidAttack.
            AchievementIcons? icons = null;
            // 7XX9X Rating
            if (id == 0 || id == 1) icons = AchievementIcons.RatingTop;

            // 10X Steel resources
            if (id == 10 || id == 24) icons = AchievementIcons.SteelResources;

            // 20X Rainforcement
            if (id == 3 || id == 2) icons = AchievementIcons.Rainforcement;

            // 11X Gold resources
            if (id == 11 || id == 25) icons = AchievementIcons.GoldResources;

            // 12X,13X, 5X
            if (id == 12 || id == 13 || id == 23) icons = AchievementIcons.Technology;

            // 9X Meat Resources
            if (id == 9 || id == 26) icons = AchievementIcons.MeatResources;

            // 28X Caravan
            if (id == 28) icons = AchievementIcons.Caravan;

            // 30X Alliance daily quest
            if (id == 30) icons = AchievementIcons.AllianceDailyQuest;

            // 29X Personal daily quest
            if (id == 29) icons = AchievementIcons.PersonalDailyQuest;

            // 32X Attack
            if (id == 32) icons = AchievementIcons.Attack;

            // 200k
            var id2 = id - 200000;
            // Only ids above 200000 are reduced. The checks above saw the id as passed in, while
            // the checks below and the fallback name use the reduced value, so 200157 becomes 157
            // and gets Attack.
            if (id2 > 0) id = id2;

            // 1X Attack
            if (id == 110 || id == 157) icons = AchievementIcons.Attack;

            // 14000-14004 built all buildings
            if (id >= 14000 && id <= 14004) icons = AchievementIcons.Technology;

            // 16030-16034, 179 caravan
            if ((id >= 16030 && id <= 16034) || id == 179) icons = AchievementIcons.Caravan;

            // 13080 reinforcement for all ids animals
            if (id >= 13080 && id <= 13084) icons = AchievementIcons.Rainforcement;

            // 16041-16050 personal daily quest
            if (id >= 16041 && id <= 16050) icons = AchievementIcons.PersonalDailyQuest;

            // 16051-16060 alliance daily quest
            if (id >= 16051 && id <= 16060) icons = AchievementIcons.AllianceDailyQuest;

            // 180, 16360-16364 Alliance rating
            if (id == 180 || (id >= 16360 && id <= 16364)) icons = AchievementIcons.AllianceRating;

            // 14035- 14039 rating top
            if (id >= 14035 && id <= 14039) icons = AchievementIcons.RatingTop;

            //link with fb
            if (id == 15001) icons = AchievementIcons.FacebookId;

            //beacons map
            if (id == 15002) icons = AchievementIcons.BeaconsMap;

            //mission to claim all achievements
            if (id == 70751 || id == 70753 || id == 70754)
                icons = AchievementIcons.SteelResources;

            //Meat, Gold
            if (id == 70001 || id == 70002) icons = AchievementIcons.MeatLocation;
            if (id == 70004 || id == 70003) icons = AchievementIcons.GoldLocation;
            if (id == 70758) icons = AchievementIcons.CreateAlliance;

            //Steel
            if (id == 70005 || id == 70006) icons = AchievementIcons.SteelLocation;
            //Crystal
            if (id == 70007 || id == 70008) icons = AchievementIcons.CrystalLocation;

            // No later check matches either value, so this only turns the fallback name into
            // q_70010.
            if (id == 70009) id = 70010;

            //raid attack
            if (id == 120 || id == 129 || id == 139 || id == 150 || id == 110 || 
                (id >= 160000 && id <= 160003) || id == 160005 || (id >= 160007 && id <= 160008) || id == -1)
                icons = AchievementIcons.RaidAttack;

            //Defense
            if (id == 128 || id == 183) icons = AchievementIcons.Defense;

            // Bunker
            if (id == 170 || id == 171 || id == 172) icons = AchievementIcons.Bunker;

            if (id == 15001) icons = AchievementIcons.FacebookId;
            if (id == 15000) icons = AchievementIcons.BraredexId;
            if (id == 70759) icons = AchievementIcons.BindAccount;
            if (id == 70756 || id == 70502) icons = AchievementIcons.Virality;

            //get sprite
            if (icons != null)
            {
                var index = (int)icons;
                // An icon with no sprite at its position falls through to the generic name below.
                if ( index >= 0 && index < SpriteNames.Count)
                {
                    return SpriteNames[index];
                }
            }
            
            // Format "0" writes the plain integer, giving q_42 for an unmatched id 42 and q_500
            // for 200500.
            return string.Format("q_{0}", id.ToString("0"));
        }
    }
}
