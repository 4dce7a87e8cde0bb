using System.Collections.Generic;

namespace pellaNo.IAP
{
    /// <summary>
    /// Base for store modules. It holds the product list and reports status through a callback.
    /// </summary>
    public abstract class gtIAPModule<T> where T : gtIAPProduct
    {
        private List<T> iapProducts;

        /// <summary>
        /// The constructor overwrites this no-op, so the argument must not be null.
        /// </summary>
        protected IAPDelegate<T> statusChangeCallback = (a, b) => { };

        /// <summary>
        /// Initializes a new instance of the <see cref="gtIAPModule{T}"/> class.
        /// </summary>
        /// <param name="statusChangeCallback">Status change callback.</param>
        public gtIAPModule(IAPDelegate<T> statusChangeCallback)
        {
            this.statusChangeCallback = statusChangeCallback;
        }

        /// <summary>
        /// Determines whether this instance can make payments.
        /// </summary>
        /// <returns><c>true</c> if this instance can make payments; otherwise, <c>false</c>.</returns>
        public abstract bool CanMakePayments();

        /// <summary>
        /// Inits the products.
        /// </summary>
        /// <param name="products">Products.</param>
        public virtual void InitProducts(List<T> products)
        {
            // Keeps the caller's list reference, not a copy.
            this.iapProducts = products;
        }

        /// <summary>
        /// Purchase the specified product.
        /// </summary>
        /// <param name="product">Product.</param>
        public abstract void Purchase(T product);

        /// <summary>
        /// Gets the formatted price.
        /// </summary>
        /// <returns>The formatted price.</returns>
        /// <param name="product">Product.</param>
        public abstract string GetFormattedPrice(T product);

        /// <summary>
        /// Gets the price value.
        /// </summary>
        /// <returns>The price value.</returns>
        /// <param name="product">Product.</param>
        public abstract double GetPriceValue(T product);

        /// <summary>
        /// Gets the type of the currency.
        /// </summary>
        /// <returns>The currency type.</returns>
        /// <param name="product">Product.</param>
        public abstract string GetCurrencyType(T product);

        /// <summary>
        /// Restores the purchases.
        /// </summary>
        public abstract void RestorePurchases();

        /// <summary>
        /// Tears down.
        /// </summary>
        public abstract void TearDown();

        /// <summary>
        /// SKUs come out in product order. An empty list gives an empty array.
        /// </summary>
        protected string[] GetSkus(List<T> products)
        {
            var skus = new string[products.Count];

            for (var i = 0; i < skus.Length; i++)
            {
                skus[i] = products[i].ProductId;
            }

            return skus;
        }

        protected T FindIAPProduct(string productId)
        {
            // Returns the first match, or default(T) if none. InitProducts must have run first.
            return iapProducts.Find(product => product.ProductId == productId);
        }
    }
}
