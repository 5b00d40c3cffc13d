/*
 * Gives every derived test class a reset of the static host, Facebook plug-in, store catalogue,
 * payment and receipt switches, InAppManager store fields and save folder. It captures console
 * output in Log so tests can assert on logged text. Dispose quits the host and deletes that test's
 * save folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Facebook.Unity;
using Parse;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

//Each test starts from fresh engine, plug-in and server state, with the log captured
public abstract class GameTest : IDisposable {
    protected readonly StringWriter Log = new StringWriter();

    protected GameTest()
    {
        Host.Quit();
        FB.LogOut();
        FB.Account = null;
        FB.SharedLink = null;
        // Only these two products exist, and store tests rely on every other in-app type being
        // absent.
        UnityPurchasing.Catalogue = new Dictionary<string, ProductMetadata> {
            { "noads", new ProductMetadata("$2.99", "No Ads", "", "USD", 2.99m) },
            { "coins_small", new ProductMetadata("$0.99", "500 Coins", "", "USD", 0.99m) }
        };
        UnityPurchasing.PaymentsApproved = false;
        ParseCloud.ReceiptsApproved = false;
        // Nulls the private static store controller and extension provider so InAppManager cannot
        // reuse the previous test's store.
        foreach (var field in new[] { "m_StoreController", "m_StoreExtensionProvider" })
            typeof(InAppManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        // A new temporary folder per test keeps saved progress from carrying into the next test;
        // Dispose deletes it recursively.
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        Console.SetOut(Log);
    }

    public void Dispose()
    {
        Host.Quit();
        Directory.Delete(Application.persistentDataPath, true);
    }
}
