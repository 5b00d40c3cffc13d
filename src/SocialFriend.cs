/*
 * Holds one social friend's id, name, avatar sprite and picture URL.
 */
using System;
using UnityEngine;

[System.Serializable]
public class SocialFriend {

    public string Id;
    public string Name;
    public Sprite Picture;
    public string PictureURL;

}
