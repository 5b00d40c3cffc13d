/*
 * Shows the logged-in user's avatar and name through the Animator's Show and Hide states. Awake
 * subscribes to the avatar and logout events of both the Facebook and the VK managers, then fills
 * the view from Facebook if logged in, otherwise from VK. OnDestroy removes those subscriptions.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISocialAvatar : MonoBehaviour
{

    public Image imgAvatar;
    public Text txtUserName;

    /// <summary>
    /// Must be on the same GameObject, since Show and Hide play states on it.
    /// </summary>
    private Animator m_anim;

    private FacebookManager m_fbManager;
    private VkontakteManager m_vkManager;

    private void Awake()
    {
        m_anim = GetComponent<Animator>();
        m_fbManager = Singleton<FacebookManager>.Instance;
        m_fbManager.OnLoadUserAvatar += OnLoadAvatar;
        m_fbManager.OnLogout += OnLogout;

        m_vkManager = Singleton<VkontakteManager>.Instance;
        m_vkManager.OnLoadUserAvatar += OnLoadAvatar;
        m_vkManager.OnLogout += OnLogout;

        if (m_fbManager.IsLoggedIn) {
            imgAvatar.sprite = m_fbManager.UserPicture;
            txtUserName.text = m_fbManager.UserName;
            Show();
        }
        else if (m_vkManager.IsLoggedIn) {
            imgAvatar.sprite = m_vkManager.UserPicture;
            txtUserName.text = m_vkManager.UserName;
            Show();
        }
    }

    private void OnLogout()
    {
        Hide();
        imgAvatar.sprite = null;
        txtUserName.text = string.Empty;
    }

    private void OnLoadAvatar(Sprite sprite)
    {
        imgAvatar.sprite = sprite;
        // The name comes from whichever manager is logged in, checking Facebook first, not
        // necessarily from the manager that raised the event.
        txtUserName.text = GetUserName();
        Show();
    }

    private string GetUserName()
    {
        if(m_fbManager.IsLoggedIn) {
            return m_fbManager.UserName;
        }
        
        if(m_vkManager.IsLoggedIn) {
            return m_vkManager.UserName;
        }
        return string.Empty;
    }

    private void Show()
    {
        m_anim.Play("Show");
    }

    private void Hide()
    {
        m_anim.Play("Hide");
    }

    private void OnDestroy()
    {
        // Each handler is removed before the reference is dropped, so the managers no longer call
        // back into a destroyed component.
        if(m_fbManager != null) {
            m_fbManager.OnLoadUserAvatar -= OnLoadAvatar;
            m_fbManager.OnLogout -= OnLogout;
            m_fbManager = null;
        }

        if(m_vkManager != null) {
            m_vkManager.OnLoadUserAvatar -= OnLoadAvatar;
            m_vkManager.OnLogout -= OnLogout;
            m_vkManager = null;
        }
    }
}
