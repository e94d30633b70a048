/*
 * Drives in-app purchases through the payments plugin: it loads store details for a product list,
 * starts purchases, sends returned purchases to the game server for validation, and then consumes
 * them one at a time. The constructor subscribes handlers to the plugin receiver's events. IsBusy
 * is set when a store load, purchase or consume is sent to the plugin, and the handlers clear it.
 * Validation results fill a consume queue that ConsumeNext drains, and each consume success from
 * the plugin triggers the next item. Store loading is marked silent, so its failure shows no
 * dialog, and it gets one retry before the shared failure handler runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Dependencies.Build;
using Assets.Dependencies.Logging;
using Assets.Dependencies.Payments;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Stats;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Network.GameServer.Dto;
using Assets.Model.Base.Network.GameServer.Utils;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Model.Base.Common.Settings;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.Model.Base.Common.Events;

namespace Assets.Model.Base.Gameplay.Payments
{
	public class PaymentsManager
	{
		/// <summary>
		/// Number of extra store-load attempts after a failure. OnLoadStoreFailedCallback
		/// post-decrements it, so with 1 the first failure retries (1 &gt; 0, then 0) and the
		/// second gives up (0 &gt; 0 is false, then -1). ResetLoadStoreAttemptsCount restores it.
		/// </summary>
		private const int MaxAttemptsCount = 1;
		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Purchases the server has answered for that still need consuming in the plugin.
		/// ProcessPayCmdResponse fills it, and each ConsumeNext call removes one item.
		/// </summary>
		private readonly Queue<Purchase> _consumeQueue = new Queue<Purchase>();

		private int _attemptToLoadStore = MaxAttemptsCount;
		
		public bool IsBusy { get; private set; }

		public List<IapProduct> Products;
		/// <summary>
		/// Unconsumed purchases reported by the store load. ProcessLost revalidates them, and
		/// ConsumeNext removes entries by product id.
		/// </summary>
		private List<Purchase> _purchases;
		/// <summary>
		/// While true, the next operation failure is logged but shows no dialog and leaves the
		/// waiting view as is. It is set for store loads and cleared by the store success callbacks
		/// or by the first failure.
		/// </summary>
		private bool _isSilent;
		public UserEvent OnProductsChange = new UserEvent("PaymentsManager.OnProductsChange");

		/// <summary>
		/// Initializes the plugin and, when it exposes a receiver, attaches a handler for each
		/// plugin outcome. With no receiver, no handlers are attached, so none of the private
		/// callbacks run.
		/// </summary>
		public PaymentsManager()
		{
			Log.Info("PaymentsManager: start initial process.");
			IsBusy = false;
			PaymentsPlugin.Init();
			if (PaymentsPlugin.Receiver == null)
			{
				return;
			}

			// Init, purchase and consume failures share one handler, while store-load failures
			// pass through the retry handler first.
			PaymentsPlugin.Receiver.OnInitFailedEvent += OnOperationFailedCallback;
			PaymentsPlugin.Receiver.OnStoreProductsLoadSuccessEvent += OnStoreProductsSuccessCallback;
			PaymentsPlugin.Receiver.OnStorePurchasesLoadSuccessEvent += OnStorePurchasesLoadSuccessCallback;
			PaymentsPlugin.Receiver.OnStoreLoadFailedEvent += OnLoadStoreFailedCallback;

			PaymentsPlugin.Receiver.OnPurchasesSuccessEvent += OnPurchasesSuccessEvent;
			PaymentsPlugin.Receiver.OnPurchaseFailedEvent += OnOperationFailedCallback;

			PaymentsPlugin.Receiver.OnConsumeSuccessEvent += OnConsumeSuccessEvent;
			PaymentsPlugin.Receiver.OnConsumeFailedEvent += OnOperationFailedCallback;
		}
		
		/// <summary>
		/// Hides cheap products from users who made many cheap deposits recently. Example: with
		/// Value 5, Count 3 and Period 7 days, a user on a listed device type with three deposits
		/// under 5 in the week before user.Normalization.Time sees only products with Amount 5 or
		/// more. Hidden products are always filtered out, and the result is null when Products was
		/// never set.
		/// </summary>
		public IEnumerable<IapProduct> GetVisibleProducts(UserReadContext user)
		{
			var showSmallProducts = true;
			var settings = AppModel.Settings.Features.ProductsVisible;
			// The limit applies only to device types listed in the settings; other devices always
			// see small products.
			if (settings.DeviceTypes.Contains((int)AppModel.Settings.Device.DeviceType))
			{
				var deadline = user.Normalization.Time.Subtract(settings.Period);
				var count = user.Stats.Deposits.Count(d => d.Time > deadline && d.Amount < settings.Value);
				if (count >= settings.Count)
				{
					showSmallProducts = false;
				}
			}

			return Products?.Where(p => !p.IsHidden && (p.Amount >= settings.Value || showSmallProducts));
		}

		public bool HasPayments => _purchases != null && _purchases.Count > 0;
		
		public bool CanMakePurchases()
		{
			return PaymentsPlugin.CanMakePurchases() && !IsBusy;
		}

		/// <summary>
		/// A null list is ignored and the previous Products are kept. Otherwise the given list is
		/// stored by reference and later trimmed by the store callback.
		/// </summary>
		public void LoadStore(List<IapProduct> products)
		{
			if (products == null) { return; }
			Log.InfoFormat("Load store: [InProductsCount={0}]", products.Count);
			Products = products;
			PerformStoreLoading();
		}

		public void ResetLoadStoreAttemptsCount()
		{
			_attemptToLoadStore = MaxAttemptsCount;
		}

		/// <summary>
		/// Sends purchases that the store still reports as owned back through server validation,
		/// for example after the user answers Yes in the already-owned dialog.
		/// </summary>
		public void ProcessLost()
		{
			if (_purchases == null || _purchases.Count == 0)
			{
				return;
			}
			Log.InfoFormat("Process unconsumed purchase's [Count={0}]", _purchases.Count);
			ValidateOnServer(_purchases);
		}

		/// <summary>
		/// Builds a developer payload from user, social, app, game, cluster and bundle identifiers
		/// plus a fresh Guid, which makes each attempt's payload distinct. It then logs checkout
		/// with tracking, blocks the UI and hands the purchase to the plugin.
		/// </summary>
		public void PurchaseItem(IapProduct product)
		{
			if (product == null)
			{
				throw new NullReferenceException("IapProduct must be not null");
			}
			var socialId = AppModel.Settings.GameServer.Credentials.UserSocialId;
			var payload =
				$"{AppModel.UserId}_{socialId}_{BuildSettings.ApplicationId}_{AppModel.Settings.GameServer.GameId}_{AppModel.Settings.GameServer.ClusterGroup}_{Guid.NewGuid()}_{AppModel.Settings.AppBundleName}";
			Log.InfoFormat("Purchase item [ProductId={0}] [Payload={1}]", product.ProductId, payload);
			AppModel.Social.Facebook.TrackingManager.LogInitiateCheckout(socialId, product.ProductId, product.GoldMoney + product.GoldMoneyBonus);
			PerformPurchase(product, payload);
		}

		/// <summary>
		/// Picks the first discount that matches the current device's store, and returns null for
		/// device types it does not know.
		/// </summary>
		public QuestDepositDiscount GetDiscountPackByOs(List<QuestDepositDiscount> discounts)
		{
			if (discounts == null||discounts.Count == 0) { return null; }

			// In the editor, which reports no mobile OS (DeviceOSId.None, see
			// AppModel.CreateDeviceData), either store's discount is accepted.
			if (AppModel.Settings.Device.DeviceType == DeviceOSId.None)
			{
				return discounts.FirstOrDefault(d => d != null && (d.Type == DepositType.AppStoreDollars || d.Type == DepositType.GooglePlayDollars));
			}
			if (AppModel.Settings.Device.DeviceType == DeviceOSId.Android)
			{
				return discounts.FirstOrDefault(d => d != null && d.Type == DepositType.GooglePlayDollars);
			}
			if (AppModel.Settings.Device.DeviceType == DeviceOSId.iOs)
			{
				return discounts.FirstOrDefault(d => d != null && d.Type == DepositType.AppStoreDollars);
			}
			return null;
		}

		/// <summary>
		/// Copies the store title and price onto each known product and removes products the store
		/// did not return. The loop walks backwards so that RemoveAt does not shift entries it has
		/// not visited yet. A null store list leaves Products unchanged but still raises
		/// OnProductsChange.
		/// </summary>
		private void OnStoreProductsSuccessCallback(List<Product> products)
		{
			Log.InfoFormat("Store products loading success: [Products={0}]", products == null ? 0 : products.Count);
			IsBusy = false;
			_isSilent = false;
			if (products != null)
			{
				for (int i = Products.Count - 1; i >= 0; i--)
				{
					var iap = Products[i];
					var details = products.Find(product => product.Sku == iap.ProductId);
					if (details != null)
					{
						iap.ReferenceName = details.Title;
						iap.Price = details.Price;
					}
					else
					{
						Products.RemoveAt(i);
					}
				}
			}
			OnProductsChange.Enqueue();
		}

		private void OnStorePurchasesLoadSuccessCallback(List<Purchase> purchases)
		{
			Log.InfoFormat("Store purchases loading success: [Purchases={0}]", purchases == null ? 0 : purchases.Count);
			IsBusy = false;
			_isSilent = false;
			_purchases = purchases;
		}

		/// <summary>
		/// The reported purchases go to server validation first; consuming waits for the server's
		/// result.
		/// </summary>
		private void OnPurchasesSuccessEvent(List<Purchase> purchases)
		{
			if (purchases == null || purchases.Count == 0)
			{
				Log.Error("OnPurchasesSuccessEvent: purchases is " + (purchases != null ? "empty" : "null"));
				return;
			}
			
			Log.InfoFormat("Purchases success: [Count={0}]", purchases.Count);
			foreach (var purchase in purchases)
			{
				Log.Info(purchase.ToString());
			}
			IsBusy = false;
			ValidateOnServer(purchases);
		}

		private void OnConsumeSuccessEvent()
		{
			Log.Info("Consume success");
			ConsumeNext();
		}

		/// <summary>
		/// For silent operations (store loads), this stops after clearing IsBusy. Otherwise it
		/// unblocks the waiting view, and ProcessError turns the fault into a dialog.
		/// </summary>
		private void OnOperationFailedCallback(FaultDto faultDto)
		{
			Log.WarnFormat("PaymentManager operation failed: [Code={0}] [ErrorCode={1}] [Message={2}]", faultDto.Code, faultDto.ErrorCode, faultDto.Message);
			IsBusy = false;
			if (_isSilent)
			{
				_isSilent = false;
				return;
			}
			
			AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
			ProcessError(faultDto);
		}
		
		private void OnLoadStoreFailedCallback(FaultDto faultDto)
		{
			IsBusy = false;
			// The check reads the value before the decrement, so MaxAttemptsCount retries are
			// allowed. Each retry reloads the current Products through the main-thread dispatcher.
			if (_attemptToLoadStore-- > 0)
			{
				Log.WarnFormat("PaymentManager load store failed: [Code={0}] [ErrorCode={1}] [Message={2}]. Start next attempt", faultDto.Code, faultDto.ErrorCode, faultDto.Message);
				AppModel.MainThread.DispatchOrEnqueue("PaymentManager.TryLoadStore", () => LoadStore(Products));
				return;
			}
			OnOperationFailedCallback(faultDto);
		}

		/// <summary>
		/// Every non-Android device, including DeviceOSId.None, counts as an App Store deposit.
		/// </summary>
		public DepositType GetDepositType()
		{
			return AppModel.Settings.Device.DeviceType == DeviceOSId.Android ? DepositType.GooglePlayDollars : DepositType.AppStoreDollars;
		}

		private void PerformPurchase(IapProduct product, string payload)
		{
			AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);
			IsBusy = true;
			PaymentsPlugin.PurchaseItem(product.ProductId, payload);
		}

		/// <summary>
		/// Nothing is sent for an empty list, so IsBusy stays as it was. Loads are marked silent so
		/// that their failures show no dialog.
		/// </summary>
		private void PerformStoreLoading()
		{
			if (Products == null || Products.Count == 0)
			{
				return;
			}
			IsBusy = true;
			_isSilent = true;
			PaymentsPlugin.LoadStore(Products.Select(p => p.ProductId).ToArray());
		}
		
		/// <summary>
		/// Turns a fault into user feedback. A user cancel only reports the cancellation to
		/// tracking, and only while the app is active. An already-owned item asks whether to
		/// process lost purchases. Any other fault shows a dialog with Continue and Support buttons
		/// and the optional steps text.
		/// </summary>
		private void ProcessError(FaultDto f, string steps = null)
		{
			if (f.ErrorCode == ErrorCode.InAppUserCanceled)
			{
				if (!AppModel.IsActive)
				{
					return;
				}
				using (var read = AppModel.ReadUserOrUseCurrent())
				{
					AppModel.Social.Facebook.TrackingManager.LogPurchaseCancelled(read.RawSocialData.SocialId);
				}
				return;
			}
			
			if (f.ErrorCode == ErrorCode.InAppItemAlreadyOwned)
			{
				var meg = new GlobalEventGameCmdError
				{
					Message = AppModel.Errors.GetMessage(f, ErrorSource.GameCommand),
					Buttons = ErrorDialogResult.No | ErrorDialogResult.Yes,
					ResultProcessingAction = (r =>
					{
						if (r == ErrorDialogResult.Yes)
						{
							ProcessLost();
						}
					})
				};
				StaticEvent.DispatchEnqueue(meg);
				return;
			}

			var msg = new GlobalEventGameCmdError
			{
				Message = AppModel.Errors.GetMessage(f, ErrorSource.GameCommand),
				Buttons = ErrorDialogResult.Continue | ErrorDialogResult.Support,
				ResultProcessingAction = (r => { if (r == ErrorDialogResult.Support) AppViewModel.KayakoSupport.OpenSupportForm(); })
			};
			if (!string.IsNullOrEmpty(steps))
			{
				msg.Message.StepsMessage = steps;
			}
			StaticEvent.DispatchEnqueue(msg);
		}

		/// <summary>
		/// Validation here always uses the Google command.
		/// </summary>
		private void ValidateOnServer(List<Purchase> purchases)
		{
			ValidateAndroidPurchase(purchases);
		}
		
		/// <summary>
		/// Consumes one queued purchase per call, and the plugin's consume success calls back here
		/// for the next one. An empty queue clears IsBusy. Every entry in _purchases with the same
		/// product id is dropped first, so ProcessLost does not send them again.
		/// </summary>
		private void ConsumeNext()
		{
			if (_consumeQueue.Count == 0)
			{
				IsBusy = false;
				return;
			}
			IsBusy = true;
			var p = _consumeQueue.Dequeue();
			Log.InfoFormat("Consume item [ProductId={0}]", p.ProductId);
			if (_purchases != null)
			{
				_purchases.RemoveAll(purchase => purchase.ProductId == p.ProductId);
			}
			try
			{
				PaymentsPlugin.ConsumeItem(p.ProductId);
			}
			catch(Exception ex)
			{
				Log.Error("Failed to consume item", ex, null);
			}
		}
		
		/// <summary>
		/// Logs purchases that lack an order id or payload, but still sends all of them, with the
		/// store receipt, to the Apple validation command. On success it processes the results and
		/// starts consuming. The waiting view is unblocked when the command finishes.
		/// </summary>
		private void ValidateIosPurchase(List<Purchase> purchases)
		{
			if (purchases == null) { return; }
			foreach (var purchase in purchases)
			{
				if (String.IsNullOrEmpty(purchase.OrderId) || String.IsNullOrEmpty(purchase.DeveloperPayload))
				{
					Log.InfoFormat("Purchase: [Product:{0}] [Time:{1}]", purchase.ProductId, purchase.PurchaseTime);
					if (String.IsNullOrEmpty(purchase.OrderId))
					{
						Log.Error("Transaction id of purchase is null or empty!");
					}
					if (string.IsNullOrEmpty(purchase.DeveloperPayload))
					{
						Log.Error("Payload of purchase is null or empty!");
					}
				}
			}
			var cmd =
				new PayAppleCmd(purchases, PaymentsPlugin.GetReceipt(), AppModel.Settings.AppBundleName).IfOk(cmd1 =>
				{
					var cmd2 = cmd1 as PayAppleCmd;
					if (cmd2 == null)
					{
						return;
					}
					ProcessPayCmdResponse(purchases, cmd2.Response.Value.Results);
					ConsumeNext();
				}).IfFinished(finishedCmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked));
			cmd.Execute();
		}

		/// <summary>
		/// Follows the Apple path without the receipt or the field checks: on success it processes
		/// the results and starts the first consume, and the waiting view is unblocked once the
		/// command finishes.
		/// </summary>
		private void ValidateAndroidPurchase(List<Purchase> purchases)
		{
			if (purchases == null) { return; }

			var purchaseCmd = new PayGoogleCmd(purchases, AppModel.Settings.AppBundleName);
			var cmd = purchaseCmd.IfOk(cmd1 =>
			{
				var cmd2 = cmd1 as PayGoogleCmd;
				if (cmd2 == null)
				{
					return;
				}
				ProcessPayCmdResponse(purchases, cmd2.Response.Value.Results);
				ConsumeNext();
			}).IfFinished(finishedCmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked));
			cmd.Execute();
		}

		/// <summary>
		/// Results are matched to purchases by index, so results needs at least purchases.Count
		/// entries. Example: results Success, Duplicate, InvalidPayload enqueue the first two
		/// purchases and build the message "1. name : Duplicate (closed)\n2. name :
		/// InvalidPayload\n". InvalidUser only raises its own fault, and that purchase is not
		/// consumed.
		/// </summary>
		private void ProcessPayCmdResponse(List<Purchase> purchases, PurchaseValidationResult[] results)
		{
			var isError = false;
			var isDoNotConsumeError = false;
			var message = string.Empty;
			var index = 1;
			for (var i = 0; i < purchases.Count; i++)
			{
				var purchase = purchases[i];
				var result = results[i];
				Log.InfoFormat("Purchase validation result: [ProductID={0}] [Payload={1}] [Result={2}]",
					purchase.ProductId, purchase.DeveloperPayload, result);
				switch (result)
				{
					case PurchaseValidationResult.Success:
						_consumeQueue.Enqueue(purchase);
						AppModel.Advertising.TryReportBecomeDepositor();
						break;
					case PurchaseValidationResult.InvalidSignature:
					case PurchaseValidationResult.Duplicate:
					case PurchaseValidationResult.InvalidProduct:
					case PurchaseValidationResult.PurchaseExpired:
					case PurchaseValidationResult.InvalidTransactionId:
					case PurchaseValidationResult.InvalidReceipt:
					case PurchaseValidationResult.ForceCloseTransaction:
						isError = true;
						message += $"{index++}. {ValidationErrorMessage(purchase, result, true)}\n";
						_consumeQueue.Enqueue(purchase);
						break;
					case PurchaseValidationResult.Unknown:
					case PurchaseValidationResult.InvalidPayload:
					case PurchaseValidationResult.InvalidCluster:
					case PurchaseValidationResult.InvalidApp:
						isError = true;
						message += $"{index++}. {ValidationErrorMessage(purchase, result, false)}\n";
						break;
					case PurchaseValidationResult.InvalidUser:
						isDoNotConsumeError = true;
						break;
				}
			}
			// Both dialogs are queued when a batch mixes InvalidUser with other errors.
			if (isDoNotConsumeError)
			{
				var fault = new FaultDto {Code = -1003};
				ProcessError(fault);
			}
			if (isError)
			{
				var fault = new FaultDto {Code = -1009};
				ProcessError(fault, message);
			}
			
			OnProductsChange.Enqueue();
		}

		/// <summary>
		/// Uses the store title when the product is known and falls back to the raw product id
		/// otherwise.
		/// </summary>
		private string ValidationErrorMessage(Purchase purchase, PurchaseValidationResult result, bool isClosed)
		{
			var product = Products.Find(p => purchase.ProductId == p.ProductId);
			var productName = product == null ? purchase.ProductId : product.ReferenceName;
			return $"{productName} : {result}" + (isClosed ? " (closed)" : string.Empty);
		}
	}
}
