using UnityEngine;
using System;
using System.Collections.Generic;
using com.playGenesis.VkUnityPlugin.MiniJSON;

/// <summary>
/// Static helpers for VK user data and MiniJSON replies.
/// </summary>
public class SocialUtils
{
    //получение одной из доступных URL строк аватара пользователя ВК
    public static string VKGetUserUrl(com.playGenesis.VkUnityPlugin.VKUser user)
    {
        //нарезки разных размеров могут присутствовать все, или не присутствовать ни одна
        //отдаем самую маленькую (оптимальную для наших задач доступную, оригиналы пока не отдаем)
        if (!string.IsNullOrEmpty(user.photo_50))
            return user.photo_50;

        if (!string.IsNullOrEmpty(user.photo_100))
            return user.photo_100;

        if (!string.IsNullOrEmpty(user.photo_200))
            return user.photo_200;

        if (!string.IsNullOrEmpty(user.photo_200_orig))
            return user.photo_200_orig;

        // Empty string, not null, when the user has no photo at any size.
        return string.Empty;
    }

    //проверяется наличие id в переданном списке
    public static bool InList(List<object> list, Int64 id)
    {
        for (int i = 0; i < list.Count; i++)
        {
            // Converted by value, so any numeric JSON type matches. A non-numeric entry throws.
            Int64 cur = Convert.ToInt64(list[i]);
            if (cur == id)
                return true;
        }

        return false;
    }

    //десериализация ответа Unity SDK: получили список в корне response
    public static List<object> VKDeserializeResponse(com.playGenesis.VkUnityPlugin.VKRequest request)
    {
        // Returns null for unparsable JSON or a missing key, so callers must check for null.
        var dict = Json.Deserialize(request.response) as Dictionary<string, object>;
        if (dict == null)
            return null;

        if (!dict.ContainsKey("response"))
        {
            Debug.LogError("VK: Response does not contains /response/");
            return null;
        }

        // A direct cast, so a non-object "response" throws. The null check only catches a JSON
        // null.
        var response = (Dictionary<string, object>)dict["response"];
        if (response == null)
            return null;

        if (!response.ContainsKey("items"))
        {
            Debug.LogError("VK: Response does not contains /items/");
            return null;
        }

        // Throws if "items" is not a list.
        return (List<object>)response["items"];
    }

    //десериализация ответа VK API: список пользователей с приложением
    public static List<object> VKDeserializeAppFriendsResponse(string response)
    {
        var dict = Json.Deserialize(response) as Dictionary<string, object>;
        if (dict == null)
        {
            Debug.LogError("VK get App Friends: app users not found!");
            return null;
        }

        if (!dict.ContainsKey("response"))
        {
            Debug.LogError("VK get App Friends: response is null!");
            return null;
        }

        // Here "response" itself is the list, not an object wrapping "items".
        var list = dict["response"] as List<object>;
        if (list == null)
        {
            Debug.LogError("VK get App Friends: cant cast list!");
            return null;
        }

        return list;
    }
}
