/*
 * Shows one moving unit on the global map as a line widget from its start cell to its target cell,
 * plus an animated sprite, driven by the static and dynamic state of a GlobalMapUnitContext. Bind
 * subscribes to changes in both states and to ShowInfo, then redraws at once; Unbind removes the
 * same handlers. Each redraw colours the line by unit type and direction, turns both cells into
 * positions with offsets that depend on the target type, puts Main at the midpoint, rotates and
 * sizes the line, and then picks a sprite animation through a Demultiplexer index. ShowInfo
 * scrolls the map to one end of the route and asks the context to open its menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.Views.Base.Controls.MainScene.Map.Controls;
using UnityEngine;
using ColorList = Assets.ViewModel.Base.Controls.MainScene.Map.ColorList;
using ProgressAnimator = Assets.Views.NGUI.Controls.Bindings.ProgressAnimator;
using Static = Assets.Model.Base.Gameplay.Static;

namespace Assets.Views.Base.Controls.MainScene.Map.Units
{
    public class GlobalMapUnitView : GlobalMapItemView<GlobalMapUnitContext>
    {
        public UISprite Image;

        public List<UIWidget> LineTexture;
        public UIWidget Line;

        public GameObject UnitSprite;

        public Assets.Views.NGUI.Controls.Bindings.ProgressAnimator AnimationProgress;
        public UISlider Slider;

        public ColorList ColorList;

        public UIWidget LeftButton;
        public UIWidget RightButton;

        /// <summary>
        /// Gives FromMapPos when the forward flag equals the left-menu flag, and ToMapPos
        /// otherwise. So forward with the left menu gives the start, forward with the right menu
        /// gives the target, and backward with the left menu gives the target.
        /// </summary>
        public MapPosStruct TargetPosition
        {
            get
            {
                return this.Context.CurrentDynamicState.Value.IsForwardDirection == this.IsLeftMenuOpened
                    ? this.Context.CurrentStaticState.Value.FromMapPos
                    : this.Context.CurrentStaticState.Value.ToMapPos;
            }
        }

        /// <summary>
        /// Set by ShowInfo before TargetPosition is read.
        /// </summary>
        protected bool IsLeftMenuOpened;

        public override SpriteRenderer ImageRenderer
        {
            // No SpriteRenderer is used; the unit is drawn with the UI widget fields instead.
            get { return null; }
        }

        public override Vector2 ImageSize
        {
            get { return Vector2.zero; }
        }

        protected override bool CanDisableSmooth
        {
            get { return false; }
        }

        /// <summary>
        /// Calling OnChange straight after subscribing shows the current state without waiting for
        /// the next change.
        /// </summary>
        protected override void Bind()
        {
            if (this.Context == null)
            {
                Debug.LogWarning("GlobalMapUnitBinding.Bind - context is null");
                return;
            }

            this.Context.CurrentStaticState.OnChange += this.OnChange;
            this.Context.CurrentDynamicState.OnChange += this.OnChange;
            this.Context.ShowInfo += this.ShowInfo;
            this.OnChange();
        }

        /// <summary>
        /// Must remove exactly the handlers Bind added, or a view whose context has been replaced
        /// would still react to the old one.
        /// </summary>
        protected override void Unbind()
        {
            if (this.Context == null)
            {
                return;
            }

            this.Context.CurrentStaticState.OnChange -= this.OnChange;
            this.Context.CurrentDynamicState.OnChange -= this.OnChange;
            this.Context.ShowInfo -= this.ShowInfo;
        }

        protected void OnChange()
        {
            // Both states are needed for a redraw; if either is missing, the view keeps what it
            // last showed.
            if (this.Context == null || this.Context.CurrentStaticState.Value == null ||
                this.Context.CurrentDynamicState.Value == null)
            {
                return;
            }

            this.OnDynamicStateChange();
        }

        /// <summary>
        /// Recolours the line first, then places it and the sprite. Every position is in the map's
        /// local pixel space.
        /// </summary>
        protected virtual void OnDynamicStateChange()
        {
            // Цвета
            var forwardDirection = this.Context.CurrentDynamicState.Value.IsForwardDirection;
            if (this.LineTexture != null && this.LineTexture.Count > 0)
            {
                foreach (var lineWidget in this.LineTexture)
                {
                    lineWidget.color = this.GetLineColor(lineWidget.color, forwardDirection);
                }
            }

            // Позиция
            var tempCurrentUnitState = this.Context.CurrentStaticState.Value;
            var fromPos = tempCurrentUnitState.FromMapPos;
            var toPos = tempCurrentUnitState.ToMapPos;

            // The start always uses the sector offset, while the target's offset depends on what
            // kind of object it is.
            var fromOffset = this.GetFromOffset(fromPos);
            var toOffset = this.GetToOffset(toPos);

            var fromPosModified = this.GetModifiedPosition(fromPos, fromOffset);
            var toPosModified = this.GetModifiedPosition(toPos, toOffset);

            // The line's pixel width is the distance between the two adjusted points, truncated to
            // an integer.
            var lineWidth = (int) this.GetLineWidth(fromPosModified, toPosModified);
            var angle = (float) this.GetLineAngle(fromPosModified, toPosModified);

            this.Main.localPosition = this.GetMiddlePosition(
                fromPosModified,
                toPosModified,
                forwardDirection,
                angle);

            // Moving backward adds 180 degrees, so the line points back toward the start.
            this.Line.transform.localEulerAngles =
                new Vector3(0,
                    0,
                    angle + (this.Context.CurrentDynamicState.Value.IsForwardDirection ? 0 : 180));
            this.Line.width = lineWidth;
            this.Line.ResetAndUpdateAnchors();

            // The sprite turns around its Y axis, so the screen angle is passed negated.
            this.SelectAnimation(-angle, forwardDirection);
        }

        /// <summary>
        /// An Intelligence order uses index 0 and a caravan uses index 5; every other unit is
        /// chosen by troop strength in SetAnimation. The chosen child is then rotated and its
        /// Animation is played. It is given to AnimationProgress only when the unit moves forward
        /// on a robbery or to a defensive raid location; otherwise that field is cleared.
        /// </summary>
        protected virtual void SelectAnimation(float angle, bool forwardDirection)
        {
            Demultiplexer dem = this.UnitSprite.GetComponent<Demultiplexer>();

            var unitStaticState = this.Context.CurrentStaticState.Value;

            if (unitStaticState.TroopsOrderId == TroopsOrderId.Intelligence)
            {
                dem.Index = 0;
            }
            else if (unitStaticState.UnitType == GlobalMapUnitContext.UnitType.Caravan)
            {
                dem.Index = 5;
            }
            else
            {
                this.SetAnimation(dem);
            }

            var target = dem.Selected;
            if (target != null)
            {
                // Rotate
                target.transform.localEulerAngles =
                    new Vector3(0,
                        angle + (this.Context.CurrentDynamicState.Value.IsForwardDirection ? 0 : 180),
                        0);

                if (this.AnimationProgress)
                {
                    var animation = dem.Selected.GetComponentInChildren<Animation>();

                    if (animation && animation.GetComponent<Animation>())
                    {
                        animation.Play();
                    }

                    var staticState = this.Context.CurrentStaticState.Value;

                    var anim = staticState.IsDefensiveRaidLocation;
                    var rob = staticState.UnitType == GlobalMapUnitContext.UnitType.Robbery;
                    this.AnimationProgress.AnimatedObject = forwardDirection && (rob || anim)
                        ? animation
                        : null;
                }
            }
        }

        protected void SetAnimation(Demultiplexer dem)
        {
            var unitState = this.Context.CurrentStaticState.Value;

            // Only these four orders have troop-based animations; any other order throws.
            switch (unitState.TroopsOrderId)
            {
                case TroopsOrderId.Robbery:
                case TroopsOrderId.Occupation:
                case TroopsOrderId.Reinforcement:
                case TroopsOrderId.Return:
                    break;

                default:
                    throw new InvalidOperationException("Wrong TroopsOrderId : " + unitState.TroopsOrderId);
            }


            if (this.Context.CurrentStaticState.Value.Troops == null)
            {
                // With no troop data, index 2 is used.
                dem.Index = 2;
                return;
            }

            var troopsCount = this.Context.CurrentStaticState.Value.Troops.CountByType;

            // Folds over the troop types, keeping the strongest. Because SelectMaxPowerTroop uses
            // a strict greater-than, a tie keeps the type found earlier. An empty collection
            // leaves this null.
            KeyValuePair<int, long>? maxPowerTroops = null;
            foreach (var typeCountPair in troopsCount)
            {
                if (maxPowerTroops == null)
                {
                    maxPowerTroops = typeCountPair;
                    continue;
                }

                maxPowerTroops = this.SelectMaxPowerTroop(typeCountPair, maxPowerTroops.Value, unitState.TroopsOrderId);
            }

            if (maxPowerTroops == null)
            {
                return;
            }

            // The index of the first animation group whose ids contain the strongest type is used.
            // If no group matches, the previous index stays.
            foreach (var pair in UnitAnimationsGroups.Groups)
            {
                if (pair.Value.Ids.Any(i => i == maxPowerTroops.Value.Key))
                {
                    dem.Index = pair.Key;
                    return;
                }
            }
        }

        /// <summary>
        /// Compares two troop types by level-1 stats scaled by their counts: attack for Robbery and
        /// Occupation, average defense for Reinforcement and Return. For example, attack 10 × 5 =
        /// 50 beats attack 20 × 2 = 40. With oneSoldier set, each count is taken as 1.
        /// </summary>
        protected KeyValuePair<int, long> SelectMaxPowerTroop(KeyValuePair<int, long> first,
            KeyValuePair<int, long> second, TroopsOrderId order, bool oneSoldier = false)
        {
            var firstStructType = Static.StaticData.GetObjectType(first.Key);
            var secondStructType = Static.StaticData.GetObjectType(second.Key);

            var firstInfo = firstStructType.TroopsInfo.GetLevelInfo<TroopsLevelInfo>(1);
            var secondInfo = secondStructType.TroopsInfo.GetLevelInfo<TroopsLevelInfo>(1);

            var firstCount = oneSoldier ? 1 : first.Value;
            var secondCount = oneSoldier ? 1 : second.Value;

            switch (order)
            {
                case TroopsOrderId.Robbery:
                case TroopsOrderId.Occupation:
                    return firstInfo.BattleParameters.Attack*firstCount > secondInfo.BattleParameters.Attack*secondCount
                        ? first
                        : second;
                    
                case TroopsOrderId.Reinforcement:
                case TroopsOrderId.Return:
                    return this.GetAverage(firstInfo)*firstCount > this.GetAverage(secondInfo)*secondCount
                        ? first
                        : second;

                default:
                    return first;
            }
        }

        /// <summary>
        /// Plain mean of the defense values; for example, 4, 6 and 8 give 6.
        /// </summary>
        protected double GetAverage(TroopsLevelInfo info)
        {
            var sum = 0.0;
            foreach (var defenseItem in info.BattleParameters.Defense)
            {
                sum += defenseItem.Defense;
            }

            return sum/info.BattleParameters.Defense.Count;
        }

        /// <summary>
        /// Takes the cell's centre in pixels, adds the offset, and truncates toward zero. With a
        /// cell size of 100, pos (2,3) and offset (10,-5), this gives (260,345). With the Y axis
        /// inverted, y becomes -350-5 = -355.
        /// </summary>
        protected MapPosStruct GetModifiedPosition(MapPosStruct pos, Vector2 offset)
        {
            var cellSize = GlobalMapUtils.CellSize;

            var mapAxisY = GlobalMapUtils.Instance.InvertMapAxisY ? -cellSize : cellSize;

            return new MapPosStruct((int) ((pos.X + 0.5f) * cellSize + offset.x),
                (int) ((pos.Y + 0.5f) * mapAxisY + offset.y));
        }

        protected double GetLineWidth(MapPosStruct first, MapPosStruct second)
        {
            return UnitWrapperReadOnly.GetDistance(first, second);
        }

        /// <summary>
        /// Degrees from first to second in the range -180 to 180; a point straight above gives 90.
        /// </summary>
        protected double GetLineAngle(MapPosStruct first, MapPosStruct second)
        {
            var lineVector = new MapPosStructFloat(second.X - first.X, second.Y - first.Y);
            var angle = Math.Atan2(lineVector.Y, lineVector.X);
            return angle*180/Math.PI;
        }

        /// <summary>
        /// Moving backward always uses index 3, the same as Return. An unknown type returns -1,
        /// which GetLineColor treats as keeping the current colour.
        /// </summary>
        protected int GetColorIndex(bool forwardDirection)
        {
            if (!forwardDirection)
            {
                return 3;
            }

            switch (this.Context.CurrentStaticState.Value.UnitType)
            {
                case GlobalMapUnitContext.UnitType.Robbery:
                    return 0;

                case GlobalMapUnitContext.UnitType.Intelligence:
                    return 2;

                case GlobalMapUnitContext.UnitType.Reinforcement:
                    return 1;

                case GlobalMapUnitContext.UnitType.Caravan:
                    return 4;

                case GlobalMapUnitContext.UnitType.Return:
                    return 3;

                default:
                    return -1;
            }
        }

        protected Color GetLineColor(Color currentColor, bool forwardDirection)
        {
            var index = this.GetColorIndex(forwardDirection);
            return index == -1 ? currentColor : this.ColorList.Colors[index];
        }

        /// <summary>
        /// Every known target type uses the sector offset here; an unknown type throws.
        /// </summary>
        protected Vector2 GetFromOffset(MapPosStruct pos)
        {
            var currentState = this.Context.CurrentStaticState.Value;

            switch (currentState.TargetType)
            {
                case GlobalMapUnitContext.MapTargetType.Tower:
                case GlobalMapUnitContext.MapTargetType.Location:
                    return GlobalMapUtils.GetSectorOffset(pos);

                case GlobalMapUnitContext.MapTargetType.RaidLocation:
                    return GlobalMapUtils.GetSectorOffset(pos);

                case GlobalMapUnitContext.MapTargetType.OtherUser:
                case GlobalMapUnitContext.MapTargetType.You:
                    return GlobalMapUtils.GetSectorOffset(pos);

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Tower and location offsets use the level from the dynamic state, while raid locations
        /// also depend on whether the location is destroyed, its type, the story flag and the
        /// attack flag.
        /// </summary>
        protected virtual Vector2 GetToOffset(MapPosStruct pos)
        {
            var currentState = this.Context.CurrentStaticState.Value;
            var currentDynamicState = this.Context.CurrentDynamicState.Value;

            switch (currentState.TargetType)
            {
                case GlobalMapUnitContext.MapTargetType.Tower:
                    return GlobalMapUtils.GetTowerOffset(pos, currentDynamicState.Level);

                case GlobalMapUnitContext.MapTargetType.Location:
                    return GlobalMapUtils.GetLocationOffset(pos, currentState.MineKindId, currentDynamicState.Level);

                case GlobalMapUnitContext.MapTargetType.RaidLocation:
                    return GlobalMapUtils.GetRaidLocationOffset(pos, currentDynamicState.IsDestroyedRaidLocation,
                        (int) currentState.RaidLocationTypeId, currentState.IsStoryMission, currentState.IsAttacking);

                case GlobalMapUnitContext.MapTargetType.OtherUser:
                case GlobalMapUnitContext.MapTargetType.You:
                    return GlobalMapUtils.GetSectorOffset(pos);

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Moving forward gives the plain midpoint. Moving backward moves it by Line.height along
        /// the sine and cosine of the angle, which matches the line flipped by 180 degrees.
        /// </summary>
        public Vector3 GetMiddlePosition(MapPosStruct pos1, MapPosStruct pos2, bool forwardDirection, float angle)
        {
            var middlePos = (pos1 + pos2)/2;

            return new Vector3(middlePos.X - (forwardDirection ? 0 : (float) (this.Line.height*Math.Sin(angle*Math.PI/180))),
                middlePos.Y - (forwardDirection ? 0 : (float) (this.Line.height*Math.Cos(angle*Math.PI/180))));
        }

        public void ShowInfo(bool left)
        {
            // Must be set before TargetPosition is read on the next line, because it decides which
            // end of the route is used.
            this.IsLeftMenuOpened = left;
            this.Controller.MoveScrollViewToPos(this.TargetPosition, Vector3.zero);
            this.CallbackToggle();
        }

        protected void CallbackToggle()
        {
            this.Context.OpenMenu();
        }
    }
}
