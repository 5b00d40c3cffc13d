// The start: plays the engine's part (the scene's objects, Awake/Start, frames) and the player's taps,
// one command a line from standard input.
using System;
using System.Collections.Generic;
using com.playGenesis.VkUnityPlugin;
using System.IO;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public static class Program {
    /// <summary>
    /// Sets up the save folder and the store catalogue, creates the managers and the avatar, and
    /// runs a frame. Then each input line is one command, followed by a frame and a report on the
    /// avatar, until input ends and every object is destroyed.
    /// </summary>
    public static void Main()
    {
        // DataLoader reads UserProgress.json from this folder when it wakes, so the folder is set
        // and created before any singleton exists.
        Application.persistentDataPath = Path.Combine(AppContext.BaseDirectory, "save");
        Directory.CreateDirectory(Application.persistentDataPath);
        // Keys are store-specific ids: UnityPurchasing.Initialize keeps only the configured
        // products found here and fails with NoProductsAvailable when none is, so the catalogue is
        // filled before the managers.
        UnityPurchasing.Catalogue["noads"] = new ProductMetadata("$2.99", "No Ads", "Removes the ads", "USD", 2.99m);
        UnityPurchasing.Catalogue["coins_small"] = new ProductMetadata("$0.99", "500 Coins", "A bag of coins", "USD", 0.99m);
        UnityPurchasing.Catalogue["coins_large"] = new ProductMetadata("$4.99", "3000 Coins", "A chest of coins", "USD", 4.99m);

        // Reading Instance creates the object and runs its Awake at once, because a new object is
        // active; Start waits for a frame.
        var facebook = Singleton<FacebookManager>.Instance;
        var inApps = Singleton<InAppManager>.Instance;
        var avatarObject = new GameObject("SocialAvatar");
        // The object stays inactive while its components are added, so UISocialAvatar does not
        // wake before its image, text and Animator exist; SetActive(true) then wakes them in the
        // order they were added.
        avatarObject.SetActive(false);
        var animator = avatarObject.AddComponent<Animator>();
        var avatar = avatarObject.AddComponent<UISocialAvatar>();
        avatar.imgAvatar = avatarObject.AddComponent<Image>();
        avatar.txtUserName = avatarObject.AddComponent<Text>();
        avatarObject.SetActive(true);
        Host.Frame();

        if (!inApps.IsInitialized())
            Console.WriteLine("> store: not started");
        else {
            foreach (eInAppType type in Enum.GetValues(typeof(eInAppType))) {
                var iap = inApps.GetInApp(type);
                Console.WriteLine("> in-app: " + iap.Type + ", sku " + iap.sku + ", price " + iap.Price);
            }
        }

        List<object> appFriends = null;
        string line;
        while ((line = Console.ReadLine()) != null) {
            // Splits at the first space only: "share Hello world" gives "share" and "Hello world";
            // with no space the argument is null.
            var words = line.Trim().Split(new[] { ' ' }, 2);
            var arg = words.Length > 1 ? words[1] : null;
            eInAppType inApp;
            // True only when the argument names an eInAppType member in any letter case; IsDefined
            // rejects numbers such as "7" that TryParse accepts. Without a known type, "buy" and
            // "purchased" fall through to default.
            bool known = Enum.TryParse(arg, true, out inApp) && Enum.IsDefined(typeof(eInAppType), inApp);
            switch (words[0]) {
                case "login":
                    FB.Account = arg;
                    facebook.Login(success => Console.WriteLine("> login: " + success));
                    break;
                case "share":
                    facebook.SharePost(arg, (success, result) => Console.WriteLine("> share: " + success + ", " + result));
                    break;
                case "logout":
                    facebook.Logout(() => Console.WriteLine("> logout: done"));
                    break;
                case "buy" when known:
                    inApps.BuyProductID(inApp, (success, message) => Console.WriteLine("> buy: " + success + ", " + message));
                    break;
                case "restore":
                    inApps.RestorePurchase(success => Console.WriteLine("> restore: " + success));
                    break;
                case "purchased" when known:
                    Console.WriteLine("> purchased: " + inApps.IsInAppPurchased(inApp));
                    break;
                case "friends":
                    appFriends = SocialUtils.VKDeserializeAppFriendsResponse(arg);
                    Console.WriteLine("> friends: " + (appFriends == null ? "none" : string.Join(", ", appFriends)));
                    break;
                case "users":
                    var users = SocialUtils.VKDeserializeResponse(new VKRequest() { response = arg });
                    Console.WriteLine("> users: " + (users == null ? "none" : users.Count.ToString()));
                    // Each item must be a JSON object with a whole-number id, or the casts throw.
                    foreach (Dictionary<string, object> item in users ?? new List<object>()) {
                        var user = new VKUser() { photo_50 = Field(item, "photo_50"), photo_100 = Field(item, "photo_100"), photo_200 = Field(item, "photo_200"), photo_200_orig = Field(item, "photo_200_orig") };
                        Console.WriteLine("> user: " + item["id"] + ", plays " + (appFriends != null && SocialUtils.InList(appFriends, (long)item["id"])) + ", photo '" + SocialUtils.VKGetUserUrl(user) + "'");
                    }
                    break;
                default:
                    Console.WriteLine("> unknown command: " + line);
                    break;
            }
            // Each frame moves every coroutine one step, so an answer awaited in one can show up
            // some commands later.
            Host.Frame();
            Console.WriteLine("> avatar: " + (animator.state == "Show" ? "shown" : "hidden") + ", name '" + avatar.txtUserName.text
                + "', picture " + (avatar.imgAvatar.sprite != null ? "yes" : "none"));
        }
        Host.Quit();
    }

    /// <summary>
    /// A missing key, a null or a non-string value, such as an id stored as long, gives null.
    /// </summary>
    private static string Field(Dictionary<string, object> item, string key)
    {
        object value;
        return item.TryGetValue(key, out value) ? value as string : null;
    }
}
