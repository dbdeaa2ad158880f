namespace SellingSpace
{
    /// <summary>
    /// A drive-to-target mission tied to one vessel, with positions in degrees. Reaching
    /// targetScore targets grants one exploration upgrade.
    /// </summary>
    public class BaseAdventure
    {
        public static int targetScore = 1;

        private double targetLong;
        private double targetLat;

        public int currentScore; //the current progress
        public bool success;

        public double cargo;
        public int crew = 0;

        Vessel currentVessel = null;

        public double baseLong;
        public double baseLat; //location of the base

        double lastDist = 0;

        public BaseAdventure(double longitude, double latitude)
        {
            baseLat = latitude;
            baseLong = longitude;
        }

        public string getResults(int responseCode)
        {
            string resStr = "Base has been upgraded";
            if (responseCode != 1)
            {
                resStr = "Base was not upgraded";
                resStr += "\nError code: " + responseCode;
            }

            return resStr;
        }

        public string getText()
        {
            string text = "Base upgrade mission\n\n";

            if (currentScore < targetScore)
            {
                text += "\nArrive at target location";

                // lastDist is a squared distance. For example, the arrival threshold 0.0002 shows
                // as 20.
                text += "\nDistance to target " + (int)(lastDist * 1e5);

            }
            else
            {
                success = true;
                text += "Base's scientific capability has been upgraded";
            }

            return text;
        }

        public void update(SellingSpace industry)
        {
            // Switching vessel discards the target and progress, then adopts the new vessel.
            if (
                currentVessel != industry.activeVessel //on switching vessels, reset the mission
            )
            {
                fullReset();
                currentVessel = industry.activeVessel;
            }

            if (industry.activeVessel == null) //no longer guiding - someone blew up their rocket
            {
                industry.baseAdventure = null;
                industry.currentProgram.currentMission = SpaceProgram.MISSIONTYPE.NO_TASK;

                return;
            }

            //we update the Adventure. We determine a target latitude based on the current latitude




            if (targetLong == 0)//set up the target
            {
                //we choose a random point to head to. We also have a target scene and bounds
                double longitudeChange = 0.03 + SellingSpace.random.NextDouble() * 0.08; //jump range from 3-11% of the globe
                // Each offset is negated half the time.
                if (SellingSpace.random.Next(2) == 0)
                {
                    longitudeChange *= -1;
                }

                double latitudeChange = 0.03 + SellingSpace.random.NextDouble() * 0.08; //jump range from 3-11% of the globe
                if (SellingSpace.random.Next(2) == 0)
                {
                    latitudeChange *= -1;
                }


                // Smaller bodies get larger offsets. For example, at half body 1's radius,
                // 0.03–0.11 becomes 0.06–0.22 degrees.
                double scaling = FlightGlobals.Bodies[1].Radius / industry.activeVessel.mainBody.Radius;
                longitudeChange *= scaling; //change scale of globe
                latitudeChange *= scaling;

                targetLong = industry.activeVessel.longitude + longitudeChange;
                targetLat = industry.activeVessel.latitude + latitudeChange;



            }


            //we have a new location. We then work out how far away we are from that location
            double dist = (industry.activeVessel.longitude - targetLong) * (industry.activeVessel.longitude - targetLong);
            // The squared distance in degrees has no square root. A threshold of 0.0002 means
            // within about 0.014 degrees.
            dist += (industry.activeVessel.latitude - targetLat) * (industry.activeVessel.latitude - targetLat);
            lastDist = dist;

            if (dist < 0.0002)//then we've made it
            {
                // A zero targetLong makes the next update pick a fresh target.
                targetLong = 0;
                targetLat = 0;
                success = true;

                currentScore++;

                if (currentScore >= targetScore)
                {
                    int responseCode = 0;
                    // Exploration upgrades are capped at baseUpgrades + 1. When capped,
                    // responseCode stays 0 and the result shows it.
                    if (industry.currentProgram.baseExploreUpgrades[industry.activeVessel.mainBody.flightGlobalsIndex] < industry.currentProgram.baseUpgrades[industry.activeVessel.mainBody.flightGlobalsIndex] + 1)
                    {
                        //then we do the upgrade
                        responseCode = 1;
                        industry.currentProgram.baseExploreUpgrades[industry.activeVessel.mainBody.flightGlobalsIndex] += 1;
                    }

                    SellingSpace.displayingResults = true;
                    industry.currentProgram.results = getResults(responseCode);

                    // Saved under the current game title.
                    DiskOperations.save(industry.currentProgram, HighLogic.CurrentGame.Title);
                }


            }

        }

        /// <summary>
        /// Resets our entire mission progress for a new rocket launch, not to be used during transit
        /// </summary>
        public void fullReset()
        {
            currentVessel = null;
            targetLong = 0;
            targetLat = 0;
            lastDist = 0;

        }
    }


}
