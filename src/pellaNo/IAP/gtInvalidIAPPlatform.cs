/*
 * IAP module for platforms without store support. Every call logs the same error. All calls except
 * CanMakePayments and TearDown also report Status.Failed through the status callback, passing
 * default(T) rather than the product given. The price queries still return placeholders,
 * "UNSUPPORTED" or zero, after that failure callback has already run synchronously.
 */
namespace pellaNo.IAP
{
    public class gtInvalidIAPPlatform<T> : gtIAPModule<T> where T : gtIAPProduct
    {
        public gtInvalidIAPPlatform(IAPDelegate<T> statusChangeCallback)
            : base(statusChangeCallback)
        {
        }

        public override bool CanMakePayments()
        {
            gtLogger.LogError("iap", "Platform not supported by gtIAP. Please implement a platform specific gtIAPModule!");
            return false;
        }

        public override void Purchase(T product)
        {
            gtLogger.LogError("iap", "Platform not supported by gtIAP. Please implement a platform specific gtIAPModule!");
            // default(T) is passed instead of product, so listeners receive no product with the
            // failure.
            this.statusChangeCallback(Status.Failed, default(T));
        }

        public override string GetFormattedPrice(T product)
        {
            gtLogger.LogError("iap", "Platform not supported by gtIAP. Please implement a platform specific gtIAPModule!");
            this.statusChangeCallback(Status.Failed, default(T));
            // The failure callback runs before this value returns, so status listeners fire in the
            // middle of the caller's price lookup.
            return "UNSUPPORTED";
        }

        public override double GetPriceValue(T product)
        {
            gtLogger.LogError("iap", "Platform not supported by gtIAP. Please implement a platform specific gtIAPModule!");
            this.statusChangeCallback(Status.Failed, default(T));
            // A zero price is returned alongside the failure status.
            return 0.000;
        }

        public override string GetCurrencyType(T product)
        {
            gtLogger.LogError("iap", "Platform not supported by gtIAP. Please implement a platform specific gtIAPModule!");
            this.statusChangeCallback(Status.Failed, default(T));
            return "UNSUPPORTED";
        }

        public override void RestorePurchases()
        {
            gtLogger.LogError("iap", "Platform not supported by gtIAP. Please implement a platform specific gtIAPModule!");
            this.statusChangeCallback(Status.Failed, default(T));
        }

        /// <summary>
        /// There is nothing to release.
        /// </summary>
        public override void TearDown()
        {
        }
    }
}
