/*
 * Top-level tuning asset that gathers the visuals, combo, gun, shield and turret configs and lets
 * them be changed at runtime by dotted field paths. ApplyValue walks a path such as
 * gun.blaster.fire_rate through this object and a base config side by side, then writes an
 * absolute, relative or percentage change. It is meant to run on a CreateTempCopy clone, so edits
 * stay off the shared assets. ReadGameConfigProperties lists leaf paths in the form ApplyValue
 * takes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

public class GameConfig : ScriptableObject
{
    public float spawn_time;
    public float pushed_softness_time = 0.25f;
    public float incorrect_weapon_damage_multiplier;
    public VisualsConfig visuals;
    public ComboConfig combo;
    public GunConfig gun;
    public ShieldConfig shield;
    public TurretConfig turret;

    /// <summary>
    /// Instantiate copies the fields, but the five sub-config references still point at the
    /// original assets, so each is replaced by its own clone. Every one must be assigned, or this
    /// throws.
    /// </summary>
    public GameConfig CreateTempCopy()
    {
        GameConfig copy = UnityEngine.Object.Instantiate(this) as GameConfig;
        copy.visuals = copy.visuals.CreateTempCopy();
        copy.combo = copy.combo.CreateTempCopy();
        copy.gun = copy.gun.CreateTempCopy();
        copy.shield = copy.shield.CreateTempCopy();
        copy.turret = copy.turret.CreateTempCopy();
        return copy;
    }

    /// <summary>
    /// A leading digit sets the field outright, a leading + or - adds to the current value, and a
    /// trailing % makes the change a percentage of the base_values field. For a float with base 10
    /// and current value 12, "+50%" gives 12 + 10*50/100 = 17, "-2" gives 10 and "3" gives 3. Any
    /// exception, including an empty value or an unknown path, is logged and returns false.
    /// </summary>
    public bool ApplyValue(GameConfig base_values, string path, string value) // value specified as 3, +2 or -5%
    {
        try
        {
            // First break path up
            string[] parts = path.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if(parts.Length < 1)
            {
                throw new ApplicationException("Invalid path");
            }
            // src and dest move down the path together so that the percentage base comes from the
            // same field in base_values.
            object src = base_values, dest = this;
            FieldInfo info = dest.GetType().GetField(parts[0]);
            if (info == null)
            {
                throw new ApplicationException("Internal type mismatch");
            }
            for (int i = 1; i < parts.Length; ++i)
            {
                dest = info.GetValue(dest);
                src = info.GetValue(src);
                info = dest.GetType().GetField(parts[i]);
                if (info == null)
                {
                    throw new ApplicationException("Unknown property");
                }
            }
            if (info.FieldType == typeof(int))
            {
                int ivalue = (int)info.GetValue(dest);
                if (value[0] >= '0' && value[0] <= '9')
                {
                    ivalue = Convert.ToInt32(value);
                }
                else if (value[0] == '+' || value[0] == '-')
                {
                    if (value[value.Length - 1] == '%')
                    {
                        int orig = (int)info.GetValue(src);
                        // Integer division truncates toward zero: with a base of 10, "-5%" adds 10
                        // * -5 / 100 = 0.
                        ivalue += orig * Convert.ToInt32(value.Substring(0, value.Length - 1)) / 100;
                    }
                    else
                    {
                        ivalue += Convert.ToInt32(value);
                    }
                }
                else
                {
                    throw new ApplicationException("Bad value");
                }
                info.SetValue(dest, ivalue);
            }
            else if (info.FieldType == typeof(float))
            {
                float fvalue = (float)info.GetValue(dest);
                if (value[0] >= '0' && value[0] <= '9')
                {
                    fvalue = Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
                }
                else if (value[0] == '+' || value[0] == '-')
                {
                    if (value[value.Length - 1] == '%')
                    {
                        float orig = (float)info.GetValue(src);
                        fvalue += orig * Convert.ToSingle(value.Substring(0, value.Length - 1), System.Globalization.CultureInfo.InvariantCulture) / 100;
                    }
                    else
                    {
                        fvalue += Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
                else
                {
                    throw new ApplicationException("Bad value");
                }
                info.SetValue(dest, fvalue);
            }
            else if (info.FieldType == typeof(bool))
            {
                bool bvalue = (bool)info.GetValue(dest);
                // Only "1" or "true" give true; any other string, "True" included, sets false.
                bvalue = (value == "1" || value == "true");
                info.SetValue(dest, bvalue);
            }
            else
            {
                throw new ApplicationException("Bad value");
            }
            return true;
        }
        catch (Exception e)
        {
            // name here is the asset name inherited from UnityEngine.Object, not the path.
            Debug.Log("Error applying upgrade " + name + " -> " + value + ": " + e.ToString());
            return false;
        }
    }

    public void ApplyTechTree(GameConfig base_values, TechTree tech_tree, bool owned_only)
    {
    }

    /// <summary>
    /// Copies every public field that is neither an array nor a class type. Numbers, bools, enums
    /// and structs such as Vector2 are reset, while strings and references to other configs stay as
    /// they are.
    /// </summary>
    public static void ResetByReflection(object dest, object src)
    {
        if (dest.GetType() != src.GetType())
        {
            throw new ApplicationException("Type mismatch");
        }
        // The walk up the base types stops only at ScriptableObject, so dest must derive from it.
        for (Type src_type = dest.GetType(); src_type != typeof(ScriptableObject); src_type = src_type.BaseType)
        {
            FieldInfo[] fields = src_type.GetFields();
            for (int i = 0; i < fields.Length; ++i)
            {
                Type type = fields[i].FieldType;
                if (type.IsArray)
                    continue;
                if (type.IsClass)
                    continue;
                fields[i].SetValue(dest, fields[i].GetValue(src));
            }
        }
    }

    public static List<string> ReadGameConfigProperties()
    {
        List<string> result = new List<string>();
        // Paths come from the declared field types rather than from an instance, so no config
        // asset is needed.
        ReadGameConfigPropertiesRecurse(typeof(GameConfig), string.Empty, result, 0);
        result.Sort();
        return result;
    }

    private static void ReadGameConfigPropertiesRecurse(Type type, string path, List<string> results, int depth)
    {
        if (depth > 50)
        {
            throw new ApplicationException("Infinite recursion extracting game data properties");
        }
        foreach (FieldInfo info in type.GetFields())
        {
            if (info.DeclaringType == typeof(System.Object) || info.DeclaringType == typeof(UnityEngine.Object) || info.DeclaringType == typeof(ScriptableObject))
                continue;
            string full_name = path.Length == 0 ? info.Name : path + "." + info.Name;
            if (info.FieldType.IsArray)
                continue;
            // A class-typed field adds no entry of its own; its public fields are listed with its
            // name as prefix, and past 50 levels of nesting the recursion throws.
            if (info.FieldType.IsClass)
            {
                ReadGameConfigPropertiesRecurse(info.FieldType, full_name, results, depth + 1);
                continue;
            }
            results.Add(full_name);

        }
    }
}
