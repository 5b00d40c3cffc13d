/// <summary>
/// Holds only a settable flag for whether purchases are initialized.
/// </summary>
public class AdsManager : Singleton<AdsManager> {
    #region Properties
    public bool PurchasesAreInitialized {
        get;
        set;
    }
    #endregion
}
