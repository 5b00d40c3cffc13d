/*
 * Creates T's single instance on first access, on a new GameObject named after T; OnDestroy clears
 * it so the next access makes another.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour {
    private static T m_instance;

    public static T Instance {
        get {
            if (m_instance == null)
                m_instance = new GameObject(typeof(T).Name).AddComponent<T>();
            return m_instance;
        }
    }

    protected virtual void OnDestroy()
    {
        m_instance = null;
    }
}
