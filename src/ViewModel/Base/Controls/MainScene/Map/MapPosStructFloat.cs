/*
 * Holds a map position with float coordinates, built from two floats, a MapPos or a MapPosStruct,
 * and gives per-axis addition, subtraction, scaling, division and near-equality.
 */
using Assets.Model.Base.Gameplay.Map;

namespace Assets.ViewModel.Base.Controls.MainScene.Map
{
    public struct MapPosStructFloat
    {
        public float X, Y; 
    
        public MapPosStructFloat(float x, float y)
        {
            X = x;
            Y = y;
        }

        public MapPosStructFloat(MapPos pos)
        {
            // The cast to object skips any == operator defined on MapPos, so this is a plain null
            // check; a null MapPos yields the origin (0, 0).
            if ((object)pos == null)
            {
                X = 0;
                Y = 0;
            }
            else
            {
                X = pos.X;
                Y = pos.Y;
            }
        }
        public MapPosStructFloat(MapPosStruct pos)
        {
            X = pos.X;
            Y = pos.Y;
        }

        public bool Equals(MapPosStructFloat other)
        {
            // A difference under 0.000001 on both axes counts as equal, so (1, 2) equals
            // (1.0000005, 2). Only this overload applies the tolerance, since object.Equals and
            // GetHashCode are not overridden here.
            return System.Math.Abs(X - other.X) < 0.000001
                && System.Math.Abs(Y - other.Y) < 0.000001;
        }

        public override string ToString()
        {
            return string.Format("X: {0}, Y: {1}", X, Y);
        }

        public static MapPosStructFloat operator -(MapPosStructFloat first, MapPosStructFloat second)
        {
            return new MapPosStructFloat(first.X - second.X, first.Y - second.Y);
        }

        public static MapPosStructFloat operator +(MapPosStructFloat first, MapPosStructFloat second)
        {
            return new MapPosStructFloat(first.X + second.X, first.Y + second.Y);
        }

        public static MapPosStructFloat operator *(MapPosStructFloat first, float val)
        {
            // Each product keeps its fractional part, so X 2.5 times 3 gives 7.5 and
            // -2.5 times 3 gives -7.5.
            return new MapPosStructFloat(first.X * val, first.Y * val);
        }
        public static MapPosStructFloat operator /(MapPosStructFloat first, float val)
        {
            // Float division by zero throws no exception, so (1, 0) / 0 gives (Infinity, NaN).
            return new MapPosStructFloat(first.X / val, first.Y / val);
        }
    }
}
