/*
 * Blurs a fixed-point matrix with a separable Gaussian and uses the result to shade colour images.
 * The kernel is built in fixed point with 8 fractional bits, and its taps sum to about 256. Rows
 * are convolved into a temporary array, and the columns of that array are convolved back into the
 * caller's matrix. ConvertToGrayscaleAndBlur feeds in scaled grey levels and turns the blurred
 * values into per-pixel brightness weights. Progress runs from 0 to 100 across the two passes, and
 * a true return from the callback stops the work.
 */
using System;

namespace Gallatia.Imaging.Silverlight.Utilities
{
    public class GaussianBlur
    {
        private const int PRECISION_SHIFT = 8;
        private const int PRECISION_VALUE = 1 << PRECISION_SHIFT;
        private const int ONE_FIXED = 256;

        /// <summary>
        /// The kernel width covers three deviations on each side, so deviation 1 gives width 7 with
        /// centre 3. Each tap is the Gaussian density times 256, truncated, then rescaled by
        /// 65536/sum and shifted right 8 so the taps sum to roughly 256. For deviation 1 the raw
        /// taps 1,13,61,102,61,13,1 sum to 252, the factor is 260 and the centre becomes 103. If
        /// every tap truncates to 0, the kernel is returned as zeros.
        /// </summary>
        public static int[] CalculateNormalized1DSampleKernel(float deviation)
        {
            int width = (int)Math.Ceiling(deviation * 3) * 2 + 1;
            int[] kernel = new int[width];

            // Use a 1D Gaussian equation to initialize the kernel (allowing us to be lazy about symmetry).

            int sum = 0;
            int center = width / 2;

            for (int x = 0; x < width; x++)
            {
                kernel[x] = (int)(1d / (Math.Sqrt(2 * Math.PI) * deviation)
                                       * Math.Exp(-(x - center) * (x - center) / (2 * deviation * deviation))
                                       * PRECISION_VALUE);
                sum += kernel[x];
            }

            // The kernel needs to be fixed point normalized.

            if (sum != 0)
            {
                sum = (1 << 16) / sum;

                for (int i = 0; i < kernel.Length; i++)
                    kernel[i] = (kernel[i] * sum) >> PRECISION_SHIFT;
            }

            return kernel;
        }

        /// <summary>
        /// Convolves matrix in place and returns true only if the callback cancelled. A cancel
        /// during the column pass leaves matrix partly overwritten. Each pass multiplies by taps
        /// summing to about 256 and shifts right 8, so values keep their scale.
        /// </summary>
        public static bool GaussianConvolution(int[] matrix, int width, int height, float deviation, ProgressHandler progressCallback)
        {
            // Deviation is maximum variability from the mean.

            int[] kernel = CalculateNormalized1DSampleKernel(deviation);
            int[] output = new int[matrix.Length]; // Temporary result of column convolutions
            int x = 0;
            int radius = kernel.Length;
            int halfRadius = radius >> 1;
            int lowerHalfRadiusExtent = halfRadius;
            int upperHalfRadiusExtent = radius - 1 - halfRadius;
            for (int y = 0; y < height; y++)
            {
                // Checked every 16 rows; the row pass reports 0–49 percent and the column pass
                // 50–99.
                if (progressCallback != null && y % 16 == 0 && progressCallback(null, y * 50 / height, null))
                    return true;

                // The first halfRadius columns drop taps that would fall left of the row. The
                // kernel starts at index halfRadius − xOut so that its first used tap lands on
                // column 0.
                for (int xOut = 0; xOut < halfRadius; xOut++, x++) // Lower boundary
                {
                    int i = x - xOut;
                    int sum = 0;

                    for (int j = halfRadius - xOut; j < radius; j++)
                    {
                        sum += matrix[i] * kernel[j];
                        i += 1;
                    }

                    output[x] = sum >> PRECISION_SHIFT;
                }

                // Non-boundary

                for (int xOut = halfRadius; xOut < width - upperHalfRadiusExtent; xOut++, x++)
                {
                    int i = x - halfRadius;
                    int sum = 0;

                    for (int j = 0; j < radius; j++)
                    {
                        sum += matrix[i] * kernel[j];
                        i += 1;
                    }

                    output[x] = sum >> PRECISION_SHIFT;
                }
                // The last columns keep only the taps that still fall inside the row, and
                // kernelLength shrinks by one per column toward the right edge.
                for (int xOut = width - upperHalfRadiusExtent; xOut < width; xOut++, x++) // Upper boundary
                {
                    int i = x - halfRadius;
                    int kernelLength = width + halfRadius - xOut;
                    int sum = 0;

                    for (int j = 0; j < kernelLength; j++)
                    {
                        sum += matrix[i] * kernel[j];
                        i += 1;
                    }

                    output[x] = sum >> PRECISION_SHIFT;
                }
            }

            // Temporary values have been calculated, use them to finalize the matrix
            x = 0;

            lowerHalfRadiusExtent = halfRadius * width;
            for (int y = 0; y < height; y++)
            {
                if (progressCallback != null && y % 16 == 0 && progressCallback(null, 50 + y * 50 / height, null))
                    return true;

                // Applies the same clipping vertically: kernelStart skips taps above the top row
                // and kernelEnd drops taps below the bottom. lowerHalfKernelExtent becomes the
                // output index of the first contributing row at column 0, then moves right one per
                // column.
                int lowerHalfKernelExtent = y - halfRadius;
                int upperHalfKernelExtent = y + radius - 1 - halfRadius;

                int kernelStart;
                
                if (lowerHalfKernelExtent < 0)
                {
                    kernelStart = -lowerHalfKernelExtent;
                    lowerHalfKernelExtent = 0;
                }
                else
                {
                    kernelStart = 0;
                    lowerHalfKernelExtent = x - lowerHalfRadiusExtent;
                }

                int kernelEnd;

                if (upperHalfKernelExtent >= height)
                    kernelEnd = radius - (upperHalfKernelExtent - height + 1);
                else
                    kernelEnd = radius;

                for (int w = 0; w < width; w++)
                {
                    int sum = 0;
                    int index = lowerHalfKernelExtent;
                    for (int z = kernelStart; z < kernelEnd; z++)
                    {    
                        sum += output[index] * kernel[z];
                        index += width;
                    }

                    matrix[x] = sum >> PRECISION_SHIFT;
                    x++;
                    lowerHalfKernelExtent++;
                }
            }

            return false;
        }

        private static float grayscale(int r, int g, int b)
        {
            return r * 0.30f + g * 0.59f + b * 0.11f;
        }

        /// <summary>
        /// Writes into result a shaded copy of bitmap, with each pixel's colour scaled by its
        /// blurred grey level. src is indexed over result's length, so bitmap needs at least as
        /// many pixels. On cancel it returns true, and result holds blurred grey values rather than
        /// colours.
        /// </summary>
        public static bool ConvertToGrayscaleAndBlur(BitmapBase bitmap, BitmapBase result, float d, ProgressHandler progressCallback)
        {
            int w = result.Width;
            int h = result.Height;
            int[] src = bitmap.Pixels;
            int[] matrix = result.Pixels;

            int length = matrix.Length;

            for (int i = 0; i < length; i++)
            {
                int c = src[i];
                // Grey level times 256, so white gives 65280, and the convolution keeps that
                // scale.
                matrix[i] = (int)(grayscale((c >> 16) & 0xff, (c >> 8) & 0xff, c & 0xff) * PRECISION_VALUE);
            }

            if (GaussianConvolution(matrix, w, h, d, progressCallback))
                return true;

            // Use the matrix value as the weight of each original color, with a fully opaque alpha

            for (int i = 0; i < length; i++)
            {
                int weight = matrix[i] >> PRECISION_SHIFT;

                int original = src[i];
                int red = (original >> 16) & 0xff;
                int green = (original >> 8) & 0xff;
                int blue = original & 0xff;

                red *= weight;
                green *= weight;
                blue *= weight;

                // Quick division by 255
                red = (red * 32897) >> 23;
                green = (green * 32897) >> 23;
                blue = (blue * 32897) >> 23;

                matrix[i] = unchecked((int)0xff000000) | red << 16 | green << 8 | blue;
            }

            return false;
        }
    }
}
