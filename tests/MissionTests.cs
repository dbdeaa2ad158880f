/*
 * Runs rover trials and base exploration missions in flight and checks what they record. A vessel
 * is flown, a mission is started by button, and "steer" commands count targets reached. Completed
 * missions are then checked on the status screen and in the save.
 */
using Xunit;

namespace Tests {
    // Rover trials and base exploration, played in flight.
    public class MissionTests {
        [Fact]
        public void aRoverTrialRecordsTheRoverModel_whichThenSells() {
            Play p = new Play("Rover", "currentDay=1\n").start().run("vessel Buggy Mun LANDED 3 3 0 mk1pod CargoPod");
            p.fly("Buggy").run("click START ROVER TRIAL", "frame");
            // A rover with one mk1pod and one CargoPod is expected to need 5 targets and report
            // one crew.
            Assert.Contains("Targets Reached 0\nTargets Required 5\nCrew: 1", p.screen);
            p.run("steer", "steer", "steer", "steer");
            Assert.Contains("Targets Reached 4", p.screen);
            // The fifth target completes the trial, which records cargo 1 and crew 1 in the save.
            p.run("steer", "frame");
            Assert.Contains("Rover testing successful.\nAble to transport 1tons of cargo", p.screen);
            Assert.Contains("rover=Buggy\ncargo=1\ntarget=2\ncrew=1", p.saved);

            p.run("click END ROVER TRIAL", "click PROGRAM STATUS", "click Expand Rovers", "frame");
            Assert.Contains("Rover Model: Buggy\n   Rover proven for: Mun\n   Cargo: 1\n   Pressurised Crew Capacity: 1\n   Unit Sales in current month: 0", p.screen);
            p.run("days 3");
            // The pattern skips the four detail lines after the model name and requires a non-zero
            // sale count after three days.
            Assert.Matches("Rover Model: Buggy(\n.*){4}Unit Sales in current month: [1-9]", p.screen);
        }

        [Fact]
        public void leavingFlightEndsATrial() {
            Play p = new Play("RoverLeft", "currentDay=1\n").start().run("vessel Buggy Mun LANDED 3 3 0 mk1pod");
            p.fly("Buggy").run("click START ROVER TRIAL", "scene SPACECENTER", "frame 76");
            Assert.Contains("No current mission", p.screen);
        }

        [Fact]
        public void anExplorationMissionUpgradesTheBaseOnce() {
            Play p = new Play("Explore", "currentDay=1\n").start().run("vessel Outpost Mun LANDED 5 6 0 crewCabin Large_Crewed_Lab",
                "vessel Buggy Mun LANDED 5.001 6.001 0 mk1pod");
            p.fly("Buggy");
            Assert.DoesNotContain("START EXPLORATION", p.screen);
            p.run("click PROGRAM STATUS", "frame");
            Assert.Contains("[START EXPLORATION]", p.screen);

            p.run("click START EXPLORATION", "steer", "frame");
            Assert.Contains("Base has been upgraded\n", p.screen);
            // One exploration mission is expected to record a single explore for the base and
            // upgrade it.
            Assert.Contains("baseExplores=2/1", p.saved);
            p.run("click END EXPLORATION MISSION", "frame");
            Assert.Contains("[START ROVER TRIAL]", p.screen);
            // Once the base has been explored, exploration is no longer offered and the rover
            // trial option returns.
            Assert.DoesNotContain("START EXPLORATION", p.screen);
        }
    }
}
