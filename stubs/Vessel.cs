// A stand-in for the game: vessels, orbits, celestial bodies and the game's global state. Only the
// members that the plug-in and its host call.
using System;
using System.Collections.Generic;
using UnityEngine;

public class FlightCtrlState
{
    public float mainThrottle;
}

public class Vessel : MonoBehaviour
{
    public enum Situations
    {
        LANDED,
        SPLASHED,
        PRELAUNCH,
        FLYING,
        SUB_ORBITAL,
        ORBITING,
        ESCAPING,
        DOCKED
    }

    public readonly List<Part> parts = new List<Part>();
    public Situations situation;
    public readonly FlightCtrlState ctrlState = new FlightCtrlState();
    public Orbit orbit;

    public CelestialBody mainBody
    {
        get { return orbit.referenceBody; }
    }

    public double RequestResource(Part part, int resourceID, double demand, bool usePri)
    {
        return MoveResource(resourceID, demand, false);
    }

    public void GetConnectedResourceTotals(int resourceID, out double amount, out double maxAmount)
    {
        amount = 0;
        maxAmount = 0;
        foreach (PartResource resource in Stored(resourceID))
        {
            amount += resource.amount;
            maxAmount += resource.maxAmount;
        }
    }

    /// <summary>
    /// A positive demand takes up to that much from the parts that store the resource, a negative
    /// one fills them up to their maxima. Returns what was moved, or would be when simulating.
    /// </summary>
    internal double MoveResource(int resourceID, double demand, bool simulate)
    {
        double moved = 0;
        foreach (PartResource resource in Stored(resourceID))
        {
            double step = demand > 0 ? Math.Min(demand - moved, resource.amount) : Math.Max(demand - moved, resource.amount - resource.maxAmount);
            if (!simulate)
            {
                resource.amount -= step;
            }
            moved += step;
        }
        return moved;
    }

    private IEnumerable<PartResource> Stored(int resourceID)
    {
        foreach (Part part in parts)
        {
            foreach (PartResource resource in part.Resources)
            {
                if (PartResourceLibrary.Instance.GetDefinition(resource.resourceName).id == resourceID)
                {
                    yield return resource;
                }
            }
        }
    }

    /// <summary>
    /// The stand-in has no physics to suspend.
    /// </summary>
    public void GoOnRails()
    {
    }

    public void GoOffRails()
    {
        foreach (Part part in parts)
        {
            foreach (PartModule module in part.Modules)
            {
                module.SendMessage("OnUnpack");
            }
        }
    }

    public Vector3 GetFwdVector()
    {
        return transform.up;
    }
}

public struct Vector3d
{
    public double x;
    public double y;
    public double z;

    public Vector3d(double x, double y, double z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public Vector3d xzy
    {
        get { return new Vector3d(x, z, y); }
    }

    public static double Magnitude(Vector3d v)
    {
        return Math.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
    }

    public static Vector3d Normalize(Vector3d v)
    {
        return v * (1.0 / Magnitude(v));
    }

    public static Vector3d operator +(Vector3d a, Vector3d b)
    {
        return new Vector3d(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public static Vector3d operator -(Vector3d a, Vector3d b)
    {
        return new Vector3d(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public static Vector3d operator *(Vector3d a, double d)
    {
        return new Vector3d(a.x * d, a.y * d, a.z * d);
    }

    public static implicit operator Vector3d(Vector3 v)
    {
        return new Vector3d(v.x, v.y, v.z);
    }
}

/// <summary>
/// Position and velocity relative to the reference body, kept in the orbit frame, whose y and z
/// are swapped against world axes. Nothing moves the vessel along its orbit over time.
/// </summary>
public class Orbit
{
    public CelestialBody referenceBody;
    public Vector3d pos;
    public Vector3d vel;

    public double radius
    {
        get { return Vector3d.Magnitude(pos); }
    }

    public Vector3d GetRelativeVel()
    {
        return vel.xzy;
    }

    public void UpdateFromStateVectors(Vector3d pos, Vector3d vel, CelestialBody refBody, double UT)
    {
        this.pos = pos.xzy;
        this.vel = vel.xzy;
        referenceBody = refBody;
    }
}

public class CelestialBody
{
    public double Radius;
    public double gravParameter;
    public Orbit orbit;
    public CelestialBody referenceBody;
}

public static class FlightGlobals
{
    public static Vessel ActiveVessel;

    /// <summary>
    /// The root star, a planet around it and that planet's moon, with the game's figures for
    /// Kerbol, Kerbin and the Mun.
    /// </summary>
    public static readonly List<CelestialBody> Bodies = MakeBodies();

    private static List<CelestialBody> MakeBodies()
    {
        CelestialBody star = new CelestialBody { Radius = 261600000, gravParameter = 1.1723328e18 };
        star.referenceBody = star;
        CelestialBody planet = new CelestialBody { Radius = 600000, gravParameter = 3.5316e12, referenceBody = star };
        planet.orbit = new Orbit { referenceBody = star, pos = new Vector3d(13599840256, 0, 0) };
        CelestialBody moon = new CelestialBody { Radius = 200000, gravParameter = 6.5138398e10, referenceBody = planet };
        moon.orbit = new Orbit { referenceBody = planet, pos = new Vector3d(12000000, 0, 0) };
        return new List<CelestialBody> { star, planet, moon };
    }
}

public static class FloatingOrigin
{
    /// <summary>
    /// Moves the active vessel, relative to the bodies, by the offset less its own position.
    /// </summary>
    public static void SetOutOfFrameOffset(Vector3d offset)
    {
        Vessel vessel = FlightGlobals.ActiveVessel;
        vessel.orbit.pos = vessel.orbit.pos + (offset - vessel.transform.position).xzy;
    }
}

public enum GameScenes
{
    LOADING,
    EDITOR,
    FLIGHT
}

public class Game
{
    public double UniversalTime;
}

public static class HighLogic
{
    public static GameScenes LoadedScene = GameScenes.LOADING;
    public static readonly Game CurrentGame = new Game();

    public static bool LoadedSceneIsFlight
    {
        get { return LoadedScene == GameScenes.FLIGHT; }
    }

    public static bool LoadedSceneIsEditor
    {
        get { return LoadedScene == GameScenes.EDITOR; }
    }
}

public static class TimeWarp
{
    public static float fixedDeltaTime
    {
        get { return 0.02f; }
    }
}

public static class ScreenMessages
{
    public static void PostScreenMessage(string message)
    {
        Console.WriteLine("[screen] " + message);
    }
}
