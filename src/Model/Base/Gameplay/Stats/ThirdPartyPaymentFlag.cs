/*
 * Has third-party payment sources numbered 0 to 2, and Unknown is the zero default.
 */
namespace Assets.Model.Base.Gameplay.Stats
{
    public enum ThirdPartyPaymentFlag
    {
        Unknown = 0, // "Неопознанный"
        FbTrialPay = 1, // "Фейсбук TrialPay"
        FacebookNppPayment = 2,
    }
}
