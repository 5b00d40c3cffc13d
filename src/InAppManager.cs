/*
 * Sets up Unity IAP with the products configured for the current app store, then buys purchases,
 * validates them and records them. InitializePurchasing picks the first PurchaseIds entry whose
 * Store matches DataLoader's AppStore, registers each sku, and passes this component to
 * UnityPurchasing as the listener. OnInitialized stores the controller and the extension provider
 * in static fields and copies localized prices into the IAP entries. BuyProductID keeps the
 * caller's callback in m_purchaseCallback, which a purchase result or an init failure later
 * invokes once and clears. Outside the editor, an external validator confirms each purchase before
 * the item is saved to user progress and a payment analytics event is sent.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;


public class InAppManager : Singleton<InAppManager>, IStoreListener {

    #region Classes
    [System.Serializable]
    public class IAP {
        /// <summary>
        /// BuyProductID, IsInAppPurchased and GetInApp(type) match entries on this field. If two
        /// entries share a Type, the first one wins.
        /// </summary>
        public eInAppType Type;
        public string sku;      // id продукта в сторе
        /// <summary>
        /// Starts as the configured text and is replaced by the store's localized price string in
        /// UpdatePrices.
        /// </summary>
        public string Price;    // цена как строка (пример: $1.99)
        public int Quantity;
        /// <summary>
        /// Passed to AddProduct as the Unity IAP product type.
        /// </summary>
        public ProductType Consumer;
    }
    #endregion

    #region Static    
    /// <summary>
    /// Магазин (СТОР)
    /// </summary>    
    private static IStoreController m_StoreController;          // The Unity Purchasing system.
    /// <summary>
    /// These fields are static, so they outlive a single component instance. Start checks
    /// m_StoreController, which keeps a later instance from initialising again.
    /// </summary>
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.    
    #endregion

    #region Fields
    private Action<bool, string> m_purchaseCallback;
    /// <summary>
    /// Stays empty when no PurchaseIds entry matches the store, and then no products are
    /// registered.
    /// </summary>
    private List<IAP> m_inAppList = new List<IAP>();
    private AppStore m_store;


    #endregion

    #region Unity   
    void Start()
    {
        if (m_StoreController == null) {            
            InitializePurchasing();
        }
    }
    #endregion

    #region Init    
    public void InitializePurchasing()
    {        
        if (IsInitialized()) {
            return;
        }        

        StandardPurchasingModule purchasingModule = StandardPurchasingModule.Instance();
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(purchasingModule);


        m_store = Singleton<DataLoader>.Instance.AppStore;


        // FirstOrDefault returns null when no entry matches m_store, which leaves the empty
        // default list.
        var inAppStore = Singleton<DataLoader>.Instance.GameSettings.PurchaseIds.Where(item => item.Store == m_store).FirstOrDefault();
        if(inAppStore != null)
        {
            // The configured list itself is kept, not a copy, so prices written by UpdatePrices
            // land in the loaded GameSettings entries.
            m_inAppList = inAppStore.Iap;
        }




        foreach (var item in m_inAppList) {
            Debug.LogFormat("INAPP Manager: Init: sku={0}, consume={1}, store={2}", item.sku, item.Consumer, m_store);
            // The sku is used both as the generic product id and as the store-specific id for
            // m_store.
            builder.AddProduct(item.sku, item.Consumer, new IDs {
                { item.sku, m_store }
            });
        }


        // Initialize.
        UnityPurchasing.Initialize(this, builder);
    }    
    #endregion

    #region Public    
    public bool IsInitialized() {
        // Both references come from OnInitialized, so this is false until initialisation succeeds
        // and stays false after a failure.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }



    /// <summary>
    /// Initialization complete.
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="extensions"></param>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Purchasing has succeeded initializing. Collect our Purchasing references.
        Debug.Log("OnInitialized: PASS");

        // Overall Purchasing system, configured with products for this application.
        m_StoreController = controller;
                        
        // Store specific subsystem, for accessing device-specific store features.
        m_StoreExtensionProvider = extensions;

        // Prices are pulled from the store once, right after a successful initialisation.
        UpdatePrices();
    }

    void UpdatePrices()
    {
        if (m_StoreController == null) {
            return;
        }

        foreach (IAP item in m_inAppList) {
            Product product = m_StoreController.products.WithID(item.sku);

            // A sku the store does not return keeps its configured Price.
            if (product == null)
                continue;

            Debug.Log("IAP UPDATE: product: " + product.definition.id + ", hasRecept: " + product.hasReceipt);
            item.Price = product.metadata.localizedPriceString;
            Debug.Log("IAP UPDATE: product: " + product.definition.id + ", price: " + item.Price);
        }
        // The ads manager is flagged even when the list is empty or every product was skipped.
        Singleton<AdsManager>.Instance.PurchasesAreInitialized = true;
    }


    public void OnInitializeFailed(InitializationFailureReason error) {
        Debug.LogError("OnInitializeFailed InitializationFailureReason:" + error);

        // Only a purchase callback pending at that moment hears about the failure. Without one,
        // the failure is just logged.
        if(m_purchaseCallback != null)
        {
            m_purchaseCallback(false, "In App manager not initialized!");
            m_purchaseCallback = null;
        }
    }



    public void BuyProductID(eInAppType itemType, Action<bool, string> callback)
    {        
        if (!IsInitialized()) {

            Debug.LogError("BuyProductID FAIL. Not initialized.");
            if(callback != null)
            {
                callback(false, "Store not initialized!");
            }
            
            return;
        }

        try {

            // Takes the first configured entry whose Type matches itemType.
            var IAP = m_inAppList.Where( x => x.Type == itemType).FirstOrDefault();
            if (IAP == null) {
                Debug.LogError("BuyProductID: FAIL. IAP not found");
                if (callback != null) {
                    callback(false, "Product not found!");
                }
                return;
            }

            Product product = m_StoreController.products.WithID(IAP.sku);
            // The callback is stored only when a purchase actually starts. Every other failure
            // answers right away and leaves any pending callback untouched.
            if (product != null && product.availableToPurchase) {
                // Replaces a callback that is still pending, so an earlier unresolved purchase
                // will not be reported to its caller.
                m_purchaseCallback = callback;
                Debug.Log(string.Format("Purchasing product asychronously: {0}", product.definition.id));
                m_StoreController.InitiatePurchase(product);
            }
            else {
                Debug.LogError("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                if (callback != null) {
                    callback(false, "Purchase not found or not available.");
                }
            }
        }
        catch (Exception e) {
            // Any exception while finding or starting the purchase is reported as a generic
            // failure.
            Debug.LogError("BuyProductID: FAIL. Exception during purchase. " + e);
            if (callback != null) {
                callback(false, "Something happened during purchasing.");
            }
        }
    }


    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        Debug.Log("ProcessPurchase: purchase args: " + args.ToString());

        // Validation may finish later, but Complete is returned right away, so the store treats
        // the purchase as done whatever the validation result.
        CheckPurchase(args.purchasedProduct);



        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {        

        // storeSpecificId identifies the product in the log. The pending callback gets a fixed
        // message instead of failureReason.
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: {0}, PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
        if (m_purchaseCallback != null) {
            m_purchaseCallback(false, "Purchase failed!");
            m_purchaseCallback = null;
        }
    }

    private void CheckPurchase(Product product)
    {
        Debug.Log("INAPP MANAGER: CheckPurchase!");

        try {
            // In the editor, validation is skipped and the purchase counts as a success.
            if (Application.isEditor) {
                Debug.Log("Verification success!");

                if (m_purchaseCallback != null) {
                    m_purchaseCallback(true, null);
                    m_purchaseCallback = null;
                }

                UpdateItems(product);
                return;
            }

            // Both outcomes of validation call UpdateItems, so the analytics event is sent even
            // when verification fails.
            Singleton<GarlevanParseInAppValidationManager>.Instance.Validate(product, (success, message) => {
                Debug.Log("IAP MANAGER: validate purchase: result: " + success + ", message: " + message);


                if (success) {
                    Debug.Log("Verification success!");

                    if (m_purchaseCallback != null) {
                        m_purchaseCallback(true, null);
                        m_purchaseCallback = null;
                    }
                }
                else {

                    Debug.LogError("Error verification!" + message.ToString());

                    if (m_purchaseCallback != null) {
                        m_purchaseCallback(false, message.ToString());
                        m_purchaseCallback = null;
                    }
                }

                UpdateItems(product);
            });

        }
        catch (Exception e) {
            // An exception here is only logged, and any pending purchase callback is left
            // uncalled.
            Debug.LogError("INAPP MANAGER: Check Purchase: " + e.ToString());
        }

        
    }
    
    /// <summary>
    /// Writes every definition, payout and metadata field of a product to the log.
    /// </summary>
    private void CheckProductForDebug(Product product)
    {
        Debug.Log("product available for purchase: " + product.availableToPurchase);
        Debug.Log("product def enabled: " + product.definition.enabled);
        Debug.Log("product def id: " + product.definition.id);

        if (product.definition.payout != null) {
            Debug.Log("product def payout data: " + product.definition.payout.data);
            Debug.Log("product def payout quantity: " + product.definition.payout.quantity);
            Debug.Log("product def payout subtype: " + product.definition.payout.subtype);
            Debug.Log("product def payout type: " + product.definition.payout.type);
            Debug.Log("product def payout type string: " + product.definition.payout.typeString);
        }
      
        Debug.Log("product payouts!");
        if (product.definition.payouts != null) {
            foreach (var payout in product.definition.payouts) {
                Debug.Log("begin!");
                Debug.Log("product pay data: " + payout.data);
                Debug.Log("product pay quantity: " + payout.quantity);
                Debug.Log("product pay subtype: " + payout.subtype);
                Debug.Log("product pay type: " + payout.type);
                Debug.Log("product pay type string: " + payout.typeString);
            }
        }

        Debug.Log("product def store spec id: " + product.definition.storeSpecificId);
        Debug.Log("product def type: " + product.definition.type);
        Debug.Log("product has recept: " + product.hasReceipt);
        Debug.Log("product meta iso cur code: " + product.metadata.isoCurrencyCode);
        Debug.Log("product meta loc descr: " + product.metadata.localizedDescription);
        Debug.Log("product meta loc price: " + product.metadata.localizedPrice);
        Debug.Log("product meta loc price string: " + product.metadata.localizedPriceString);
        Debug.Log("product meta loc title: " + product.metadata.localizedTitle);
        Debug.Log("product recept: " + product.receipt);
        Debug.Log("product trans ID: " + product.transactionID);
    }




    private void UpdateItems(Product product)
    {
        if (product == null) {
            return;
        }


        // Only a product with a receipt is saved to user progress. It is looked up by
        // definition.id as a sku, and an unknown id saves nothing.
        if (product.hasReceipt) {

            var IAP = GetInApp(product.definition.id);
            if (IAP != null) {

                Singleton<DataLoader>.Instance.UserProgress.SaveInApp(IAP);

                Singleton<DataLoader>.Instance.SaveUserProgress();
            }
        }

        // The payment event is sent for every non-null product, with or without a receipt. The
        // decimal localizedPrice is cast to float.
        Singleton<AnalyticsManager>.Instance.EventFire(new RealPaymentEvent() {
            Currency = product.metadata.isoCurrencyCode,                        //Валюта      $                                                                                                                                    
            Price = (float)product.metadata.localizedPrice,                     //881,25                    
            ProductName = product.metadata.localizedTitle,
            TransactionID = product.transactionID,
            CoinPurchaseOrder = GetCoinPurchaseOrder(product),                  // порядковый номер покупки монет
        });
    }

    public void RestorePurchase(UnityAction<bool> callback)
    {
        // Restore needs the store extensions from a successful init. Without them, or without the
        // Apple extension, the callback gets false.
        if (m_StoreExtensionProvider == null) {
            if (callback != null)
                callback(false);
            return;
        }

        IAppleExtensions ext = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
        if (ext == null) {
            if (callback != null)
                callback(false);
            return;
        }

        ext.RestoreTransactions(result => {
            if (result)
                Debug.Log("Restore Purchase Success!");
            else
                Debug.Log("Restore Purchase Failed!");
            if (callback != null)
                callback(result);
        });
    }



    public bool IsInAppPurchased(eInAppType type)
    {
        if (!IsInitialized()) {
            return false;
        }

        // The product's hasReceipt is used as the purchased flag. A sku the store does not know
        // returns false.
        var inApp = GetInApp(type);
        var product = m_StoreController.products.WithID(inApp.sku);
        if (product != null) {

            Debug.Log("IAP MANAGER: InApp: " + inApp.sku + ", Purchased: " + product.hasReceipt);
            return product.hasReceipt;
        }

        return false;
    }

    /// <summary>
    /// Returns the first entry with this Type, or null.
    /// </summary>
    public IAP GetInApp(eInAppType type) => m_inAppList.Where(x => x.Type == type).FirstOrDefault();

    /// <summary>
    /// Compares skus with string.Equals, which is exact and case-sensitive. Returns the first
    /// match, or null.
    /// </summary>
    public IAP GetInApp(string sku) => m_inAppList.Where(x => x.sku.Equals(sku)).FirstOrDefault();

    #endregion


    #region Private

    private int GetCoinPurchaseOrder(Product product)
    {
        Debug.Log("INAPP MANAGER: Get Coins Order: product id =" + product.definition.id);
        var inAppIAP = GetInApp(product.definition.id);
        if (inAppIAP != null) {
            var inAppCounter = Singleton<DataLoader>.Instance.UserProgress.InAppCounters.Where(x => x.InAppType == inAppIAP.Type).FirstOrDefault();
            if (inAppCounter != null) {
                return inAppCounter.Count;
            }
        }
        // Returns -1 when the product has no configured entry or user progress has no counter for
        // its Type.
        return -1;
    }
    
    #endregion
}
