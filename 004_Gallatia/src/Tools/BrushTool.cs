/*
 * A painting tool that turns pointer input into calls on one of several preconfigured procedural
 * brushes. The BrushType setter picks the active brush and pushes the current color and image to
 * it. Selected, SetImage and ColorChanged keep that brush in step afterward. A press starts a
 * stroke. Each move sends the brush a position converted from zoomed coordinates to image
 * coordinates, together with the elapsed milliseconds. A release ends the stroke. Long moves are
 * cut into equal pieces first.
 */
using System;

using Gallatia.Brushes;

using System.Windows.Ink;
using System.Windows;
using System.Windows.Media;
using Gallatia;
using Gallatia.Properties;

namespace Gallatia.Tools
{
    public class BrushTool : Tool
    {
        /// <summary>
        /// Static, so every BrushTool instance shares one cursor size. It is used for both width
        /// and height.
        /// </summary>
        static int _size = 20;
        ProceduralBrush _currentBrush;
        /// <summary>
        /// The HistoryBrush fields differ only in the settings applied in the constructor.
        /// </summary>
        HistoryBrush _advancedFurBrush = new HistoryBrush();
        HistoryBrush _basicFurballBrush = new HistoryBrush();
        OldPenBrush _oldPenBrush = new OldPenBrush();
        PaintBrush _paintBrush = new PaintBrush();
        HistoryBrush _rainbowBrush = new HistoryBrush();
        HistoryBrush _sketchBrush = new HistoryBrush();
        SquaresBrush _squaresBrush = new SquaresBrush();
        EraserBrush _eraserBrush = new EraserBrush();
        IrregularSquaresBrush _twistedSquaresBrush = new IrregularSquaresBrush();

        /// <summary>
        /// Starts as NotSet so that the constructor's assignment to Sketch is not skipped by the
        /// setter's equality check.
        /// </summary>
        BrushType _brushType = BrushType.NotSet;

        DateTime _lastUpdate;
        /// <summary>
        /// The previous pointer position in image coordinates, which is the origin for the next
        /// move's dx and dy.
        /// </summary>
        Point _oldPos = new Point(-1, -1);

        public BrushTool()
        {
            _advancedFurBrush.ActivationChance = 0.6;
            _advancedFurBrush.ActivationDistance = 70;
            _advancedFurBrush.Hardness = 15;
            _advancedFurBrush.Mode = BrushMode.Highlights;
            _advancedFurBrush.Smear = false;
            _advancedFurBrush.ReachDest = -0.3;
            _advancedFurBrush.ReachSource = -0.2;

            _basicFurballBrush.ActivationChance = 0.6;
            _basicFurballBrush.ActivationDistance = 70;
            _basicFurballBrush.Hardness = 12;
            _basicFurballBrush.Mode = BrushMode.Solid;
            _basicFurballBrush.Smear = false;
            _basicFurballBrush.ReachDest = -0.5;
            _basicFurballBrush.ReachSource = -0.5;

            _rainbowBrush.ActivationChance = 0.6;
            _rainbowBrush.ActivationDistance = 70;
            _rainbowBrush.Hardness = 10;
            _rainbowBrush.Mode = BrushMode.Rainbow;
            _rainbowBrush.Smear = false;
            _rainbowBrush.ReachDest = 0.3;
            _rainbowBrush.ReachSource = 0.2;

            _sketchBrush = new HistoryBrush();
            _sketchBrush.ActivationChance = 0.6;
            _sketchBrush.ActivationDistance = 70;
            _sketchBrush.Hardness = 10;
            _sketchBrush.Mode = BrushMode.Solid;
            _sketchBrush.Smear = true;
            _sketchBrush.ReachDest = 0.3;
            _sketchBrush.ReachSource = 0.2;

            this.BrushType = BrushType.Sketch;
        }

        public ProceduralBrush GetCurrentBrush()
        {
            return _currentBrush;
        }

        public BrushType BrushType
        {
            get { return this._brushType; }
            set 
            {
                // Assigning the current type again returns here, so the brush's color and image
                // are not re-synced.
                if (_brushType == value) return;

                _brushType = value;
                switch (value)
                {
                    case BrushType.AdvancedFur:
                        _currentBrush = _advancedFurBrush;
                        break;

                    case BrushType.BasicFurball:
                        _currentBrush = _basicFurballBrush;
                        break;

                    case BrushType.OldPen:
                        _currentBrush = _oldPenBrush;
                        break;

                    case BrushType.Eraser:
                        _currentBrush = _eraserBrush;
                        break;

                    case BrushType.Paint:
                        _currentBrush = _paintBrush;
                        break;

                    case BrushType.Rainbow:
                        _currentBrush = _rainbowBrush;
                        break;

                    case BrushType.Sketch:
                        _currentBrush = _sketchBrush;
                        break;

                    case BrushType.Squares:
                        _currentBrush = _squaresBrush;
                        break;

                    case BrushType.TwistedSquares:
                        _currentBrush = _twistedSquaresBrush;
                        break;

                    case BrushType.NotSet:
                        _currentBrush = null;
                        break;

                    default:
                        throw new ArgumentException("Unknown brush type: " + value.ToString());
                }
                // NotSet leaves no brush. The other members dereference _currentBrush without a
                // check, so they need a type other than NotSet.
                if (_currentBrush == null) return;
                _currentBrush.Color = Globals.CurrentColor;
                _currentBrush.SetImage(_image);
            }
        }

        protected override Adorners.CursorType CursorWhenSelected
        {
            get { return Adorners.CursorType.Brush; }
        }

        public override void Selected(Adorners.ICursor cursor)
        {
            base.Selected(cursor);

            // Re-applies color and image each time the tool is selected, so the brush uses the
            // values current at that moment.
            _currentBrush.Color = Globals.CurrentColor;
            _currentBrush.SetImage(_image);
        }

        public override void SetImage(ImageData image)
        {
            base.SetImage(image);
            _currentBrush.SetImage(image);
        }

        private void UpdateCursorSize()
        {
            _cursor.SetSize(_size, _size);
        }

        public override void MouseEnter(Point posRelativeToFrame, Point posRelativeToImage)
        {
            base.MouseEnter(posRelativeToFrame, posRelativeToImage);
            UpdateCursorSize();

            if (_isMouseDown)
            {
                // Re-entering with the button held resets the previous point. The next move then
                // does not draw across the path taken outside the frame.
                _oldPos = new Point(posRelativeToImage.X / _cursor.Zoom, posRelativeToImage.Y / _cursor.Zoom);
            }
        }

        public override void MouseLeftButtonDown(Point posRelativeToFrame, Point posRelativeToImage)
        {
            base.MouseLeftButtonDown(posRelativeToFrame, posRelativeToImage);
            // Dividing by Zoom maps to unzoomed image pixels. For example, a position of 100 at
            // zoom 2 becomes 50.
            Point point = new Point(posRelativeToImage.X / _cursor.Zoom, posRelativeToImage.Y / _cursor.Zoom);

            _lastUpdate = System.DateTime.Now;
            _currentBrush.StartStroke(point.X, point.Y);
            _oldPos = point;
        }

        public override void MouseMove(Point posRelativeToFrame, Point posRelativeToImage)
        {
            base.MouseMove(posRelativeToFrame, posRelativeToImage);
            if (_isMouseDown == false) return;

            Point point = new Point(posRelativeToImage.X / _cursor.Zoom, posRelativeToImage.Y / _cursor.Zoom);
            DateTime now = System.DateTime.Now;
            double msec = (now - _lastUpdate).TotalMilliseconds;
            // A move with no elapsed clock time returns before _oldPos is updated, so the next
            // move covers both distances.
            if (msec == 0) return;
            _lastUpdate = now;

            double dx = point.X - _oldPos.X;
            double dy = point.Y - _oldPos.Y;
            // split is the squared distance divided by 625, truncated. A 30 px move gives 900/625
            // = 1 and stays a single stroke. A 60 px move gives 3600/625 = 5, which becomes five
            // 12 px steps of msec/5 each.
            int distSquared = (int)(dx * dx + dy * dy);
            int split = distSquared / 625;  // 25 x 25
            if (split <= 1)
            {
                _currentBrush.Stroke(point.X, point.Y, msec);
            }
            else
            {
                // Split move into multiple pieces so that brush can react more easily
                for (int k = 1; k <= split; k++)
                {
                    // When k equals split the step lands exactly on point. The brush therefore
                    // ends where the pointer is, and the time shares add up to msec.
                    _currentBrush.Stroke(_oldPos.X + dx * k / split, _oldPos.Y + dy * k / split, msec / split);
                }
            }

            _oldPos = point;
        }

        public override void MouseLeftButtonUp(Point posRelativeToFrame, Point posRelativeToImage)
        {
            base.MouseLeftButtonUp(posRelativeToFrame, posRelativeToImage);
            Point point = new Point(posRelativeToImage.X / _cursor.Zoom, posRelativeToImage.Y / _cursor.Zoom);

            // EndStroke is called on every release, using the release position converted to image
            // coordinates.
            _currentBrush.EndStroke(point.X, point.Y);
        }

        public override void ColorChanged(Color newColor)
        {
            base.ColorChanged(newColor);
            // Only the active brush gets the new color. Other brushes receive it when BrushType
            // switches to them.
            _currentBrush.Color = newColor;
        }
    }
}
