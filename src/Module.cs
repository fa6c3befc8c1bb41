/*
 * Models a power network of stations and polyline lines, decides which lines wind breaks, then
 * works out which stations stay powered. brokenPowerLinesAfterCheck walks every line segment.
 * linearLineIsBroken samples points along each segment, and interpol bilinearly interpolates the
 * forecast wind components and a climate wind value from two cell grids, locating cells through
 * six affine coefficients. checkPower resets power state, builds each station's line list, spreads
 * power recursively from sources through unbroken lines, then fills the disabled lists. Run
 * brokenPowerLinesAfterCheck before checkPower, because checkPower only reads the isbroken flags
 * the first one sets.
 */
using System;
using System.Collections.Generic;
namespace PRMLibrary
{
    /// <summary>
    /// Row and column position in a cell grid. The parameterless form gives (0, 0), which
    /// projectionToCell also returns for points that fall outside the grid.
    /// </summary>
    public class Index
    {
        public int Row;
        public int Col;

        public Index(int Row, int Col)
        {
            this.Row = Row;
            this.Col = Col;
        }
        public Index(): this(0, 0)
        {
        }
    }
    /// <summary>
    /// A point in the projected plane; projectionToCell pairs X with grid columns and Y with grid
    /// rows.
    /// </summary>
    public class Coordinate
    {
        public double X;
        public double Y;
        public Coordinate(double X, double Y)
        {
            this.X = X;
            this.Y = Y;
        }
        public Coordinate() : this(0.0, 0.0)
        {
        }
    }
    /// <summary>
    /// One forecast grid cell. interpol reads velocityX and velocityY as the two wind components,
    /// and cellToProjection returns coords as the cell's reference position.
    /// </summary>
    public class PrognosticCell
    {
        public double velocityX;
        public double velocityY;
        public Coordinate coords;
        public PrognosticCell(Coordinate coord, double vX, double vY)
        {
            this.coords = coord;
            this.velocityX = vX;
            this.velocityY = vY;
        }
    }
    /// <summary>
    /// One climate grid cell. linearLineIsBroken uses wind5, wind10 or wind15 depending on the
    /// line's power value.
    /// </summary>
    public class ClimateCell
    {
        public double wind5;
        public double wind10;
        public double wind15;
        public Coordinate coords;
        public ClimateCell(Coordinate coord, double w5, double w10, double w15)
        {
            this.coords = coord;
            this.wind5 = w5;
            this.wind10 = w10;
            this.wind15 = w15;
        }
    }
    /// <summary>
    /// Cell extent used by interpol to turn a distance from a cell position into a fraction of a
    /// cell.
    /// </summary>
    public struct CellSize
    {
        public double width;
        public double height;
        public CellSize(double wdh, double hgh)
        {
            this.width = wdh;
            this.height = hgh;
        }
    }
    /// <summary>
    /// A line given as a polyline of coords, checked segment by segment. pointFromID and pointToID
    /// are matched against PowerStation.identifier, isbroken is set by brokenPowerLinesAfterCheck,
    /// and ison marks lines reached during power spreading.
    /// </summary>
    public class Powerline
    {
        public int year;
        public double height;
        public int power;
        public int pointFromID;
        public int pointToID;
        public bool isbroken;
        public bool ison;
        int _identifier;
        public int identifier
        {
            set { _identifier = value; }
            get { return _identifier; }
        }

        List<Coordinate> _coords;
        public List<Coordinate> coords
        {
            set { _coords = value; }
            get { return _coords; }
        }

        /// <summary>
        /// The constructor takes toID before fromID, so callers must pass the endpoints in that
        /// order.
        /// </summary>
        public Powerline(List<Coordinate> coord, int id, int yer, double h, int pw, bool isbrkn, bool ison, int toID, int fromID)
        {
            coords = coord;
            identifier = id;
            year = yer;
            height = h;
            power = pw;
            isbroken = isbrkn;
            this.ison = ison;
            pointFromID = fromID;
            pointToID = toID;
        }
        public Powerline()
        {
        }
    }

    /// <summary>
    /// A network node. Sources start powered in each check, and linelist is rebuilt by
    /// PreparingPowerItems on every checkPower call.
    /// </summary>
    public class PowerStation
    {
        public int identifier;
        public Coordinate coords;
        public string name;
        public int power;
        public string type;
        public bool issource;
        public bool ison;
        public List<Powerline> linelist;

        public PowerStation(Coordinate crds, int id, string stname, int stpower, string sttype, bool issource, bool ison)
        {
            coords = crds;
            identifier = id;
            name = stname;
            power = stpower;
            type = sttype;
            this.issource = issource;
            this.ison = ison;
        }
        public PowerStation()
        {

        }
    }
    /// <summary>
    /// Before any check, callers must fill powerLines, powerStations, both grids, both cell sizes
    /// and both coefficient arrays.
    /// </summary>
    public class Module
    {
        /// <summary>
        /// These lists are only appended to, so repeated checkPower calls add the same items again
        /// unless the caller clears them.
        /// </summary>
        public List<PowerStation> disabledStations = new List<PowerStation>();
        public List<Powerline> disabledLines = new List<Powerline>();

        public List<List<PrognosticCell>> prognosticCells;
        public CellSize prognosticCellSize;
        /// <summary>
        /// Six values read by projectionToCell as X = c[0] + c[1]*col + c[2]*row and Y = c[3] +
        /// c[4]*col + c[5]*row.
        /// </summary>
        public double[] prognosticAffineCoefficients;

        public List<List<ClimateCell>> climateCells;
        public CellSize climateCellSize;
        public double[] climateAffineCoefficients;

        public List<Powerline> powerLines;
        public List<PowerStation> powerStations;

        /// <summary>
        /// Sampling spacing along a segment. A segment of length L is split into Convert.ToInt32(L
        /// / 500) pieces when that is above 1.
        /// </summary>
        public double dist_threshold = 500.0;

        // this method plays main role in this library
        public void checkPower()
        {
            // Must run first: it sets the starting ison of every station, clears ison on lines,
            // and builds the linelist that CheckPowerPointsForStation iterates. Without it
            // linelist stays null.
            PreparingPowerItems();
            // Every source is switched on during preparation, so the on-check at the start of the
            // recursion passes for each of them.
            foreach(var station in powerStations)
            {
                if (station.issource)
                {
                    CheckPowerPointsForStation(station);
                }
            }
            // isbroken is never changed by checkPower itself, so this list reflects the last
            // brokenPowerLinesAfterCheck run.
            foreach (var line in powerLines)
            {
                if (line.isbroken)
                {
                    disabledLines.Add(line);
                }
            }
            foreach (var station in powerStations)
            {
                // Unpowered stations whose type is "POLE", ignoring case and surrounding spaces,
                // are never reported. A null type would throw here.
                if ((!station.ison) && (station.type.ToUpperInvariant().Trim() != "POLE"))
                {
                    disabledStations.Add(station);
                }
            }
        }

        /// <summary>
        /// Depth-first spreading of power. Each unbroken line is switched on the first time it is
        /// reached, and its far-end station is switched on and explored in turn. Lines already on
        /// are skipped, so each line is followed at most once per check and the recursion depth is
        /// bounded by the line count.
        /// </summary>
        void CheckPowerPointsForStation(PowerStation sourcepoint)
        {
            // The callers here always set ison before recursing, and sources are set on in
            // PreparingPowerItems.
            if (!sourcepoint.ison)
            {
                throw new Exception("CheckPowerPointsForStation is called from disabled sourcepoint");
            }
            // checking all powerlines
            foreach (var line in sourcepoint.linelist)
            {
                // Broken lines never carry power. A line that is already on was reached earlier,
                // so skipping it stops cycles.
                if ((!line.isbroken) && (!line.ison))
                {
                    line.ison = true;
                    // checking next powerpoints
                    foreach(var nextStation in powerStations)
                    {
                        // The far end is found by scanning all stations for either endpoint id
                        // other than the current station. If several stations share an id, each of
                        // them is energized.
                        if (nextStation.identifier != sourcepoint.identifier)
                        {
                            if ((nextStation.identifier == line.pointFromID) || (nextStation.identifier == line.pointToID))
                            {
                                // From a station that is not a pole, the neighbor is powered
                                // unconditionally.
                                if (sourcepoint.type.Trim().ToUpperInvariant() != "POLE")
                                {
                                    nextStation.ison = true;
                                    CheckPowerPointsForStation(nextStation);
                                }
                                else
                                {
                                    // From a pole, the neighbor is powered only if none of its own
                                    // lines is broken. Otherwise it stays off on this path, though
                                    // another path may still reach it.
                                    bool isOtherBreak = false;
                                    foreach(var theline in nextStation.linelist)
                                    {
                                        if (theline.isbroken)
                                        {
                                            isOtherBreak = true;
                                        }
                                    }
                                    if (!isOtherBreak)
                                    {
                                        nextStation.ison = true;
                                        CheckPowerPointsForStation(nextStation);
                                    }
                                }
                                
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Runs in time proportional to stations times lines. Sources start on and all others off.
        /// Each station gets the lines that name it at either end. Line ison is cleared for every
        /// line on every pass, which leaves all lines off before spreading begins. isbroken is not
        /// reset.
        /// </summary>
        void PreparingPowerItems()
        {
            // prepare powerlines, initial state
            foreach(var station in powerStations)
            {
                if (station.issource)
                {
                    station.ison = true;
                }
                else
                {
                    station.ison = false;
                }
                List<Powerline> lineList = new List<Powerline>();
                foreach (var line in powerLines)
                {
                    line.ison = false;
                    if ((line.pointFromID == station.identifier) || (line.pointToID == station.identifier))
                    {
                        lineList.Add(line);
                    }
                }
                station.linelist = lineList;
            }
        }
        /// <summary>
        /// isbroken is only ever set to true here and never cleared. A line broken by an earlier
        /// run therefore stays broken and is returned again.
        /// </summary>
        public List<Powerline> brokenPowerLinesAfterCheck()
        {
            List<Powerline> brokenlist = new List<Powerline>();
            foreach (var line in powerLines)
            {
                var coords = line.coords;
                var segmentResults = new List<bool>();
                // Segment i runs from coords[i-1] to coords[i]. A line with fewer than two
                // coordinates yields no segments and is not marked here.
                for (int i = 1; i < coords.Count; i++)
                {
                    bool isBroken = linearLineIsBroken(coords[i - 1], coords[i], line.height, line.power);

                    segmentResults.Add(isBroken);
                }
                // if there is one wrong point - line is broken
                foreach (var item in segmentResults)
                {
                    if (item)
                    {
                        line.isbroken = true;
                    }
                }
                if (line.isbroken)
                {
                    brokenlist.Add(line);
                }
            }
            return brokenlist;
            // now we can see the result of check in list 'powerLines' through parameter 'isbroken'
        }


        bool linearLineIsBroken(Coordinate coord1, Coordinate coord2, double heightLine, int power)
        {
            // calculation distance of the line
            double distance = Math.Sqrt((coord2.X - coord1.X) * (coord2.X - coord1.X)
                            + (coord2.Y - coord1.Y) * (coord2.Y - coord1.Y));
            // The piece count comes from Convert.ToInt32, which rounds halves to even. For
            // example, a length of 1600 gives 3.2, so 3 pieces, and 1250 gives 2.5, so 2 pieces.
            // Any length under 750 gives one midpoint.
            double numOfpoints = distance / dist_threshold;

            // array of division points
            List<Coordinate> points = new List<Coordinate>();
            Coordinate point = new Coordinate();

            // processing
            int count = Convert.ToInt32(numOfpoints);
            if (count > 1)
            {
                // preparing of array of division points
                double deltaX = (coord2.X - coord1.X) / count;
                double deltaY = (coord2.Y - coord1.Y) / count;

                // opC1 and opC2 are the ends of the current piece, shifted forward by one delta
                // each later iteration. With length 1600 along X from 0, the midpoints are about
                // 266.7, 800 and 1333.3.
                Coordinate opC1 = new Coordinate(coord1.X, coord1.Y);
                Coordinate opC2 = new Coordinate(coord1.X + deltaX, coord1.Y + deltaY);
                // dividing bounds by count = s1, s2, s3, ..., sn
                for (int i = 0; i < count; i++)
                {
                    point = new Coordinate();
                    if (i == 0)
                    {
                        // calculating the  interpolated point for boundary - s1
                        point.X = (opC1.X + opC2.X) / 2;
                        point.Y = (opC1.Y + opC2.Y) / 2;

                        points.Add(point);
                    }
                    else
                    {
                        opC1.X = opC2.X;
                        opC1.Y = opC2.Y;
                        opC2.X = opC1.X + deltaX;
                        opC2.Y = opC1.Y + deltaY;
                        // calculating the  interpolated point for boundary - s2, s3, s4, ..., sn
                        point.X = (opC1.X + opC2.X) / 2;
                        point.Y = (opC1.Y + opC2.Y) / 2;

                        points.Add(point);
                    }
                }
            }
            else
            {
                // interpolated point
                point.X = (coord1.X + coord2.X) / 2;
                point.Y = (coord1.Y + coord2.Y) / 2;

                points.Add(point);
            }

            // reterieve type of the line's climate

            FunctionType climate;
            // Power of 5 or less uses wind5, 6 through 329 uses wind10, and 330 or more uses
            // wind15. For example, power 110 reads wind10.
            if((power > 5)&&(power <330))
            {
                climate = FunctionType.FunctionClimate10;
            }
            else if(power <= 5)
            {
                climate = FunctionType.FunctionClimate5;
            }
            else
            {
                climate = FunctionType.FunctionClimate15;
            }

            List<bool> resbool = new List<bool>();
            // working in loop with every interpolation points
            foreach (var item in points)
            {
                // Each sample point gets the interpolated forecast components and the climate
                // value, all taken from the point and not from the segment ends.
                bool isBroken = false;
                
                //retrieve value function for X
                double vFx = interpol(item, FunctionType.FunctionVelocityX);
                //retrieve value function for Y
                double vFy = interpol(item, FunctionType.FunctionVelocityY);

                // retrieve wind in this point
                double climatead = interpol(item, climate);
                // module wind's vector
                double windV = Math.Sqrt(vFx * vFx + vFy * vFy);

                // angle of orientation of the line
                double lineOrient = Math.Atan2((coord2.Y - coord1.Y), (coord2.X - coord1.X));
                double windOrient = Math.Atan2(vFy, vFx);
                // wind's angle to direction of line's orientation
                // Sin(0) => 0, Sin(90) => 1 - maximal resistanse
                double windAngle = windOrient - lineOrient;

                // Sw is later squared, so wind from either side gives the same result. Wind along
                // the line gives 0 and wind across it gives 1.
                double Sw = (Math.Sin(windAngle));
                double Sv = 1.0;

                // "climate things"
                if (windV >= 20)
                {
                    isBroken = true;
                }
                else
                {
                    double p1 = -0.00078501;
                    double p2 = 0.13431;
                    double p3 = -2.11112;
                    double p4 = 19.548;

                    // The same cubic is applied to the forecast speed and to the climate value.
                    // For example, windV = 10 gives -0.785 + 13.431 - 21.111 + 19.548 ≈ 11.08.
                    double F1 = p1 * windV * windV * windV + p2 * windV * windV + p3 * windV + p4;
                    double F2 = p1 * climatead * climatead * climatead + p2 * climatead * climatead + p3 * climatead + p4;

                    // wind pressure on the wire (if climate not included)
                    double pV = F1 * Sv * Sw * Sw;
                    // wind pressure on the wire (with climate, but without temperature)
                    double pW = F2 * Sv * 1.0;

                    // The sample breaks when the direction-weighted forecast pressure reaches the
                    // climate pressure. With crosswind at speed 10, any climate value whose cubic
                    // is at most about 11.08 breaks it.
                    if (pV >= pW)
                    {
                        isBroken = true;
                    }
                }
                resbool.Add(isBroken);
            }
            // проверка результата для линии
            bool res = false;
            // A single breaking sample marks the whole segment broken.
            foreach (var item in resbool)
            {
                if (item)
                {
                    res = true;
                }
            }
            
            return res;
        }
        /// <summary>
        /// The velocity functions share the forecast coefficients and the three climate functions
        /// share the climate ones. Every enum value is covered, so the null return is not reached
        /// for them.
        /// </summary>
        double[] affineCoefficients(FunctionType functionType)
        {
            switch (functionType)
            {
                case FunctionType.FunctionVelocityX:
                case FunctionType.FunctionVelocityY:
                    {
                        return prognosticAffineCoefficients;
                    }
                case FunctionType.FunctionClimate5:
                case FunctionType.FunctionClimate10:
                case FunctionType.FunctionClimate15:
                    {
                        return climateAffineCoefficients;
                    }
            }
            return null;
        }
        // convert point of line to index
        Index projectionToCell(Coordinate coordinate, FunctionType functionType)
        {
            // Inverts the affine mapping to fractional column and row. The first branch has no
            // cross terms. The second eliminates Row using c[2]. The third handles c[2] == 0 with
            // c[4] != 0.
            double[] coef = affineCoefficients(functionType);

            double Row;
            double Col;

            if ((coef[2] == 0) && (coef[4] == 0))
            {
                // Example with coefficients {1000, 100, 0, 5000, 0, -100} and point (1250, 4730):
                // Col = 2.5 and Row = 2.7, which round to Col 2 (half to even) and Row 3.
                Col = (coordinate.X - coef[0]) / coef[1];
                Row = (coordinate.Y - coef[3]) / coef[5];
            }
            else if (coef[2] != 0)
            {
                double D = (coef[5] * coef[1] / coef[2] - coef[4]);
                Col = (coef[3] + coef[5] * coordinate.X / coef[2] - coef[5] * coef[0] /
                    coef[2] - coordinate.Y) / D;
                Row = (coordinate.X - coef[0] - coef[1] * Col) / coef[2];
            }
            else
            {
                double D = (coef[4] * coef[2] / coef[1] - coef[5]);
                Row = (coef[3] + coef[4] * coordinate.X / coef[1] - coef[4] * coef[0] /
                    coef[1] - coordinate.Y) / D;
                Col = (coordinate.X - coef[2] * Row - coef[0]) / coef[1];
            }

            int roundedRow = (int)Math.Round(Row);
            int roundedCol = (int)Math.Round(Col);

            // Points outside the grid map to cell (0, 0), so they read corner values instead of
            // failing.
            if ((roundedRow < 0) || (roundedCol < 0) ||
                (roundedRow >= countInList(functionType, true)) ||
                (roundedCol >= countInList(functionType, false)))
            {
                return new Index();
            }
            return new Index(roundedRow, roundedCol);
        }
        Coordinate cellToProjection(Index index, FunctionType functionType)
        {
            switch (functionType)
            {
                case FunctionType.FunctionVelocityX:
                case FunctionType.FunctionVelocityY:
                    {
                        // Returns the cell's own Coordinate object. interpol only reads it.
                        return prognosticCells[index.Row][index.Col].coords;
                    }
                case FunctionType.FunctionClimate5:
                case FunctionType.FunctionClimate10:
                case FunctionType.FunctionClimate15:
                    {
                        return climateCells[index.Row][index.Col].coords;
                    }
            }
            return null;
        }

        int countInList(FunctionType functionType, bool forRows)
        {
            switch (functionType)
            {
                case FunctionType.FunctionVelocityX:
                case FunctionType.FunctionVelocityY:
                    {
                        // The column count comes from the first row, so the grid is treated as
                        // rectangular. An empty grid throws on index 0.
                        return forRows ? prognosticCells.Count : prognosticCells[0].Count;
                    }
                case FunctionType.FunctionClimate5:
                case FunctionType.FunctionClimate10:
                case FunctionType.FunctionClimate15:
                    {
                        return forRows ? climateCells.Count : climateCells[0].Count;
                    }
            }
            return 0;
        }
        /// <summary>
        /// Picks the grid and field named by the function type. Index bounds are not checked, so
        /// callers must pass in-range cells.
        /// </summary>
        double valueForFunction(FunctionType functionType, Index index)
        {
            switch (functionType)
            {
                case FunctionType.FunctionVelocityX:
                    {
                        return prognosticCells[index.Row][index.Col].velocityX;
                    }
                case FunctionType.FunctionVelocityY:
                    {
                        return prognosticCells[index.Row][index.Col].velocityY;
                    }
                case FunctionType.FunctionClimate5:
                    {
                        return climateCells[index.Row][index.Col].wind5;
                    }
                case FunctionType.FunctionClimate10:
                    {
                        return climateCells[index.Row][index.Col].wind10;
                    }
                case FunctionType.FunctionClimate15:
                    {
                        return climateCells[index.Row][index.Col].wind15;
                    }
            }
            return 0.0;
        }
        CellSize cellSizeForFunction(FunctionType functionType)
        {
            switch (functionType)
            {
                case FunctionType.FunctionVelocityX:
                case FunctionType.FunctionVelocityY:
                    {
                        return prognosticCellSize;
                    }
                case FunctionType.FunctionClimate5:
                case FunctionType.FunctionClimate10:
                case FunctionType.FunctionClimate15:
                    {
                        return climateCellSize;
                    }
            }
            // Reached only for values outside the enum.
            throw new Exception("There is no cell size");
        }
        // Interpolation
        double interpol(Coordinate coords, FunctionType functionType)
        {
            // cell's index with coordinates of a point
            Index indexValuePoint = projectionToCell(coords, functionType);

            // coordinates of cell with given index indexValuePoint
            Coordinate highCrd = cellToProjection(indexValuePoint, functionType);

            // Distance from point for cell coordinate
            double oX = coords.X - highCrd.X;
            double oY = coords.Y - highCrd.Y;

            // 4 cell's indexes for processing
            int Row1;
            int Col1;
            // A point below the cell's Y uses the next row, matching rows that grow as Y falls. At
            // the last row it steps back one instead.
            if (oY < 0.0)
            {
                Row1 = indexValuePoint.Row >= (countInList(functionType, true) - 1) ?
                indexValuePoint.Row - 1 : indexValuePoint.Row + 1;
            }
            else
            {
                Row1 = indexValuePoint.Row > 0 ? indexValuePoint.Row - 1 : indexValuePoint.Row + 1;
            }
            // A point right of the cell's X uses the next column. At the last column it steps back
            // one.
            if (oX >= 0.0)
            {
                Col1 = indexValuePoint.Col >= (countInList(functionType, false) - 1) ?
                    indexValuePoint.Col - 1 : indexValuePoint.Col + 1;
            }
            else
            {
                Col1 = indexValuePoint.Col > 0 ? indexValuePoint.Col - 1 : indexValuePoint.Col + 1;
            }

            // for 4 points in bilinear interpolation
            Index oI00 = new Index(Math.Min(Row1, indexValuePoint.Row),
                Math.Min(Col1, indexValuePoint.Col));
            Index oI01 = new Index(Math.Max(Row1, indexValuePoint.Row),
                Math.Min(Col1, indexValuePoint.Col));
            Index oI10 = new Index(Math.Min(Row1, indexValuePoint.Row),
                Math.Max(Col1, indexValuePoint.Col));
            Index oI11 = new Index(Math.Max(Row1, indexValuePoint.Row),
                Math.Max(Col1, indexValuePoint.Col));


            // value of the function in 4 cells
            double f00 = valueForFunction(functionType, oI00);
            double f01 = valueForFunction(functionType, oI01);
            double f10 = valueForFunction(functionType, oI10);
            double f11 = valueForFunction(functionType, oI11);

            // The fractions below are measured from oI00's position, so they normally fall between
            // 0 and 1.
            Coordinate cellCoordAtIndex = cellToProjection(oI00, functionType);

            // we have to prepare the cell's sizes
            CellSize cellSize = cellSizeForFunction(functionType);
            double dPxx = cellSize.width;
            double dPyy = cellSize.height;

            // interpolating coefficient - oT
            // oU- вертикальный
            double oT = (coords.X - cellCoordAtIndex.X) / dPxx;
            double oU = (coords.Y - cellCoordAtIndex.Y) / dPyy;

            // Y - vertical, X - horizontal, bottom edge = 0 - edge of cell
            // Y is negated so the fraction grows in the direction of increasing row index.
            oU = oU * (-1.0);

            // INTERPOLLLATIOOONNN
            double f0 = (1.0 - oT) * f01 + oT * f11;
            double f1 = (1.0 - oT) * f00 + oT * f10;
            double res = (1.0 - oU) * f1 + oU * f0;

            return res;
        }
    }
    /// <summary>
    /// Chooses both the grid (forecast or climate) and the field read from its cells.
    /// </summary>
    internal enum FunctionType
    {
        FunctionVelocityX,
        FunctionVelocityY,
        FunctionClimate5,
        FunctionClimate10,
        FunctionClimate15
    }
}
