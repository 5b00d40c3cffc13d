/*
 * Logs each analytics event as its type name followed by its JSON form.
 */
using UnityEngine;

public class AnalyticsManager : Singleton<AnalyticsManager> {
    #region Events
    public void EventFire(object analyticsEvent)
    {
        Debug.Log("ANALYTICS: " + analyticsEvent.GetType().Name + " " + JsonUtility.ToJson(analyticsEvent));
    }
    #endregion
}
