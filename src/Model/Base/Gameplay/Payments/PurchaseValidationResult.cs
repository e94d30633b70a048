/*
 * Purchase validation outcomes: Unknown 0 and Success 1, then failures numbered implicitly 2 to
 * 12. An unset result reads as Unknown, not Success.
 */
namespace Assets.Model.Base.Gameplay.Payments

{
    public enum PurchaseValidationResult

    {

        Unknown = 0,


        Success,


        InvalidSignature,


        InvalidPayload,


        Duplicate,


        InvalidProduct,


        InvalidUser,


        InvalidCluster,


        PurchaseExpired,


        InvalidApp,


        InvalidTransactionId,


        InvalidReceipt,


        ForceCloseTransaction

    }

}
