/*
 * A callback type that receives the GameObject that was initialized.
 */
using UnityEngine;


namespace Assets.Views.Base.Common.Managing
{
    public delegate void OnInitGameObjectDelegate(GameObject target);
}
