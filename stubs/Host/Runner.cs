// The stand-in game: it plays the game's part for the add-ons it finds in GameData/, by their
// KSPAddon attribute, driven by one command a line (see the README). It loads scenes, runs
// frames (Update on each add-on, then the draw queue), keeps the vessels and fires the events.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Host {
    public class Runner {
        public string root;
        // The last frame's screen: each window's title, text areas and buttons.
        public string screen = "";
        public List<object> addons = new List<object>();
        public Dictionary<string, AvailablePart> partDefs = new Dictionary<string, AvailablePart>();
        HashSet<KSPAddon> started = new HashSet<KSPAddon>();
        List<Type> addonTypes = new List<Type>();
        bool mouseDownNext = false;

        static readonly string[][] bodies = {
            new[] { "Sun", "261600000", "Infinity" }, new[] { "Kerbin", "600000", "84159286" },
            new[] { "Mun", "200000", "2429559" }, new[] { "Minmus", "60000", "2247428" },
            new[] { "Moho", "250000", "9646663" }, new[] { "Eve", "700000", "85109365" },
            new[] { "Duna", "320000", "47921949" }, new[] { "Ike", "130000", "1049599" },
            new[] { "Jool", "6000000", "2455985200" }, new[] { "Laythe", "500000", "3723645" },
            new[] { "Vall", "300000", "2406401" }, new[] { "Bop", "65000", "1221060" },
            new[] { "Tylo", "600000", "10856518" }, new[] { "Gilly", "13000", "126123" },
            new[] { "Pol", "44000", "1042138" }, new[] { "Dres", "138000", "32832840" },
            new[] { "Eeloo", "210000", "119082940" } };

        public Runner(string gameFolder) {
            root = gameFolder.Replace("\\", "/").TrimEnd('/') + "/";
            KSPUtil.ApplicationRootPath = root;
            FlightGlobals.Bodies = new List<CelestialBody>();
            for (int i = 0; i < bodies.Length; i++) {
                CelestialBody body = new CelestialBody();
                body.name = bodies[i][0];
                body.flightGlobalsIndex = i;
                body.Radius = double.Parse(bodies[i][1], CultureInfo.InvariantCulture);
                body.sphereOfInfluence = double.Parse(bodies[i][2], CultureInfo.InvariantCulture);
                FlightGlobals.Bodies.Add(body);
            }
            FlightGlobals.Vessels = new List<Vessel>();
            FlightGlobals.ActiveVessel = null;
            GameEvents.onLaunch = new EventData<EventReport>();
            GameEvents.onGameSceneLoadRequested = new EventData<GameScenes>();
            GameEvents.onVesselRecovered = new EventData<ProtoVessel>();
            GameEvents.onGameStateSaved = new EventData<Game>();
            RenderingManager.queue.Clear();
            MonoBehaviour.kept.Clear();
            Planetarium.time = 0;
            HighLogic.LoadedScene = GameScenes.LOADING;
            HighLogic.CurrentGame = new Game();
            EditorLogic.fetch = null;
            Input.mousePosition = new Vector3(0, 0, 0);

            readParts(Path.Combine(AppContext.BaseDirectory, "parts.cfg"));
            string gameData = root + "GameData";
            foreach (string file in Directory.GetFiles(gameData, "*.cfg", SearchOption.AllDirectories)) readParts(file);
            foreach (string file in Directory.GetFiles(gameData, "*.dll", SearchOption.AllDirectories)) {
                foreach (Type t in loadPlugin(file).GetTypes()) {
                    if (t.GetCustomAttributes(typeof(KSPAddon), true).Length > 0) addonTypes.Add(t);
                }
            }
        }

        // An assembly of that name that the process already has is used as it is.
        static Assembly loadPlugin(string file) {
            try {
                return Assembly.Load(AssemblyName.GetAssemblyName(file));
            } catch (FileNotFoundException) {
                return Assembly.LoadFrom(file);
            }
        }

        /// <summary>
        /// Reads only a part's name, title, mass, cost and CrewCapacity, and each RESOURCE node's
        /// name and amount; the game's loader keeps every key and node of a part config.
        /// </summary>
        void readParts(string file) {
            AvailablePart part = null;
            string pending = "", node = "", resource = "";
            double amount = 0;
            int depth = 0;
            foreach (string raw in File.ReadAllLines(file)) {
                string line = raw.Contains("//") ? raw.Substring(0, raw.IndexOf("//")) : raw;
                line = line.Trim();
                if (line == "") continue;
                if (line == "{") {
                    depth++;
                    if (depth == 1 && pending == "PART") part = new AvailablePart();
                    node = depth == 2 ? pending : node;
                } else if (line == "}") {
                    if (part != null && depth == 2 && node == "RESOURCE") part.resources.Add(new KeyValuePair<string, double>(resource, amount));
                    if (part != null && depth == 1) {
                        partDefs[part.name] = part;
                        part = null;
                    }
                    depth--;
                } else if (!line.Contains('=')) {
                    pending = line;
                } else if (part != null) {
                    string key = line.Substring(0, line.IndexOf('=')).Trim();
                    string value = line.Substring(line.IndexOf('=') + 1).Trim();
                    if (depth == 2 && node == "RESOURCE") {
                        if (key == "name") resource = value;
                        if (key == "amount") amount = double.Parse(value, CultureInfo.InvariantCulture);
                    } else if (depth == 1) {
                        if (key == "name") part.name = value;
                        if (key == "title") part.title = value;
                        if (key == "mass") part.mass = float.Parse(value, CultureInfo.InvariantCulture);
                        if (key == "cost") part.cost = int.Parse(value, CultureInfo.InvariantCulture);
                        if (key == "CrewCapacity") part.CrewCapacity = int.Parse(value, CultureInfo.InvariantCulture);
                    }
                }
            }
        }

        void say(string text) {
            Console.WriteLine(text);
        }

        // Start, Update and drawing run as the engine runs them: an exception is logged and the
        // game goes on.
        void guarded(string what, Action action) {
            try {
                action();
            } catch (Exception e) {
                if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                say("Exception in " + what + ": " + e.GetType().Name + ": " + e.Message);
            }
        }

        void call(object addon, string method) {
            MethodInfo m = addon.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m != null) guarded(addon.GetType().Name + "." + method, () => m.Invoke(addon, null));
        }

        static bool fits(KSPAddon.Startup startup, GameScenes scene) {
            return startup == KSPAddon.Startup.SpaceCentre && scene == GameScenes.SPACECENTER;
        }

        public void loadScene(GameScenes scene) {
            GameEvents.onGameSceneLoadRequested.Fire(scene);
            addons.RemoveAll(a => !MonoBehaviour.kept.Contains(a));
            RenderingManager.queue.Clear();
            HighLogic.LoadedScene = scene;
            EditorLogic.fetch = scene == GameScenes.EDITOR ? new EditorLogic() : null;
            foreach (Type t in addonTypes) {
                KSPAddon addon = (KSPAddon)t.GetCustomAttributes(typeof(KSPAddon), true)[0];
                if (!fits(addon.startup, scene)) continue;
                if (addon.once && started.Contains(addon)) continue;
                started.Add(addon);
                object created = Activator.CreateInstance(t);
                addons.Add(created);
                call(created, "Start");
            }
        }

        public void frame() {
            GUI.screen.Clear();
            Input.mouseDown = mouseDownNext;
            mouseDownNext = false;
            foreach (object addon in addons.ToList()) call(addon, "Update");
            foreach (Callback draw in RenderingManager.queue.ToList()) guarded("drawing", () => draw());
            Input.mouseDown = false;
            screen = GUI.screen.ToString();
        }

        public Vessel vessel(string name) {
            Vessel v = FlightGlobals.Vessels.Find(x => x.vesselName == name);
            if (v == null) throw new ArgumentException("no vessel " + name);
            return v;
        }

        CelestialBody body(string name) {
            int index;
            if (int.TryParse(name, out index)) return FlightGlobals.Bodies[index];
            CelestialBody b = FlightGlobals.Bodies.Find(x => x.name == name);
            if (b == null) throw new ArgumentException("no body " + name);
            return b;
        }

        void place(Vessel v, string[] w) {
            v.mainBody = body(w[2]);
            v.situation = (Vessel.Situations)Enum.Parse(typeof(Vessel.Situations), w[3]);
            v.latitude = double.Parse(w[4], CultureInfo.InvariantCulture);
            v.longitude = double.Parse(w[5], CultureInfo.InvariantCulture);
            v.altitude = double.Parse(w[6], CultureInfo.InvariantCulture);
            v.protoVessel.orbitSnapShot.ReferenceBodyIndex = v.mainBody.flightGlobalsIndex;
            v.protoVessel.orbitSnapShot.semiMajorAxis = v.mainBody.Radius + v.altitude;
        }

        List<Part> parts(IEnumerable<string> names) {
            List<Part> list = new List<Part>();
            foreach (string n in names) {
                if (!partDefs.ContainsKey(n)) throw new ArgumentException("no part " + n);
                list.Add(new Part(partDefs[n]));
            }
            return list;
        }

        // The figure after 'Distance to target' on the screen.
        double distance() {
            int at = screen.IndexOf("Distance to target", StringComparison.OrdinalIgnoreCase);
            if (at < 0) throw new InvalidOperationException("no distance to target on the screen");
            string rest = screen.Substring(at + "Distance to target".Length).TrimStart(':', ' ');
            return int.Parse(new string(rest.TakeWhile(c => char.IsDigit(c) || c == '-').ToArray())) / 100000.0;
        }

        // What a player does: small steps in longitude and latitude tell where the target is, and
        // the vessel goes there, and to the target altitude where one is shown.
        void steer() {
            Vessel v = FlightGlobals.ActiveVessel;
            double step = 0.01;
            frame();
            double d0 = distance();
            v.longitude += step;
            frame();
            double d1 = distance();
            v.latitude += step;
            frame();
            double d2 = distance();
            v.longitude -= step + (d1 - d0 - step * step) / (2 * step);
            v.latitude -= step + (d2 - d1 - step * step) / (2 * step);
            int at = screen.IndexOf("Target Altitude: ");
            if (at >= 0) {
                string rest = screen.Substring(at + "Target Altitude: ".Length);
                v.altitude = int.Parse(new string(rest.TakeWhile(char.IsDigit).ToArray()));
            }
            frame();
        }

        public void run(string line) {
            line = line.Trim();
            if (line == "" || line.StartsWith("#")) return;
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string rest = line.Substring(w[0].Length).Trim();
            try {
                switch (w[0]) {
                    case "game":
                        HighLogic.CurrentGame = new Game();
                        HighLogic.CurrentGame.Title = rest;
                        break;
                    case "scene":
                        loadScene((GameScenes)Enum.Parse(typeof(GameScenes), w[1]));
                        break;
                    case "frame":
                        for (int i = w.Length > 1 ? int.Parse(w[1]) : 1; i > 0; i--) frame();
                        break;
                    case "days":
                        for (int i = int.Parse(w[1]); i > 0; i--) {
                            Planetarium.time += 86401;
                            frame();
                        }
                        break;
                    case "show":
                        Console.Write(screen);
                        break;
                    case "click":
                        // "click LABEL @N" presses the Nth button with that label.
                        GUI.clickSkip = 0;
                        if (w.Length > 2 && w[w.Length - 1].StartsWith("@")) {
                            GUI.clickSkip = int.Parse(w[w.Length - 1].Substring(1)) - 1;
                            rest = rest.Substring(0, rest.LastIndexOf('@')).Trim();
                        }
                        GUI.click = rest;
                        frame();
                        if (GUI.click != null) say("No button '" + rest + "' on the screen");
                        GUI.click = null;
                        break;
                    case "mouse":
                        Input.mousePosition = new Vector3(float.Parse(w[1], CultureInfo.InvariantCulture), float.Parse(w[2], CultureInfo.InvariantCulture), 0);
                        mouseDownNext = w.Length > 3 && w[3] == "down";
                        break;
                    case "vessel":
                        Vessel created = new Vessel(w[1], parts(w.Skip(7)));
                        place(created, w);
                        // Every seat is filled with a numbered crew member; in the game a vessel
                        // carries only the crew assigned to it, and seats may stay empty.
                        for (int i = 0; i < created.GetCrewCapacity(); i++) {
                            ProtoCrewMember kerbal = new ProtoCrewMember();
                            kerbal.name = "Kerbal " + (i + 1);
                            created.crew.Add(kerbal);
                        }
                        FlightGlobals.Vessels.Add(created);
                        break;
                    case "move":
                        place(vessel(w[1]), w);
                        break;
                    case "fly":
                        FlightGlobals.ActiveVessel = vessel(w[1]);
                        // Only the active vessel is unpacked here; the game also loads other
                        // vessels near the active one.
                        foreach (Vessel v in FlightGlobals.Vessels) v.packed = v != FlightGlobals.ActiveVessel;
                        break;
                    case "launch":
                        // Fires onLaunch alone, with no vessel added or made active, whereas in
                        // the game the event accompanies an actual launch.
                        GameEvents.onLaunch.Fire(new EventReport());
                        break;
                    case "recover":
                        Vessel recovered = vessel(w[1]);
                        GameEvents.onVesselRecovered.Fire(recovered.protoVessel);
                        FlightGlobals.Vessels.Remove(recovered);
                        if (FlightGlobals.ActiveVessel == recovered) FlightGlobals.ActiveVessel = null;
                        break;
                    case "editor":
                        if (EditorLogic.fetch == null) throw new InvalidOperationException("not in the editor");
                        EditorLogic.fetch.ship = new ShipConstruct();
                        EditorLogic.fetch.ship.parts = parts(w.Skip(1));
                        break;
                    case "save":
                        // Fires onGameStateSaved without writing any save file, which the game
                        // writes when it saves.
                        GameEvents.onGameStateSaved.Fire(HighLogic.CurrentGame);
                        break;
                    case "vessels":
                        foreach (Vessel v in FlightGlobals.Vessels) {
                            say(v.vesselName + " " + v.mainBody.name + " " + v.situation + " " + v.latitude.ToString("0.####", CultureInfo.InvariantCulture) + " " + v.longitude.ToString("0.####", CultureInfo.InvariantCulture) + " " + Math.Round(v.altitude) + " " + v.GetTotalMass() + "t");
                        }
                        break;
                    case "steer":
                        steer();
                        break;
                    default:
                        say("Unknown command: " + w[0]);
                        break;
                }
            } catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException || e is InvalidOperationException) {
                say("Can't do '" + line + "': " + e.Message);
            }
        }
    }
}
