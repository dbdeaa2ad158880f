/*
 * Saves a SpaceProgram as a flat text file of key=value lines in the KSP.IO storage kept for the
 * SellingSpace type, and loads it back. save writes scalar totals first, then indexed station and
 * base entries, then grouped lane and rover records. Only while a cargo delivery is under way does
 * it also write the shipment ids and spending totals. load reads the lines back through
 * readProgram, which matches keys mostly by substring and relies on the write order: each lane or
 * rover header line opens a record that the lines after it fill. nextLine filters out blank lines,
 * opening braces and # comments for the reader.
 */
using System;
using UnityEngine;

namespace SellingSpace {
    class DiskOperations {

        const string NamespacePrefix = "SpaceIndustry.";

        public static void save(SpaceProgram program, string name) {
            MonoBehaviour.print("Saving SellSpace game");

            KSP.IO.TextWriter file = KSP.IO.TextWriter.CreateForType<SellingSpace>(name,null);
            
            // One line is written per past month, in list order, and load appends them back in
            // that same order.
            foreach (double l in program.prevMonthProfits) {
                file.WriteLine("prevMonthly=" + l);
            }
            file.WriteLine("currentDay=" + program.currentDay);
            file.WriteLine("currentMonth=" + program.currentMonth);
            file.WriteLine("monthlyProfit=" + program.monthlyProfit);
            file.WriteLine("monthlySales=" + program.monthlySales);
            file.WriteLine("monthlyProfitCargo=" + program.monthlyProfitCargo);
            file.WriteLine("monthlyProfitRovers=" + program.monthlyProfitRovers);
            file.WriteLine("monthlyProfitStations=" + program.monthlyProfitStations);
            file.WriteLine("monthlyProfitBases=" + program.monthlyProfitBases);
            file.WriteLine("lastMonthlyProfit=" + program.lastMonthlyProfit);
            file.WriteLine("lastMonthlyProfitCargo=" + program.lastMonthlyProfitCargo);
            file.WriteLine("lastMonthlyProfitRovers=" + program.lastMonthlyProfitRovers);
            file.WriteLine("lastMonthlyProfitStations=" + program.lastMonthlyProfitStations);
            file.WriteLine("lastMonthlyProfitBases=" + program.lastMonthlyProfitBases);
            // microPos is static on SellingSpace, yet its position is stored in each program file.
            file.WriteLine("miniX=" + SellingSpace.microPos.x);
            file.WriteLine("miniY=" + SellingSpace.microPos.y);
            // Indexed entries use the form key=index/value, and goals add the objective as
            // index/objective@count. For example, stationGoal=2/4@3 means station slot 2 needs 3
            // of objective 4.
            for (int x = 0; x < program.stations.Length; x++) {
                // Empty station slots are not written, so they keep their defaults after load.
                if (program.stations[x] != null) {
                    file.WriteLine ("stationID="+ x + "/" + program.stations[x]);
                    file.WriteLine ("stationUpgrades="+ x + "/" + program.stationUpgrades[x]);
                    // This continue skips only the goal lines; the id and upgrade lines for the
                    // slot are already written.
                    if (program.stationGoals[x] == null) continue;
                    for (int y = 0; y < program.stationGoals[x].Length; y++) {
                        file.WriteLine("stationGoal=" + x + "/" + y + "@" + program.stationGoals[x][y]);
                    }
                }
            }
            for (int x = 0; x < program.baseLat.Length; x++) {
                // A base slot counts as present only when its latitude is nonzero. A slot at zero
                // latitude is skipped along with all its fields.
                if (program.baseLat[x] != 0) {
                    file.WriteLine("baseLong=" + x + "/" + program.baseLong[x]);
                    file.WriteLine("baseLat=" + x + "/" + program.baseLat[x]);
                    file.WriteLine("baseUpgrades=" + x + "/" + program.baseUpgrades[x]);
                    file.WriteLine("baseExplores=" + x + "/" + program.baseExploreUpgrades[x]);
                    if (program.baseGoals[x] == null) continue;
                    for (int y = 0; y < program.baseGoals[x].Length; y++) {
                        file.WriteLine("baseGoal=" + x + "/" + y + "@" + program.baseGoals[x][y]);
                    }
                }
            }
            // Each lane is written as a header line followed by its fields. readProgram assigns
            // fields to the most recent header, so this order has to match the reader's.
            foreach (ShippingLane l in program.lanes) {
                file.WriteLine("deliverySystem=" + l.name);
                file.WriteLine("cost=" + l.cost);
                file.WriteLine("price=" + l.price);
                file.WriteLine("cargo=" + l.maxCargo);
                file.WriteLine("target=" + l.targetBody);
                file.WriteLine("landing=" + l.landingIncluded);
            }
            // Rovers reuse the cargo and target keys that lanes use; the reader tells them apart
            // by which header came last.
            foreach (RoverRecord r in program.rovers) {
                file.WriteLine("rover=" + r.name);
                file.WriteLine("cargo=" + r.cargo);
                file.WriteLine("target=" + r.body);
                file.WriteLine("crew=" + r.crew);
            }
            // Shipment state is written only during a cargo delivery. On load, cargoUnderway=True
            // restores that mission type.
            if (program.currentMission == SpaceProgram.MISSIONTYPE.CARGO_DELIVERY) {
                file.WriteLine("cargoUnderway=True");
                foreach (ShipRecord r in program.shipsOnRecord) {
                    file.WriteLine("underway=" + r.id);
                }
                file.WriteLine("spendingParts=" + program.spendingParts);
                file.WriteLine("spendingFuel=" + program.spendingFuels);
                file.WriteLine("spendingFacilities=" + program.spendingFacilities);
                file.WriteLine("spendingTransport=" + program.spendingShipping);
                file.WriteLine("recoveredParts=" + program.recoveredParts);
            }
            file.Close();
        }

        /// <summary>
        /// Returns null if readProgram throws, after printing the message, and closes the reader in
        /// either case. A parse failure on any line outside readProgram's inner try therefore
        /// discards the whole load.
        /// </summary>
        public static SpaceProgram load(string path) {
            KSP.IO.TextReader reader = KSP.IO.TextReader.CreateForType<SellingSpace>(path,null);
            try {
                return readProgram(reader, path);
            } catch (Exception e) {
                MonoBehaviour.print(e.Message);
                return null;
            } finally {
                reader.Close();
            }
        }

        /// <summary>
        /// Builds a new SpaceProgram line by line until end of file or a line that is exactly a
        /// closing brace. Each key is tested against every branch, so one line can match more than
        /// one of them.
        /// </summary>
        private static SpaceProgram readProgram(KSP.IO.TextReader reader, string name) {
            SpaceProgram program = new SpaceProgram();
            ShippingLane lane = null;
            RoverRecord rover = null;
            MonoBehaviour.print("Loading from file");
            
            for (string line = nextLine(reader); line != null && !line.Equals("}"); line = nextLine(reader)) {
                if (line.IndexOf('=') != -1) {
                    // pair supplies only the key. The value is everything after the first '=', so
                    // a value that itself contains '=' stays whole, and literal \n sequences
                    // become newlines.
                    string[] pair = line.Split('=');
                    string key = pair[0].Trim();
                    string value = line.Substring(line.IndexOf('=') + 1).Trim().Replace("\\n", "\n");
                    if (key.Contains("currentDay")) {
                        program.currentDay = int.Parse(value);
                    }
                    if (key.Contains("currentMonth")) {
                        program.currentMonth = int.Parse(value);
                    }
                    if (key.Contains("stationID")) {
                        String[] entry = value.Split('/');
                        int i = int.Parse(entry[0]);
                        program.stations[i] = entry[1];
                    }
                    if (key.Contains("stationUpgrades")) {
                        String[] entry = value.Split('/');
                        int i = int.Parse(entry[0]);
                        program.stationUpgrades[i] = int.Parse(entry[1]);
                    }
                    if (key.Contains("stationGoal")) {
                        String[] entry = value.Split('/');
                        int i = int.Parse(entry[0]);
                        String[] entry2 = entry[1].Split('@');
                        int j = int.Parse(entry2[0]);
                        int k = int.Parse(entry2[1]);
                        // Goal arrays are created on first use, with one slot per objective part,
                        // so any objective missing from the file stays at zero.
                        if (program.stationGoals[i] == null) program.stationGoals[i] = new int[StationFunctions.objectiveParts.Length];
                        program.stationGoals[i][j] = k;
                    }
                    if (key.Contains("baseLong")) {
                        String[] entry = value.Split('/');
                        int i = int.Parse(entry[0]);
                        program.baseLong[i] = double.Parse(entry[1]);
                    }
                    if (key.Contains("baseLat")) {
                        String[] entry = value.Split('/');
                        int i = int.Parse(entry[0]);
                        program.baseLat[i] = double.Parse(entry[1]);
                    }
                    if (key.Contains("baseUpgrades")) {
                        String[] entry = value.Split('/');
                        int i = int.Parse(entry[0]);
                        program.baseUpgrades[i] = int.Parse(entry[1]);
                    }
                    if (key.Contains("baseExplores")) {
                        String[] entry = value.Split('/');
                        int i = int.Parse(entry[0]);
                        program.baseExploreUpgrades[i] = int.Parse(entry[1]);
                    }
                    if (key.Contains("baseGoal")) {
                        String[] entry = value.Split('/');
                        int i = int.Parse(entry[0]);
                        String[] entry2 = entry[1].Split('@');
                        int j = int.Parse(entry2[0]);
                        int k = int.Parse(entry2[1]);
                        // Base goals are sized by BaseFunctions' objective list, just as station
                        // goals use StationFunctions'.
                        if (program.baseGoals[i] == null) program.baseGoals[i] = new int[BaseFunctions.objectiveParts.Length];
                        program.baseGoals[i][j] = k;
                    }
                    // Equals is used instead of Contains because every longer monthlyProfit key
                    // would also contain this text.
                    if (key.Equals("monthlyProfit")) {
                        program.monthlyProfit = Double.Parse(value);
                    }
                    if (key.Contains("monthlySales")) {
                        program.monthlySales = int.Parse(value);
                    }
                    if (key.Contains("monthlyProfitCargo")) {
                        program.monthlyProfitCargo = Double.Parse(value);
                    }
                    if (key.Contains("monthlyProfitRovers")) {
                        program.monthlyProfitRovers = Double.Parse(value);
                    }
                    if (key.Contains("monthlyProfitStations")) {
                        program.monthlyProfitStations = Double.Parse(value);
                    }
                    if (key.Contains("monthlyProfitBases")) {
                        program.monthlyProfitBases = Double.Parse(value);
                    }
                    // Equals again, because lastMonthlyProfitCargo and its siblings contain this
                    // key.
                    if (key.Equals("lastMonthlyProfit")) {
                        program.lastMonthlyProfit = Double.Parse(value);
                    }
                    if (key.Contains("lastMonthlyProfitCargo")) {
                        program.lastMonthlyProfitCargo = Double.Parse(value);
                    }
                    if (key.Contains("lastMonthlyProfitRovers")) {
                        program.lastMonthlyProfitRovers = Double.Parse(value);
                    }
                    if (key.Contains("lastMonthlyProfitStations")) {
                        program.lastMonthlyProfitStations = Double.Parse(value);
                    }
                    if (key.Contains("lastMonthlyProfitBases")) {
                        program.lastMonthlyProfitBases = Double.Parse(value);
                    }
                    if (key.Contains("miniX")) {
                        // Set also fixes the width and height to 30, whatever they were before.
                        SellingSpace.microPos.Set(float.Parse(value), SellingSpace.microPos.y, 30, 30);
                    }
                    if (key.Contains("miniY")) {
                        SellingSpace.microPos.Set(SellingSpace.microPos.x, float.Parse(value), 30, 30);
                    }
                    if (key.Contains("prevMonthly")) {
                        program.prevMonthProfits.Add(Double.Parse(value));
                    }
                    // A lane header closes any open rover, so the shared keys that follow go to
                    // this lane.
                    if (key.Contains("deliverySystem")) {
                        lane = new ShippingLane();
                        lane.name = value;
                        rover = null;
                        program.lanes.Add(lane);
                    }
                    // A rover header likewise closes the open lane.
                    if (key.Contains("rover")) {
                        lane = null;
                        rover = new RoverRecord();
                        rover.name = value;
                        program.rovers.Add(rover);
                    }
                    if (key.Contains("cargoUnderway")) {
                        if (value.Contains("True")) program.currentMission = SpaceProgram.MISSIONTYPE.CARGO_DELIVERY;
                    }
                    // Contains is case-sensitive, so cargoUnderway, with its capital U, does not
                    // enter this branch.
                    if (key.Contains("underway")) {
                        ShipRecord record = new ShipRecord();
                        record.id = value;
                        program.shipsOnRecord.Add(record);
                    }
                    // An error in this block is printed and that line is skipped, so a bad
                    // spending, lane or rover value does not stop the load. Errors in the branches
                    // above propagate up to load.
                    try {
                        if (key.Contains("spendingParts")) {
                            program.spendingParts = double.Parse(value);
                        }
                        if (key.Contains("spendingFuel")) {
                            program.spendingFuels = double.Parse(value);
                        }
                        if (key.Contains("spendingTransport")) {
                            program.spendingShipping = double.Parse(value);
                        }
                        if (key.Contains("spendingFacilities")) {
                            program.spendingFacilities = double.Parse(value);
                        }
                        if (key.Contains("recoveredParts")) {
                            program.recoveredParts = double.Parse(value);
                        }
                        // Lane and rover fields share key names; the record opened by the latest
                        // header receives them. Keys that appear before any header are ignored
                        // here.
                        if (lane != null) {
                            if (key.Contains("cost")) {
                                lane.cost = double.Parse(value);
                            }
                            if (key.Contains("price")) {
                                lane.price = double.Parse(value);
                            }
                            if (key.Contains("cargo")) {
                                lane.maxCargo = double.Parse(value);
                            }
                            if (key.Contains("landing")) {
                                // The bool was written as text, so "True" reads back as true and
                                // anything else as false.
                                lane.landingIncluded = value.Contains("True");
                            }
                            if (key.Contains("target")) {
                                lane.targetBody = short.Parse(value);
                            }
                        } else if (rover != null) {
                            if (key.Contains("cargo")) {
                                rover.cargo = double.Parse(value);
                            }
                            if (key.Contains("crew")) {
                                rover.crew = short.Parse(value);
                            }
                            if (key.Contains("target")) {
                                rover.body = short.Parse(value);
                            }
                        }
                    } catch (Exception e) {
                        MonoBehaviour.print(e.Message);
                    }
                }
            }
            return program;
        }

        /// <summary>
        /// Returns the next trimmed line that is not empty, not an opening brace and not starting
        /// with '#', or null at end of file.
        /// </summary>
        private static string nextLine(KSP.IO.TextReader reader) {
            string line = reader.ReadLine();
            if (line != null)
                line = line.Trim();
            while (line != null && (line.Length == 0 || line.Equals("{") || line[0] == '#')) {
                line = reader.ReadLine();
                if (line != null)
                    line = line.Trim();
            }
            return line;
        }
    }
}
