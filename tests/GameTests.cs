/*
 * Checks how a game's save is created, loaded, switched and written back, together with the help
 * screen and the minimised icon. Each Play works under a game name and save path, and the tests
 * inspect the log, the screen text and the saved text. A save that cannot be parsed is expected to
 * be replaced by a new game, while a save that cannot yet be opened is expected to be waited for
 * and kept. The last test requires that saving what was loaded reproduces the input exactly, in
 * the same line order.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests {
    // Starting a game, help, the minimised icon, and the save.
    public class GameTests {
        [Fact]
        public void aNewGameIsSavedAndShowsHelp_aKnownGameLoadsItsSave() {
            Play p = new Play("StartNew").start();
            Assert.Contains("Creating new game", p.log);
            Assert.Contains("== Info Screen ==\nSELLING SPACE", p.screen);
            Assert.Contains("currentDay=0", p.saved);
            p.run("days 2", "save");

            // A second session under the same name, seeded with the first session's save, is
            // expected to skip new-game setup and the help screen.
            Play again = new Play("StartNew", p.saved).start();
            Assert.DoesNotContain("Creating new game", again.log);
            Assert.DoesNotContain("Info Screen", again.screen);
            again.run("click PROGRAM STATUS", "frame");
            Assert.Contains("Day: 2", again.screen);
        }

        [Fact]
        public void theMainMenuThenAnotherGameLoadsThatGamesSave() {
            Play p = new Play("FirstGame").start();
            // The other game's save is written straight to its file before switching, so the
            // loaded day can only come from that file.
            File.WriteAllText(Play.savePath("OtherGame"), "currentDay=7\n");
            p.run("scene MAINMENU", "frame", "game OtherGame", "scene SPACECENTER", "frame 76", "click PROGRAM STATUS", "frame");
            Assert.Contains("Day: 7", p.screen);
            p.run("save");
            // Saving after the switch writes to the other game's file, not to the first game's.
            Assert.Contains("currentDay=7", File.ReadAllText(Play.savePath("OtherGame")));
        }

        [Fact]
        public void aSaveThatCantBeReadStartsOver_aBadSpendingFigureIsSkipped() {
            // An unreadable day value is expected to discard the whole save and start a new game
            // at day 0.
            Play p = new Play("Broken", "currentDay=soon\n").start();
            Assert.Contains("Creating new game", p.log);
            Assert.Contains("currentDay=0", p.saved);

            // Here only spendingParts is unreadable. It alone is expected to drop back to $0 while
            // the run state and facilities spending survive.
            p = new Play("HalfBroken", "currentDay=4\ncargoUnderway=True\nspendingParts=lots\nspendingFacilities=1750\n").start();
            Assert.Contains("Cargo delivery run underway", p.screen);
            Assert.Contains("Facilities       $1,750", p.screen);
            Assert.Contains("Hardware       $0", p.screen);
        }

        [Fact]
        public void aSaveThatCantBeOpenedIsLoadedOnceItCan_notOverwritten() {
            Play p = new Play("Locked", "currentDay=9\n");
            // FileShare.None keeps the save from being opened elsewhere for two frames. The game
            // must neither create a new game nor overwrite the file during that time.
            using (new FileStream(Play.savePath("Locked"), FileMode.Open, FileAccess.Read, FileShare.None)) {
                p.game.run("scene SPACECENTER");
                p.run("frame 2");
            }
            Assert.DoesNotContain("Creating new game", p.log);
            Assert.Equal("currentDay=9\n", p.saved);
            // Once the file is released, a later frame is expected to load the saved day 9.
            p.run("frame", "click PROGRAM STATUS", "frame");
            Assert.Contains("Day: 9", p.screen);
        }

        [Fact]
        public void helpShowsInTheResultsWindowUntilClosed() {
            Play p = new Play("Help", "currentDay=1\n").start();
            Assert.DoesNotContain("Info Screen", p.screen);
            p.run("click Help", "frame");
            Assert.Contains("== Info Screen ==\nSELLING SPACE", p.screen);
            p.run("click Close", "frame");
            Assert.DoesNotContain("Info Screen", p.screen);
        }

        [Fact]
        public void minimisingShowsOnlyTheIcon_whichFollowsTheMouseUntilAClick() {
            Play p = new Play("Icon", "currentDay=1\n").start().run("click Minimise", "frame");
            Assert.Equal("[mainIcon] at 896,660\n", p.screen);
            p.run("click mainIcon", "frame");
            Assert.Contains("== SELLING SPACE V1.0 ==", p.screen);

            p.run("click Move minimised icon", "mouse 100 200", "frame");
            Assert.Equal("[mainIcon] at 85,505\n", p.screen);
            // Pressing the button fixes the icon where the mouse was, and later mouse movement no
            // longer moves it.
            p.run("mouse 300 400 down", "frame", "mouse 500 600", "frame");
            Assert.Equal("[mainIcon] at 285,305\n", p.screen);
            p.run("save");

            // The static microPos is reset before reloading, so the restored position must come
            // from the save and not from the previous session's static field.
            global::SellingSpace.SellingSpace.microPos = new Rect(0, 0, 30, 30);
            p = new Play("Icon", p.saved).start().run("click Minimise", "frame");
            Assert.Equal("[mainIcon] at 285,305\n", p.screen);
        }

        [Fact]
        public void everythingKeptComesBackFromTheSave() {
            // The trailing empty element makes the joined text end with a newline, matching how
            // the save is written.
            string save = string.Join("\n", new[] {
                "prevMonthly=1500", "prevMonthly=-200", "currentDay=44", "currentMonth=1", "monthlyProfit=12000", "monthlySales=3",
                "monthlyProfitCargo=2000", "monthlyProfitRovers=10000", "monthlyProfitStations=0", "monthlyProfitBases=0",
                "lastMonthlyProfit=-200", "lastMonthlyProfitCargo=-300", "lastMonthlyProfitRovers=100", "lastMonthlyProfitStations=0",
                "lastMonthlyProfitBases=0", "miniX=120", "miniY=240",
                "stationID=2/6a1c4c4f-0e3c-4f4e-9d1b-1c2d3e4f5a6b", "stationUpgrades=2/1",
                "stationGoal=2/0@1", "stationGoal=2/1@0", "stationGoal=2/2@0", "stationGoal=2/3@2", "stationGoal=2/4@1", "stationGoal=2/5@0",
                "baseLong=3/12.5", "baseLat=3/-4.25", "baseUpgrades=3/2", "baseExplores=3/1",
                "baseGoal=3/0@0", "baseGoal=3/1@1", "baseGoal=3/2@0", "baseGoal=3/3@0", "baseGoal=3/4@1", "baseGoal=3/5@2",
                "baseGoal=3/6@0", "baseGoal=3/7@0", "baseGoal=3/8@3",
                "deliverySystem=Hauler", "cost=5910", "price=2955", "cargo=2", "target=2", "landing=True",
                "deliverySystem=Lifter", "cost=3000.5", "price=1500.25", "cargo=2", "target=1", "landing=False",
                "rover=Buggy", "cargo=1.5", "target=3", "crew=2",
                "cargoUnderway=True", "underway=0b8f4a1e-2c3d-4e5f-8a9b-0c1d2e3f4a5b",
                "spendingParts=3000", "spendingFuel=400", "spendingFacilities=3500", "spendingTransport=250", "recoveredParts=990", "" });
            Play p = new Play("Everything", save).start().run("save");
            // Exact equality requires that every field, including repeated entries and their
            // order, is written back as read.
            Assert.Equal(save, p.saved);
        }
    }
}
