/*
 * Runs a game add-on that keeps a per-save SpaceProgram ledger. It charges launches, credits
 * recovered hardware, moves orbiting ships along proven cargo lanes, and draws the IMGUI windows
 * for all of this. Start loads or creates the program under the current game title, hooks the game
 * events and queues drawGUI for drawing. drawGUI picks windows by scene and minimised state. The
 * window functions only change shared fields (statusState, transVessel, the displaying flags,
 * minimised), and the next draw reads them to decide what to show. Update runs the active
 * adventure, cycles the market once per in-game day, reloads the program after leaving the main
 * menu and re-queues drawGUI after scene changes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using KSP;

namespace SellingSpace
{
	[KSPAddonFixed(KSPAddon.Startup.SpaceCentre, true, typeof(SellingSpace))]
	 public class SellingSpace : MonoBehaviour
	{
		/// <summary>
		/// Selects which of the four status sections WindowStatus shows in full. Because it is a
		/// single value, expanding one section collapses whichever was open before. MAIN means all
		/// sections are brief.
		/// </summary>
		public DISPLAYSTATE statusState=DISPLAYSTATE.MAIN;
		public enum DISPLAYSTATE{MAIN,CARGO,ROVERS,BASES,STATIONS};

		/// <summary>
		/// When true, drawGUI draws only the icon button at microPos and skips every window.
		/// </summary>
		public bool minimised=false;
		/// <summary>
		/// Static flags read by drawGUI to open the info and status windows. They are set by
		/// buttons and cleared by each window's Close button.
		/// </summary>
		public static bool displayingResults=false;
		public static bool displayingStatus=false;

		/// <summary>
		/// Window rectangles are fed into GUILayout.Window and replaced by its return value each
		/// frame, which is how dragged positions persist between frames.
		/// </summary>
		protected Rect windowPos;
		public static Rect microPos; 
		protected Rect resultsPos;
		protected Rect statusPos;
		protected Rect buildPos;
		protected Rect transferPos;
		protected Rect transOptionsPos;
		/// <summary>
		/// Scroll offsets are kept per window so each scroll view remembers its position across
		/// frames.
		/// </summary>
		protected Vector2 scrollPos;
		protected Vector2 scrollPosTransOpts;
		protected Vector2 scrollPosStatus;
		protected Vector2 scrollPosResults;

		//Styles
		public static GUIStyle textStyle;
		/// <summary>
		/// Built once by setupStyles. textStyle being null is the signal that all four styles still
		/// need building.
		/// </summary>
		public static GUIStyle textYellowStyle;
		public static GUIStyle textRoverStyle;
		public static GUIStyle buttonStyle;

		public static string root = KSPUtil.ApplicationRootPath.Replace("\\","/");
		public static string pluginFolder=root+"GameData/SellingSpace/";

		/// <summary>
		/// The icon request starts when the component is constructed. Start later copies its image
		/// into iconMain.
		/// </summary>
		private WWW wwwMainIcon= new WWW("file://"+pluginFolder+"icons/mainIcon.png");
		private Texture2D iconMain=null;

		/// <summary>
		/// Null until Update or Start loads or creates it. drawGUI draws nothing while it is null,
		/// and it is cleared again at the main menu.
		/// </summary>
		public SpaceProgram currentProgram;
		public GameScenes currentGUIScene;
		/// <summary>
		/// At most one of these adventures is normally non-null, matching
		/// currentProgram.currentMission. Update advances whichever ones exist.
		/// </summary>
		public RoverAdventure roverAdventure;
		public AircraftAdventure airAdventure;
		public BaseAdventure baseAdventure;
		/// <summary>
		/// While true, Update moves the minimised icon with the mouse until the next left click.
		/// </summary>
		public bool changingIconPos=false;
		/// <summary>
		/// Counts Update calls down to zero after a scene load request, then re-queues drawGUI.
		/// Starting at 100 makes it also reach zero once after startup.
		/// </summary>
		public int sceneChanged=100;


		//variables used during creation windows
		public Vessel transVessel=null;

		/// <summary>
		/// One shared generator used by moveVessel to randomise the new orbit.
		/// </summary>
		public static System.Random random=new System.Random();

		//MARKET DYNAMICS
		public Market market=new Market();
		/// <summary>
		/// Universal time of the last market cycle. timePerDay is in seconds, so 86400 means a
		/// cycle roughly every 24 game hours.
		/// </summary>
		public double lastTime=0;
		public double timePerDay=86400;


		/// <summary>
		/// Copies the current GUI skin's box and button styles. It must run while GUI drawing is in
		/// progress, because GUI.skin is only usable there, which is why every window calls it
		/// lazily. The "on" states are set to green, normal text is yellow or white, and all styles
		/// get 8-pixel padding.
		/// </summary>
		public static void setupStyles()
		{
			textStyle=new GUIStyle(GUI.skin.box);
			textYellowStyle=new GUIStyle(GUI.skin.box);
			textRoverStyle=new GUIStyle(GUI.skin.box);
			buttonStyle=new GUIStyle(GUI.skin.button);

			textStyle.normal.textColor=textStyle.focused.textColor=Color.yellow;
			textStyle.hover.textColor=textStyle.active.textColor=Color.yellow;
			textStyle.wordWrap=true;
			textStyle.alignment=TextAnchor.UpperLeft;
			textStyle.onNormal.textColor=textStyle.onFocused.textColor=textStyle.onHover.textColor=textStyle.onActive.textColor=Color.green;

			textStyle.padding=new RectOffset(8,8,8,8);

			buttonStyle.normal.textColor=buttonStyle.focused.textColor=Color.white;
			buttonStyle.hover.textColor=buttonStyle.active.textColor=Color.yellow;
			buttonStyle.wordWrap=true;
			buttonStyle.onNormal.textColor=buttonStyle.onFocused.textColor=buttonStyle.onHover.textColor=buttonStyle.onActive.textColor=Color.green;
			buttonStyle.padding=new RectOffset(8,8,8,8);


			textYellowStyle.normal.textColor=textYellowStyle.focused.textColor=Color.yellow;
			textYellowStyle.hover.textColor=textYellowStyle.active.textColor=Color.yellow;
			textYellowStyle.wordWrap=true;
			textYellowStyle.alignment=TextAnchor.UpperRight;
			textYellowStyle.onNormal.textColor=textYellowStyle.onFocused.textColor=textYellowStyle.onHover.textColor=textYellowStyle.onActive.textColor=Color.green;
			textYellowStyle.padding=new RectOffset(8,8,8,8);

			textRoverStyle.normal.textColor=textRoverStyle.focused.textColor=Color.magenta;
			textRoverStyle.hover.textColor=textRoverStyle.active.textColor=Color.green;
			textRoverStyle.wordWrap=true;
			textRoverStyle.alignment=TextAnchor.UpperRight;
			textRoverStyle.onNormal.textColor=textRoverStyle.onFocused.textColor=textRoverStyle.onHover.textColor=textRoverStyle.onActive.textColor=Color.green;
			textRoverStyle.padding=new RectOffset(8,8,8,8);
		}
				

		//STATUS WINDOW FUNCTIONS
		public void WindowStatus(int windowID)
		{
			// Runs inside the drawGUI callback after GUI.skin has been set, so the copied styles
			// come from HighLogic.Skin.
			if(textStyle==null)
			{
				setupStyles();
			}

			scrollPosStatus = GUILayout.BeginScrollView(scrollPosStatus,buttonStyle);
			GUILayout.BeginVertical();
			// Shows the day and month counters, followed by this month's sales and every stored
			// previous monthly profit. The loop also sums those profits for the yearly estimate
			// below.
			GUILayout.TextArea("Status of Operations:"+"\nDay: "+currentProgram.currentDay+"\nMonth: "+currentProgram.currentMonth,textStyle);

			string msg="Monthly report of sales";
			msg+="\nSales in current month: "+currentProgram.monthlySales;
			msg+="\nProfit in current month: "+SpaceProgram.formatMoney(currentProgram.monthlyProfit);
			msg+="\n\nPrevious monthly profits: ";
			double total=0;
			foreach (double val in currentProgram.prevMonthProfits)
			{
				msg+="\n"+SpaceProgram.formatMoney(val);
				total+=val;
			}

			//MARKET INFO
			if(market.attemptedSales>0)
			{
				// The (int) cast truncates. For example, 3 successful sales out of 8 attempts
				// gives 300/8 = 37, shown as 37%.
				int proportion=(int) ( (100*market.successfulSales)/market.attemptedSales);
				msg+="\n\nYou have reached "+proportion+"% of the this month's maximum cargo delivery market";
			}


			//Expected yearly profist
			if(currentProgram.prevMonthProfits.Count>0)
			{
				// The yearly estimate is the average of the stored months times 12, rounded down
				// to one decimal in the largest unit. Example: months of 250,000,000 and
				// 350,000,000 average 300,000,000, giving 3,600,000,000 a year. That is above 1e9,
				// so it becomes (int)(3.6e9/1e8) = 36, then 3.6, shown as "3.6billion". Totals of
				// 1,000,000 or less are shown truncated with no unit.
				total/=currentProgram.prevMonthProfits.Count;
				total*=12;
				if(total>1000000000000) //trillions
				{
					total=(int)(total/100000000000);
					total/=10;
					msg+="\n\nExpected yearly profit: "+total+"trillion";
				}
				else
				{
					if(total>1000000000) //billions
					{
						total=(int)(total/100000000);
						total/=10;
						msg+="\n\nExpected yearly profit: "+total+"billion";
					}
					else
					{
						if(total>1000000) //millions
						{
							total=(int)(total/100000);
							total/=10;
							msg+="\n\nExpected yearly profit: "+total+"million";
						}
						else
						{
							//hundreds of thousands and less, no extra rounding needed
							msg+="\n\nExpected yearly profit: "+((int)total);
						}
					}
				}
			}

			GUILayout.TextArea(msg,textStyle);


			// Each of the four sections below works the same way: show the full description when
			// statusState selects it, otherwise the brief one. The section's button either expands
			// it or returns to MAIN.
			if(currentProgram!=null)
			{
				string msgBases="";
				if(statusState==DISPLAYSTATE.BASES)
				{
					msgBases=BaseFunctions.descBases(currentProgram);
				}
				else
				{
					msgBases=BaseFunctions.briefDesc(currentProgram);
				}
				GUILayout.TextArea(msgBases,textStyle);
				if(statusState!=DISPLAYSTATE.BASES)
				{
					if(GUILayout.Button("Expand Surface Bases",buttonStyle,GUILayout.ExpandWidth(true)))
					{statusState=DISPLAYSTATE.BASES;}
				}
				else
				{
					if(GUILayout.Button("Minimise",buttonStyle,GUILayout.ExpandWidth(true)))
					{statusState=DISPLAYSTATE.MAIN;}
				}
				string msgStations="";
				if(statusState==DISPLAYSTATE.STATIONS)
				{
					msgStations=StationFunctions.descStations(currentProgram);
				}
				else
				{
					msgStations=StationFunctions.briefDesc(currentProgram);
				}
				GUILayout.TextArea(msgStations,textStyle);
				if(statusState!=DISPLAYSTATE.STATIONS)
				{
					if(GUILayout.Button("Expand Space Stations",buttonStyle,GUILayout.ExpandWidth(true)))
					{statusState=DISPLAYSTATE.STATIONS;}
				}
				else
				{
					if(GUILayout.Button("Minimise",buttonStyle,GUILayout.ExpandWidth(true)))
					{statusState=DISPLAYSTATE.MAIN;}
				}

				string msgCargo="";
				if(statusState==DISPLAYSTATE.CARGO)
				{
					msgCargo=descCargo();
				}
				else
				{
					msgCargo=descCargoBrief();
				}
				GUILayout.TextArea(msgCargo,textStyle);
				if(statusState!=DISPLAYSTATE.CARGO)
				{
					if(GUILayout.Button("Expand Cargo Systems",buttonStyle,GUILayout.ExpandWidth(true)))
					{statusState=DISPLAYSTATE.CARGO;}
				}
				else
				{
					if(GUILayout.Button("Minimise",buttonStyle,GUILayout.ExpandWidth(true)))
					{statusState=DISPLAYSTATE.MAIN;}
				}
				string msgRovers="";
				if(statusState==DISPLAYSTATE.ROVERS)
				{
					msgRovers=descRovers();
				}
				else
				{
					msgRovers=descRoversBrief();
				}
				GUILayout.TextArea(msgRovers,textStyle);
				if(statusState!=DISPLAYSTATE.ROVERS)
				{
					if(GUILayout.Button("Expand Rovers",buttonStyle,GUILayout.ExpandWidth(true)))
					{statusState=DISPLAYSTATE.ROVERS;}
				}
				else
				{
					if(GUILayout.Button("Minimise",buttonStyle,GUILayout.ExpandWidth(true)))
					{statusState=DISPLAYSTATE.MAIN;}
				}

			} 

			// The Close button sits outside the scroll view so it stays visible however long the
			// report grows.
			GUILayout.EndVertical();
			GUILayout.EndScrollView();

			GUILayout.BeginVertical();
			if(GUILayout.Button("Close",buttonStyle,GUILayout.ExpandWidth(true)))
			{displayingStatus=false;}

			GUILayout.EndVertical();
			// Only the top 20-pixel strip of the window acts as the drag handle. The 10000 width
			// just spans any window width.
			GUI.DragWindow(new Rect(0,0,10000,20));
		}

		/// <summary>
		/// The profit line is added only when the overall last-month profit is positive, but the
		/// figure shown is the rover-specific one.
		/// </summary>
		public string descRoversBrief()
		{
			if(currentProgram.rovers.Count==0)
			{
				return "You have yet to trial any rover designs";
			}
			else
			{
				string msg=currentProgram.rovers.Count+" rover models are being manufactured";
				if(currentProgram.lastMonthlyProfit>0)
				{
					msg+="\nReturning a profit of "+SpaceProgram.formatMoney(currentProgram.lastMonthlyProfitRovers)+" last month";
				}
				return msg;
			}
		}

		/// <summary>
		/// Iterates bodies in index order and then scans every rover, so the output is grouped by
		/// body. A rover whose body index has no matching body is never listed. With no rovers, the
		/// "Rovers:" heading is replaced by guidance text.
		/// </summary>
		public string descRovers()
		{
			string msg1="Rovers:";
			if(currentProgram.rovers.Count==0)
			{
				msg1="You have yet to trial any rover designs.";
				msg1+="\nMove a rover to desired planet or moon and begin trials";
			}
			else
			{
				for(int b=0;b<FlightGlobals.Bodies.Count;b++)
				{
					foreach(RoverRecord r in currentProgram.rovers)
					{
						if(r.body==b)
						{
							msg1+="\nRover Model: "+r.name;
							msg1+="\n   Rover proven for: "+FlightGlobals.Bodies[b];
							msg1+="\n   Cargo: "+r.cargo;
							msg1+="\n   Pressurised Crew Capacity: "+r.crew;
							msg1+="\n   Unit Sales in current month: "+r.monthlySales;
							msg1+="\n   Profit in current month: "+SpaceProgram.formatMoney(r.monthlyProfit);

							msg1+="\n   Unit Sales in last month: "+r.lastMonthSales;
							msg1+="\n   Profit over last month: "+SpaceProgram.formatMoney(r.lastMonthProfit);

						}
					}
				}
			}
			return msg1;
		}

		/// <summary>
		/// Like descRoversBrief, the condition uses the overall last-month profit while the figure
		/// shown is the cargo-specific one.
		/// </summary>
		public string descCargoBrief()
		{
			if(currentProgram.lanes.Count==0)
			{
				return "You have yet to prove any cargo delivery vehicles";
			}
			else
			{
				string msg=currentProgram.lanes.Count+" cargo delivery vehicles being manufactured";
				if(currentProgram.lastMonthlyProfit>0)
				{
					msg+="\nReturning a profit of "+SpaceProgram.formatMoney(currentProgram.lastMonthlyProfitCargo)+" last month";
				}
				return msg;
			}
		}

		/// <summary>
		/// When there are no lanes, the heading is replaced by instructions and the loop adds
		/// nothing. Otherwise each lane gets a block giving its target body, surface or orbit,
		/// cost, capacity, price, and sales and profit for this month and last month.
		/// </summary>
		public string descCargo()
		{
			string msg2="Delivery Systems";
			if(currentProgram.lanes.Count==0)
			{
				msg2="You have yet to demonstrate any cargo delivery capacity.\nDeliver cargo pods to orbit or to a non-Kerbin body (surface or orbit) to demonstrate a delivery system ";
			}

			foreach(ShippingLane s in currentProgram.lanes)
			{
				// targetBody is used as an index into FlightGlobals.Bodies, so it must be a valid
				// body index.
				msg2+="\n\n"+s.name+ "\n      Delivers to: "+FlightGlobals.Bodies[s.targetBody].name;
				if(s.landingIncluded)
				{
					msg2+=" surface";
				}
				else
				{
					msg2+=" orbit";
				}
				msg2+="\n      Cost per use: "+ SpaceProgram.formatMoney(s.cost);
				msg2+="\n      Max Cargo Tonnage: "+s.maxCargo;
				msg2+="\n      Price per unit: "+ SpaceProgram.formatMoney(s.price);
				msg2+="\n      Unit Sales in current month: "+s.monthlyPurchases;
				msg2+="\n      Profit in current month: "+SpaceProgram.formatMoney(s.monthlyProfit);
				msg2+="\n      Unit Sales last month: "+s.lastMonthlyPurchases;
				msg2+="\n      Profit over last month: "+SpaceProgram.formatMoney(s.lastMonthlyProfit);
			}

			return msg2;
		}
		/// <summary>
		/// Builds the same text as descRovers, but draws it directly together with a Return button
		/// that resets statusState to MAIN.
		/// </summary>
		public void subwindowRovers()
		{
			string msg1="Rovers:";
			if(currentProgram.rovers.Count==0)
			{
				msg1="You have yet to trial any rover designs.";
				msg1+="\nMove a rover to desired planet or moon and begin trials";
			}
			else
			{
				for(int b=0;b<FlightGlobals.Bodies.Count;b++)
				{

					foreach(RoverRecord r in currentProgram.rovers)
					{
						if(r.body==b)
						{
							msg1+="\nRover Model: "+r.name;
							msg1+="\n   Rover proven for: "+FlightGlobals.Bodies[b];
							msg1+="\n   Cargo: "+r.cargo;
							msg1+="\n   Pressurised Crew Capacity: "+r.crew;
							msg1+="\n   Unit Sales in current month: "+r.monthlySales;
							msg1+="\n   Profit in current month: "+SpaceProgram.formatMoney(r.monthlyProfit);

							msg1+="\n   Unit Sales in last month: "+r.lastMonthSales;
							msg1+="\n   Profit over last month: "+SpaceProgram.formatMoney(r.lastMonthProfit);

						}
					}
				}
			}
			GUILayout.TextArea(msg1,textStyle);
			if(GUILayout.Button("Return",buttonStyle,GUILayout.ExpandWidth(true)))
			{statusState=DISPLAYSTATE.MAIN;}
		}


		/// <summary>
		/// Builds the same text as descCargo, but draws it directly together with a Return button
		/// that resets statusState to MAIN.
		/// </summary>
		public void subwindowDeliveryVehicles()
		{
			string msg2="Delivery Systems";
			if(currentProgram.lanes.Count==0)
			{
				msg2="You have yet to demonstrate any cargo delivery capacity.\nDeliver cargo pods to orbit or to a non-Kerbin body (surface or orbit) to demonstrate a delivery system ";
			}

			foreach(ShippingLane s in currentProgram.lanes)
			{
				msg2+="\n\n"+s.name+ "\n      Delivers to: "+FlightGlobals.Bodies[s.targetBody].name;
				if(s.landingIncluded)
				{
					msg2+=" surface";
				}
				else
				{
					msg2+=" orbit";
				}
				msg2+="\n      Cost per use: "+ SpaceProgram.formatMoney(s.cost);
				msg2+="\n      Max Cargo Tonnage: "+s.maxCargo;
				msg2+="\n      Price per unit: "+ SpaceProgram.formatMoney(s.price);
				msg2+="\n      Unit Sales in current month: "+s.monthlyPurchases;
				msg2+="\n      Profit in current month: "+ SpaceProgram.formatMoney(s.monthlyProfit);
				msg2+="\n      Unit Sales last month: "+s.lastMonthlyPurchases;
				msg2+="\n      Profit over last month: "+ SpaceProgram.formatMoney(s.lastMonthlyProfit);
			}
			GUILayout.TextArea(msg2,textStyle);
			if(GUILayout.Button("Return",buttonStyle,GUILayout.ExpandWidth(true)))
			{statusState=DISPLAYSTATE.MAIN;}
		}


		/// <summary>
		/// The main mission panel. It shows one branch per currentMission value, each offering a
		/// button that ends that mission or, when idle, buttons that start one. The cost figures
		/// are cast to int here, so fractional amounts are dropped before formatting.
		/// </summary>
		public void WindowGUI(int windowID)
		{
			if(textStyle==null)
			{
				setupStyles();
			}
			int spendingParts=(int)currentProgram.spendingParts;
			int spendingFuels=(int)currentProgram.spendingFuels;
			int spendingFacilities=(int)currentProgram.spendingFacilities;
			int spendingShipping=(int)currentProgram.spendingShipping;
			int recoveredParts=(int)currentProgram.recoveredParts;
			int totalCost=(int)currentProgram.getCost();

			GUILayout.BeginVertical();

			string msg2="";
			// Only ORBITING, SPLASHED and LANDED count as valid unloading situations. With no
			// active vessel the message stays empty.
			if(activeVessel!=null)
			{
				if(activeVessel.situation==Vessel.Situations.ORBITING || activeVessel.situation==Vessel.Situations.SPLASHED || activeVessel.situation==Vessel.Situations.LANDED)
				{
					msg2="\nCurrently active vessel is valid for cargo delivery";
				}
				else
				{
					msg2="\nCurrently active vessel has yet to arrive into a valid cargo unloading situation";
				}
			}


			if(currentProgram.currentMission==SpaceProgram.MISSIONTYPE.CARGO_DELIVERY)
			{
				string msg="\nMISSION:\nCargo delivery run underway"+msg2;
				msg+="\n\nEXPENSES\n      Hardware       "+SpaceProgram.formatMoney(spendingParts);
				msg+="\n      Fuel       "+SpaceProgram.formatMoney(spendingFuels);
				msg+="\n      Facilities       "+SpaceProgram.formatMoney(spendingFacilities);
				msg+="\n      Transport       "+SpaceProgram.formatMoney(spendingShipping);
				msg+="\n\nRECOVERED COSTS\n      Hardware Reuse       "+SpaceProgram.formatMoney(recoveredParts);
				msg+="\n\nCURRENT NET COSTS\n      "+ SpaceProgram.formatMoney(totalCost)+"\n";
				
				GUILayout.TextArea(msg,textStyle,GUILayout.Width(300));

				// Settles the run through calculateCargo and then zeroes the cargo mass that
				// onLaunch accumulated, so the next run starts counting from zero.
				if(GUILayout.Button("END CARGO RUN",buttonStyle,GUILayout.ExpandWidth(true)))
				{
					currentProgram.calculateCargo(true,true);
					currentProgram.cargoUnderway=0;
				}
			}
			else if(currentProgram.currentMission==SpaceProgram.MISSIONTYPE.ROVER_TESTING)
			{
				GUILayout.TextArea(roverAdventure.getText(),textStyle,GUILayout.Width(300));
				if(GUILayout.Button("END ROVER TRIAL",buttonStyle,GUILayout.ExpandWidth(true)))
				{
					// Ending a trial both resets the mission and drops the adventure object, which
					// stops Update from advancing it.
					currentProgram.currentMission=SpaceProgram.MISSIONTYPE.NO_TASK;
					roverAdventure=null;
				}
			}
			else if(currentProgram.currentMission==SpaceProgram.MISSIONTYPE.AIRCRAFT_TESTING)
			{
				GUILayout.TextArea(airAdventure.getText(),textStyle,GUILayout.Width(300));
				if(GUILayout.Button("END AIRCRAFT TRIAL",buttonStyle,GUILayout.ExpandWidth(true)))
				{
					currentProgram.currentMission=SpaceProgram.MISSIONTYPE.NO_TASK;
					airAdventure=null;
				}
			}
			else if(currentProgram.currentMission==SpaceProgram.MISSIONTYPE.BASE_EXPLORE)
			{
				GUILayout.TextArea(baseAdventure.getText(),textStyle,GUILayout.Width(300));
				if(GUILayout.Button("END EXPLORATION MISSION",buttonStyle,GUILayout.ExpandWidth(true)))
				{
					currentProgram.currentMission=SpaceProgram.MISSIONTYPE.NO_TASK;
					baseAdventure=null;
				}
			}

			else if(currentProgram.currentMission==SpaceProgram.MISSIONTYPE.NO_TASK) //IDLE
			{
				GUILayout.TextArea("No current mission",textStyle,GUILayout.Width(300));

				if(GUILayout.Button("START CARGO RUN",buttonStyle,GUILayout.ExpandWidth(true)))
				{
					currentProgram.startCargo();
				}
				// Rover trials are offered only below 10000 altitude. Exploration additionally
				// needs a base recorded on the current body (non-zero latitude) and an
				// explored-upgrade count no higher than the base's upgrades. For example, with
				// baseUpgrades 2, baseExploreUpgrades 2 shows the button (2 < 3), while 3 hides
				// it.
				if(activeVessel!=null)
				{
					if(activeVessel.altitude<10000)
					{
						if(GUILayout.Button("START ROVER TRIAL",buttonStyle,GUILayout.ExpandWidth(true)))
						{
							currentProgram.currentMission=SpaceProgram.MISSIONTYPE.ROVER_TESTING;
							roverAdventure=new RoverAdventure();
						}


						int index = activeVessel.mainBody.flightGlobalsIndex;
						if(currentProgram.baseLat[index]!=0)
						{
							if(currentProgram.baseExploreUpgrades[index]<currentProgram.baseUpgrades[index]+1)
							{
								if(GUILayout.Button("START EXPLORATION",buttonStyle,GUILayout.ExpandWidth(true)))
								{
									// Base data is refreshed before the adventure is created, so
									// the stored base position is current.
									BaseFunctions.updateBaseData(currentProgram);
									currentProgram.currentMission=SpaceProgram.MISSIONTYPE.BASE_EXPLORE;
									baseAdventure=new BaseAdventure(currentProgram.baseLong[index], currentProgram.baseLat[index]);
								}
							}
						}
					}
				}
			}


			if(activeVessel!=null)
			{
				// Offered only on the body with index 1, after leaving PRELAUNCH, and while both
				// vertical and horizontal surface speed are below 1, so the craft must be
				// essentially at rest.
				if(activeVessel.mainBody.flightGlobalsIndex==1 && activeVessel.situation!=Vessel.Situations.PRELAUNCH && Math.Abs(activeVessel.verticalSpeed)<1 && Math.Abs(activeVessel.horizontalSrfSpeed)<1)
				{
					if(GUILayout.Button("AUTO-ORBIT",buttonStyle,GUILayout.ExpandWidth(true)))
					{
						autoOrbit();
					}
				}
			}

			if(GUILayout.Button("PROGRAM STATUS",buttonStyle,GUILayout.ExpandWidth(true)))
			{
				// Station and base data are refreshed before the status window opens, so its
				// descriptions are current.
				StationFunctions.updateStationData(currentProgram);
				BaseFunctions.updateBaseData(currentProgram);
				displayingStatus=true;
				statusState=DISPLAYSTATE.MAIN;
			}

			if(GUILayout.Button("Help",buttonStyle,GUILayout.ExpandWidth(true)))
			{
				currentProgram.setResultsToHelp();
				displayingResults=true;
			}

			if(GUILayout.Button("Minimise",buttonStyle,GUILayout.ExpandWidth(true)))
			{
				minimised=true;
			}

			// Minimises immediately and hands the icon to Update, which makes it follow the mouse
			// until the next click.
			if(GUILayout.Button("Move minimised icon",buttonStyle,GUILayout.ExpandWidth(true)))
			{
				changingIconPos=true;
				minimised=true;
			}


			GUILayout.EndVertical();
			GUI.DragWindow(new Rect(0,0,10000,20));
		}


		public void WindowMicro(int windowID)
		{
			if(textStyle==null)
			{
				setupStyles();
			}
			// The icon button flips between the minimised icon and the full windows.
			if(GUILayout.Button(iconMain))
			{
				minimised=!minimised;
			}
			GUI.DragWindow(new Rect(0,0,10000,20));
		}


		public void WindowTransfer(int windowID)
		{
			if(textStyle==null)
			{
				setupStyles();
			}
			// Lists only vessels orbiting the body with index 1, skipping debris, flags, space
			// objects, EVA and unknown types. Clicking a name stores it in transVessel, which
			// makes drawGUI open WindowTransOptions on the next frame.
			List<Vessel> vessels = FlightGlobals.Vessels;

			scrollPos = GUILayout.BeginScrollView(scrollPos,buttonStyle,GUILayout.ExpandWidth(true));
			GUILayout.BeginVertical();
			GUILayout.TextArea("Once cargo vessels have been demonstrated taking cargo from Kerbin to another celestial body shipping can be automated, moving any vessel lighter than the cargo to that body automatically.",textStyle);
			GUILayout.TextArea("SELECT VESSEL TO MOVE",textStyle);
			foreach(Vessel v in vessels)
			{

				if(v.vesselType==VesselType.Debris || v.vesselType==VesselType.Flag || v.vesselType==VesselType.SpaceObject)
				{
					continue;
				}
				
				//flags etc
				if(v.vesselType==VesselType.EVA || v.vesselType==VesselType.Unknown )
				{
					continue;
				}
				if(v.situation!=Vessel.Situations.ORBITING)
				{continue;}

				if(v.mainBody.flightGlobalsIndex!=1)
				{continue;}

				if(GUILayout.Button(v.vesselName,buttonStyle,GUILayout.ExpandWidth(true)))
				{

					movingVessel(v);
				}
			}

			GUILayout.EndVertical();
			
			GUILayout.EndScrollView();
			GUI.DragWindow(new Rect(0,0,10000,20));
		}

		//////////////////
		///WINDOW TRANS OPTIONS
		/// ////////////
		public void WindowTransOptions(int windowID)
		{
			if(textStyle==null)
			{
				setupStyles();
			}
			// Truncates the mass to one decimal for display. For example, 12.37 becomes tenths =
			// 123, then 12.3.
			double mass = transVessel.GetTotalMass();
			int tenths = (int)(mass * 10f);
			mass = tenths;
			mass/=10;

			scrollPosTransOpts = GUILayout.BeginScrollView(scrollPosTransOpts,buttonStyle,GUILayout.ExpandWidth(true));
			GUILayout.BeginVertical();
			GUILayout.TextArea("Transferring: "+transVessel.vesselName,textStyle);
			GUILayout.TextArea("Mass: "+mass,textStyle);

			// For every body except index 1, getBestLane picks a lane able to carry this vessel.
			// Bodies with no such lane get no button. The label shows that lane's cost.
			foreach(CelestialBody body in FlightGlobals.Bodies)
			{
				if( body.flightGlobalsIndex==1)
				{continue;}
				ShippingLane target=currentProgram.getBestLane(body.flightGlobalsIndex,transVessel);
				if(target==null)
				{continue;}
				string opt=body.name+" (cost: "+ SpaceProgram.formatMoney(target.cost)+")";
				if(GUILayout.Button(opt,buttonStyle,GUILayout.ExpandWidth(true)))
				{
					moveVessel(transVessel,body,target);
					print("Chosen: "+body.name);
					break; //the move clears transVessel
				}
			}


			GUILayout.EndVertical();
			if(GUILayout.Button("Cancel Transfer",buttonStyle,GUILayout.ExpandWidth(true)))
			{
				// Clearing transVessel is what closes this window, because drawGUI draws it only
				// while transVessel is set.
				transVessel=null;
			}
			GUILayout.EndScrollView();
			GUI.DragWindow(new Rect(0,0,10000,20));
		}

		/////////////
		//DISPLAY RESULTS WINDOW FUNCTION
		//////////////
		public void WindowResults(int windowID)
		{
			if(textStyle==null)
			{
				setupStyles();
			}

			scrollPosResults = GUILayout.BeginScrollView(scrollPosResults,buttonStyle,GUILayout.ExpandWidth(true));
			GUILayout.BeginVertical();
			// Shows whatever text was last put into currentProgram.results, whether a help text,
			// the autoOrbit outcome or another report.
			GUILayout.TextArea(currentProgram.results,textStyle);



			if(GUILayout.Button("Close",buttonStyle,GUILayout.ExpandWidth(true)))
			{
				displayingResults=false;
			}
			GUILayout.EndVertical();
			GUILayout.EndScrollView();
			GUI.DragWindow(new Rect(0,0,10000,20));
		}

		public void WindowQuickCosts(int windowID)
		{
			if(textStyle==null)
			{
				setupStyles();
			}


			// Costs are shown only while the editor is open and has a ship. Parts are priced at
			// list cost and fuel uses the same rule as at launch.
			ShipConstruct ship=null;
			if(EditorLogic.fetch!=null)
			{ship=EditorLogic.fetch.ship;}
			if(ship!=null)
			{
				GUILayout.BeginVertical();
				// Values are raw doubles, unformatted, and are recomputed from the editor ship on
				// every frame.
				GUILayout.TextArea("Parts: "+getPartCost(ship),textYellowStyle,GUILayout.Width(200));
				GUILayout.TextArea("Fuel: "+getFuelCost(ship),textYellowStyle,GUILayout.Width(200));
				GUILayout.EndVertical();
			}

			GUI.DragWindow(new Rect(0,0,10000,20));
		}

		/// <summary>
		/// The post-draw callback queued in Start and again by Update. It handles scene checks,
		/// then the minimised icon, then the windows.
		/// </summary>
		private void drawGUI()
		{

			if(currentProgram ==null)
			{
				return;
			}

			// The skin is set before any window call, so setupStyles copies from this skin.
			GUI.skin = HighLogic.Skin; //needed for org style windows

			// Leaving flight drops any pending transfer, so the options window cannot reappear
			// with a vessel from an earlier flight.
			if(!((HighLogic.LoadedScene==GameScenes.FLIGHT)))
			{
				transVessel=null;
			}

			//start menu or loading GUI
			if(HighLogic.LoadedScene==GameScenes.MAINMENU)
			{
				currentProgram=null;
				return;
			}

			if(HighLogic.LoadedScene==GameScenes.PSYSTEM || HighLogic.LoadedScene==GameScenes.SETTINGS)
			{
				return;
			}

			if(minimised)
			{
				if(GUI.Button(microPos,iconMain))
				{
					minimised=!minimised;
				}
			}

			// Each window uses this base ID plus its own offset (1 to 7), keeping the IDs distinct
			// so GUILayout.Window tracks each window separately.
			int windowID = 78729248;
			if(!minimised)
			{
				// Costs are drawn in the editor and tracking station, mission control and
				// transfer in flight, and mission control elsewhere.
				if(HighLogic.LoadedScene==GameScenes.EDITOR || HighLogic.LoadedScene==GameScenes.TRACKSTATION)
				{
					buildPos=GUILayout.Window(windowID +7, buildPos, WindowQuickCosts, "SHIP COSTS",GUILayout.MinWidth(200),GUILayout.MinHeight(100));
				}
				else if(HighLogic.LoadedScene==GameScenes.FLIGHT)
				{
					windowPos = GUILayout.Window(windowID +1, windowPos, WindowGUI, "SELLING SPACE V1.0",GUILayout.MinWidth(300));
					transferPos=GUILayout.Window(windowID +3, transferPos, WindowTransfer, "SHIP TRANSFER",GUILayout.MinWidth(300),GUILayout.MinHeight(500));
					if(transVessel!=null)
					{
						transOptionsPos=GUILayout.Window(windowID +4, transOptionsPos, WindowTransOptions, "SHIP TRANSFER",GUILayout.MinWidth(600),GUILayout.MinHeight(500));
					}
				}
				else
				{
					//status window
					windowPos = GUILayout.Window(windowID +1, windowPos, WindowGUI, "SELLING SPACE V1.0",GUILayout.MinWidth(300));
				}

				//additional windows
				if(displayingResults)
				{
					resultsPos=GUILayout.Window(windowID +2, resultsPos, WindowResults, "Info Screen",GUILayout.MinWidth(500),GUILayout.MinHeight(500));
				}
				if(displayingStatus)
				{
					statusPos=GUILayout.Window(windowID +5, statusPos, WindowStatus, "STATUS OF OPERATIONS",GUILayout.MinWidth(500),GUILayout.MinHeight(600));
				}
			}
		}

		/// <summary>
		/// DontDestroyOnLoad keeps this single component, with its program and window positions,
		/// alive across scene loads.
		/// </summary>
		public void Start()
		{
			DontDestroyOnLoad(this);
			iconMain=new Texture2D(0, 0, TextureFormat.ARGB32, false);
			// Copies the image fetched by the field's WWW request into the empty texture, which
			// then resizes to the image.
			wwwMainIcon.LoadImageIntoTexture (iconMain);

			print ("Selling Space has started");
			GameEvents.onLaunch.Add(onLaunch);
			GameEvents.onGameSceneLoadRequested.Add(onGameSceneLoadRequested);
			GameEvents.onVesselRecovered.Add(onVesselRecovered);
			GameEvents.onGameStateSaved.Add(onSave);

			// drawGUI is drawn from here on. Update queues it again after scene changes through
			// the sceneChanged countdown.
			RenderingManager.AddToPostDrawQueue (3, new Callback(drawGUI)); //Set the GUI up function to the correct callback.

			// Rects default to zero, so on the first start the windows are placed relative to the
			// screen size. The 10x10 sizes grow to each window's minimum width and height when
			// drawn.
			if(windowPos.x==0 && windowPos.y==0)
			{
				windowPos=new Rect(Screen.width-350,50,10,10);
				transferPos=new Rect(Screen.width-375,50,10,10);
				buildPos=new Rect(Screen.width-400,100,10,10);

				resultsPos=new Rect((Screen.width/4),(Screen.height/4),10,10);
				statusPos=new Rect((Screen.width/4),(Screen.height/4),10,10);
				transOptionsPos=new Rect((Screen.width/4),(Screen.height/4),10,10);
				scrollPos=new Vector2(0,0);
				microPos=new Rect(Screen.width*0.7f,Screen.height-60,30,30);
			}

			////ADDONINITIALIZATION////
			currentProgram=DiskOperations.load(HighLogic.CurrentGame.Title);
			if(currentProgram==null)
			{
				print("Creating new game");
				currentProgram=new SpaceProgram();
				DiskOperations.save(currentProgram,HighLogic.CurrentGame.Title);
			}
		}

		/////////////////////////
		/// CARGO STUFF
		/// ///////////////////
		public void onVesselRecovered(ProtoVessel vessel)
		{
			// Craft recovered before launch give nothing back.
			if(vessel.situation==Vessel.Situations.PRELAUNCH)
			{
				print("Recovering prelaunch craft");
				return;
			}
				
			// Recovered hardware is credited at 90% of list cost. For example, parts costing 1000
			// and 500 add 1350 to recoveredParts, which lowers the current net cost shown in
			// WindowGUI.
			int recoveredParts=0;
			List<ProtoPartSnapshot> parts = vessel.protoPartSnapshots;
			foreach (ProtoPartSnapshot p in parts)
			{
				recoveredParts+=p.partInfo.cost;
			}
			currentProgram.recoveredParts+=recoveredParts*0.9;
		}

		private void onGameSceneLoadRequested(GameScenes scene)
		{
			// Update waits 75 frames outside loading scenes before re-queuing drawGUI.
			sceneChanged=75; //this is a counter decremented each update.

		}

		/// <summary>
		/// Writes the ledger alongside each game save, under the same title it is loaded from.
		/// </summary>
		public void onSave(Game game)
		{
			DiskOperations.save(currentProgram,HighLogic.CurrentGame.Title);
		}


		public double getPartCost(ShipConstruct targetV)
		{
			double cost=0;
				foreach(Part p in targetV.parts)
				{
					cost+=p.partInfo.cost;
				}
			return cost;
		}

		/// <summary>
		/// Every resource is priced at amount times fuelPrice, except those whose name contains
		/// "lectric".
		/// </summary>
		public double getFuelCost(ShipConstruct targetV)
		{
			double cost=0;
			foreach(Part p in targetV.parts)
			{
				List<PartResource> resources=p.Resources.list;
				foreach(PartResource r in resources)
				{
					if(r.info.name.Contains("lectric"))
					{
						continue;
					}
					cost+=r.amount*currentProgram.fuelPrice;
				}
			}
			return cost;
		}


		/////////////////
		//SHIP TRANSFER
		////////////////
		public void movingVessel(Vessel v)
		{
			transVessel=v;
		}

		/// <summary>
		/// Rewrites the stored orbit: a semi-major axis of 2.2 body radii, inclination in [-1, 1),
		/// LAN in [0, 300) and eccentricity below 0.01. Bodies with index 0 and 13 get fixed axes
		/// instead. For example, a radius of 200,000 gives an axis of 440,000. Load turns the
		/// snapshot into the live orbit, and the lane's cost is charged to shipping.
		/// </summary>
		public void moveVessel(Vessel v, CelestialBody body, ShippingLane lane)
		{
			ProtoVessel pv = v.protoVessel;
			pv.orbitSnapShot.ReferenceBodyIndex= body.flightGlobalsIndex;
			pv.orbitSnapShot.semiMajorAxis=body.Radius*2.2;
			pv.orbitSnapShot.inclination=random.NextDouble()*2-1;
			pv.orbitSnapShot.LAN=random.NextDouble()*300;
			pv.orbitSnapShot.eccentricity=random.NextDouble()*0.01;
			print("New semi-major: "+pv.orbitSnapShot.semiMajorAxis+" SOI: "+body.sphereOfInfluence);
			if(body.flightGlobalsIndex==0)
			{
				pv.orbitSnapShot.semiMajorAxis=13599000000;
			}
			if(body.flightGlobalsIndex==13)
			{
				pv.orbitSnapShot.semiMajorAxis=30000;
			}

			v.orbitDriver.orbit = pv.orbitSnapShot.Load();
			print("Altered orbit of "+v.vesselName);
			// Clearing transVessel here is what closes the options window, and why
			// WindowTransOptions breaks out of its loop after calling this.
			transVessel=null;
			currentProgram.spendingShipping+=lane.cost;
		}

		/// <summary>
		/// Lifts the active vessel to 100000 altitude above its current latitude and longitude,
		/// then multiplies its orbital velocity by 12. autoOrbit performs the same two steps.
		/// </summary>
		public void cheatOrbit() //boost
		{
			activeVessel.SetPosition(activeVessel.mainBody.GetWorldSurfacePosition(activeVessel.latitude,activeVessel.longitude,100000));
			activeVessel.ChangeWorldVelocity(activeVessel.GetObtVelocity()*12);
		}

		/// <summary>
		/// Only reached from the AUTO-ORBIT button, which requires an active vessel. The lifter is
		/// the best lane for body 1, and if none fits, nothing moves. Either way the outcome is
		/// written to results, and the info window opens to show it.
		/// </summary>
		public void autoOrbit()
		{
			ShippingLane chosen=currentProgram.getBestLane(1,activeVessel); //1 is Kerbin
			if(chosen!=null)
			{
				currentProgram.results="Vessel put into orbit using lifter: "+chosen.name;
				currentProgram.results+="\nAt a cost of "+SpaceProgram.formatMoney(chosen.cost);
				currentProgram.spendingShipping+=chosen.cost;
				activeVessel.SetPosition(activeVessel.mainBody.GetWorldSurfacePosition(activeVessel.latitude,activeVessel.longitude,100000));
				activeVessel.ChangeWorldVelocity(activeVessel.GetObtVelocity()*12);
			}
			else
			{
				currentProgram.results="You have no cargo delivery solutions able to take a ship of this mass to orbit";
			}
			displayingResults=true;
		}


		/////////////////
		/////SAVING
		////////////////
		public void save()
		{
			DiskOperations.save(currentProgram,HighLogic.CurrentGame.Title);
		}
		public void Update()
		{
			if(HighLogic.LoadedScene==GameScenes.MAINMENU)
			{
				// drawGUI is not queued at the main menu, so the program is cleared here for the
				// next game to load its own save.
				currentProgram=null;
				return;
			}
			if(changingIconPos)
			{
				// Mouse y counts from the bottom of the screen while GUI y counts from the top,
				// hence the flip. The offset of 15 centres the 30-pixel icon on the cursor.
				microPos=new Rect(Input.mousePosition.x-15,Screen.height-Input.mousePosition.y-15,30,30);
				if(Input.GetMouseButtonDown(0))
				{changingIconPos=false;}
			}
			if(currentProgram ==null)
			{
				// If there is no save or loading returns null, a new program is created, saved under
				// the game title, and the help screen opens. This only happens outside the main menu,
				// because Update returns before this point there.
				try //sometimes the disk return crashes
				{
					currentProgram=DiskOperations.load(HighLogic.CurrentGame.Title);
				}
				catch
				{
					// A save that is there but can't be opened now is tried again, not overwritten.
					if(KSP.IO.File.Exists<SellingSpace>(HighLogic.CurrentGame.Title,null))
					{return;}
				}
				if(currentProgram==null)
				{
					print("Creating new game");
					currentProgram=new SpaceProgram();
					DiskOperations.save(currentProgram,HighLogic.CurrentGame.Title);
					//on new game show it help screen
					currentProgram.setResultsToHelp();
					displayingResults=true;

				}
			}

			//ROVER ADVENTURE - goes here for scene persistence
			if(roverAdventure!=null)
			{
				// Adventures are advanced here rather than in the windows, so they keep running
				// while windows are hidden or being rebuilt after a scene change.
				roverAdventure.update(this);
			}
			if(airAdventure!=null)
			{
				airAdventure.update(this);
			}
			if(baseAdventure!=null)
			{
				baseAdventure.update(this);
			}

			//MARKET STUFF
			if(lastTime>Planetarium.GetUniversalTime()) //meaning we have reset the clock
			{lastTime=Planetarium.GetUniversalTime();}
			// Runs at most one market cycle per Update and resets lastTime to now. A warp that
			// skips three days therefore triggers a single cycle, not three. If the clock goes
			// backwards, such as on loading an earlier save, lastTime is pulled back so elapsed is
			// never negative.
			double elapsed=Planetarium.GetUniversalTime()-lastTime;
			if(elapsed>timePerDay)
			{
				lastTime=Planetarium.GetUniversalTime();
				market.cycle(currentProgram);
			}


			// The countdown pauses during loading scenes and only advances once a real scene is
			// running.
			if(sceneChanged>0 && HighLogic.LoadedScene!=GameScenes.LOADINGBUFFER && HighLogic.LoadedScene!=GameScenes.LOADING)
			{
				sceneChanged--;
				if(sceneChanged==0) //redraw GUI now of all trackside GUI
				{RenderingManager.AddToPostDrawQueue (3, new Callback(drawGUI));}
			}
		}

		//////////////////
		///LAUNCH FEE
		///////////////
		public void onLaunch(EventReport report)
		{
			// Fees apply only to launches from the body with index 1 below 1000 altitude. Part
			// costs go to hardware, resources (except those with "lectric" in the name) go to
			// fuel, and CargoPod part masses accumulate into cargoUnderway. A flat 1750 goes to
			// facilities, and the ship's id is recorded.
			if(activeVessel!=null)
			{
				if(activeVessel.mainBody.flightGlobalsIndex==1)
				{
					if(activeVessel.altitude<1000)
					{
					double hardware=0;
					double fuel=0;
					List<Part> parts = activeVessel.parts;
					foreach(Part p in parts)
					{
						List<PartResource> resources=p.Resources.list;
						foreach(PartResource r in resources)
						{
							if(r.info.name.Contains("lectric"))
							{
								continue;
							}
							fuel+=r.amount*currentProgram.fuelPrice;
						}

						hardware+=p.partInfo.cost;
						if(p.partInfo.name.Contains("CargoPod"))
						{
							currentProgram.cargoUnderway+=p.mass;
						}
					}
					currentProgram.spendingParts+=hardware;
					currentProgram.spendingFuels+=fuel;
					currentProgram.spendingFacilities+=1750; //some ground crew and ignorable launch facility charges
					currentProgram.shipsOnRecord.Add(new ShipRecord{id=activeVessel.id.ToString()});
						activeVessel.situation=Vessel.Situations.LANDED;
					}
				}
			}
		}


		/// <summary>
		/// Returns the active vessel only in the flight scene. Any exception while reading it
		/// yields null, so callers need only a null check.
		/// </summary>
		public Vessel activeVessel
		{
			get
			{
				try
				{
					if (HighLogic.LoadedSceneIsFlight && FlightGlobals.ActiveVessel != null)
					{return FlightGlobals.ActiveVessel;}
						return null;
				}
				catch
				{
				return null;
				}
			}
		}
	}
}
