using System.Collections.Generic;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Network.GameServer.Dto;
using Json;

namespace Assets.Dependencies.Payments.iOS
{
    public class PaymentsIosReceiver : PaymentsReceiverBase
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void OnInitCompleteSuccess()
        {
            if (OnInitCompleteSuccessEvent != null)
                OnInitCompleteSuccessEvent();
        }

        public class ProductsResponse
        {
            [Json("pd")]
            public List<Product> Products;
        }

        public void OnProductsLoadSuccess(string jsonResponse)
        {
            if (OnStoreProductsLoadSuccessEvent == null)
            {
                return;
            }

            List<Product> products = null;
            if (!string.IsNullOrEmpty(jsonResponse))
            {
                var storeResponse = JsonMain.FromJsonStr<ProductsResponse>(jsonResponse);
                if (storeResponse != null && storeResponse.Products != null)
                {
                    products = storeResponse.Products;
                }
            }

            OnStoreProductsLoadSuccessEvent(products);
        }

        public class PurchasesResponse
        {
            [Json("pr")]
            public List<Purchase> Purchases;
        }

        public void OnPurchasesLoadSuccess(string jsonResponse)
        {
            List<Purchase> purchases = null;
            if (!string.IsNullOrEmpty(jsonResponse))
            {
                PurchasesResponse purchasesResponse = JsonMain.FromJsonStr<PurchasesResponse>(jsonResponse);
                if (purchasesResponse != null && purchasesResponse.Purchases != null)
                {
                    purchases = purchasesResponse.Purchases;
                }
            }

            if (OnStorePurchasesLoadSuccessEvent != null)
                OnStorePurchasesLoadSuccessEvent(purchases);
        }

        public void OnInventoryLoadFailed(string errorMessage)
        {
            if (OnStoreLoadFailedEvent != null)
                OnStoreLoadFailedEvent(new FaultDto() { Code = (int) ErrorCode.InAppInventoryLoadFailed, Message = errorMessage });

        }

        public void OnPurchaseSuccess(string purchasesJson)
        {
            List<Purchase> purchases = null;
            if (!string.IsNullOrEmpty(purchasesJson))
            {
                var response = JsonMain.FromJsonStr<PurchasesResponse>(purchasesJson);
                if (response != null)
                {
                    purchases = response.Purchases;
                }
            }

            if (OnPurchasesSuccessEvent != null)
                OnPurchasesSuccessEvent(purchases);
        }

        public class ErrorResponce
        {
            [Json("i")]
            public int Code;
            [Json("c")]
            public int InternalCode;
            [Json("m")]
            public string Message;
        }

        public void OnPurchaseFailed(string errorJson)
        {
            if (OnPurchaseFailedEvent != null)
                OnPurchaseFailedEvent(CreateFaultDto(errorJson));
        }

        public void OnUserCancelPurchase()
        {
            if (OnPurchaseFailedEvent != null)
                OnPurchaseFailedEvent(new FaultDto() {Code = (int) ErrorCode.InAppUserCanceled});
        }

        public void OnConsumeSuccess()
        {
            if (OnConsumeSuccessEvent != null)
                OnConsumeSuccessEvent();
        }

        private FaultDto CreateFaultDto(string errorResponseJson)
        {
            if (string.IsNullOrEmpty(errorResponseJson))
            {
                Log.Error("PaymentsIosReceiver: empty responce");
                return new FaultDto() { Code = (int)ErrorCode.InAppPurchaseError };
            }

            ErrorResponce error;
            error = JsonMain.FromJsonStr<ErrorResponce>(errorResponseJson) ?? new ErrorResponce();

            System.Exception exception = null;
            ErrorCode errorCode;
            switch (error.Code)
            {
                case 1:
                    errorCode = ErrorCode.InAppEmptyProducts;
                    break;
                case 2:
                    errorCode = ErrorCode.InAppItemAlreadyOwned;
                    break;
                case 3:
                    errorCode = ErrorCode.InAppUserCanceled;
                    break;
                default:
                    errorCode = ErrorCode.InAppPurchaseError;
                    
                    var message = string.Format("Code = {0}\nMessage = {1}", error.InternalCode, error.Message ?? "empty message");
                    exception = new System.Exception(message);
                    Log.Error("PaymentsIosReceiver: " + message);
                    break;
            }

            return new FaultDto() { Code = (int)errorCode, Message = error.Message, Exception = exception}; 
        }
    }
}
