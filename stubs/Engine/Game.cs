// Stand-in for the game's API (its types in the global namespace): only the members the add-on
// calls. Bodies sit at the origin, a position is latitude, longitude and altitude, and an orbit
// is its body and height. The stand-in game (stubs/Host) fills and fires these.
using System;
using System.Collections.Generic;
using UnityEngine;

public delegate void Callback();

public class KSPAddon : Attribute {
    public enum Startup { SpaceCentre }

    public Startup startup;
    public bool once;

    public KSPAddon(Startup startup, bool once) {
        this.startup = startup;
        this.once = once;
    }
}

public enum GameScenes { LOADING, LOADINGBUFFER, MAINMENU, SETTINGS, SPACECENTER, EDITOR, FLIGHT, TRACKSTATION, PSYSTEM }

public static class KSPUtil {
    // The game folder, ending in a slash.
    public static string ApplicationRootPath = "";
}

public class Game {
    public string Title = "default";
}

public class EventReport { }

public class EventData<T> {
    public delegate void OnEvent(T data);
    List<OnEvent> handlers = new List<OnEvent>();

    public void Add(OnEvent handler) {
        handlers.Add(handler);
    }

    public void Fire(T data) {
        foreach (OnEvent handler in handlers.ToArray()) handler(data);
    }
}

public static class GameEvents {
    public static EventData<EventReport> onLaunch = new EventData<EventReport>();
    public static EventData<GameScenes> onGameSceneLoadRequested = new EventData<GameScenes>();
    public static EventData<ProtoVessel> onVesselRecovered = new EventData<ProtoVessel>();
    public static EventData<Game> onGameStateSaved = new EventData<Game>();
}

public static class RenderingManager {
    public static List<Callback> queue = new List<Callback>();

    // Each callback is kept once; the queue empties when a scene loads.
    public static void AddToPostDrawQueue(int queueSpot, Callback drawFunction) {
        if (!queue.Contains(drawFunction)) queue.Add(drawFunction);
    }
}

public static class Planetarium {
    public static double time = 0;

    public static double GetUniversalTime() {
        return time;
    }
}

public static class HighLogic {
    public static GameScenes LoadedScene = GameScenes.LOADING;
    public static Game CurrentGame = new Game();
    public static GUISkin Skin = new GUISkin();

    public static bool LoadedSceneIsFlight {
        get { return LoadedScene == GameScenes.FLIGHT; }
    }
}

public static class FlightGlobals {
    public static List<CelestialBody> Bodies = new List<CelestialBody>();
    public static List<Vessel> Vessels = new List<Vessel>();
    public static Vessel ActiveVessel;
}

public struct Vector3d {
    public double x, y, z;

    public Vector3d(double x, double y, double z) {
        this.x = x; this.y = y; this.z = z;
    }

    public double magnitude {
        get { return Math.Sqrt(x * x + y * y + z * z); }
    }

    public static Vector3d operator *(Vector3d v, double f) {
        return new Vector3d(v.x * f, v.y * f, v.z * f);
    }

    public static Vector3d operator +(Vector3d a, Vector3d b) {
        return new Vector3d(a.x + b.x, a.y + b.y, a.z + b.z);
    }
}

public class CelestialBody {
    public string name;
    public int flightGlobalsIndex;
    public double Radius;
    public double sphereOfInfluence;

    public Vector3d GetWorldSurfacePosition(double lat, double lon, double alt) {
        double r = Radius + alt, la = lat * Math.PI / 180, lo = lon * Math.PI / 180;
        return new Vector3d(r * Math.Cos(la) * Math.Cos(lo), r * Math.Cos(la) * Math.Sin(lo), r * Math.Sin(la));
    }

    public override string ToString() {
        return name;
    }
}

public class AvailablePart {
    public string name;
    public string title;
    public int cost;
    public float mass;
    public int CrewCapacity;
    // The resources a new part of this kind holds: name and amount.
    public List<KeyValuePair<string, double>> resources = new List<KeyValuePair<string, double>>();
}

public class PartResourceDefinition {
    public string name;
}

public class PartResource {
    public PartResourceDefinition info = new PartResourceDefinition();
    public double amount;
}

public class PartResourceList {
    public List<PartResource> list = new List<PartResource>();
}

public class Part {
    public string name;
    public float mass;
    public Vector3 orgPos;
    public AvailablePart partInfo;
    public PartResourceList Resources = new PartResourceList();

    public Part(AvailablePart info) {
        partInfo = info;
        name = info.name;
        mass = info.mass;
        foreach (KeyValuePair<string, double> r in info.resources) {
            PartResource resource = new PartResource();
            resource.info.name = r.Key;
            resource.amount = r.Value;
            Resources.list.Add(resource);
        }
    }
}

public class ProtoPartSnapshot {
    public AvailablePart partInfo;
    public float mass;
}

public class ProtoCrewMember {
    public string name;
}

public class Orbit {
    public CelestialBody referenceBody;
    public double semiMajorAxis, inclination, LAN, eccentricity;
}

public class OrbitSnapshot {
    public int ReferenceBodyIndex;
    public double semiMajorAxis, inclination, LAN, eccentricity;

    public Orbit Load() {
        Orbit o = new Orbit();
        o.referenceBody = FlightGlobals.Bodies[ReferenceBodyIndex];
        o.semiMajorAxis = semiMajorAxis;
        o.inclination = inclination;
        o.LAN = LAN;
        o.eccentricity = eccentricity;
        return o;
    }
}

public class OrbitDriver {
    Vessel vessel;
    Orbit current;

    public OrbitDriver(Vessel vessel) {
        this.vessel = vessel;
    }

    // A new orbit puts the vessel in orbit of its body, at the semi-major axis less the radius.
    public Orbit orbit {
        get { return current; }
        set {
            current = value;
            vessel.mainBody = value.referenceBody;
            vessel.altitude = value.semiMajorAxis - value.referenceBody.Radius;
            vessel.situation = Vessel.Situations.ORBITING;
        }
    }
}

public class ProtoVessel {
    public Vessel vessel;
    public List<ProtoPartSnapshot> protoPartSnapshots = new List<ProtoPartSnapshot>();
    public OrbitSnapshot orbitSnapShot = new OrbitSnapshot();

    public Vessel.Situations situation {
        get { return vessel.situation; }
    }

    public List<ProtoCrewMember> GetVesselCrew() {
        return vessel.crew;
    }
}

public enum VesselType { Ship, Debris, Flag, SpaceObject, EVA, Unknown }

public class Vessel {
    public enum Situations { LANDED, SPLASHED, PRELAUNCH, FLYING, SUB_ORBITAL, ORBITING, ESCAPING }

    public string vesselName;
    public Guid id;
    public VesselType vesselType = VesselType.Ship;
    public Situations situation;
    public CelestialBody mainBody;
    public double latitude, longitude, altitude;
    public double verticalSpeed, horizontalSrfSpeed;
    public Vector3 angularVelocity;
    public Vector3d velocity;
    // Only the active vessel is loaded; a packed one's parts and crew are read through protoVessel.
    public bool packed = true;
    public ProtoVessel protoVessel = new ProtoVessel();
    public OrbitDriver orbitDriver;
    public List<ProtoCrewMember> crew = new List<ProtoCrewMember>();
    List<Part> loaded = new List<Part>();

    public Vessel(string name, List<Part> parts) {
        vesselName = name;
        // The id here is an MD5 hash of the name, so two vessels with the same name share one id;
        // the game gives every vessel its own unique id.
        id = new Guid(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(name)));
        loaded = parts;
        protoVessel.vessel = this;
        orbitDriver = new OrbitDriver(this);
        foreach (Part p in parts) {
            ProtoPartSnapshot snapshot = new ProtoPartSnapshot();
            snapshot.partInfo = p.partInfo;
            snapshot.mass = p.mass;
            protoVessel.protoPartSnapshots.Add(snapshot);
        }
    }

    public List<Part> parts {
        get { return packed ? new List<Part>() : loaded; }
    }

    /// <summary>
    /// Sums part masses only, so resource amounts add nothing here, while in the game a vessel's
    /// mass includes the resources its parts hold.
    /// </summary>
    public float GetTotalMass() {
        float mass = 0;
        foreach (Part p in loaded) mass += p.mass;
        return mass;
    }

    public int GetCrewCapacity() {
        int capacity = 0;
        foreach (Part p in loaded) capacity += p.partInfo.CrewCapacity;
        return capacity;
    }

    public int GetCrewCount() {
        return crew.Count;
    }

    public void SetPosition(Vector3d position) {
        double r = position.magnitude;
        altitude = r - mainBody.Radius;
        latitude = Math.Asin(position.z / r) * 180 / Math.PI;
        longitude = Math.Atan2(position.y, position.x) * 180 / Math.PI;
    }

    public Vector3d GetObtVelocity() {
        return velocity;
    }

    public void ChangeWorldVelocity(Vector3d change) {
        velocity = velocity + change;
    }
}

public class ShipConstruct {
    public List<Part> parts = new List<Part>();
}

// There is one only in the editor.
public class EditorLogic {
    public static EditorLogic fetch;
    public ShipConstruct ship;
}
