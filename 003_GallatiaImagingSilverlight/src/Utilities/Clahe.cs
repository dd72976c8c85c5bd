/*
 * Applies contrast-limited adaptive histogram equalisation to an ARGB pixel array in place. For
 * each pixel, a 256-bin histogram of gray levels in a square window slides along the row, is
 * clipped to a limit derived from slope, and its cumulative distribution gives the new gray level.
 * Each pixel's channels are then scaled by new gray over old gray.
 */
namespace Gallatia.Imaging.Silverlight.Utilities
{
	public class Clahe
	{
		private ProgressData _progressData = new ProgressData { PhaseCompleted = true };
		int[] dst;
		int[] gray;

		public void Filter(int[] pixels, int width, int height, int blockRadius, float slope, ProgressHandler progress)
		{
			// Only the first call allocates the buffers and fills gray through
			// Saturation.DesaturateInBlueChannel, and later calls reuse those gray values.
			if (dst == null) {
				gray = new int[pixels.Length];
				dst = new int[pixels.Length];
				Saturation.DesaturateInBlueChannel (pixels, gray);
			}
			var histogram = new int[256];
			var histClip = new int[256];

			for (int y = 0; y < height; y++) {
				// Progress is reported every eighth row, and if the handler returns true the rows
				// not yet reached stay unchanged.
				if (progress != null && (y & 7) == 0 && progress (null, y * 100 / height, _progressData))
					return;
				int yMin = y - blockRadius;
				if (yMin < 0)
					yMin = 0;
				int yMax = y + blockRadius + 1;
				if (yMax > height)
					yMax = height;
				int nBlockRows = yMax - yMin;
				// Accumulate first block of each line.
				int xRadius = blockRadius;
				if (xRadius > width - 1)
					xRadius = width - 1;

				System.Array.Clear (histogram, 0, 256);
				System.Array.Clear (histClip, 0, 256);
				for (int iy = yMin; iy < yMax; iy++) {
					for (int ix = 0; ix < xRadius; ix++) {
						histogram [gray [iy * width + ix]]++;
					}
				}
				for (int x = 0; x < width; x++) {
					int value = gray [y * width + x];

					// Add block on the right (unless we are at the start of a row).
                    int xMin = x - blockRadius;
                    if (xMin < 0)
                        xMin = 0;
					int xMax = x + blockRadius + 1;
					int blockRowW = (width < xMax ? width : xMax) - xMin;
					int nBlockPixels = nBlockRows * blockRowW;
					// For example, slope 3 with a full 127x127 window (radius 63) gives
					// 3*16129/255 + 0.5 = 190.25, so each bin is clipped to 190.
					int clipLimit = (int)(slope * nBlockPixels / 255f + 0.5f); // Normalize limit according to bin count
					// Slides the window by dropping the column that left on the left and adding
					// the one entering on the right, and once xMax passes the row end nothing is
					// added.
					if (xMin > 0) {
						int leftX = xMin - 1;
						for (int iy = yMin; iy < yMax; iy++)
							histogram [gray [iy * width + leftX]]--;
					}
					if (xMax <= width) {
						int rightX = xMax - 1;
						for (int iy = yMin; iy < yMax; iy++)
							histogram [gray [iy * width + rightX]]++;
					}

					// Histogram clipping.
					System.Array.Copy (histogram, 0, histClip, 0, histogram.Length);
					int previousExcess, excess = 0;
					// Repeats until a pass finds the same excess as the one before it. E.g. an
					// excess of 600 adds 2 to every bin and leaves 88, and since 255/88 = 2, bins
					// 0, 2, 4 and so on get one more.
					do {
						previousExcess = excess;
						excess = 0;
						for (int i = 0; i <= 255; i++) {
							int diff = histClip [i] - clipLimit;
							if (diff > 0) {
								excess += diff;
								histClip [i] = clipLimit;
							}
						}
						// handle excess by distributing it into affected bins
						int extra = excess >> 8; // redistribution bin increment
						int remaining = excess & 0xFF; // remaining arbitrary pixels to distribute
						for (int i = 0; i <= 255; i++) // redistribute counts
							histClip [i] += extra;
						if (remaining != 0) // if count number does not divide by bin number
						{
							int redistEach = 255 / remaining; // redistribute count
							for (int i = 0; i <= 255; i += redistEach) // count
								histClip [i]++;
						}
					}
					while (excess != previousExcess);

					// Normalize histogram utilizing CDF.
					int hMin = 255;
					// Finds the first nonempty bin, or 255 if bins 0..254 are empty, and setting
					// hMin ends the loop.
					for (int i = 0; i < hMin; i++)
						if (histClip [i] != 0) {
							hMin = i;
						}
					int cdf = 0;
					for (int i = hMin; i <= value; i++)
						cdf += histClip [i];
					int cdfMax = cdf;
					for (int i = value + 1; i <= 255; i++)
						cdfMax += histClip [i];

					int cdfMin = histClip [hMin];
					// Maps the clipped CDF at the pixel's gray level onto 0..255, counted from the
					// lowest used bin, and a flat distribution keeps the old value.
					dst [y * width + x] = cdfMax == cdfMin ? value : (cdf - cdfMin) * 255 / (cdfMax - cdfMin);
				}
				// This row of dst is complete, and later rows read only gray, so pixels can be
				// overwritten now.
				int y0 = y * width;
				for (int x = 0; x < width; x++) {
					int i = y0 + x;
					int pix = pixels [i];
					int newGray = dst [i];
					int oldGray = gray [i];
					// Treats black as 1 to avoid dividing by zero.
					if (oldGray == 0)
						oldGray = 1;
                    // Scaling each channel by newGray/oldGray keeps their ratios unless clamping
                    // below cuts one off, and alpha is set to opaque.
                    int pixR = newGray * ((pix >> 16) & 255) / oldGray;
                    int pixG = newGray * ((pix >> 8) & 255) / oldGray;
                    int pixB = newGray * ((pix >> 0) & 255) / oldGray;
                    if (pixR < 0)
                        pixR = 0;
                    else if (pixR > 255)
                        pixR = 255;
                    if (pixG < 0)
                        pixG = 0;
                    else if (pixG > 255)
						pixG = 255;
                    if (pixB < 0)
                        pixB = 0;
					else if (pixB > 255)
						pixB = 255;
					pixels [i] = unchecked((int)0xff000000) | pixR << 16 | pixG << 8 | pixB;
				}
			}
		}
	}
}
