using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;

namespace Adorners
{
    public partial class CursorPlane : UserControl, ICursor
    {
        /// <summary>
        /// Current zoom level of ZUI
        /// </summary>
        private double _zoomLevel = 1;

        /// <summary>
        /// Cursor is in normal size specified here and then the zoom transform
        /// enlarges it based on the current zoom level. That way a line of size 
        /// 10 will be ten pixels just as it is in the Brush mode and look better
        /// and will not disappear as at some point as distances will be in subpixels.
        /// </summary>
        private double _currentWidth = 1;
        private double _currentHeight = 1;
        /// <summary>
        /// Value of _currentCursor.Margin set in UpdateSize
        /// </summary>
        private Thickness _sizeThickness = new Thickness();

        /// <summary>
        /// Currently displayed cursor.
        /// NOTE: This field is set to null when System cursor is shown
        /// in which case _systemCursorElement cursor is set to non null value.
        /// </summary>
        private FrameworkElement _currentCursor;
        private RotateTransform _rotate; 
        private TranslateTransform _translate;

        private CursorType _currentCursorType;

        /// <summary>
        /// Set to true the very first time Show is called and never anymore.
        /// The entry point being Show for the very first time (in all instance of the application)
        /// can't be LayoutRoot_MouseEnter because when one clicks a widget the mouse capture will
        /// remain even after a window is closed. 
        /// </summary>
        private bool _cursorSetOnce;

        private FrameworkElement _systemCursorElement;

        public CursorPlane()
        {
            InitializeComponent();
        }

        public void SetSystemCursorElement(FrameworkElement element)
        {
            _systemCursorElement = element;
        }

        public void Show(CursorType type)
        {
            if (_currentCursorType == type && _cursorSetOnce)
                return;

            _cursorSetOnce = true;

            if (_currentCursor != null)
                _currentCursor.Visibility = Visibility.Collapsed;

            _currentCursor = null;
            _translate = null;
            _rotate = null;
            _currentCursorType = type;

            Cursor sysCursor = Cursors.None;

            switch (type)
            {
                case CursorType.None:
                    sysCursor = Cursors.None;
                    break;

                case CursorType.Default:
                case CursorType.SystemArrow:
                    sysCursor = Cursors.Arrow;
                    break;

                case CursorType.SystemEraser:
                    sysCursor = Cursors.Eraser;
                    break;

                case CursorType.SystemHand:
                    sysCursor = Cursors.Hand;
                    break;

                case CursorType.SystemIBeam:
                    sysCursor = Cursors.IBeam;
                    break;

                case CursorType.SystemSizeNS:
                    sysCursor = Cursors.SizeNS;
                    break;

                case CursorType.SystemSizeWE:
                    sysCursor = Cursors.SizeWE;
                    break;

                case CursorType.SystemStylus:
                    sysCursor = Cursors.Stylus;
                    break;

                case CursorType.SystemWait:
                    sysCursor = Cursors.Wait;
                    break;


                case CursorType.Size:
                    _currentCursor = pathSize;
                    _translate = pathSizeTranslate;
                    _rotate = pathSizeRotate;
                    break;
                case CursorType.Rotate:
                    _currentCursor = pathRotate;
                    _translate = pathRotateTranslate;
                    _rotate = pathRotateRotate;
                    break;
                case CursorType.Move:
                    _currentCursor = pathMove;
                    _translate = pathMoveTranslate;
                    break;
                case CursorType.Brush:
                    _currentCursor = paneBrush;
                    _translate = pathBrushTranslate;
                    break;
                case CursorType.SelectionBrush:
                    _currentCursor = paneSelectionBrush;
                    _translate = pathSelectionBrushTranslate;
                    break;
                case CursorType.Crosshair:
                    _currentCursor = pathCrosshair;
                    _translate = pathCrosshairTranslate;
                    break;
                case CursorType.MarkerSelect:
                    _currentCursor = paneMarkerSelect;
                    _translate = paneMarkerSelectTranslate;
                    break;


                default:
                    throw new ArgumentException("Unknown cursor type: " + type.ToString());
            }


            if (_currentCursor != null)
                _currentCursor.Visibility = Visibility.Visible;
            UpdateSize();

            _systemCursorElement.Cursor = sysCursor;
        }

        public void SetSize(double width, double height)
        {
            _currentWidth = width;
            _currentHeight = height;
            UpdateSize();
        }

        public double Zoom
        {
            set
            {
                _zoomLevel = value;
                UpdateSize();
            }
            get { return _zoomLevel; }
        }

        private void UpdateSize()
        {
            if (_currentCursor == null)
                return;

            double dx = _currentWidth * _zoomLevel;
            double dy = _currentHeight * _zoomLevel;

            _currentCursor.Width = dx;
            _currentCursor.Height = dy;

            _sizeThickness.Left = -dx / 2;
            _sizeThickness.Top = -dy / 2;
            _currentCursor.Margin = _sizeThickness;
        }

        public void SetPos(double x, double y)
        {
            if (_translate == null)
                return;

            _translate.X = x;
            _translate.Y = y;
        }

        public void SetAngle(double angleDegrees)
        {
            if (_rotate == null)
                return;

            _rotate.Angle = angleDegrees;
        }
    }
}
