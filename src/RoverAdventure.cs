/*
 * Runs a rover trial on the active vessel: each update picks a random target near the vessel's
 * position, counts it reached when the vessel comes close enough, and moves on to a new target.
 * After targetScore targets, it records the rover's cargo and crew in the current program, sets
 * the results text and saves the game. getText shows progress until the goal is met, and
 * getResults gives the summary. A null active vessel ends the trial and clears the mission.
 */
using System;
using UnityEngine;


namespace SellingSpace {
	public class RoverAdventure {
		/// <summary>
		/// Static, so every trial shares this goal.
		/// </summary>
		public static int targetScore = 5;
		public int currentScore;
		Vessel currentVessel = null;
		
		
		public bool success;
		
		public double cargo;
		
		public String getResults() {
			String results = "Rover testing successful.";
			if (cargo == 0) {
				results += "\nNo cargo capacity.";
			} else {
				results += "\nAble to transport " + cargo + "tons of cargo";
			}
			return results;
		}
		public String getText() {
			String text = "Testing interface\n";
			if (currentScore < targetScore) {
				text += "\nReach Targets Sequentially";
				// lastDist holds squared degrees, so the 0.0002 threshold shows here as 20.
				text += "\nDistance to Target: " + ((int) (lastDist * 100000));
				text += "\n\nTargets Reached " + currentScore;
				text += "\nTargets Required "+ targetScore;
				// The vessel is known from the first update on.
				if (currentVessel != null) {
					text += "\nCrew: " + currentVessel.GetCrewCapacity();
					text += "\nRot: " + currentVessel.angularVelocity;
					text += "\nVel: " + currentVessel.parts[0].orgPos;
				}
			}
			return text;
		}
		double lastDist = 0.0;
		double targetLong = 0;
		double targetLat = 0;
		public void update(SellingSpace industry) {
			// Switching vessel starts the trial over on the new one.
			if (currentVessel != industry.activeVessel) {
				currentVessel = industry.activeVessel;
				targetLong = 0;
				targetLat = 0;
				lastDist = 0;
			}
			// This comes after the switch check, so currentVessel is already null when the trial
			// is dropped from industry.
			if (industry.activeVessel == null) {
				industry.roverAdventure = null;
				industry.currentProgram.currentMission = SpaceProgram.MISSIONTYPE.NO_TASK;
				return;
			}
			// success is never cleared, so the record below is added only once per trial.
			if (success) {
				return;
			}
			// A target longitude of 0 means no target; a new one is scaled by body 1's radius over
			// this body's, as in BaseAdventure.
			if (targetLong == 0) {
				// If this body's radius is half of body 1's, scaling is 2 and each offset grows to
				// 0.06–0.22 degrees.
				double scaling = FlightGlobals.Bodies[1].Radius / currentVessel.mainBody.Radius;
				targetLong = currentVessel.longitude + offset() * scaling;
				targetLat = currentVessel.latitude + offset() * scaling;
			}
			// The squared distance in degrees; under 0.0002 the target is reached.
			lastDist = (currentVessel.longitude - targetLong) * (currentVessel.longitude - targetLong);
			lastDist += (currentVessel.latitude - targetLat) * (currentVessel.latitude - targetLat);
			// Being 0.01 degrees off on both axes gives exactly 0.0002, which does not count as
			// reached.
			if (lastDist < 0.0002) {
				// With longitude back at 0, the next update picks a fresh target around the
				// vessel's new spot.
				targetLong = 0;
				targetLat = 0;
				currentScore++;
				if (currentScore >= targetScore) {
					success = true;
					cargo = SpaceProgram.cargoMass(currentVessel);
					RoverRecord record = new RoverRecord();
					record.name = currentVessel.vesselName;
					record.body = currentVessel.mainBody.flightGlobalsIndex;
					record.cargo = cargo;
					record.crew = currentVessel.GetCrewCapacity();
					industry.currentProgram.rovers.Add(record);
					industry.currentProgram.results = getResults();
					SellingSpace.displayingResults = true;
					// The save comes after the record is added and results are set, so both are
					// written.
					DiskOperations.save(industry.currentProgram, HighLogic.CurrentGame.Title);
				}
			}
		}
		// 0.03 to 0.11 degrees, either way.
		double offset() {
			double change = 0.03 + SellingSpace.random.NextDouble() * 0.08;
			// Next(2) gives 0 or 1, so each sign comes up about half the time.
			if (SellingSpace.random.Next(2) == 0) {
				change *= -1;
			}
			return change;
		}
	}
}
