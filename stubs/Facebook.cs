// Stand-in for the Facebook SDK (Facebook.Unity), a sign-in service: its login dialog signs in the account
// (a name) that the host or a test gives in FB.Account, or is cancelled when none is given.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity {
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET }

    public interface IResult {
        string Error { get; }
        string RawResult { get; }
        bool Cancelled { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult { }

    public interface IShareResult : IResult { }

    public interface IGraphResult : IResult {
        Texture2D Texture { get; }
    }

    internal class Result : ILoginResult, IShareResult, IGraphResult {
        public string Error { get; set; }
        public string RawResult { get; set; }
        public bool Cancelled { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; }
        public Texture2D Texture { get; set; }
    }

    public class AccessToken {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string UserId { get; internal set; }
        internal string UserName { get; set; }
        public List<string> Permissions { get; internal set; }
    }

    public static class FB {
        //the account that the login dialog signs in
        public static string Account;
        //the last link shared, with its title and description
        public static Uri SharedLink;
        public static string SharedTitle, SharedDescription;

        private static int m_posts;

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity, string authResponse)
        {
            // Here Init finishes at once and calls onInitComplete before returning; onHideUnity is
            // never called, unlike the real SDK, which calls it as its dialogs cover or uncover
            // the game.
            IsInitialized = true;
            onInitComplete();
        }

        /// <summary>
        /// Does nothing here; the real call logs an app activation to Facebook.
        /// </summary>
        public static void ActivateApp() { }

        public static void LogOut() { AccessToken.CurrentAccessToken = null; }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback) { LogIn(permissions, callback); }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback) { LogIn(permissions, callback); }

        /// <summary>
        /// No dialog is shown here: FB.Account is signed in at once, before the call returns, and
        /// an empty Account gives a cancelled result. The user id joins the name's character codes,
        /// so "ab" gives "9798".
        /// </summary>
        private static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            if (string.IsNullOrEmpty(Account)) {
                callback(new Result() { Cancelled = true });
                return;
            }

            var token = AccessToken.CurrentAccessToken;
            if (token == null || token.UserName != Account) {
                token = new AccessToken() {
                    UserId = string.Concat(Account.Select(c => (int)c)),
                    UserName = Account,
                    Permissions = new List<string>()
                };
            }
            token.Permissions = token.Permissions.Union(permissions).ToList();
            AccessToken.CurrentAccessToken = token;
            callback(new Result());
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            var token = AccessToken.CurrentAccessToken;
            if (token == null) {
                callback(new Result() { Error = "Not signed in" });
            }
            else if (query == "/me") {
                callback(new Result() {
                    RawResult = "{\"id\":\"" + token.UserId + "\",\"name\":\"" + token.UserName + "\"}",
                    ResultDictionary = new Dictionary<string, object>() { { "id", token.UserId }, { "name", token.UserName } }
                });
            }
            else if (query == "/me/picture") {
                callback(new Result() { Texture = new Texture2D(50, 50) });
            }
            else {
                callback(new Result() { Error = "Unknown query: " + query });
            }
        }

        public static void ShareLink(Uri contentURL, string contentTitle, string contentDescription, Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            var token = AccessToken.CurrentAccessToken;
            Result result;
            if (token == null || !token.Permissions.Contains("publish_actions")) {
                result = new Result() { Error = "publish_actions permission required" };
            }
            else {
                SharedLink = contentURL;
                SharedTitle = contentTitle;
                SharedDescription = contentDescription;
                Debug.Log("FB STAND-IN: Shared: " + contentURL + ", title: " + contentTitle + ", description: " + contentDescription);
                result = new Result() { RawResult = "{\"postId\":\"" + token.UserId + "_" + (++m_posts) + "\"}" };
            }

            if (callback != null)
                callback(result);
        }
    }
}
