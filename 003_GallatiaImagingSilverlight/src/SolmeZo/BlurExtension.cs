/*
 * Blurs an ARGB pixel array in place with a separable three-pixel box filter and darkens it
 * slightly on each pass, so repeated calls fade the content. A horizontal pass over rows runs
 * first, then a vertical pass over columns. Each pass keeps running channel sums in local
 * variables, so the array can be overwritten while it is being read. An instance starts one worker
 * set per pass on a bitmap's pixel array, and BlurAndFadeMultithreaded releases each set and waits
 * for it before starting the next. The static Blur runs both passes on one thread, and the
 * low-quality variants may jump over runs of black pixels.
 */
using System.Threading;

using Image = System.Windows.Media.Imaging.WriteableBitmap;

namespace SolmeZo
{
    public class BlurExtension
    {
        private const int BLUR_KERNEL_SIZE = 3;
        /// <summary>
        /// Three 8-bit values sum to at most 765, so each channel segment of the lookup table gets
        /// 768 slots.
        /// </summary>
        private const int MAX_COLOR_SUM = 256 * BLUR_KERNEL_SIZE;
        /// <summary>
        /// Low-quality passes jump this many pixels at once, and SKIP_MOD keeps the rotating skip
        /// offset within 0..7.
        /// </summary>
        private const int SKIP_STEP = 8;
        private const int SKIP_MOD = 7;
        /// <summary>
        /// Added to the divisor 3 so that a window maps slightly below its mean, e.g. three 255s
        /// sum to 765 and give 765/3.06 = 250.
        /// </summary>
        private const double FADE_AMOUNT = 0.06;

        /// <summary>
        /// These rotate through 0..7 with each low-quality call, and skipping starts only at or
        /// past this offset into a row or column.
        /// </summary>
        int _xToStartSkippingFrom;
        int _yToStartSkippingFrom;

        /// <summary>
        /// Holds three 768-entry segments for red, green and blue, filled once by InitIfNeeded and
        /// shared by all instances.
        /// </summary>
        static int[] _blurFadeLookup;

        static bool _isInitialized;

        /// <summary>
        /// The worker threads read this at the start of each job to choose between the exact
        /// variants and the skipping ones.
        /// </summary>
        public bool HighQuality = true;

        /// <summary>
        /// One entry per thread: horizontal entries own a band of rows [Start, End) and vertical
        /// entries own a band of columns.
        /// </summary>
        ThreadData[] _horizData;
        ThreadData[] _vertData;

        int[] _pixels;
        int _width;
        int _height;

        int _threadCount = 2; 

        /// <summary>
        /// Per-worker handshake in which StartWork releases one pass over the band and
        /// WorkCompleted reports that it has finished.
        /// </summary>
        class ThreadData
        {
            public Thread Thread;
            public AutoResetEvent StartWork;
            public AutoResetEvent WorkCompleted;
            public int Start;
            public int End;
        }

        public static void InitIfNeeded()
        {
            if (_isInitialized) return;
            
            // The array holds 256*3*3 = 2304 slots, which equals the three 768-slot segments
            // filled below.
            _blurFadeLookup = new int[256 * BLUR_KERNEL_SIZE * BLUR_KERNEL_SIZE];
            for (int i = 0; i < MAX_COLOR_SUM; i++)
            {
                // Each entry is sum/3.06 truncated and shifted into its channel position, e.g. a
                // red sum of 300 stores 98 << 16. The blue segment also carries alpha 255, so
                // ORing one entry from each segment gives a complete opaque pixel.
                _blurFadeLookup[i] = ((int) ((i / (BLUR_KERNEL_SIZE + FADE_AMOUNT)))) << 16;
                _blurFadeLookup[i + MAX_COLOR_SUM] = ((int)((i / (BLUR_KERNEL_SIZE + FADE_AMOUNT)))) << 8;
                _blurFadeLookup[i + MAX_COLOR_SUM * 2] = (int)((i / (BLUR_KERNEL_SIZE + FADE_AMOUNT))) + unchecked((int)0xFF000000);
            }

            _isInitialized = true;
        }

        public BlurExtension(Image bitmap, int threadCount)
        {
            InitIfNeeded();

            _threadCount = threadCount;
            _horizData = new ThreadData[_threadCount];
            _vertData = new ThreadData[_threadCount];

            _pixels = bitmap.Pixels;
            _width = bitmap.PixelWidth;
            _height = bitmap.PixelHeight;

            // Bands are height/threadCount rows and width/threadCount columns, e.g. height 100
            // with 3 threads gives rows 0-33, 33-66 and 66-100 once the last band is widened
            // below.
            int yBlockSize = (_height / _threadCount);
            int yStart = 0;

            int xBlockSize = (_width / _threadCount);
            int xStart = 0;

            for (int i = 0; i < _threadCount; i++)
            {
                _horizData[i] = new ThreadData();
                _horizData[i].Start = yStart;
                yStart += yBlockSize;
                _horizData[i].End = yStart;
                _horizData[i].StartWork = new AutoResetEvent(false);
                _horizData[i].WorkCompleted = new AutoResetEvent(false);
                _horizData[i].Thread = new Thread(new ParameterizedThreadStart(this.HorizBlurFadeThread));
                // The index is passed so the worker can find its own ThreadData, and that slot is
                // filled before the thread starts.
                _horizData[i].Thread.Start(i);

                _vertData[i] = new ThreadData();
                _vertData[i].Start = xStart;
                xStart += xBlockSize;
                _vertData[i].End = xStart;
                _vertData[i].StartWork = new AutoResetEvent(false);
                _vertData[i].WorkCompleted = new AutoResetEvent(false);
                _vertData[i].Thread = new Thread(new ParameterizedThreadStart(this.VertBlurFadeThread));
                _vertData[i].Thread.Start(i);
            }

            // The last bands absorb the rows and columns lost to integer division.
            _horizData[_threadCount - 1].End = _height;
            _vertData[_threadCount - 1].End = _width;
        }

        /// <summary>
        /// Every horizontal band must finish before any vertical band starts, because a column pass
        /// reads rows from all bands. Bands within one pass touch disjoint rows or columns, so they
        /// run in parallel.
        /// </summary>
        public void BlurAndFadeMultithreaded()
        {
            for (int i = 0; i < _threadCount; i++) _horizData[i].StartWork.Set();
            for (int i = 0; i < _threadCount; i++) _horizData[i].WorkCompleted.WaitOne();

            for (int i = 0; i < _threadCount; i++) _vertData[i].StartWork.Set();
            for (int i = 0; i < _threadCount; i++) _vertData[i].WorkCompleted.WaitOne();
        }

        bool _mustExit = false;
        
        void HorizBlurFadeThread(object obj)
        {
            int i = (int) obj;
            ThreadData d = _horizData[i];
            while (!_mustExit)
            {
                // The one-second timeout lets the loop recheck _mustExit, so after Shutdown an
                // idle worker ends within about a second.
                if (d.StartWork.WaitOne(1000))
                {
                    if (HighQuality)
                        BlurAndFadeHoriz(_pixels, _width, _height, d.Start, d.End);
                    else
                        BlurAndFadeHorizLowQuality(_pixels, _width, _height, d.Start, d.End);

                    d.WorkCompleted.Set();
                }
            }
        }

        void VertBlurFadeThread(object obj)
        {
            int i = (int)obj;
            ThreadData d = _vertData[i];
            while (!_mustExit)
            {
                if (d.StartWork.WaitOne(1000))
                {
                    if (HighQuality)
                        BlurAndFadeVert(_pixels, _width, _height, d.Start, d.End);
                    else
                        BlurAndFadeVertLowQuality(_pixels, _width, _height, d.Start, d.End);

                    d.WorkCompleted.Set();
                }
            }
        }

        /// <summary>
        /// Only sets the flag and does not wait, and workers end after their next wait times out.
        /// </summary>
        public void Shutdown()
        {
            _mustExit = true;
        }

        /// <summary>
        /// Runs both passes over the whole image on the calling thread and needs no instance.
        /// </summary>
        public static void Blur(int[] pixels, int width, int height)
        {
            InitIfNeeded();

            BlurAndFadeHoriz(pixels, width, height, 0, height);
            BlurAndFadeVert(pixels, width, height, 0, width);
        }

        public void BlurAndFadeVertLowQuality(int[] pixels, int width, int height, int startX, int endX)
        {
            // Advances the rotating offset by one on each call, cycling through 0..7.
            _yToStartSkippingFrom = ((++_yToStartSkippingFrom) % SKIP_STEP) & SKIP_MOD;

            for (int x = startX; x < endX; x++)
            {
                int start = x;
                int col = pixels[start];

                int col1_R = (col >> 16) & 255;
                int col1_G = (col >> 8) & 255;
                int col1_B = (col) & 255;

                int col0_R = 0, col0_G = 0, col0_B = 0;
                int orgCol_R = col1_R;
                int orgCol_G = col1_G;
                int orgCol_B = col1_B;

                col1_G += MAX_COLOR_SUM;
                col1_B += MAX_COLOR_SUM * 2;

                col = pixels[start + width];

                int col2_R = (col >> 16) & 255;
                int col2_G = (col >> 8) & 255;
                int col2_B = (col) & 255;

                col1_R += col2_R;
                col1_G += col2_G;
                col1_B += col2_B;

                for (int y = 1; y < height - 1; y++)
                {
                    start += width;

                    col = pixels[start + width];

                    int newCol_R = (col >> 16) & 255;
                    int newCol_G = (col >> 8) & 255;
                    int newCol_B = (col) & 255;

                    col1_R += newCol_R - col0_R;
                    col1_G += newCol_G - col0_G;
                    col1_B += newCol_B - col0_B;

                    col0_R = orgCol_R;
                    col0_G = orgCol_G;
                    col0_B = orgCol_B;

                    orgCol_R = col2_R;
                    orgCol_G = col2_G;
                    orgCol_B = col2_B;

                    col2_R = newCol_R;
                    col2_G = newCol_G;
                    col2_B = newCol_B;

                    // A zero red sum in the window writes opaque black. If the pixel SKIP_STEP
                    // rows further down also has zero RGB and y has reached the rotating offset,
                    // the next SKIP_STEP rows are left unwritten and the scan jumps ahead.
                    if (col1_R == 0)
                    {
                        pixels[start] = unchecked((int)0xFF000000);
                        if ((y + SKIP_STEP < height) && ((pixels[start + SKIP_STEP * width] & 0xffffff) == 0) && y >= _yToStartSkippingFrom)
                        {
                            start += SKIP_STEP * width;
                            y += SKIP_STEP;
                        }
                    }
                    else
                    {
                        pixels[start] = _blurFadeLookup[col1_R] | _blurFadeLookup[col1_G] | _blurFadeLookup[col1_B];
                    }
                }
            }
        }

        public static void BlurAndFadeVert(int[] pixels, int width, int height, int startX, int endX)
        {
            for (int x = startX; x < endX; x++)
            {
                // start walks down column x in steps of width, and rows 0 and height-1 are read
                // but never written.
                int start = x;
                int col = pixels[start];

                int col1_R = (col >> 16) & 255;
                int col1_G = (col >> 8) & 255;
                int col1_B = (col) & 255;

                int col0_R = 0, col0_G = 0, col0_B = 0;
                int orgCol_R = col1_R;
                int orgCol_G = col1_G;
                int orgCol_B = col1_B;

                // These offsets place the green and blue sums in their table segments, and later
                // additions and subtractions of channel values leave them intact.
                col1_G += MAX_COLOR_SUM;
                col1_B += MAX_COLOR_SUM * 2;

                col = pixels[start + width];

                int col2_R = (col >> 16) & 255;
                int col2_G = (col >> 8) & 255;
                int col2_B = (col) & 255;

                col1_R += col2_R;
                col1_G += col2_G;
                col1_B += col2_B;

                // This is the same three-pixel sliding window as in the horizontal pass, moved one
                // row at a time.
                for (int y = 1; y < height - 1; y++)
                {
                    start += width;

                    col = pixels[start + width];

                    int newCol_R = (col >> 16) & 255;
                    int newCol_G = (col >> 8) & 255;
                    int newCol_B = (col) & 255;

                    col1_R += newCol_R - col0_R;
                    col1_G += newCol_G - col0_G;
                    col1_B += newCol_B - col0_B;

                    col0_R = orgCol_R;
                    col0_G = orgCol_G;
                    col0_B = orgCol_B;

                    orgCol_R = col2_R;
                    orgCol_G = col2_G;
                    orgCol_B = col2_B;

                    col2_R = newCol_R;
                    col2_G = newCol_G;
                    col2_B = newCol_B;

                    // One lookup per channel is ORed into the result, and the blue segment
                    // supplies the alpha.
                    pixels[start] = _blurFadeLookup[col1_R] | _blurFadeLookup[col1_G] | _blurFadeLookup[col1_B];
                }
            }
        }

        public static void BlurAndFadeHoriz(int[] pixels, int width, int height, int startY, int endY)
        {
            // Rows are contiguous, so start advances through the band without being recomputed per
            // row.
            int start = startY * width;

            for (int y = startY; y < endY; y++)
            {
                int col = pixels[start];

                int col1_R = (col >> 16) & 255;
                int col1_G = (col >> 8) & 255;
                int col1_B = (col) & 255;

                // The window is primed with pixels 0 and 1 and an implicit zero before pixel 0.
                int col0_R = 0, col0_G = 0, col0_B = 0;
                int orgCol_R = col1_R;
                int orgCol_G = col1_G;
                int orgCol_B = col1_B;

                col1_G += MAX_COLOR_SUM;
                col1_B += MAX_COLOR_SUM * 2;

                col = pixels[start + 1];

                int col2_R = (col >> 16) & 255;
                int col2_G = (col >> 8) & 255;
                int col2_B = (col) & 255;

                col1_R += col2_R;
                col1_G += col2_G;
                col1_B += col2_B;

                // Each step adds the pixel entering on the right and drops the one leaving: at x=1
                // the sum becomes p0+p1+p2 (col0 is still 0), then col0, orgCol and col2 shift to
                // p0, p1 and p2, and at x=2 it becomes p1+p2+p3. The shifted copies keep the
                // original values, so writing pixels[start] never disturbs a later sum.
                for (int x = 1; x < width - 1; x++)
                {
                    start++;
                    col = pixels[start + 1];

                    int newCol_R = (col >> 16) & 255;
                    int newCol_G = (col >> 8) & 255;
                    int newCol_B = (col) & 255;

                    col1_R += newCol_R - col0_R;
                    col1_G += newCol_G - col0_G;
                    col1_B += newCol_B - col0_B;

                    col0_R = orgCol_R;
                    col0_G = orgCol_G;
                    col0_B = orgCol_B;

                    orgCol_R = col2_R;
                    orgCol_G = col2_G;
                    orgCol_B = col2_B;

                    col2_R = newCol_R;
                    col2_G = newCol_G;
                    col2_B = newCol_B;

                    pixels[start] = _blurFadeLookup[col1_R] | _blurFadeLookup[col1_G] | _blurFadeLookup[col1_B];
                }

                // After writing columns 1..width-2, start sits width-2 past the row start, and
                // adding 2 moves it to the first pixel of the next row.
                start += 2;
            }
        }

        public void BlurAndFadeHorizLowQuality(int[] pixels, int width, int height, int startY, int endY)
        {
            // Advances the rotating column offset by one on each call, cycling through 0..7.
            _xToStartSkippingFrom = ((++_xToStartSkippingFrom) % SKIP_STEP) & SKIP_MOD;
            int start = startY * width;
            for (int y = startY; y < endY; y++)
            {
                // Recomputed from y on every row, so jumps taken inside a row do not shift the
                // next row.
                start = y * width;

                int col = pixels[start];

                int col1_R = (col >> 16) & 255;
                int col1_G = (col >> 8) & 255;
                int col1_B = (col) & 255;

                int col0_R = 0, col0_G = 0, col0_B = 0;
                int orgCol_R = col1_R;
                int orgCol_G = col1_G;
                int orgCol_B = col1_B;

                col1_G += MAX_COLOR_SUM;
                col1_B += MAX_COLOR_SUM * 2;

                col = pixels[start + 1];

                int col2_R = (col >> 16) & 255;
                int col2_G = (col >> 8) & 255;
                int col2_B = (col) & 255;

                col1_R += col2_R;
                col1_G += col2_G;
                col1_B += col2_B;

                for (int x = 1; x < width - 1; x++)
                {
                    start++;
                    col = pixels[start + 1];

                    int newCol_R = (col >> 16) & 255;
                    int newCol_G = (col >> 8) & 255;
                    int newCol_B = (col) & 255;

                    col1_R += newCol_R - col0_R;
                    col1_G += newCol_G - col0_G;
                    col1_B += newCol_B - col0_B;

                    col0_R = orgCol_R;
                    col0_G = orgCol_G;
                    col0_B = orgCol_B;

                    orgCol_R = col2_R;
                    orgCol_G = col2_G;
                    orgCol_B = col2_B;

                    col2_R = newCol_R;
                    col2_G = newCol_G;
                    col2_B = newCol_B;

                    if (col1_B == 0)
                    {
                        pixels[start] = unchecked((int)0xFF000000);
                        // If the pixel SKIP_STEP columns to the right has zero RGB and x has
                        // reached the rotating offset, the columns in between are left unwritten
                        // and the scan jumps ahead.
                        if ((x + SKIP_STEP < width) && ((pixels[start + SKIP_STEP] & 0xffffff) == 0) && x >= _xToStartSkippingFrom)
                        {
                            start += SKIP_STEP;
                            x += SKIP_STEP;
                        }
                    }
                    else
                    {
                        pixels[start] = _blurFadeLookup[col1_R] | _blurFadeLookup[col1_G] | _blurFadeLookup[col1_B];
                    }
                }
            }
        }
    }
}
