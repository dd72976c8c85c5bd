/*
 * Fills a pane with a gradient and draws a one-pixel border line, both oriented by the Location
 * property. The setter is the only place that sets the brush direction and the line's size and
 * alignment. Until Location is assigned, those keep whatever the markup gives them, even though
 * the backing field defaults to Left.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Gallatia
{
    public partial class PaneFill : Grid
    {
        #region Constants

        public enum PaneLocation
        {
            Top,
            Bottom,
            Left,
            Right
        }

        #endregion

        #region Constructors

        public PaneFill()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        private PaneLocation _location = PaneLocation.Left;
        public PaneLocation Location
        {
            get { return _location; }
            set
            {
                _location = value;
                // The gradient starts at the pane's own edge and runs toward the opposite side,
                // and the border line sits on that opposite side. For Left, the brush runs from x
                // 0 to x 1 and a 1-pixel-wide line hugs the right edge.
                switch (_location)
                {
                    case PaneLocation.Left:
                        fillBrush.StartPoint = new Point(0, 0);
                        fillBrush.EndPoint = new Point(1, 0);

                        rectBorderLine.Width = 1;
                        // NaN leaves the height unset so the line can stretch along the whole
                        // edge.
                        rectBorderLine.Height = double.NaN;
                        rectBorderLine.HorizontalAlignment = HorizontalAlignment.Right;
                        rectBorderLine.VerticalAlignment = VerticalAlignment.Stretch;
                        break;

                    case PaneLocation.Right:
                        fillBrush.StartPoint = new Point(1, 0);
                        fillBrush.EndPoint = new Point(0, 0);

                        rectBorderLine.Width = 1;
                        rectBorderLine.Height = double.NaN;
                        rectBorderLine.HorizontalAlignment = HorizontalAlignment.Left;
                        rectBorderLine.VerticalAlignment = VerticalAlignment.Stretch;
                        break;

                    case PaneLocation.Top:
                        fillBrush.StartPoint = new Point(0, 0);
                        fillBrush.EndPoint = new Point(0, 1);

                        rectBorderLine.Width = double.NaN;
                        rectBorderLine.Height = 1;
                        rectBorderLine.HorizontalAlignment = HorizontalAlignment.Stretch;
                        rectBorderLine.VerticalAlignment = VerticalAlignment.Bottom;
                        break;

                    case PaneLocation.Bottom:
                        fillBrush.StartPoint = new Point(0, 1);
                        fillBrush.EndPoint = new Point(0, 0);

                        rectBorderLine.Width = double.NaN;
                        rectBorderLine.Height = 1;
                        rectBorderLine.HorizontalAlignment = HorizontalAlignment.Stretch;
                        rectBorderLine.VerticalAlignment = VerticalAlignment.Top;
                        break;

                    default:
                        // Only reachable when an integer outside the four named values is cast to
                        // PaneLocation.
                        throw new InvalidOperationException("Unknown location: " + _location.ToString());
                }
            }
        }

        #endregion
    }
}
