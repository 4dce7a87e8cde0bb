// Stand-in for the Android store billing module (the native in-app billing plugin). There is no
// store here: payments are offered, but every purchase comes back unpaid (Status.Failed), there are
// no store prices, and a restore finds no owned items. No receipt is ever verified.
namespace pellaNo.IAP
{
    public class AndroidIAPModule<T> : gtIAPModule<T> where T : gtIAPProduct
    {
        public AndroidIAPModule(IAPDelegate<T> statusChangeCallback, ReceiptVerifyDelegate<T> receiptVerifiedCallback)
            : base(statusChangeCallback)
        {
            // Nothing is ever bought, so there is no receipt to report.
        }

        /// <summary>
        /// Kept for the game's call after the store objects are created; the stand-in holds none.
        /// </summary>
        public void SetupReferences()
        {
            gtLogger.Log("iap", "AndroidIAPModule stand-in: no store references to set up.");
        }

        public override bool CanMakePayments()
        {
            return true;
        }

        public override void Purchase(T product)
        {
            gtLogger.Log("iap", "AndroidIAPModule stand-in: purchase of {0} not paid.", product != null ? product.ProductId : "null");
            this.statusChangeCallback(Status.Failed, product);
        }

        public override string GetFormattedPrice(T product)
        {
            return string.Empty;
        }

        public override double GetPriceValue(T product)
        {
            return 0.0;
        }

        public override string GetCurrencyType(T product)
        {
            return string.Empty;
        }

        public override void RestorePurchases()
        {
            // Nothing is owned, so the restore completes without a product.
            this.statusChangeCallback(Status.RestoreSuccess, default(T));
        }

        public override void TearDown()
        {
        }
    }
}
