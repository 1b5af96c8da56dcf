/*
 * Keeps a static registry of debug entries keyed by slash-separated paths. Each entry is either a
 * readable and writable public property reached by reflection, or a button callback. Update lazily
 * builds a UI node for each entry that lacks one and places it in the content panel for its parent
 * path. GetOrCreateContentsPanel creates panels down from the root and adds an opener button to
 * each parent panel. Registry, panels and visibility are static, so every instance shares them.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

public class debugmanager : MonoBehaviour
{

   public enum VariableType
   {
      Property,
      Button
   }

   public class DebugVariable
   {
      public object         target;
      public PropertyInfo   prop;
      public debugnode      listnode;
      public string         path;
      public object         arg ;
      public VariableType   type;

      public NodeEvent      onclick;
   }

   /// <summary>
   /// Incremented on every successful Add or AddButton; Update only builds nodes while it differs
   /// from update_timestamp.
   /// </summary>
   private static long                             change_timestamp = 0;
   private static long                             update_timestamp = 0;
   private static Dictionary<string, DebugVariable> variables = new Dictionary<string, DebugVariable>();
   /// <summary>
   /// Content panels keyed by path, with the empty path as the root; panelbuttons holds, under the
   /// same key, the button that opens each non-root panel from its parent.
   /// </summary>
   private static Dictionary<string, GameObject> contentpanels= new Dictionary<string, GameObject>();
   private static Dictionary<string, GameObject> panelbuttons = new Dictionary<string, GameObject>();
   private static GameObject rootpanel                       = null;
   private static GameObject currentpanel                    = null;

   private static bool  visible                        = false;
   private static bool  frozen                         = false;


   public GameObject togglebutton;
   public GameObject mainlist;
   public GameObject backbutton;
   public GameObject listtitle;
   public GameObject listcontents;
   public GameObject freezebutton;

   public GameObject togglenodeprefab;
   public GameObject slidernodeprefab;
   public GameObject panelbuttonprefab;
   public GameObject buttonprefab;

   public delegate void NodeEvent(DebugVariable variable);

   /// <summary>
   /// Registers a public instance property under path. The onchange callback is stored in onclick
   /// and runs after each UI edit writes the property. Returns false when the property is missing,
   /// not both readable and writable, or the path is taken.
   /// </summary>
   public static bool Add(string path, object target, string property_name, NodeEvent onchange = null, object arg = null)
   {
      PropertyInfo pr = target.GetType ().GetProperty (property_name, BindingFlags.Public | BindingFlags.Instance);
      if (pr == null || !pr.CanRead || !pr.CanWrite)
      {
         Debug.Log ("Can not add property '" + path + "' as it does not exist or is inaccessible");
         return false;
      }
      
      if (variables.ContainsKey (path))
      {
         Debug.Log ("Can not add property '" + path + "' as it has already been added");
         return false;
      }

      DebugVariable v = new DebugVariable ();
      v.type = VariableType.Property;
      v.target = target;
      v.path = path;
      v.prop = pr;
      v.listnode = null;
      v.onclick = onchange;
      v.arg = arg;

      variables.Add (path, v);
      change_timestamp++;
      
      return true;
   }

   public static bool AddButton(string path, NodeEvent onclick, object arg = null )
   {

      if (variables.ContainsKey (path))
      {
         Debug.Log ("Can not add property '" + path + "' as it has already been added");
         return false;
      }

      DebugVariable v = new DebugVariable ();
      v.type          = VariableType.Button;
      v.path          = path;
      v.listnode      = null;
      v.onclick       = onclick;
      v.arg           = arg;

      variables.Add (path, v);
      change_timestamp++;
      
      return true;
   }

   /// <summary>
   /// Removes every variable and panel at or below path and returns their objects to the pool. Keys
   /// are gathered first because a dictionary cannot be changed while it is enumerated.
   /// </summary>
   public static void RemovePath(string path)
   {
      List<string> panel_paths = new List<string>();
      List<string> variable_paths = new List<string>();

      foreach (string p in variables.Keys)
      {
         if (PathContainsPath (path, p))
         {
            variable_paths.Add (p);
         }
      }
      foreach (string p in contentpanels.Keys)
      {
         if (PathContainsPath (path, p))
         {
            panel_paths.Add (p);
         }
      }

      foreach (string p in variable_paths)
      {
         DebugVariable v = variables [p];
         if (v.listnode != null)
         {
            Pools.Free (v.listnode.gameObject);
         }
         variables.Remove (p);
      }
      foreach (string p in panel_paths)
      {
         var go = contentpanels [p];

         // The root panel is never freed or unregistered, so removing the empty path clears
         // everything else but keeps the root.
         if (go == rootpanel)
         {
            continue;
         }

         // Switch away first so currentpanel never refers to a freed panel.
         if (go == currentpanel)
         {
            SetActivePanel (rootpanel);
         }

         Pools.Free (go);
         contentpanels.Remove (p);

         if (panelbuttons.TryGetValue (p, out go))
         {
            Pools.Free (go);
            panelbuttons.Remove (p);
         }
      }
   }

   public static void Hide ()
   {
      visible = false;
   }

   /// <summary>
   /// True when contained_path equals container_path or lies below it; the empty path contains all.
   /// The added slash stops a from matching ab while a/b still matches.
   /// </summary>
   public static bool PathContainsPath(string container_path, string contained_path)
   {
      if (container_path == contained_path)
      {
         return true;
      }

      if (container_path == string.Empty)
      {
         return true;
      }

      return contained_path.StartsWith(container_path + "/") ;
   }

   public static void OnValueChanged(DebugVariable variable)
   {
      // The node's value is unboxed into the property by reflection, so the node's value type must
      // match the property's type.
      variable.prop.SetValue (variable.target, variable.listnode.GetValue (), null);

      if (variable.onclick != null)
      {
         variable.onclick (variable);
      }

   }

   public static string PanelNameToPath(string panel_name)
   {
      // The path the panel was made for, as a path segment's own "_" does not survive the name;
      // otherwise strips the 6-character "Panel_" prefix.
      foreach (var p in contentpanels)
      {
         if (p.Value != null && p.Value.name == panel_name)
         {
            return p.Key;
         }
      }
      return panel_name.Substring (6).Replace("_", "/");
   }

   public static string PathToPanelName(string path)
   {
      // For example a/b becomes Panel_a_b.
      return "Panel_" + path.Replace ("/", "_");
   }

   /// <summary>
   /// Drops the last segment: a/b/c gives a/b, and a gives the empty root path.
   /// </summary>
   public static string ReducePath(string path)
   {
      int end = path.LastIndexOf ("/");
      if (end >= 0)
      {
         path = path.Substring (0, path.LastIndexOf("/"));
      }
      else
      {
         path = string.Empty;
      }
      return path;
   }

   public static void SetActivePanel(GameObject panel)
   {
      if (panel == currentpanel)
      {
         return;
      }

      if (currentpanel != null)
      {
         currentpanel.SetActive (false);
      }

      if (panel != null)
      {
         panel.SetActive (true);
         // The panel's parent must carry a ScrollRect, which is pointed at the panel so it scrolls
         // the shown list.
         panel.transform.parent.GetComponent<UnityEngine.UI.ScrollRect> ().content = panel.transform as RectTransform;
         currentpanel = panel;
      }
   }

   // Use this for initialization
   void Start ()
   {
      // listcontents is the template for content panels and stays hidden; copies are allocated
      // without activation and shown only through SetActivePanel.
      listcontents.SetActive (false);
      rootpanel = GetOrCreateContentsPanel (string.Empty);
      SetActivePanel (rootpanel);
   }

   void Update()
   {
      mainlist.SetActive (visible);
      togglebutton.SetActive (!visible);

      freezebutton.SetActive (!visible);
      // timeScale 0 pauses the game while the menu is open or frozen.
      if (frozen || visible)
      {
         Time.timeScale = 0f;
      }
      else
      {
         Time.timeScale = 1f;
      }

      if (currentpanel != null)
      {
         // The title is Root/ followed by the current panel's path, so the root itself shows as
         // Root/.
         listtitle.GetComponent<UnityEngine.UI.Text>().text = "Root/" + PanelNameToPath (currentpanel.name);
      }
      else
      {
         listtitle.GetComponent<UnityEngine.UI.Text>().text = string.Empty;
      }

      if (update_timestamp != change_timestamp)
      {
         foreach(var path_var in variables)
         {
            DebugVariable v = path_var.Value;

            // Only entries without a node get one, so repeated passes do not duplicate nodes; a
            // Property entry gets a toggle node only when its type is bool.
            if ((v.listnode == null) )
            {
               if (v.type == VariableType.Property)
               {
                  if (v.prop.PropertyType == typeof (bool))
                  {
                     var newnode = Pools.Alloc(togglenodeprefab, Pools.AllocFlags.ACTIVATE);

                     // The node goes into the panel for the entry's parent path, so a/b lands in
                     // panel a.
                     var path = ReducePath (v.path);
                     newnode.transform.SetParent (GetOrCreateContentsPanel (path).transform, false);

                     v.listnode = newnode.GetComponent<debugtoggle>();
                     v.listnode.SetVariable(v);
                  }
               }
               else if (v.type == VariableType.Button)
               {
                  var newnode = Pools.Alloc(buttonprefab, Pools.AllocFlags.ACTIVATE);

                  var path = ReducePath (v.path);
                  newnode.transform.SetParent (GetOrCreateContentsPanel (path).transform, false);

                  v.listnode = newnode.GetComponent<debugbutton> ();
                  v.listnode.SetVariable (v);
               }
            }
         }
      }
   }

   public GameObject GetOrCreateContentsPanel(string path)
   {
      GameObject obj;

      // For a/b, the new panel is recorded before recursing. Then panel a and the root are made as
      // needed, and an opener for a is added to the root before the opener for a/b goes into a.
      // Recursion ends at the empty path, which gets no button.
      if (!contentpanels.TryGetValue (path, out obj))
      {
         obj = Pools.Alloc (listcontents, Pools.AllocFlags.NONE);
         obj.transform.SetParent (listcontents.transform.parent, false);
         obj.name = PathToPanelName (path);

         contentpanels.Add (path, obj);

         if (path.Length > 0)
         {
            string parent_path = ReducePath (path);

            var parent = GetOrCreateContentsPanel (parent_path);

            var button = Pools.Alloc (panelbuttonprefab, Pools.AllocFlags.ACTIVATE);
            button.transform.SetParent (parent.transform, false);
            button.GetComponent<debugpanelbutton> ().target_panel = obj;

            panelbuttons.Add (path, button);
         }
      }

      return obj;
   }

   public void OnToggle()
   {
      visible = !visible;
   }

   public void OnBack()
   {
      if (currentpanel != null && currentpanel != rootpanel)
      {
         // Goes up one level by turning the panel's name back into a path and dropping its last
         // segment.
         string path = ReducePath (PanelNameToPath(currentpanel.name));
         SetActivePanel (GetOrCreateContentsPanel (path));
      }
   }

   public void OnFreeze()
   {
      frozen = !frozen;
   }
}
