/*
 * Settings read from JSON: the store this build sells through, and the in-app purchases each store
 * offers.
 */
using System.Collections.Generic;
using UnityEngine.Purchasing;

[System.Serializable]
public class GameSettings {
    [System.Serializable]
    public class StorePurchases {
        public AppStore Store;
        public List<InAppManager.IAP> Iap;
    }

    public AppStore AppStore;
    public List<StorePurchases> PurchaseIds;
}
