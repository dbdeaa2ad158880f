/*
 * Runs an aircraft trial as a state machine that advances once per update call. Each call follows
 * the active vessel and places a random target near it. A point is scored when the craft reaches
 * that target at the right height, and once targetScore targets are reached the trial waits for a
 * landing to finish. getText renders progress for display, and getResults builds the summary
 * handed to the program on success. A change of vessel calls fullReset, which drops the vessel and
 * target but keeps currentScore, success and cargo.
 */
using System;
using UnityEngine;

namespace SellingSpace {
    public class AircraftAdventure {

        /// <summary>
        /// Static, so every trial instance shares it.
        /// </summary>
        public static int targetScore = 5;
        public int currentScore = 0;
        private Vessel currentVessel = null;
        private double targetAltitude = 0;
        private double targetLong = 0;
        private double targetLat = 0;
        private double lastDist = 0;
        public bool success = false;
        public double cargo = 0;

        public string getResults() {
            String result = "Aircraft testing successful.";
            if (cargo == 0) {
                result += "\nNo cargo capacity.";
            } else {
                result += "\nAble to transport " + cargo + "tons of cargo";
            }
            return result;
        }

        public string getText() {
            string ret = "Aircraft Performance Evaluation\n";
            if (currentScore < targetScore) {
                ret += "\nReach Targets Sequentially";
                // lastDist is a squared distance in degrees, so the 0.05 hit threshold shows here
                // as 5000.
                ret += "\nDistance to Target: " + (int)(this.lastDist * 100000);
                ret += "\nTarget Altitude: " + (int)targetAltitude+"m";
                ret += "\n\nTargets Reached " + currentScore;
                ret += "\nTargets Required " + targetScore;
                // The vessel is known from the first update on.
                if (currentVessel != null) {
                    ret += "\nCrew: " + currentVessel.GetCrewCapacity();
                    ret += "\nRot: " + currentVessel.angularVelocity;
                    ret += "\nVel: " + currentVessel.parts[0].orgPos;
                }
            } else {
                if (success) {
                    ret += "Test complete. Aircraft found to be functional.";
                } else {
                    ret += "Land to complete trial.";
                }
            }
            return ret;
        }


        public void update(SellingSpace industry) {
            // A different active vessel, null included, clears the target so that a new one is
            // placed relative to the new craft.
            if (currentVessel != industry.activeVessel) {
                fullReset();
                currentVessel = industry.activeVessel;
            }
            // With no active vessel the trial detaches itself from the program, and the mission
            // returns to no task.
            if (industry.activeVessel == null) {
                industry.airAdventure = null;
                industry.currentProgram.currentMission = SpaceProgram.MISSIONTYPE.NO_TASK;
                return;
            }
            // A longitude of exactly zero marks that no target is set. It is zeroed after each
            // hit, so the next call places a fresh target.
            if (targetLong == 0) {
                // Offsets run from 0.1 to 0.5 degrees on each axis, with a random sign. They are
                // scaled by the radius of body 1 over the current body's radius, so on a body half
                // that size the range doubles to 0.2 to 1.0 degrees.
                double difflong = 0.1 + SellingSpace.random.NextDouble()*0.4;
                if (SellingSpace.random.Next(2) == 0) difflong *= -1;
                double difflat = 0.1 + SellingSpace.random.NextDouble() * 0.4;
                if (SellingSpace.random.Next(2) == 0) difflat *= -1;
                double scaling = FlightGlobals.Bodies[1].Radius / currentVessel.mainBody.Radius;
                difflong *= scaling;
                difflat *= scaling;
                targetLong = currentVessel.longitude + difflong;
                targetLat = currentVessel.latitude + difflat;
                // Target heights fall between 1000 and 4000 m.
                targetAltitude = 1000 + SellingSpace.random.NextDouble() * 3000;
            }
            // This is a squared degree distance with no square root. A value of 0.05 means within
            // about 0.22 degrees, and the altitude must also be within 500 m of the target.
            double dist = (currentVessel.longitude - targetLong) * (currentVessel.longitude - targetLong);
            dist += (currentVessel.latitude - targetLat) * (currentVessel.latitude - targetLat);
            this.lastDist = dist;
            if (dist < 0.05 && Math.Abs(currentVessel.altitude - targetAltitude) < 500) {
                targetLong = 0;
                targetLat = 0;
                currentScore++;
            }
            // Once all targets are reached, the trial completes when the craft lands.
            if (currentScore >= targetScore && !success) {
                //Check to make sure the craft isn't in the air
                if (currentVessel.situation == Vessel.Situations.LANDED) {
                    success = true;
                    cargo = 0;
                    // Cargo is the summed mass of the parts whose name contains CargoPod, taken at
                    // the moment of landing.
                    foreach (Part p in currentVessel.parts) {
                        if (p.name.Contains("CargoPod")) {
                            cargo += p.mass;
                        }
                    }
                    SellingSpace.displayingResults = true;
                    industry.currentProgram.results = getResults();
                }
            }
        }

        public void fullReset() {
            currentVessel = null;
            targetLong = 0;
            targetLat = 0;
            lastDist = 0;
        }
    }
}
