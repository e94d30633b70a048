/*
 * Builds the list of objects that depend on a building type at a given level, taking dependent
 * buildings from static data first and then dependent troops. The Shortened mode keeps only the
 * first entry of that combined sequence, and Total keeps all of them.
 */
using System.Linq;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;

namespace Assets.ViewModel.Base.Forms.BuildingInfo
{
    public class BuildingDependentObjContext : SimpleContext
    {
        public readonly Collection<RelatedObjItemContext> DependentObjList = new Collection<RelatedObjItemContext>();

        public enum DependentObjectsType
        {
            Shortened,
            Total
        }

        /// <summary>
        /// True once Set or SetFake has put at least one item in the list.
        /// </summary>
        public bool DependentObjExistance { get { return DependentObjList.Count != 0; } }

        public void SetFake(bool isMilitary)
        {
            // Military buildings request five fake entries and all others request one.
            DependentObjList.SetFake(isMilitary ? 5 : 1);
        }

        public void Set(SceneObjectType sot, int level, DependentObjectsType type)
        {
            // Both branches run the same concatenation, so buildings always come before troops;
            // Take(1) yields an empty sequence when neither query returns anything.
            var itemList = type == DependentObjectsType.Shortened
                               ? StaticData.GetDependentBuildings(sot, level).Concat(StaticData.GetDependentTroops(sot, level)).Take(1)
                               : StaticData.GetDependentBuildings(sot, level).Concat(StaticData.GetDependentTroops(sot, level));

            DependentObjList.Set(itemList);
        }
        
    }
}
