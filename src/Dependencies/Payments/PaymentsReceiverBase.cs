using System;
using System.Collections.Generic;
using Assets.Model.Base.Network.GameServer.Dto;
using UnityEngine;

namespace Assets.Dependencies.Payments
{
    public abstract class PaymentsReceiverBase : MonoBehaviour
    {
        public Action OnInitCompleteSuccessEvent;
        public Action<FaultDto> OnInitFailedEvent;

        public Action<List<Product>> OnStoreProductsLoadSuccessEvent;
        public Action<List<Purchase>> OnStorePurchasesLoadSuccessEvent;
        public Action<FaultDto> OnStoreLoadFailedEvent;

        public Action<List<Purchase>> OnPurchasesSuccessEvent;
        public Action<FaultDto> OnPurchaseFailedEvent;

        public Action OnConsumeSuccessEvent;
        public Action<FaultDto> OnConsumeFailedEvent;
    }
}
