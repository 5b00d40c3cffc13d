/*
 * Wraps the Facebook Unity SDK in one scene component: Awake initialises the SDK, Login asks for
 * read permissions, and a successful login chains a /me request and a /me/picture request that
 * fill UserName and UserPicture. The Login callback waits in m_LoginCallback and is invoked once.
 * It gets false on a cancel or a failed /me request, and true once the name is read, when OnLogin
 * is also raised. The avatar result comes separately through OnLoadUserAvatar when its response
 * arrives. Logout polls every frame until the SDK reports logged out, then clears the cached user
 * data and raises OnLogout. SharePost first asks for publish permission only if the current token
 * lacks it.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using Facebook.Unity;
using System;
using HttpMethod = Facebook.Unity.HttpMethod;




public class FacebookManager : Singleton<FacebookManager> {
    #region Properties
    //UID пользователя
    public string UserId {
        // Fills AccessToken from the SDK's current token when none is cached, so UserId works
        // before AuthCallback has run. With no token at all it returns an empty string.
        get {
            if (AccessToken == null)
                AccessToken = Facebook.Unity.AccessToken.CurrentAccessToken;
            return AccessToken == null ? string.Empty : AccessToken.UserId;
        }
    }

    //Имя пользователя
    public string UserName {
        get;
        private set;
    }

    //Аватарка пользователя
    public Sprite UserPicture {
        get;
        private set;
    }

    //Access Token пользователя
    public AccessToken AccessToken {
        get;
        private set;
    }

    //Залогинен ли пользователь в аккаунте?
    public bool IsLoggedIn {
        // Reads the SDK state live, so it can be true while UserName and UserPicture are still
        // empty and the /me and picture requests are pending.
        get { return FB.IsLoggedIn; }
    }

    #endregion

    #region Consts
    //формат запроса для получения списка друзей, которые еще не играют в игру
    private const string m_requestFieldsInvitableFriends = "/me/invitable_friends?fields=name,picture.width(128).height(128)&limit=1000";
    #endregion

    #region Events
    public System.Action<Sprite> OnLoadUserAvatar;
    public System.Action OnLogin;
    public System.Action OnLogout;
    #endregion

    #region Fields
    /// <summary>
    /// Login requests only these read permissions. SharePost requests m_publishPermissions on its
    /// own and checks the token for its first entry.
    /// </summary>
    private readonly string[] m_readPermissions = new string[] {
        "public_profile",
        "user_friends",
        "user_games_activity"
    };

    private readonly string[] m_publishPermissions = new string[] {        
        "publish_actions"
    };

    /// <summary>
    /// The pending Login callback. Each path that resolves it invokes it and then sets it to null,
    /// so a later response cannot call it twice. A new Login before resolution replaces it.
    /// </summary>
    private Action<bool> m_LoginCallback;
    #endregion

    #region Unity

    private void Awake()
    {
        // When the SDK is already initialised, Init is skipped and InitCallback does not run, so
        // no user info is fetched from here.
        if (!FB.IsInitialized) {
            Debug.Log("FACEBOOK: Awake: Not Inited!");
            FB.Init(InitCallback, OnHideUnity, null);
        }
        else {
            Debug.Log("FACEBOOK: Awake: Inited!");
            FB.ActivateApp();
        }
    }

    #endregion

    #region Init
    private void InitCallback()
    {
        if (FB.IsInitialized) {
            Debug.Log("FACEBOOK: InitCallback: Inited!");
            // Signal an app activation App Event
            FB.ActivateApp();
            // A session already restored at init fetches user info without any Login call, so
            // m_LoginCallback is normally null and only OnLogin reports completion.
            if (FB.IsLoggedIn)
                GetUserInfoOnLogin();
        }
        else {
            Debug.LogWarning("FACEBOOK: Failed to Initialize the Facebook SDK");
        }
    }

    private void OnHideUnity(bool isGameShown)
    {
    }
    #endregion

    #region CallBacks

    private void AuthCallback(ILoginResult result)
    {
        Debug.Log("FB AuthCallback!");
        // Success is judged by FB.IsLoggedIn, not by the result object. A cancel and an error both
        // end up reporting false.
        if (FB.IsLoggedIn) {
            AccessToken = Facebook.Unity.AccessToken.CurrentAccessToken;
            GetUserInfoOnLogin();
        }
        else {
            Debug.Log("User cancelled login");
            if (m_LoginCallback != null) {
                m_LoginCallback(false);
                m_LoginCallback = null;
            }
        }
    }
    #region Login

    public void Login(Action<bool> callback)
    {
        // When the user is already logged in, no login request is made and the callback gets
        // false, the same as a cancelled login.
        if (!FB.IsLoggedIn) {
            m_LoginCallback = callback;
            FB.LogInWithReadPermissions(m_readPermissions, AuthCallback);
        }
        else if (callback != null) {
            callback(false);
        }
    }
    #endregion

    #region Logout

    public void Logout(System.Action callback)
    {
        if (FB.IsLoggedIn) {
            // The coroutine starts before FB.LogOut. It runs up to its first yield while the SDK
            // still reports logged in, then checks once per frame.
            StartCoroutine(WaitForLogout(callback));
            FB.LogOut();
        }
        else if (callback != null) {
            callback();
        }
    }

    IEnumerator WaitForLogout(System.Action callback)
    {
        while (FB.IsLoggedIn) {
            yield return null;
        }

        // Clearing happens before the callback and OnLogout, so their handlers already see an
        // empty UserName and a null AccessToken.
        ClearUserProperties();

        if (callback != null) {
            callback();
        }

        if (OnLogout != null) {
            OnLogout();
        }
    }

    #endregion

    #region Get User Info
    private void GetUserInfoOnLogin()
    {
        GetUserInfoRequest();
        // The analytics login event fires as soon as /me is requested, before its response, so it
        // is recorded even if that request fails.
        Singleton<AnalyticsManager>.Instance.EventFire(new SocialOnLoginEvent() {
            Network = SocialOnLoginEvent.eNetwork.Facebook
        });
    }

    private void GetUserInfoRequest()
    {
        FB.API("/me", HttpMethod.GET, GetUserInfoResponse);
    }

    private void GetUserInfoResponse(IGraphResult result)
    {
        Debug.Log("FB Get UserInfo!");
        // A /me error resolves the pending login as false even though the SDK stays logged in.
        // OnLogin is not raised.
        if (!string.IsNullOrEmpty(result.Error)) {
            Debug.Log("FB Get UserInfo Error: " + result.Error);
            if (m_LoginCallback != null) {
                m_LoginCallback(false);
                m_LoginCallback = null;
            }
            return;
        }
        else {
            Debug.Log("FB User: " + result.RawResult);
            var data = result.ResultDictionary;

            object name = null;
            // UserName changes only when the response has a non-null name. Otherwise the earlier
            // value stays, which is empty after a logout.
            if (data.TryGetValue("name", out name) && name != null)
                UserName = (string)name;

            // The avatar is requested before the Login callback fires, so callers get true while
            // UserPicture may still be unset.
            GetUserAvatarRequest();

            if (m_LoginCallback != null) {
                m_LoginCallback(true);
                m_LoginCallback = null;
            }

            if (OnLogin != null) {
                OnLogin();
            }
        }
    }
    #endregion

    #region Get User Avatar
    private void GetUserAvatarRequest()
    {
        Debug.Log("FB Get User Picture!");
        FB.API("/me/picture", HttpMethod.GET, GetUserAvatarResponse);
    }

    private void GetUserAvatarResponse(IGraphResult result)
    {
        // A missing texture is handled like an error: subscribers receive a null sprite and
        // UserPicture keeps its previous value.
        if (!string.IsNullOrEmpty(result.Error) || result.Texture == null)
        {
            Debug.Log("FB GetUserAvatar Error: " + result.Error);

            if (OnLoadUserAvatar != null) {
                OnLoadUserAvatar(null);
            }

            return;
        }
        Debug.Log("FB GetUserAvatar size: " + result.Texture.width + ", " + result.Texture.height);
        // The sprite covers the whole texture with a centred pivot. For example, a texture 50 wide
        // and 50 high gives Rect(0, 0, 50, 50) and pivot (0.5, 0.5).
        UserPicture = Sprite.Create(result.Texture, new Rect(0, 0, result.Texture.width, result.Texture.height), new Vector2(0.5f, 0.5f));
        if (OnLoadUserAvatar != null) {
            OnLoadUserAvatar(UserPicture);
        }
    }
    #endregion

    #region Share Post
    //https://developers.facebook.com/docs/unity/reference/current/FB.ShareLink    

    public void SharePost(string message, UnityAction<bool, string> callback)
    {
        Debug.Log("FB Share Post Start!");
        // A missing token, or one without the publish permission, triggers a publish login first.
        // Otherwise the link is shared at once.
        if (Facebook.Unity.AccessToken.CurrentAccessToken == null || !Facebook.Unity.AccessToken.CurrentAccessToken.Permissions.Contains(m_publishPermissions[0]))
        {
            FB.LogInWithPublishPermissions(m_publishPermissions, result => 
            {
                // Once permission is granted the share starts, then the cached token is refreshed
                // and user info is requested again, because this login may be the first of the
                // session.
                if (string.IsNullOrEmpty(result.Error) && !result.Cancelled) {
                    SharePostRequest(message, callback);
                    AccessToken = Facebook.Unity.AccessToken.CurrentAccessToken;
                    GetUserInfoRequest();
                    Singleton<AnalyticsManager>.Instance.EventFire(new SocialOnLoginEvent() {
                        Network = SocialOnLoginEvent.eNetwork.Facebook
                    });
                }
                else if (callback != null) {
                    // An error or a cancel is reported as false with result.Error, which can be
                    // empty when the user cancelled.
                    callback(false, result.Error);
                }
            });
        }
        else {
            SharePostRequest(message, callback);
        }
    }


    /// <summary>
    /// Share Post Request
    /// </summary>
    /// <param name="message"></param>
    /// <param name="callback"></param>
    private void SharePostRequest(string message, UnityAction<bool, string> callback)
    {

        Debug.Log("FACEBOOK: Share Post!");

        string title = Localizator.Get("fb_share_post_title");
        // The shared link is the store app URL from DataLoader. The Uri constructor throws if that
        // string is not a valid absolute URI.
        Uri uri = new Uri(Singleton<DataLoader>.Instance.GarlevanData.StoreAppURL);


        FB.ShareLink(contentURL: uri, contentTitle: title, contentDescription: message, callback: result => {
            // Outcomes are checked in order: null, error, cancelled, non-empty RawResult, empty.
            // Only a non-empty RawResult with no error and no cancel counts as success.
            if (result == null) {
                if (callback != null) {
                    callback(false, "Facebook Share Error: result is null!");
                }
                return;
            }

            if (!string.IsNullOrEmpty(result.Error)) {
                Debug.LogError("Error Response:\n" + result.Error);
                if (callback != null) {
                    callback(false, result.Error);
                }
            }
            else if (result.Cancelled) {
                Debug.LogWarning("Cancelled Response:\n" + result.RawResult);
                if (callback != null) {
                    callback(false, result.RawResult);
                }
            }
            else if (!string.IsNullOrEmpty(result.RawResult)) {
                Debug.Log("Success Response:\n" + result.RawResult);
                if (callback != null) {
                    callback(true, result.RawResult);
                }
            }
            else {
                Debug.LogWarning("Empty Response\n");
                if (callback != null) {
                    callback(false, "Facebook Share Error: empty response!");
                }
            }
        });
    }

    #endregion

    #region Clear Props
    private void ClearUserProperties()
    {
        UserName = string.Empty;
        //avatar
        if (UserPicture != null) {
            Destroy(UserPicture);
        }
        // With AccessToken null, the next UserId read fetches the SDK's current token again.
        AccessToken = null;
    }

    #endregion

    #region OnDestroy
    protected override void OnDestroy()
    {
        // Clears the user data when the manager is destroyed, so the avatar sprite is destroyed
        // along with it.
        ClearUserProperties();

        base.OnDestroy();
    }
    #endregion

    #endregion
}
