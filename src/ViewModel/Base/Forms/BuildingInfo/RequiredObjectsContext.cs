/*
 * Fills a required-objects panel for a scene object. Set builds the item list from the object's
 * missing purchase prerequisites and its type id through BuildingInfoHelper, then sets a localized
 * title. Nothing updates afterwards unless Set is called again.
 */
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;

namespace Assets.ViewModel.Base.Forms.BuildingInfo
{
    public class RequiredObjectsContext : SimpleContext
    {
        public readonly Collection<RelatedObjItemContext> RequiredObjectsList = new Collection<RelatedObjItemContext>();
        public readonly StringProperty RequiredObjectsTitle = new StringProperty();

        public RequiredObjectsContext()
        {
            
        }

        public void Set(SceneObject so)
        {
            RequiredObjectsList.Set(BuildingInfoHelper.GetRequiredObjList(so.Buyable.MissingObjects, so.TypeId));

            RequiredObjectsTitle.SetLocalizedValue(BuildingInfoHelper.GetRequiredObjectsTitle(so));
        }
    }
}
