/*
 * Blurs images in two passes: each method filters columns from source into dest and then filters
 * the rows of dest in place, so the final result ends in dest. The binomial methods build kernels
 * of two, three or four cascaded boxes from chained running integrators plus a history of past
 * samples, so the cost per pixel does not grow with the radius. The Single methods filter only the
 * lowest byte of each pixel, while Blur2 and Blur4 filter red, green and blue separately.
 * Bilateral instead computes an explicit weighted mean for each pixel. All methods share the
 * static buffers below, and every int output gets alpha 0xff.
 */
namespace Gallatia.Imaging.Silverlight.Utilities {
    /***********************************************************************************************
     * A class that have handy functions for making a sequence of binomial blur on images
     *************************************************************************************************/
    public static class BinomialBlur {

        /// <summary>
        /// Sample histories are indexed at 4096 plus the position, so lookups up to 2r before
        /// position 0 stay in range. A pass of length n needs n + 2r ≤ 4096, or n + r ≤ 4096 for
        /// the BlurSingle2 overloads and Blur2. Because the buffers are static and shared by every
        /// method, two calls must not run at the same time.
        /// </summary>
        static int[] getR = new int[8192];
        static int[] getG = new int[8192];
        /// <summary>
        /// The Single methods and Bilateral use only getB; getR and getG are touched only by Blur2
        /// and Blur4. Bilateral overwrites getB with its weight tables and its ring of pixels.
        /// </summary>
        static int[] getB = new int[8192];

        /// <summary>
        /// Fourth-order blur of the lowest byte of each pixel. Four chained integrators m1..m4 take
        /// each sample, and the sample is later removed with weights -4, 6, -4, 1 after r, 2r, 3r
        /// and 4r steps. This equals four cascaded boxes of width r, with total weight r⁴. Other
        /// channels are dropped.
        /// </summary>
        public static void BlurSingle4(int[] source, int[] dest, int w, int h, int radius1) {
            // Four boxes of width r have variance 4(r² - 1)/12, so r² = 3·radius1² + 1 makes it
            // about radius1². Truncation lowers it: radius1 = 2 gives sqrt(13) = 3.6, so r = 3 and
            // norm = 1/81.
            int r = (int)System.Math.Sqrt(3.0 * radius1 * (double)radius1 + 1.0);
            int x, y, v;
            float norm = (float)(1.0 / ((double)r * (double)r * r * r));
            for (x = 0; x < w; ++x) {
                float m1 = 0;
                float m2 = 0;
                float m3 = 0;
                float m4 = 0;
                // Starting at -4r lets all four integrators fill with clamped samples of row 0
                // before the first output at y = 0, so the top border acts as if row 0 repeated.
                for (y = -4 * r; y < h; ++y) {
                    if (y >= 0) {
                        // The sample stored at index k entered 2r steps before step k. So getB[y +
                        // r], getB[y], getB[y - r] and getB[y - 2r] entered r, 2r, 3r and 4r steps
                        // ago.
                        m1 += -4 * (getB[4096 + y - r] + getB[4096 + y + r]) + 6 * getB[4096 + y] + getB[4096 + y - 2 * r];
                        // The output is taken from m4 before m4 absorbs this step's sample.
                        // Combined with reading 2r - 1 ahead, this centres the kernel on row y.
                        dest[y * w + x] = unchecked((int)0xff000000) | ((int)(m4 * norm));
                    } else {
                        // Before y = 0, a term is applied only if its sample entered at step -4r
                        // or later. Slots still holding values from the previous column are
                        // therefore never read.
                        if (y + 3 * r >= 0) m1 -= 4 * getB[4096 + y + r];
                        if (y + 2 * r >= 0) m1 += 6 * getB[4096 + y];
                        if (y + r >= 0) m1 -= 4 * getB[4096 + y - r];
                    }
                    int p = y + 2 * r - 1;
                    if (p < 0) p = 0;
                    if (p >= h) p = h - 1;
                    // The row is clamped to 0..h-1 so edges repeat, and only the lowest byte of
                    // the source pixel is kept.
                    v = ((int)(byte)source[p * w + x]);
#region swap
                    float tmp4 = m4;
                    float tmp3 = m3;
                    float tmp2 = m2;
                    float tmp1 = m1;
                    byte tmpv = (byte)v;
                    // The new sample goes into m1, and each later accumulator then adds the
                    // updated one before it.
                    m4 = tmp4 + (m3 = tmp3 + (m2 = tmp2 + (m1 = tmp1 + tmpv)));
#endregion swap
                    // The sample is stored 2r slots ahead of the current step so that later steps
                    // can find it at the delays used above.
                    getB[4096 + y + 2 * r] = v;
                }
            }
            // The horizontal pass reads and writes dest. The read position x + 2r - 1 stays ahead
            // of the write position x, so every value that feeds an output is still the
            // vertical-pass result.
            for (y = 0; y < h; ++y) {
                float m1 = 0;
                float m2 = 0;
                float m3 = 0;
                float m4 = 0;
                for (x = -4 * r; x < w; ++x) {
                    if (x >= 0) {
                        m1 += -4 * (getB[4096 + x - r] + getB[4096 + x + r]) + 6 * getB[4096 + x] + getB[4096 + x - 2 * r];
                        dest[y * w + x] = unchecked((int)0xff000000) | ((int)(m4 * norm));
                    } else {
                        if (x + 3 * r >= 0) m1 -= 4 * getB[4096 + x + r];
                        if (x + 2 * r >= 0) m1 += 6 * getB[4096 + x];
                        if (x + r >= 0) m1 -= 4 * getB[4096 + x - r];
                    }
                    int p = x + 2 * r - 1;
                    if (p < 0) p = 0;
                    if (p >= w) p = w - 1;
                    v = ((int)(byte)(dest[y * w + p]));
#region swap
                    float tmp4 = m4;
                    float tmp3 = m3;
                    float tmp2 = m2;
                    float tmp1 = m1;
                    byte tmpv = (byte)v;
                    m4 = tmp4 + (m3 = tmp3 + (m2 = tmp2 + (m1 = tmp1 + tmpv)));
#endregion swap
                    getB[4096 + x + 2 * r] = v;
                }
            }
        }
        /// <summary>
        /// Third-order version: three integrators, with later weights -3, 3, -1 after r, 2r and 3r
        /// steps, give three cascaded boxes of width r and total weight r³. m1 and m2 stay int;
        /// only m3 is float.
        /// </summary>
        public static void BlurSingle3(int[] source, int[] dest, int w, int h, int radius1) {
            // r is floor(sqrt(radius1² + 1)). For example, radius1 = 3 gives sqrt(10) = 3.16, so r
            // = 3 and norm = 1/27; radius1 = 0 still gives r = 1.
            int r = (int)System.Math.Sqrt(radius1 * radius1 + 1);
            int x, y, v;
            float norm = (float)(1.0 / ((double)r * (double)r * r));
            for (x = 0; x < w; ++x) {
                int m1 = 0;
                int m2 = 0;
                float m3 = 0;
                for (y = -3 * r; y < h; ++y) {
                    if (y >= 0) {
                        // getB[y + r], getB[y] and getB[y - r] entered r, 2r and 3r steps ago and
                        // are weighted -3, +3 and -1.
                        m1 += 3 * (getB[4096 + y] - getB[4096 + y + r]) - getB[4096 + y - r];
                        dest[y * w + x] = unchecked((int)0xff000000) | ((int)(m3 * norm));
                    } else if (y + r >= 0) {
                        m1 += 3 * (getB[4096 + y] - getB[4096 + y + r]);
                    } else if (y + 2 * r >= 0) {
                        m1 -= 3 * getB[4096 + y + r];
                    }
                    // 3r / 2 is integer division and roughly centres the kernel; for example, r =
                    // 3 reads 4 rows ahead.
                    int p = y + 3 * r / 2;
                    if (p < 0) p = 0;
                    if (p >= h) p = h - 1;
                    v = ((int)(byte)source[p * w + x]);
#region swap
                    float tmp3 = m3;
                    int tmp2 = m2;
                    int tmp1 = m1;
                    m3 = tmp3 + (m2 = tmp2 + (m1 = tmp1 + v));
#endregion swap
                    getB[4096 + y + 2 * r] = v;
                }
            }
            for (y = 0; y < h; ++y) {
                int m1 = 0;
                int m2 = 0;
                float m3 = 0;
                for (x = -3 * r; x < w; ++x) {
                    if (x >= 0) {
                        // As in the vertical pass, the history slots are indexed by x, and the
                        // reads stay ahead of the writes into dest.
                        m1 += 3 * (getB[4096 + x] - getB[4096 + x + r]) - getB[4096 + x - r];
                        dest[y * w + x] = unchecked((int)0xff000000) | ((int)(m3 * norm));
                    } else if (x + r >= 0) {
                        m1 += 3 * (getB[4096 + x] - getB[4096 + x + r]);
                    } else if (x + 2 * r >= 0) {
                        m1 -= 3 * getB[4096 + x + r];
                    }
                    int p = x + 3 * r / 2;
                    if (p < 0) p = 0;
                    if (p >= w) p = w - 1;
                    v = ((byte)dest[y * w + p]);
#region swap
                    float tmp3 = m3;
                    int tmp2 = m2;
                    int tmp1 = m1;
                    m3 = tmp3 + (m2 = tmp2 + (m1 = tmp1 + v));
#endregion swap
                    getB[4096 + x + 2 * r] = v;
                }
            }
        }
        /// <summary>
        /// Two-box (triangle) blur on byte images: two integrators, with later weights -2 and +1
        /// after r and 2r steps, give total weight r². Results are written as plain bytes with no
        /// alpha.
        /// </summary>
        public static void BlurSingle2(byte[] source, byte[] dest, int w, int h, int radius1) {
            int r = (int)System.Math.Sqrt((double)(radius1 * radius1 + 1));
            int x, y, v;
            float norm = (float)(1.0 / ((double)r * (double)r));
            for (x = 0; x < w; ++x) {
                int m1 = 0;
                // Starting m2 at half of r² makes the truncating cast round to nearest. With
                // radius1 = 2, r = 2 and norm = 0.25, a flat area of 100 settles at m2 = 4·100 + 2
                // = 402, which gives 100.5 and so 100.
                int m2 = r * r >> 1;
                for (y = -2 * r; y < h; ++y) {
                    if (y >= 0) {
                        dest[y * w + x] = (byte)(m2 * norm);
                        // This runs after the write: the sample at index y entered r steps ago and
                        // is taken out twice, and the one at y - r entered 2r ago and is added
                        // back once.
                        m1 += getB[4096 + y - r] - 2 * getB[4096 + y];
                    } else if (y + r >= 0) m1 -= 2 * getB[4096 + y];
                    // Reading r ahead centres the triangle on the output, since m2 at the write
                    // still holds the previous step's sum.
                    int p = y + r;
                    if (p < 0) p = 0;
                    if (p >= h) p = h - 1;
                    v = (source[p * w + x]);
#region swap
                    int tmp2 = m2;
                    int tmp1 = m1;
                    m2 = tmp2 + (m1 = tmp1 + v);
#endregion swap
                    getB[4096 + y + r] = v;
                }
            }
            for (y = 0; y < h; ++y) {
                int m1 = 0;
                int m2 = r * r >> 1;
                // The horizontal pass rewrites dest in place and reads r pixels ahead of the
                // write, so each value that is used is still the vertical-pass result.
                for (x = -2 * r; x < w; ++x) {
                    if (x >= 0) {
                        dest[y * w + x] = (byte)(m2 * norm);
                        m1 += getB[4096 + x - r] - 2 * getB[4096 + x];
                    } else if (x + r >= 0) m1 -= 2 * getB[4096 + x];
                    int p = x + r;
                    if (p < 0) p = 0;
                    if (p >= w) p = w - 1;
                    v = (dest[y * w + p]);
#region swap
                    int tmp2 = m2;
                    int tmp1 = m1;
                    m2 = tmp2 + (m1 = tmp1 + v);
#endregion swap
                    getB[4096 + x + r] = v;
                }
            }
        }
        /// <summary>
        /// Same triangle blur as the byte overload, for int pixels: it reads the lowest byte of
        /// each pixel and writes the result into the lowest byte of an opaque pixel.
        /// </summary>
        public static void BlurSingle2(int[] source, int[] dest, int w, int h, int radius1) {
            int r = (int)System.Math.Sqrt((double)(radius1 * radius1 + 1));
            int x, y, v;
            float norm = (float)(1.0 / ((double)r * (double)r));
            for (x = 0; x < w; ++x) {
                int m1 = 0;
                int m2 = r * r >> 1;
                for (y = -2 * r; y < h; ++y) {
                    if (y >= 0) {
                        dest[y * w + x] = unchecked((int)0xff000000) | ((int)(m2 * norm));
                        m1 += getB[4096 + y - r] - 2 * getB[4096 + y];
                    } else if (y + r >= 0) m1 -= 2 * getB[4096 + y];
                    int p = y + r;
                    if (p < 0) p = 0;
                    if (p >= h) p = h - 1;
                    v = ((byte)source[p * w + x]);
#region swap
                    int tmp2 = m2;
                    int tmp1 = m1;
                    m2 = tmp2 + (m1 = tmp1 + v);
#endregion swap
                    getB[4096 + y + r] = v;
                }
            }
            for (y = 0; y < h; ++y) {
                int m1 = 0;
                int m2 = r * r >> 1;
                for (x = -2 * r; x < w; ++x) {
                    if (x >= 0) {
                        dest[y * w + x] = unchecked((int)0xff000000) | ((int)(m2 * norm));
                        m1 += getB[4096 + x - r] - 2 * getB[4096 + x];
                    } else if (x + r >= 0) m1 -= 2 * getB[4096 + x];
                    int p = x + r;
                    if (p < 0) p = 0;
                    if (p >= w) p = w - 1;
                    v = ((byte)dest[y * w + p]);
#region swap
                    int tmp2 = m2;
                    int tmp1 = m1;
                    m2 = tmp2 + (m1 = tmp1 + v);
#endregion swap
                    getB[4096 + x + r] = v;
                }
            }
        }

        /// <summary>
        /// Colour triangle blur that runs the BlurSingle2 scheme three times in parallel. m1/m1b
        /// handle red, m2/m2b green and m3/m3b blue, and getR, getG and getB hold their histories.
        /// Source alpha is ignored.
        /// </summary>
        public static void Blur2(int[] source, int[] dest, int w, int h, int radius1) {
            int r = (int)System.Math.Sqrt((double)(radius1 * radius1 + 1));
            int x, y, v, red, green, blue;
            float norm = (float)(1.0 / ((double)r * (double)r));
            for (x = 0; x < w; ++x) {
                // The second integrators start at r²/2 so that the truncating cast rounds, as in
                // BlurSingle2.
                int m1 = 0, m1b = r * r >> 1;
                int m2 = 0, m2b = r * r >> 1;
                int m3 = 0, m3b = r * r >> 1;
                for (y = -2 * r; y < h; ++y) {
                    if (y >= 0) {
                        dest[y * w + x] = unchecked((int)0xff000000) | (int)(m1b * norm) << 16 |
                                          (int)(m2b * norm) << 8 |
                                          (int)(m3b * norm);
                        m1 += getR[4096 + y - r] - 2 * getR[4096 + y];
                        m2 += getG[4096 + y - r] - 2 * getG[4096 + y];
                        m3 += getB[4096 + y - r] - 2 * getB[4096 + y];
                    } else if (y + r >= 0) {
                        m1 -= 2 * getR[4096 + y];
                        m2 -= 2 * getG[4096 + y];
                        m3 -= 2 * getB[4096 + y];
                    }
                    int p = y + r;
                    if (p < 0) p = 0;
                    if (p >= h) p = h - 1;
                    v = source[p * w + x];
#region swap
                    int tmp1b = m1b;
                    int tmp1 = m1;
                    // The byte casts take bits 16..23, 8..15 and 0..7 and drop alpha.
                    red = (byte)(v >> 16);
                    m1b = tmp1b + (m1 = tmp1 + red);
                    int tmp2b = m2b;
                    int tmp2 = m2;
                    green = (byte)(v >> 8);
                    m2b = tmp2b + (m2 = tmp2 + green);
                    int tmp3b = m3b;
                    int tmp3 = m3;
                    blue = (byte)(v);
                    m3b = tmp3b + (m3 = tmp3 + blue);
#endregion swap
                    getR[4096 + y + r] = red;
                    getG[4096 + y + r] = green;
                    getB[4096 + y + r] = blue;
                }
            }
            for (y = 0; y < h; ++y) {
                int m1 = 0, m1b = r * r >> 1;
                int m2 = 0, m2b = r * r >> 1;
                int m3 = 0, m3b = r * r >> 1;
                for (x = -2 * r; x < w; ++x) {
                    if (x >= 0) {
                        dest[y * w + x] = unchecked((int)0xff000000) | (int)(m1b * norm) << 16 |
                                          (int)(m2b * norm) << 8 |
                                          (int)(m3b * norm);
                        m1 += getR[4096 + x - r] - 2 * getR[4096 + x];
                        m2 += getG[4096 + x - r] - 2 * getG[4096 + x];
                        m3 += getB[4096 + x - r] - 2 * getB[4096 + x];
                    } else if (x + r >= 0) {
                        m1 -= 2 * getR[4096 + x];
                        m2 -= 2 * getG[4096 + x];
                        m3 -= 2 * getB[4096 + x];
                    }
                    int p = x + r;
                    if (p < 0) p = 0;
                    if (p >= w) p = w - 1;
                    // The horizontal pass reads dest r pixels ahead of the write at x, so it still
                    // sees vertical-pass values.
                    v = dest[y * w + p];
#region swap
                    int tmp1b = m1b;
                    int tmp1 = m1;
                    red = (byte)(v >> 16);
                    m1b = tmp1b + (m1 = tmp1 + red);
                    int tmp2b = m2b;
                    int tmp2 = m2;
                    green = (byte)(v >> 8);
                    m2b = tmp2b + (m2 = tmp2 + green);
                    int tmp3b = m3b;
                    int tmp3 = m3;
                    blue = (byte)(v);
                    m3b = tmp3b + (m3 = tmp3 + blue);
#endregion swap
                    getR[4096 + x + r] = red;
                    getG[4096 + x + r] = green;
                    getB[4096 + x + r] = blue;
                }
            }
        }
        /// <summary>
        /// Colour version of BlurSingle4: twelve float accumulators, four per channel, together
        /// with the three history buffers give a four-box kernel per channel with total weight r⁴.
        /// Input alpha is ignored.
        /// </summary>
        public static void Blur4(int[] source, int[] dest, int w, int h, int radius1) {
            // Uses the same radius mapping as BlurSingle4, so radius1 = 2 gives r = 3 and norm =
            // 1/81.
            int r = (int)System.Math.Sqrt(3.0 * radius1 * (double)radius1 + 1.0);
            int x, y, v, red, green, blue;
            float norm = (float)(1.0 / ((double)r * (double)r * r * r));
            for (x = 0; x < w; ++x) {
                float m1 = 0, m1b = 0, m1c = 0, m1d = 0;
                float m2 = 0, m2b = 0, m2c = 0, m2d = 0;
                float m3 = 0, m3b = 0, m3c = 0, m3d = 0;
                for (y = -4 * r; y < h; ++y) {
                    if (y >= 0) {
                        m1 += -4 * (getR[4096 + y - r] + getR[4096 + y + r]) + 6 * getR[4096 + y] + getR[4096 + y - 2 * r];
                        m2 += -4 * (getG[4096 + y - r] + getG[4096 + y + r]) + 6 * getG[4096 + y] + getG[4096 + y - 2 * r];
                        m3 += -4 * (getB[4096 + y - r] + getB[4096 + y + r]) + 6 * getB[4096 + y] + getB[4096 + y - 2 * r];
                        dest[y * w + x] = unchecked((int)0xff000000) | ((int)(m1d * norm)) << 16 |
                                      ((int)(m2d * norm)) << 8 |
                                      ((int)(m3d * norm));
                    } else {
                        if (y + 3 * r >= 0) {
                            m1 -= 4 * getR[4096 + y + r];
                            m2 -= 4 * getG[4096 + y + r];
                            m3 -= 4 * getB[4096 + y + r];
                        }
                        if (y + 2 * r >= 0) {
                            m1 += 6 * getR[4096 + y];
                            m2 += 6 * getG[4096 + y];
                            m3 += 6 * getB[4096 + y];
                        }
                        if (y + r >= 0) {
                            m1 -= 4 * getR[4096 + y - r];
                            m2 -= 4 * getG[4096 + y - r];
                            m3 -= 4 * getB[4096 + y - r];
                        }
                    }
                    // Reading 2r - 1 ahead centres the kernel, because the output is taken from
                    // m1d..m3d before they absorb this step's sample.
                    int p = y + 2 * r - 1;
                    if (p < 0) p = 0;
                    if (p >= h) p = h - 1;
                    v = source[p * w + x];
#region swap
                    float tmp1d = m1d;
                    float tmp1c = m1c;
                    float tmp1b = m1b;
                    float tmp1 = m1;
                    red = (byte)(v >> 16);
                    m1d = tmp1d + (m1c = tmp1c + (m1b = tmp1b + (m1 = tmp1 + red)));
                    float tmp2d = m2d;
                    float tmp2c = m2c;
                    float tmp2b = m2b;
                    float tmp2 = m2;
                    green = (byte)(v >> 8);
                    m2d = tmp2d + (m2c = tmp2c + (m2b = tmp2b + (m2 = tmp2 + green)));
                    float tmp3d = m3d;
                    float tmp3c = m3c;
                    float tmp3b = m3b;
                    float tmp3 = m3;
                    blue = (byte)(v);
                    m3d = tmp3d + (m3c = tmp3c + (m3b = tmp3b + (m3 = tmp3 + blue)));
#endregion swap
                    getR[4096 + y + 2 * r] = red;
                    getG[4096 + y + 2 * r] = green;
                    getB[4096 + y + 2 * r] = blue;
                }
            }
            for (y = 0; y < h; ++y) {
                float m1 = 0, m1b = 0, m1c = 0, m1d = 0;
                float m2 = 0, m2b = 0, m2c = 0, m2d = 0;
                float m3 = 0, m3b = 0, m3c = 0, m3d = 0;
                for (x = -4 * r; x < w; ++x) {
                    if (x >= 0) {
                        m1 += -4 * (getR[4096 + x - r] + getR[4096 + x + r]) + 6 * getR[4096 + x] + getR[4096 + x - 2 * r];
                        m2 += -4 * (getG[4096 + x - r] + getG[4096 + x + r]) + 6 * getG[4096 + x] + getG[4096 + x - 2 * r];
                        m3 += -4 * (getB[4096 + x - r] + getB[4096 + x + r]) + 6 * getB[4096 + x] + getB[4096 + x - 2 * r];
                        dest[y * w + x] = unchecked((int)0xff000000) | ((int)(m1d * norm)) << 16 |
                                      ((int)(m2d * norm)) << 8 |
                                      ((int)(m3d * norm));
                    } else {
                        if (x + 3 * r >= 0) {
                            m1 -= 4 * getR[4096 + x + r];
                            m2 -= 4 * getG[4096 + x + r];
                            m3 -= 4 * getB[4096 + x + r];
                        }
                        if (x + 2 * r >= 0) {
                            m1 += 6 * getR[4096 + x];
                            m2 += 6 * getG[4096 + x];
                            m3 += 6 * getB[4096 + x];
                        }
                        if (x + r >= 0) {
                            m1 -= 4 * getR[4096 + x - r];
                            m2 -= 4 * getG[4096 + x - r];
                            m3 -= 4 * getB[4096 + x - r];
                        }
                    }
                    // In the horizontal pass this read stays ahead of the write at x, so dest
                    // still holds vertical-pass values where it is read.
                    int p = x + 2 * r - 1;
                    if (p < 0) p = 0;
                    if (p >= w) p = w - 1;
                    v = dest[y * w + p];
#region swap
                    float tmp1d = m1d;
                    float tmp1c = m1c;
                    float tmp1b = m1b;
                    float tmp1 = m1;
                    red = (byte)(v >> 16);
                    m1d = tmp1d + (m1c = tmp1c + (m1b = tmp1b + (m1 = tmp1 + red)));
                    float tmp2d = m2d;
                    float tmp2c = m2c;
                    float tmp2b = m2b;
                    float tmp2 = m2;
                    green = (byte)(v >> 8);
                    m2d = tmp2d + (m2c = tmp2c + (m2b = tmp2b + (m2 = tmp2 + green)));
                    float tmp3d = m3d;
                    float tmp3c = m3c;
                    float tmp3b = m3b;
                    float tmp3 = m3;
                    blue = (byte)(v);
                    m3d = tmp3d + (m3c = tmp3c + (m3b = tmp3b + (m3 = tmp3 + blue)));
#endregion swap
                    getR[4096 + x + 2 * r] = red;
                    getG[4096 + x + 2 * r] = green;
                    getB[4096 + x + 2 * r] = blue;
                }
            }
        }
        /// <summary>
        /// Edge-preserving blur done as a vertical pass and then a horizontal pass. Each output
        /// channel is the weighted mean of pixels within i2 positions, and each weight is a spatial
        /// Gaussian of the distance times a range Gaussian of the largest absolute channel
        /// difference from the centre pixel.
        /// </summary>
        public static void Bilateral(int[] source, int[] dest, int w, int h, int spaceBlur, int rangeBlur) {
            // Build the space table
            double sigma = spaceBlur / 7.4 + 0.9;
            // log10(256) / log10(2) is 8, so the window reaches about 2.83·sigma. With spaceBlur =
            // 0, sigma = 0.9 and maxRadius = 2.
            int maxRadius = (int)(sigma * System.Math.Sqrt(System.Math.Log10(0x100) / System.Math.Log10(2)));
            // The cap at 256 keeps the window, 2·i2 + 1, at 511 entries or fewer, so it fits the
            // 512-slot ring at getB[0x200..0x3ff]. It also keeps the space table below the range
            // table at 0x100.
            if (maxRadius > 0x100) maxRadius = 0x100;
            sigma = -1.0 / (sigma * sigma);
            int i;
            for (i = 0; i < maxRadius; i++) {
                // getB[i] = 256·exp(-i²/sigma²) for distances 0..maxRadius-1, so getB[0] is 256.
                getB[i] = (int)(0x100 * System.Math.Exp((i * i) * sigma));
            }
            // Build the range table
            sigma = rangeBlur / 1.48 + 0.9;
            sigma = -1.0 / (sigma * sigma);
            int j;
            for (j = 0; j < 0x100; j++) {
                // Range weights for channel differences 0..255 are stored at 0x100 plus the
                // difference. getB[0x100] is 256, so the centre pixel always adds 65536 and sum is
                // never zero.
                getB[0x100 + j] = (int)(0x100 * System.Math.Exp((j * j) * sigma));
            }
            // i2 is the window half-width. The distances m used below never exceed it, so they
            // stay inside the space table.
            int i2 = maxRadius - 1;
            int x, y;
            // Blur vertically
            int tmp = i2;
            if (tmp > h - 1) tmp = h - 1;
            for (x = 0; x < w; ++x) {
                // Preloads the ring with rows 0..min(i2, h-1) of this column. Slot k & 0x1ff holds
                // row k, so no two rows in one window share a slot.
                for (y = 0; y <= tmp; ++y) getB[((y) & 0x1ff) + 0x200] = (source[y * w + x]);
                for (y = 0; y < h; ++y) {
                    double sum = 0,
                        sumr = 0, sumg = 0,
                        sumb = 0;
                    int rr, gg, tt, bb;
                    // The centre colour comes from source; val is then reused as the window loop
                    // counter.
                    int val = source[y * w + x];
                    int valr = (byte)(val >> 16);
                    int valg = (byte)(val >> 8);
                    int valb = (byte)(val);
                    int tmp2 = y + i2;
                    if (tmp2 > h - 1) tmp2 = h - 1;
                    // The window is clipped to rows 0..h-1, so edge pixels average over fewer
                    // neighbours instead of repeating the edge.
                    for (val = y > i2 ? y - i2 : 0; val <= tmp2; val++) {
                        bb = getB[((val) & 0x1ff) + 0x200];
                        rr = (byte)(bb >> 16);
                        gg = (byte)(bb >> 8);
                        tt = (byte)(bb);
                        int m = val - y;
                        if (m < 0) m = -m;
                        int n = rr - valr;
                        if (n < 0) n = -n;
                        int o = gg - valg;
                        if (o < 0) o = -o;
                        if (n < o) n = o;
                        o = tt - valb;
                        if (o < 0) o = -o;
                        if (n < o) n = o;
                        // The weight is the space weight for the distance times the range weight
                        // for the largest channel difference.
                        bb = getB[m] * getB[n + 0x100];
                        sum += bb;
                        sumr += rr * bb;
                        sumg += gg * bb;
                        sumb += tt * bb;
                    }
                    // The means are truncated; since all weights are non-negative, they stay
                    // within 0..255.
                    rr = (int)(sumr / sum);
                    gg = (int)(sumg / sum);
                    tt = (int)(sumb / sum);
                    dest[y * w + x] = unchecked((int)0xff000000) | rr << 16 | gg << 8 | tt;
                    // Row y + i2 + 1 is pushed into the ring. The slot it overwrites belongs to a
                    // row that can no longer fall in any later window.
                    val = y + i2 + 1;
                    if (val < h) getB[((val) & 0x1ff) + 0x200] = (source[val * w + x]);
                }
            }

            // Blur horizontally
            tmp = i2;
            if (tmp > w - 1) tmp = w - 1;
            for (y = 0; y < h; ++y) {
                // The horizontal pass rewrites dest in place, so it reads through the ring.
                // Columns up to i2 behind x are already overwritten in dest, but their
                // vertical-pass values remain in the ring.
                for (x = 0; x <= tmp; ++x) getB[((x) & 0x1ff) + 0x200] = (dest[y * w + x]);
                for (x = 0; x < w; ++x) {
                    double sum = 0,
                        sumr = 0, sumg = 0,
                        sumb = 0;
                    int rr, gg, tt, bb;
                    // The centre colour is taken from the ring, which holds the vertical-pass
                    // value for column x.
                    int val = getB[((x) & 0x1ff) + 0x200];
                    int valr = (byte)(val >> 16);
                    int valg = (byte)(val >> 8);
                    int valb = (byte)(val);
                    int tmp2 = x + i2;
                    if (tmp2 > w - 1) tmp2 = w - 1;
                    for (val = x > i2 ? x - i2 : 0; val <= tmp2; val++) {
                        bb = getB[((val) & 0x1ff) + 0x200];
                        rr = (byte)(bb >> 16);
                        gg = (byte)(bb >> 8);
                        tt = (byte)(bb);
                        int m = val - x;
                        if (m < 0) m = -m;
                        int n = rr - valr;
                        if (n < 0) n = -n;
                        int o = gg - valg;
                        if (o < 0) o = -o;
                        if (n < o) n = o;
                        o = tt - valb;
                        if (o < 0) o = -o;
                        if (n < o) n = o;
                        bb = getB[m] * getB[n + 0x100];
                        sum += bb;
                        sumr += rr * bb;
                        sumg += gg * bb;
                        sumb += tt * bb;
                    }
                    rr = (int)(sumr / sum);
                    gg = (int)(sumg / sum);
                    tt = (int)(sumb / sum);
                    dest[y * w + x] = unchecked((int)0xff000000) | rr << 16 | gg << 8 | tt;
                    val = x + i2 + 1;
                    // Column x + i2 + 1 is copied into the ring before it can be overwritten,
                    // since writes only reach column x.
                    if (val < w) getB[((val) & 0x1ff) + 0x200] = (dest[y * w + val]);
                }
            }
        }
    }
}
