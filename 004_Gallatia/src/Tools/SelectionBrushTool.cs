/*
 * Edits the selection by painting with a radial brush face. A press switches the image's selection
 * to an opacity-mask selection sized to the image. Each press or drag then draws the face from the
 * previous image-space point to the current one, and passes IsAddingToSelection to choose the
 * mode.
 */
using Gallatia.Brushes;
using System.Windows;

namespace Gallatia.Tools
{
	public class SelectionBrushTool : Tool
	{
		static int _size = 20;
		/// <summary>
		/// The face is created once at the static 20×20 size, which matches the cursor size set in
		/// UpdateCursorSize.
		/// </summary>
		PaintBrushFace _currentBrush = BrushStore.GetSelectionBrush(BrushFaceType.Radial, _size, _size, false);
		
		public bool IsAddingToSelection = true;

		protected override Adorners.CursorType CursorWhenSelected
		{
			get { return Adorners.CursorType.SelectionBrush; }
		}

		public override void Selected(Adorners.ICursor cursor)
		{
			base.Selected(cursor);
		}

		private void UpdateCursorSize()
		{
			_cursor.SetSize(_size, _size);
		}

		Point _oldPos = new Point(-1, -1);

		public override void MouseEnter(Point posRelativeToFrame, Point posRelativeToImage)
		{
			base.MouseEnter(posRelativeToFrame, posRelativeToImage);
			UpdateCursorSize();

			if (_isMouseDown)
			{
				// Re-entering while pressed moves the start point here, so the next segment does
				// not span the path taken outside the frame.
				_oldPos = new Point(posRelativeToImage.X / _cursor.Zoom, posRelativeToImage.Y / _cursor.Zoom);
			}
		}

		public override void MouseLeftButtonDown(Point posRelativeToFrame, Point posRelativeToImage)
		{
			base.MouseLeftButtonDown(posRelativeToFrame, posRelativeToImage);

			_image.Selection.SwitchToOpacityMaskSelection(_image.Width, _image.Height);

			Point point = new Point(posRelativeToImage.X / _cursor.Zoom, posRelativeToImage.Y / _cursor.Zoom);

			// A press draws a single dab with the same start and end point.
			_image.DrawBrushOnOpacityMask(point, point, _currentBrush, IsAddingToSelection);

			_oldPos = point;
		}

		public override void MouseMove(Point posRelativeToFrame, Point posRelativeToImage)
		{
			base.MouseMove(posRelativeToFrame, posRelativeToImage);

			if (_isMouseDown)
			{
				Point point = new Point(posRelativeToImage.X / _cursor.Zoom, posRelativeToImage.Y / _cursor.Zoom);

				// Each move draws a segment from the last point, so fast drags stay continuous.
				_image.DrawBrushOnOpacityMask(_oldPos, point, _currentBrush, IsAddingToSelection);

				_oldPos = point;
			}
		}
	}
}
