/*
 * Base for debug menu nodes: holds the bound variable, returns no value by default, and titles
 * itself with the path's last segment, so a/b/c gives c.
 */
using UnityEngine;

public class debugnode : MonoBehaviour
{
   public debugmanager.DebugVariable variable;

   public virtual void SetVariable(debugmanager.DebugVariable v)
   {
      variable = v;
   }

   public virtual object GetValue()
   {
      return null;
   }

   public string GetTitle()
   {
      int end = variable.path.LastIndexOf ("/");
      if (end >= 0)
      {
         return variable.path.Substring(end + 1);
      }
      return variable.path;
   }
}
