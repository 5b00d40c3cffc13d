/// <summary>
/// The three kinds of in-app purchase the code tells apart.
/// </summary>
public enum eInAppType {
    NoAds,
    CoinsSmall,
    CoinsLarge
}
