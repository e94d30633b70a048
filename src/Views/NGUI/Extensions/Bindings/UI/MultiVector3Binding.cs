/*
 * Abstract base that fixes the value type to Vector3 for the local position and scale bindings.
 */
using Assets.Views.Base.Common.Bindings.UI;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    public abstract class MultiVector3Binding : MultiValueBinding<Vector3>
    {
    }
}
