/*
 * Application-wide static state shared by the image frame, the main page and the tools.
 * SetImageFrame and SetMainPage must run before CurrentColor is assigned or
 * ShowOpacityMaskSelection is used, because those accessors dereference the stored frame and page.
 */
using System.Collections.Generic;
using Adorners;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Gallatia
{
    public static class Globals
    {
        public static void SetImageFrame(ImageFrame frame)
        {
            _imageFrame = frame;
        }

        public static void SetMainPage(MainPage page)
        {
            _mainPage = page;
        }

        public static System.Windows.Style ToolbarRadioButtonStyle;
        public static CursorType Cursor;
        public static int CursorSize;

        private static ImageFrame _imageFrame = null;
        private static MainPage _mainPage;

        private static System.Windows.Media.Color _currentColor = Colors.White;
        public static System.Windows.Media.Color CurrentColor
        {
            get
            {
                return _currentColor;
            }

            set
            {
                _currentColor = value;
                // The active tool, if there is one, is told of the new color.
                var currentTool = _imageFrame.CurrentTool;
                if (currentTool != null)
                {
                    currentTool.ColorChanged(_currentColor);
                }
            }
        }

        public static bool ShowOpacityMaskSelection
        {
            get { return _imageFrame.ShowOpacityMaskSelection; }
            set
            {
                _imageFrame.ShowOpacityMaskSelection = value;
                // Keeps the main page's highlight checkbox matching the frame's setting.
                _mainPage.chkHighlightSelection.IsChecked = value;
            }
        }

        public static List<DeferredUpdateWork> DeferredWork = new List<DeferredUpdateWork>();
	}
}
