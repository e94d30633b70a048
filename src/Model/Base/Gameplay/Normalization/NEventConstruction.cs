/*
 * Finishes one construction step for a constructible object. The level goes up by one, and the
 * start and finish times are cleared so that the object is no longer under construction. Finished
 * and then level-changed events are queued. The building, inventory item and technology finish
 * events build on this step.
 */
using System;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjects.Info;

namespace Assets.Model.Base.Gameplay.Normalization
{
    public class NEventConstruction : NEvent
    {
        protected readonly INConstructible Obj;

        public NEventConstruction(INConstructible obj, DateTime finishTime) : base(finishTime)
        {
            Obj = obj;
        }

        protected override void PostProcess(UserEditContext cx, DateTime fromTime)
        {
            Obj.ConstructionInfo.Level++;
            
            //Update Construction Info
            Obj.ConstructionInfo.ConstructionStartTime = null;
            Obj.ConstructionInfo.ConstructionFinishTime = null;

            Obj.ConstructionInfo.Constructable.OnConstructionFinished.Enqueue();
            Obj.ConstructionInfo.Constructable.OnLevelChanged.Enqueue();
        }
    }
}
