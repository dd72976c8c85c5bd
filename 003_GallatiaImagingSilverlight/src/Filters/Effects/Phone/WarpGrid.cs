/*
 * Describes an image distortion as a grid of control points and warps pixels from a source grid to
 * a destination grid. Point coordinates are stored row-major in xGrid and yGrid, so the point at
 * (row, col) sits at index row*cols+col. The row and column editing methods rebuild both arrays
 * and update rows or cols together. Warp runs two separable passes, each built on
 * InterpolateSpline, the shared Catmull-Rom evaluator. First, splines down the grid columns and
 * then along each pixel row resample horizontally into a scratch buffer. Then splines along the
 * grid rows and down each pixel column resample vertically into the output.
 */
using System;
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    public class WarpGrid
    {
        // Catmull-Rom spline matrix coefficients
        private const float m00 =  -0.5f; private const float m01 =  1.5f;    private const float m02 =  -1.5f; private const float m03 =  0.5f;
        private const float m10 =  1.0f;  private const float m11 =  -2.5f;   private const float m12 =  2.0f;  private const float m13 =  -0.5f;
        /// <summary>
        /// Matrix entries not declared here are zero, so InterpolateSpline leaves those terms out
        /// of its sums.
        /// </summary>
        private const float m20 =  -0.5f;                                     private const float m22 =  0.5f;
        private const float m31 =  1.0f;

        /// <summary>
        /// Array lengths must always equal rows*cols, with cols entries per grid row.
        /// </summary>
        public float[] xGrid;
        public float[] yGrid;
        /// <summary>
        /// Lerp and Warp compare these counts between grids, so they must match the array layout.
        /// </summary>
        public int rows;
        public int cols;

        /**
         * Construct a warp grid with evenly distributed grid points, working out the rows and cols from the image size.
         * @param rows the initial number of rows
         * @param cols the initial number of columns
         * @param width the image width
         * @param height the image height
         */
        public WarpGrid(int rows, int cols, int w, int h)
        {
            this.rows = rows;
            this.cols = cols;
            xGrid = new float[rows*cols];
            yGrid = new float[rows*cols];
            int i = 0;
            for (int row = 0; row < rows; row++) {
                for (int col = 0; col < cols; col++) {
                    // Points are spaced evenly from 0 to w-1 and from 0 to h-1; for example, cols
                    // 3 and w 101 give x values 0, 50 and 100. At least two rows and two columns
                    // keep the divisors nonzero. A width and height of 1 put every point at 0,
                    // which Warp relies on to get blank scratch grids.
                    xGrid[i] = (float)col*(float)(w-1)/(cols-1);
                    yGrid[i] = (float)row*(float)(h-1)/(rows-1);
                    i++;
                }
            }
        }

        /**
         * Add a row in between existing ones.
         * @param before the index of the extra row
         */
        public void AddRow(int before)
        {
            int n = (rows+1)*cols;
            float[] newxGrid = new float[n];
            float[] newyGrid = new float[n];

            rows++;
            int i = 0;
            int newi = 0;
            for (int row = 0; row < rows; row++) {
                for (int col = 0; col < cols; col++) {
                    int j = newi+col;
                    int k = i+col;
                    // At the inserted row, k still points at old row before-1 because i was held
                    // back. Meanwhile j, read from the old array, points at old row before, so the
                    // new row is their midpoint. This needs before to be at least 1 and below the
                    // old row count.
                    if (row == before) {
                        newxGrid[j] = (xGrid[k]+xGrid[j])/2;
                        newyGrid[j] = (yGrid[k]+yGrid[j])/2;
                    } else {
                        newxGrid[j] = xGrid[k];
                        newyGrid[j] = yGrid[k];
                    }
                }
                // Holding i back for one row makes every old row from before onward land one row
                // lower.
                if (row != before-1)
                    i += cols;
                newi += cols;
            }
            xGrid = newxGrid;
            yGrid = newyGrid;
        }

        /**
         * Add a column in between existing ones.
         * @param before the index of the extra column
         */
        public void AddCol(int before)
        {
            int n = rows*(cols+1);
            float[] newxGrid = new float[n];
            float[] newyGrid = new float[n];

            cols++;
            int i = 0;
            int newi = 0;
            for (int row = 0; row < rows; row++) {
                for (int col = 0; col < cols; col++) {
                    // At the inserted column, i points at old column before in the current row and
                    // i-1 at old column before-1, so the new point is their midpoint. i is not
                    // advanced, so the old column is copied next. before must be from 1 to the old
                    // column count minus one so both neighbours are in the same row.
                    if (col == before) {
                        newxGrid[newi] = (xGrid[i]+xGrid[i-1])/2;
                        newyGrid[newi] = (yGrid[i]+yGrid[i-1])/2;
                    } else {
                        newxGrid[newi] = xGrid[i];
                        newyGrid[newi] = yGrid[i];
                        i++;
                    }
                    newi++;
                }
            }
            xGrid = newxGrid;
            yGrid = newyGrid;
        }

        /**
         * Remove a row from the grid.
         * @param r the index of the row to remove
         */
        public void RemoveRow(int r)
        {
            int n = (rows-1)*cols;
            float[] newxGrid = new float[n];
            float[] newyGrid = new float[n];

            rows--;
            int i = 0;
            int newi = 0;
            for (int row = 0; row < rows; row++) {
                // At row r, i skips one extra old row, so old row r is never copied and the later
                // rows move up by one.
                if (row == r)
                    i += cols;
                for (int col = 0; col < cols; col++) {
                    int j = newi+col;
                    int k = i+col;
                    newxGrid[j] = xGrid[k];
                    newyGrid[j] = yGrid[k];
                }
                i += cols;
                newi += cols;
            }
            xGrid = newxGrid;
            yGrid = newyGrid;
        }

        /**
         * Remove a column from the grid.
         * @param r the index of the column to remove
         */
        public void RemoveCol(int r)
        {
            int n = rows*(cols-1);
            float[] newxGrid = new float[n];
            float[] newyGrid = new float[n];

            cols--;
            for (int row = 0; row < rows; row++) {
                // Each row restarts from its own start in the old layout (cols+1 wide) and in the
                // new layout (cols wide).
                int i = row*(cols+1);
                int newi = row*cols;
                for (int col = 0; col < cols; col++) {
                    // At column r, the source index skips old column r within the row.
                    if (col == r)
                        i++;
                    newxGrid[newi] = xGrid[i];
                    newyGrid[newi] = yGrid[i];
                    i++;
                    newi++;
                }
            }
            xGrid = newxGrid;
            yGrid = newyGrid;
        }

        /**
         * Interpolate between source and destination grids, putting the
         * result into an intermediate grid.
         * @param t the interpolation parameter: 0->source, 1->destination
         * @param destination the destination grid
         * @param intermediate the grid containing the interpolated result
         */
        public void Lerp(float t, WarpGrid destination, WarpGrid intermediate)
        {
            if (rows != destination.rows || cols != destination.cols)
                throw new ArgumentException("source and destination are different sizes");
            if (rows != intermediate.rows || cols != intermediate.cols)
                throw new ArgumentException("source and intermediate are different sizes");
            // Points are paired purely by index, which is why all three grids must share
            // dimensions; intermediate can be reused for different t values.
            int i = 0;
            for (int row = 0; row < rows; row++) {
                for (int col = 0; col < cols; col++) {
                    intermediate.xGrid[i] = ImageMath.Lerp(t, xGrid[i], destination.xGrid[i]);
                    intermediate.yGrid[i] = ImageMath.Lerp(t, yGrid[i], destination.yGrid[i]);
                    i++;
                }
            }
        }

        /**
         * Warp the inPixels into the outPixels. This is done by two passes - one
         * horizontal and one vertical. The exact details of what is computed are
         * sketchy at the moment.
         * @param inPixels the input pixels
         * @param cols output width
         * @param rows output height
         * @param sourceGrid grid defining source AOIs
         * @param destGrid grid defining destination AOIs
         * @param outPixels output output pixels
         */
        public static void Warp(int[] inPixels, int cols, int rows, WarpGrid sourceGrid, WarpGrid destGrid, int[] outPixels)
        {
            // inPixels and outPixels must hold cols*rows pixels. Both grids need at least two
            // points in each direction, because InterpolateSpline reads a second knot, and knot
            // positions should increase along each row and column.
            if (sourceGrid.rows != destGrid.rows || sourceGrid.cols != destGrid.cols)
                throw new ArgumentException("source and destination grids are different sizes");

            /* Each warp is split as 2 one dimensional i.e. vertical and horizontal
             * spline calculations. Each of these results in a set of displacements.
             * Horizontal displacement warps the x values, while vertical displacement
             * map acts in the vertical to arrange the pixels according to the x-warp.
             */
            int maxCWR = cols > rows ? cols : rows;
            // These scratch arrays are reused by both passes, so they take the larger image
            // dimension. columnArray and rowArray get one extra slot for the end position written
            // before each Resample.
            float[] knotPoints = new float[maxCWR];
            float[] knotXValues = new float[maxCWR];
            float[] columnArray = new float[maxCWR + 1];
            float[] rowArray = new float[maxCWR + 1];

            // srcRowLength is the number of points per grid row, and srcColumnLength is the number
            // per grid column.
            int srcRowLength = sourceGrid.cols;
            int srcColumnLength = sourceGrid.rows;

            ////Calculates Arrays for storing x coordinates and y coordinates seperately
            ////with proper matching. Each column or row will be processed at a time and
            ////then again seperate the coordinates for the vertical prepcessing. Then
            ////combine the two new columns to make final coordinate positions.

            ////Temporary Arrays from wich the splines are drawn

            WarpGrid intermediateGrid = new WarpGrid( rows, srcRowLength, 1, 1 );

            //// Now we process the columns - using the row data as
            //// the knot points and the column warping data as spline values to
            //// create a intermediate grid of the sampling points.

            //Create new column array with the right x values in position and interpolate so the intermediate grid
            //has the right values for sampling. (Only half of the warping is in here).

            for( int i1 = 0; i1 < srcRowLength; i1++ ) {
                // For each grid column, knots sit at the source points' y positions and carry
                // their x positions as values. The spline therefore gives that column's source x
                // at every pixel row.
                int arrayPos = i1;
                for( int i2 = 0; i2 < srcColumnLength; i2++ ) {
                    knotPoints[ i2 ] = sourceGrid.xGrid[ arrayPos ];
                    knotXValues[ i2 ] = sourceGrid.yGrid[ arrayPos ];
                    arrayPos += srcRowLength;
                }

                InterpolateSpline( knotXValues, knotPoints, 0, 1, srcColumnLength, columnArray, 0, rows );
                arrayPos = i1;

                for( int i2 = 0; i2 < rows; i2++ ) {
                    // This intermediate grid has one row per pixel row and one column per grid
                    // column.
                    intermediateGrid.xGrid[ arrayPos ] = columnArray[ i2 ];
                    arrayPos += srcRowLength;
                } }

            //Do the same with the y values

            for( int i1 = 0; i1 < srcRowLength; i1++ ) {
                int arrayPos = i1;
                for( int i2 = 0; i2 < srcColumnLength; i2++ ) {
                    // The same is done for the destination grid, storing each grid column's
                    // destination x at every pixel row in the intermediate yGrid.
                    knotPoints[ i2 ] = destGrid.xGrid[ arrayPos ];
                    knotXValues[ i2 ] = destGrid.yGrid[ arrayPos ];
                    arrayPos += srcRowLength;
                }

                InterpolateSpline( knotXValues, knotPoints, 0, 1, srcColumnLength, columnArray, 0, rows );
                arrayPos = i1;

                for( int i2 = 0; i2 < rows; i2++ ) {
                    intermediateGrid.yGrid[ arrayPos ] = columnArray[ i2 ];
                    arrayPos += srcRowLength;
                } }

            var intermediatePixels = new int[ rows * cols ];

            //// Now that everything is sorted with the Y region, we re-sample
            //// in the horizontal so that it is back in the 'correct' orientation.

            int srcOffset = 0;
            for( int i2 = 0; i2 < rows; i2++ ) {
                // For pixel row i2, a spline through that row's intermediate points maps source x
                // positions to destination x and is sampled at every pixel column. Setting
                // rowArray[cols] to cols closes the mapping at the right edge before Resample
                // moves that row of inPixels into intermediatePixels.
                InterpolateSpline( intermediateGrid.xGrid, intermediateGrid.yGrid, srcOffset, 1, srcRowLength, rowArray, 0, cols );
                rowArray[ cols ] = cols;
                ImageMath.Resample( inPixels, intermediatePixels, cols, i2*cols, 1, rowArray );

                srcOffset += srcRowLength;
            }

            //// Now we process the rows - using the column data as
            //// the knot points and the row warping data as spline values to
            //// create a intermediate grid of the sampling points.

            intermediateGrid = new WarpGrid( srcColumnLength, cols, 1, 1 );

            // The second pass starts here. For each grid row, a spline along the row gives the
            // source y at every pixel column in xGrid; the next loop puts the destination y in
            // yGrid. The intermediate grid now has one row per grid row and one column per pixel
            // column.
            srcOffset = 0;
            var srcOffset2 = 0;
            for( int row = 0; row < srcColumnLength; row++ ) {
                InterpolateSpline( sourceGrid.xGrid, sourceGrid.yGrid, srcOffset, 1, srcRowLength, intermediateGrid.xGrid, srcOffset2, cols );
                srcOffset += srcRowLength;
                srcOffset2 += cols;
            }

            srcOffset = 0;
            srcOffset2 = 0;
            for( int row = 0; row < srcColumnLength; row++ ) {
                InterpolateSpline( destGrid.xGrid, destGrid.yGrid, srcOffset, 1, srcRowLength, intermediateGrid.yGrid, srcOffset2, cols );
                srcOffset += srcRowLength;
                srcOffset2 += cols; }

            for( int j2 = 0; j2 < cols; j2++ ) {
                int arrayPos = j2;
                // For pixel column j2, knots are gathered down the grid rows, mapping source y to
                // destination y.
                for( int j3 = 0; j3 < srcColumnLength; j3++ ) {
                    knotPoints[ j3 ] = intermediateGrid.xGrid[ arrayPos ];
                    knotXValues[ j3 ] = intermediateGrid.yGrid[ arrayPos ];
                    arrayPos += cols;
                }

                InterpolateSpline( knotPoints, knotXValues, 0, 1, srcColumnLength, rowArray, 0, rows );
                // This closes the mapping at the bottom edge. Resample then reads the column of
                // intermediatePixels with stride cols from j2 and writes it into outPixels.
                rowArray[ rows ] = rows;
                ImageMath.Resample( intermediatePixels, outPixels, rows, j2, cols, rowArray );
            }
        }


        /// <summary>
        /// Samples a Catmull-Rom spline at the integer positions 0 to splineLength-1, writing them
        /// into splineY from splineOffset on. It uses length knots starting at offset, with xKnots
        /// as increasing positions and yKnots as values. A window of four values (y2, y3, y,
        /// y1ToRight) slides right each time i passes the current knot, and the end values are
        /// repeated beyond the first and last knots.
        /// </summary>
        protected static void InterpolateSpline(float[] xKnots, float[] yKnots, int offset, int stride, int length, float[] splineY, int splineOffset, int splineLength)
        {
            int start = offset;
            int end = offset+length-1;
            float x0 = xKnots[start], y0 = yKnots[start], y2, y3, x1, y;
            y = y0;
            y3 = y0;
            y2 = y0;
            x1 = xKnots[start+1];
            float y1ToRight = yKnots[start+1];
            for (int i = 0; i < splineLength; i++) {
                // When i passes knot start, the window shifts one knot right: the segment runs
                // from x0 to x1, with y3 and y as its end values. Past the last knot, the
                // right-hand value repeats.
                if (start <= end && i > xKnots[start]) {
                    y2 = y3;
                    y3 = y;
                    y = y1ToRight;
                    x0 = xKnots[start];
                    start++;
                    if (start <= end)
                        x1 = xKnots[start];
                    if (start < end)
                        y1ToRight = yKnots[start+1];
                    else
                        y1ToRight = y;
                }
                float k = x1-x0;
                // If two neighbouring knot positions are equal, k is zero and t is not finite.
                // Example: with knots x 0, 10, 20 and y 0, 5, 10, i=1 gives y2=y3=0, y=5,
                // y1ToRight=10 and t=0.1. That yields c3=-2.5, c2=5, c1=2.5 and c0=0, so the
                // sample is 0.2975.
                float t = (i-x0)/k;
                float c3 = m00*y2+m01*y3+m02*y+m03*y1ToRight;
                float c2 = m10*y2+m11*y3+m12*y+m13*y1ToRight;
                float c1 = m20*y2      +m22*y       ;
                float c0 = m31*y3;
                splineY[splineOffset+i] = ((c3*t+c2)*t+c1)*t+c0;
            }
        }
    }

}
