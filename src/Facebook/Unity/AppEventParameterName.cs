/*
 * Holds string keys for app event parameters as compile-time constants, each lowercase with an fb_
 * prefix.
 */
namespace Facebook.Unity
{
    public static class AppEventParameterName
    {
        /// <summary>
        /// These are const values, so they are copied into calling code at compile time, and
        /// changing one means rebuilding its callers.
        /// </summary>
        public const string ContentID = "fb_content_id";
        public const string ContentType = "fb_content_type";
        public const string Currency = "fb_currency";
        public const string Description = "fb_description";
        public const string Level = "fb_level";
        public const string MaxRatingValue = "fb_max_rating_value";
        public const string NumItems = "fb_num_items";
        public const string PaymentInfoAvailable = "fb_payment_info_available";
        public const string RegistrationMethod = "fb_registration_method";
        public const string SearchString = "fb_search_string";
        public const string Success = "fb_success";
    }
}
