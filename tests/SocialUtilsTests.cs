/*
 * Checks the static VK helpers in SocialUtils on hand-built users and JSON text parsed with
 * MiniJSON; unlike the other test classes, it does not derive from GameTest.
 */
using System.Collections.Generic;
using com.playGenesis.VkUnityPlugin;
using com.playGenesis.VkUnityPlugin.MiniJSON;
using Xunit;

public class SocialUtilsTests {
    /// <summary>
    /// Wraps raw text as the response of a VKRequest, which is the input VKDeserializeResponse
    /// takes.
    /// </summary>
    private static List<object> Response(string text) => SocialUtils.VKDeserializeResponse(new VKRequest() { response = text });

    [Fact]
    public void VKGetUserUrlGivesTheFirstPhotoPresent()
    {
        // photo_100 wins over photo_200 when both are set; with no photo at all the result is an
        // empty string, not null.
        Assert.Equal("100", SocialUtils.VKGetUserUrl(new VKUser() { photo_100 = "100", photo_200 = "200" }));
        Assert.Equal("orig", SocialUtils.VKGetUserUrl(new VKUser() { photo_200_orig = "orig" }));
        Assert.Empty(SocialUtils.VKGetUserUrl(new VKUser()));
    }

    [Fact]
    public void InListFindsAnIdAmongJsonNumbers()
    {
        // MiniJSON yields whole numbers as long, as the 6L below shows, so InList has to match the
        // int 25 against a boxed long 25.
        var list = (List<object>)Json.Deserialize("[7, 25, 300]");

        Assert.True(SocialUtils.InList(list, 25));
        Assert.False(SocialUtils.InList(list, 26));
    }

    [Fact]
    public void VKDeserializeResponseGivesTheItems()
    {
        // Items come from response.items. Text that is not JSON, a top-level array, an error
        // object, or a response without items all give null.
        var items = Response("{\"response\":{\"count\":2,\"items\":[{\"id\":5},{\"id\":6}]}}");

        Assert.Equal(2, items.Count);
        Assert.Equal(6L, ((Dictionary<string, object>)items[1])["id"]);
        Assert.Null(Response("not json"));
        Assert.Null(Response("[1]"));
        Assert.Null(Response("{\"error\":{\"error_code\":5}}"));
        Assert.Null(Response("{\"response\":{\"count\":0}}"));
    }

    [Fact]
    public void VKDeserializeAppFriendsResponseGivesTheList()
    {
        // Here response is itself the array; malformed text, an error with no response, or a
        // response that is an object all give null.
        Assert.Equal(new List<object> { 1L, 2L }, SocialUtils.VKDeserializeAppFriendsResponse("{\"response\":[1,2]}"));
        Assert.Null(SocialUtils.VKDeserializeAppFriendsResponse("{oops"));
        Assert.Null(SocialUtils.VKDeserializeAppFriendsResponse("{\"error\":1}"));
        Assert.Null(SocialUtils.VKDeserializeAppFriendsResponse("{\"response\":{}}"));
    }
}
