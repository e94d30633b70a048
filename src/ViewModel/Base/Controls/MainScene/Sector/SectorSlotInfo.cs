/*
 * Holds sector slot data. SectorSlotPos is a read-only position, built from a SlotInfo or from two
 * given values. SectorSlotInfo pairs a slot id and name with its kind, position and size.
 */
using Assets.Model.Base.Gameplay.Static.Data;

namespace Assets.ViewModel.Base.Controls.MainScene.Sector
{
    public struct SectorSlotPos
    {
        public readonly int X;
        public readonly int Y;

        public SectorSlotPos(SlotInfo info)
        {
            X = info.X;
            Y = info.Y;
        }

        public SectorSlotPos(int x, int y)
        {
            X = x;
            Y = y;
        }

        public override string ToString()
        {
            // Example: X = 3 and Y = 5 give "[X = 3, Y = 5]".
            return string.Format("[X = {0}, Y = {1}]", X, Y);
        }
    }

    public class SectorSlotInfo
    {
        public int SlotId;
        public string Name;
        public SlotKinds SlotKind;
        public SectorSlotPos PositionOnSector;
        public SlotSize SlotSize;

        public enum SlotKinds
        {
            Default,
            Decor,
            Robots,
            Turrets,
            Uranium,
            Titanite,
            Credits,
        }
    }
}
