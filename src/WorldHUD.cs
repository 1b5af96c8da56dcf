/*
 * Each frame sizes and places a HUD strip and shows both bars only while gun.instance exists with
 * health above zero.
 */
using UnityEngine;

public class WorldHUD : MonoBehaviour {
 public GameObject m_shield_bar;
 public GameObject m_health_bar;
 
 void Start () {
 }
 
 void Update () {
  RectTransform trans = (RectTransform)transform;
  // Integer math: 1920x1080 gives 96000/1080 = 88.
  trans.sizeDelta = new Vector2(50 * Screen.width / Screen.height, 50);
  trans.position = new Vector3(0, 25.0f);
  m_shield_bar.SetActive(gun.instance != null && gun.instance.health > 0);
  m_health_bar.SetActive(gun.instance != null && gun.instance.health > 0);
 }
}
