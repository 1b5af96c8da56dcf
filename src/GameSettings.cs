/*
 * Central store for player settings: static graphics flags, plus volume, tutorial and language
 * settings passed on to an AudioMixer, TutorialManager and the I2 localization manager. The first
 * instance to run Start becomes the shared Instance, then loads the saved JSON file and pushes it
 * back through the setters, several of which do nothing while Instance is null. Setting the level
 * through SetQualitySettings also recomputes the graphics flags from the level's name.
 * SaveGameSettings stores volumes, tutorials and language, not graphics or HUD flags.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;
using I2.Loc;

using System.IO;

public class GameSettings : MonoBehaviour
{
	/// <summary>
	/// Set by the first instance's Start; static methods check it and either return early or return
	/// a default while it is null.
	/// </summary>
	public static GameSettings Instance;

    public enum Difficulty
    {
        Normal,
        Hard
    }

	/// <summary>
	/// All of these except bLargeHud are overwritten together by PostQualitySettingsChanged; the
	/// values here hold only until it first runs.
	/// </summary>
	public static bool bEnableBloom = true;
	public static bool bUseExpensiveBloom = true;
	public static bool bEnableMotionBlur = false;
	public static bool bEnableAntialiasing = true;
	public static bool bLargeHud = false;
	public static bool bEnableHighQualityBackground = true;
	
	public AudioMixer audioMix;
	
	// Use this for initialization
	void Start ()
	{
		// Later instances still load and restore settings but leave Instance pointing at the
		// first.
		if ( Instance == null )
		{
			Instance = this;
		}
		
		GameSettingsData data;
		// Load before restore: the saved values reach the mixer and TutorialManager only through
		// setters that need Instance, which is set just above.
		LoadGameSettings(out data);
		
		RestoreGameSettings(data);
	}
	
    public static Difficulty GetGameDifficulty() {
        return Difficulty.Normal;
    }

    public static bool GetHighQualityBackground() {
        return bEnableHighQualityBackground;
    }

	public static void SetUseLargeHUD( bool largeHUD )
	{
		GameSettings.bLargeHud = largeHUD;
	}
	
    public static bool GetUseLargeHUD() 
	{
        return bLargeHud;
	}

    public static void SetMusicVolume( float newValue )
	{
		if ( Instance == null )
		{

			return;
		}
		
        if( Instance.audioMix )
        {
            // Passed unchanged to the exposed mixer parameter, with no scaling.
            Instance.audioMix.SetFloat( "MusicVolume", newValue );
        }
	}
	
    public static float GetMusicVolume() {
		
		// Stays 0 when there is no Instance or mixer.
		float value = 0;
		if ( Instance && Instance.audioMix ) {
			Instance.audioMix.GetFloat( "MusicVolume", out value );
		} 
		
		return value;
	}
	
    public static void SetSFXVolume( float newValue ) {
		
		if ( Instance == null ) {
			return;
		}

		if ( Instance.audioMix ) {
			// Game and menu effects get one shared value, so reading the menu parameter alone, as
			// GetSFXVolume and SaveGameSettings do, recovers it.
			Instance.audioMix.SetFloat( "GameSFXVolume", newValue );
			Instance.audioMix.SetFloat( "MenuSFXVolume", newValue );
		} 
	}
	
    public static float GetSFXVolume() {
		float value = 0;
		if ( Instance && Instance.audioMix ) {
			Instance.audioMix.GetFloat( "MenuSFXVolume", out value );
		} 
		
		return value;
	}
	
	public static void SetTutorialsEnabled( bool tutorialsEnabled )
	{
		if ( Instance == null )
		{

			return;
		}
		
        TutorialManager.m_tutorialsEnabled = tutorialsEnabled;
	}
	
    public static bool GetTutorialsEnabled() 
	{
		if ( Instance == null )
		{
			return true;
		}
		
        return TutorialManager.m_tutorialsEnabled;
	}
	
	public static void SetLanguage( int languageIdx )
	{
		if ( Instance == null )
		{
			return;
		}
		
		// Index lookups assume exactly one localization source; with none or several, the call is
		// ignored.
		if ( LocalizationManager.Sources.Count != 1 )
		{
			return;
		} 
		
		LanguageSource source = LocalizationManager.Sources[0];
		if ( source == null )
		{
			return;
		}
		
		// Indices at or past the language count are ignored.
		if ( source.mLanguages.Count <= languageIdx )
		{
			return;
		}
		
		string langString = source.GetLanguages()[languageIdx];
		
		// Switches only when the language differs and the manager reports it as available.
		if ( LocalizationManager.CurrentLanguage != langString )
		{
		
			if ( LocalizationManager.HasLanguage( langString, true, true ) )
			{
				LocalizationManager.CurrentLanguage = langString;     
			}
		}
	}
	
	public static void SetLanguageFromString( string language )
	{
		// Needs no Instance and no single source; the name is checked directly against the
		// localization manager.
		if ( LocalizationManager.CurrentLanguage != language ) {

			if ( LocalizationManager.HasLanguage( language, true, true ) ) {
				LocalizationManager.CurrentLanguage = language;     
			}
		}
	}
	
	public static int GetLanguageIndex()
	{
		return GetLanguageIndexFromString(LocalizationManager.CurrentLanguage);
	}
	
	public static int GetLanguageIndexFromString( string languageStr )
	{
		if ( Instance == null )
		{
            // Falls back to index 0 whenever the instance or single source is missing.
            return 0;
		}
		
		if ( LocalizationManager.Sources.Count != 1 )
		{
            return 0;
		}
		
		LanguageSource source = LocalizationManager.Sources[0];
		if ( source == null )
		{
            return 0;
		}
		
		return source.GetLanguageIndex( languageStr, true );
	}
	
	public static string GetLanguageStringFromIndex( int index ) {
		if ( Instance == null ) {
			// An empty string is returned for any missing prerequisite or out-of-range index.
			return String.Empty;
		}
		
		if ( LocalizationManager.Sources.Count != 1 ) {
			return String.Empty;
		}
		
		LanguageSource source = LocalizationManager.Sources[0];
		if ( source == null ) {
			return String.Empty;
		}

		if ( source.mLanguages.Count <= index ) {
			return String.Empty;
		}

		return source.mLanguages[index].Name;
	}

	public static void SetQualitySettings( int value )
	{
		QualitySettings.SetQualityLevel( value );
		// Recomputing right after the change keeps the flags matched to the active level when it
		// is set through here.
		PostQualitySettingsChanged();
	}
	
	public static int GetQualitySettings()
	{
		return QualitySettings.GetQualityLevel();
	}
	
	public static void PostQualitySettingsChanged()
	{
		
		int currentQualityLevel = QualitySettings.GetQualityLevel();
		
		// Flags are chosen by the level's name, not its index, and an unlisted name falls to
		// default with everything off. Example: UI_HIGH turns all five on, MobileHigh turns on
		// bloom and antialiasing with the cheaper bloom, and the Medium tiers keep only the high
		// quality background.
		switch ( QualitySettings.names[currentQualityLevel] ) {
		case "MobileLow":
		{
			bEnableBloom = false;
			bEnableAntialiasing = false;
			bUseExpensiveBloom = false;
			bEnableMotionBlur = false;
			bEnableHighQualityBackground = false;
		}
		break;
		
		case "MobileMedium":
		{
			bEnableBloom = false;
			bEnableAntialiasing = false;
			bUseExpensiveBloom = false;
			bEnableMotionBlur = false;
			bEnableHighQualityBackground = true;
		}
		break;

		case "MobileHigh":
		{
			bEnableBloom = true;
			bEnableAntialiasing = true;
			bUseExpensiveBloom = false;
			bEnableMotionBlur = false;
			bEnableHighQualityBackground = true;
		}
		break;
		
		case "UI_LOW":
		{
			bEnableBloom = false;
			bEnableAntialiasing = false;
			bUseExpensiveBloom = false;
			bEnableMotionBlur = false;
			bEnableHighQualityBackground = false;
		}
		break;
		
		case "UI_MEDIUM":
		{
			bEnableBloom = false;
			bEnableAntialiasing = false;
			bUseExpensiveBloom = false;
			bEnableMotionBlur = false;
			bEnableHighQualityBackground = true;
		}
		break;
		
		case "UI_HIGH":
		{
			bEnableBloom = true;
			bEnableAntialiasing = true;
			bUseExpensiveBloom = true;
			bEnableMotionBlur = true;
			bEnableHighQualityBackground = true;
		}
		break;

		default:
		{
			bEnableBloom = false;
			bEnableAntialiasing = false;
			bUseExpensiveBloom = false;
			bEnableMotionBlur = false;
			bEnableHighQualityBackground = false;
		}
		break;
		}
	}

	public static void SaveGameSettings()
	{
		if ( Instance == null )
		{
			return;
		}

		// The constructor's language default is overwritten below, so the system language plays no
		// part when saving.
		GameSettingsData data = new GameSettingsData();
		
		float value = 0;
		Instance.audioMix.GetFloat( "MusicVolume", out value );
		data.musicVolume = value;
		
		float sfxLevel =0 ;
		Instance.audioMix.GetFloat("MenuSFXVolume", out sfxLevel);
		data.sfxVolume = sfxLevel;
		data.tutorialsEnabled = TutorialManager.m_tutorialsEnabled;
		data.language = LocalizationManager.CurrentLanguage;

        // Write the data to a file
		string path = Application.persistentDataPath + "/settings.nss";
        if ( File.Exists( path ) )
        {
            File.Delete( path );
        }

		File.WriteAllText( path, JsonUtility.ToJson( data ) );
	}
	
	public static void LoadGameSettings( out GameSettingsData data )
	{
		// Starts as defaults (zero volumes, tutorials on, language from the system) and is
		// replaced only by a successfully parsed file.
		GameSettingsData loadedData = new GameSettingsData();
		
		if ( Instance == null )
		{
			data = loadedData;
		}
		
		// Find the file
		string path = Application.persistentDataPath + "/settings.nss";
		// A missing file, a read error or bad JSON all leave the defaults; errors are logged, not
		// thrown.
		if ( File.Exists( path ) )
		{
			try
			{
				// Open the file
				string json = File.ReadAllText( path );
			
				// Extract the data
				GameSettingsData fileData = JsonUtility.FromJson<GameSettingsData>( json );
				if ( fileData != null )
				{
					loadedData = fileData;
				}
			}
			catch (Exception exception)
			{
				Debug.Log( "Failed to load game settings: " + exception.Message );
			}
		}

		data = loadedData;
	}

	public static void RestoreGameSettings( GameSettingsData data )
	{
		// Each setter applies its own guards, so values are silently dropped when the instance or
		// mixer is missing.
		GameSettings.SetMusicVolume( data.musicVolume );
		GameSettings.SetSFXVolume( data.sfxVolume );
		GameSettings.SetTutorialsEnabled( data.tutorialsEnabled );
		GameSettings.SetLanguageFromString( data.language );
	}
}

[System.Serializable]
public class GameSettingsData
{
	public float		musicVolume;
	public float		sfxVolume;
	public bool			tutorialsEnabled = true;
	public string		language = String.Empty;
	
	public GameSettingsData() {
		// The default language follows the device for French, German, Spanish, Italian and
		// Russian, and is English otherwise.
		switch ( Application.systemLanguage ) {
		case SystemLanguage.French:
			language = "French";
			break;
		case SystemLanguage.German:
			language = "German";
			break;
		case SystemLanguage.Spanish:
			language = "Spanish";
			break;
		case SystemLanguage.Italian:
			language = "Italian";
			break;
		case SystemLanguage.Russian:
			language = "Russian";
			break;
		case SystemLanguage.English:
			language = "English";
			break;
		default:
			language = "English";
			break;
		}
	}
};
