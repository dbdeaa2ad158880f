using System;
using UnityEngine;


namespace SellingSpace {
	public class TestingInterface {
		public static int targetScore = 5;
		public int currentScore;
		Vessel currentVessel = null;
		
		
		public bool success;
		
		public double cargo;
		
		public String getResults() {
			String results = "Aircraft testing successful.";
			if (cargo == 0) {
				results += "\nNo cargo capacity.";
			} else {
				results += "\nAble to transport " + cargo + "tons of cargo";
			}
			return results;
		}
		public String getText() {
			String text = "Testing interface\n";
			// Once the target count is reached, only the header line is returned.
			if (currentScore < targetScore) {
				text += "\nReach Targets Sequentially";
				// Distance is scaled by 100000 and cast to int, which truncates: 0.0000456 shows
				// as 4.
				text += "\nDistance to Target: " + ((int) (lastDist * 100000));
				text += "\n\nTargets Reached " + currentScore;
				text += "\nTargets Required "+ targetScore;
				text += "\nCrew: " + currentVessel.GetCrewCapacity();
				text += "\nRot: " + currentVessel.angularVelocity;
				text += "\nVel: " + currentVessel.parts[0].orgPos;
			}
			return text;
		}
		double lastDist = 0.0;
		public void update(SellingSpace industry) {
		}
	}
}
