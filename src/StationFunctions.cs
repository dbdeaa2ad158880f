/*
 * Tracks one space station per celestial body, along with its upgrades. updateStationData rebuilds
 * the static stations array, indexed by body, from loaded and unloaded vessels that pass
 * isStation, and mirrors their ids into program.stations. monthly pays each station the income for
 * its level, upgrades it when its part counts meet the assigned goal, and then sets a higher goal.
 * getScore supplies those counts, and the two description methods render them. briefDesc and
 * descStations read the static array, so updateStationData must have run first.
 */
using System;

namespace SellingSpace {
    partial class StationFunctions {

        /// <summary>
        /// Goal slots follow this order, and each entry is matched as a substring of part titles.
        /// </summary>
        public static string[] objectiveParts = { "Cupola Module", "Gigantor XL Solar Array", "Communotron 88-88", "Gravioli Detector", "Mobile Processing Lab", "Hitchhiker Storage Container" };
        /// <summary>
        /// Indexed by the body's flightGlobalsIndex and filled by updateStationData.
        /// </summary>
        public static Vessel[] stations;

        /// <summary>
        /// Finds the station of each body: the first vessel, in FlightGlobals.Vessels order, that
        /// isStation holds for. program.stations keeps its id, or null where the body has none.
        /// </summary>
        public static void updateStationData(SpaceProgram program) {
            stations = new Vessel[FlightGlobals.Bodies.Count];
            foreach (Vessel v in FlightGlobals.Vessels) {
                int body = v.mainBody.flightGlobalsIndex;
                if (stations[body] == null && isStation(v)) stations[body] = v;
            }
            for (int x = 0; x < stations.Length; x++) {
                program.stations[x] = stations[x] == null ? null : stations[x].id.ToString();
            }
        }

        public static void monthly(SpaceProgram program) {
            updateStationData(program);
            for (int x = 0; x < program.stations.Length; x++) {
                if (program.stations[x] == null) continue;
                // Income uses the level from before any upgrade below, so an upgrade starts paying
                // the following month.
                program.monthlyProfit += Params.stationValues[program.stationUpgrades[x]];
                program.monthlyProfitStations += Params.stationValues[program.stationUpgrades[x]];
                // A fully upgraded station keeps no goal.
                if (program.stationUpgrades[x] >= Params.nStationUpgrades) {
                    program.stationGoals[x] = null;
                    continue;
                }
                int[] scores = getScore(stations[x]);
                // A goal is met when every objective count is at least its target. The level then
                // rises and the goal is cleared.
                if (program.stationGoals[x] != null) {
                    bool goalUnmet = false;
                    for (int y = 0; y < scores.Length; y++) {
                        if (program.stationGoals[x][y] > scores[y]) goalUnmet = true;
                    }
                    if (!goalUnmet) {
                        program.stationGoals[x] = null;
                        program.stationUpgrades[x]++;
                    }
                }
                // This also runs in the same pass right after an upgrade. The new goal is the
                // current counts array itself, raised in place: first one objective by 1 or 2,
                // then 0 to 2 more random raises that may hit the same slot. For example, counts
                // {1,0,0,0,1,0} with slot 1 raised by 2 give the goal {1,2,0,0,1,0}.
                if (program.stationUpgrades[x] < Params.nStationUpgrades && program.stationGoals[x] == null) {
                    program.stationGoals[x] = scores;
                    int rand = SellingSpace.random.Next(scores.Length);
                    int inc = SellingSpace.random.Next(2) + 1;
                    scores[rand] += inc;
                    int num = SellingSpace.random.Next(3);
                    for (int y = 0; y < num; y++) {
                        rand = SellingSpace.random.Next(scores.Length);
                        inc = SellingSpace.random.Next(2) + 1;
                        scores[rand] += inc;
                    }
                }
            }
        }

        public static string briefDesc(SpaceProgram program) {
            int actual = 0;
            for (int x = 0; x < stations.Length; x++) {
                if (stations[x] != null) actual++;
            }
            if (actual == 0) return "No valid stations are present in orbit around any celestial body";
            string ret = actual + " space stations are being operated";
            // The condition checks the overall last-month profit, while the figure shown is the
            // stations' share.
            if (program.lastMonthlyProfit > 0) {
                ret += "\nReturning a profit of " + SpaceProgram.formatMoney(program.lastMonthlyProfitStations) + " last month";
            }
            return ret; 
        }

        public static string descStations(SpaceProgram program) {
            String s = "Stations";
            s += "\nStation upgrades are assigned and processed once a month and increase the income of the station.\n";
            bool foundOne = false;
            for (int y = 0; y < stations.Length; y++) {
                if (stations[y] == null) continue;
                foundOne = true;
                s += "\n" + stations[y].vesselName + " (" + stations[y].mainBody.name + ")";
                s += "\n   Monthly Income: " + SpaceProgram.formatMoney(Params.stationValues[program.stationUpgrades[y]]);
                s += "\n   Upgrades: " + program.stationUpgrades[y] + "/" + Params.nStationUpgrades;
                if (program.stationGoals[y] != null) {
                    bool goalUnmet = false;
                    // Lists how many more parts each objective in the goal needs. A met goal waits
                    // for the monthly pass to apply the upgrade.
                    int[] scores = getScore(stations[y]);
                    for (int x = 0; x < scores.Length; x++) {
                        if (scores[x] < program.stationGoals[y][x]) {
                            int diff = program.stationGoals[y][x] - scores[x];
                            s += "\n      Requires " + diff + " additional " + objectiveParts[x];
                            goalUnmet = true;
                        }
                    }
                    if (!goalUnmet) s += "\n    Has all necessary components for upgrade, waiting for end of month";
                }
            }
            if (!foundOne) {
                s = "You have no current space stations. A station is defined as a craft with at least one Processing Lab and at least one docking port in orbit around a celestial body. Each body may have at most one space station.";
            }
            return s;
        }

        /// <summary>
        /// Counts parts per objective by title substring. Packed vessels are read from their saved
        /// part snapshots, and loaded ones from their live parts.
        /// </summary>
        public static int [] getScore(Vessel v) {
            int [] parts = new int[objectiveParts.Length];
            for (int x = 0; x < objectiveParts.Length; x++) {
                if (v.packed) {
                    foreach (ProtoPartSnapshot p in v.protoVessel.protoPartSnapshots) {
                        if (p.partInfo.title.Contains(objectiveParts[x])) parts[x] += 1;
                    }
                } else {
                    foreach (Part p in v.parts) {
                        if (p.partInfo.title.Contains(objectiveParts[x])) parts[x] += 1;
                    }
                }
            }
            return parts;
        }

        /// <summary>
        /// A station must be orbiting and carry both a part titled with Processing Lab and a
        /// docking part; "ocking" matches Docking and docking alike. Packed vessels also accept a
        /// part whose name contains ockingPort.
        /// </summary>
        public static bool isStation(Vessel v) {
            bool hasLab = false;
            bool hasPort = false;
            bool inOrbit = false;
            if (v.situation == Vessel.Situations.ORBITING) inOrbit = true;
            if (v.packed) {
                foreach (ProtoPartSnapshot p in v.protoVessel.protoPartSnapshots) {
                    if (p.partInfo.name.Contains("ockingPort")) hasPort = true;
                    if (p.partInfo.title.Contains("ocking")) hasPort = true;
                    if (p.partInfo.title.Contains("Processing Lab")) hasLab = true;
                }
            } else {
                foreach (Part p in v.parts) {
                    if (p.partInfo.title.Contains("ocking")) hasPort = true;
                    if (p.partInfo.title.Contains("Processing Lab")) hasLab = true;
                }
            }
            return hasLab && hasPort && inOrbit;
        }
    }
}
