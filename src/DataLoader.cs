/*
 * Loads, once in Awake, the fixed data and settings from the Resources text assets GarlevanData
 * and GameSettings, and the player's progress from UserProgress.json in the persistent data
 * folder. SaveUserProgress writes that progress back over the file. Awake runs when the singleton
 * is first created, so the properties stay null until then.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Purchasing;

public class DataLoader : Singleton<DataLoader> {
    #region Consts
    private const string m_userProgressFile = "UserProgress.json";
    #endregion

    #region Properties
    public GarlevanData GarlevanData {
        get;
        private set;
    }

    public GameSettings GameSettings {
        get;
        private set;
    }

    public UserProgress UserProgress {
        get;
        private set;
    }

    //Стор, через который продается эта сборка
    public AppStore AppStore {
        get { return GameSettings.AppStore; }
    }

    private string UserProgressPath {
        get { return Path.Combine(Application.persistentDataPath, m_userProgressFile); }
    }
    #endregion

    #region Unity
    private void Awake()
    {
        GarlevanData = JsonUtility.FromJson<GarlevanData>(Resources.Load<TextAsset>("GarlevanData").text);
        GameSettings = JsonUtility.FromJson<GameSettings>(Resources.Load<TextAsset>("GameSettings").text);
        // With no saved file yet, progress starts empty.
        UserProgress = File.Exists(UserProgressPath) ? JsonUtility.FromJson<UserProgress>(File.ReadAllText(UserProgressPath)) : new UserProgress();
    }
    #endregion

    #region Save
    public void SaveUserProgress()
    {
        File.WriteAllText(UserProgressPath, JsonUtility.ToJson(UserProgress));
        Debug.Log("DATA LOADER: User progress saved: " + UserProgressPath);
    }
    #endregion
}
