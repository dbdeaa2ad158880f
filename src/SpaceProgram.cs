/*
 * Holds the whole state of one business game and the bookkeeping around it. startCargo zeroes the
 * run's spending fields and its list of ship ids. calculateCargo ends the run by picking the
 * recorded ship carrying the most cargo and turning the run's net cost into a ShippingLane.
 * ShippingLane.purchase and RoverRecord.purchaseMade add each sale into the program's monthly
 * totals. monthly moves those totals into the last-month fields and the history list, and
 * quarterly sums that history. Text for the player goes into results, and calculateCargo and
 * quarterly raise SellingSpace.displayingResults to show it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SellingSpace {
    /// <summary>
    /// The business of one game: the mission underway, the proven delivery systems and rovers,
    /// stations and bases by body, and the monthly figures.
    /// </summary>
    public class SpaceProgram {
        /// <summary>
        /// currentMission goes to CARGO_DELIVERY in startCargo and back to NO_TASK when
        /// calculateCargo ends the run, whatever its outcome.
        /// </summary>
        public enum MISSIONTYPE { NO_TASK, CARGO_DELIVERY, ROVER_TESTING, AIRCRAFT_TESTING, BASE_EXPLORE }
        public MISSIONTYPE currentMission = MISSIONTYPE.NO_TASK;

        public int currentDay = 0;
        public int currentMonth = 0;
        public List<ShippingLane> lanes = new List<ShippingLane>();
        public List<RoverRecord> rovers = new List<RoverRecord>();
        public List<ShipRecord> shipsOnRecord = new List<ShipRecord>();
        /// <summary>
        /// One entry per monthly call, appended after that month's station and base calls;
        /// quarterly sums the last three.
        /// </summary>
        public List<double> prevMonthProfits = new List<double>();

        /// <summary>
        /// Running total for the month. Every purchase in this file adds its profit both here and
        /// to one category field below, and monthly copies all five into the last-month fields and
        /// zeroes them.
        /// </summary>
        public double monthlyProfit = 0;
        public double monthlyProfitCargo = 0;
        public double monthlyProfitRovers = 0;
        public double monthlyProfitStations = 0;
        public double monthlyProfitBases = 0;
        public double lastMonthlyProfit = 0;
        public double lastMonthlyProfitCargo = 0;
        public double lastMonthlyProfitRovers = 0;
        public double lastMonthlyProfitStations = 0;
        public double lastMonthlyProfitBases = 0;
        /// <summary>
        /// Counts lane and rover purchases alike; monthly zeroes it without keeping a copy.
        /// </summary>
        public int monthlySales = 0;

        //the cargo run underway
        public double spendingParts = 0;
        public double spendingFuels = 0;
        public double spendingFacilities = 0;
        public double spendingShipping = 0;
        /// <summary>
        /// Subtracted in getCost, so recovering hardware lowers the run's cost and can take it
        /// below zero.
        /// </summary>
        public double recoveredParts = 0;
        public double cargoUnderway = 0;
        // The price of a unit of any non-electric resource.
        public double fuelPrice = 0.5;

        /// <summary>
        /// calculateCargo, setResultsToHelp and quarterly each replace this text whole rather than
        /// append to it.
        /// </summary>
        public string results = "";

        // One slot per body, indexed by flightGlobalsIndex.
        public string[] stations = new string[FlightGlobals.Bodies.Count];
        /// <summary>
        /// Every array here is sized from FlightGlobals.Bodies.Count when the program object is
        /// created, so the bodies must be loaded first; a body added later has no slot, and
        /// indexing it throws.
        /// </summary>
        public int[] stationUpgrades = new int[FlightGlobals.Bodies.Count];
        /// <summary>
        /// Jagged, as is baseGoals: each body's inner array stays null until something assigns it.
        /// </summary>
        public int[][] stationGoals = new int[FlightGlobals.Bodies.Count][];
        public double[] baseLong = new double[FlightGlobals.Bodies.Count];
        public double[] baseLat = new double[FlightGlobals.Bodies.Count];
        public int[] baseUpgrades = new int[FlightGlobals.Bodies.Count];
        public int[] baseExploreUpgrades = new int[FlightGlobals.Bodies.Count];
        public int[][] baseGoals = new int[FlightGlobals.Bodies.Count][];

        /// <summary>
        /// The first format section covers positive and zero values, the second negatives, which
        /// .NET prints without their own sign; hence the explicit minus. Values round to whole
        /// units with invariant comma grouping: 1234.6 gives $1,235 and -1234.6 gives -$1,235.
        /// </summary>
        public static string formatMoney(double amount) {
            return amount.ToString("$#,0;-$#,0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The net cost of the cargo run so far.
        /// </summary>
        public double getCost() {
            // Example: parts 1000, fuels 200, facilities 300, shipping 0 and recovered 900 give
            // 600.
            return spendingParts + spendingFuels + spendingFacilities + spendingShipping - recoveredParts;
        }

        /// <summary>
        /// Clearing shipsOnRecord makes calculateCargo weigh only ships recorded after this call,
        /// and a run that was never ended is simply discarded.
        /// </summary>
        public void startCargo() {
            currentMission = MISSIONTYPE.CARGO_DELIVERY;
            spendingParts = 0;
            spendingFuels = 0;
            spendingFacilities = 0;
            spendingShipping = 0;
            recoveredParts = 0;
            cargoUnderway = 0;
            shipsOnRecord.Clear();
        }

        /// <summary>
        /// Mass of the cargo pods aboard; a packed vessel is read through its part snapshots.
        /// </summary>
        public static double cargoMass(Vessel v) {
            double mass = 0;
            // A packed vessel is read from its protoVessel snapshots, whose partInfo carries the
            // name; a loaded one is read from its Part objects by their own name. Either way, only
            // parts whose name contains CargoPod as a case-sensitive substring count.
            if (v.packed) {
                foreach (ProtoPartSnapshot p in v.protoVessel.protoPartSnapshots) {
                    if (p.partInfo.name.Contains("CargoPod")) mass += p.mass;
                }
            } else {
                foreach (Part p in v.parts) {
                    if (p.name.Contains("CargoPod")) mass += p.mass;
                }
            }
            return mass;
        }

        /// <summary>
        /// Ends the cargo run. The ship of the run carrying the most cargo, in orbit of any body or
        /// on the surface off body 1, proves a delivery system to that body at the run's cost.
        /// </summary>
        public void calculateCargo(bool addLane, bool showResults) {
            Vessel best = null;
            // The count starts at zero and the comparison is strict. A ship with no cargo pods is
            // never chosen, and ties keep the first ship found. A chosen lane therefore always has
            // maxCargo above zero for the price division below.
            double bestCargo = 0;
            foreach (Vessel v in FlightGlobals.Vessels) {
                // The id is compared in Guid's default ToString form, so records must store it
                // that way.
                if (!shipsOnRecord.Exists(r => r.id == v.id.ToString())) continue;
                bool surface = v.situation == Vessel.Situations.LANDED || v.situation == Vessel.Situations.SPLASHED;
                // Lets through a ship in orbit of any body, or one landed or splashed anywhere but
                // body index 1. For example, a ship landed on body 1 is skipped, while one
                // orbiting body 1 or landed on body 2 is weighed.
                if (v.situation != Vessel.Situations.ORBITING && !(surface && v.mainBody.flightGlobalsIndex != 1)) continue;
                double mass = cargoMass(v);
                if (mass > bestCargo) {
                    bestCargo = mass;
                    best = v;
                }
            }
            if (best == null) {
                results = "No cargo was delivered to orbit or to another body, so no delivery system was proven";
            } else {
                ShippingLane lane = new ShippingLane();
                lane.name = best.vesselName;
                lane.cost = getCost();
                lane.maxCargo = bestCargo;
                lane.targetBody = best.mainBody.flightGlobalsIndex;
                // Apart from orbiting ships, only LANDED or SPLASHED ones pass the filter above,
                // so anything not orbiting means a surface delivery.
                lane.landingIncluded = best.situation != Vessel.Situations.ORBITING;
                // Cost per tonne of the proving run: a cost of 600 over 4 tonnes gives 150.
                lane.price = lane.cost / lane.maxCargo;
                // With addLane false, the lane is only reported and never kept.
                if (addLane) lanes.Add(lane);
                results = "New delivery system: " + lane.name;
                results += "\nDelivers to: " + best.mainBody.name + (lane.landingIncluded ? " surface" : " orbit");
                results += "\nMax Cargo Tonnage: " + lane.maxCargo;
                results += "\nCost per use: " + formatMoney(lane.cost);
            }
            currentMission = MISSIONTYPE.NO_TASK;
            if (showResults) SellingSpace.displayingResults = true;
        }

        /// <summary>
        /// Replaces results with the help text but leaves SellingSpace.displayingResults alone,
        /// unlike calculateCargo and quarterly.
        /// </summary>
        public void setResultsToHelp() {
            results = "SELLING SPACE\nRun a space business: prove delivery systems and rovers, then sell their use, and run bases and stations for a monthly income.";
            results += "\n\nCARGO RUNS\nPress START CARGO RUN, then launch ships carrying cargo pods. Launches are charged for hardware, fuel and facilities; recovered ships give back 90% of their parts. Bring the pods into orbit, or onto another planet or moon, and press END CARGO RUN: the ship with the most cargo proves a delivery system that customers buy each day.";
            results += "\n\nROVER TRIALS\nIn flight, with a rover on the ground, press START ROVER TRIAL and drive to each target in turn. The proven rover model is then sold for its planet or moon.";
            results += "\n\nBASES\nA vessel landed off Kerbin with six or more crew is a base. It earns from shipping where you can land cargo on its body, and from exploration: in flight at the base, START EXPLORATION sends you to a target that upgrades it. Monthly goals ask for more parts.";
            results += "\n\nSTATIONS\nA vessel in orbit with a processing lab and a docking port is a station. It earns each month, more with each upgrade; monthly goals ask for more parts.";
            results += "\n\nSHIP TRANSFER AND AUTO-ORBIT\nIn flight, SHIP TRANSFER moves a ship in Kerbin orbit to any body a delivery system reaches, at its cost. AUTO-ORBIT lifts a landed ship on Kerbin into orbit with the cheapest lifter that carries it.";
            results += "\n\nPROGRAM STATUS shows the month's sales and profits, and each part of the business. Minimise hides the window behind an icon; Move minimised icon places it.";
        }

        /// <summary>
        /// The cheapest lane to the body that can carry the vessel's mass, or null.
        /// </summary>
        public ShippingLane getBestLane(int body, Vessel v) {
            ShippingLane best = null;
            foreach (ShippingLane l in lanes) {
                // Capacity is checked against the whole vessel's total mass, not only its cargo
                // pods, and a lane whose maxCargo equals that mass still qualifies.
                if (l.targetBody != body || l.maxCargo < v.GetTotalMass()) continue;
                // Strict < keeps the earlier lane on a tie. Example: with lanes to the body of 5 t
                // at 800 and 10 t at 1200, a 6 t vessel gets the 1200 lane. The result is null
                // when no lane reaches the body or none is large enough.
                if (best == null || l.cost < best.cost) best = l;
            }
            return best;
        }

        /// <summary>
        /// Month end: stations and bases pay, then the month's figures become last month's.
        /// </summary>
        public void monthly() {
            // Station and base functions run before the copy, so whatever they add to the monthly
            // fields is reported as this month's.
            StationFunctions.monthly(this);
            BaseFunctions.monthly(this);
            prevMonthProfits.Add(monthlyProfit);
            lastMonthlyProfit = monthlyProfit;
            lastMonthlyProfitCargo = monthlyProfitCargo;
            lastMonthlyProfitRovers = monthlyProfitRovers;
            lastMonthlyProfitStations = monthlyProfitStations;
            lastMonthlyProfitBases = monthlyProfitBases;
            monthlyProfit = 0;
            monthlyProfitCargo = 0;
            monthlyProfitRovers = 0;
            monthlyProfitStations = 0;
            monthlyProfitBases = 0;
            monthlySales = 0;
        }

        public void quarterly() {
            double total = 0;
            // Math.Max starts at the oldest of at most three entries, so with fewer months it sums
            // what exists, and an empty list gives $0. Example: [100, -50, 300, 200] starts at
            // index 1 and gives 450.
            for (int x = Math.Max(0, prevMonthProfits.Count - 3); x < prevMonthProfits.Count; x++) {
                total += prevMonthProfits[x];
            }
            results = "Quarterly report\nProfit over the last three months: " + formatMoney(total);
            SellingSpace.displayingResults = true;
        }
    }

    /// <summary>
    /// A proven delivery system: where it takes cargo, how much, and what a use costs.
    /// </summary>
    public class ShippingLane {
        public string name;
        /// <summary>
        /// Net cost of the proving run, charged against every purchase.
        /// </summary>
        public double cost;
        public double price;
        public double maxCargo;
        public int targetBody;
        public bool landingIncluded;
        public double monthlyProfit = 0;
        public double lastMonthlyProfit = 0;
        public int monthlyPurchases = 0;
        public int lastMonthlyPurchases = 0;

        // The buyer pays its order's price; the lane's cost is spent.
        public void purchase(SpaceProgram program, BuyOrder order) {
            // Profit is the order's price less the lane's fixed cost, so it is negative when the
            // price is below cost. Example: a price of 900 against a cost of 600 adds 300 to the
            // lane, the program total and the cargo figure, and one to each sales count.
            double profit = order.price - cost;
            monthlyProfit += profit;
            monthlyPurchases++;
            program.monthlyProfit += profit;
            program.monthlyProfitCargo += profit;
            program.monthlySales++;
        }
    }

    /// <summary>
    /// A rover model proven on one body.
    /// </summary>
    public class RoverRecord {
        public string name;
        public int body;
        public double cargo;
        public int crew;
        public int monthlySales = 0;
        public int lastMonthSales = 0;
        public double monthlyProfit = 0;
        public double lastMonthProfit = 0;

        public void purchaseMade(SpaceProgram program) {
            // The full Params.roverPrice counts as profit, with no cost taken off. It goes to the
            // rover's own figures, the program total and the rover category.
            monthlyProfit += Params.roverPrice;
            monthlySales++;
            program.monthlyProfit += Params.roverPrice;
            program.monthlyProfitRovers += Params.roverPrice;
            program.monthlySales++;
        }
    }

    /// <summary>
    /// A ship launched during the cargo run, by its vessel id.
    /// </summary>
    public class ShipRecord {
        /// <summary>
        /// Holds the vessel id's Guid.ToString form, which calculateCargo compares against.
        /// </summary>
        public string id;
    }
}
