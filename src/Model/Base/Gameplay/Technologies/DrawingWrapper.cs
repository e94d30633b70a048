/*
 * Mutating operations on the user's drawings. Whole drawings can be added, and per-part counters
 * can be raised or lowered. The archive keeps at most one drawing per TypeId, and each part change
 * queues the drawing on OnAdded or OnRemoved.
 */
namespace Assets.Model.Base.Gameplay.Technologies
{
    using System.Collections.Generic;

    using Assets.Model.Base.Common.Errors;
    using Assets.Model.Base.Gameplay.Common.SceneObjects;
    using Assets.Model.Base.Gameplay.Users;

    public class DrawingWrapper : DrawingWrapperReadOnly
    {
        public DrawingWrapper(User user)
            : base(user)
        {
        }

        public void AddDrawing(SceneObject drawing)
        {
            // Keeps TypeId unique within the archive.
            if (this.GetDrawing(drawing.TypeId) != null)
                throw new ClientLogicException(ErrorCode.Drawing_AlreadyExists, "Drawing is already added");
            this.Data.Drawings.Add(drawing);
        }

        public void AddDrawingPart(DrawingPart part)
        {
            var drawing = this.GetDrawing(part.TypeId);
            if (drawing == null)
            {
                // The first part of an unknown type creates its drawing. AddDrawing queues no
                // event; the one below fires in both cases.
                drawing = SceneObjectFactory.MakeDrawing(part.TypeId);
                this.AddDrawing(drawing);
            }
            // Part indexes the counter array. Repeated parts accumulate, so a count can exceed 1.
            drawing.DrawingInfo.DrawingParts[part.Part]++;
            this.OnAdded.Enqueue(drawing);
        }

        public void AddDrawingParts(List<DrawingPart> parts)
        {
            // Parts are applied in order. If one throws, the earlier parts stay added.
            foreach (var part in parts)
                this.AddDrawingPart(part);
        }

        public void RemoveDrawingPart(DrawingPart part)
        {
            var drawing = this.GetDrawing(part.TypeId);
            if (drawing == null)
                throw new ClientLogicException(ErrorCode.Drawing_NotFound, "Drawing was not found");
            // Counters never go below zero. A drawing stays in the archive even when all its part
            // counts reach zero.
            if (drawing.DrawingInfo.DrawingParts[part.Part] <= 0)
                throw new ClientLogicException(ErrorCode.Drawing_PartNotFound, "Drawing part was not found");
            drawing.DrawingInfo.DrawingParts[part.Part]--;
            this.OnRemoved.Enqueue(drawing);
        }
    }
}
