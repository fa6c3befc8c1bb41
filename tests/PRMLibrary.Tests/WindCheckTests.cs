using System;
using System.Collections.Generic;
using Xunit;

namespace PRMLibrary.Tests
{
    public class WindCheckTests
    {
        // A 4 x 4 north-up grid: cell centres at X = 100 + 10 * col, Y = 200 - 10 * row.
        static List<List<T>> Grid<T>(Func<Coordinate, T> cellAt)
        {
            var rows = new List<List<T>>();
            for (int row = 0; row < 4; row++)
            {
                var cells = new List<T>();
                for (int col = 0; col < 4; col++)
                {
                    cells.Add(cellAt(new Coordinate(100 + 10 * col, 200 - 10 * row)));
                }
                rows.Add(cells);
            }
            return rows;
        }

        static Module WindModule(Func<Coordinate, PrognosticCell> forecast, double w5, double w10, double w15,
            params Powerline[] lines)
        {
            return new Module
            {
                prognosticCells = Grid(forecast),
                prognosticCellSize = new CellSize(10, 10),
                prognosticAffineCoefficients = new double[] { 100, 10, 0, 200, 0, -10 },
                climateCells = Grid(c => new ClimateCell(c, w5, w10, w15)),
                climateCellSize = new CellSize(10, 10),
                climateAffineCoefficients = new double[] { 100, 10, 0, 200, 0, -10 },
                powerLines = new List<Powerline>(lines)
            };
        }

        static Powerline Line(int power, double x1, double y1, double x2, double y2)
        {
            var coords = new List<Coordinate> { new Coordinate(x1, y1), new Coordinate(x2, y2) };
            return new Powerline(coords, 1, 2000, 10, power, false, false, 2, 1);
        }

        // Wind of 15 blowing along X everywhere.
        static PrognosticCell East15(Coordinate c) => new PrognosticCell(c, 15, 0);

        [Fact]
        public void WindAcrossALineBreaksIt_WindAlongItDoesNot()
        {
            var across = Line(110, 115, 185, 115, 175);
            var along = Line(110, 105, 185, 125, 185);
            var module = WindModule(East15, 10, 10, 10, across, along);

            var broken = module.brokenPowerLinesAfterCheck();

            Assert.Equal(new[] { across }, broken);
            Assert.True(across.isbroken);
            Assert.False(along.isbroken);
        }

        [Fact]
        public void WindOfTwentyOrMoreBreaksALine()
        {
            var line = Line(110, 115, 185, 115, 175);
            var module = WindModule(c => new PrognosticCell(c, 25, 0), 10, 10, 10, line);

            Assert.Equal(new[] { line }, module.brokenPowerLinesAfterCheck());
        }

        // The norm that power picks is 16, strong enough to hold the line against a forecast of
        // 15; the other two are 10, which would let it break.
        [Theory]
        [InlineData(5, 5)]
        [InlineData(6, 10)]
        [InlineData(329, 10)]
        [InlineData(330, 15)]
        public void ClimaticNormIsPickedByPower(int power, int norm)
        {
            var line = Line(power, 115, 185, 115, 175);
            var module = WindModule(East15, norm == 5 ? 16 : 10, norm == 10 ? 16 : 10, norm == 15 ? 16 : 10, line);

            Assert.Empty(module.brokenPowerLinesAfterCheck());
        }

        // velocityX = 10 - (X - 113) / 2 is linear, so along X = 113 it must read 10, which a norm
        // of 16 holds; read from the cells at X = 100 it comes out 16.5 and the line breaks.
        [Fact]
        public void ForecastIsInterpolatedFromTheCellsAroundThePoint()
        {
            var line = Line(110, 113, 205, 113, 195);
            var module = WindModule(c => new PrognosticCell(c, 10 - (c.X - 113) / 2, 0), 16, 16, 16, line);

            Assert.Empty(module.brokenPowerLinesAfterCheck());
            Assert.False(line.isbroken);
        }
    }
}
