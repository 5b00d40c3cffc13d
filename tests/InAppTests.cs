/*
 * Runs purchases through the InAppManager singleton against the noads and coins_small catalogue
 * set up by GameTest, with each test switching payment approval and cloud receipt approval. A
 * Host.Frame call lets the store start before any buying. Results come through callbacks that are
 * read right after the call. Saved purchase counts are read from the data loader's user progress.
 * The cases cover a store with no products, refused and unknown purchases, paid purchases with and
 * without receipt approval, and restore.
 */
using System.Linq;
using Parse;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class InAppTests : GameTest {
    private readonly InAppManager m_inApps;

    public InAppTests()
    {
        m_inApps = Singleton<InAppManager>.Instance;
    }

    private string Buy(eInAppType type)
    {
        // Joins the success flag and message, giving "True: " or "False: message". It stays null
        // if the callback has not run when BuyProductID returns.
        string result = null;
        m_inApps.BuyProductID(type, (success, message) => result = success + ": " + message);
        return result;
    }

    private static int Count(eInAppType type)
    {
        // Takes 0 when the type has no counter in the saved progress yet.
        var counter = Singleton<DataLoader>.Instance.UserProgress.InAppCounters.Where(x => x.InAppType == type).FirstOrDefault();
        return counter == null ? 0 : counter.Count;
    }

    [Fact]
    public void StoreStartTakesThisStoresProductsAndPrices()
    {
        Host.Frame();

        Assert.True(m_inApps.IsInitialized());
        // GetInApp accepts either the enum type or the sku; an id that is not in the catalogue,
        // such as ios.noads, gives null.
        Assert.Equal("noads", m_inApps.GetInApp(eInAppType.NoAds).sku);
        Assert.Equal("$2.99", m_inApps.GetInApp(eInAppType.NoAds).Price);
        Assert.Equal(eInAppType.CoinsSmall, m_inApps.GetInApp("coins_small").Type);
        Assert.Null(m_inApps.GetInApp("ios.noads"));
        Assert.True(Singleton<AdsManager>.Instance.PurchasesAreInitialized);
    }

    [Fact]
    public void StoreWithNoneOfTheProductsDoesNotStart()
    {
        // With an empty catalogue the store never initializes, so buying and restoring both fail
        // at once and the log shows NoProductsAvailable.
        UnityPurchasing.Catalogue.Clear();
        Host.Frame();

        Assert.False(m_inApps.IsInitialized());
        Assert.Contains("NoProductsAvailable", Log.ToString());
        Assert.Equal("False: Store not initialized!", Buy(eInAppType.NoAds));
        Assert.False(m_inApps.IsInAppPurchased(eInAppType.NoAds));
        bool? restored = null;
        m_inApps.RestorePurchase(success => restored = success);
        Assert.False(restored);
    }

    [Fact]
    public void UnpaidOrUnknownPurchaseFails()
    {
        Host.Frame();

        // Each failure has a different cause: noads is in the catalogue but payment is refused,
        // CoinsLarge has no catalogue product, and 99 matches no in-app type.
        Assert.Equal("False: Purchase failed!", Buy(eInAppType.NoAds));
        Assert.Equal("False: Purchase not found or not available.", Buy(eInAppType.CoinsLarge));
        Assert.Equal("False: Product not found!", Buy((eInAppType)99));
        Assert.False(m_inApps.IsInAppPurchased(eInAppType.NoAds));
        Assert.Equal(0, Count(eInAppType.NoAds));
    }

    [Fact]
    public void PaidPurchaseIsValidatedRecordedAndSaved()
    {
        Host.Frame();
        UnityPurchasing.PaymentsApproved = true;
        ParseCloud.ReceiptsApproved = true;

        Assert.Equal("True: ", Buy(eInAppType.CoinsSmall));
        Assert.True(m_inApps.IsInAppPurchased(eInAppType.CoinsSmall));
        // Each paid coin purchase logs an entry with the product name, a transaction id and a
        // running order, which goes 1 and then 2 across the two buys.
        Assert.Contains("\"ProductName\":\"500 Coins\",\"TransactionID\":\"", Log.ToString());
        Assert.Contains("\"CoinPurchaseOrder\":1}", Log.ToString());
        Assert.Equal("True: ", Buy(eInAppType.CoinsSmall));
        Assert.Contains("\"CoinPurchaseOrder\":2}", Log.ToString());

        var loader = Singleton<DataLoader>.Instance;
        // Destroying the loader forces a fresh instance, so a count of 2 on the new loader shows
        // both purchases outlived the old one.
        UnityEngine.Object.Destroy(loader.gameObject);
        Assert.NotSame(loader, Singleton<DataLoader>.Instance);
        Assert.Equal(2, Count(eInAppType.CoinsSmall));
    }

    [Fact]
    public void RefusedReceiptStillRecordsThePaidPurchase()
    {
        Host.Frame();
        UnityPurchasing.PaymentsApproved = true;

        // Receipt approval stays off here, so the buy reports failure, yet the paid purchase is
        // still counted.
        Assert.Equal("False: receipt not valid", Buy(eInAppType.NoAds));
        Assert.Equal(1, Count(eInAppType.NoAds));
    }

    [Fact]
    public void RestoreDeliversPurchasedProductsAgain()
    {
        Host.Frame();
        UnityPurchasing.PaymentsApproved = true;
        ParseCloud.ReceiptsApproved = true;
        Buy(eInAppType.NoAds);
        bool? restored = null;

        // Restore delivers the bought noads again and takes its count from 1 to 2, while
        // coins_small, which was never bought, stays at 0.
        m_inApps.RestorePurchase(success => restored = success);

        Assert.True(restored);
        Assert.Equal(2, Count(eInAppType.NoAds));
        Assert.Equal(0, Count(eInAppType.CoinsSmall));
    }
}
