/*
 * Exposes an alliance emblem's logo, background, mask, type and colour as bindable properties, and
 * opens the matching alliance screen when the emblem is clicked. Set stores the emblem data and
 * copies its values into the properties. The string overload first parses an emblem string through
 * AllianceEmblemData. OnOpenAllianceInfo reads the stored data and Clear drops it, so a click only
 * acts between a Set and a Clear.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.AllianceDescription;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;

namespace Assets.ViewModel.Base.Forms.Embassy.Emblem
{
	public class AllianceEmblemContext : SimpleContext
	{
		AllianceEmblemData _emblemData;
		public readonly IntProperty LogoId;
		public readonly IntProperty BackgroundId;
		public readonly IntProperty BackgroundMaskId;
		public readonly IntProperty AllianceEmblemTypeId;
		public readonly IntProperty ColorIndex;

		public AllianceEmblemContext()
		{
			
			this.LogoId = new IntProperty();
			this.BackgroundId = new IntProperty();
			this.BackgroundMaskId = new IntProperty();
			this.AllianceEmblemTypeId = new IntProperty();
			this.ColorIndex = new IntProperty();
		}

		public AllianceEmblemContext Set(AllianceEmblemData data, string allianceName)
		{
			this._emblemData = data;
			this.LogoId.Set(data.LogoId);
			this.BackgroundId.Set(data.BackgroundId);
			BackgroundMaskId.Set(data.BackgroundId);
			this.ColorIndex.Set(data.ColorId);
			this.AllianceEmblemTypeId.Set(allianceName.Equals("Braredex") ? 1 : 0);
            return this;
		}

        public AllianceEmblemContext Set(string logo, long allianceId, string allianceName)
	    {
            // The emblem string is parsed by the AllianceEmblemString setter, which throws
            // ArgumentException for a null or empty logo.
            return Set(new AllianceEmblemData().Set(logo, allianceId), allianceName);
	    }

		
		public event Action AllianceInfoOpening;

		/// <summary>
		/// Does nothing without data or when the alliance id is 0. It raises AllianceInfoOpening
		/// before navigating. For the user's own alliance it opens the alliance-info tab of the
		/// embassy form, and for any other alliance the description form. It then closes all
		/// popups.
		/// </summary>
		public void OnOpenAllianceInfo()
		{					
			if(_emblemData == null)
                return;
			if (_emblemData.AllianceId == 0)
				return;

			var isSameAlliance = false;
			using (var user = AppModel.ReadUser())
			{
				if(user.Alliance.HasAlliance)
					isSameAlliance = _emblemData.AllianceId == user.Alliance.Id;
			}

            if (AllianceInfoOpening != null) AllianceInfoOpening();
            if (isSameAlliance)
                AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State() { TabToOpen = EmbassyContext.Tab.AllianceInfo });
            else
                AppViewModel.Forms.Open(FormType.AllianceDescriptionForm, new AllianceDescriptionContex.State() { AllianceId = _emblemData.AllianceId });

		    AppViewModel.CloseAllPopups();
		}

		public void Clear()
		{
			this.ColorIndex.Set(0);
			this._emblemData = null;
		}
	}

}
