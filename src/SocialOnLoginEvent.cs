/// <summary>
/// Names the social network of a login; only Facebook is listed.
/// </summary>
public class SocialOnLoginEvent {
    public enum eNetwork {
        Facebook
    }

    public eNetwork Network;
}
