/*
 * Sets up a small example for Module and runs it: forecast and climate grids over a 3 x 3 area,
 * five stations, and four two-point lines between them. It then runs the wind check and prints the
 * result, then runs the supply check and prints that. The wind check marks each line it returns as
 * broken, so checkPower runs after it and sees those marks when it decides which stations lose
 * supply.
 */
using System;
using System.Collections.Generic;
using PRMLibrary;

// A 3 x 3 grid, cell centres 1000 apart: X = 1000 * col, Y = 2000 - 1000 * row.
double[] affine = { 0, 1000, 0, 2000, 0, -1000 };
// Rows run top to bottom, so forecast[row][col] lies on the centre that the affine coefficients
// above give for that row and column.
var forecast = new List<List<PrognosticCell>>();
var climate = new List<List<ClimateCell>>();
for (int row = 0; row < 3; row++)
{
    forecast.Add(new List<PrognosticCell>());
    climate.Add(new List<ClimateCell>());
    for (int col = 0; col < 3; col++)
    {
        var centre = new Coordinate(1000 * col, 2000 - 1000 * row);
        // Forecast: a wind of 15 blowing along X. Climatic norms: 12, 10 and 16.
        forecast[row].Add(new PrognosticCell(centre, 15, 0));
        climate[row].Add(new ClimateCell(centre, 12, 10, 16));
    }
}

// Each station sits on a cell centre, and the plant is the only one created with the source flag
// set.
var stations = new List<PowerStation>
{
    new PowerStation(new Coordinate(0, 1000), 1, "Plant", 500, "PLANT", true, false),
    new PowerStation(new Coordinate(2000, 1000), 2, "Substation", 110, "SUBSTATION", false, false),
    new PowerStation(new Coordinate(2000, 0), 3, "Pole", 0, "POLE", false, false),
    new PowerStation(new Coordinate(1000, 0), 4, "Village", 10, "CONSUMER", false, false),
    new PowerStation(new Coordinate(2000, 2000), 5, "Factory", 400, "CONSUMER", false, false),
};
// Powerline takes the destination id before the origin id, so to.identifier is passed ahead of
// from.identifier.
Powerline Line(int id, int power, PowerStation from, PowerStation to) =>
    new Powerline(new List<Coordinate> { from.coords, to.coords }, id, 2000, 20, power, false, false,
        to.identifier, from.identifier);
var lines = new List<Powerline>
{
    Line(1, 500, stations[0], stations[1]), // along the wind
    Line(2, 110, stations[1], stations[2]), // across the wind, norm wind10 = 10: breaks
    Line(3, 110, stations[2], stations[3]), // along the wind
    Line(4, 400, stations[1], stations[4]), // across the wind, norm wind15 = 16: holds
};

var module = new Module
{
    prognosticCells = forecast,
    prognosticCellSize = new CellSize(1000, 1000),
    prognosticAffineCoefficients = affine,
    climateCells = climate,
    climateCellSize = new CellSize(1000, 1000),
    climateAffineCoefficients = affine,
    powerLines = lines,
    powerStations = stations,
};

Console.WriteLine("Broken lines:");
foreach (var line in module.brokenPowerLinesAfterCheck())
{
    Console.WriteLine($"  line {line.identifier}: station {line.pointFromID} - station {line.pointToID}");
}

module.checkPower();
Console.WriteLine("Disabled stations:");
foreach (var station in module.disabledStations)
{
    Console.WriteLine($"  {station.identifier} {station.name}");
}
