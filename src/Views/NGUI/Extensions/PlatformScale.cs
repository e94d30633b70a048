/*
 * A scale choice: Auto (0), Sd or Hd.
 */
using UnityEngine;

namespace Assets.Views.NGUI.Extensions
{
    public enum PlatformScale { 
        Auto = 0,
        Sd, 
        Hd
    }
}
