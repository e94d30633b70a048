/*
 * Exposes the objects a saleable item requires as a bindable collection of item contexts.
 * SetRequiredObject turns the item's RequiredObjects into item states through GetRequiredObjList
 * and hands them to the collection. ClearRequiredObjects passes null to the collection, and
 * RequiredObjExistance reports whether any entries are present.
 */
namespace Assets.ViewModel.Base.Controls
{
    using System.Collections.Generic;

    using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
    using Assets.ViewModel.Base.Common.Contextes;
    using Assets.ViewModel.Base.Common.Contextes.Core;

    using JetBrains.Annotations;

    public class RequiredObjectsContext : SimpleContext
    {
        #region Fields and Properties

        public readonly Collection<RelatedObjItemContext> RequiredObjList = new Collection<RelatedObjItemContext>();
        #endregion

        public RequiredObjectsContext()
        {
            
        }

        #region Public Methods and Operators

        public bool RequiredObjExistance
        {
            get
            {
                return this.RequiredObjList.Count != 0;
            }
        }

        /// <summary>
        /// A null item returns early and leaves the current list as it was; ClearRequiredObjects is
        /// the way to reset it.
        /// </summary>
        public void SetRequiredObject([CanBeNull] SaleableTypeInfo saleableInfo)
        {
            if (saleableInfo == null)
            {
                return;
            }

            this.RequiredObjList.Set(GetRequiredObjList(saleableInfo.RequiredObjects));
        }

        public void CreateWithFakeData()
        {
            this.RequiredObjList.SetFake(2);
        }

        public void ClearRequiredObjects()
        {
            this.RequiredObjList.Set(null);
        }

        #endregion

        /// <summary>
        /// Lazily yields one state per required object, all with the same ShowSeparator value.
        /// Because it is an iterator, a null argument only fails when the sequence is first
        /// enumerated, not at the call.
        /// </summary>
        public static IEnumerable<RelatedObjItemContext.State> GetRequiredObjList(IEnumerable<RequiredObject> requiredObjects, bool showSeparator = false)
        {
            foreach (RequiredObject requiredObject in requiredObjects)
            {
                yield return new RelatedObjItemContext.State
                {
                    RequiredObject = requiredObject, 
                    ShowSeparator = showSeparator
                };
            }
        }
    }
}
