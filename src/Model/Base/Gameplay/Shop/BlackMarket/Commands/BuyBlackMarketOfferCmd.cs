/*
 * Buys a black-market offer that is either a troops pack or one part of a drawing. Validate
 * resolves the object type, prices it, and checks resources, user level, daily limits and
 * type-specific rules. PreEdit grants the troops or drawing part and deducts the price; Edit
 * applies the tournament statistics sent by the server; Undo reverses PreEdit. Input.Number is a
 * troop count for troops and a zero-based part index for drawings. _type and _price are set in
 * Validate and used by every later stage, so Validate must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Json;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Technologies;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands
{
    public class BuyBlackMarketOfferCmd : UserEditCmd<BuyBlackMarketOfferCmd.Input, BuyBlackMarketOfferCmd.Output>
    {
        // ReSharper disable ClassNeverInstantiated.Global
        public class Input
        {
            public Input() {}

            [Json("i")]
            public int TypeId;

            /// <summary>
            /// Troop count for troops; zero-based drawing part index for drawings.
            /// </summary>
            [Json("n")]
            public int Number;

            [Json("x")]
            public int? XPos;

            [Json("y")]
            public int? YPos;

            [Json("m")]
            public bool? Mirorred;

            [Json("s")]
            public int? SlotId;
        }

        public class Output
        {
            [Json("i")]
            public long? SceneObjectId;

            [Json("p")]
            public Resources Price;

            /// <summary>
            /// Applied to the user's global events in Edit.
            /// </summary>
            [Json("g")]
            public List<TournamentStatistics> TournamentUserPointsDiff;
        }
        // ReSharper restore ClassNeverInstantiated.Global

        private Resources _price;
        /// <summary>
        /// Resolved in Validate. Whether it has TroopsInfo or DrawingInfo picks the branch in every
        /// stage.
        /// </summary>
        private SceneObjectType _type;

        public BuyBlackMarketOfferCmd(int typeId, int number)
        {
            EventCategory = EventCategory.Shop;

            Init(
                "BlackMarket.Buy",
                new Input
                    {
                        TypeId = typeId,
                        Number = number,
                    });
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            var settings = StaticData.Current.BlackMarketData;

            _type = StaticData.GetObjectType(input.TypeId);

            // For troops the price is scaled by Number. For example, price P with Number 10 gives
            // 10P. Drawing prices are not scaled.
            _price = user.Shop.GetBlackMarketPrice(input.TypeId);
            if (_type.TroopsInfo != null)
                _price.Scale(input.Number);

            // Affordability is checked here, before any type-specific rules.
            if (!user.Resources.IsEnough(_price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources,
                    "Not enought resources");

            if (_type.TroopsInfo != null)
            {
                // Ordinary troops need TroopsMinimalUserLevel, and missiles also need
                // MissilesMinimalUserLevel. Support troops (with SupportParameters) need
                // StrategyTroopsMinimalUserLevel instead.
                if (_type.TroopsInfo.SupportParameters == null && user.Experience.Level < settings.TroopsMinimalUserLevel)
                    throw new ClientLogicException(ErrorCode.Kit_WrongUserLevel, "Too low user level to buy offer");
                if (_type.TroopsInfo.SupportParameters == null && _type.TroopsInfo.GroupId == TroopsGroupId.Missile && user.Experience.Level < settings.MissilesMinimalUserLevel)
                    throw new ClientLogicException(ErrorCode.Kit_WrongUserLevel, "Too low user level to buy offer");
                if (_type.TroopsInfo.SupportParameters != null && user.Experience.Level < settings.StrategyTroopsMinimalUserLevel)
                    throw new ClientLogicException(ErrorCode.Kit_WrongUserLevel, "Too low user level to buy offer");
                // Ordinary and support troops have separate daily counters. The >= test means a
                // counter already at the limit blocks the purchase.
                if (_type.TroopsInfo.SupportParameters == null && user.BlackMarket.TroopsPurchasesCount >= settings.TroopsPurchasesDailyLimit)
                    throw new ClientLogicException(ErrorCode.BlackMarket_TroopsPurchaseDailyLimitReached, "Daily limit of purchased troops is reached");
                if (_type.TroopsInfo.SupportParameters != null && user.BlackMarket.StrategyTroopsPurchasesCount >= settings.StrategyTroopsPurchasesDailyLimit)
                    throw new ClientLogicException(ErrorCode.BlackMarket_StrategyTroopsPurchaseDailyLimitReached, "Daily limit of purchased strategy troops is reached");
                
                // The troop type is matched where TroopsTypeId cast to int equals the object type
                // id. A sale end earlier than the user's normalized time rejects the offer.
                var troopsType = settings.TroopTypes.SingleOrDefault(type => (int)type.TroopsTypeId == _type.Id);
                if (troopsType == null || (troopsType.SaleToDateTime != null && troopsType.SaleToDateTime.Value < user.Normalization.Time))
                    throw new ClientLogicException(ErrorCode.Generic_InvalidObjectType, "Invalid troops type");
                // Both bounds are inclusive, so Number may equal MinCount or MaxCount.
                if (input.Number > troopsType.MaxCount || input.Number < troopsType.MinCount)
                    throw new ClientLogicException(ErrorCode.Generic_TroopsWrongCount, "Invalid troops count set");
            }
            else if (_type.DrawingInfo != null)
            {
                // Paying with black crystals skips the level check, the daily limit and, in the
                // nearest-drawings mode, the nearest-technology check. Instead it requires that
                // the part is not already owned.
                bool isForCrystals = _price != null && _price.BlackCrystals > 0;
                if (!isForCrystals && user.Experience.Level < settings.DrawingsMinimalUserLevel)
                    throw new ClientLogicException(ErrorCode.Kit_WrongUserLevel, "Too low user level to buy offer");

                if (!isForCrystals && user.BlackMarket.DrawingsPurchasesCount >= settings.DrawingsPurchasesDailyLimit)
                    throw new ClientLogicException(ErrorCode.BlackMarket_DrawingPurchaseDailyLimitReached, "Daily limit of purchased drawings is reached");

                int techTypeId;
                // The technology id is the drawing type id minus 100. For example, drawing type
                // 105 maps to technology 5.
                techTypeId = _type.Id - 100;
                int technologyPrice;
                
                // With SellNearestNeededDrawings off, the technology must have an entry in
                // PriceByTechnologyId. With it on, no price entry is required.
                if (!AppModel.Settings.Features.BlackMarket.SellNearestNeededDrawings &&
                    !settings.PriceByTechnologyId.TryGetValue(techTypeId, out technologyPrice))
                    throw new ClientLogicException(ErrorCode.Generic_InvalidObjectType, "Invalid drawing type");

                if (AppModel.Settings.Features.BlackMarket.SellNearestNeededDrawings)
                {
                    // In this mode a non-crystal purchase must target one of the nearest unlearned
                    // technologies that have drawings.
                    if (!isForCrystals && user.Technologies.GetNearestUnlearnedTechnologiesWithDrawings().All(type => type.Id != techTypeId))
                    {
                        throw new ClientLogicException(
                            ErrorCode.BlackMarket_TechnologyShouldBeNearestToLearn,
                            "Technology should be nearest to learn");
                    }
                }
                else
                {
                    // Otherwise the technology must already be present for the user or be among
                    // the nearest unlearned ones.
                    SceneObject technology = user.Technologies[techTypeId];
                    if (technology == null && user.Technologies.GetNearestUnlearnedTechnologiesWithDrawings().All(type => type.Id != techTypeId))
                    {
                        throw new ClientLogicException(
                            ErrorCode.BlackMarket_TechnologyShouldBeLearnedOrBeNearestToLearn,
                            "Technology should be learned or be nearest to learn");
                    }
                }

                // Number is a zero-based part index. For example, PartsCount 4 allows 0 to 3.
                if (input.Number >= _type.DrawingInfo.PartsCount)
                    throw new ClientLogicException(ErrorCode.Drawing_PartNotFound, "Wrong part number");

                if (isForCrystals)
                {
                    var wrapper = user.Drawings;
                    var part = new DrawingPart { TypeId = _type.Id, Part = input.Number };
                    if (wrapper.HasDrawingPart(part))
                        throw new ClientLogicException(ErrorCode.BlackMarket_DrawingPartAlreadyPurchased, "Drawing part is already purchased");
                }
            }
            else
            {
                throw new ClientLogicException("Can buy only troops or drawings");
            }
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            if (_type.TroopsInfo != null)
                BuyTroopsOffer(user, input.Number);
            else if (_type.DrawingInfo != null)
                BuyDrawingOffer(user, input.Number);

            // The price is deducted after the goods are granted, and Undo adds it back.
            user.Resources.Substract(_price);
            user.Buying.Update();
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            // The server-side tournament point changes are applied only here.
            user.GlobalEvents.ApplyTournamentStatistics(output.TournamentUserPointsDiff);

            Notify(user, input);
        }

        protected override void EditOnFullUserRefresh(UserEditContext user, Input input, Output output)
        {
            Notify(user, input);
        }

        protected override bool Undo(UserEditContext user, Input input)
        {
            if (_type.TroopsInfo != null)
                UndoBuyTroopsOffer(user, input.Number);
            else if (_type.DrawingInfo != null)
                UndoBuyDrawingOffer(user, input.Number);

            user.Resources.Add(_price);
            user.Buying.Update();
            // This command always reports false from Undo.
            return false;
        }

        private void Notify(UserEditContext user, Input input)
        {
            if (_type.TroopsInfo != null)
            {
                user.Notifications.BlackMarketTroopsBought(input.TypeId, input.Number);
            }
            else if (_type.DrawingInfo != null)
            {
                // The part index plus one is reported, so part 0 is announced as 1.
                user.Notifications.BlackMarketDrawingBought(input.TypeId, input.Number + 1);
            }
            else
            {
                user.Notifications.BlackmarketItemBought(null);
            }
        }

        private void BuyDrawingOffer(UserEditContext user, int partNum)
        {
            var part = new DrawingPart { TypeId = _type.Id, Part = partNum };
            user.Drawings.AddDrawingPart(part);
            // Only purchases without black crystals count toward the daily drawing limit. This
            // matches the isForCrystals test in Validate.
            if (Math.Abs(_price.BlackCrystals) <= double.Epsilon)
                user.BlackMarket.DrawingsPurchasesCount += 1;
        }

        private void UndoBuyDrawingOffer(UserEditContext user, int partNum)
        {
            var part = new DrawingPart { TypeId = _type.Id, Part = partNum };
            user.Drawings.RemoveDrawingPart(part);
            if (Math.Abs(_price.BlackCrystals) <= double.Epsilon)
                user.BlackMarket.DrawingsPurchasesCount -= 1;
        }

        /// <summary>
        /// Missiles go to missile storage. Other troops go either to the user's troops or, when
        /// MoveTroopsToSector is off, into the bunker unit with a change event queued. Support
        /// troops bump the strategy counter; ordinary troops bump the ordinary counter and the
        /// build stats.
        /// </summary>
        private void BuyTroopsOffer(UserEditContext user, int count)
        {
            var troops = new Troops.Troops(_type.Id, count);
            if (_type.TroopsInfo.GroupId == TroopsGroupId.Missile)
            {
                user.Troops.MissileStorage.AddTroops(troops);
            }
            else if (AppModel.Settings.Features.BlackMarket.MoveTroopsToSector)
            {
                user.Troops.AddTroops(troops);
            }
            else
            {
                Unit unit = user.Units.FindOrCreateInBunkerUnit();
                unit.MergeTroopsPayload(troops);
                user.Troops.OnTroopsChanged.Enqueue(troops);
            }
            if (_type.TroopsInfo.SupportParameters != null)
            {
                user.BlackMarket.StrategyTroopsPurchasesCount += 1;
            }
            else
            {
                user.BlackMarket.TroopsPurchasesCount += 1;
                user.Stats.TroopsBuilt(troops);
            }
        }

        /// <summary>
        /// Mirrors BuyTroopsOffer step for step, removing the same count from the same place and
        /// reversing the counter and stats.
        /// </summary>
        private void UndoBuyTroopsOffer(UserEditContext user, int count)
        {
            var troops = new Troops.Troops(_type.Id, count);
            if (_type.TroopsInfo.GroupId == TroopsGroupId.Missile)
            {
                user.Troops.MissileStorage.RemoveTroops(troops);
            }
            else if (AppModel.Settings.Features.BlackMarket.MoveTroopsToSector)
            {
                user.Troops.RemoveTroops(troops);
            }
            else
            {
                Unit unit = user.Units.FindOrCreateInBunkerUnit();
                unit.TroopsPayload.Troops.RemoveTroops(troops);
                user.Troops.OnTroopsChanged.Enqueue(troops);
            }
            if (_type.TroopsInfo.SupportParameters != null)
            {
                user.BlackMarket.StrategyTroopsPurchasesCount -= 1;
            }
            else
            {
                user.BlackMarket.TroopsPurchasesCount -= 1;
                user.Stats.TroopsBuiltCanceled(troops);
            }
        }
    }
}
