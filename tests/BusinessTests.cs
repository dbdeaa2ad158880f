/*
 * Checks the status window and the monthly business that feeds it: figures carried over from a
 * save, the daily market's sales, station income and upgrades, and base income. Each test builds a
 * save string (often with Play.lane entries), starts a Play session, advances days, opens PROGRAM
 * STATUS and reads the rendered screen text. The tests only look at text, so exact labels, spacing
 * and line breaks in the windows are part of what they check. The figures helper pulls signed
 * numbers out of that text so amounts that vary can still be compared.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests {
    // The status window, the daily market, stations and bases.
    public class BusinessTests {
        // The figures after each occurrence of the label, in screen order.
        static int[] figures(string screen, string label) {
            // The label is escaped so spaces, colons and newlines in it match literally, and an
            // optional dollar sign may sit between label and number. For example, "Previous
            // monthly profits: \n$1,000\n$2,000\n$3,500" with the label up to "$2,000\n" captures
            // "3,500".
            MatchCollection found = Regex.Matches(screen, Regex.Escape(label) + "\\$?(-?[0-9,]+)");
            int[] values = new int[found.Count];
            // AllowThousands lets "1,500,000" parse to 1500000, and AllowLeadingSign accepts a
            // negative profit. If the label never appears the array is empty, so a caller indexing
            // [0] fails with an exception rather than a false pass.
            for (int i = 0; i < found.Count; i++) values[i] = int.Parse(found[i].Groups[1].Value, NumberStyles.AllowThousands | NumberStyles.AllowLeadingSign);
            return values;
        }

        [Fact]
        public void programStatusShowsTheFiguresAndEachSectionExpandsAndMinimises() {
            string save = "prevMonthly=1500000\nprevMonthly=2500000\ncurrentDay=40\ncurrentMonth=1\n" + Play.lane("Hauler", 5000, 2, 2, true)
                + "rover=Buggy\ncargo=1\ntarget=2\ncrew=1\n";
            // Starting on day 40 of month 1, one day only moves to day 41. The assertion below
            // expects the month to stay at 1.
            Play p = new Play("Status", save).start().run("days 1", "click PROGRAM STATUS", "frame");
            Assert.Contains("Status of Operations:\nDay: 41\nMonth: 1", p.screen);
            Assert.Contains("Previous monthly profits: \n$1,500,000\n$2,500,000", p.screen);
            Assert.Matches("You have reached [0-9]+% of the this month's maximum cargo delivery market", p.screen);
            Assert.Contains("Expected yearly profit: 24million", p.screen);
            Assert.Contains("1 cargo delivery vehicles being manufactured", p.screen);
            Assert.Contains("1 rover models are being manufactured", p.screen);

            // Each row holds the section's expand button, text that appears only while it is
            // expanded, and summary text that stays once it is minimised.
            string[][] sections = {
                new[] { "Expand Surface Bases", "You have no current bases.", "No surface bases are currently being run" },
                new[] { "Expand Space Stations", "You have no current space stations.", "No valid stations are present" },
                new[] { "Expand Cargo Systems", "Hauler\n      Delivers to: Mun surface", "1 cargo delivery vehicles" },
                new[] { "Expand Rovers", "Rover Model: Buggy", "1 rover models" } };
            foreach (string[] s in sections) {
                p.run("click " + s[0], "frame");
                Assert.Contains(s[1], p.screen);
                // After minimising, the detail must be gone while the summary line remains. This
                // separates minimising a section from closing the whole window.
                p.run("click Minimise @2", "frame");
                Assert.DoesNotContain(s[1], p.screen);
                Assert.Contains(s[2], p.screen);
            }
            p.run("click Close", "frame");
            Assert.DoesNotContain("STATUS OF OPERATIONS", p.screen);
        }

        [Fact]
        public void theMarketSellsToTheCheapestFittingLane_andClosesMonthsAndQuarters() {
            // Dear and Cheap can carry 50 each while Tiny carries 0.4, and the rover has cargo 5.
            // Only Dear and Cheap fit, and Cheap is the cheaper of the two.
            string save = "prevMonthly=1000\nprevMonthly=2000\ncurrentDay=27\ncurrentMonth=2\n" + Play.lane("Dear", 200, 50, 1, false)
                + Play.lane("Cheap", 100, 50, 1, false) + Play.lane("Tiny", 50, 0.4, 1, false) + "rover=Buggy\ncargo=5\ntarget=2\ncrew=4\n";
            Play p = new Play("Market", save).start().run("days 2", "click PROGRAM STATUS", "click Expand Cargo Systems", "frame");
            // Sales are listed in lane order, Dear then Cheap then Tiny. Only Cheap is expected to
            // have sold.
            int[] sales = figures(p.screen, "Unit Sales in current month: ");
            Assert.Equal(0, sales[0]);
            Assert.True(sales[1] > 0);
            Assert.Equal(0, sales[2]);
            p.run("click Expand Rovers", "frame");
            Assert.True(figures(p.screen, "Unit Sales in current month: ")[0] > 0);

            // Day 29 to day 30 is expected to close month 2, giving month 3 and a third
            // previous-month figure.
            p.run("days 1");
            Assert.Contains("Day: 30\nMonth: 3", p.screen);
            int month = figures(p.screen, "Previous monthly profits: \n$1,000\n$2,000\n")[0];
            Assert.True(month > 0);
            // The quarter adds the two saved months, 1,000 + 2,000, to the month just closed. For
            // example, a closed month of 500 gives "$3,500".
            Assert.Contains("Quarterly report\nProfit over the last three months: $" + (3000 + month).ToString("#,0", CultureInfo.InvariantCulture), p.screen);
            Assert.True(figures(p.screen, "Unit Sales in last month: ")[0] > 0);
        }

        [Fact]
        public void aStationPaysMonthly_andUpgradesOnceItsGoalIsAboard() {
            // The station orbits the Mun with a Large_Crewed_Lab and a docking port. NoLab lacks
            // the lab and Grounded is landed, so neither is expected to be listed.
            string station = "vessel Station Mun ORBITING 0 0 50000 mk1pod Large_Crewed_Lab dockingPort2";
            Play p = new Play("Stations", "currentDay=29\n").start().run(station,
                "vessel NoLab Minmus ORBITING 0 0 50000 mk1pod dockingPort2", "vessel Grounded Duna LANDED 0 0 0 Large_Crewed_Lab dockingPort2",
                "click PROGRAM STATUS", "click Expand Space Stations", "frame");
            Assert.Contains("Station (Mun)\n   Monthly Income: $100,000\n   Upgrades: 0/3\n", p.screen);
            Assert.DoesNotContain("NoLab", p.screen);
            Assert.DoesNotContain("Grounded", p.screen);

            p.run("days 1", "save");
            Assert.Contains("lastMonthlyProfitStations=100000", p.saved);
            // names and titles are paired by index: each displayed title maps to the part name
            // that is added to the rebuilt vessel.
            string[] names = { "cupola", "largeSolarPanel", "commDish", "sensorGravimeter", "Large_Crewed_Lab", "crewCabin" };
            string[] titles = { "Cupola Module", "Gigantor XL Solar Array", "Communotron 88-88", "Gravioli Detector", "Mobile Processing Lab", "Hitchhiker Storage Container" };
            string more = "";
            for (int i = 0; i < titles.Length; i++) {
                Match m = Regex.Match(p.screen, "Requires ([0-9]+) additional " + titles[i]);
                // Adds the part once for each unit the screen says is still required. A title
                // whose requirement line is absent adds nothing.
                for (int k = m.Success ? int.Parse(m.Groups[1].Value) : 0; k > 0; k--) more += " " + names[i];
            }
            // If no requirement were read, re-adding an unchanged station could not show an
            // upgrade.
            Assert.NotEqual("", more);
            // The station is recovered and recreated with the extra parts. The following 30 days
            // cover another month close, after which income rises from $100,000 to $150,000.
            p.run("recover Station", station + more, "days 30");
            Assert.Contains("Station (Mun)\n   Monthly Income: $150,000\n   Upgrades: 1/3\n", p.screen);
        }

        [Fact]
        public void aBaseWithALandingLanePaysShippingAndExploration() {
            string save = "currentDay=29\n" + Play.lane("MunLander", 50000, 2, 2, true) + Play.lane("IkeOrbit", 1000, 2, 7, false);
            // Outpost and IkeCamp both carry a Large_Crewed_Lab and are expected to appear as
            // bases. Camp on Minmus has only a crew cabin and is expected not to.
            Play p = new Play("Bases", save).start().run("vessel Outpost Mun LANDED 5 6 0 crewCabin Large_Crewed_Lab",
                "vessel Camp Minmus LANDED 5 6 0 crewCabin", "vessel IkeCamp Ike LANDED 2 2 0 crewCabin Large_Crewed_Lab",
                "click PROGRAM STATUS", "click Expand Surface Bases", "frame");
            Assert.Contains("Mun base\n   Exploration Missions: 0/1\n   Monthly income from scientific exploration: $40,000", p.screen);
            Assert.Contains("Ike base", p.screen);
            Assert.DoesNotContain("Minmus base", p.screen);
            int shipping = figures(p.screen, "Monthly profit from cargo shipping: ")[0];

            p.run("days 1", "save");
            Match paid = Regex.Match(p.saved, "lastMonthlyProfitBases=([0-9.]+)");
            // The saved total should equal the shown shipping profit plus the $40,000 exploration
            // income. The range 0 to 1 allows for a fractional total, since shipping was read as a
            // whole number.
            Assert.InRange(double.Parse(paid.Groups[1].Value, CultureInfo.InvariantCulture) - shipping - 40000, 0, 1);
        }
    }
}
