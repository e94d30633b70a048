/*
 * Fixes the selected value type to Vector3 and leaves SetNewValue to subclasses.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.UI
{
    public abstract class MultiVector3Binding : MultiValueBinding<Vector3>
    {
    }
}
