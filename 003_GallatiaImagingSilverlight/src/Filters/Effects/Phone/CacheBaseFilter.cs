/*
 * Keeps the last output of several costly operations so that a filter re-run with the same
 * parameters can reuse it: median, binomial and fast blurs, grayscale Gaussian blur, noise,
 * RGB-to-Lab conversion and bilateral filtering. Each cache pairs a buffer with the parameters it
 * was made with. A mismatch, a null buffer, or a cancelled earlier run triggers recomputation.
 * Inputs are not compared by content, only by parameters or array size, so ClearCache is what
 * drops results tied to a previous image. Buffers are handed back directly, so callers share them
 * with later calls.
 */
using System;
using Gallatia.Imaging.Silverlight.Utilities;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    public abstract class CacheBaseFilter : SilverlightFilter
    {
        /// <summary>
        /// -40000 marks that nothing is cached; the Reset methods use -1 instead.
        /// </summary>
        private int _lastRadius = -40000;
        private int[] cacheFast;
        private byte[] cachedNoise;
        private int[] cacheSingleMedian;
        /// <summary>
        /// int.MinValue marks that no noise has been generated yet.
        /// </summary>
        private int noiseZ = int.MinValue;
        private int noiseN = int.MinValue;
        private int noiseWidth = int.MinValue;
        private int noiseHeight = int.MinValue;
        private int _lastSingleMedianRadius = -40000;
        private int[] _tempArray;
        private int[] cacheBlurSingle4;
        private int _lastBlurSingle4Radius = -40000;
        private int[] cacheG1;
        private float _lastRadiusF = -40000f;
        private byte[] _cieL;
        private byte[] _cieA;
        private byte[] _cieB;
        /// <summary>
        /// False until a full conversion finishes; a cancelled pass clears it so the half-filled
        /// arrays are redone next time.
        /// </summary>
        private bool _rgbToCieLabDone;
        private Bilateral2 _bila2;
        private byte[] _bilateralL;
        private byte[] _bilateralA;
        private byte[] _bilateralB;
        /// <summary>
        /// Plays the same role as _rgbToCieLabDone for the bilateral outputs.
        /// </summary>
        private bool _bilateralDone;

        public CacheBaseFilter(object propertyStorage) : base(propertyStorage)
        {
        }

        protected int[] CachedSingleMedian(int[] source, int width, int height, int radius, ProgressHandler progressCallback)
        {
            // Recomputes when no buffer exists or the radius changed; the buffer is allocated at
            // the first source's length and kept afterward.
            if (cacheSingleMedian == null || this._lastSingleMedianRadius != radius)
            {
                if (cacheSingleMedian == null)
                {
                    cacheSingleMedian = new int[source.Length];
                }
                // A true return means cancellation. The radius sentinel is reset so the partial
                // result is never served, and null signals the cancel to the caller.
                if (Median.ApplySingleChannel(source, cacheSingleMedian, width, height, radius, progressCallback))
                {
                    this._lastSingleMedianRadius = -40000;
                    return null;
                }
                this._lastSingleMedianRadius = radius;
            }
            return cacheSingleMedian;
        }

        protected int[] GetTempArray(int width, int height)
        {
            // Reallocated only when the pixel count changes, so two sizes with the same area share
            // the array; its contents are not cleared.
            if (this._tempArray == null || this._tempArray.Length != width * height)
            {
                this._tempArray = new int[width * height];
            }
            return this._tempArray;
        }

        protected void ResetCachedBlurSingle4()
        {
            // Forces the next CachedBlurSingle4 call to recompute unless that call also passes
            // radius -1.
            this._lastBlurSingle4Radius = -1;
        }

        protected int[] CachedBlurSingle4(int[] source, int width, int height, int radius)
        {
            // Unlike the median and fast-blur caches, this one also checks the pixel count and
            // reallocates on a size change.
            if (cacheBlurSingle4 == null || this._lastBlurSingle4Radius != radius || cacheBlurSingle4.Length != width * height)
            {
                if (cacheBlurSingle4 == null || cacheBlurSingle4.Length != width * height)
                {
                    cacheBlurSingle4 = new int[source.Length];
                }
                BinomialBlur.BlurSingle4(source, cacheBlurSingle4, width, height, radius);
                this._lastBlurSingle4Radius = radius;
            }
            return cacheBlurSingle4;
        }

        protected void ResetCachedFastBlur()
        {
            this._lastRadius = -1;
        }

        /// <summary>
        /// Blurs a copy of source in place inside the cache, leaving source untouched; the returned
        /// array is the cache itself, and progressCallback is not used.
        /// </summary>
        protected int[] CachedFastBlur(int[] source, int width, int height, int radius, ProgressHandler progressCallback)
        {
            if (cacheFast == null || this._lastRadius != radius)
            {
                if (cacheFast == null)
                {
                    cacheFast = new int[source.Length];
                }
                Array.Copy(source, 0, cacheFast, 0, source.Length);
                FastBlur.Blur(cacheFast, width, height, radius);
                this._lastRadius = radius;
            }
            return cacheFast;
        }

        /// <summary>
        /// Shares its cache with the overload above; here dest always ends up holding the blurred
        /// pixels, whether freshly computed or copied from the cache.
        /// </summary>
        protected int[] CachedFastBlur(int[] source, int[] dest, int width, int height, int radius, ProgressHandler progressCallback)
        {
            if (cacheFast == null || this._lastRadius != radius)
            {
                Array.Copy(source, 0, dest, 0, source.Length);
                FastBlur.Blur(dest, width, height, radius);
                if (cacheFast == null)
                {
                    cacheFast = new int[dest.Length];
                }
                Array.Copy(dest, 0, cacheFast, 0, dest.Length);
                this._lastRadius = radius;
            }
            else
            {
                Array.Copy(cacheFast, 0, dest, 0, dest.Length);
            }
            return cacheFast;
        }

        protected bool CachedGaussian1Blur(BitmapBase source, BitmapBase dest, float radius, ProgressHandler progressCallback)
        {
            if (cacheG1 == null || this._lastRadiusF != radius)
            {
                // On cancellation the radius is set to the sentinel and true is returned, so the
                // next call starts over; dest may be partly written.
                if (GaussianBlur.ConvertToGrayscaleAndBlur(source, dest, radius, progressCallback))
                {
                    this._lastRadiusF = -40000f;
                    return true;
                }
                if (cacheG1 == null)
                {
                    cacheG1 = new int[dest.Pixels.Length];
                }
                // Stores the finished dest pixels so a later hit can copy them back without
                // blurring.
                Array.Copy(dest.Pixels, 0, cacheG1, 0, dest.Pixels.Length);
                this._lastRadiusF = radius;
            }
            else
            {
                Array.Copy(cacheG1, 0, dest.Pixels, 0, dest.Pixels.Length);
            }
            return false;
        }

        protected bool HasCachedNoise(int width, int height, int z, int n)
        {
            // A noise buffer is valid only for the exact width, height, z and n it was generated
            // with.
            if (this.cachedNoise == null || n != noiseN || z != noiseZ || width != noiseWidth || height != noiseHeight)
            {
                return false;
            }
            return true;
        }

        protected byte[] GetCachedNoise(int width, int height, int z, int n, ProgressHandler progressCallback)
        {
            if (!HasCachedNoise(width, height, z, n))
            {
                int size = width * height;
                // Allocation depends only on size; a change of z or n alone rewrites the existing
                // buffer.
                if (cachedNoise == null || width != noiseWidth || height != noiseHeight)
                {
                    cachedNoise = new byte[size];
                    noiseWidth = width;
                    noiseHeight = height;
                }
                // Both steps use the longer side, so that side spans 4 noise units and the
                // sampling stays square; 800x600 gives 0.005 per pixel on both axes.
                int max = (width > height) ? width : height;
                float dx = 4.0f / max;
                float dy = 4.0f / max;
                int pos = 0;
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        if (progressCallback != null && pos % 2048 == 0 && progressCallback(this.UserInterface, pos * 100 / size, null))
                        {
                            // On cancel, noiseN and noiseZ are left as they were and null is
                            // returned.
                            return null;
                        }
                        // z shifts the sample horizontally, so different z values give different
                        // noise fields.
                        cachedNoise[pos] = (byte)Creations.Noise3Fast.NoiseFast2D(x * dx + z, y * dy, n);
                        pos++;
                    }
                }
                // The parameters are recorded only after every pixel has been generated.
                noiseN = n;
                noiseZ = z;
            }
            return cachedNoise;
        }

        protected bool CachedRGBToCieLAB(out byte[] LOut, out byte[] AOut, out byte[] BOut, int[] pixels, ProgressHandler progressCallback)
        {
            int len = pixels.Length;
            // Validity depends only on length and the done flag, so a different image of the same
            // size reuses the old conversion until ClearCache runs.
            if (_cieL == null || _cieL.Length != len || !_rgbToCieLabDone)
            {
                if (_cieL == null || _cieL.Length != len)
                {
                    _cieL = new byte[len];
                    _cieA = new byte[len];
                    _cieB = new byte[len];
                }
                for (int i = 0; i < len; i++)
                {
                    if (progressCallback != null && i % 2048 == 0 && progressCallback(this.UserInterface, i * 100 / len, null))
                    {
                        // Out parameters must be assigned on every path, so the half-filled arrays
                        // are returned along with the cancel signal.
                        LOut = _cieL;
                        AOut = _cieA;
                        BOut = _cieB;
                        _rgbToCieLabDone = false;
                        return true;
                    }
                    // Alpha is ignored; only the three color bytes are converted.
                    uint argb = (uint)pixels[i];
                    byte r = (byte)(argb >> 16);
                    byte g = (byte)(argb >> 8);
                    byte b = (byte)(argb);
                    byte L, A, B;
                    ColorHelper.CIELabFromRGB(r, g, b, out L, out A, out B);
                    _cieL[i] = L;
                    _cieA[i] = A;
                    _cieB[i] = B;
                }
                _rgbToCieLabDone = true;
            }
            LOut = _cieL;
            AOut = _cieA;
            BOut = _cieB;
            return false;
        }

        protected bool CachedBilateral(out byte[] LOut, out byte[] AOut, out byte[] BOut, byte[] LIn, byte[] AIn, byte[] BIn, ProgressHandler progressCallback, double radius, double strength, int width, int height)
        {
            // Recomputes when either sigma or the size differs from the last Init, or when the
            // previous pass did not finish; the input channels themselves are not compared.
            if (_bila2 == null || _bila2.SpatialSigma != radius || _bila2.RangeSigma != strength || _bila2.Width != width || _bila2.Height != height || !_bilateralDone)
            {
                if (_bila2 == null)
                {
                    _bila2 = new Bilateral2();
                }
                _bila2.Init(height, width, 3, radius, strength);

                int len = LIn.Length;
                if (_bilateralL == null || _bilateralL.Length != len)
                {
                    _bilateralL = new byte[len];
                    _bilateralA = new byte[len];
                    _bilateralB = new byte[len];
                }

                // Assigned before filtering so they are set even when a channel pass is cancelled.
                LOut = _bilateralL;
                AOut = _bilateralA;
                BOut = _bilateralB;

                // Channels run in L, A, B order; a cancel in any of them returns true at once and
                // leaves later channels stale.
                if (_bila2.Filter(_bilateralL, LIn, progressCallback, 8, 0))
                {
                    _bilateralDone = false;
                    return true;
                }
                if (_bila2.Filter(_bilateralA, AIn, progressCallback, 8, 0))
                {
                    _bilateralDone = false;
                    return true;
                }
                if (_bila2.Filter(_bilateralB, BIn, progressCallback, 8, 0))
                {
                    _bilateralDone = false;
                    return true;
                }
                _bilateralDone = true;
                return false;
            }
            else
            {
                LOut = _bilateralL;
                AOut = _bilateralA;
                BOut = _bilateralB;
                return false;
            }
        }

        public override void ClearCache()
        {
            // Nulling the buffers is enough to invalidate each cache, because every check above
            // treats a null buffer as a miss; the radius and done fields are left as they are.
            base.ClearCache();
            this.cacheFast = null;
            this.cachedNoise = null;
            this.cacheSingleMedian = null;
            this.cacheBlurSingle4 = null;
            this.cacheG1 = null;
            this._cieL = null;
            this._cieA = null;
            this._cieB = null;
            this._bila2 = null;
            this._bilateralL = null;
            this._bilateralA = null;
            this._bilateralB = null;
        }
    }
}
