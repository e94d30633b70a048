/*
 * Converts each bound numeric value to an int and applies it as a preset on a StateController,
 * taking the one on this object when none is assigned.
 */
using Assets.Views.Base.Common.Binding.Geometry;
using System;
using UnityEngine;

namespace Assets.Views.Base.Common.Buttons
{
  [AddComponentMenu("Braredex/NordsMultiHsvBinding")]
  public class NordsMultiHsvBinding : NguiNumericBinding
  {
    public StateController Target;

    protected override void OnAwake()
    {
      base.OnAwake();
      if(!Target)
      {
        Target = this.GetComponent<StateController>();
      }
    }

    protected override void ApplyNewValue(double val)
    {
      // Convert.ToInt32 rounds to nearest with ties to even, so 2.5 gives preset 2 and 3.5 gives
      // 4.
      int preset = Convert.ToInt32(val);
      Target.SetPreset(preset);
    }
  }
}
