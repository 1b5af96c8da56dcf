using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.IO;

public class GameSettingsAutoSelector : MonoBehaviour
{
	public GameSettingsAutoSetupParameters Parameters;
    public TextAsset PackagedSettings;
    public int PackageVersion = 0;

    // Device description sent to the configuration server
    [System.Serializable]
    private class DownloadParametersReq
    {
        /// <summary>
        /// Field initializers capture device information each time a request object is built.
        /// </summary>
        public string id = SystemInfo.deviceUniqueIdentifier;
        public string device = SystemInfo.deviceModel;
        public string graphicsDevice = SystemInfo.graphicsDeviceName;
        public string graphicsVendor = SystemInfo.graphicsDeviceVendor;
        public string os = SystemInfo.operatingSystem;
    }

    public static string SERVER_URL = "http://www.config-server.example:20000";

    [System.Serializable]
    public class PlatformConfig
    {
        public int version = 0;
        public PlatformConfigEntry[] devices;
    }

    [System.Serializable]
    public class PlatformConfigEntry
    {
        public int version = 0;
        public string device = string.Empty;
        public string graphicsDevice = string.Empty;
        public string graphicsVendor = string.Empty;
        public int qualitySettingIndex = 1;
        public bool useLargeHUD = false;
        public int frameRate = 60;
    }

    // Use this for initialization
    void Start()
    {
        ApplyAutoSetupParameters();

        StartCoroutine(DoDownloadParameters());
    }

    // Calls the server for updated parameters, saves them and applies them
    IEnumerator DoDownloadParameters()
    {
        // The loop runs once only, because the yield break ends the coroutine after the first
        // attempt.
        while (true)
        {
            string postdata = JsonUtility.ToJson(new DownloadParametersReq());
    
            UnityWebRequest req = UnityWebRequest.Put(string.Format("{0}/getplatformconfig", SERVER_URL), postdata);
            req.SetRequestHeader("Content-Type", "application/json");
            yield return req.Send();

            // Network errors only log. The settings already applied stay in effect.
            if (!req.isError)
            {
                // Save the results to file
                try
                {
                    Debug.Log(req.downloadHandler.text);
                    PlatformConfigEntry platformConfigEntry = JsonUtility.FromJson<PlatformConfigEntry>(req.downloadHandler.text);

                    // This will be empty if the server had nothing good for us
                    if (platformConfigEntry != null && string.IsNullOrEmpty(platformConfigEntry.device) == false)
                    {
                        // Stamp the entry with the packaged version so the saved settings are used over the packaged ones
                        platformConfigEntry.version = PackageVersion;
                        string SAPPath = Application.persistentDataPath + "/auto_setup_parameters.json";
                        File.WriteAllText(SAPPath, JsonUtility.ToJson(platformConfigEntry));

                        // Force a new read of the parameters - and set up the game
                        Debug.LogFormat("Downloaded new setup parameters - reconfiguring");
                        // This re-runs the full chain: guesses, then packaged list, then the saved
                        // file just written.
                        ApplyAutoSetupParameters();
                    }
                }
                catch(System.Exception exception)
                {
                    Debug.LogFormat("Exception loading downloaded auto config parameters: {0}", exception.Message);
                }
            }
            else
            {
                Debug.LogFormat("Error downloading auto config parameters: {0}", req.error);
            }

            req.Dispose();
            yield break;
        }
    }

    void ReadPackagedDeviceList()
    {
        try
        {
            if (PackagedSettings != null)
            {
                Debug.LogFormat("Checking for packaged settings");
                PlatformConfig packagedPlatformConfig = JsonUtility.FromJson<PlatformConfig>(PackagedSettings.text);

                // We attempt a match on the device model and graphics chip (specified first)
                string deviceModel = SystemInfo.deviceModel;
                string graphicsChip = SystemInfo.graphicsDeviceName;
                string graphicsVendor = SystemInfo.graphicsDeviceVendor;
                PlatformConfigEntry foundEntry = null;

                // Only entries for this device model count. An exact chip-and-vendor match
                // replaces the fallback, and a later exact match wins.
                for (int i = 0; i < packagedPlatformConfig.devices.Length; i++)
                {
                    if (packagedPlatformConfig.devices[i].device == deviceModel)
                    {
                        // If this device entry has no specified graphics chip, then it is our fallback - otherwise, look for a full match
                        if (packagedPlatformConfig.devices[i].graphicsDevice == string.Empty)
                        {
                            // We specifically look first for no found entry - if for some reason, we have the setting appear multiple times, we don't want the last one to be the only fallback, first should be fine
                            if (foundEntry == null)
                            {
                                foundEntry = packagedPlatformConfig.devices[i];
                            }
                        }
                        else
                        {
                            if (packagedPlatformConfig.devices[i].graphicsDevice == graphicsChip &&
                               packagedPlatformConfig.devices[i].graphicsVendor == graphicsVendor)
                            {
                                foundEntry = packagedPlatformConfig.devices[i];
                            }
                        }
                    }
                }

                // With no match, the guessed parameters stay in place.
                if (foundEntry != null)
                {
                    Debug.LogFormat("Packaged settings found for device {0}/{1}/{2}", foundEntry.device, foundEntry.graphicsDevice, foundEntry.graphicsVendor);
                    Parameters.qualitySettingIndex = foundEntry.qualitySettingIndex;
                    Parameters.useLargeHud = foundEntry.useLargeHUD;
                    Parameters.frameRate = foundEntry.frameRate;
                }
                else
                {
                    Debug.LogFormat("No packaged settings found");
                }
            }
        }
        catch(System.Exception exception)
        {
            Debug.LogFormat("Exception loading packaged settings: {0}", exception.Message);
        }
    }

    // After having loaded the packaged settings, we then check to see if we have any saved settings, and use those
    void ReadSavedDeviceSettings()
    {
        // Get the path of the file 
        string SAPPath = Application.persistentDataPath + "/auto_setup_parameters.json";
        Debug.LogFormat("Checking for saved settings at {0}", SAPPath);

        // Read the file
        if (File.Exists(SAPPath))
        {
            try
            {
                string rawJson = File.ReadAllText(SAPPath);
                PlatformConfigEntry savedJson = JsonUtility.FromJson<PlatformConfigEntry>(rawJson);

                // If current, use it
                if (savedJson.version >= PackageVersion)
                {
                    Debug.LogFormat("Up to date saved settings found");
                    Parameters.qualitySettingIndex = savedJson.qualitySettingIndex;
                    Parameters.useLargeHud = savedJson.useLargeHUD;
                    Parameters.frameRate = savedJson.frameRate;
                }
            }
            catch (System.Exception exception)
            {
                Debug.LogFormat("Exception loading saved settings: {0}", exception.Message);
            } 
        }
    }
	
    /// <summary>
    /// The order matters, because each later source overrides the earlier one: guess, then packaged
    /// list, then saved file.
    /// </summary>
    private void ApplyAutoSetupParameters()
    {
        GuessParameters();        
        ReadPackagedDeviceList();        
        ReadSavedDeviceSettings();

        GameSettings.SetQualitySettings(Parameters.qualitySettingIndex);
		GameSettings.SetUseLargeHUD( Parameters.useLargeHud );
		Application.targetFrameRate = Parameters.frameRate;
    }

    private void GuessParameters()
    {
        // A new object replaces the current parameters on every apply, so earlier downloaded
        // values don't carry over.
        Parameters = new GameSettingsAutoSetupParameters();
        Parameters.useLargeHud = false;
        Parameters.qualitySettingIndex = GetQualityIndexForName("MobileMedium");
        Parameters.frameRate = 60;

        // When the dpi is unknown (0), the HUD stays normal size.
        if ((int)Screen.dpi > 0)
        {
            // The screen width in inches. For example, 1080 pixels at 400 dpi gives 2.7, which means
            // a large HUD.
            float iPhonePhysicalScreenHeight = Screen.width / Screen.dpi;
            Parameters.useLargeHud = iPhonePhysicalScreenHeight < 7.5f;
        }
        Parameters.frameRate = 60;
        Parameters.qualitySettingIndex = GetQualityIndexForName("MobileMedium");
    }

    private int GetQualityIndexForName(string qualityName)
    {
        for (int i = 0; i < QualitySettings.names.Length; i++)
        {
            if (QualitySettings.names[i].Equals(qualityName))
            {
                return i;
            }
        }

        // If no quality level has this name, index 4 is returned.
        return 4;
    }

    // Here for us to debug this thing if we need to
    void OnServerRequestAutoSetupParametersCompleted()
    {

    }

    // Here for us to debug this thing if we need to
    void OnServerRequestAutoSetupParametersFailed()
    {

    }

    public class GameSettingsAutoSetupParameters
    {
        public int qualitySettingIndex;
        public bool useLargeHud;
        public int frameRate;
    }    
}
