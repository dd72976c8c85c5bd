/*
 * Tests an Adorner holding a CropFrame on a 400 by 300 canvas by feeding it simulated mouse input.
 * One test checks that a corner drag resizes the frame, updates its size text and raises Updated.
 * The other checks that a move drag is clamped to the bounds given through SetBounds. ShowAdorner
 * builds the visual tree and gives the adorner its cursor plane before the frame is set. Drag
 * turns an offset into a press, two moves and a release on a thumb.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Adorners;
using Adorners.Frames;
using Xunit;

namespace Gallatia.Tests
{
    public class AdornerTests
    {
        /// <summary>
        /// Attaches the UI thread before any element is created and makes the canvas the
        /// application's root visual. The cursor plane, bound to the canvas, is given to the
        /// adorner before the frame is set. The frame comes back through out so tests can look up
        /// its named parts.
        /// </summary>
        private static Adorner ShowAdorner(out CropFrame frame)
        {
            PluginHost.AttachUiThread();
            var canvas = new Canvas { Width = 400, Height = 300 };
            var adorner = new Adorner();
            canvas.Children.Add(adorner);
            new Application().RootVisual = canvas;
            var cursor = new CursorPlane();
            cursor.SetSystemCursorElement(canvas);
            adorner.SetCursor(cursor);
            frame = new CropFrame();
            adorner.SetAdornerFrame(frame);
            return adorner;
        }

        private static void Drag(Thumb thumb, double dx, double dy)
        {
            // The press point is 4,4 inside the thumb, turned into root coordinates; a move at the
            // start point comes before the move to the end point.
            Point start = thumb.TransformToVisual(null).Transform(new Point(4, 4));
            Point end = new Point(start.X + dx, start.Y + dy);
            PluginHost.MouseDown(thumb, start);
            PluginHost.MouseMove(thumb, start);
            PluginHost.MouseMove(thumb, end);
            PluginHost.MouseUp(thumb, end);
        }

        [Fact]
        public void DraggingTheCornerThumbResizesTheCropFrame()
        {
            CropFrame frame;
            var adorner = ShowAdorner(out frame);
            int updates = 0;
            adorner.Updated += () => updates++;

            Assert.Same(frame, adorner.GetAdornerFrame());
            // The frame starts at 100 by 100, and textSize1 shows it in the "W x H" form.
            Assert.Equal("100 x 100", ((TextBlock)frame.FindName("textSize1")).Text);

            // Dragging the resize11 corner by 20,10 takes the size from 100 x 100 to 120 x 110, in
            // both the adorner and the size text.
            Drag((Thumb)adorner.FindName("resize11"), 20, 10);

            Assert.Equal(120, adorner.Width);
            Assert.Equal(110, adorner.Height);
            Assert.Equal("120 x 110", ((TextBlock)frame.FindName("textSize1")).Text);
            Assert.True(updates > 0);
        }

        [Fact]
        public void DraggingTheMoveThumbMovesTheFrameWithinItsBounds()
        {
            CropFrame frame;
            var adorner = ShowAdorner(out frame);
            adorner.SetBounds(0, 0, 300, 150);
            double x = adorner.X;

            // With bounds of 300 by 150 and a height of 100, the 500-pixel downward drag stops at
            // Y 50 (150 − 100). The −30 horizontal move is kept in full, and the width does not
            // change.
            Drag((Thumb)adorner.FindName("thumbMove"), -30, 500);

            Assert.Equal(x - 30, adorner.X);
            Assert.Equal(50, adorner.Y);
            Assert.Equal(100, adorner.Width);
        }
    }
}
