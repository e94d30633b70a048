namespace Assets.Model.Base.Gameplay.Stats
{
    /// <summary>
    /// Invalid is -1 and Unknown is a separate 5, so they mean different things. Note that 13 is
    /// not used.
    /// </summary>
    public enum DepositType
    {
        Invalid = -1, // "Неизвестная валюта"
        VkontakteVotes = 0, // "Вконтакте Голос"
        FacebookCredits = 1, // "Facebook кредиты"
        MailruSms = 2, // "Mail.ru, смс-платежи"
        MailruRub = 3, // "Mail.ru, рубли"
        OdnoklassnikiOk = 4, // "Одноклассники, Значки"
        Unknown = 5,
        TuentiCreditos = 6, // "Tuenti, Credits"
        HyvesCents = 7, // "Hyves, Cents"
        MambaCoins = 8, // "Одноклассники, Монеты"
        MailRuMeiliki = 9, // "Mail.ru, Meiliki"
        GooglePlusUsd = 10, // "Google+, USD"
        PortalRub = 11, // "Портал, RUB"
        PortalTerminalRub = 12, // "Портал (терминал), RUB"
        PortalSmsRub = 14, // "Портал (СМС), RUB"
        IapUsd = 15, // "IAP, USD"
        AppStoreDollars = 16, // AppStore
        GooglePlayDollars = 17, // GooglePlay
        TapJoyDollars = 18, // "TapJoy (Litl)"
        PortalUsd = 19, // "ЭПД 19: USD"
        PortalEur = 20, // "ЭПД 20: EUR"
        PortalGbp = 21, // "ЭПД 21: GBP"
        PortalUah = 22, // "ЭПД 22: UAH"
        YandexRub = 23,
        YandexDemoRubliki = 24,
        KongregateKreds = 25, // "Kongregate"
        KabamUsd = 50, // "KabamUsd"
        /// <summary>
        /// Facebook currencies use 100 to 104 for standard payments and 150 to 171 for mobile ones.
        /// Add new mobile currencies after 171.
        /// </summary>
        FbUsd = 100, // "Фейсбук USD"
        FbEur = 101, // "Фейсбук EUR"
        FbGbp = 102, // "Фейсбук GBP"
        FbRub = 103, // "Фейсбук RUB"
        FbCad = 104, // "Фейсбук CAD"
        FbUsdMob = 150, // "Фейсбук USD (Мобильные платежи)"
        FbGbpMob = 151, // "Фейсбук GBP (Мобильные платежи)"
        FbEurMob = 152, // "Фейсбук EUR (Мобильные платежи)"
        FbRubMob = 153, // "Фейсбук RUB (Мобильные платежи)"
        FbTryMob = 154,
        FbDkkMob = 155,
        FbAudMob = 156,
        FbArsMob = 157,
        FbBrlMob = 158,
        FbCadMob = 159,
        FbZarMob = 160,
        FbChfMob = 161,
        FbHkdMob = 162,
        FbIlsMob = 163,
        FbNokMob = 164,
        FbNzdMob = 165,
        FbSarMob = 166,
        FbSekMob = 167,
        FbSgdMob = 168,
        FbPhpMob = 169,
        FbMyrMob = 170,
        FbMxnMob = 171,
        TrialPay = 200, // "TrialPay"
        FacebookNppPayment = 300,
        AmazonUSD = 400, // "AmazonUSD"
        Usd = 500, // "USD"
        /// <summary>
        /// This value is far above the others, at 2000, so a range check up to 500 would miss it.
        /// </summary>
        AppStoreDollarsChina = 2000, // AppStore
    }
}
