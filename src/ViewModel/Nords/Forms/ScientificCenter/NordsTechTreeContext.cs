/*
 * Builds and refreshes the connector graphics of a three-column technology tree. After the base
 * tree is set up, each row's elements are copied into RoutesTreeItem cells. Each cell's left,
 * right and top links come from the layout parts of its element. For every cell holding a
 * technology, the paths to neighbouring technologies are precomputed as lists of directions. On
 * each refresh, all drawn flags are cleared, the stored paths of unlocked technologies are walked
 * again to light every cell and edge they pass, and the result is pushed into the elements' bool
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.ScientificCenter;

namespace Assets.ViewModel.NORDS.Forms.ScientificCenter
{
    public class NordsTechTreeContext : TechTreeContext
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Holds one list per tree row, each with the cells built from that row's elements in
        /// column order. CreateRoutesTree fills it once, and every later pass reads it.
        /// </summary>
        protected List<List<RoutesTreeItem>> Routes = new List<List<RoutesTreeItem>>();

        /// <summary>
        /// Connector state is recomputed from scratch after the base refresh, so it reflects
        /// whatever IsLocked values the elements hold at that moment.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            base.Refresh(user);

            RefreshRoutes();
        }

        private void RefreshRoutes()
        {
            // The first pass clears the drawn flags. Until now the In fields held the layout
            // parts; from here on they mean the edge is lit. Cells without an element are skipped
            // here, and the third pass ignores them too.
            foreach (var row in Routes)
            {
                foreach (var item in row.Where(item => item.Data != null))
                {
                    item.LeftIn = false;
                    item.RightIn = false;
                    item.TopIn = false;
                    item.BottomIn = false;
                    item.Square = false;
                    item.RightIn = false;
                    item.TopIn = false;
                    item.BottomIn = false;
                }
            }

            // In the second pass, only cells whose element holds a technology that is not locked
            // replay their routes. A route from an unlocked technology may still end in, and
            // light, a locked one.
            foreach (var row in Routes)
            {
                foreach (var item in row.Where(item => item.Data != null && item.Data.Type != null && !item.Data.IsLocked))
                {
                    foreach (var route in item.Routes)
                    {
                        // A copy is passed because PopFirstRoutePart blanks entries as it consumes
                        // them, and the stored list must stay intact for the next refresh.
                        CheckRoute(item, route.ToArray());
                    }
                }
            }

            // The third pass publishes the computed flags to each element's bool properties.
            foreach (var row in Routes)
            {
                foreach (var item in row.Where(item => item.Data != null))
                {
                    item.Data.BottomIsActive.Set(item.BottomIn);
                    item.Data.TopIsActive.Set(item.TopIn);
                    item.Data.LeftIsActive.Set(item.LeftIn);
                    item.Data.RightIsActive.Set(item.RightIn);
                    item.Data.SquareIsActive.Set(item.Square);
                }
            }
        }

        /// <summary>
        /// Walks one stored route from item, marking its square and bottom edge. Each step lights
        /// the outgoing edge plus the neighbour's facing edge and square, then recurses into the
        /// neighbour. The recursion shares the same array, so the callee consumes all remaining
        /// steps and the caller's loop then finds only None and stops. Example: from A, route
        /// [Right, Top] lights A.RightIn, B.LeftIn and B.Square, then inside B lights B.TopIn,
        /// C.BottomIn and C.Square. A step toward a missing neighbour is skipped, and the next step
        /// is applied from the same cell.
        /// </summary>
        private static void CheckRoute(RoutesTreeItem item, params Direction[] route)
        {
            item.Square = true;

            if (item.Data != null)
            {
                item.BottomIn = true;
            }

            Direction direction;
            while ((direction = PopFirstRoutePart(route)) != Direction.None)
            {
                switch (direction)
                {
                    case Direction.None:
                        break;

                    case Direction.Top:
                        if (item.TopData != null)
                        {
                            item.TopIn = true;
                            item.TopData.BottomIn = true;
                            item.TopData.Square = true;
                            CheckRoute(item.TopData, route);
                        }
                        break;

                    case Direction.Left:
                        if (item.LeftData != null)
                        {
                            item.LeftIn = true;
                            item.LeftData.RightIn = true;
                            item.LeftData.Square = true;
                            CheckRoute(item.LeftData, route);
                        }
                        break;

                    case Direction.Right:
                        if (item.RightData != null)
                        {
                            item.RightIn = true;
                            item.RightData.LeftIn = true;
                            item.RightData.Square = true;
                            CheckRoute(item.RightData, route);
                        }
                        break;

                    case Direction.Bottom:
                        Log.Error("Bottom state is unavailable. Check code");
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Returns the first non-None entry of route and overwrites it with None in place, so
        /// repeated calls hand out the steps in order; None means the route is used up. The params
        /// array is the caller's own array, which is what lets nested CheckRoute calls share
        /// progress.
        /// </summary>
        private static Direction PopFirstRoutePart(params Direction[] route)
        {
            for (var i = 0; i < route.Length; i++)
            {
                if (route[i] == Direction.None) continue;
                var direction = route[i];
                route[i] = Direction.None;
                return direction;
            }

            return Direction.None;
        }

        /// <summary>
        /// Order matters: the cells must exist and be linked before CreateRoutes can search them,
        /// and both read TechTreeRows after the base initialisation.
        /// </summary>
        protected override void InitializeTree(UserReadContext user)
        {
            base.InitializeTree(user);

            CreateRoutesTree();

            CreateRoutes();

            foreach (var row in TechTreeRows)
            {
                // The cast in this loop throws if a row holds another element type;
                // GetNewThreeRowContext supplies rows built from NordsTechTreeElementContext.
                foreach (NordsTechTreeElementContext item in row)
                {
                    // Any element refresh marks the whole tree dirty, since one technology
                    // changing its lock state can change the lit routes around it.
                    item.OnRefresh += context => MarkAsDirty();
                }
            }
        }

        /// <summary>
        /// Builds rows from the Nords row type so every element is a NordsTechTreeElementContext,
        /// which the cast in InitializeTree and the Data field rely on.
        /// </summary>
        protected override TechTreeRowContext GetNewThreeRowContext()
        {
            return new Nords.Forms.ScientificCenter.NordsTechTreeRowContext();
        }

        /// <summary>
        /// True only for a non-null technology priced with a positive number of black crystals that
        /// also passes CheckIfIsAvailable; a missing SaleableInfo or Price gives false.
        /// </summary>
        protected override bool CheckIfIsAvailableBlackCrystalsTechnology(Model.Base.Gameplay.Common.SceneObjects.SceneObject technology)
        {
            return technology != null
                   && technology.SaleableInfo != null
                   && technology.SaleableInfo.Price != null
                   && technology.SaleableInfo.Price.BlackCrystals > 0
                   && CheckIfIsAvailable(technology);
        }



        /// <summary>
        /// Copies each row into a list of cells and links neighbours. A horizontal link within a
        /// row is made only where the cell itself has the matching In part. A top link to the same
        /// column of the previous row follows the same rule. So a link means the layout draws a
        /// connector on that side.
        /// </summary>
        private void CreateRoutesTree()
        {
            foreach (var row in TechTreeRows)
            {
                List<RoutesTreeItem> routesRow = new List<RoutesTreeItem>();
                foreach (var item in row)
                {
                    AddRouteItem(item, routesRow);
                }

                Routes.Add(routesRow);

                // Indices 0 to 2 match the three-element rows produced by NordsTechTreeRowContext;
                // a shorter row would throw here.
                var routeItem1 = routesRow[0];
                var routeItem2 = routesRow[1];
                var routeItem3 = routesRow[2];


                if (routeItem1.RightIn)
                    routeItem1.RightData = routeItem2;

                if (routeItem2.LeftIn)
                    routeItem2.LeftData = routeItem1;

                if (routeItem2.RightIn)
                    routeItem2.RightData = routeItem3;

                if (routeItem3.LeftIn)
                    routeItem3.LeftData = routeItem2;

            
                if (Routes.Count > 1)
                {
                    // The current row was just appended, so the row above sits at Count - 2; the
                    // first row gets no top links.
                    var lastRoute = Routes[Routes.Count - 2];

                    

                    if (routeItem1.TopIn)
                        routeItem1.TopData = lastRoute[0];

                    if (routeItem2.TopIn)
                        routeItem2.TopData = lastRoute[1];

                    if (routeItem3.TopIn)
                        routeItem3.TopData = lastRoute[2];
                   

                }
            
            }

            
        }

        /// <summary>
        /// Adds one cell per element. Each In and Out flag is true only when the element's
        /// DataElement has that part, and all are false without a DataElement. Data is null when
        /// the element is not the Nords type.
        /// </summary>
        private static void AddRouteItem(ThreeElementContext ctx, ICollection<RoutesTreeItem> routesRow)
        {
            ctx.RefreshRoutes();
            routesRow.Add(new RoutesTreeItem()
            {
                LeftIn = ctx.DataElement != null && ctx.DataElement.Elements.IsExists(Part.LeftIn),
                LeftOut = ctx.DataElement != null && ctx.DataElement.Elements.IsExists(Part.LeftOut),
                RightIn = ctx.DataElement != null && ctx.DataElement.Elements.IsExists(Part.RightIn),
                RightOut = ctx.DataElement != null && ctx.DataElement.Elements.IsExists(Part.RightOut),
                TopIn = ctx.DataElement != null && ctx.DataElement.Elements.IsExists(Part.TopIn),
                TopOut = ctx.DataElement != null && ctx.DataElement.Elements.IsExists(Part.TopOut),
                BottomIn = ctx.DataElement != null && ctx.DataElement.Elements.IsExists(Part.BottomIn),
                BottomOut = ctx.DataElement != null && ctx.DataElement.Elements.IsExists(Part.BottomOut),
                Data = ctx as NordsTechTreeElementContext,
            });
        }

        /// <summary>
        /// Precomputes routes only from cells that hold a technology; connector cells, whose
        /// element has no Type, are passed through, not started from.
        /// </summary>
        protected void CreateRoutes()
        {
            foreach (var row in Routes)
            {
                foreach (var item in row.Where(item => item.Data != null && item.Data.Type != null))
                {
                    CreateRoutesForItem(item);
                }
            }
        }

        /// <summary>
        /// Starts a search in each direction for which the cell has both an Out part and a link,
        /// giving each start its own fresh list.
        /// </summary>
        private static void CreateRoutesForItem(RoutesTreeItem routeItem)
        {
            if (routeItem.TopData != null && routeItem.TopOut)
            {
                var top = new List<Direction> { Direction.Top };
                CreateRoute(routeItem, routeItem.TopData, top);
            }

            if (routeItem.RightData != null && routeItem.RightOut)
            {
                var right = new List<Direction> { Direction.Right };
                CreateRoute(routeItem, routeItem.RightData, right);
            }

            if (routeItem.LeftData != null && routeItem.LeftOut)
            {
                var left = new List<Direction> { Direction.Left };
                CreateRoute(routeItem, routeItem.LeftData, left);
            }
        }

        /// <summary>
        /// Depth-first search from source. A cell with a technology ends the route and stores it on
        /// source. A cell with an element but no Type is a connector to pass through. A missing
        /// cell, an empty cell or a return to source ends the branch with no route.
        /// </summary>
        private static void CreateRoute(RoutesTreeItem source, RoutesTreeItem nextRouteItem, List<Direction> route)
        {
            if (nextRouteItem == null || nextRouteItem.Data == null || nextRouteItem == source) return;

            if (nextRouteItem.Data.Type != null)
            {
                source.Routes.Add(route);
                return;
            }

            // A branch never turns back the way it came: after a Right step it cannot go Left and
            // the reverse, which keeps a horizontal run from bouncing between two connectors.
            if (nextRouteItem.LeftData != null && !route.Contains(Direction.Right))
            {
                // The list is shared only when left is the sole way on. If another branch can also
                // continue, left gets a copy so the branches do not write into each other's path.
                var left = ((nextRouteItem.TopData == null && nextRouteItem.RightData == null) ? route : route.Select(direction => direction).ToList());
                left.Add(Direction.Left);

                CreateRoute(source, nextRouteItem.LeftData, left);
            }

            if (nextRouteItem.RightData != null && !route.Contains(Direction.Left))
            {
                var right = ((nextRouteItem.TopData == null && nextRouteItem.LeftData == null) ? route : route.Select(direction => direction).ToList());
                right.Add(Direction.Right);

                CreateRoute(source, nextRouteItem.RightData, right);
            }

            // Top is tried last and always extends the current list, because any other branch
            // taken from this cell has already copied it. Example: a source with RightOut links to
            // connector B whose TopData holds a technology. The path [Right] skips B's left
            // branch, becomes [Right, Top] and is stored.
            if (nextRouteItem.TopData != null)
            {
                route.Add(Direction.Top);
               
                CreateRoute(source, nextRouteItem.TopData, route);
            }
        }

        /// <summary>
        /// These are the steps a stored route can take. None marks a consumed step in CheckRoute,
        /// and CreateRoute never produces Bottom.
        /// </summary>
        protected enum Direction
        {
            None,
            Top,
            Left,
            Right,
            Bottom
        }

        /// <summary>
        /// Working cell for one tree position. The In/Out flags first hold the element's layout
        /// parts, and RefreshRoutes later reuses the In flags as lit-edge flags. Square marks that
        /// a route touches the cell.
        /// </summary>
        protected class RoutesTreeItem
        {
            public bool LeftIn, LeftOut;
            public bool RightIn, RightOut;
            public bool TopIn, TopOut;
            public bool BottomIn, BottomOut;
            public bool Square;

            public RoutesTreeItem LeftData;
            public RoutesTreeItem TopData;
            public RoutesTreeItem RightData;

            public NordsTechTreeElementContext Data;

            /// <summary>
            /// Holds the routes found by CreateRoute, each a list of directions from this cell to a
            /// neighbouring technology; filled once and replayed on every refresh.
            /// </summary>
            public List<List<Direction>> Routes = new List<List<Direction>>();
        }
    }

    /// <summary>
    /// Tree element carrying per-edge highlight flags, construction progress and lock state;
    /// OnRefresh lets the owning tree react to each of its refreshes.
    /// </summary>
    public class NordsTechTreeElementContext : TechTreeElementContext
    {
        public readonly BoolProperty TopIsActive = new BoolProperty();

        public readonly BoolProperty BottomIsActive = new BoolProperty();

        public readonly BoolProperty LeftIsActive = new BoolProperty();

        public readonly BoolProperty RightIsActive = new BoolProperty();

        public readonly BoolProperty SquareIsActive = new BoolProperty();

        public readonly FloatProperty ProgressStartValue = new FloatProperty();
        public readonly FloatProperty ProgressLeftTime = new FloatProperty();
        public readonly BoolProperty IsLocked = new BoolProperty();

        public NordsTechTreeElementContext(TechTreeRowContext.Position position)
            : base(position) {}

        public event Action<NordsTechTreeElementContext> OnRefresh;

        protected override void Refresh(UserReadContext user)
        {
            base.Refresh(user);

            var so = SoRef.Get(user);

            // Returns early, leaving progress and lock values unchanged, when the scene object
            // cannot be resolved.
            if (so == null) return;

            if (so.ConstructionInfo.LeftTime != null && so.ConstructionInfo.Progress != null)
            {
                // Progress arrives as a percentage and is stored as a fraction, so 45 becomes
                // 0.45, along with the remaining time in seconds.
                ProgressStartValue.Set(so.ConstructionInfo.Progress.Value / 100f);
                ProgressLeftTime.Set((float)so.ConstructionInfo.LeftTime.Value.TotalSeconds);
            }
            else
            {
                // Without a running construction, progress is zero and the remaining time is
                // infinite.
                ProgressStartValue.Set(0);
                ProgressLeftTime.Set(float.PositiveInfinity);
            }

            if (OnRefresh != null)
                OnRefresh(this);

            // An element counts as locked only when it is neither developed nor available.
            IsLocked.Set(!IsDeveloped && !IsAvailable);
        }
        public override void SetValues(UserReadContext user)
        {
            var so = SoRef.Get(user);

            if (so == null) return;

            SetLevelParams(so);

            var localizer = Model.Base.Common.Localization.Localizer.Instance;

            // Shows the level out of the maximum while below it, and the finished-technology text
            // once the level equals the maximum.
            Level.Set(so.Level != so.MaxLevel ? localizer.Localize("forms-techInfo-level", so.Level, so.MaxLevel) : localizer.Localize("forms-scientificCenter-finishedTechnology"));
            IsBlackCrystalElement.Set(so.SaleableInfo != null &&
                                      so.SaleableInfo.Price != null &&
                                      so.SaleableInfo.Price.BlackCrystals > 0);
        }
    }
}
