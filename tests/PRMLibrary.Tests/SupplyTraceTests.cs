/*
 * Checks how checkPower traces supply outward from a source station and which lines and stations
 * it lists as disabled. Each test builds a tiny network with the helpers below and marks broken
 * lines when it creates them, so no wind data is needed. It then calls checkPower and compares
 * disabledLines and disabledStations with the expected arrays. Assert.Equal compares them element
 * by element, so the order of the listed items matters too.
 */
using System.Collections.Generic;
using Xunit;

namespace PRMLibrary.Tests
{
    public class SupplyTraceTests
    {
        /// <summary>
        /// Position and power play no part in the trace, so only the id, type and source flag vary
        /// between stations.
        /// </summary>
        static PowerStation Station(int id, string type, bool issource = false)
        {
            return new PowerStation(new Coordinate(), id, "Station " + id, 10, type, issource, false);
        }

        /// <summary>
        /// The path is empty, and the destination id goes before the origin id to match the
        /// Powerline parameter order.
        /// </summary>
        static Powerline Link(int id, int fromID, int toID, bool isbroken = false)
        {
            return new Powerline(new List<Coordinate>(), id, 2000, 10, 110, isbroken, false, toID, fromID);
        }

        /// <summary>
        /// Only stations and lines are set, so these networks hold no forecast or climate grids and
        /// only checkPower is run on them.
        /// </summary>
        static Module Network(PowerStation[] stations, params Powerline[] lines)
        {
            return new Module
            {
                powerStations = new List<PowerStation>(stations),
                powerLines = new List<Powerline>(lines)
            };
        }

        [Fact]
        public void BrokenLineIsReportedAndCutsOffTheStationBehindIt()
        {
            var source = Station(1, "PLANT", issource: true);
            var middle = Station(2, "SUBSTATION");
            var behind = Station(3, "SUBSTATION");
            var broken = Link(12, 2, 3, isbroken: true);
            var module = Network(new[] { source, middle, behind }, Link(11, 1, 2), broken);

            module.checkPower();

            // Supply from a non-pole station reaches the middle station even though one of its
            // own lines is broken.
            Assert.Equal(new[] { broken }, module.disabledLines);
            Assert.Equal(new[] { behind }, module.disabledStations);
        }

        [Fact]
        public void UnreachedPoleIsNeverReported()
        {
            var source = Station(1, "PLANT", issource: true);
            // The type is given in lower case with spaces around it, so the test expects a pole to
            // be recognised regardless of case and surrounding whitespace.
            var pole = Station(2, " pole ");
            var module = Network(new[] { source, pole }, Link(11, 1, 2, isbroken: true));

            module.checkPower();

            Assert.Empty(module.disabledStations);
        }

        [Fact]
        public void SupplyThroughAPoleStopsAtAStationWithABrokenLine()
        {
            var source = Station(1, "PLANT", issource: true);
            var pole = Station(2, "POLE");
            var blocked = Station(3, "SUBSTATION");
            var behind = Station(4, "SUBSTATION");
            var intact = Station(5, "SUBSTATION");
            var module = Network(new[] { source, pole, blocked, behind, intact },
                Link(11, 1, 2), Link(12, 2, 3), Link(13, 3, 4, isbroken: true), Link(14, 2, 5));

            module.checkPower();

            Assert.Equal(new[] { blocked, behind }, module.disabledStations);
        }
    }
}
