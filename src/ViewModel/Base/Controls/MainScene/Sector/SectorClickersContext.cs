/*
 * Supplies the numbers and visibility flags for the sector's fixed clickers: command center,
 * bunker, gates, hospital and research. Subscribe lists the unit, troop, technology and building
 * events tied to these values, and Refresh recomputes all of them from the user in one pass. Click
 * handlers either open a form on a chosen tab or open a building found by type id through
 * GetSceneObject.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms;
using Assets.ViewModel.Base.Forms.CommandCenter;
using Assets.ViewModel.Base.Forms.ScientificCenter;

namespace Assets.ViewModel.Base.Controls.MainScene.Sector
{
    public class SectorClickersContext : RefreshableContext
    {
        public readonly StringProperty BunkerValue = new StringProperty();
        public readonly StringProperty GatesValue = new StringProperty();
        public readonly StringProperty CommandCenterValue = new StringProperty();
        public readonly StringProperty HospitalValue = new StringProperty();

        public readonly BoolProperty HospitalIndicator = new BoolProperty();
        public readonly BoolProperty ResearchClickerVisible = new BoolProperty();
        public readonly BoolProperty HospitalClickerVisibility = new BoolProperty();

        #region SectorClickerContext

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Units.OnUnitAdded);
            Subscriber.Enable(user.Units.OnUnitRemoved);
            Subscriber.Enable(user.Units.OnUnitStateChanged);
            Subscriber.Enable(user.Troops.OnLossesChanged);
            Subscriber.Enable(user.Technologies.OnChanged);
            // Building add and remove events count only when the building has a level above zero
            // and that level's info carries DefenceBonusPoints. Other buildings are filtered out.
            Subscriber.Enable(user.Sector.OnBuildingsAdded, so => so.Level > 0 && so.Type.BuildingInfo.GetLevelInfo(so.Level).DefenceBonusPoints != null);
            Subscriber.Enable(user.Sector.OnBuildingsRemoved, so => so.Level > 0 && so.Type.BuildingInfo.GetLevelInfo(so.Level).DefenceBonusPoints != null);
        }

        protected override void Refresh(UserReadContext user)
        {
            // The command center value is the allied troops in the sector plus the capacity of the
            // user's troops.
            CommandCenterValue.Set(user.Units.GetAllyTroopsInSectorAmount() +
                                   user.Troops.Get().Capacity());
            BunkerValue.Set(user.Units.GetTroopsInBunkerAmount());
            GatesValue.Set(user.Sector.GetSectorDefence(null));

            // A loss count of zero or less sets HospitalValue to null instead of a zero.
            var lCount = user.Troops.GetTotalTroopsLossesCount();
            if (lCount > 0)
                HospitalValue.Set(lCount);
            else
                HospitalValue.Set(null);

            // HospitalIndicator only says that FreeLosses exists; the clicker also needs at least
            // one entry. The null test comes first, so Count is never read on null.
            var enabled = user.Troops.FreeLosses != null;
            HospitalIndicator.Set(enabled);
            //check if there is free losses
            HospitalClickerVisibility.Set(enabled && user.Troops.FreeLosses.Count > 0);
  
            // The research clicker shows while no technology is in progress and some remain to be
            // researched.
            ResearchClickerVisible.Set(!user.Technologies.CheckTechnologyInProgress() && !user.Technologies.AllTechnologiesResearched);
        }
        #endregion

        /// <summary>
        /// Opens the first building with type id 150; GetSceneObject describes what happens when no
        /// such building exists.
        /// </summary>
        public void OnBunkerClick()
        {
            AppViewModel.Forms.OpenBuilding(GetSceneObject(150));
        }

        public void OnGatesClick()
        {
            AppViewModel.Forms.OpenBuilding(GetSceneObject(202));
        }

        public void OnCommandCenterClick()
        {
            AppViewModel.Forms.Open(FormType.CommandCenter, 
                new CommandCenterContext.State() {TabToOpen = CommandCenterContext.Tab.TroopsInSector});
        }

        public void OnHospitalClick()
        {
            AppViewModel.Forms.Open(FormType.HospitalForm);
        }

        public void OnResearchCenterClick()
        {
            AppViewModel.Forms.Open(FormType.ScientificCenterForm,
                new ScientificCenterContext.State() { TabToOpen = ScientificCenterContext.Tab.TechTree });
        }

        public void OnEmbassyClick()
        {
            AppViewModel.Forms.OpenBuilding(GetSceneObject(101));
        }

        #region private

        /// <summary>
        /// Reads the user inside a using block, takes the first building of the given type and
        /// wraps it in a UserRef. First throws InvalidOperationException when the sequence is
        /// empty, so callers need such a building to exist.
        /// </summary>
        private UserRef<SceneObject> GetSceneObject(int typeId)
        {
            UserRef<SceneObject> res;
            res = new UserRef<SceneObject>();
            using (var user = AppModel.ReadUser())
                res.Set(user, user.Sector.GetBuildings(typeId, 1).First());
            return res;
        }
        #endregion
    }
}
