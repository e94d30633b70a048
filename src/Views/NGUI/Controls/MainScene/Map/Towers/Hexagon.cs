using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.MainScene.Map.Towers
{
    [Serializable]
    public class Hexagon
    {
        public Vector2 Center;
        public Vector2 Size;      // .X - CellWidth,  .Y - CellHeight
        public Color Color;

        public const int CornersAmount = 6;

        /// <summary>
        /// Ширина
        /// </summary>
        public float Width
        {
            // Distance across flat sides: sqrt(3) times the radius Size.x.
            get { return Mathf.Sqrt(3) / 2 * (Size.x * 2); }
        }

        /// <summary>
        /// Высота
        /// </summary>
        public float Height
        {
            // Row step for pointy-top hexes: three quarters of twice Size.y.
            get { return Size.y * 2 * 0.75f; }
        }


        //Заполнение геометрии
        public void FillGeometry(List<Vector3> verts, List<Color> cols, List<int> indices)
        {
            for (var i = 0; i < CornersAmount; ++i)//Для каждого угла
            {
                var cur = Corner(Center, Size, i);

                verts.Add(cur);//Добавляем расчетное значение местоположения вершины

                // Fires for corners 0 and 3, adding the two side triangles (2,1,0) and (5,4,3);
                // together with the two centre triangles below this fills all four triangles.
                if (i % 3 == 0)
                {
                    indices.Add(i + 2);
                    indices.Add(i + 1);
                    indices.Add(i);
                    //Заполнение индексов
                    //Этот способ позволяет заполнить полигон без середины
                }

                cols.Add(Color);//Добавляем цвет
            }
            //Т.к. на середину в шестиугольнике не указываем (она не нужна) => добавляем 12 индексов с указанием вершин без середины
            //Этот способ позволяет заполнить полигон без середины
            //Необходимо слева
            indices.Add(0);
            indices.Add(3);
            indices.Add(2);

            //Необходимо справа
            indices.Add(3);
            indices.Add(0);
            indices.Add(5);
        }

        public Vector2 Corner(int i)
        {
            return Corner(Center, Size, i%CornersAmount);
        }

        public static Vector2 Corner(Vector2 center, Vector2 size, int i)
        {
            // The 30-degree offset gives pointy-top hexes; Size.x and Size.y scale the corners
            // separately, so the hex can be stretched.
            var angleDeg = 60 * i + 30;
            var angleRad = Mathf.Deg2Rad * angleDeg;

            return new Vector2(
                center.x + size.x * Mathf.Cos(angleRad),
                center.y + size.y * Mathf.Sin(angleRad)
                );
        }
    }
}
