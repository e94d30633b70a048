/*
 * Backs a sharing panel inside a form. The constructor reads feature settings, the Facebook
 * availability and the Weibo init state once, and exposes three flags for the view to bind to.
 * These flags reflect only the moment of construction and are not refreshed later. The click
 * handlers share a link, route to the alliance bunker, or post to Weibo. Share and Weibo both read
 * the same share link from feature settings.
 */
using Assets.Dependencies.Utility;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms.BuildingInfo;

namespace Assets.ViewModel.Base.Forms.Virality
{
    public class ViralitySharingContext : SimpleContext
    {
        private const int AllianceBunkerTypeId = 850;

        private readonly int _formType;
        public readonly BoolProperty IsSharingEnabled = new BoolProperty();
        public readonly BoolProperty IsFacebookInviteEnabled = new BoolProperty();
        public readonly BoolProperty IsWeiboEnabled = new BoolProperty();

        public ViralitySharingContext(FormType type)
        {
            IsSharingEnabled.Set(CanShow(type));
            IsFacebookInviteEnabled.Set(AppViewModel.Facebook.CanUse);
            IsWeiboEnabled.Set(AppModel.Social.Weibo.Inited);

            // The int form of the form type is what LogViralitySharing receives on a share.
            _formType = (int)type;
        }

        public void OnShareClick()
        {
            string url = AppModel.Settings.Features.Share.Link;
            // An empty or missing link makes the click do nothing, and no analytics event is
            // logged.
            if (!string.IsNullOrEmpty(url))
            {
                var text = Localizer.Instance.Localize("common-virality-shareText");
                MobileUtility.ShareLink(text, url);
                AppModel.Analytics.LogViralitySharing(_formType, true);
            }
        }

        /// <summary>
        /// Sends no invite itself. It opens the virality info tab when the alliance bunker is
        /// built, otherwise the info form for the unbuilt bunker in its target slot.
        /// </summary>
        public void OnFacebookInviteClick()
        {
            UserRef<SceneObject> strongholdRef;
            int? strongholdSlotDefId;
            bool strongholdIsBuilt;

            using (var user = AppModel.ReadUser())
            {
                var stronghold = user.Sector.GetBuildingByType(AllianceBunkerTypeId, 0);
                strongholdIsBuilt = stronghold != null;
                if (!strongholdIsBuilt)
                {
                    // When no bunker is built, the object being bought of that type is used
                    // instead, so the info form still gets an object.
                    stronghold = user.Buying.GetBuyingObject(StaticData.GetObjectType(AllianceBunkerTypeId));
                }

                // Only the UserRef, the slot id and the built flag leave the using block. The raw
                // stronghold object is not touched after the user is disposed.
                strongholdRef = UserRef.Make(user, stronghold);
                strongholdSlotDefId = user.Sector.GetTargetSlot(AllianceBunkerTypeId);
            }

            if (strongholdIsBuilt)
            {
                AppViewModel.Forms.Open(FormType.ViralityForm, new ViralityContext.State(ViralityContext.Tab.ViralityInfo));
            }
            else
            {
                AppViewModel.Forms.Open(FormType.BuildingInfoForm, new BuildingInfoContext.State(strongholdRef) { SlotId = strongholdSlotDefId });
            }
        }

        public void OnWeiboInviteClick()
        {
            string url = AppModel.Settings.Features.Share.Link;
            // The localized message gets the share link substituted into its {0} placeholder.
            string text = string.Format(Localizer.Instance.Localize("common-virality-weibo-inviteMessage"), url);
            AppModel.Social.Weibo.ShareLink(text, null);
        }

        private static bool CanShow(FormType type)
        {
            // Both conditions must hold: a non-empty share link, and the window enabled for this
            // form type's int id.
            return !string.IsNullOrEmpty(AppModel.Settings.Features.Share.Link)
             && AppModel.Settings.Features.Share.IsWindowEnabled((int)type);
        }
    }
}
