/*
 * Read-only queries over the drawings in the user's DrawingArchive, together with the add and
 * remove events that subclasses raise. The archive is taken from the user's game data once, at
 * construction. Every lookup scans the list by TypeId and uses the first match.
 */
namespace Assets.Model.Base.Gameplay.Technologies
{
    using System.Linq;

    using Assets.Model.Base.Common.Events;
    using Assets.Model.Base.Gameplay.Common.SceneObjects;
    using Assets.Model.Base.Gameplay.Users;

    public abstract class DrawingWrapperReadOnly
    {
        protected readonly DrawingArchive Data;

        #region Events

        public readonly UserEvent<SceneObject> OnAdded = new UserEvent<SceneObject>("Drawings.OnAdded");

        public readonly UserEvent<SceneObject> OnRemoved = new UserEvent<SceneObject>("Drawings.OnRemoved");

        #endregion

        protected DrawingWrapperReadOnly(User user)
        {
            // Data is fixed here. Replacing the user's archive later is not seen by this wrapper.
            this.Data = user.GameData.DrawingArchive.MustBeUpdatable();
        }

        /// <summary>
        /// The user's drawings.
        /// </summary>
        public System.Collections.Generic.IEnumerable<SceneObject> Collection
        {
            get { return this.Data.Drawings; }
        }

        /// <summary>
        /// The drawing last chosen to be boosted with proto crystals.
        /// </summary>
        public SceneObject BoostedDrawing { get; set; }

        #region Methods

        public bool HasDrawingPart(DrawingPart part)
        {
            var drawing = this.GetDrawing(part.TypeId);
            // False both when no drawing of that type exists and when that part's count is zero.
            return drawing != null && drawing.DrawingInfo.DrawingParts[part.Part] > 0;
        }

        public SceneObject GetDrawing(int typeId)
        {
            return this.Data.Drawings.FirstOrDefault(so => so.TypeId == typeId);
        }

        public bool HasCompleteDrawing(int typeId)
        {
            // A drawing counts as complete only when its Level is exactly 1.
            return this.Data.Drawings.Any(drawing => drawing.TypeId == typeId && drawing.Level == 1);
        }

        public SceneObject GetDrawingForTechnology(int typeId)
        {
            // A technology's drawing has the technology's type id plus 100. For example,
            // technology 5 maps to drawing 105.
            return this.Data.Drawings.FirstOrDefault(so => so.TypeId == typeId + 100);
        }

        public bool HasDrawingForTechnology(int typeId)
        {
            return GetDrawingForTechnology(typeId) != null;
        }

        #endregion
    }
}
