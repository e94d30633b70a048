using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Advertising.Crittercism;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Network.GameServer.Dto;
using Json;
using UnityEngine;

namespace Assets.Dependencies.Payments.Android
{
    public class PaymentsAndroidReceiver : PaymentsReceiverBase
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public string PurchaseHelperJavaClass { get; set; }

        public void OnInitCompleteSuccess()
        {
            if (OnInitCompleteSuccessEvent != null)
                OnInitCompleteSuccessEvent();
        }

        public void OnInitFailed(string errorJson)
        {
            if (OnInitFailedEvent != null)
                OnInitFailedEvent(MakeFaultDto(errorJson, ErrorCode.InAppInitFailed));
        }

        public void OnInventoryLoadSuccess()
        {
            List<Product> products = null;
            List<Purchase> purchases = null;
            using (var pluginClass = new AndroidJavaClass(PurchaseHelperJavaClass))
            {
                var productsJavaField = AndroidJNIHelper.GetFieldID(pluginClass.GetRawClass(), "ProductDetails", "Ljava/lang/Object;", true);
                var productsArr = AndroidJNI.GetStaticObjectField(pluginClass.GetRawClass(), productsJavaField);
                if (productsArr.ToInt32() != 0)
                {
                    AndroidJavaObject[] productList = AndroidJNIHelper.ConvertFromJNIArray<AndroidJavaObject[]>(productsArr);
                    if (productList != null && productList.Length > 0)
                    {
                        AndroidJavaObject[] jNL = productList;
                        products = Enumerable.ToList<Product>(Enumerable.Select<AndroidJavaObject, Product>(jNL, delegate(AndroidJavaObject o)
                        {
                            return new Product(o);
                        }
                        ));
                    }
                }
                var purchasesJavaField = AndroidJNIHelper.GetFieldID(pluginClass.GetRawClass(), "Purchases", "Ljava/lang/Object;", true);
                var purchasesArr = AndroidJNI.GetStaticObjectField(pluginClass.GetRawClass(), purchasesJavaField);
                if (purchasesArr.ToInt32() != 0)
                {
                    AndroidJavaObject[] purchaseList = AndroidJNIHelper.ConvertFromJNIArray<AndroidJavaObject[]>(purchasesArr);
                    if (purchaseList != null && purchaseList.Length > 0)
                    {
                        AndroidJavaObject[] jNL = purchaseList;
                        purchases = Enumerable.ToList<Purchase>(Enumerable.Select<AndroidJavaObject, Purchase>(jNL, delegate(AndroidJavaObject o)
                        {
                            return Purchase.FromAndroidJavaObject(o);
                        }
                        ));
                    }
                }
            }
            if (OnStoreProductsLoadSuccessEvent != null)
                OnStoreProductsLoadSuccessEvent(products);

            if (OnStorePurchasesLoadSuccessEvent != null)
                OnStorePurchasesLoadSuccessEvent(purchases);
        }

        public void OnInventoryLoadFailed(string errorJson)
        {
            if (OnStoreLoadFailedEvent != null)
                OnStoreLoadFailedEvent(MakeFaultDto(errorJson, ErrorCode.InAppInventoryLoadFailed));
        }

        public class SuccessPurchaseResponse
        {
            [Json("p")]
            public string PurchaseJson;
            [Json("s")]
            public string Signature;
            [Json("a")]
            public string PriceAmount;
            [Json("c")]
            public string PriceCurrencyCode;
        }

        public void OnPurchaseSuccess(string responseJson)
        {
            if (OnPurchasesSuccessEvent == null)
                return;

            List<Purchase> purchases = null;
            if (!string.IsNullOrEmpty(responseJson))
            {
                SuccessPurchaseResponse response = JsonMain.FromJsonStr<SuccessPurchaseResponse>(responseJson);
                if (response != null && !string.IsNullOrEmpty(response.PurchaseJson))
                {
                    Purchase purchase = JsonMain.FromJsonStr<Purchase>(response.PurchaseJson);
                    if (purchase != null)
                    {
                        purchase.OriginalJson = response.PurchaseJson;
                        purchase.Signature = response.Signature;
                        purchase.PriceAmount = response.PriceAmount;
                        purchase.PriceCurrencyCode = response.PriceCurrencyCode;
                        var list = new List<Purchase>();
                        list.Add(purchase);
                        purchases = list;
                    }
                }
            }

            OnPurchasesSuccessEvent(purchases);
        }

        public void OnPurchaseFailed(string errorJson)
        {
            if (OnPurchaseFailedEvent != null)
                OnPurchaseFailedEvent(MakeFaultDto(errorJson, ErrorCode.InAppPurchaseError));
        }

        public void OnConsumeSuccess()
        {
            if (OnConsumeSuccessEvent != null)
                OnConsumeSuccessEvent();
        }

        public void OnConsumeFailed(string errorJson)
        {
            if (OnConsumeFailedEvent != null)
                OnConsumeFailedEvent(MakeFaultDto(errorJson, ErrorCode.InAppConsumeFailed));
        }

        public class ErrorResponce
        {
            [Json("c")]
            public int Code;
            [Json("m")]
            public string Message;
        }

        private static FaultDto MakeFaultDto(string errorResponceJson, ErrorCode defaultErrorCode)
        {
            if (string.IsNullOrEmpty(errorResponceJson))
            {
                Log.Error("PaymentsAndroidReceiver: empty responce");
                return new FaultDto() { Code = (int)defaultErrorCode };
            }

            ErrorResponce error;
            error = JsonMain.FromJsonStr<ErrorResponce>(errorResponceJson) ?? new ErrorResponce();

            bool needReportError = true;
            ErrorCode errorCode;
            switch (error.Code)
            {
                case 3:
                    needReportError = false;
                    errorCode = ErrorCode.InAppBillingUnavailable;
                    break;
                case -1005:
                    needReportError = false;
                    errorCode = ErrorCode.InAppUserCanceled;
                    break;
                case 7:
                    errorCode = ErrorCode.InAppItemAlreadyOwned;
                    break;
                default:
                    errorCode = defaultErrorCode;
                    break;
            }

            var message = string.Format("Code = {0}\nMessage = {1}", error.Code, error.Message ?? "empty message");
            if (needReportError)
                Log.Error(message, new CrittercismException("PaymentsAndroidReceiver_code_" + error.Code, message));

            return new FaultDto() { Code = (int) errorCode, Message = error.Message, Exception = new Exception(message) };
        }        
    }
}
