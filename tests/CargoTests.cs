/*
 * Checks cargo runs and what they charge, the editor's cost readout, and moving ships along proven
 * delivery lanes. Vessels are created by commands, launched or recovered, and the cost window and
 * status screens are then read as text. The lanes come from Play.lane saves. In the assertions
 * their second figure is the cost per use and their third the tonnage, and each lane serves one
 * destination. The tests expect ships to be moved by the cheapest lane whose tonnage covers the
 * ship's mass.
 */
using Xunit;

namespace Tests {
    // Cargo runs, ship costs, ship transfer and auto-orbit.
    public class CargoTests {
        [Fact]
        public void aCargoRunChargesItsLaunchesAndProvesADeliverySystem() {
            Play p = new Play("Cargo").start().run("click START CARGO RUN",
                "vessel Hauler Kerbin PRELAUNCH 0.1 -74.5 70 mk1pod fuelTank CargoPod CargoPod",
                "vessel Booster Kerbin PRELAUNCH 0.1 -74.5 70 mk1pod fuelTank batteryPack");
            // Booster is launched and then recovered, which is expected to produce the reuse
            // credit. Hauler is launched and then moved to the Mun surface with its two CargoPods,
            // making it the delivered payload.
            p.fly("Booster").run("launch", "recover Booster", "fly Hauler", "launch", "move Hauler Mun LANDED 1 2 0", "frame");
            Assert.Contains("Hardware       $3,080", p.screen);
            Assert.Contains("Fuel       $400", p.screen);
            Assert.Contains("Facilities       $3,500", p.screen);
            Assert.Contains("Hardware Reuse       $1,062", p.screen);
            // The net figure is 3,080 + 400 + 3,500 - 1,062 = 5,918. That is hardware plus fuel
            // plus facilities, minus the value of recovered hardware.
            Assert.Contains("CURRENT NET COSTS\n      $5,918", p.screen);

            p.run("click END CARGO RUN", "frame");
            // The proven system's cost per use equals the run's net cost, and its tonnage matches
            // the two CargoPods aboard.
            Assert.Contains("New delivery system: Hauler\nDelivers to: Mun surface\nMax Cargo Tonnage: 2\nCost per use: $5,918", p.screen);
            p.run("click Close", "click PROGRAM STATUS", "click Expand Cargo Systems", "frame");
            Assert.Contains("Hauler\n      Delivers to: Mun surface\n      Cost per use: $5,918\n      Max Cargo Tonnage: 2", p.screen);
            Assert.Contains("No current mission", p.screen);
        }

        [Fact]
        public void onlyTheRunsShipsThatReachedOrbitOrAnotherBodyProveASystem() {
            // Stayed has a CargoPod but is still on the Kerbin pad. Orbiter reaches orbit but
            // carries no cargo. Old already sat in Mun orbit and was never launched during the
            // run. None of them is expected to prove a system.
            Play p = new Play("NoCargo").start().run("click START CARGO RUN",
                "vessel Stayed Kerbin PRELAUNCH 0 0 70 mk1pod CargoPod",
                "vessel Orbiter Kerbin ORBITING 0 0 80000 mk1pod",
                "vessel Old Mun ORBITING 0 0 50000 mk1pod CargoPod");
            p.fly("Stayed").run("launch", "fly Orbiter", "launch", "click END CARGO RUN", "frame");
            Assert.Contains("No cargo was delivered", p.screen);
            p.run("click PROGRAM STATUS", "click Expand Cargo Systems", "frame");
            Assert.Contains("You have yet to demonstrate any cargo delivery capacity", p.screen);
        }

        [Fact]
        public void highOrOffworldLaunchesAndPadRecoveriesCostAndCreditNothing() {
            Play p = new Play("NoCharge").start().run("click START CARGO RUN",
                "vessel High Kerbin FLYING 0 0 5000 mk1pod fuelTank",
                "vessel Away Mun LANDED 0 0 0 mk1pod fuelTank",
                "vessel Pad Kerbin PRELAUNCH 0 0 70 mk1pod");
            // A launch from 5,000 m in flight, a launch from the Mun and a recovery on the pad are
            // each expected to leave every cost line at zero.
            p.fly("High").run("launch", "fly Away", "launch", "recover Pad", "frame");
            Assert.Contains("Hardware       $0", p.screen);
            Assert.Contains("Facilities       $0", p.screen);
            Assert.Contains("Hardware Reuse       $0", p.screen);
        }

        [Fact]
        public void theEditorShowsPartAndFuelCosts() {
            Play p = new Play("Editor", "currentDay=1\n").start().run("scene EDITOR", "editor mk1pod fuelTank batteryPack", "frame 76");
            // Parts and fuel are shown as separate totals for the part list built in the editor.
            Assert.Contains("== SHIP COSTS ==\nParts: 1180\nFuel: 200\n", p.screen);
            p.run("scene TRACKSTATION", "frame 76");
            // Outside the editor only the header is expected, with no cost lines.
            Assert.Equal("== SHIP COSTS ==\n", p.screen);
        }

        [Fact]
        public void aShipInKerbinOrbitIsTransferredByTheCheapestLaneThatCarriesIt() {
            string save = Play.lane("MunDear", 9000, 5, 2, false) + Play.lane("MunCheap", 4000, 2, 2, false) + Play.lane("MunSmall", 1000, 0.5, 2, false)
                + Play.lane("DunaSmall", 500, 0.5, 6, true) + "cargoUnderway=True\n";
            Play p = new Play("Transfer", save).start().run(
                "vessel Ship1 Kerbin ORBITING 0 0 80000 mk1pod", "vessel Ship2 Kerbin ORBITING 0 0 90000 mk1pod",
                "vessel Parked Kerbin LANDED 0 0 0 mk1pod");
            p.fly("Parked");
            // Only ships orbiting Kerbin are offered. Parked is landed and is left out.
            Assert.Contains("SELECT VESSEL TO MOVE\n[Ship1]\n[Ship2]\n", p.screen);
            Assert.DoesNotContain("[Parked]", p.screen);

            p.run("click Ship2", "click Cancel Transfer", "frame");
            Assert.DoesNotContain("Transferring", p.screen);
            p.run("click Ship1", "frame");
            // At mass 0.8, MunSmall's 0.5 tonnage is too little. Of the two Mun lanes left,
            // MunCheap at $4,000 is cheaper than MunDear at $9,000, so only the Mun option at
            // $4,000 is listed.
            Assert.Contains("Transferring: Ship1\nMass: 0.8\n[Mun (cost: $4,000)]\n[Cancel Transfer]", p.screen);
            p.run("click Mun (cost: $4,000)", "frame");
            Vessel ship = p.game.vessel("Ship1");
            Assert.Equal("Mun", ship.mainBody.name);
            Assert.Equal(Vessel.Situations.ORBITING, ship.situation);
            // The ship is expected to arrive in Mun orbit at 240,000 m, with the lane's cost
            // booked as transport.
            Assert.Equal(240000, ship.altitude, 0);
            Assert.Contains("Transport       $4,000", p.screen);
            Assert.DoesNotContain("Transferring", p.screen);
        }

        [Fact]
        public void autoOrbitLiftsAShipWithTheCheapestLifterThatCarriesIt_elseSaysSo() {
            // Small (0.5) is too light for Lander, and MunLane serves another destination. Medium
            // at $5,000 beats Big at $8,000, which is why Medium is the expected lifter.
            string save = Play.lane("Small", 2000, 0.5, 1, false) + Play.lane("Big", 8000, 20, 1, false) + Play.lane("Medium", 5000, 10, 1, false)
                + Play.lane("MunLane", 100, 50, 2, false) + "cargoUnderway=True\n";
            Play p = new Play("AutoOrbit", save).start().run("vessel Lander Kerbin LANDED 0 10 0 mk1pod fuelTank",
                "vessel Heavy Kerbin LANDED 0 20 0 fuelTank fuelTank fuelTank fuelTank fuelTank fuelTank fuelTank fuelTank fuelTank fuelTank");
            p.fly("Lander").run("click AUTO-ORBIT", "frame");
            Assert.Contains("Vessel put into orbit using lifter: Medium\nAt a cost of $5,000", p.screen);
            Assert.Contains("Transport       $5,000", p.screen);
            Assert.Equal(100000, p.game.vessel("Lander").altitude, 3);

            p.run("fly Heavy", "click AUTO-ORBIT", "frame");
            // Heavy, with ten fuel tanks, is expected to exceed every Kerbin lifter. It stays on
            // the ground, and transport spending stays at the earlier $5,000.
            Assert.Contains("You have no cargo delivery solutions able to take a ship of this mass to orbit", p.screen);
            Assert.Contains("Transport       $5,000", p.screen);
            Assert.Equal(0, p.game.vessel("Heavy").altitude);
        }
    }
}
