/*
 * Animates UI screens open and closed. Each screen moves m_transition toward 1 or 0 at m_speed per
 * second. It multiplies that by the transitions of every UIScreenAnimator on itself and its
 * ancestors, then passes the product to its animation components. OpenScreen and CloseScreen
 * register a screen in a shared static list. A global coroutine, started once, activates or
 * deactivates each listed screen at end of frame, which is how a hidden screen comes back when
 * reopened.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIScreenAnimator : MonoBehaviour {
 public float m_speed = 5.0f;
 public bool m_is_open;
 public float m_transition;
 public UIBaseAnimationComponent[] m_components;
 private static List<UIScreenAnimator> m_screens;
 private static bool m_initialized = false;

 private void Awake() {
  if (m_components != null) {
   for (int i = 0; i < m_components.Length; i++) {
    if (m_components[i] != null) {
     m_components[i].GatherElements();
    }
   }
  }
  ApplyToElements();
 }
 // Update is called once per frame
 private void Update() {
  if (m_is_open) {
   m_transition = Mathf.MoveTowards(m_transition, 1.0f, Time.deltaTime * m_speed);
  } else {
   m_transition = Mathf.MoveTowards(m_transition, 0.0f, Time.deltaTime * m_speed);
  }
  ApplyToElements();
 }
 /// <summary>
 /// Example: own transition 1 under a parent at 0.5 gives 0.5, so children fade with their
 /// ancestors.
 /// </summary>
 private void ApplyToElements() {
  float accum = 1.0f;
  Transform t = transform;
  while (t != null) {
   UIScreenAnimator anim = t.GetComponent<UIScreenAnimator>();
   if (anim != null) {
    accum *= anim.m_transition;
   }
   t = t.parent;
  }
  if (m_components != null) {
   for (int i = 0; i < m_components.Length; i++) {
    if (m_components[i] != null) {
     m_components[i].ApplyToElements(accum);
    }
   }
  }
 }
 private void SetOpen(bool open) {
  m_is_open = open;
 }
 /// <summary>
 /// Snaps to the end value and pushes it to the components at once.
 /// </summary>
 private void FinishTransition() {
  if (m_is_open) {
   m_transition = 1;
  } else {
   m_transition = 0;
  }
  ApplyToElements();
 }
 //static
 private static void Init() {
  if (m_initialized) {
   return;
  }
  m_initialized = true;
  m_screens = new List<UIScreenAnimator>();
  game.StartGlobalCoroutine(UpdatePanels());
 }
 public static void OpenScreen(UIScreenAnimator screen) {
  Init();
  if (!m_screens.Contains(screen)) {
   m_screens.Add(screen);
  }
  screen.m_is_open = true;
 }
 public static void OpenScreen(GameObject obj) {
  OpenScreen(obj.GetComponent<UIScreenAnimator>());
 }
 public static void OpenScreen(MonoBehaviour obj) {
  OpenScreen(obj.GetComponent<UIScreenAnimator>());
 }
 public static void CloseScreen(UIScreenAnimator screen) {
  Init();
  if (!m_screens.Contains(screen)) {
   m_screens.Add(screen);
  }
  screen.m_is_open = false;
 }
 public static void CloseScreen(GameObject obj) {
  CloseScreen(obj.GetComponent<UIScreenAnimator>());
 }
 public static void CloseScreen(MonoBehaviour obj) {
  CloseScreen(obj.GetComponent<UIScreenAnimator>());
 }
 /// <summary>
 /// True only when fully open; a screen still animating in returns false.
 /// </summary>
 public static bool IsOpen(UIScreenAnimator screen) {
  if (screen.m_is_open && screen.m_transition == 1.0f) {
   return true;
  }
  return false;
 }
 public static bool IsOpen(GameObject obj) {
  return IsOpen(obj.GetComponent<UIScreenAnimator>());
 }
 public static bool IsOpen(MonoBehaviour obj) {
  return IsOpen(obj.GetComponent<UIScreenAnimator>());
 }
 private static IEnumerator UpdatePanels() {
  while (true) {
   for (int i = 0; i < m_screens.Count; i++) {
    if (m_screens[i] != null) {
     // Only a closed screen whose transition has reached 0 is deactivated.
     if (!m_screens[i].m_is_open && m_screens[i].m_transition == 0) {
      m_screens[i].gameObject.SetActive(false);
     } else {
      m_screens[i].gameObject.SetActive(true);
     }
    }
   }
   yield return new WaitForEndOfFrame();
  }
 }
}
