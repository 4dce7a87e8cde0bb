/*
 * IAP module that always allows payments and reports every purchase as Purchased at once through
 * the status callback. Any product gets a fixed price of "$1.99", value 1.99, in "USD", and a
 * restore reports RestoreSuccess with default(T) as the product.
 */
namespace pellaNo.IAP
{
    public class pellaNoMockIAP<T> : gtIAPModule<T> where T : gtIAPProduct
    {
        public pellaNoMockIAP(IAPDelegate<T> statusChangeCallback)
            : base(statusChangeCallback)
        {
        }

        public override bool CanMakePayments()
        {
            return true;
        }

        /// <summary>
        /// Only calls the base, so the product list is stored exactly as the base class stores it.
        /// </summary>
        public override void InitProducts(System.Collections.Generic.List<T> products)
        {
            base.InitProducts(products);
        }

        public override void Purchase(T product)
        {
            // The callback runs before Purchase returns, so listeners see the purchase complete
            // synchronously.
            this.statusChangeCallback(Status.Purchased, product);
        }

        public override string GetFormattedPrice(T product)
        {
            return "$1.99";
        }

        public override double GetPriceValue(T product)
        {
            return 1.99;
        }

        public override string GetCurrencyType(T product)
        {
            return "USD";
        }

        public override void RestorePurchases()
        {
            this.statusChangeCallback(Status.RestoreSuccess, default(T));
        }

        public override void TearDown()
        {
        }
    }
}
