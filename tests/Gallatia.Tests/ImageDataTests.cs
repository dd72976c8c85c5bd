/*
 * Tests of ImageData and the drawing tools on a white 120 by 90 picture, driving each tool through
 * the mouse calls the program makes. Strokes are drawn on PreviewSurface, and CommitIfNeeded moves
 * them to CommitSurface as one undo step; filters act on the committed picture and honour the
 * selection mask. Pixels are read as ARGB ints, with blue in the low byte and red in bits 16 to
 * 23.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Adorners;
using Gallatia.Brushes;
using Gallatia.Imaging.Silverlight.Filters.Effects.Phone;
using Gallatia.Imaging.Silverlight.Filters.Transform;
using Gallatia.Tools;
using Gallatia.Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Gallatia.Tests
{
    public class ImageDataTests
    {
        /// <summary>
        /// -1 is 0xFFFFFFFF, opaque white.
        /// </summary>
        private const int White = -1;
        private static readonly Color Red = Color.FromArgb(255, 255, 0, 0);

        // A white picture of 120 x 90, as the program makes it.
        internal static ImageData WhiteImage()
        {
            // The UI thread is attached before an Application is created, and both come before any
            // bitmap is made.
            PluginHost.AttachUiThread();
            new Application();
            var bitmap = new WriteableBitmap(120, 90);
            bitmap.Fill(White);
            return new ImageData(bitmap);
        }

        private static void Drag(Tool tool, params Point[] points)
        {
            tool.MouseEnter(points[0], points[0]);
            tool.MouseLeftButtonDown(points[0], points[0]);
            foreach (Point p in points.Skip(1))
            {
                // A short pause before each move keeps the time between brush events above zero,
                // since some brushes draw from the speed of the stroke.
                System.Threading.Thread.Sleep(2);
                tool.MouseMove(p, p);
            }
            tool.MouseLeftButtonUp(points.Last(), points.Last());
        }

        private static Point[] Line(double x0, double y0, double x1, double y1, int steps)
        {
            // Gives steps + 1 evenly spaced points, both ends included; Line(20, 45, 100, 45, 4)
            // gives x = 20, 40, 60, 80 and 100 at y = 45.
            return Enumerable.Range(0, steps + 1).Select(i => new Point(x0 + (x1 - x0) * i / steps, y0 + (y1 - y0) * i / steps)).ToArray();
        }

        internal static CursorPlane Cursor()
        {
            var cursor = new CursorPlane();
            // The cursor plane needs a system cursor element before a tool is selected with it.
            cursor.SetSystemCursorElement(new System.Windows.Controls.Grid());
            return cursor;
        }

        private static BrushTool SelectBrush(ImageData image, BrushType type, Color color)
        {
            var tool = new BrushTool();
            tool.SetImage(image);
            tool.Selected(Cursor());
            tool.BrushType = type;
            tool.ColorChanged(color);
            return tool;
        }

        // The selection brush drawn across the middle of the picture.
        private static SelectionBrushTool SelectAcross(ImageData image)
        {
            var tool = new SelectionBrushTool();
            tool.SetImage(image);
            tool.Selected(Cursor());
            Drag(tool, Line(20, 45, 100, 45, 4));
            return tool;
        }

        private static int Changed(ImageData image)
        {
            // Counts the preview pixels that are no longer pure white.
            return image.PreviewSurface.Pixels.Count(p => p != White);
        }

        [Fact]
        public void EachBrushTypeDrawsAlongTheStrokeInTheChosenColour()
        {
            // NotSet is not a brush, so it is skipped.
            foreach (BrushType type in Enum.GetValues(typeof(BrushType)).Cast<BrushType>().Where(t => t != BrushType.NotSet))
            {
                ImageData image = WhiteImage();
                BrushTool tool = SelectBrush(image, type, Red);
                var history = tool.GetCurrentBrush() as HistoryBrush;
                if (history != null)
                {
                    // History brushes get no smear and full hardness, so each one draws the chosen
                    // colour strongly enough to be found.
                    history.Smear = false;
                    history.Hardness = 255;
                }
                // The stroke goes across, back and across again between x = 20 and x = 100 on row
                // 45.
                Drag(tool, Line(20, 45, 100, 45, 8).Concat(Line(100, 45, 20, 45, 8)).Concat(Line(20, 45, 100, 45, 8)).ToArray());
                int[] pixels = image.PreviewSurface.Pixels;
                if (type == BrushType.Eraser)
                {
                    // The eraser leaves the pixel at (60, 45) as 0, fully transparent, rather than
                    // drawing a colour.
                    Assert.True(pixels[45 * 120 + 60] == 0, "the eraser clears the stroke");
                    continue;
                }
                Assert.True(Changed(image) > 0, type + " draws");
                // The rainbow brush draws in changing hues; the others in the chosen red.
                int hues = Enumerable.Range(0, 3).Count(c => pixels.Any(p => Enumerable.Range(0, 3).All(o => o == c || ((p >> (8 * c)) & 0xFF) > ((p >> (8 * o)) & 0xFF) + 20)));
                bool red = pixels.Any(p => ((p >> 16) & 0xFF) > ((p >> 8) & 0xFF) + 20 && ((p >> 16) & 0xFF) > (p & 0xFF) + 20);
                Assert.True(type == BrushType.Rainbow ? hues >= 2 : red, type + " draws in its colour");
                // Row 5 is 40 pixels above the stroke, so the brushes must leave it white.
                Assert.Equal(White, pixels[5 * 120 + 60]);
            }
        }

        [Fact]
        public void HardnessSmearAndResetChangeWhatTheHistoryBrushDraws()
        {
            ImageData soft = WhiteImage(), hard = WhiteImage();
            BrushTool softTool = SelectBrush(soft, BrushType.BasicFurball, Colors.Black);
            ((HistoryBrush)softTool.GetCurrentBrush()).Hardness = 10;
            Drag(softTool, Line(20, 45, 100, 45, 8));
            // Ink is measured as 255 minus the blue byte, added over all pixels; white adds 0 and
            // black adds 255.
            long softInk = soft.PreviewSurface.Pixels.Sum(p => 255L - (p & 0xFF));
            BrushTool hardTool = SelectBrush(hard, BrushType.BasicFurball, Colors.Black);
            ((HistoryBrush)hardTool.GetCurrentBrush()).Hardness = 200;
            Drag(hardTool, Line(20, 45, 100, 45, 8));
            // Hardness 200 must lay down more than three times the ink of hardness 10 on the same
            // stroke.
            Assert.True(hard.PreviewSurface.Pixels.Sum(p => 255L - (p & 0xFF)) > softInk * 3);

            // Smear takes its colour from the picture: a red brush going up into the blue half draws blue, not red, over the white.
            ImageData smeared = WhiteImage();
            int[] pixels = smeared.PreviewSurface.Pixels;
            // Every pixel index below half the array lies in rows 0 to 44, which are filled with
            // opaque blue (0xFF0000FF).
            for (int i = 0; i < pixels.Length / 2; i++)
                pixels[i] = unchecked((int)0xFF0000FF);
            BrushTool sketch = SelectBrush(smeared, BrushType.Sketch, Red);
            Assert.True(((HistoryBrush)sketch.GetCurrentBrush()).Smear);
            ((HistoryBrush)sketch.GetCurrentBrush()).Hardness = 255;
            // The stroke runs from (20, 80) in the white lower half up to (100, 10) in the blue
            // upper half.
            Drag(sketch, Line(20, 80, 100, 10, 24));
            Assert.DoesNotContain(pixels, p => ((p >> 16) & 0xFF) > (p & 0xFF) + 20);
            Assert.Contains(pixels.Skip(pixels.Length / 2), p => p != White && (p & 0xFF) > ((p >> 16) & 0xFF) + 20);

            // After Reset Brush no line joins a new stroke to the points of the one before.
            ImageData reset = WhiteImage();
            BrushTool furball = SelectBrush(reset, BrushType.BasicFurball, Colors.Black);
            Drag(furball, Line(10, 10, 110, 10, 20));
            ((HistoryBrush)furball.GetCurrentBrush()).Reset();
            Drag(furball, Line(10, 80, 110, 80, 20));
            // Rows 30 to 59 lie between the two strokes (rows 10 and 80), so any pixel drawn there
            // would come from a line joining them.
            Assert.Equal(0, Enumerable.Range(30 * 120, 30 * 120).Count(i => reset.PreviewSurface.Pixels[i] != White));
        }

        [Fact]
        public void AStrokeIsOneUndoStepThatUndoTakesBackAndRedoRestores()
        {
            ImageData image = WhiteImage();
            int changes = 0;
            image.ImageChanged += bitmap => changes++;
            Drag(SelectBrush(image, BrushType.Paint, Red), Line(20, 45, 100, 45, 8));
            // The stroke is only in the preview until it is committed, so there is nothing to undo
            // yet.
            Assert.False(image.CanUndo());
            image.CommitIfNeeded();
            image.CommitIfNeeded();
            // The second CommitIfNeeded has nothing new to commit, so ImageChanged has been raised
            // just once.
            Assert.Equal(1, changes);
            Assert.True(image.CanUndo());
            // A copy is kept, because Undo changes CommitSurface's pixels.
            int[] drawn = (int[])image.CommitSurface.Pixels.Clone();
            Assert.Contains(drawn, p => p != White);

            image.Undo();
            Assert.All(image.CommitSurface.Pixels, p => Assert.Equal(White, p));
            Assert.False(image.CanUndo());
            Assert.True(image.CanRedo());
            image.Redo();
            Assert.Equal(drawn, image.CommitSurface.Pixels);
            // A brush stroke's undo step has the title "Operation".
            Assert.Equal("Operation", image.GetUndoTitle());
        }

        [Fact]
        public void TheSelectionBrushAddsToAndRemovesFromTheMask()
        {
            ImageData image = WhiteImage();
            SelectionBrushTool tool = SelectAcross(image);
            Selection selection = image.Selection;
            Assert.Equal(SelectionType.OpacityMask, selection.Type);
            // Reads the alpha byte of the mask at (x, y); 255 is selected and 0 is not.
            Func<int, int, int> alpha = (x, y) => (selection.OpacityMask.Pixels[y * 120 + x] >> 24) & 0xFF;
            Assert.Equal(255, alpha(60, 45));
            Assert.Equal(0, alpha(60, 5));
            Rect bounds = selection.GetBoundingRect().Value;
            // The mask reaches at least 10 pixels past each end of the stroke and above and below
            // it.
            Assert.True(bounds.Left <= 10 && bounds.Right >= 110 && bounds.Top <= 35 && bounds.Bottom >= 55);

            tool.IsAddingToSelection = false;
            // A single click at the middle, with adding off, clears the mask there but leaves x =
            // 30 selected.
            Drag(tool, new Point(60, 45));
            Assert.Equal(0, alpha(60, 45));
            Assert.Equal(255, alpha(30, 45));

            selection.InvertOpacityMask();
            Assert.Equal(255, alpha(60, 5));
            Assert.Equal(0, alpha(30, 45));
            selection.Clear();
            Assert.True(selection.IsEmpty);
            Assert.All(selection.OpacityMask.Pixels, p => Assert.Equal(0, p));
        }

        [Fact]
        public void AFilterAppliedWithASelectionChangesOnlyTheSelectedArea()
        {
            ImageData image = WhiteImage();
            SelectAcross(image);
            image.ApplyFilter(new NegativeFilter(), null);
            int[] pixels = image.CommitSurface.Pixels;
            // Inside the selection, negated white becomes opaque black; the alpha stays at 255.
            Assert.Equal(unchecked((int)0xFF000000), pixels[45 * 120 + 60]);
            Assert.Equal(White, pixels[5 * 120 + 60]);
            Assert.Equal("Negative", image.GetUndoTitle());
        }

        [Fact]
        public void AFilterThatChangesTheSizeReplacesThePictureAndCanBeUndone()
        {
            ImageData image = WhiteImage();
            WriteableBitmap shown = null;
            image.ImageChanged += bitmap => shown = bitmap;
            image.ApplyFilter(new RotateLeft90Filter(), null);
            Assert.Equal(90, image.Width);
            Assert.Equal(120, image.Height);
            Assert.Equal(90, image.PreviewSurface.Width);
            // ImageChanged delivers the committed bitmap itself, now 90 wide.
            Assert.Same(image.CommitSurface.Bitmap, shown);
            image.Undo();
            Assert.Equal(120, image.Width);
            // Undo raises ImageChanged again, with the restored 120 by 90 bitmap.
            Assert.Equal(90, shown.PixelHeight);
        }

        // A red brush pressed down at point.
        private static BrushTool Press(ImageData image, BrushType type, Point point)
        {
            BrushTool tool = SelectBrush(image, type, Red);
            tool.MouseEnter(point, point);
            tool.MouseLeftButtonDown(point, point);
            return tool;
        }

        [Fact]
        public void ALongMoveIsStrokedUpToThePointer()
        {
            ImageData image = WhiteImage();
            BrushTool tool = Press(image, BrushType.Paint, new Point(20, 45));
            System.Threading.Thread.Sleep(2);
            tool.MouseMove(new Point(100, 45), new Point(100, 45));

            // A single move from x = 20 to x = 100 must paint up to near its end, here at x = 97
            // on row 45.
            Assert.NotEqual(White, image.PreviewSurface.Pixels[45 * 120 + 97]);
        }

        [Fact]
        public void TheOldPenThinsAsTheStrokeSpeedsUp()
        {
            ImageData image = WhiteImage();
            BrushTool tool = Press(image, BrushType.OldPen, new Point(10, 45));
            // A slow start, then fast moves: the speed of each move is its own.
            System.Threading.Thread.Sleep(300);
            // Moves of 15 pixels from x = 20 to x = 110, about 1 ms apart, are much faster than
            // the first move, which comes after 300 ms.
            for (int x = 20; x <= 110; x += 15)
            {
                tool.MouseMove(new Point(x, 45), new Point(x, 45));
                System.Threading.Thread.Sleep(1);
            }

            // In column 105, which the fast part of the stroke crosses, only 1 to 4 pixels may be
            // painted, so the line has become thin.
            Assert.InRange(Enumerable.Range(0, 90).Count(y => image.PreviewSurface.Pixels[y * 120 + 105] != White), 1, 4);
        }
    }
}
