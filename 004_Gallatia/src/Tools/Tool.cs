/*
 * Base for pointer-driven editing tools: Selected stores the cursor and the tool's starting cursor
 * type, MouseEnter shows and places it, MouseMove keeps it at the pointer and MouseLeave hides it.
 * The button handlers track whether the left button is held, and SetImage keeps the picture for
 * subclasses. Selected must run before any mouse call, since those use _cursor.
 */
using System.Windows;
using Adorners;
using System.Windows.Media;

namespace Gallatia.Tools
{
    public abstract class Tool : ITool
	{
		protected ICursor _cursor;
		/// <summary>
		/// Kept apart from what is on screen, so MouseEnter can bring back the cursor that
		/// MouseLeave hid.
		/// </summary>
		private CursorType _lastCursorType = CursorType.None;
		protected bool _isMouseDown = false;
		protected ImageData _image;

        protected abstract CursorType CursorWhenSelected { get; }

		/// <summary>
		/// Also records the type, so the same cursor reappears after the pointer leaves and
		/// re-enters.
		/// </summary>
		protected void SetCursor(CursorType cursorType)
		{
            _lastCursorType = cursorType;
            _cursor.Show(_lastCursorType);
		}

		public virtual void Selected(ICursor cursor)
		{
			_cursor = cursor;
			_lastCursorType = CursorWhenSelected;
		}

        public virtual void MouseEnter(Point posRelativeToFrame, Point posRelativeToImage)
        {
			_cursor.Show(_lastCursorType);
            _cursor.SetPos(posRelativeToFrame.X, posRelativeToFrame.Y);
        }

        public virtual void MouseMove(Point posRelativeToFrame, Point posRelativeToImage)
        {
			_cursor.SetPos(posRelativeToFrame.X, posRelativeToFrame.Y);
        }

		public virtual void MouseLeave(Point posRelativeToFrame, Point posRelativeToImage)
		{
			_cursor.Show(CursorType.None);
		}

        public virtual void MouseLeftButtonDown(Point posRelativeToFrame, Point posRelativeToImage)
        {
            _isMouseDown = true;
        }

        public virtual void MouseLeftButtonUp(Point posRelativeToFrame, Point posRelativeToImage)
        {
            _isMouseDown = false;
        }

        public virtual void ColorChanged(Color newColor)
        {
            
        }

        public virtual void SetImage(ImageData image)
        {
            _image = image;
        }
	}
}
