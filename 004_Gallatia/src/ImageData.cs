/*
 * The picture being edited: the committed picture and a working copy of the same size that tools
 * draw on (BeginDraw/EndDraw). CommitIfNeeded makes what was drawn an undo step and merges it into
 * the committed picture through the selection. Filters are applied through ApplyFilter; Undo and Redo
 * swap whole pictures, so a filter that changed the size is taken back too.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;
using Gallatia.Brushes;
using Gallatia.Imaging;
using Gallatia.Imaging.Silverlight;
using Gallatia.Utilities;

namespace Gallatia
{
    public class ImageData
    {
        public delegate void ImageChangedHandler(WriteableBitmap newImage);
        public event ImageChangedHandler ImageChanged;

        /// <summary>
        /// This is 134,217,728 bytes; at 4 bytes a pixel a 1024 x 768 picture costs 3,145,728
        /// bytes, so about 42 undo steps of that size fit.
        /// </summary>
        private const int HISTORY_BUDGET_BYTES = 128 * 1024 * 1024;

        /// <summary>
        /// Both surfaces are replaced, not changed in place, by Undo, Redo and size-changing
        /// filters, so a surface taken earlier from CommitSurface, PreviewSurface or BeginDraw no
        /// longer shows the picture after those calls.
        /// </summary>
        private SilverlightBitmap _commitSurface;
        private SilverlightBitmap _previewSurface;
        private readonly Selection _selection = new Selection();
        private readonly List<HistoryItem> _undo = new List<HistoryItem>();
        private readonly List<HistoryItem> _redo = new List<HistoryItem>();
        /// <summary>
        /// Counts nested BeginDraw calls, so that only the outermost EndDraw invalidates the
        /// working bitmap.
        /// </summary>
        private int _drawDepth = 0;
        /// <summary>
        /// Set by BeginDraw, even if nothing is drawn. Cleared whenever the working picture is
        /// merged or rebuilt. While it is false, CommitIfNeeded does nothing.
        /// </summary>
        private bool _isDirty = false;

        public FrameworkElement PreviewElement { get; set; }
        public FrameworkElement CommitElement { get; set; }

        public ImageData(WriteableBitmap bitmap)
        {
            _commitSurface = new SilverlightBitmap(bitmap);
            // The working copy has its own pixels, so strokes leave the committed picture
            // unchanged until a merge.
            _previewSurface = CopyOf(_commitSurface);
        }

        public Selection Selection
        {
            get { return _selection; }
        }

        public int Width
        {
            get { return _commitSurface.Width; }
        }

        public int Height
        {
            get { return _commitSurface.Height; }
        }

        public SilverlightBitmap CommitSurface
        {
            get { return _commitSurface; }
        }

        public SilverlightBitmap PreviewSurface
        {
            get { return _previewSurface; }
        }

        /// <summary>
        /// Hands out the committed surface itself, so writes through it change the picture without
        /// an undo step.
        /// </summary>
        public IBitmap GetData()
        {
            return _commitSurface;
        }

        public SilverlightBitmap BeginDraw()
        {
            _drawDepth++;
            _isDirty = true;
            return _previewSurface;
        }

        public void EndDraw()
        {
            // Calls pair with BeginDraw. When the depth is back to 0, the working bitmap is
            // invalidated once for the whole nested draw.
            _drawDepth--;
            if (_drawDepth == 0)
            {
                _previewSurface.Bitmap.Invalidate();
            }
        }

        public void CommitIfNeeded()
        {
            if (!_isDirty)
                return;

            // The undo step is taken before the merge, so it holds the picture as it was before
            // the strokes.
            AddHistory(new HistoryItem());
            MergePreviewIntoCommit();
            RaiseImageChanged();
        }

        public void ApplyFilter(IFilter filter, SilverlightBitmap result)
        {
            // With no precomputed result, the filter runs here on the committed picture. A null
            // from the filter leaves everything as it was, with no history entry.
            if (result == null)
            {
                result = (SilverlightBitmap)filter.Apply(_commitSurface, null);
                if (result == null)
                    return;
            }

            // The snapshot is taken before the change, and the filter's name becomes the undo
            // title.
            AddHistory(new HistoryItem() { Title = filter.Name });
            if (filter.ChangesImageDimensions)
            {
                // A new size cannot go through the working picture or the selection mask, so the
                // result replaces the committed picture outright and the working copy is rebuilt
                // from it.
                _commitSurface = result;
                _previewSurface = CopyOf(_commitSurface);
                _isDirty = false;
            }
            else
            {
                // Going through the working picture lets MergePreviewIntoCommit limit the filter
                // to the selection. This requires the result to hold at least as many pixels as
                // the working picture.
                Array.Copy(result.Pixels, _previewSurface.Pixels, _previewSurface.Pixels.Length);
                MergePreviewIntoCommit();
            }
            RaiseImageChanged();
        }

        public bool CanUndo()
        {
            return _undo.Count > 0;
        }

        public bool CanRedo()
        {
            return _redo.Count > 0;
        }

        public string GetUndoTitle()
        {
            // With nothing to undo or redo, these two methods give an empty title.
            return _undo.Count > 0 ? _undo[_undo.Count - 1].Title : string.Empty;
        }

        public string GetRedoTitle()
        {
            return _redo.Count > 0 ? _redo[_redo.Count - 1].Title : string.Empty;
        }

        public void Undo()
        {
            // Undo and Redo share SwapHistory and differ only in which list is popped and which is
            // pushed.
            SwapHistory(_undo, _redo);
        }

        public void Redo()
        {
            SwapHistory(_redo, _undo);
        }

        public void DrawBrushOnOpacityMask(Point from, Point to, PaintBrushFace brush, bool addToSelection)
        {
            WriteableBitmap mask = _selection.OpacityMask;
            int[] pixels = mask.Pixels;
            int width = mask.PixelWidth;
            int height = mask.PixelHeight;
            double dx = to.X - from.X;
            double dy = to.Y - from.Y;
            // Dabs are spaced a quarter of the brush width apart, but at least 1 px. For a 20 px
            // brush going from (0,0) to (30,40), the step is 5 and the length 50, so count is 10
            // and 11 dabs are stamped at t = 0, 0.1, ..., 1.
            double step = Math.Max(1.0, brush.Width / 4.0);
            int count = (int)Math.Ceiling(Math.Sqrt(dx * dx + dy * dy) / step);

            for (int k = 0; k <= count; k++)
            {
                // With zero length the count is 0, and this avoids dividing by zero: one dab is
                // stamped at the start point.
                double t = (count == 0) ? 0.0 : (double)k / count;
                // Each dab is centred on its point, rounded to whole pixels.
                int left = (int)Math.Round(from.X + dx * t - brush.Width * 0.5);
                int top = (int)Math.Round(from.Y + dy * t - brush.Height * 0.5);
                for (int y = 0; y < brush.Height; y++)
                {
                    int py = top + y;
                    // Rows and columns outside the mask are skipped, so a dab may hang over the
                    // edge.
                    if (py < 0 || py >= height)
                        continue;
                    for (int x = 0; x < brush.Width; x++)
                    {
                        int px = left + x;
                        if (px < 0 || px >= width)
                            continue;
                        int index = py * width + px;
                        // The mask's alpha sits in the top byte of each pixel.
                        int alpha = (pixels[index] >> 24) & 0xFF;
                        int dab = brush.Alpha[y * brush.Width + x];
                        // Adding takes the union: 128 with a dab of 128 gives 128 + 128*127/255 =
                        // 191. Removing scales alpha down: 128*(255-128)/255 = 63. Integer
                        // division truncates.
                        alpha = addToSelection ? alpha + dab * (255 - alpha) / 255 : alpha * (255 - dab) / 255;
                        pixels[index] = BrushStore.SelectionPixel(alpha);
                    }
                }
                // The bounds grow by each dab's full rectangle, including any part that fell
                // outside the mask.
                _selection.AddRectToOpacityMaskBounds(new Rect(left, top, brush.Width, brush.Height));
            }
            // Invalidated once, after all dabs.
            mask.Invalidate();
        }

        private void AddHistory(HistoryItem item)
        {
            // A copy, because later merges write into the committed pixels.
            item.Image = CopyOf(_commitSurface);
            item.ApproximateSizeBytes = Width * Height * 4;
            _undo.Add(item);
            // Any new step makes the redo entries unreachable.
            _redo.Clear();

            int total = 0;
            // Walks from newest to oldest, adding up sizes. The first item that pushes the total
            // past the budget is dropped together with everything older. The newest item is always
            // kept, even alone over budget. With 3,145,728-byte steps, the 43rd newest brings
            // 135,266,304 bytes, so 42 remain.
            for (int i = _undo.Count - 1; i >= 0; i--)
            {
                total += _undo[i].ApproximateSizeBytes;
                if (total > HISTORY_BUDGET_BYTES && i < _undo.Count - 1)
                {
                    _undo.RemoveRange(0, i + 1);
                    break;
                }
            }
        }

        private void SwapHistory(List<HistoryItem> from, List<HistoryItem> to)
        {
            if (from.Count == 0)
                return;

            // The popped picture becomes the committed one. The current committed surface goes
            // onto the other list unchanged, under the same title, so that GetUndoTitle and
            // GetRedoTitle name the same action either way.
            HistoryItem item = from[from.Count - 1];
            from.RemoveAt(from.Count - 1);
            to.Add(new HistoryItem() { Title = item.Title, Image = _commitSurface, ApproximateSizeBytes = Width * Height * 4 });
            _commitSurface = item.Image;
            _previewSurface = CopyOf(_commitSurface);
            // The working copy is rebuilt from the restored picture, so uncommitted drawing is
            // discarded.
            _isDirty = false;
            RaiseImageChanged();
        }

        /// <summary>
        /// Takes the working picture into the committed one, wholly or through the selection mask's
        /// alpha, then starts the working picture again from the result.
        /// </summary>
        private void MergePreviewIntoCommit()
        {
            int[] commit = _commitSurface.Pixels;
            int[] preview = _previewSurface.Pixels;
            // With an opacity-mask selection, mask alpha 255 takes the working pixel, 0 keeps the
            // committed one, and values in between blend the two. Any other selection type takes
            // the whole working picture.
            if (_selection.Type == SelectionType.OpacityMask)
            {
                int[] mask = _selection.OpacityMask.Pixels;
                for (int i = 0; i < commit.Length; i++)
                {
                    int alpha = (mask[i] >> 24) & 0xFF;
                    if (alpha == 255)
                        commit[i] = preview[i];
                    else if (alpha > 0)
                        commit[i] = Mix(commit[i], preview[i], alpha);
                }
                // Copying back makes the working picture equal the committed one, which drops
                // strokes made outside the selection.
                Array.Copy(commit, preview, commit.Length);
            }
            else
            {
                Array.Copy(preview, commit, commit.Length);
            }
            _commitSurface.Bitmap.Invalidate();
            _previewSurface.Bitmap.Invalidate();
            _isDirty = false;
        }

        private static int Mix(int under, int over, int alpha)
        {
            // Each of the four bytes, alpha included, is blended linearly: u = 200, o = 100 and
            // alpha 51 give 200 + (-100*51)/255 = 180. The change never exceeds |o - u|, so each
            // byte stays within 0..255.
            int result = 0;
            for (int shift = 0; shift < 32; shift += 8)
            {
                int u = (under >> shift) & 0xFF;
                int o = (over >> shift) & 0xFF;
                result |= (u + (o - u) * alpha / 255) << shift;
            }
            return result;
        }

        private static SilverlightBitmap CopyOf(SilverlightBitmap source)
        {
            // A fresh bitmap with copied pixels, so the copy and the source never share pixel
            // data.
            WriteableBitmap copy = new WriteableBitmap(source.Width, source.Height);
            Array.Copy(source.Pixels, copy.Pixels, source.Pixels.Length);
            return new SilverlightBitmap(copy);
        }

        private void RaiseImageChanged()
        {
            if (ImageChanged != null)
            {
                // Listeners receive the current committed bitmap, which after Undo, Redo or a
                // size-changing filter is a different object than before.
                ImageChanged(_commitSurface.Bitmap);
            }
        }
    }
}
