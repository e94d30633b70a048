/*
 * Controls the ambient sound flags for the sector. It refreshes when a building finishes, and sets
 * FarmSoundEnabled from whether GetBuildings returns a housing estate for the second argument 2.
 * TownSoundEnabled starts true and is not set anywhere in this class.
 */
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Controls.MainScene.Sector
{
    public class SectorSoundContext : RefreshableContext
    {
        #region Fields

        public readonly BoolProperty FarmSoundEnabled = new BoolProperty(true);
        public readonly BoolProperty TownSoundEnabled = new BoolProperty(true);

        #endregion

        #region SectorSoundContext

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Sector.OnBuildingFinished);
        }

        protected override void Refresh(UserReadContext user)
        {
            // FirstOrDefault gives null on an empty result, so the flag becomes false instead of
            // throwing.
            FarmSoundEnabled.Set(user.Sector.GetBuildings(BuildingTypeId.BuildingIdHousingEstate, 2).FirstOrDefault() != null);
        }

        #endregion
    }
}
