/*
 * Represents one selectable emblem part or colour swatch with bindable id, colour, selection and
 * disabled state. IfSelect subscribes a callback and returns the context for chaining; each call
 * adds another subscription. On click, Selected receives PartId once it is set to zero or more.
 * Otherwise it receives the colour index, since PartId starts at -1.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Embassy.Emblem
{
    public class AllianceEmblemPartContext : SimpleContext
    {
        public readonly IntProperty PartId = new IntProperty(-1);
        public readonly IntProperty ColorIndex = new IntProperty();
        public readonly BoolProperty IsSelected = new BoolProperty();
		public readonly BoolProperty IsDisabled = new BoolProperty();

        public event Action<int> Selected;

        public AllianceEmblemPartContext Set(int partId, int colorIndex)
        {
            PartId.Set(partId);
            ColorIndex.Set(colorIndex);
            return this;
        }

        public AllianceEmblemPartContext IfSelect(Action<int> callback)
        {
            Selected += callback;
            return this;
        }

        public void OnClickSelect()
        {
            if (Selected != null)
            {
                if (PartId.Value > -1)
                    Selected(PartId.Value);
                else
                    Selected(ColorIndex.Value);
            }
        }
    }
}
