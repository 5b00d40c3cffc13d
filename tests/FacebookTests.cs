/*
 * Drives the Facebook manager singleton through login, logout and sharing against the FB plug-in,
 * whose Account the tests set and whose SharedLink, SharedTitle and SharedDescription they read.
 * It also checks that a UISocialAvatar follows the sign-in state through its Animator state, image
 * sprite and name text. GameTest's constructor runs first, so the plug-in starts logged out with
 * no account. Login and SharePost report through callbacks that are read straight after the call,
 * so their answers come back before the call returns, while logout needs a Host.Frame before its
 * callback runs.
 */
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FacebookTests : GameTest {
    private readonly FacebookManager m_facebook;

    public FacebookTests()
    {
        m_facebook = Singleton<FacebookManager>.Instance;
    }

    private static UISocialAvatar CreateAvatar()
    {
        var gameObject = new GameObject("SocialAvatar");
        // Unity delays Awake on an inactive object, so UISocialAvatar wakes at SetActive(true)
        // with imgAvatar and txtUserName already assigned.
        gameObject.SetActive(false);
        gameObject.AddComponent<Animator>();
        var avatar = gameObject.AddComponent<UISocialAvatar>();
        avatar.imgAvatar = gameObject.AddComponent<Image>();
        avatar.txtUserName = gameObject.AddComponent<Text>();
        gameObject.SetActive(true);
        return avatar;
    }

    private bool? Login(string account)
    {
        // Stays null if the callback has not run by the time Login returns. FB.Account picks the
        // user the plug-in signs in, and a null account gives a cancelled login.
        bool? result = null;
        FB.Account = account;
        m_facebook.Login(success => result = success);
        return result;
    }

    [Fact]
    public void LoginSignsInAndTheAvatarShowsTheUser()
    {
        var avatar = CreateAvatar();
        int logins = 0;
        // OnLogin must fire exactly once for the one successful login; the repeated login at the
        // end comes after the count is checked.
        m_facebook.OnLogin += () => logins++;

        Assert.True(Login("Ann"));

        Assert.Equal("Ann", m_facebook.UserName);
        Assert.NotEmpty(m_facebook.UserId);
        Assert.NotNull(m_facebook.UserPicture);
        Assert.Equal(1, logins);
        Assert.Contains("ANALYTICS: SocialOnLoginEvent {\"Network\":\"Facebook\"}", Log.ToString());
        Assert.Equal("Show", avatar.GetComponent<Animator>().state);
        Assert.Same(m_facebook.UserPicture, avatar.imgAvatar.sprite);
        Assert.Equal("Ann", avatar.txtUserName.text);
        // Logging in again while already signed in as the same account reports false.
        Assert.False(Login("Ann"));
    }

    [Fact]
    public void LoginWithNoAccountIsCancelled()
    {
        var avatar = CreateAvatar();

        Assert.False(Login(null));

        Assert.False(m_facebook.IsLoggedIn);
        Assert.Null(m_facebook.UserName);
        // With no login, the avatar's Animator was never given any state.
        Assert.Null(avatar.GetComponent<Animator>().state);
    }

    [Fact]
    public void AvatarShowsTheUserAtAwakeWhenAlreadySignedIn()
    {
        // Signing in before the avatar exists means OnLogin has already fired, so the avatar must
        // take the current user from the manager as it wakes.
        Login("Ann");

        var avatar = CreateAvatar();

        Assert.Equal("Show", avatar.GetComponent<Animator>().state);
        Assert.Same(m_facebook.UserPicture, avatar.imgAvatar.sprite);
        Assert.Equal("Ann", avatar.txtUserName.text);
    }

    [Fact]
    public void LogoutClearsTheUserAFrameLaterAndHidesTheAvatar()
    {
        var avatar = CreateAvatar();
        Login("Ann");
        bool done = false, loggedOut = false;
        m_facebook.OnLogout += () => loggedOut = true;

        // Logout finishes a frame later: done, OnLogout and the cleared user fields only show
        // after Host.Frame. UserName and UserId end empty rather than null, unlike the null
        // UserName of a manager that never signed in.
        m_facebook.Logout(() => done = true);
        Assert.False(done);
        Host.Frame();

        Assert.True(done);
        Assert.True(loggedOut);
        Assert.Empty(m_facebook.UserName);
        Assert.Null(m_facebook.AccessToken);
        Assert.Empty(m_facebook.UserId);
        Assert.Equal("Hide", avatar.GetComponent<Animator>().state);
        Assert.Null(avatar.imgAvatar.sprite);
        Assert.Empty(avatar.txtUserName.text);
    }

    [Fact]
    public void SharePostGetsPublishPermissionAndSharesTheStoreLink()
    {
        Login("Ann");
        bool? shared = null;
        string raw = null;

        // The share must leave publish_actions in the access token's permissions and hand the
        // plug-in the data loader's StoreAppURL, the localized title and the given text as the
        // description; the raw result carries a postId.
        m_facebook.SharePost("Hello", (success, result) => { shared = success; raw = result; });

        Assert.True(shared);
        Assert.Contains("postId", raw);
        Assert.Contains("publish_actions", m_facebook.AccessToken.Permissions);
        Assert.Equal(Singleton<DataLoader>.Instance.GarlevanData.StoreAppURL, FB.SharedLink.ToString());
        Assert.Equal(Localizator.Get("fb_share_post_title"), FB.SharedTitle);
        // Guards against Localizator.Get giving back the key itself, which would let the previous
        // assertion pass without any lookup.
        Assert.NotEqual("fb_share_post_title", FB.SharedTitle);
        Assert.Equal("Hello", FB.SharedDescription);
    }

    [Fact]
    public void SharePostWithNoAccountSharesNothing()
    {
        bool? shared = null;

        m_facebook.SharePost("Hello", (success, result) => shared = success);

        // Without an account the share fails, and FB.SharedLink stays null as GameTest left it, so
        // nothing reached the plug-in's share.
        Assert.False(shared);
        Assert.False(m_facebook.IsLoggedIn);
        Assert.Null(FB.SharedLink);
    }
}
