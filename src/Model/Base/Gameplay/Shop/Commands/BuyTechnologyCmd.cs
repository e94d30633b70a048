/*
 * Starts research of the next level of a technology scene object at either the normal or the
 * instant price. The constructor checks that the object is a technology and builds the input.
 * PreEdit applies the purchase locally: it registers a first-level technology, uses up a required
 * drawing, sets the construction period and takes the price. Edit then takes the server's id,
 * times and price. Undo reverses PreEdit using the price and drawing that PreEdit stored. _price
 * and _drawing carry this state from PreEdit to Edit and Undo.
 */
using System;
using Assets.Model.Base.Common;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Static;

namespace Assets.Model.Base.Gameplay.Shop.Commands
{
    public class BuyTechnologyCmd : BuyCmd
    {
        #region Constructors and Destructor

        /// <summary>
        /// A read context is opened here only to resolve the reference. A non-technology object
        /// throws an ArgumentException before Init runs.
        /// </summary>
        public BuyTechnologyCmd(UserRef<SceneObject> sceneObjectRef, bool instantBuy = false)
        {
            using (UserReadContext ctx = AppModel.ReadUser())
            {
                SceneObject sceneObject = sceneObjectRef.Get(ctx);
                if (!sceneObject.IsTechnology)
                {
                    throw new ArgumentException("!IsTechnology");
                }

                Init("Buy", new Input { SceneObject = sceneObject, BuyInstantly = instantBuy });
            }
        }

        #endregion

        #region Instance Methods

        protected override void PreEdit(UserEditContext user, Input input)
        {
            base.PreEdit(user, input);

            SceneObject sceneObject = input.SceneObject;
            int nextLevel = sceneObject.Level + 1;

            // Level 0 means this is the first research of the technology, so it is added to the
            // user's technologies. Undo removes it under the same test.
            if (nextLevel == 1)
            {
                user.Technologies.Add(sceneObject);
            }

            // BuyInstantly selects the instant price for the same next level.
            _price = input.BuyInstantly ? user.Shop.GetInstantPrice(sceneObject.Type, nextLevel) : user.Shop.GetPrice(sceneObject.Type, nextLevel);
            if (!user.Resources.IsEnough(_price))
            {
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enought money");
            }

            // A drawing is returned only for a level-0 technology whose type requires one. It is
            // marked used here, and Undo reverts that with UndoUtilize.
            _drawing = GetDrawing(user, sceneObject);
            if (_drawing != null)
            {
                _drawing.DrawingInfo.Utilize();
            }

            // Created when absent, because the next two lines write to it.
            if (sceneObject.ConstructionInfo == null)
            {
                sceneObject.ConstructionInfo = new ConstructionObjInfo();
            }
            // BuyInstantly is passed through, so the period set here depends on the kind of
            // purchase.
            user.ConstructionData.SetConstructionPeriod(sceneObject, user.Normalization.Time, input.BuyInstantly);
            sceneObject.ConstructionInfo.Constructable.OnConstructionStarted.Enqueue();

            // Resources are taken only after the price and drawing checks have passed.
            user.Resources.Substract(_price);
            user.Buying.Update(true, true);
            user.Technologies.OnChanged.Enqueue(sceneObject);
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            base.Edit(user, input, output);

            SceneObject sceneObject = input.SceneObject;
            // The server supplies the id and times, which replace the local guesses.
            sceneObject.Id = output.Id;
            sceneObject.ConstructionInfo.ConstructionStartTime = output.Time;
            sceneObject.ConstructionInfo.ConstructionFinishTime = output.FinishTime;

            // Adds the local price minus the server price. Example: 100 taken locally and 80
            // charged by the server gives 20 back.
            if (_price.NotEquals(output.Price))
            {
                user.Resources.Add(_price.Substract(output.Price));
            }

            // A research notification is scheduled only when the server returns a finish time.
            if (output.FinishTime != null)
            {
                AppModel.LocalNotifications.ScheduleResearch(input.SceneObject.TypeId, output.FinishTime.Value);
            }
        }

        /// <summary>
        /// The price taken in PreEdit is given back here.
        /// </summary>
        protected override bool Undo(UserEditContext user, Input input)
        {
            base.Undo(user, input);

            SceneObject sceneObject = input.SceneObject;

            // Uses the same first-level test as PreEdit, so a technology added there is removed
            // here.
            int nextLevel = sceneObject.Level + 1;
            if (nextLevel == 1)
            {
                user.Technologies.Remove(sceneObject);
            }

            // Clearing the times and firing the finished event undoes the start event sent in
            // PreEdit.
            sceneObject.ConstructionInfo.ConstructionStartTime = null;
            sceneObject.ConstructionInfo.ConstructionFinishTime = null;
            sceneObject.ConstructionInfo.Constructable.OnConstructionFinished.Enqueue();

            if (_drawing != null)
            {
                _drawing.DrawingInfo.UndoUtilize();
            }

            // Returns the amount PreEdit stored in _price.
            user.Resources.Add(_price);
            user.Buying.Update(true, true);
            user.Technologies.OnChanged.Enqueue(sceneObject);

            return false;
        }

        /// <summary>
        /// Returns null when the technology is past level 0 or its type needs no drawing. Throws
        /// when the required drawing is missing or not collected.
        /// </summary>
        private static SceneObject GetDrawing(UserReadContext user, SceneObject technology)
        {
            if (technology.Level != 0)
            {
                return null;
            }

            SceneObjectType drawingType = user.Shop.GetRequiredDrawingType(technology.Type);
            if (drawingType == null)
            {
                return null;
            }

            SceneObject drawing = user.Drawings.GetDrawing(drawingType.Id);
            if (drawing == null)
            {
                throw new ClientLogicException(ErrorCode.Drawing_NotFound, "Could not find required drawing");
            }
            if (!drawing.DrawingInfo.IsCollected)
            {
                throw new ClientLogicException(ErrorCode.Drawing_NotCollected, "Drawing is not collected");
            }

            return drawing;
        }

        #endregion

        #region Fields

        private Resources _price;
        private SceneObject _drawing;

        #endregion
    }
}
