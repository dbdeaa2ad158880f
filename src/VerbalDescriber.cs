/*
 * Holds a shared catalogue of applications, each describing in words what a given payload tonnage
 * makes possible on a body. It also scans a space program's shipping lanes for the cost and
 * capacity figures. setup fills the static descriptions list with two applications, each with four
 * tiers held in parallel arrays, so it must run before that list is read. getBlock walks the
 * program's lanes to find the lowest cost per unit of cargo and the largest single cargo capacity.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SellingSpace
{
    /// <summary>
    /// One application of space access. The three arrays are parallel, so index i of tonnageLimits,
    /// possibilitiesDescs and appliedDescs together describes one tier.
    /// </summary>
    class VerbalApplication
    {
        public string name;
        public Boolean orbital;
        /// <summary>
        /// Ceiling on cost per ton. double.MaxValue leaves no finite cap.
        /// </summary>
        public double maxCostPerTon;
        public double minimumTonnage;
        /// <summary>
        /// Tier thresholds in ascending order. setup uses 1, 5, 20 and 50.
        /// </summary>
        public double[] tonnageLimits;
        public string[] possibilitiesDescs;
        public string[] appliedDescs;
    }
    class VerbalDescriber
    {
        /// <summary>
        /// Shared by all callers and never cleared, so each call to setup appends another copy of
        /// both applications.
        /// </summary>
        static List<VerbalApplication> descriptions = new List<VerbalApplication>();

        public static void setup()
        {
            VerbalApplication nationalPrestige = new VerbalApplication();
            // The application is added before its fields are set. This works because the list
            // holds a reference to this same object, so later assignments show through it.
            descriptions.Add(nationalPrestige);
            nationalPrestige.orbital = false;
            nationalPrestige.name = "National Prestige";
            // Gives prestige no finite cost cap, unlike the 5500 set for science below.
            nationalPrestige.maxCostPerTon = double.MaxValue;
            nationalPrestige.minimumTonnage = 0;
            nationalPrestige.tonnageLimits = new double[4];
            nationalPrestige.possibilitiesDescs = new string[4];
            nationalPrestige.appliedDescs = new string[4];

            // Tier 0 starts at 1 ton. Each later tier raises the threshold (5, 20, 50) and pairs a
            // short label with a longer narrative at the same index.
            nationalPrestige.tonnageLimits[0] = 1;
            nationalPrestige.possibilitiesDescs[0] = "Cameras+Flags+Robots";
            nationalPrestige.appliedDescs[0] = "Tiny robots can film themselves placing your flag all over this dead space rock. The news talks breathlessly about this incredible development and the future it implies is just around the corner.";

            nationalPrestige.tonnageLimits[1] = 5;
            nationalPrestige.possibilitiesDescs[1] = "PhotoAlbums";
            nationalPrestige.appliedDescs[1] = "High precision cameras take exquisite pictures for you to plaster your logo, flag and politicians' faces all over, filling the pages of overly enthusiastic moderately-inaccurate science magazines.";

            nationalPrestige.tonnageLimits[2] = 20;
            nationalPrestige.possibilitiesDescs[2] = "National Animal Landing";
            nationalPrestige.appliedDescs[2] = "A glass sphere delicately lowers your national animal to the surface on live TV. The mighty tortoise conquers another world! Animal rights activists riot.";

            nationalPrestige.tonnageLimits[3] = 50;
            nationalPrestige.possibilitiesDescs[3] = "Giant Illuminators";
            nationalPrestige.appliedDescs[3] = "The entire world can now be illuminated by giant projectors, sufficiently bright to be seen back at home by the naked eye. A tiny speck of light once believed to be a god now advertises fast-food using Morse code. Progress!";

            VerbalApplication standardScience = new VerbalApplication();
            descriptions.Add(standardScience);
            standardScience.orbital = false;
            standardScience.name = "Essential Science";
            // Science is capped at 5500 per ton, while its tonnage tiers mirror the prestige ones.
            standardScience.maxCostPerTon = 5500;
            standardScience.minimumTonnage = 0;
            standardScience.tonnageLimits = new double[4];
            standardScience.possibilitiesDescs = new string[4];
            standardScience.appliedDescs = new string[4];

            standardScience.tonnageLimits[0] = 1;
            standardScience.possibilitiesDescs[0] = "Basic Dust Gatherers";
            standardScience.appliedDescs[0] = "Lightweight probes can now be dropped all over, allowing a few basic scientific assessments of the body. This is presumably useful to someone, or the government wouldn't fund it.";

            standardScience.tonnageLimits[1] = 5;
            standardScience.possibilitiesDescs[1] = "Automated Micro-labs";
            standardScience.appliedDescs[1] = "New advances in prosthetics allows a creepy robot hand with realistic skin to reach out from the probes, grab rocks and hold them up to its single unblinking eye for inspection. Science benefits somewhat, but the applications in the horror-film industry abound.";

            standardScience.tonnageLimits[2] = 20;
            standardScience.possibilitiesDescs[2] = "Sample Return Rovers";
            standardScience.appliedDescs[2] = "Finally rovers can be made which are able to grab rocks and dust and return back home allowing far greater scientific advances than ever before.";

            standardScience.tonnageLimits[3] = 50;
            standardScience.possibilitiesDescs[3] = "Permanent Automatic Settlement";
            standardScience.appliedDescs[3] = "Colonists can finally land. Colonists in question are a set of rovers, a few cleaning and maintence robots and a self-contained nuclear-thermal electricity plant. This permanent base for the more metallic of your astronauts allows for large-scale geological surveying of the world.";


        }

        /// <summary>
        /// Makes one pass over the lanes, tracking the lowest ratio of cost to maxCargo and the
        /// highest maxCargo.
        /// </summary>
        public static String getBlock(SpaceProgram program, int body)
        {
            String result="";
            // With these starting values, an empty lanes list leaves cheapest at double.MaxValue
            // and biggest at 0.
            double cheapest = double.MaxValue;
            double biggest = 0;

            foreach (ShippingLane shipping in program.lanes)
            {
                // Example: lanes costing 100 for 10 and 300 for 20 give 10 and then 15 per unit,
                // so cheapest ends at 10 and biggest at 20. The two results may come from
                // different lanes.
                if (shipping.cost / shipping.maxCargo < cheapest)
                {
                    cheapest = shipping.cost / shipping.maxCargo;
                }
                if (shipping.maxCargo > biggest)
                {
                    biggest = shipping.maxCargo;
                }
            }

            return result;
        }
    }
}
