/*
 * Registers each component in a static table, keyed by its animation type, for as long as the
 * component exists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.NGUI.Controls
{
    public class UnitAnimationsGroups : MonoBehaviour
    {
        public enum AnimationTypeList
        {
            Recon = 0,
            Pikeman = 1,
            Cavalry = 2,
            Lich = 3,
            Dragon = 4,
            /// <summary>
            /// Implicitly 5.
            /// </summary>
            TradeCar
        }

        /// <summary>
        /// Holds one entry per type. A later Awake with the same Type replaces the earlier entry,
        /// and OnDestroy removes the entry for its type whichever component holds it.
        /// </summary>
        public static readonly Dictionary<int, UnitAnimationsGroups> Groups = new Dictionary<int, UnitAnimationsGroups>();

        public AnimationTypeList Type;
        public List<int> Ids = new List<int>(1);

        protected void Awake()
        {
            Groups[(int) Type] = this;
        }

        protected void OnDestroy()
        {
            Groups.Remove((int) Type);
        }
    }
}
