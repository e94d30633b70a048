/*
 * Backs the popup menu for a unit moving on the global map. Set copies the popup state into
 * Context, and EnableChildren enables it, while DisableChildren does nothing. Each handler reads
 * the unit from Context before closing the popup, then either opens the troops info form for a
 * non-caravan unit or hands show-target and show-enemy to the unit context.
 */
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base.Forms;
using Assets.ViewModel.Base.Forms.TroopsInfo;

namespace Assets.ViewModel.Base.Popups.GlobalMap
{
	public class GlobalMapUnitMenuContext : Common.Contextes.PopupContext<GlobalMapUnitContext>
	{
		/// <summary>
		/// Starts null and is filled by Set from CurrentState.
		/// </summary>
		public readonly VariableContext<GlobalMapUnitContext> Context = new VariableContext<GlobalMapUnitContext>(null);

		protected override bool NullableState { get { return false; } }

		protected override void Set()
		{
			Context.SetValue(CurrentState);
		}

		protected override void DisableChildren()
		{
		}

		protected override void EnableChildren()
		{
			Context.Enable();
		}
		public void OnShowTroops()
		{
			// Captured before ClosePopup so the unit is still at hand after the popup closes.
			var emitter = Context.Value;
			ClosePopup();

			// Caravans open no form; the popup just closes.
			if (emitter.CurrentStaticState.Value.UnitType != GlobalMapUnitContext.UnitType.Caravan)
			{
				// Shows moving troops of all kinds for this unit's owner, unit and target, with
				// the unit's current order and the dropdown filter turned off.
				AppViewModel.Forms.Open(FormType.TroopsInfo, new TroopsInfoContext.State
				                                                 {
					                                                 FilterSettings       = new TroopsFilterHelper.FilterSettings
					                                                                        {
						                                                                        OwnerId      = emitter.OwnerUserId,
						                                                                        UnitId   = emitter.UnitId,
						                                                                        TargetId     = emitter.TargetId,
						                                                                        MapObjTypeId = emitter.TargetTypeId,
					                                                                        },
													 Filter				  = new TroopsFilterHelper.Filter
					                                                       {
						                                                       CategoryFilter = TroopsFilterCategories.Moving,
						                                                       KindIdfilter   = TroopsKindId.All,
					                                                       },
					                                                 OrderId              = emitter.CurrentStaticState.Value.TroopsOrderId,
					                                                 TurnOnDropDownFilter = false,
				                                                 }
				);
			}
		}

		public void OnShowTarget()
		{
			var emitter = Context.Value;
			ClosePopup();
			emitter.OnShowTarget();
		}

		public void OnShowEnemy()
		{
			var emitter = Context.Value;
			ClosePopup();
			emitter.OnShowEnemy();
		}

		// Note: This need for case when we switch map mode and make closing by this path. In general case close performs in form.
		public override void ClosePopup()
		{
			Close(true);
		}
	}
}
