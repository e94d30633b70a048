/*
 * Spawns the two hero models at the sides of a battle and plays their Win and Fail animations.
 * InitRequiredPrefabsList runs first: it stores the two characters, the raid type and the winner,
 * and lists the bundle names of prefabs not yet loaded. Instantiate then reads that stored state,
 * loads any missing prefab from AppView.Bundles, caches it back into the inspector lists, and
 * parents an instance under LeftHeroPoint or RightHeroPoint. The right side is a user hero when a
 * right character exists, and otherwise a raid opponent chosen by location type.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Raids.Data;
using Assets.Model.Base.Gameplay.Static.Data;
using UnityEngine;
using CharacterInfo = Assets.Model.Base.Gameplay.Static.Data.CharacterInfo;

namespace Assets.Views.Base.Common.Animations
{
    public class BattleHeroesController : MonoBehaviour
    {
        /// <summary>
        /// Maps a race and gender pair to a hero prefab. Prefab may be left empty in the inspector;
        /// PrefabName is then the bundle asset name to load, and Prefab caches the result once it
        /// is loaded.
        /// </summary>
        [System.Serializable]
        public class UserHeroParameters
        {
            public Race UserRace;
            public Gender UserGender;
            public GameObject Prefab;
            public string PrefabName;
        }


        /// <summary>
        /// Maps a raid location type to an index into Prefabs and RaidPrefabsNames, which are read
        /// as parallel lists. Index 2, for example, means Prefabs[2], or RaidPrefabsNames[2] when
        /// that slot is empty.
        /// </summary>
        [System.Serializable]
        public class RaidsHeroParameters
        {
            public RaidLocationTypeId RaidLocationTypeId;
            public int PrefabIndex;
        }

        public GameObject LeftHeroPoint;
        public GameObject RightHeroPoint;
        public string PrefabsPathTemplate;
        public RaidLocationTypeId DefaultRaidTypeId = RaidLocationTypeId.RaidersCamp;
        public List<GameObject> Prefabs;
        public List<string> RaidPrefabsNames;
        /// <summary>
        /// Rebuilt by InitRequiredPrefabsList with the bundle names that Instantiate will have to
        /// load. It holds at most two names, and it can hold the same name twice when both
        /// characters share race and gender.
        /// </summary>
        [HideInInspector]
        public List<string> RequiredPrefabs;
        public List<UserHeroParameters> UserHeroes;
        public List<RaidsHeroParameters> RaidsHeroes;
        private BattleHeroAnimationController _leftHero;
        private BattleHeroAnimationController _rightHero;
        /// <summary>
        /// Battle state stored by InitRequiredPrefabsList and read by Instantiate and PlayEnding,
        /// so InitRequiredPrefabsList has to run before either of them.
        /// </summary>
        private bool _rightWinner;
        private CharacterInfo _leftChar;
        private CharacterInfo _rightChar;
        private RaidLocationTypeId? _raidType;

        public void InitRequiredPrefabsList(bool rightWinner, CharacterInfo leftUserCharacter, CharacterInfo rightUserCharacter, RaidLocationTypeId? raidLocationTypeId)
        {
            // Cleared first so that names from a previous battle do not carry over.
            RequiredPrefabs.Clear();
            _leftChar = leftUserCharacter;
            _rightChar = rightUserCharacter;
            _raidType = raidLocationTypeId;
            _rightWinner = rightWinner;
            if ( leftUserCharacter != null)
            {
                // The first entry matching both gender and race is used. With no match nothing is
                // listed, and Instantiate later spawns no hero for that side.
                var parameters = UserHeroes.FirstOrDefault(parameter => parameter.UserGender == leftUserCharacter.CharacterGender && parameter.UserRace == leftUserCharacter.CharacterRace);
                if (parameters != null)
                {
                    // A prefab that is already assigned, or was cached by an earlier Instantiate,
                    // needs no loading, so only missing ones are listed.
                    if (!parameters.Prefab)
                    {
                        RequiredPrefabs.Add(parameters.PrefabName);
                    }
                }
            }
            if (rightUserCharacter != null)
            {

                var parameters = UserHeroes.FirstOrDefault(parameter => parameter.UserGender == rightUserCharacter.CharacterGender && parameter.UserRace == rightUserCharacter.CharacterRace);
                if (parameters != null)
                {
                    if (!parameters.Prefab)
                    {
                        RequiredPrefabs.Add(parameters.PrefabName);
                    }
                }
            }
            else
            {
                // Without a right user character the opponent is a raid unit. A null raid type
                // falls back to DefaultRaidTypeId. Only the local parameter changes here; the
                // stored _raidType stays null until Instantiate applies the same default.
                if (!raidLocationTypeId.HasValue)
                {
                    raidLocationTypeId = DefaultRaidTypeId;
                }
                var parameters = RaidsHeroes.FirstOrDefault(parameter => parameter.RaidLocationTypeId == raidLocationTypeId.Value);
                // The index must be in range for both Prefabs and RaidPrefabsNames before either
                // list is read. An out-of-range index lists nothing.
                if (parameters != null && parameters.PrefabIndex < Prefabs.Count && Prefabs.Count > parameters.PrefabIndex && RaidPrefabsNames.Count > parameters.PrefabIndex)
                {
                    var prefab = Prefabs[parameters.PrefabIndex];
                    // Only an empty slot in Prefabs needs its name taken from RaidPrefabsNames.
                    if (prefab == null)
                    {
                        
                        RequiredPrefabs.Add(RaidPrefabsNames[parameters.PrefabIndex]);
                    }
                }
            }
        }

        public void Instantiate()
        {
            // Destroys the heroes from any previous call, so repeated calls do not stack models
            // under the hero points.
            Clear();
            if (_leftChar != null)
            {
                var parameters = UserHeroes.FirstOrDefault(parameter => parameter.UserGender == _leftChar.CharacterGender && parameter.UserRace == _leftChar.CharacterRace);
                if (parameters != null)
                {
                    if (!parameters.Prefab)
                    {
                        // The loaded prefab is written back into the shared parameters entry, so a
                        // later battle with the same race and gender reuses it without reloading.
                        parameters.Prefab = AppView.Bundles.GetGameObject(parameters.PrefabName);
                    }
                    if (parameters.Prefab)
                    {
                        // NGUITools.AddChild instantiates the prefab as a child of the hero point.
                        // If the instance has no BattleHeroAnimationController, the hero reference
                        // stays unset and the Play methods skip that side.
                        GameObject heroGameObject = NGUITools.AddChild(LeftHeroPoint, parameters.Prefab);
                        if (heroGameObject)
                        {
                            _leftHero = heroGameObject.GetComponent<BattleHeroAnimationController>();
                        }
                    }
                }
            }

            if (_rightChar != null)
            {
                var parameters = UserHeroes.FirstOrDefault(parameter => parameter.UserGender == _rightChar.CharacterGender && parameter.UserRace == _rightChar.CharacterRace);
                if (parameters != null)
                {
                    if (!parameters.Prefab)
                    {
                        parameters.Prefab = AppView.Bundles.GetGameObject(parameters.PrefabName);
                    }
                    if (parameters.Prefab)
                    {
                        GameObject heroGameObject = NGUITools.AddChild(RightHeroPoint, parameters.Prefab);
                        if (heroGameObject)
                        {
                            _rightHero = heroGameObject.GetComponent<BattleHeroAnimationController>();
                        }
                    }
                }
            }
            else
            {
                if (!_raidType.HasValue)
                {
                    // Unlike InitRequiredPrefabsList, this writes the default back into _raidType.
                    _raidType = DefaultRaidTypeId;
                }
                var parameters = RaidsHeroes.FirstOrDefault(parameter => parameter.RaidLocationTypeId == _raidType.Value);
                if (parameters != null &&parameters.PrefabIndex<Prefabs.Count && Prefabs.Count>parameters.PrefabIndex)
                {
                    var prefab = Prefabs[parameters.PrefabIndex];
                    // A missing raid prefab is loaded by name only when RaidPrefabsNames has that
                    // index. The loaded object is stored in the Prefabs slot so it can be reused.
                    if (!prefab && parameters.PrefabIndex < RaidPrefabsNames.Count)
                    {
                        var tempPrefab = AppView.Bundles.GetGameObject(RaidPrefabsNames[parameters.PrefabIndex]);
                        Prefabs[parameters.PrefabIndex] = tempPrefab;
                        prefab = tempPrefab;
                    }
                    if (prefab)
                    {
                        GameObject heroGameObject = NGUITools.AddChild(RightHeroPoint,prefab);
                        if (heroGameObject)
                        {
                            _rightHero = heroGameObject.GetComponent<BattleHeroAnimationController>();
                        }
                    }
                }
            }
        }

        private void Clear()
        {
            if (_leftHero)
            {
                // DestroyImmediate removes the object at once. Afterwards Unity's overloaded null
                // check treats the stale reference as false, so a side that is not respawned is
                // skipped by the Play methods.
                DestroyImmediate(_leftHero.gameObject);
            }

            if (_rightHero)
            {
                DestroyImmediate(_rightHero.gameObject);
            }
        }

        /// <summary>
        /// Both visible heroes are put into Win, whatever the value of _rightWinner.
        /// </summary>
        public void PlayBegining()
        {
            if (_leftHero)
            {
                _leftHero.SetState(BattleHeroAnimationController.AnimationState.Win);
            }

            if (_rightHero)
            {
                _rightHero.SetState(BattleHeroAnimationController.AnimationState.Win);
            }
        }

        public void PlayEnding()
        {
            if (_leftHero)
            {
                // For example, when _rightWinner is true the left hero gets Fail and the right
                // hero gets Win; when it is false, the reverse.
                _leftHero.SetState(_rightWinner
                                       ? BattleHeroAnimationController.AnimationState.Fail
                                       : BattleHeroAnimationController.AnimationState.Win);
            }

            if (_rightHero)
            {
                _rightHero.SetState(_rightWinner
                                       ? BattleHeroAnimationController.AnimationState.Win
                                       : BattleHeroAnimationController.AnimationState.Fail);
            }
        }
    }
}
