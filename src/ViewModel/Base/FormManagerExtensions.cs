/*
 * Routes requests to open a building or an object type to the right form, and checks whether some
 * forms may open. OpenBuilding and OpenObjectInfo defer the work to the next frame through
 * AppViewModel.CallOnNextFrame, which then runs OpenBuildingSync or OpenObjectInfoSync.
 * OpenBuildingSync reads the scene object's type, level and alliance status in a short user read.
 * It then uses the CustomFormsTypeIds set to choose between a dedicated form and the generic
 * building info form. ValidateFormOpening is a separate check by form type that returns true for
 * every type it does not list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms;
using Assets.ViewModel.Base.Forms.AggressivePackItems;
using Assets.ViewModel.Base.Forms.Bank;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using Assets.ViewModel.Base.Forms.Bunker;
using Assets.ViewModel.Base.Forms.CommandCenter;
using Assets.ViewModel.Base.Forms.Embassy;
using Assets.ViewModel.Base.Forms.FooterBarButtonAvailableAlert;
using Assets.ViewModel.Base.Forms.Gems;
using Assets.ViewModel.Base.Forms.MailForm;
using Assets.ViewModel.Base.Forms.Obelisk;
using Assets.ViewModel.Base.Forms.ScientificCenter;
using Assets.ViewModel.Base.Forms.TechInfo;
using Assets.ViewModel.Base.Forms.TreasureBox;
using Assets.ViewModel.Base.Forms.UnitInfo;
using Assets.ViewModel.Base.Forms.Virality;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base
{
    public static class FormManagerExtensions
    {
        /// <summary>
        /// Building type ids that have a dedicated form. HasCustomForm reads only this set, so an
        /// id missing here never reaches the switch in OpenBuildingSync and always opens the
        /// building info form.
        /// </summary>
        private static readonly HashSet<int> CustomFormsTypeIds = new HashSet<int>
        {
            BuildingSpotTypeKeys.ViralityCenter,
            BuildingSpotTypeKeys.ScientificCenter,
            BuildingSpotTypeKeys.CommandCenter,
            BuildingSpotTypeKeys.Embassy,
            BuildingSpotTypeKeys.Radar,
            BuildingSpotTypeKeys.Bio,
            BuildingSpotTypeKeys.Obelisk,
            BuildingSpotTypeKeys.Gems,
            BuildingSpotTypeKeys.Bunker,
            BuildingSpotTypeKeys.Hospital
        };

        /// <summary>
        /// Each of the radar, bank and treasure box checks takes a user context that is disposed as
        /// soon as the check returns. The battle result check casts the passed state, which becomes
        /// null if the state has another type.
        /// </summary>
        public static bool ValidateFormOpening(FormType type, object state)
        {
            switch (type)
            {
                case FormType.RadarForm:
                    using (var user = AppModel.ReadUserOrUseCurrent())
                        return FormsHelper.RadarValidateOpend(user);
                case FormType.BankForm:
                    using (var user = AppModel.ReadUserOrUseCurrent())
                        return FormsHelper.IsBankCanBeShown(user);
                case FormType.TreasureBoxForm:
                    using (var user = AppModel.ReadUserOrUseCurrent())
                        return TreasureBoxContext.IsTreasureExists(user);
                case FormType.BattleResultForm:
                    return BattleResultContext.ValidateOpend(state as BattleResultContext.State);
                default:
                    return true;
            }
        }

        /// <summary>
        /// The FormManager argument is not used; the answer depends only on the type id.
        /// </summary>
        public static bool HasCustomForm(this FormManager forms, int typeId)
        {
            return CustomFormsTypeIds.Contains(typeId);
        }

        public static void OpenBuilding(this FormManager forms, UserRef<SceneObject> sceneObjectRef)
        {
            // The call runs on the next frame, so the scene object is read then and not when this
            // method is called.
            AppViewModel.CallOnNextFrame<FormManager, UserRef<SceneObject>>(OpenBuildingSync, forms, sceneObjectRef);
        }

        public static void OpenObjectInfo(this FormManager forms, SceneObjectType type)
        {
            AppViewModel.CallOnNextFrame(OpenObjectInfoSync, forms, type);
        }

        /// <summary>
        /// Type, level and alliance flag are copied out inside the using block, so the user read is
        /// released before any form opens synchronously.
        /// </summary>
        public static void OpenBuildingSync(this FormManager forms, UserRef<SceneObject> sceneObjectRef)
        {
            int typeId;
            int level;
            bool hasAlliance;
            using (var user = AppModel.ReadUser())
            {
                var so = sceneObjectRef.Get(user);
                typeId = so.TypeId;
                level = so.Level;
                hasAlliance = user.Alliance.HasAlliance;
            }
            // Types without a dedicated form go straight to the building info form, whatever their
            // level.
            if (!forms.HasCustomForm(typeId))
            {
                OpenInfo(forms, sceneObjectRef);
                return;
            }
            switch (typeId)
            {
                case BuildingSpotTypeKeys.ViralityCenter: forms.OpenSync(FormType.ViralityForm, new ViralityContext.State()); break;
                case BuildingSpotTypeKeys.ScientificCenter: forms.OpenSync(FormType.ScientificCenterForm, new ScientificCenterContext.State { ScrollTop = true, TabToOpen = ScientificCenterContext.Tab.TechTree }); break;
                case BuildingSpotTypeKeys.CommandCenter: forms.OpenSync(FormType.CommandCenter, new CommandCenterContext.State()); break;
                // The Embassy opens on the alliance info tab when the user already belongs to an
                // alliance, and on the alliance list tab otherwise.
                case BuildingSpotTypeKeys.Embassy: AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State { TabToOpen = hasAlliance ? EmbassyContext.Tab.AllianceInfo : EmbassyContext.Tab.Alliances }); break;
                case BuildingSpotTypeKeys.Bunker: forms.OpenSync(FormType.BunkerForm, new BunkerContext.State { TabToOpen = BunkerContext.Tab.TroopsInfo }); break;
                case BuildingSpotTypeKeys.Hospital: forms.OpenSync(FormType.HospitalForm); break;

                // Bio, Gems, Radar and Obelisk open their own form only once built; at level 0
                // they fall back to the info form, like any unmatched id. For example, a Radar at
                // level 0 shows building info and at level 1 shows the radar form.
                default:
                    if (level > 0)
                        switch (typeId)
                        {
                            case BuildingSpotTypeKeys.Bio: forms.OpenSync(FormType.BioreactorForm); break;
                            case BuildingSpotTypeKeys.Gems: forms.OpenSync(FormType.GemsForm, new GemsFormContext.State { TabToOpen = GemsFormContext.Tab.Activation }); break;
                            case BuildingSpotTypeKeys.Radar: forms.OpenSync(FormType.RadarForm); break;
                            case BuildingSpotTypeKeys.Obelisk: forms.OpenSync(FormType.ObeliskForm); break;
                            default: OpenInfo(forms, sceneObjectRef); break;
                        }
                    else
                        OpenInfo(forms, sceneObjectRef);
                    break;
            }
        }

        /// <summary>
        /// Opens the info form for a concrete scene object, whereas OpenObjectInfoSync passes only
        /// a type and no slot.
        /// </summary>
        private static void OpenInfo(FormManager forms, UserRef<SceneObject> soRef)
        {
            forms.OpenSync(FormType.BuildingInfoForm, new BuildingInfoContext.State(soRef));
        }

        /// <summary>
        /// The form is chosen by the type's kind, checked in the order building, technology, troop;
        /// a type of none of these kinds opens nothing.
        /// </summary>
        public static void OpenObjectInfoSync(this FormManager forms, SceneObjectType type)
        {
            if (type.IsBuilding)
            {
                forms.Open(FormType.BuildingInfoForm, new BuildingInfoContext.State(type, slotId: null));
            }
            else if (type.IsTechnology)
            {
                forms.Open(FormType.TechInfoForm, new TechInfoContext.State(type));
            }
            else if (type.IsTroop)
            {
                // Troop ids 53 through 58 inclusive get the Foreigh owner type and every other
                // troop gets Own; the loss count is left null.
                forms.Open(FormType.UnitInfoForm, new UnitInfoContext.State(type, UnitInfoContext.UnitSource.NonBuyingSource, lossCount: null,
                    troopOwnerType: type.Id >= 53 && type.Id <= 58 ? TroopsOwnerType.Foreigh : TroopsOwnerType.Own));
            }
        }
    }
}
