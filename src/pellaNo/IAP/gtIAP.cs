/*
 * Generic store component that loads a product list from a text asset and forwards every store
 * call to a single IAP module. OnPostLoadInit creates the Android module with this component's two
 * handlers. It then prefers a same-named resource loaded through the file manager over the
 * serialized asset, parses it with the subclass's ParseProducts, and passes the list to the
 * module. The module's status and receipt callbacks come back through the virtual handlers and are
 * raised as events. The query and purchase methods dereference the module, so they need
 * OnPostLoadInit to have run first.
 */
using pellaNo.Manager;
using pellaNo.Objects;
using System.Collections.Generic;
using UnityEngine;

namespace pellaNo.IAP
{
    public abstract class gtIAP<T> : gtComponent where T : gtIAPProduct
    {
        private gtIAPModule<T> activeModule;
        private bool isInIAPPurchaseMode;

        [SerializeField]
        private TextAsset iapTextFile;

        #region Events

        /// <summary>
        /// Each event starts with an empty handler, so raising it needs no null check even when
        /// nobody has subscribed.
        /// </summary>
        public event IAPDelegate<T> OnIAPStatusChanged = (a, b) => { };
        public event ReceiptVerifyDelegate<T> OnReceiptVerified = (a, b, c) => { };

        #endregion

        #region Properties

        public bool IsInIAPPurchaseMode
        {
            get { return isInIAPPurchaseMode; }
            protected set { isInIAPPurchaseMode = value; }
        }
        protected List<T> IapProducts { get; private set; }

        #endregion
        
        private void Awake()
        {
            IsInIAPPurchaseMode = false;
        }

        public override void OnPostLoadInit()
        {
            base.OnPostLoadInit();

            // The module receives the handlers before it receives any products.
            activeModule = new AndroidIAPModule<T>(HandleIapStatusChanged, HandleReceiptVerified);

            // The lookup path is built only from the serialized asset's name, so iapTextFile must
            // be assigned. A resource found there replaces the serialized asset; otherwise the
            // serialized one is parsed.
            var localIapTextFile = gtFileManager.LoadResource<TextAsset>(new AssetPath(string.Empty, iapTextFile.name, string.Empty));
            if (localIapTextFile != null)
            {
                iapTextFile = localIapTextFile;
            }

            IapProducts =  ParseProducts(iapTextFile);
            InitProducts(IapProducts);
        }

        public override void DestroyComponent()
        {
            // The null check lets teardown run even if OnPostLoadInit never created a module.
            if (activeModule != null)
            {
                activeModule.TearDown();
            }

            base.DestroyComponent();
        }

        protected abstract List<T> ParseProducts(TextAsset iapText);

        public bool CanMakePayments()
        {
            return activeModule.CanMakePayments();
        }

        public string GetFormattedPrice(T product)
        {
            return activeModule.GetFormattedPrice(product);
        }

        public double GetPriceValue(T product)
        {
            return activeModule.GetPriceValue(product);
        }

        public string GetCurrencyType(T product)
        {
            return activeModule.GetCurrencyType(product);
        }

        public void Purchase(T product)
        {
            activeModule.Purchase(product);
        }

        public virtual void RestorePurchases()
        {
            activeModule.RestorePurchases();
        }

        /// <summary>
        /// Uses an as-cast to AndroidIAPModule, the type OnPostLoadInit creates.
        /// </summary>
        public virtual void SetupReferences()
        {
            (activeModule as AndroidIAPModule<T>).SetupReferences();
        }

        /// <summary>
        /// Overrides can react to status changes; calling the base raises OnIAPStatusChanged.
        /// </summary>
        protected virtual void HandleIapStatusChanged(Status status, T relatedProduct)
        {
            OnIAPStatusChanged(status, relatedProduct);
        }

        protected virtual void HandleReceiptVerified(bool isValid, Status status, T relatedProduct)
        {
            OnReceiptVerified(isValid, status, relatedProduct);
        }

        private void InitProducts(List<T> products)
        {
            activeModule.InitProducts(products);
        }
    }
}
