/*
 * Simulates customer demand one game day per cycle call. Random buy orders go to the cheapest
 * matching shipping lane, and random rover requests go to the first rover that fits. Day and month
 * counters trigger the monthly and quarterly roll-overs, and gauss supplies normally distributed
 * amounts for order size, price and rover needs.
 */
using System;

namespace SellingSpace {
    public class BuyOrder {
        public int body;
        public bool orbit;
        public double mass;
        public double price;
    }


    public class Market {
        public double attemptedSales = 0;
        public double successfulSales = 0;


        /// <summary>
        /// Uses the Box–Muller transform: two uniform draws become one standard normal sample,
        /// which is then scaled by stdDev and shifted by mean.
        /// </summary>
        public double gauss(double mean, double stdDev) {
            double u1 = SellingSpace.random.NextDouble();
            double u2 = SellingSpace.random.NextDouble();
            double randStdNormal = Math.Sqrt(-2.0 * Math.Log(u1)) *
                                Math.Sin(2.0 * Math.PI * u2);
            return stdDev * randStdNormal + mean;
        }

        /// <summary>
        /// Moves each lane's and rover's running totals into their last-month fields and zeroes
        /// them. The sales counters also restart here, so they cover a single month.
        /// </summary>
        public void monthly(SpaceProgram program) {
            attemptedSales = 0;
            successfulSales = 0; 
            foreach (ShippingLane l in program.lanes) {
                l.lastMonthlyProfit = l.monthlyProfit;
                l.lastMonthlyPurchases = l.monthlyPurchases;
                l.monthlyProfit = 0;
                l.monthlyPurchases = 0;
            }
            foreach (RoverRecord r in program.rovers) {
                r.lastMonthProfit = r.monthlyProfit;
                r.lastMonthSales = r.monthlySales;
                r.monthlyProfit = 0;
                r.monthlySales = 0;
            }
        }

        public void quarterly(SpaceProgram program) {
            program.quarterly();
        }

        public void cycle(SpaceProgram program) {
            program.currentDay++;
            // Every 30th day ends a month, and every third month also runs the quarterly step. The
            // roll-over happens before this day's sales, which then count toward the new month.
            if (program.currentDay % 30 == 0) {
                monthly(program);
                program.currentMonth++;
                program.monthly();
                if (program.currentMonth % 3 == 0) {
                    quarterly(program);
                }
            }
            // Generates up to 127 orders per day. A lane qualifies if it serves the order's body,
            // lands unless the order is orbit-only, carries the order's mass and costs no more
            // than its price. The cheapest lane wins, and a tie keeps the first lane.
            int n = SellingSpace.random.Next(128);
            ShippingLane best = null;
            for (int x = 0; x < n; x++) {
                attemptedSales++; 
                double bestScore = Double.MaxValue;
                BuyOrder o = generate();
                best = null;
                foreach (ShippingLane l in program.lanes) {
                    if (o.body != l.targetBody) continue;
                    if (!(o.orbit || l.landingIncluded)) continue;
                    if (l.maxCargo < o.mass) continue;
                    if (l.cost > o.price) continue;
                    if (l.cost < bestScore) {
                        bestScore = l.cost;
                        best = l;
                    }
                }
                if (best != null) {
                    this.successfulSales++;
                    best.purchase(program, o);
                }
            }
            n = SellingSpace.random.Next(24);
            for (int x = 0; x < n; x++) {
                // Crew and cargo needs are each zero half the time, and otherwise normal with mean
                // 1 and deviation 2. Any rover meets a negative draw.
                double nCrew = 0;
                if (SellingSpace.random.Next(2) == 0) {
                    nCrew = gauss(1,2);
                }
                double nCargo = 0;
                if (SellingSpace.random.Next(2) == 0) {
                    nCargo = gauss(1, 2);
                }
                // One third of requests go to body 3, one third to body 2 and the rest to any
                // body. Only the first matching rover in list order makes the sale.
                int body = SellingSpace.random.Next(FlightGlobals.Bodies.Count);
                int f = SellingSpace.random.Next(3);
                if (f == 0) body = 3;
                if (f == 1) body = 2;
                foreach (RoverRecord r in program.rovers) {
                    if (r.body != body) continue;
                    if (r.crew < nCrew) continue;
                    if (r.cargo < nCargo) continue;
                    r.purchaseMade(program);
                    break;
                }
             }
        }

        private BuyOrder generate() {
            BuyOrder o = new BuyOrder();
            o.body = SellingSpace.random.Next(FlightGlobals.Bodies.Count);
            // Draws 0 to 2 force bodies 1, 2 and 3, so each of these gets at least a sixth of all
            // orders. Orders for body 1 are always orbital.
            int p = SellingSpace.random.Next(6);
            if (p == 0) o.body = 1;
            if (p == 1) o.body = 2;
            if (p == 2) o.body = 3;
            o.orbit = SellingSpace.random.Next(2) == 0;

            if (o.body == 1) o.orbit = true;
            int q = SellingSpace.random.Next(3);
            if (q == 0) o.mass = Math.Abs(gauss(0, 1));
            if (q == 1) o.mass = Math.Abs(gauss(2, 3));
            if (q == 2) o.mass = Math.Abs(gauss(20, 20));
            // The 0.5 floor keeps every mass positive. For example, a mass of 2.5 and a price draw
            // of 1000 give 2500, or 22500 for a body index above 3.
            o.mass += 0.5;
            o.price = o.mass * Math.Abs(gauss(1000, 4000));
            if (o.body > 3) o.price *= 9;
            return o;
        }
    }
}
