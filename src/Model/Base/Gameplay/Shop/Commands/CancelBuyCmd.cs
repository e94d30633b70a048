/*
 * Cancels a building or technology construction that started less than one minute ago and refunds
 * part of its cost. Validate checks that the type allows cancelling and that the object is in
 * progress and recent. PreEdit clears the construction times and undoes a first-level placement:
 * it removes a building from the sector, or returns a technology's drawing parts. It then refunds
 * 80% of the next level's price along with construction blocks and black market pack items. Edit
 * adjusts the refund to the server's figures and cancels local notifications. Undo restores the
 * saved times and takes the refund back. The compensation and time fields carry values from
 * PreEdit to Edit and Undo.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Technologies;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Shop.Commands
{
    public class CancelBuyCmd : UserEditCmd<CancelBuyCmd.Input, CancelBuyCmd.Output>
    {
        #region Constructors and Destructor

        /// <summary>
        /// The object is resolved once here to fill the type and id sent to the server. Later steps
        /// resolve it again through the stored reference.
        /// </summary>
        public CancelBuyCmd(UserRef<Common.SceneObjects.SceneObject> sceneObjectRef)
        {
            EventCategory = EventCategory.Shop;
            _sceneObjectRef = sceneObjectRef;

            using (UserReadContext ctx = AppModel.ReadUser())
            {
                Common.SceneObjects.SceneObject sceneObject = _sceneObjectRef.Get(ctx);
                Init("CancelBuy", new Input { TypeId = sceneObject.TypeId, ObjectId = sceneObject.Id });
            }
        }

        #endregion

        #region Instance Methods

        protected override void Validate(UserReadContext user, Input input)
        {
            Common.SceneObjects.SceneObject sceneObject = _sceneObjectRef.Get(user);

            Common.SceneObjectTypes.SceneObjectType sceneObjectType = sceneObject.Type;
            // Only building and technology types can be cancelled, and building types can forbid
            // it through CancelIsNotAllowed.
            if (sceneObjectType == null) throw new ClientLogicException(ErrorCode.Generic_ObjectTypeNotFound, "Object type not found");
            if (sceneObjectType.BuildingInfo == null && sceneObjectType.TechnologyInfo == null) throw new ClientLogicException(ErrorCode.Generic_ObjectTypeMismatch, "Invalid object type");
            if (sceneObjectType.BuildingInfo != null && sceneObjectType.BuildingInfo.CancelIsNotAllowed)
            {
                throw new ClientLogicException(ErrorCode.Cancel_CancelIsNotAllowed, "Cancel is not allowed");
            }

            if (sceneObject == null) throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "Object not found");
            if (!sceneObject.InProgress) throw new ClientLogicException(ErrorCode.Cancel_ObjectNotFoundOrNotConstructing, "Object not found or not constructing");

            // Measured against server UTC time from the construction start. Example: a start 30 s
            // ago gives 0.5 and passes, while 60 s gives 1 and is rejected.
            var cancelMinCompletion = (AppModel.ServerTime.UtcNow - sceneObject.ConstructionInfo.ConstructionStartTime.Value).TotalMinutes;
            if (cancelMinCompletion >= 1)
            {
                throw new ClientLogicException(ErrorCode.Cancel_CancellationPeriodIsOver, "Cancellation period is over");
            }
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            Common.SceneObjects.SceneObject sceneObject = _sceneObjectRef.Get(user);

            // Saved so Undo can put these times back.
            _startTime = sceneObject.ConstructionInfo.ConstructionStartTime;
            _finishTime = sceneObject.ConstructionInfo.ConstructionFinishTime;
            sceneObject.ConstructionInfo.ConstructionStartTime = null;
            sceneObject.ConstructionInfo.ConstructionFinishTime = null;
            sceneObject.ConstructionInfo.Constructable.OnConstructionFinished.Enqueue();

            int previousLevel = sceneObject.Level;
            // Level 0 means the object is being built for the first time, so the placement itself
            // is undone.
            if (previousLevel == 0)
            {
                if (sceneObject.Type.BuildingInfo != null)
                {
                    user.Sector.RemoveSceneObject(sceneObject);
                }
                else
                {
                    // The drawing type is looked up at the object's type id plus 100. When it
                    // exists, each of its parts is added back to the user's drawings.
                    Common.SceneObjectTypes.SceneObjectType drawingType = StaticData.GetObjectType(sceneObject.TypeId + 100);
                    if (drawingType != null)
                    {
                        for (int part = 0; part < drawingType.DrawingInfo.PartsCount; part++)
                        {
                            user.Drawings.AddDrawingPart(new DrawingPart { Part = part, TypeId = drawingType.Id });
                        }
                    }
                }
            }
            // Technology objects notify listeners that their list has changed.
            if (sceneObject.Type.TechnologyInfo != null)
            {
                user.Technologies.OnChanged.Enqueue(sceneObject);
            }

            // Example: a next-level price of 1000 money refunds 800.
            _compensation = user.Shop.GetPrice(sceneObject.Type, sceneObject.Level + 1);
            _compensation.Scale(0.8);
            _constructionBlockCompensation = user.Shop.GetConstructionBlockPrice(sceneObject.Type, sceneObject.Level + 1);
            _packItemsCompensation = user.Shop.GetBlackMarketPacksPrice(sceneObject.Type, sceneObject.Level + 1);
            // The three refunds applied here are subtracted again by Undo.
            user.Resources.Add(_compensation);
            user.Invitation.ConstructionBlocks += _constructionBlockCompensation;
            user.BlackMarket.AddPackItems(_packItemsCompensation);
            user.Workers.Update();
            user.Buying.Update(true, true);
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            // Adds the server amount minus the local amount. Example: local 800 and server 750
            // take 50 back.
            if (_compensation.NotEquals(output.Compensation))
            {
                user.Resources.Add(output.Compensation.Substract(_compensation));
            }

            if (_constructionBlockCompensation != output.ConstructionBlocks)
            {
                // This adds the server amount minus the local amount. Example: local 5, server 3,
                // so 2 blocks are taken back.
                user.Invitation.ConstructionBlocks += (output.ConstructionBlocks - _constructionBlockCompensation);
            }

            // Notifications are cancelled by object id for buildings and for technologies.
            Common.SceneObjects.SceneObject sceneObject = _sceneObjectRef.Get(user);
            if (sceneObject.IsBuilding)
            {
                AppModel.LocalNotifications.CancelBuilding((int) sceneObject.Id);
            }
            if (sceneObject.IsTechnology)
            {
                AppModel.LocalNotifications.CancelResearch((int) sceneObject.Id);
            }
        }

        protected override bool Undo(UserEditContext user, Input input)
        {
            Common.SceneObjects.SceneObject sceneObject = _sceneObjectRef.Get(user);
            
            // Restores the times saved in PreEdit and fires the start event that PreEdit had
            // countered.
            sceneObject.ConstructionInfo.ConstructionStartTime = _startTime;
            sceneObject.ConstructionInfo.ConstructionFinishTime = _finishTime;
            sceneObject.ConstructionInfo.Constructable.OnConstructionStarted.Enqueue();

            // Mirrors PreEdit: a first-level building is placed again, or the drawing parts
            // returned earlier are removed.
            int previousLevel = sceneObject.Level;
            if (previousLevel == 0)
            {
                if (sceneObject.Type.BuildingInfo != null)
                {
                    user.Sector.PlaceObject(sceneObject);
                }
                else
                {
                    Common.SceneObjectTypes.SceneObjectType drawingType = StaticData.GetObjectType(sceneObject.TypeId + 100);
                    if (drawingType != null)
                    {
                        for (int part = 0; part < drawingType.DrawingInfo.PartsCount; part++)
                        {
                            user.Drawings.RemoveDrawingPart(new DrawingPart { Part = part, TypeId = drawingType.Id });
                        }
                    }
                }
            }

            // Takes back the local refund amounts, not the server-adjusted ones.
            user.Resources.Substract(_compensation);
            user.Invitation.ConstructionBlocks -= _constructionBlockCompensation;
            user.BlackMarket.TryRemovePackItems(_packItemsCompensation);
            user.Workers.Update();
            user.Buying.Update(true, true);

            return false;
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Request body, with short JSON keys for type and object id.
        /// </summary>
        public class Input
        {
            [JsonAttribute("t")] public int TypeId;

            [JsonAttribute("i")] public long ObjectId;
        }

        /// <summary>
        /// Server reply with the refund in resources and construction blocks, used by Edit to
        /// correct the local refund.
        /// </summary>
        public class Output
        {
            [JsonAttribute("c")] public Resources Compensation;

            [JsonAttribute("b")] public int ConstructionBlocks;
        }

        #endregion

        #region Fields

        private UserRef<Common.SceneObjects.SceneObject> _sceneObjectRef;

        private Resources _compensation;
        private int _constructionBlockCompensation;
        private Dictionary<int, int> _packItemsCompensation;

        private DateTime? _startTime;
        private DateTime? _finishTime;

        #endregion
    }
}
