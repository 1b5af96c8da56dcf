/*
 * Shows the current weapon's icon and an ammo bar. Start caches two stacked icon images and the
 * fill bar's starting width. Update polls gun.instance each frame. On a weapon change it puts the
 * new weapon's sprite on the back icon and cross-fades the two icons over 0.2 seconds. It then
 * eases the bar toward value / max. The fill width is applied even when there is no gun, so the
 * bar holds its last value.
 */
using UnityEngine;
using UnityEngine.UI;

public class AmmoDisplay : MonoBehaviour {
    [System.Serializable]
    public class WeaponMaterial {
        public WeaponType weapon;
        public Material material;
        public Sprite sprite;
    }

    /// <summary>
    /// Searched by weapon on each switch; entry 0 is also the icon set up in Start, so the array
    /// needs at least one entry.
    /// </summary>
    public WeaponMaterial[] weapon_materials;
    Image fill_image;
    float fill_initial_width;

    /// <summary>
    /// Two images let the old icon fade out while the new one fades in; front_icon indexes the one
    /// fading in.
    /// </summary>
    Image[] icon_images = new Image[2];
    WeaponType weapon;
    float current_ammo_value;
    float target_ammo_value;
    int front_icon;
    /// <summary>
    /// Cross-fade progress from 0 to 1; a weapon change is taken only at 1, so a switch during a
    /// fade waits for it to end.
    /// </summary>
    float transition;

	void Start () {
        icon_images[0] = transform.Find("Icon1").GetComponent<Image>();
        icon_images[1] = transform.Find("Icon2").GetComponent<Image>();

        fill_image = transform.Find("Fill").GetComponent<Image>();

        fill_initial_width = fill_image.rectTransform.rect.width;

        front_icon = 0;
        // Starting at 1 means no fade is running, so the first weapon change is accepted at once.
        transition = 1f;
        icon_images[front_icon].material = weapon_materials[0].material;
        icon_images[front_icon].sprite = weapon_materials[0].sprite;
        icon_images[front_icon].color = new Color(1f, 1f, 1f, 1f);

        icon_images[1 - front_icon].material = weapon_materials[0].material;
        icon_images[1 - front_icon].sprite = weapon_materials[0].sprite;
        icon_images[1 - front_icon].color = new Color(1f, 1f, 1f, 0f);

        weapon = WeaponType.Blaster;
        current_ammo_value = target_ammo_value = 1f;
	}

	void Update () {
		if(gun.instance != null) {
            WeaponType new_weapon = gun.instance.current_weapon;

            if(new_weapon != weapon && transition >= 1f) {
                front_icon = 1 - front_icon;
                weapon = new_weapon;
                transition = 0f;
                // If no entry matches, the new front icon keeps its previous sprite and material;
                // with no break, the last matching entry wins.
                for(int i=0; i<weapon_materials.Length; i++) {
                    if(weapon_materials[i].weapon == weapon) {
                        icon_images[front_icon].material = weapon_materials[i].material;
                        icon_images[front_icon].sprite = weapon_materials[i].sprite;
                        icon_images[front_icon].color = new Color(1f, 1f, 1f, 0f);
                    }
                }
            }

            var f_col = new Color(1f, 1f, 1f, transition);
            var b_col = new Color(1f, 1f, 1f, 1f - transition);
            icon_images[front_icon].color = f_col;
            icon_images[1 - front_icon].color = b_col;

            // At 5 per second a fade from 0 reaches 1 in 0.2 seconds.
            transition = Mathf.MoveTowards(transition, 1f, Time.deltaTime * 5f);

            float value;
            float max_value;
            gun.instance.GetAmmo(weapon, out value, out max_value);
            target_ammo_value = value / max_value;
            // The bar moves at most one full width per second, so falling from 1 to 0.25 takes
            // 0.75 seconds.
            current_ammo_value = Mathf.MoveTowards(current_ammo_value, target_ammo_value, Time.deltaTime * 1f);
		}

        // Scaled from the width measured in Start, so a value of 0.5 gives half the original
        // width.
        fill_image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, fill_initial_width * current_ammo_value);
    }
}
