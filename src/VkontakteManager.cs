using UnityEngine;

//Only what UISocialAvatar uses: this code has no VK sign-in, so the user stays signed out
public class VkontakteManager : Singleton<VkontakteManager> {
    #region Properties
    public bool IsLoggedIn {
        get { return false; }
    }

    public string UserName {
        get;
        private set;
    }

    public Sprite UserPicture {
        get;
        private set;
    }
    #endregion

    #region Events
    public System.Action<Sprite> OnLoadUserAvatar;
    public System.Action OnLogout;
    #endregion
}
