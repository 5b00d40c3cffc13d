/// <summary>
/// Data read from JSON: the address of the app's store page.
/// </summary>
[System.Serializable]
public class GarlevanData {
    public string StoreAppURL;
}
