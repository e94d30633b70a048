/*
 * Holds deposit tags as plain numbers, not bits, since there is no [Flags] attribute and the
 * values run in sequence. Normal is 0, no member is 1, and the rest run 2 to 12.
 */
namespace Assets.Model.Base.Gameplay.Stats
{
    public enum DepositFlag
    {
        Normal = 0,
        FirstDepositQuest = 2,
        EarnedAmount = 3,
        BlackFridaySale = 4,
        FacebookMobilePayment = 5,
        UnlimitedWeekend = 6,
        MayHolidays = 7,
        FacebookMobilePaymentPe = 8,
        JulyThe4Th = 9,
        LaborDay = 10,
        FacebookGiftCardPayment = 11,
        FacebookNppPayment = 12,
    }
}
