/*
 * Player progress saved as JSON: how often each in-app type was bought, one counter per type,
 * added by SaveInApp on its first purchase.
 */
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class UserProgress {
    [System.Serializable]
    public class InAppCounter {
        public eInAppType InAppType;
        public int Count;
    }

    public List<InAppCounter> InAppCounters = new List<InAppCounter>();

    public void SaveInApp(InAppManager.IAP iap)
    {
        var counter = InAppCounters.Where(x => x.InAppType == iap.Type).FirstOrDefault();
        if (counter == null) {
            counter = new InAppCounter() { InAppType = iap.Type };
            InAppCounters.Add(counter);
        }
        counter.Count++;
    }
}
