// The game's part as host of the plug-in, for the example and the tests: it makes a vessel of parts
// from their configs, ticks the modules, stages, saves and loads, and uses the part windows'
// buttons and toggles and the action groups.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

public class Host
{
    private readonly string[] partNames;
    public Vessel vessel;

    /// <summary>
    /// A vessel of the named parts in a circular orbit 100 km above the planet, pointing
    /// prograde, the active vessel, in flight, with every module started.
    /// </summary>
    public Host(params string[] partNames)
    {
        // The game has loaded the plug-in's assembly before it makes any part.
        Assembly.Load("TrekDrive");
        this.partNames = partNames;
        CelestialBody planet = FlightGlobals.Bodies[1];
        double radius = planet.Radius + 100000;
        Orbit orbit = new Orbit();
        orbit.UpdateFromStateVectors(new Vector3d(radius, 0, 0), new Vector3d(0, Math.Sqrt(planet.gravParameter / radius), 0), planet, 0);
        vessel = MakeVessel(orbit, Vessel.Situations.ORBITING);
        foreach (PartModule module in Modules())
        {
            module.OnStart(PartModule.StartState.Flying);
        }
    }

    // The parts are made while the scene is loading, as the game makes them.
    private Vessel MakeVessel(Orbit orbit, Vessel.Situations situation)
    {
        HighLogic.LoadedScene = GameScenes.LOADING;
        Vessel made = new Vessel { orbit = orbit, situation = situation };
        foreach (string name in partNames)
        {
            Part part = PartLoader.LoadPart(name);
            if (part == null)
            {
                throw new ArgumentException("No part config named " + name);
            }
            part.vessel = made;
            made.parts.Add(part);
        }
        FlightGlobals.ActiveVessel = made;
        HighLogic.LoadedScene = GameScenes.FLIGHT;
        return made;
    }

    public IEnumerable<PartModule> Modules()
    {
        return vessel.parts.SelectMany(p => p.Modules);
    }

    public void Run(int ticks)
    {
        for (int tick = 0; tick < ticks; tick++)
        {
            foreach (PartModule module in Modules())
            {
                module.SendMessage("FixedUpdate");
            }
        }
    }

    public void Stage()
    {
        foreach (Part part in vessel.parts.Where(p => p.Modules.Any(m => m.IsStageable())))
        {
            foreach (PartModule module in part.Modules)
            {
                module.OnActive();
            }
        }
    }

    /// <summary>
    /// A quicksave and quickload: the modules' persistent fields are saved, the vessel is made
    /// anew from the same configs with the same orbit and stored resources, and in flight the
    /// saved fields are loaded and the modules started.
    /// </summary>
    public void Reload()
    {
        List<ConfigNode> saved = new List<ConfigNode>();
        foreach (PartModule module in Modules())
        {
            ConfigNode node = new ConfigNode("MODULE");
            module.Save(node);
            saved.Add(node);
        }
        Vessel old = vessel;
        vessel = MakeVessel(old.orbit, old.situation);
        for (int i = 0; i < vessel.parts.Count; i++)
        {
            for (int j = 0; j < vessel.parts[i].Resources.Count; j++)
            {
                vessel.parts[i].Resources[j].amount = old.parts[i].Resources[j].amount;
            }
        }
        List<PartModule> modules = Modules().ToList();
        for (int i = 0; i < modules.Count; i++)
        {
            modules[i].Load(saved[i]);
        }
        foreach (PartModule module in modules)
        {
            module.OnStart(PartModule.StartState.Flying);
        }
    }

    /// <summary>
    /// Presses the part-window button, flips the part-window toggle or fires the action of that
    /// name on every module that has one. False when no module has one.
    /// </summary>
    public bool Use(string guiName)
    {
        bool found = false;
        foreach (PartModule module in Modules())
        {
            BaseEvent button = module.Events.Find(e => e.guiActive && e.guiName == guiName);
            FieldInfo toggle = WindowFields(module).FirstOrDefault(f => f.GetCustomAttribute<UI_Toggle>() != null && f.GetCustomAttribute<KSPField>().guiName == guiName);
            MethodInfo action = module.GetType().GetMethods().FirstOrDefault(m => m.GetCustomAttribute<KSPAction>()?.guiName == guiName);
            if (button != null)
            {
                button.Invoke();
            }
            else if (toggle != null)
            {
                toggle.SetValue(module, !(bool)toggle.GetValue(module));
            }
            else if (action != null)
            {
                action.Invoke(module, new object[] { new KSPActionParam() });
            }
            found = found || button != null || toggle != null || action != null;
        }
        return found;
    }

    /// <summary>
    /// Writes each part's window, stored resources, temperature and glow, then the orbit.
    /// </summary>
    public void Show()
    {
        foreach (Part part in vessel.parts)
        {
            Console.WriteLine(part.name + " (staging icon: " + part.stagingIcon + ")");
            foreach (PartModule module in part.Modules)
            {
                foreach (FieldInfo field in WindowFields(module))
                {
                    UI_Toggle toggle = field.GetCustomAttribute<UI_Toggle>();
                    object value = field.GetValue(module);
                    Console.WriteLine("  " + field.GetCustomAttribute<KSPField>().guiName + ": " + (toggle == null ? value : (bool)value ? toggle.enabledText : toggle.disabledText));
                }
            }
            foreach (PartResource resource in part.Resources)
            {
                Console.WriteLine($"  {resource.resourceName}: {resource.amount:0.####} / {resource.maxAmount}");
            }
            Console.WriteLine($"  temperature: {part.temperature:0.##}, glow: {part.GetPartRenderers()[0].material.GetColor("_EmissiveColor").r:0.###}");
        }
        Console.WriteLine($"orbit radius: {vessel.orbit.radius:0} m, speed: {Vector3d.Magnitude(vessel.orbit.GetRelativeVel()):0.#} m/s");
    }

    // The fields that the part window shows in flight.
    private static IEnumerable<FieldInfo> WindowFields(PartModule module)
    {
        return module.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(f => f.GetCustomAttribute<KSPField>()?.guiActive == true);
    }
}
