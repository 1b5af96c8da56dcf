// The UI2Scene's in-level screens: the level start, complete and fail menus, the pause menu and
// the HUD.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static void BuildLevelMenus(GameObject root, UI2Manager manager)
	{
	}
}
