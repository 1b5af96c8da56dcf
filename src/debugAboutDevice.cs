/*
 * Fills a text box once with device, graphics, processor and memory details from SystemInfo, plus
 * the active quality level and the GameSettings graphics flags. A button swaps between an options
 * object and that text.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class debugAboutDevice : MonoBehaviour
{

   public GameObject OptionsToHide;
   public GameObject AboutTextToShow;
   public Text       AboutText;
   
   /// <summary>
   /// True while the about text is hidden; it starts true, so the first click hides the options and
   /// shows the text. Start leaves both objects' active state as set in the scene.
   /// </summary>
   private bool bAboutHidden = true;

   private void Start()
   {
      // Built once in Start, so values that change later are not reflected until the component
      // starts again.
      StringBuilder sb = new StringBuilder();
      
      sb.AppendFormat("Device Model: {0}\n", SystemInfo.deviceModel);
      sb.AppendFormat("Device Name: {0}\n", SystemInfo.deviceName);
      sb.AppendFormat("Device Type: {0}\n", SystemInfo.deviceType);
      sb.AppendFormat("Graphics Device ID: {0}\n", SystemInfo.graphicsDeviceID);
      sb.AppendFormat("Graphics Device Name: {0}\n", SystemInfo.graphicsDeviceName);
      sb.AppendFormat("Graphics Device Type: {0}\n", SystemInfo.graphicsDeviceType);
      sb.AppendFormat("Graphics Device Vendor: {0}\n", SystemInfo.graphicsDeviceVendor);
      sb.AppendFormat("Graphics Device Version: {0}\n", SystemInfo.graphicsDeviceVersion);
      sb.AppendFormat("Graphics Mem Size: {0}\n", SystemInfo.graphicsMemorySize);
      sb.AppendFormat("Graphics Shader Level: {0}\n", SystemInfo.graphicsShaderLevel);
      sb.AppendFormat("Max Texture Size: {0}\n", SystemInfo.maxTextureSize);
      sb.AppendFormat("NPOT Support: {0}\n", SystemInfo.npotSupport);
      sb.AppendFormat("Processor Count: {0}\n", SystemInfo.processorCount);
      sb.AppendFormat("Processor Type: {0}\n", SystemInfo.processorType);
      sb.AppendFormat("Processor Frequency: {0}MHz\n", SystemInfo.processorFrequency);
      sb.AppendFormat("Supported Render Targets: {0}\n", SystemInfo.supportedRenderTargetCount);
      sb.AppendFormat("System Memory: {0}\n", SystemInfo.systemMemorySize);
      sb.AppendFormat("Operating System: {0}\n", SystemInfo.operatingSystem);
	  sb.AppendLine();
	  // GetQualityLevel returns an index into QualitySettings.names, which gives the level's
	  // display name.
	  sb.AppendFormat("Quality Level: {0}\n", QualitySettings.names[QualitySettings.GetQualityLevel()]);
	  sb.AppendFormat("Use Bloom: {0}\n", GameSettings.bEnableBloom);
	  sb.AppendFormat("Use Expensive Bloom: {0}\n", GameSettings.bUseExpensiveBloom);
	  sb.AppendFormat("Use Antialising: {0}\n", GameSettings.bEnableAntialiasing);
	  sb.AppendFormat("Use Motion Blur: {0}\n", GameSettings.bEnableMotionBlur);
	  sb.AppendFormat("Use High Quality Background: {0}\n", GameSettings.bEnableHighQualityBackground);
	  
	  AboutText.text = sb.ToString();
   }

   public void OnShowAboutClicked()
   {
	   bAboutHidden = !bAboutHidden;
	   
	   // Both objects are driven from the one flag, so they are always in opposite states after a
	   // click.
	   OptionsToHide.SetActive( bAboutHidden );
	   AboutTextToShow.SetActive( !bAboutHidden );
   }
}
