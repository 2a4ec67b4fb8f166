// A stand-in for the game: parts, their stored resources, and the game's making of parts from the
// part configs under GameData. Only the members that the plug-in and its host call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

public enum ResourceFlowMode
{
    NULL,
    ALL_VESSEL
}

public enum StackIconGrouping
{
    NONE,
    SAME_TYPE
}

public class PartResourceDefinition
{
    public string name;
    public int id;
}

public class PartResourceLibrary
{
    public static readonly PartResourceLibrary Instance = new PartResourceLibrary();
    private readonly Dictionary<string, PartResourceDefinition> definitions = new Dictionary<string, PartResourceDefinition>();

    public PartResourceDefinition GetDefinition(string name)
    {
        PartResourceDefinition definition;
        if (!definitions.TryGetValue(name, out definition))
        {
            definition = new PartResourceDefinition { name = name, id = definitions.Count + 1 };
            definitions[name] = definition;
        }
        return definition;
    }
}

public class PartResource
{
    public string resourceName;
    public double amount;
    public double maxAmount;
}

public class Part
{
    public string name;
    public Vessel vessel;
    public readonly PartModuleList Modules = new PartModuleList();
    public readonly List<PartResource> Resources = new List<PartResource>();
    public double temperature;
    public string stagingIcon = "";
    public StackIconGrouping stackIconGrouping;
    private readonly Renderer renderer = new Renderer();

    public Renderer[] GetPartRenderers()
    {
        return new[] { renderer };
    }

    public List<T> FindModulesImplementing<T>()
    {
        return Modules.OfType<T>().ToList();
    }

    public double RequestResource(int resourceID, double demand)
    {
        return vessel.MoveResource(resourceID, demand, false);
    }

    /// <summary>
    /// With simulate true, works out what the request would move and moves nothing.
    /// </summary>
    public double RequestResource(int resourceID, double demand, ResourceFlowMode flowMode, bool simulate)
    {
        return vessel.MoveResource(resourceID, demand, simulate);
    }

    public void GetConnectedResourceTotals(int resourceID, ResourceFlowMode flowMode, out double amount, out double maxAmount, bool pulling)
    {
        vessel.GetConnectedResourceTotals(resourceID, out amount, out maxAmount);
    }
}

/// <summary>
/// The game's making of a part from its PART config node in GameData, as it does while loading.
/// </summary>
public static class PartLoader
{
    /// <summary>
    /// The part made from the PART node of that name, or null when no config names it.
    /// </summary>
    public static Part LoadPart(string partName)
    {
        string gameData = Path.Combine(AppContext.BaseDirectory, "GameData");
        foreach (string file in Directory.GetFiles(gameData, "*.cfg", SearchOption.AllDirectories))
        {
            foreach (ConfigNode node in ConfigNode.Load(file).GetNodes("PART"))
            {
                if (node.GetValue("name") == partName)
                {
                    return MakePart(node);
                }
            }
        }
        return null;
    }

    private static Part MakePart(ConfigNode node)
    {
        Part part = new Part { name = node.GetValue("name") };
        foreach (ConfigNode resource in node.GetNodes("RESOURCE"))
        {
            part.Resources.Add(new PartResource
            {
                resourceName = resource.GetValue("name"),
                amount = double.Parse(resource.GetValue("amount"), CultureInfo.InvariantCulture),
                maxAmount = double.Parse(resource.GetValue("maxAmount"), CultureInfo.InvariantCulture)
            });
        }
        foreach (ConfigNode moduleNode in node.GetNodes("MODULE"))
        {
            PartModule module = (PartModule)Activator.CreateInstance(ModuleType(moduleNode.GetValue("name")));
            module.part = part;
            part.Modules.Add(module);
            module.Load(moduleNode);
        }
        return part;
    }

    // The module classes of the loaded plug-ins: the assemblies that build against the game.
    private static Type ModuleType(string className)
    {
        string gameAssembly = typeof(PartModule).Assembly.GetName().Name;
        return AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == gameAssembly))
            .SelectMany(a => a.GetTypes())
            .First(t => t.Name == className && typeof(PartModule).IsAssignableFrom(t));
    }
}
