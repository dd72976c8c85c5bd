/*
 * Smooths an 8-bit, one-byte-per-pixel image while keeping edges, by approximating a bilateral
 * filter on a downsampled copy. Init sizes every working buffer from the image size and a
 * power-of-two downscale shift, and must run before Filter. Filter spreads `scale` intensity
 * levels between the darkest and brightest downsampled pixel. For each level it weights every
 * small pixel by the range Gaussian of its distance to that level, blurs the weighted image and
 * the weights with a recursive Gaussian, and divides one by the other. The two most recent level
 * results are kept in _jk, and each full-resolution pixel is rebuilt by bilinear sampling of the
 * two levels around its own intensity, blended linearly.
 */
using System;
using System.Windows;
using Gallatia.Imaging;

namespace Gallatia.Imaging.Silverlight.Utilities
{
    public class Bilateral2
    {
        /// <summary>
        /// Number of possible byte intensities. It sizes the range table and the level array, and
        /// scales RangeSigma into intensity units, so 0.1 gives a range sigma of 25.6.
        /// </summary>
        const Int32 INTENSITY_RANGE = 256;
        /// <summary>
        /// Threshold below which Filter's sigmaRange argument is treated as not given.
        /// </summary>
        const Double EPSILON = 1e-6;
        public Int32 Width;
        public Int32 Height;
        public Double RangeSigma;
        public Double SpatialSigma;

        /// <summary>
        /// Height of the downsampled grid; _wSmall is its width.
        /// </summary>
        private Int32 _hSmall;
        private Int32 _wSmall;
        /// <summary>
        /// Two level buffers used alternately. After the swap at the end of each level, _jk[cur]
        /// holds the level just finished and _jk[prev] holds the older one, which the next level
        /// overwrites.
        /// </summary>
        private Double[][] _jk;
        /// <summary>
        /// Per-pixel range weights of the current level, blurred alongside the weighted image to
        /// act as its normaliser.
        /// </summary>
        private Double[] _wk;
        /// <summary>
        /// Intensity of each level, indexed by level. Only the first `scale` entries are used, so
        /// scale must not exceed 256.
        /// </summary>
        private Double[] _grayscale;
        /// <summary>
        /// Range Gaussian indexed by the absolute intensity difference 0..255.
        /// </summary>
        private Double[] _colorWeightTable;
        private Byte[] _downsampledImage;
        /// <summary>
        /// Scratch buffer that holds the horizontal pass of GaussianBlur until the vertical pass
        /// writes back.
        /// </summary>
        private Double[] _tempBlur;
        private Int32 _downScaleShift;

        /// <summary>
        /// Must run before Filter, and again whenever the image size or shift changes, because
        /// every buffer is allocated here at the downsampled size. For example, 480 by 640 with
        /// shift 2 gives a 120 by 160 grid.
        /// </summary>
        public void Init(Int32 height, Int32 width, Int32 downScaleShift, Double spatialSigma, Double rangeSigma)
        {
            _hSmall = height >> downScaleShift;
            _wSmall = width >> downScaleShift;
            Height = height;
            Width = width;
            _downScaleShift = downScaleShift;
            SpatialSigma = spatialSigma;
            RangeSigma = rangeSigma;
            _tempBlur = new Double[_hSmall * _wSmall];
            _jk = new Double[2][];
            _jk[0] = new Double[_hSmall * _wSmall];
            _jk[1] = new Double[_hSmall * _wSmall];
            _wk = new Double[_hSmall * _wSmall];
            // The range table is built once here; Filter rebuilds it in place only when a positive
            // sigmaRange is passed.
            _colorWeightTable = CreateColorWeightTable(RangeSigma * INTENSITY_RANGE, INTENSITY_RANGE);
            _grayscale = new Double[INTENSITY_RANGE];
            _downsampledImage = new Byte[_hSmall * _wSmall];
        }

        /// <summary>
        /// Writes into imageFiltered, which, like image, holds Height*Width bytes row-major.
        /// Returns true as soon as progressCallback returns true, leaving imageFiltered partly
        /// written, and returns false after the last level. `scale` is the number of levels, at
        /// most 256. A sigmaRange above EPSILON replaces RangeSigma for this call and for later
        /// calls.
        /// </summary>
        public Boolean Filter(Byte[] imageFiltered, Byte[] image, ProgressHandler progressCallback, int scale = 8, double sigmaRange = 0.0)
        {
            Byte minLevel, maxLevel;
            Int32 row, col;

            // Indices into _jk; they are reset at level 0 and swapped after each later level.
            Int32 cur = 0;
            Int32 prev = 1;

            if (sigmaRange > EPSILON)
            {
                RangeSigma = sigmaRange;
                UpdateColorWeightTable(_colorWeightTable, RangeSigma * INTENSITY_RANGE, INTENSITY_RANGE);
            }

            Downsample(_downsampledImage, image, Height, Width, _downScaleShift);

            // The level range comes from the downsampled pixels, so some full-resolution pixels
            // can fall outside it; the clamp in the output loop covers them.
            minLevel = Min(_downsampledImage);
            maxLevel = Max(_downsampledImage);

            // The two ends are set directly and only the inner levels are interpolated, so the top
            // level equals maxLevel exactly.
            _grayscale[0] = minLevel;
            _grayscale[scale - 1] = maxLevel; // для точности

            // Maps a full-resolution intensity to a fractional level index. With min 20, max 220
            // and scale 8, delta is 7/200 = 0.035, so intensity 120 maps to 3.5. If all small
            // pixels are equal, delta is 0 and every pixel maps to level 0.
            Double delta = maxLevel > minLevel ? (Double)(scale - 1) / (Double)(maxLevel - minLevel) : 0;
            // Converts a full-resolution coordinate to a small-grid one. With shift 2, column 10
            // maps to 2.5, matching Downsample, which keeps every fourth pixel.
            Double UpsampleScale = 1.0 / (1 << _downScaleShift);

            for (Int32 i = 1; i < scale - 1; i++)
                _grayscale[i] = minLevel + (Double)i * (maxLevel - minLevel) / (scale - 1);


            for (Int32 level = 0; level < scale; level++)
            {
                Double[] upres_level;

                // Level 0 goes into _jk[0]. Each later level overwrites _jk[prev], whose older
                // level is no longer needed once the swap has run.
                if (level == 0)
                {
                    cur = 0;
                    prev = 1;
                    upres_level = _jk[cur];
                }
                else
                {
                    upres_level = _jk[prev];
                }

                Int32 p = 0;
                for (row = 0; row < _hSmall; row++)
                    for (col = 0; col < _wSmall; col++)
                    {
                        // Difference between the level intensity and the pixel, rounded to the
                        // nearest index. Both values lie within 0..255, so the index stays inside
                        // the 256-entry table.
                        Int32 idx = (Int32)(Math.Abs(_grayscale[level] - _downsampledImage[p]) + 0.5);
                        upres_level[p] = _colorWeightTable[idx] * _downsampledImage[p];
                        _wk[p] = _colorWeightTable[idx];
                        p++;
                    }

                // Both buffers are blurred in place with one spatial sigma, a fraction of the
                // smaller grid side: SpatialSigma 0.05 on a 120 by 160 grid gives sigma 6.
                // Dividing the blurred weighted image by the blurred weights then gives the
                // normalised level response.
                GaussianBlur(upres_level, _tempBlur, SpatialSigma * Math.Min(_hSmall, _wSmall), 0, _hSmall, _wSmall);
                GaussianBlur(_wk, _tempBlur, SpatialSigma * Math.Min(_hSmall, _wSmall), 0, _hSmall, _wSmall);

                p = 0;
                for (row = 0; row < _hSmall; row++)
                    for (col = 0; col < _wSmall; col++)
                    {
                        upres_level[p] /= _wk[p];
                        p++;
                    }

                // Progress is reported before this level's output pixels are written, as the
                // percentage of levels already started.
                if (progressCallback != null && progressCallback(null, level * 100 / scale, null))
                    return true;

                // Level 0 has no level below it, so output starts at level 1, which pairs levels 0
                // and 1.
                if (level > 0)
                {
                    for (row = 0; row < Height; row++)
                    {
                        Int32 curPos = row * Width;

                        for (col = 0; col < Width; col++)
                        {
                            // Clamped because full-resolution intensities can lie outside the
                            // downsampled min..max.
                            Double gray_val = (image[curPos + col] - minLevel) * delta;
                            if (gray_val < 0)
                                gray_val = 0;
                            else if (gray_val > scale - 1)
                                gray_val = scale - 1;

                            Int32 gray_lev = (Int32)gray_val;

                            Double y_low = Math.Min(row * UpsampleScale, _hSmall - 1);
                            Double x_low = Math.Min(col * UpsampleScale, _wSmall - 1);

                            // Each output pixel is written once, at the level just above its
                            // integer level. The weight w equals level minus gray_val and lies in
                            // (0, 1]: gray_val 3.5 at level 4 takes half of level 3 and half of
                            // level 4.
                            if (gray_lev == level - 1)
                            {
                                Double w = 1.0 + gray_lev - gray_val;

                                Double v = w * LinearInterpolateXY(_jk[cur], x_low, y_low, _hSmall, _wSmall) + (1.0 - w) * LinearInterpolateXY(_jk[prev], x_low, y_low, _hSmall, _wSmall);

                                if (v < 0)
                                    v = 0;
                                else if (v > 255)
                                    v = 255;

                                imageFiltered[curPos + col] = (Byte)v;
                            }
                            else if ((gray_lev == level) && (level == scale - 1))
                            {
                                Double v = LinearInterpolateXY(_jk[prev], x_low, y_low, _hSmall, _wSmall) + 0.5;

                                if (v < 0)
                                    v = 0;
                                else if (v > 255)
                                    v = 255;

                                imageFiltered[curPos + col] = (Byte)v;
                            }
                        }
                    }

                    // After the swap, _jk[cur] holds this level and the other buffer is free for
                    // the next one.
                    prev = cur;
                    cur = (cur + 1) % 2;
                }
            }
            return false;
        }

        /// <summary>
        /// Bilinear sample of an h by w row-major grid at fractional (x, y). The right and lower
        /// neighbours are clamped to the last column and row, so x must stay below w and y below h,
        /// as Filter ensures with Math.Min. At x 2.25, column 2 gets weight 0.75 and column 3 gets
        /// 0.25.
        /// </summary>
        private Double LinearInterpolateXY(Double[] image, Double x, Double y, Int32 h, Int32 w)
        {
            Int32 left_x = (Int32)x; // интерпол. координаты на bb
            Int32 right_x = Math.Min(left_x + 1, w - 1);
            Int32 up_y = (Int32)y;
            Int32 bot_y = Math.Min(up_y + 1, h - 1);

            Double x_diff = (x - left_x);
            Double y_diff = (y - up_y);

            Double x_diff_compl = 1 - x_diff;
            Double y_diff_compl = 1 - y_diff;

            Double lu_weight = x_diff_compl * y_diff_compl;
            Double ru_weight = x_diff * y_diff_compl;
            Double lb_weight = x_diff_compl * y_diff;
            Double rb_weight = x_diff * y_diff;

            Int32 bb1 = up_y * w;
            Int32 bb2 = bot_y * w;

            Double res = lu_weight * image[bb1 + left_x] +
                        ru_weight * image[bb1 + right_x] +
                        lb_weight * image[bb2 + left_x] +
                        rb_weight * image[bb2 + right_x];

            return res;
        }

        /// <summary>
        /// Refills the table in place with the same exp(-i²/(2σ²)) as CreateColorWeightTable.
        /// </summary>
        private void UpdateColorWeightTable(Double[] colorTable, Double colorDistance, Int32 len)
        {
            for (Int32 i = 0; i < len; i++)
                colorTable[i] = Math.Exp(-(i * i) / (2.0 * colorDistance * colorDistance));
        }

        /// <summary>
        /// Linear scan; input must hold at least one element.
        /// </summary>
        private Byte Max(Byte[] input)
        {
            Byte max = input[0];
            for (Int32 p = 0, len = input.Length; p < len; p++)
                if (input[p] > max)
                    max = input[p];
            return max;
        }

        private Byte Min(Byte[] input)
        {
            Byte min = input[0];
            for (Int32 p = 0, len = input.Length; p < len; p++)
                if (input[p] < min)
                    min = input[p];
            return min;
        }

        /// <summary>
        /// Range Gaussian over integer differences. With σ 25.6, difference 0 gets weight 1 and
        /// difference 25.6 about 0.61.
        /// </summary>
        private Double[] CreateColorWeightTable(Double sigmaRange, Int32 len)
        {
            Double[] table = new Double[len];
            for (Int32 i = 0; i < len; i++)
                table[i] = Math.Exp(-(i * i) / (2.0 * sigmaRange * sigmaRange));
            return table;
        }

        /// <summary>
        /// Nearest-sample reduction: keeps the top-left pixel of each 2^shift square without
        /// averaging, and drops trailing rows and columns that do not fill a whole square.
        /// </summary>
        private void Downsample(Byte[] output, Byte[] input, Int32 h, Int32 w, Int32 downScaleShift)
        {
            Int32 row, col;
            Int32 h_small = h >> downScaleShift;
            Int32 w_small = w >> downScaleShift;
            int curpos;

            Int32 p = 0;
            for (row = 0; row < h_small; row++)
            {
                curpos = (row << downScaleShift) * w;
                for (col = 0; col < w_small; col++)
                {
                    output[p] = input[curpos + (col << downScaleShift)];
                    p++;
                }
            }
        }


        /// <summary>
        /// Runs the recursive filter along each row of id into od. A causal pass computes y[n] =
        /// a0·x[n] + a1·x[n-1] − b1·y[n-1] − b2·y[n-2]; an anticausal pass then runs from the row
        /// end, and its output is added to od.
        /// </summary>
        private void GaussianBlurX(Double[] od, Double[] id, Int32 w, Int32 h,
                                   Double a0, Double a1, Double a2, Double a3,
                                   Double b1, Double b2, Double coefp, Double coefn)
        {
            Double xp = 0.0;
            Double yp = 0.0;
            Double xc = 0.0;
            Double yc = 0.0;

            Int32 index = 0;

            // Forward pass
            for (int y = 0; y < h; y++)
            {
                // The history before the first sample is seeded as if the row kept its first
                // value. coefp is the steady-state output for a constant input of 1, from
                // y(1+b1+b2) = (a0+a1)x.
                xp = id[index];
                yp = coefp * xp;
                yc = yp;

                for (int x = 0; x < w; x++)
                {
                    xc = id[index];
                    Double yd = a0 * xc + a1 * xp - b1 * yc - b2 * yp;
                    od[index] = yd;

                    xp = xc;
                    yp = yc;
                    yc = yd;
                    index++;
                }
            }

            // Reverse pass
            Double xn = 0.0, xa = 0.0, yn = 0.0, ya = 0.0;
            // Starts one before row 0, so adding 2w lands on the last element of row 0. After w
            // decrements the index sits one before the row start, and the next 2w jump reaches the
            // end of the following row.
            index = -w - 1;
            for (int y = 0; y < h; y++)
            {
                index += w + w;
                // The anticausal pass is seeded with the row's last value in the same way, using
                // coefn.
                xn = xa = id[index];
                yn = coefn * xn;
                ya = yn;

                for (int x = w - 1; x >= 0; x--)
                {
                    xc = id[index];
                    yc = a2 * xn + a3 * xa - b1 * yn - b2 * ya;
                    xa = xn; xn = xc;
                    ya = yn; yn = yc;
                    od[index] = od[index] + yc;
                    index--;
                }
            }
        }

        /// <summary>
        /// Same recursion as GaussianBlurX, walking each column with stride w.
        /// </summary>
        private void GaussianBlurY(Double[] od, Double[] id, Int32 w, Int32 h,
                                   Double a0, Double a1, Double a2, Double a3,
                                   Double b1, Double b2, Double coefp, Double coefn)
        {
            Double xp = 0.0;
            Double yp = 0.0;
            Double xc = 0.0;
            Double yc = 0.0;

            Int32 index = 0;

            for (int x = 0; x < w; x++)
            {
                index = x;

                xp = id[index];
                yp = coefp * xp;
                yc = yp;

                for (int y = 0; y < h; y++)
                {
                    xc = id[index];
                    Double yd = a0 * xc + a1 * xp - b1 * yc - b2 * yp;
                    od[index] = yd;

                    xp = xc;
                    yp = yc;
                    yc = yd;
                    index += w;
                }
            }

            // Reverse pass
            Double xn = 0.0, xa = 0.0, yn = 0.0, ya = 0.0;
            // Start of the last row; each column's reverse pass begins at its bottom element.
            Int32 ind = (h - 1) * w;

            for (int x = 0; x < w; x++)
            {
                index = ind + x;

                xn = xa = id[index];
                yn = coefn * xn;
                ya = yn;

                for (int y = h - 1; y >= 0; y--)
                {
                    xc = id[index];
                    yc = a2 * xn + a3 * xa - b1 * yn - b2 * ya;
                    xa = xn; xn = xc;
                    ya = yn; yn = yc;
                    od[index] = od[index] + yc;
                    index -= w;
                }
            }
        }

        /// <summary>
        /// Blurs image in place. The horizontal pass writes to temp and the vertical pass writes
        /// back into image, so temp must hold at least h*w values. Order 0 selects the smoothing
        /// coefficients used by Filter; orders 1 and 2 select other coefficient sets, and any other
        /// value throws ArgumentException.
        /// </summary>
        private void GaussianBlur(Double[] image, Double[] temp, Double sigma, Int32 order, Int32 h, Int32 w)
        {
            Double a1, a2, a3, a0, b1, b2, fp, fn, coefp, coefn;

            Double b, k;

            // Sigma is held at 0.1 or more, so q = 1.695 / sigma stays finite.
            Double L = sigma < 0.1f ? 0.1f : sigma; //min sigma=0.1
            Double q = 1.695f / L;
            Double expon = Math.Exp(-q);
            Double expon2 = Math.Exp(-2 * q);

            b1 = -2.0f * expon;
            b2 = expon2;
            a0 = a1 = a2 = a3 = 0.0f;

            b = k = 0;

            switch (order)
            {
                case 0:
                    k = (1.0 - expon) * (1.0 - expon) / (1.0 + 2.0f * q * expon - expon2);
                    a0 = k;
                    a1 = k * (q - 1.0) * expon;
                    a2 = k * (q + 1.0) * expon;
                    a3 = -k * expon2;
                    break;

                case 1:
                    k = (1.0 - expon) * (1.0 - expon) / expon;
                    a0 = k * expon;
                    a1 = a3 = 0.0f;
                    a2 = -a0;
                    break;

                case 2:
                    Double exp0 = Math.Exp(-q);
                    Double rk2 = -(expon2 - 1.0f) / (2.0f * q * expon);
                    Double k2 = -2.0f * (-1.0f + 3.0f * exp0 - 3.0f * exp0 * exp0 + exp0 * exp0 * exp0) / (3.0f * exp0 + 1.0f + 3 * exp0 * exp0 + exp0 * exp0 * exp0);
                    a0 = k2;
                    a1 = -k2 * (1.0f + (rk2 * q)) * expon;
                    a2 = k2 * (1.0f - (rk2 * q)) * expon;
                    a3 = -k2 * expon2;
                    break;

                default:
                    throw new ArgumentException("Invalid Gaussian order parameter: " + order.ToString());
            }

            // Steady-state gains that seed both passes at the edges.
            fp = (a0 + a1) / (1.0f + b1 + b2);
            fn = (a2 + a3) / (1.0f + b1 + b2);

            coefp = fp;
            coefn = fn;

            GaussianBlurX(temp, image, w, h, a0, a1, a2, a3, b1, b2, coefp, coefn);
            GaussianBlurY(image, temp, w, h, a0, a1, a2, a3, b1, b2, coefp, coefn);
        }
    }
}
