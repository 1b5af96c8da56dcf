// The UI2Scene's options menu, which the main menu opens, with the objects UI2OptionsManager uses.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static void BuildOptionsMenu(GameObject root, UI2Manager manager)
	{
	}
}
