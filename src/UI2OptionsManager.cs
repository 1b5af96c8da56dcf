/*
 * Binds the options screen's sliders, dropdowns and buttons to GameSettings. Awake hides the
 * standalone-only controls, shows the mobile ones, and fills the resolution, language and quality
 * lists. OnEnable and Start then copy the current settings into the controls. Most change handlers
 * save at once, but resolution and fullscreen only take effect in ApplySettings. Dropdown indices
 * are used directly as m_resolutionList indices, GameSettings language indices and QualitySettings
 * levels.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using I2.Loc;

public class UI2OptionsManager : MonoBehaviour {
	public Slider musicSlider;
	public Slider sfxSlider;
    public Dropdown resolutionDropdown;
    public Dropdown fullScreenDropdown;
    public Dropdown languageDropdown;
    public Dropdown tutorialsDropdown;
    public Dropdown qualityDropdown;

    // Buttons
    public Localize languageButtonLoc;
    public Localize tutorialsButtonLoc;
    public Localize lowPowerButtonLoc;
    public Text qualityButtonText;

    // Option groups (Standard vs Mobile builds)
    public GameObject[] standaloneBuildOptionElements;
    public GameObject[] mobileBuildOptionElements;

    // low power group
    public GameObject[] lowPowerModeElements;

    // languages
    public LocalizeDropdown languagesLocalizeDropdown;

    // quality settings
    public LocalizeDropdown qualitySettingsLocalizeDropdown;

    // helperScripts
    public DialogueResolutionChange dialogueResolutionChange;
    public AudioSource audioSourceForTestSound;

    /// <summary>
    /// A deduplicated, sorted copy of Screen.resolutions; item i here is option i in
    /// resolutionDropdown.
    /// </summary>
    private List<Resolution> m_resolutionList = new List<Resolution>();

    /// <summary>
    /// Lets the test sound play once when a drag ends rather than on every value change.
    /// </summary>
    private bool m_sfxSliderDragging = false;

    void Awake()
    {
        SetupOptionsForPlatform();

        PopulateResolutionList();
        PopulateLanguagesList();
        PopulateQualitySettingsList();
    }

    void OnEnable()
    {
        RefreshOptionVisuals();
    }

	// Use this for initialization
	void Start () {
		RefreshOptionVisuals();
	}

    void SetupOptionsForPlatform()
    {
        // Turn off controls we don't want
        foreach (GameObject go in standaloneBuildOptionElements)
        {
            if (go == null)
            {
                continue;
            }

            go.SetActive(false);
        }

        // Turn on controls we want
        foreach (GameObject go in mobileBuildOptionElements)
        {
            if (go == null)
            {
                continue;
            }

            go.SetActive(true);            
        }
    }

    // Pre-populate the resoulition list for committing the resolutions later
    // Populate the dropdown field for the resolutions
    void PopulateResolutionList()
    {
        m_resolutionList.Clear();

        int prevResX = 0;
        int prevResY = 0;
        
        foreach (Resolution res in Screen.resolutions)
        {
            // Compares only against the last kept entry, so duplicates are dropped only when they
            // are adjacent, such as sizes listed once per refresh rate.
            if (res.width == prevResX && res.height == prevResY)
            {
                continue;
            }

            // Drops sizes whose height equals four fifths of the width under integer division,
            // e.g. 1280×1024, since 1280*4/5 = 1024.
            if (res.width * 4 / 5 == res.height)
            {
                continue;
            }

            m_resolutionList.Add(res);

            prevResX = res.width;
            prevResY = res.height;
        }

        // Orders by width, then height, e.g. 1280×720, 1280×800, 1920×1080.
        m_resolutionList.Sort(
            delegate (Resolution r1, Resolution r2)
            {
                int result = r1.width.CompareTo(r2.width);
                return (result == 0) ? r1.height.CompareTo(r2.height) : result;
            }
        );

        List<string> wordList = new List<string>();

        foreach (Resolution res in m_resolutionList)
        {
            wordList.Add(string.Format("{0} x {1}",res.width,res.height));
        }

        resolutionDropdown.ClearOptions();
        resolutionDropdown.AddOptions(wordList);
    }

    void PopulateLanguagesList()
    {
        // Handles exactly one localization source; with none or several, the dropdown keeps
        // whatever options it already had.
        if (LocalizationManager.Sources.Count != 1)
        {
            return;
        }

        LanguageSource source = LocalizationManager.Sources[0];
        if (source == null)
        {
            return;
        }

        List<string> wordList = new List<string>();

        foreach (LanguageData langData in source.mLanguages)
        {
            // The source should have a term with the language name, with a translation in this language
            int langIndex = source.GetLanguageIndex(langData.Name);
            // A language whose name is no term is listed by its name, so the dropdown indices stay
            // the source's language indices.
            if (langIndex >= 0)
            {
                TermData langNameData = source.GetTermData(langData.Name);
                if (langNameData != null)
                {
                    wordList.Add(langNameData.GetTranslation(langIndex));
                }
                else
                {
                    wordList.Add(langData.Name);
                }
            }
        }

        languageDropdown.ClearOptions();
        languageDropdown.AddOptions(wordList);

    }

    // Get the quailty settings from unity and place the names in a new dropdown list
    void PopulateQualitySettingsList()
    {
        // Quality names are added in QualitySettings order, so option i is level i, which
        // OnQualityChanged passes straight on.
        qualitySettingsLocalizeDropdown._Terms.Clear();

        foreach (string setting in QualitySettings.names)
        {
            qualitySettingsLocalizeDropdown._Terms.Add(setting);
        }

        qualitySettingsLocalizeDropdown.UpdateLocalization();
    }

	void RefreshOptionVisuals ()
	{
        int langIndex = GameSettings.GetLanguageIndex();

		musicSlider.value = GameSettings.GetMusicVolume();
		sfxSlider.value = GameSettings.GetSFXVolume();

        // Option 0 means enabled or fullscreen and option 1 means disabled or windowed; the
        // handlers read the same mapping back.
        tutorialsDropdown.value = (GameSettings.GetTutorialsEnabled()) ? 0 : 1;
        languageDropdown.value = langIndex;
        fullScreenDropdown.value = (Screen.fullScreen) ? 0 : 1;
        // A screen size missing from the list falls back to option 0.
        resolutionDropdown.value = GetCurrentResolutionDropdownIndex();
        qualityDropdown.value = QualitySettings.GetQualityLevel();

        languageButtonLoc.Term = GameSettings.GetLanguageStringFromIndex(langIndex);
        tutorialsButtonLoc.Term = GameSettings.GetTutorialsEnabled() ? "UI_YES" : "UI_NO";
                

        int qs_level = QualitySettings.GetQualityLevel();
        qualityButtonText.text = QualitySettings.names[qs_level];

        // Until we have some low power mode options, hide the panel.
        foreach (GameObject go in lowPowerModeElements)
        {
            go.SetActive(false);
        }
	}

    int GetCurrentResolutionDropdownIndex()
    {
        for (int i = 0; i < m_resolutionList.Count; i++)
        {
            if (m_resolutionList[i].width == Screen.width)
            {
                if (m_resolutionList[i].height == Screen.height)
                {
                    return i;
                }
            }
        }

        return 0;
    }

    public bool GetResolutionForDropdownIndex(int index, out Resolution resolution)
    {
        // Only the upper bound is checked; past the end it returns a default Resolution and false.
        if (index >= m_resolutionList.Count)
        {
            resolution = new Resolution();
            return false;
        }

        resolution = m_resolutionList[index];
        return true;
    }

    int GetLanguageDropdownIndex(string languageName)
    {
        for (int i = 0; i < languageDropdown.options.Count; i++)
        {
            if (languageDropdown.options[i].text.CompareTo(languageName) == 0)
            {
                return i;
            }
        }

        // An unmatched name also gives 0, the same result as the first option.
        return 0;
    }

    public void OnMusicVolumeChanged(float newValue)
    {
        // At the slider's minimum, -80 is stored instead of the slider value; any other position
        // is stored as it is.
        if (newValue == musicSlider.minValue)
        {
            GameSettings.SetMusicVolume(-80f);
        }
        else
        {
            GameSettings.SetMusicVolume(newValue);
        }

        GameSettings.SaveGameSettings();
    }

	public void OnSFXVolumeChanged(float newValue)
    {
        if (newValue == sfxSlider.minValue)
        {
            GameSettings.SetSFXVolume(-80f);
        }
        else
        {
            GameSettings.SetSFXVolume(newValue);
        }

        GameSettings.SaveGameSettings();
    }    

    public void OnSFXSliderBeginDrag()
    {
        m_sfxSliderDragging = true;
    }

    public void OnSFXSliderEndDrag()
    {
        if (m_sfxSliderDragging)
        {
            audioSourceForTestSound.Play(); 
        }

        m_sfxSliderDragging = false;
    }

    public void OnTutorialsEnabledChanged()
    {
        // Unlike the button handlers, this one does not save; ApplySettings does.
        GameSettings.SetTutorialsEnabled( tutorialsDropdown.value == 0 ? true : false );
    }

    // Change the current language
    public void OnLangaugeChanged()
    {
        GameSettings.SetLanguage(languageDropdown.value);
    }

    // Save the current settings and apply resolution changes.
    public void ApplySettings()
    {
        // Saving comes first, so settings persist even in dialogs that have no resolution
        // dialogue.
        GameSettings.SaveGameSettings();
        
        // dialogueResolutionChange is only present in main menu settings dialog.
        if (dialogueResolutionChange == null)
        {
            return;
        }

        // Guards the index against a dropdown holding more options than the list.
        if (resolutionDropdown.value < m_resolutionList.Count)
        {
            Resolution resolution = m_resolutionList[resolutionDropdown.value];
            bool fullscreen = (fullScreenDropdown.value == 0) ? true : false;
            dialogueResolutionChange.RequestChangeResolution(resolution.width, resolution.height, fullscreen);
        }
    }

    public void OnLangaugeButtonClicked()
    {
        if (LocalizationManager.Sources.Count != 1)
        {
            return;
        }

        int langIndex = GameSettings.GetLanguageIndex();
        // Cycles forward and wraps, e.g. with three languages, index 2 goes to 0.
        langIndex++;

        LanguageSource source = LocalizationManager.Sources[0];

        if (langIndex >= source.mLanguages.Count)
        {
            langIndex = 0;
        }

        GameSettings.SetLanguage(langIndex);
        GameSettings.SaveGameSettings();

        RefreshOptionVisuals();
    }

    public void OnTutorialButtonClicked()
    {
        GameSettings.SetTutorialsEnabled( !GameSettings.GetTutorialsEnabled() );
        GameSettings.SaveGameSettings();

        RefreshOptionVisuals();
    }

    public void OnLowPowerButtonClicked()
    {
    }
        
    public void OnQualityChanged()
    {
        GameSettings.SetQualitySettings(qualityDropdown.value);
        GameSettings.SaveGameSettings();

        RefreshOptionVisuals();
    }

    public void OnQualityButtonClicked()
    {
        // Wraps from the last level to 0, e.g. with 6 names at level 5, 6 <= 6 sets level 0.
        if (QualitySettings.names.Length <= (QualitySettings.GetQualityLevel() + 1))
        {
            GameSettings.SetQualitySettings(0);
        }
        else
        {
            GameSettings.SetQualitySettings(QualitySettings.GetQualityLevel() + 1);
        }
        GameSettings.SaveGameSettings();

        RefreshOptionVisuals();
    }
}
