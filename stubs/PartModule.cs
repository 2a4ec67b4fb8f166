// A stand-in for the game: part modules, their attributes and events, and the game's loading and
// saving of their fields. Only the members that the plug-in and its host call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public class KSPField : Attribute
{
    public string groupName;
    public string groupDisplayName;
    public string guiName;
    public bool isPersistant;
    public bool guiActive;
    public bool guiActiveEditor;
}

[AttributeUsage(AttributeTargets.Method)]
public class KSPAction : Attribute
{
    public string guiName;
    public bool isPersistent;
}

[AttributeUsage(AttributeTargets.Method)]
public class KSPEvent : Attribute
{
    public string groupName;
    public string guiName;
    public bool guiActive;
    public bool guiActiveEditor;
    public bool guiActiveUnfocused;
    public bool active;
}

[AttributeUsage(AttributeTargets.Field)]
public class UI_Toggle : Attribute
{
    public string disabledText;
    public string enabledText;
}

public class KSPActionParam
{
}

/// <summary>
/// A part-window button: a KSPEvent method of one module.
/// </summary>
public class BaseEvent
{
    public string name;
    public string guiName;
    public bool guiActive;
    private readonly PartModule module;
    private readonly MethodInfo method;

    public BaseEvent(PartModule module, MethodInfo method, KSPEvent attribute)
    {
        this.module = module;
        this.method = method;
        name = method.Name;
        guiName = attribute.guiName;
        // Only guiName and guiActive are kept, and the attribute's active flag is dropped. Every
        // event therefore counts as active, while the game hides a KSPEvent marked active = false
        // from the part window.
        guiActive = attribute.guiActive;
    }

    public void Invoke()
    {
        method.Invoke(module, null);
    }
}

public class BaseEventList : List<BaseEvent>
{
    public BaseEvent this[string name]
    {
        get { return Find(e => e.name == name); }
    }
}

public class PartModuleList : List<PartModule>
{
}

public class PartModule : MonoBehaviour
{
    public enum StartState
    {
        None,
        Editor,
        Flying
    }

    public Part part;
    public readonly BaseEventList Events = new BaseEventList();

    public Vessel vessel
    {
        get { return part.vessel; }
    }

    public PartModule()
    {
        foreach (MethodInfo method in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            KSPEvent attribute = method.GetCustomAttribute<KSPEvent>();
            if (attribute != null)
            {
                Events.Add(new BaseEvent(this, method, attribute));
            }
        }
    }

    public virtual void OnStart(StartState state)
    {
    }

    public virtual void OnLoad(ConfigNode node)
    {
    }

    public virtual void OnActive()
    {
    }

    public virtual bool IsStageable()
    {
        return false;
    }

    /// <summary>
    /// Sets each [KSPField] field that the node holds a value for, then calls OnLoad.
    /// </summary>
    public void Load(ConfigNode node)
    {
        // Values are converted with Convert.ChangeType alone. A field whose type it can't reach
        // from a string, such as an enum, throws here, though the game reads such fields from
        // configs.
        foreach (FieldInfo field in KSPFields())
        {
            string value = node.GetValue(field.Name);
            if (value != null)
            {
                field.SetValue(this, Convert.ChangeType(value, field.FieldType, CultureInfo.InvariantCulture));
            }
        }
        OnLoad(node);
    }

    /// <summary>
    /// Writes each persistent [KSPField] field to the node.
    /// </summary>
    public void Save(ConfigNode node)
    {
        foreach (FieldInfo field in KSPFields())
        {
            if (field.GetCustomAttribute<KSPField>().isPersistant)
            {
                node.AddValue(field.Name, Convert.ToString(field.GetValue(this), CultureInfo.InvariantCulture));
            }
        }
    }

    private IEnumerable<FieldInfo> KSPFields()
    {
        foreach (FieldInfo field in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            if (field.GetCustomAttribute<KSPField>() != null)
            {
                yield return field;
            }
        }
    }
}

public class ModuleEngines : PartModule
{
    public bool EngineIgnited;
    public bool stageable = true;

    [KSPEvent(guiName = "Activate Engine", guiActive = true)]
    public virtual void Activate()
    {
        EngineIgnited = true;
    }

    [KSPEvent(guiName = "Shutdown Engine", guiActive = true)]
    public virtual void Shutdown()
    {
        EngineIgnited = false;
    }

    /// <summary>
    /// The stand-in has no thrust for the throttle to set.
    /// </summary>
    public void UpdateThrottle()
    {
    }

    public override bool IsStageable()
    {
        return stageable;
    }
}
