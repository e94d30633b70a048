/*
 * Holds one settable DateTime, given to the constructor; ItemUndoState keeps one instance as its
 * AdditionalWorkerState.
 */
using System;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Json;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket
{
    public class ConstructionWorkerUndoState
    {
        public ConstructionWorkerUndoState(DateTime until)
        {
            ConstructionWorkerUntil = until;
        }

        public DateTime ConstructionWorkerUntil { get; set; }
    }
}
