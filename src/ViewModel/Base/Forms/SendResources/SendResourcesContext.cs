/*
 * Drives the form for sending one kind of resource to another player by caravan. Refresh reads the
 * caravan capacity and the stock of the chosen resource to set the quantity range. The slider and
 * the text input then feed each other through change handlers, and every slider change rebuilds
 * the trading payload and the delivery-time estimate. Changing the resource resets the input to
 * zero and marks the context dirty so the range is recomputed. OnSendResources sends the last
 * built payload to the state's target user, and CheckAndOpenSendResources first checks the trade
 * technology.
 */
using System;
using System.Linq;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Forms.CommandCenter;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.Model.Base.Common.Localization;
using Assets.ViewModel.Base.Common.Misc;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Gameplay.Units.Payloads;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.TechInfo;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Network.GameServer;


namespace Assets.ViewModel.Base.Forms.SendResources
{
	internal class SendResourcesContext : FormContext<SendResourcesContext.State> 
	{
		public readonly StringProperty CaravansCapacity = new StringProperty();
		public readonly IntProperty ResourceType = new IntProperty(0);
		public readonly StringProperty DeliveryTime = new StringProperty();

		public readonly IntProperty MaxQuantity = new IntProperty();
		public readonly IntProperty MinQuantity = new IntProperty();
		public readonly IntProperty InputSelectorValue = new IntProperty();
		public readonly DoubleProperty SliderSelectorValue = new DoubleProperty();
		public readonly BoolProperty CanSend = new BoolProperty();

		/// <summary>
		/// Built by SliderValueChanged and sent unchanged by OnSendResources, so it always matches
		/// the last slider value.
		/// </summary>
		private TradingPayload _payload;
		/// <summary>
		/// Set when the send command starts and cleared only on error, so a second tap while the
		/// command is pending, or after success, returns early.
		/// </summary>
		private bool _sent;

		/// <summary>
		/// Cached in Refresh. SetCurrentResourceData reads it, so RefreshOnNormalized works with
		/// the capacity from the previous Refresh.
		/// </summary>
		protected long Capacity;

		protected override void Initialize(UserReadContext user)
		{
			TitleText.Set(Localizer.Instance.Localize("forms-sendResources-title"));

			// The two handlers write into each other's property, so a value entered in either
			// control ends up in both.
			InputSelectorValue.OnChange += InputValueChanged;
			SliderSelectorValue.OnChange += SliderValueChanged;

			ResourceType.OnChange += OnResourceChanged;

		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.EnableOnNormalized(user);
			Subscriber.Enable(user.Technologies.OnChanged);
		}

		protected override void RefreshOnNormalized(UserReadContext user)
		{
			SetCurrentResourceData(user);
		}

		protected override void Refresh(UserReadContext user)
		{
			if (CurrentState == null)
			{
				// The form needs a target user, so opening it without a State fails at once.
				throw new NullReferenceException("SendResources state is empty");
			}
			Capacity = (long)user.Units.CaravanCapacity;
			CaravansCapacity.Set(String.Format("{0} {1}", Capacity, Localizer.Instance.Localize("forms-sendResources-count")));

			SetCurrentResourceData(user);
			ResourceType.Set(ResourceType);

			// Moves the slider to the maximum. If it already equals the maximum, the handler is
			// run directly so the payload and delivery time are still rebuilt.
			if (Math.Abs(SliderSelectorValue.Value - MaxQuantity) > 0)
			{
				SliderSelectorValue.Set(MaxQuantity);
			}
			else
			{
				SliderValueChanged();
			}
		}

		protected void SetCurrentResourceData(UserReadContext user)
		{
			double resourceValue;

			var resType = (ResourceTypeId)ResourceType.Value;
			switch (resType)
			{
				case ResourceTypeId.Money:
					resourceValue = user.Resources.Raw.Money;
					break;
				case ResourceTypeId.Uranium:
					resourceValue = user.Resources.Raw.Uranium;
					break;
				case ResourceTypeId.Titanite:
					resourceValue = user.Resources.Raw.Titanite;
					break;
				// Any other resource id has no stock to read and throws.
				default: throw new ArgumentOutOfRangeException();
			}

			// Caps the quantity at the smaller of caravan capacity and stock. For example, a
			// capacity of 500 with 320 uranium gives a max of 320; a fractional stock is truncated
			// by the cast.
			MaxQuantity.Set(Capacity < resourceValue ? (int) Capacity : (int) resourceValue);

			// The minimum is 1 when anything can be sent; otherwise it is 0, so the range stays
			// min <= max.
			MinQuantity.Set(MaxQuantity <= 0 ? 0 : 1);
		}

		public void OnSendResources()
		{
			if (_sent)
			{
				return;
			}

			// The input mirrors the rounded slider value; a zero quantity shows the empty-caravan
			// alert instead of sending.
			if (InputSelectorValue > 0)
			{
				long currentUserId;
				using (var user = AppModel.ReadUserOrUseCurrent())
				{
					currentUserId = user.Id;
				}

				var cmd = new UnitSendCmd(currentUserId, CurrentState.TargetUserId, _payload, null)
					{
					};

				// On success the form is dirtied, the command center opens on the moving-units
				// tab, and a trading notification is recorded for the user.
				cmd.IfStarting(m => { _sent = true; })
					.IfOk(m =>
						{
							MarkAsDirty();

							var state = new CommandCenterContext.State
								{
									TabToOpen = CommandCenterContext.Tab.MovingUnits
								};
							AppViewModel.Forms.Open(FormType.CommandCenter, state);

							using (var user = AppModel.EditUserOrUseCurrent())
							{
								user.Notifications.TradingUnitSent();
							}
						})
					.IfError(m => { _sent = false; })
					.Execute();
			}
			else
			{
				AppViewModel.Alerts.Open(PopupType.AlertPopup,
									 new AlertPopupContext.State
									 {
										Buttons = DialogResult.Ok,
									 	IsCancellable = true,
										Message = Localizer.Instance.Localize("forms-sendResourcesForm-emptyCaravan")
									 });
			}
		}

		public void SelectMoney()
		{
			ResourceType.Set((int) ResourceTypeId.Money);
			MarkAsDirty();
		}
		public void SelectUranium()
		{
			ResourceType.Set((int) ResourceTypeId.Uranium);
			MarkAsDirty();
		}
		public void SelectTitanite()
		{
			ResourceType.Set((int) ResourceTypeId.Titanite);
			MarkAsDirty();
		}
		public void IncreaseSelectedQuantity()
		{
			// Rounds the slider so stepping works in whole units, and stops at MaxQuantity.
			var resValue = (int)Math.Round(SliderSelectorValue.Value);
			if (resValue >= MaxQuantity.Value)
			{
				return;
			}

			SliderSelectorValue.Set(++resValue);
		}
		public void DecreaseSelectedQuantity()
		{
			var resValue = (int)Math.Round(SliderSelectorValue.Value);
			// Stepping down is blocked at the minimum and whenever at most one unit can be sent.
			if ((resValue <= MinQuantity.Value) || (MaxQuantity.Value == 0) || (MaxQuantity.Value == 1))
			{
				return;
			}

			SliderSelectorValue.Set(--resValue);
		}

		private void InputValueChanged()
		{
			SliderSelectorValue.Set(InputSelectorValue.Value);
		}
		private void SliderValueChanged()
		{
			// The rounded value goes only to the selected resource. For example, Titanite with a
			// slider at 41.6 gives Titanite = 42 and 0 for the others, carried by one caravan at
			// the user's caravan speed.
			int resValue = (int)Math.Round(SliderSelectorValue.Value);

			InputSelectorValue.Set(resValue);

			var resources = new Resources
				{
					Money = ResourceType == (int) ResourceTypeId.Money ? InputSelectorValue.Value : 0,
					Uranium = ResourceType == (int) ResourceTypeId.Uranium ? InputSelectorValue.Value : 0,
					Titanite = ResourceType == (int) ResourceTypeId.Titanite ? InputSelectorValue.Value : 0,
				};

			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				_payload = new TradingPayload
					{
						CaravanSpeed = user.Units.CaravanSpeed, 
						NumberOfCaravans = 1, 
						Resources = resources,
					};

				MapPos currentPos = user.MapPos;
				AllianceMember member = user.Alliance.Membership.Members
					.FirstOrDefault(m => m.UserId == CurrentState.TargetUserId);

				// Delivery time is computed only when the target is a member of the user's
				// alliance; otherwise DeliveryTime keeps its previous text.
				if (member == null)
				{
					return;
				}

				MapPos targetPos = member.MapPos;

				DeliveryTime.Set(FormatHelper.GetDateTimeString(user.Units.GetTimeSpan(_payload, currentPos, targetPos, true, false),
				                 DateFormatModes.Full));
			}
		}

		private void OnResourceChanged()
		{
			MarkAsDirty();
			// Setting the input to 0 also moves the slider to 0 through InputValueChanged.
			InputSelectorValue.Set(0);
		}

		/// <summary>
		/// Opens the form for the given user only when the trade gate technology is active.
		/// Otherwise it asks whether to open that technology's info form.
		/// </summary>
		public static void CheckAndOpenSendResources(long id)
		{
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				if (user.Technologies.HasActiveTechnology((int)Assets.Model.Base.Gameplay.Common.SceneObjectTypes.TechnologyTypeId.TradeGate))
				{
					var state = new State
						{
							TargetUserId = id
						};
					AppViewModel.Forms.Open(FormType.SendResourcesForm, state);
				}
				else
				{
					AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-sendResources-notDevelopedTechnology"),
						DialogResult.Yes | DialogResult.No, true, result =>
						{
							if (result == DialogResult.Yes)
							{
								var state = new TechInfoContext.State((int)Assets.Model.Base.Gameplay.Common.SceneObjectTypes.TechnologyTypeId.TradeGate);
								AppViewModel.Forms.Open(FormType.TechInfoForm, state);
							}
						});
				}
			}
		}

		public class State
		{
			public long TargetUserId;
		}
	}
}
