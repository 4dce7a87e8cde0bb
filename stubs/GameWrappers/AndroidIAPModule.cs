// Stand-in for the Android store billing module (the native in-app billing plugin). There is no
// store here: payments are offered, but every purchase comes back unpaid (Status.Failed), there are
// no store prices, and a restore finds no owned items. Only a test's own call (AnswerNextPurchasePaid)
// makes the next purchase come back paid with a receipt; a receipt is verified once.
using System.Collections.Generic;

namespace pellaNo.IAP
{
    public class AndroidIAPModule<T> : gtIAPModule<T> where T : gtIAPProduct
    {
        public AndroidIAPModule(IAPDelegate<T> statusChangeCallback, ReceiptVerifyDelegate<T> receiptVerifiedCallback)
            : base(statusChangeCallback)
        {
            this.receiptVerifiedCallback = receiptVerifiedCallback;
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

        private ReceiptVerifyDelegate<T> receiptVerifiedCallback;

        // The receipt a test paid the next purchase with, and the receipts the store has verified.
        private static string paidReceipt;
        private static readonly List<string> verifiedReceipts = new List<string>();

        /// <summary>
        /// For tests only: the next purchase is answered paid, with this receipt.
        /// </summary>
        public static void AnswerNextPurchasePaid(string receipt)
        {
            paidReceipt = receipt;
        }

        public override void Purchase(T product)
        {
            string receipt = paidReceipt;
            paidReceipt = null;
            if (receipt == null)
            {
                gtLogger.Log("iap", "AndroidIAPModule stand-in: purchase of {0} not paid.", product != null ? product.ProductId : "null");
                this.statusChangeCallback(Status.Failed, product);
                return;
            }

            // A receipt verified before is no new payment: its check fails and the purchase with it.
            if (verifiedReceipts.Contains(receipt))
            {
                gtLogger.Log("iap", "AndroidIAPModule stand-in: receipt {0} for {1} was used before.", receipt, product.ProductId);
                this.receiptVerifiedCallback(false, Status.Failed, product);
                this.statusChangeCallback(Status.Failed, product);
                return;
            }

            verifiedReceipts.Add(receipt);
            gtLogger.Log("iap", "AndroidIAPModule stand-in: purchase of {0} paid, receipt {1}.", product.ProductId, receipt);
            this.statusChangeCallback(Status.Purchased, product);
            this.receiptVerifiedCallback(true, Status.Purchased, product);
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
