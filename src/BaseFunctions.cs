
using System;

using UnityEngine;

namespace SellingSpace
{
    /// <summary>
    /// Static helpers that turn landed, crewed vessels into one base per body, pay monthly income
    /// and set upgrade goals. Every per-body array is indexed by flightGlobalsIndex.
    /// </summary>
    class BaseFunctions
    {
        /// <summary>
        /// Cheapest landing cost per ton for each body, with 0 meaning no landing lane.
        /// descBases reads it, so updateBaseData must run before any description is built.
        /// </summary>
        private static double[] costsToLoc;

        public static void updateBaseData(SpaceProgram program)
        {

            //first we update the cost of sending supplies to each planets/moons surface
            costsToLoc = new double[FlightGlobals.Bodies.Count];
            double costPerTon = 0;
            foreach (ShippingLane lane in program.lanes)
            {
                if (lane.landingIncluded == true)
                {
                    costPerTon = lane.cost / lane.maxCargo;
                    // Zero marks an unset entry, so the first landing lane always fills it and
                    // later lanes replace it only when cheaper. For example, lanes at 400 and 300
                    // per ton leave 300.
                    if(costPerTon < costsToLoc[lane.targetBody] || costsToLoc[lane.targetBody]==0)
                    {
                        costsToLoc[lane.targetBody] = costPerTon;
                    }
                }
                
            }

            //then we update the position of each planet base
            bool[] found = new bool[FlightGlobals.Bodies.Count];
            int body = 0;
            foreach (Vessel vessel in FlightGlobals.Vessels)
            {
                body = vessel.mainBody.flightGlobalsIndex;
                // Body index 1 never gets a base position from this loop.
                if(body==1)
                {
                    continue;
                }
                // Only the first qualifying vessel per body, in FlightGlobals.Vessels order, sets
                // the position. Positions are never cleared here, so a base stays put when no
                // base is found.
                if(found[body])
                {
                    continue;
                }
                if(isBase(vessel))
                {
                    program.baseLong[body] = vessel.longitude;
                    program.baseLat[body] = vessel.latitude;
                    found[body] = true;
                }
            }
        }

        /// <summary>
        /// estimates how much money will be gained from this base based on its upgrades
        /// </summary>
        /// <returns>amount of money</returns>
        /// <param name="costPerTon">cost per ton of cargo delivered to the surface</param>
        /// <param name="upgradeLevel">upgrade level of planet base</param>
        public static double revenueFromShipping(double costPerTon, int upgradeLevel)
        {
            double cost = 50000;

            // The exponent is 25000 / (costPerTon + 75000), so cheaper cargo raises it. For
            // example, at 25000 per ton it is 0.25, and 50000^0.25 ≈ 14.95, times 12500 ≈ 186,900.
            double powAmount = 1 / ((costPerTon + 75000) / 25000);
            double amount = Math.Pow(cost, powAmount);

            //multiply by the value of the base base level
            amount *= Params.baseRevFromShipping;

            // The multiplier runs from 3/3.5 ≈ 0.857 at level 0 to 6/3.5 ≈ 1.714 at level 3.
            // Continuing the example, level 0 gives about 160,200.
            amount *= (upgradeLevel + 3d) / 3.5;

            return amount;
        }

        /// <summary>
        /// Called once per month, updates base costs, generates income
        /// </summary>
        /// <param name="program">program</param>
        public static void monthly(SpaceProgram program)
        {
            // Costs and positions must be current before income is paid below.
            updateBaseData(program);

            for(int i=0; i<program.baseLat.Length; i++)
            {
                // Latitude exactly 0 doubles as the no-base marker.
                if(program.baseLat[i] == 0) //we skip any moons/planets which don't have a base
                {
                    continue;
                }

                // Exploration income is also paid only where a landing lane exists. For example,
                // two exploration upgrades give 40000 * 3 = 120000. Both counters get the same
                // sums.
                if(costsToLoc[i] > 0)
                {
                    program.monthlyProfit += revenueFromShipping(costsToLoc[i], program.baseUpgrades[i]);
                    program.monthlyProfit += Params.baseExploreRev * (program.baseExploreUpgrades[i] + 1);

                    program.monthlyProfitBases += revenueFromShipping(costsToLoc[i], program.baseUpgrades[i]);
                    program.monthlyProfitBases += Params.baseExploreRev * (program.baseExploreUpgrades[i] + 1);
                }

                //main base upgrades
                if (program.baseUpgrades[i]>=Params.nBaseUpgrades)
                {
                    program.baseGoals[i] = null;
                }
                else
                {
                    int[] current = getScore(program, i); //we work out what the current progress is
                    if(program.baseGoals[i]!=null) //if a goal exists
                    {
                        bool goalUnmet = false;

                        for(int j=0; j<current.Length; j++)
                        {
                            if(program.baseGoals[i][j] > current[j]) //and more progress needs to be made
                            {
                                goalUnmet = true; //this is overly pessimistic, but this entire mod is designed to encourage adding a bit more to your base each month
                                //so it works since there's a 'right' way.
                            }
                        }

                        if (!goalUnmet) //if not, then we resent the goal
                        {
                            program.baseGoals[i] = null;
                            // The goal is cleared so a new one is set this same month, unless the
                            // cap was just reached.
                            program.baseUpgrades[i]++;
                        }
                    }


                    // The goal array is the same array as current, so the raises below land in the
                    // goal. The first raise is always 1 or 2 on one part, then 0 to 2 more follow,
                    // possibly on the same part, so the total rise is 1 to 6.
                    if (program.baseUpgrades[i] < Params.nBaseUpgrades && program.baseGoals[i]==null)
                    {
                        //we give the base goals for bigger and better things
                        program.baseGoals[i] = current;
                        //we set one required part to be higher than the current level to fulfill a requirement
                        int rand = SellingSpace.random.Next(current.Length);
                        int amount = SellingSpace.random.Next(2) + 1;
                        current[rand] += amount;

                        //and then a randomg factor
                        int factor = SellingSpace.random.Next(3);
                        for (int j = 0; j < factor; j++)
                        {
                            rand = SellingSpace.random.Next(current.Length);
                            amount = SellingSpace.random.Next(2) + 1;

                            current[rand] += amount;
                        }
                    }
                }
                //missionary upgrades are done when exploration mission complete

            }
        }

        /// <summary>
        /// The profit line is gated on the overall last-month profit but shows the bases' share.
        /// </summary>
        public static string briefDesc(SpaceProgram program)
        {
            int nBases = 0;
            for(int i=0; i<program.baseLat.Length; i++)
            {
                if(program.baseLat[i] == 0)
                {
                    continue;
                }
                nBases++;
            }

            if(nBases == 0)
            {
                return "No surface bases are currently being run";
            }

            string desc = "Number of surface bases in operation: " + nBases;
            if (program.lastMonthlyProfit > 0)
            {
                desc += "\nReturning a profit of "+SpaceProgram.formatMoney(program.lastMonthlyProfitBases)+" last month";
            }
           
            return desc;
        }

        /// <summary>
        /// This loops over every body, so baseLat, baseUpgrades, baseExploreUpgrades and baseGoals
        /// must be at least Bodies.Count long.
        /// </summary>
        public static string descBases(SpaceProgram program)
        {
            string desc = "Bases";

            desc += "\nBase upgrades are assigned and processed once a month and increase the income of the base.";
            desc += "\nShipping profits are a function of your cost per ton to put cargo on the planet or moon, if you are able to do so. Decreasing the cost of getting cargo to the base increases your profit.\n";
            desc += "\nExploration missions allow you to gain income from the scientific value of your base. One new exploration mission becomes available with each normal upgrade the base receives.";
            desc += "\n";

            bool anyBases = false;
            for (int i=0; i<FlightGlobals.Bodies.Count; i++)
            {
                if(program.baseLat[i]==0)
                {
                    continue;
                }
                anyBases = true;

                double amount = Params.baseExploreRev * (program.baseExploreUpgrades[i] + 1);             
                desc += "\n" + FlightGlobals.Bodies[i].name +" base";
                // The available missions are upgrades + 1. This is the same cap BaseAdventure
                // checks before granting an exploration upgrade.
                desc += "\n   Exploration Missions: " + program.baseExploreUpgrades[i] + "/" + (program.baseUpgrades[i]+1);
                desc += "\n   Monthly income from scientific exploration: "+ SpaceProgram.formatMoney(amount);

                if (costsToLoc[i] > 0)
                {
                    int revenue = (int)revenueFromShipping(costsToLoc[i], program.baseUpgrades[i]);
                    desc += "\n   Monthly profit from cargo shipping: " + SpaceProgram.formatMoney(revenue);
                }
                else
                {
                    desc+="\n   You have yet to trial a cargo delivery system to this planet or moon so cannot profit from shipping cargo";
                }

                desc += "\n   Upgrades: " + program.baseUpgrades[i] + "/" + Params.nBaseUpgrades;
                if (program.baseGoals[i]!=null)
                {
                    bool goalUnmet = false;
                    int[] soFar = getScore(program, i);

                    for(int j=0; j<soFar.Length; j++)
                    {
                        if(soFar[j]<program.baseGoals[i][j])
                        {
                            int diff = program.baseGoals[i][j] - soFar[j];
                            desc += "\n      Requires "+diff+" additional "+objectiveParts[j];
                            goalUnmet = true;
                        }
                    }

                    if(!goalUnmet)
                    {
                        desc += "\n    Has all necessary components for upgrade, waiting for end of month";
                    }
                }

            }
            if(!anyBases)
            {
                desc += "\n\nYou have no current bases.";
            }

            return desc;    
        }

        /// <summary>
        /// how many building blocks we have assembled at one base, this gives us the total score
        /// </summary>
        /// <returns>the score.</returns>
        /// <param name="outpost">outpost index</param>
        public static int[] getScore(SpaceProgram program, int outpost)
        {
            // The tolerance of 0.05 degrees is scaled by body 1's radius over this body's radius.
            // For example, a body half that radius accepts 0.1 degrees.
            double basicScaleFactor = FlightGlobals.Bodies[1].Radius / FlightGlobals.Bodies[outpost].Radius;

            int[] score = new int[objectiveParts.Length];

            int i;
            foreach (Vessel vessel in FlightGlobals.Vessels)
            {
                if(vessel.mainBody.flightGlobalsIndex != outpost)
                {
                    continue;
                }
                //only count stationary structures
                if (!( Vessel.Situations.LANDED == vessel.situation || 0 == vessel.situation ))
                {
                    continue;
                }
                //the permissiable error scales with how big the planet is
                if (Math.Abs(vessel.longitude - program.baseLong[outpost]) > 0.05 * basicScaleFactor)
                {
                    continue;
                }
                if (Math.Abs(vessel.latitude - program.baseLat[outpost]) > 0.05 * basicScaleFactor)
                {
                    continue;
                }

                // A part is counted once for every objective name found in its title, using a
                // case-sensitive Contains.
                for (i = 0; i < objectiveParts.Length; i++)
                {
                    // Packed vessels have no loaded parts, so their snapshots are read instead.
                    if (vessel.packed)
                    {
                        foreach (ProtoPartSnapshot part in vessel.protoVessel.protoPartSnapshots)
                        {

                            if (part.partInfo.title.Contains(objectiveParts[i]))
                            {
                                score[i] += 1;
                            }
                        }
                    }
                    else
                    {
                        foreach (Part part in vessel.parts)
                        {
                            if (part.partInfo.title.Contains(objectiveParts[i]))
                            {
                                score[i] += 1;
                            }
                        }
                    }
                }
            }
            return score;
        }

        /// <summary>
        /// The array order fixes the index of each entry in score and goal arrays. Reordering it
        /// misaligns existing goals.
        /// </summary>
        public static string[] objectiveParts = { "Cupola Module", "Gigantor XL Solar Array", "Communotron 88-88", "Seismic Accelerometer", "Mobile Processing Lab", "Hitchhiker Storage Container", "Z-4K Rechargeable Battery Bank", "Radioisotope Thermoelectric Generator", "Mystery Goo" };

        //the ideas of this game is to incentivise to put newer stuff on the stations, strictly upgrading. - or at least highly differentiate between older and new parts.

        /// <summary>
        /// Is this vessel a base? It has more than five crew and is landed
        /// </summary>
        /// <returns><c>true</c>, if the vessel is a base, <c>false</c> otherwise.</returns>
        /// <param name="v">vessel.</param>
        public static bool isBase(Vessel v)
        {
            bool hasCrew = false;
            bool landed = false;
            // Situation value 0 is accepted alongside LANDED, the same test used in getScore.
            if (v.situation == 0 || v.situation == Vessel.Situations.LANDED)
            {
                landed = true;
            }
            // More than five means six or more crew. Packed vessels are counted through
            // protoVessel.
            if (v.packed)
            {
                if (v.protoVessel.GetVesselCrew().Count > 5)
                {
                    hasCrew = true;
                }
            }else
            {
                if(v.GetCrewCount() > 5)
                {
                    hasCrew = true;
                }
            }

            
            return landed && hasCrew;
        }
    }
}
