/*
 * A control that moves, resizes and rotates a rectangle through thumbs defined in its markup,
 * holding the state in _x, _y, _angle and its own Width and Height. The constructor maps each
 * thumb to a DragData record. A drag start stores the operation and the thumb, and each later
 * mouse move turns the change since the previous event into translation (trTranslate), rotation
 * (trRotate) or size. It then clamps to optional bounds, copies the result to the adorned object
 * and raises Updated. An external ICursor is drawn at the pointer, and a pluggable frame sits
 * beneath the thumbs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Adorners
{

	public partial class Adorner : UserControl
	{
		/// <summary>
		/// Raised with no arguments after every move, rotate or resize step, so listeners read the
		/// new values back from the control or the adorned object.
		/// </summary>
		public delegate void UpdatedHandler();
		public  event        UpdatedHandler Updated;

	#region Properties
		private bool   _canRotate = true;
		public  bool   CanRotate
		{
			get { return _canRotate; }
			set
			{
				// Skipping unchanged values avoids touching the thumbs again.
				if(_canRotate == value)
					return;
				_canRotate = value;
				// Turning off hit testing on the four rotate thumbs means they get no mouse input,
				// so no rotate drag can start; the flag itself is not checked during a drag.
				rotate00.IsHitTestVisible = _canRotate;
				rotate01.IsHitTestVisible = _canRotate;
				rotate10.IsHitTestVisible = _canRotate;
				rotate11.IsHitTestVisible = _canRotate;
			}
		}

		private bool   _canResize = true;
		public  bool   CanResize
		{
			get { return _canResize; }
			set
			{
				if(_canResize == value)
					return;
				// The same hit-test switch is applied to all eight resize thumbs: four corners and
				// four edges.
				_canResize = value;
				resize00.IsHitTestVisible     = _canResize;
				resize01.IsHitTestVisible     = _canResize;
				resize10.IsHitTestVisible     = _canResize;
				resize11.IsHitTestVisible     = _canResize;
				resizeTop.IsHitTestVisible    = _canResize;
				resizeBottom.IsHitTestVisible = _canResize;
				resizeLeft.IsHitTestVisible   = _canResize;
				resizeRight.IsHitTestVisible  = _canResize;
			}
		}

		private bool   _canMove = true;
		public  bool   CanMove
		{
			get { return _canMove; }
			set
			{
				if(_canMove == value)
					return;
				_canMove = value;
				// Only the move thumb is switched; StartMoveDrag can still begin a move
				// programmatically.
				thumbMove.IsHitTestVisible = _canMove;
			}
		}

		/// <summary>
		/// _x and _y are the adorner's offset, mirrored into trTranslate. Setting X or Y directly
		/// does not update the adorned object or raise Updated.
		/// </summary>
		private double _x = 100;
		public  double X
		{
			get { return _x; }
			set
			{
				_x = value;
				trTranslate.X = _x;
			}
		}

		public  double Y
		{
			get { return _y; }
			set
			{
				_y = value;
				trTranslate.Y = _y;
			}
		}

		private void InvokeUpdated()
		{
			if(Updated != null)
				Updated();
		}
	#endregion

	#region Fields
		/// <summary>
		/// Chosen per thumb from its DragData; None means no drag is in progress, so mouse moves
		/// only reposition the cursor.
		/// </summary>
		private enum DragType
		{
			None,
			Size,
			Rotate,
			Move
		}

		/// <summary>
		/// Fixed settings for each thumb. CursorAngle is the cursor's base angle in degrees, to
		/// which the adorner angle is added. WidthChange and HeightChange (-1, 0 or 1) turn a local
		/// pointer delta into a size change. HSignInverse and VSign steer the position correction
		/// after a resize. RotateAdornerAngleRad is recomputed at each rotate drag start.
		/// </summary>
		private class DragData
		{
			public double CursorAngle;
			public DragType DragType;

			public bool RotateIsLeft = true;
			public bool RotateIsTop = true;
			public double RotateAdornerAngleRad;

			public double WidthChange;
			public double HeightChange;
			public double HSignInverse = 1;
			public double VSign;
		}

		private class CursorData
		{
			public double InitAngle;
		}

		private double _y;
		private double _angle;
		/// <summary>
		/// Incremented on thumb enter and decremented on leave; when it is zero, the end of a drag
		/// restores the default cursor.
		/// </summary>
		private int _overThumbCurrently;
		private Dictionary<Thumb, DragData> _dragData = new Dictionary<Thumb, DragData>();
		private IAdornedObject _adornedObject;
		private IAdornerFrame _adornerFrame;
		private Rect _bounds = new Rect(0, 0, 0, 0);
		private bool _hasBounds;
		private double _zoomLevel = 1;

		private DragType _currentDragOperation = DragType.None;
		private Point    _mousePosRelativeToThis;
		private Point    _lastMousePos;
		private bool     _lastMousePosInitialized;
		/// <summary>
		/// When true, a resize grows both opposite sides by the same amount so the center stays
		/// put; otherwise the side opposite the dragged thumb stays fixed.
		/// </summary>
		private bool     _preserveCenterOnResize = false;
		private Thumb    _draggedThumb; // may be null
		/// <summary>
		/// Added to every cursor position before it is passed to the ICursor.
		/// </summary>
		private Point    _posOffset = new Point(0, 0);
		private ICursor  _cursor;
		private CursorData _currentCursorData = new CursorData();
	#endregion

		public Adorner()
		{
			// Must run before the dictionary is filled, because the thumb fields used as keys are
			// created by the markup.
			InitializeComponent();

			// For the top-left corner WidthChange and HeightChange are -1, so dragging left or up
			// (a negative local delta) makes the adorner larger.
			_dragData.Add(resize00, new DragData { CursorAngle = 45,  DragType = DragType.Size, WidthChange = -1, HeightChange = -1, HSignInverse = -1, VSign =  1 });
			_dragData.Add(resize10, new DragData { CursorAngle = 135, DragType = DragType.Size, WidthChange =  1, HeightChange = -1, HSignInverse =  1, VSign =  1 });
			_dragData.Add(resize01, new DragData { CursorAngle = 135, DragType = DragType.Size, WidthChange = -1, HeightChange =  1, HSignInverse = -1, VSign = -1 });
			_dragData.Add(resize11, new DragData { CursorAngle = 45,  DragType = DragType.Size, WidthChange =  1, HeightChange =  1, HSignInverse =  1, VSign = -1 });

			_dragData.Add(resizeTop,    new DragData { CursorAngle = 90, DragType = DragType.Size, WidthChange =  0, HeightChange = -1, HSignInverse = -1, VSign =  1 });
			_dragData.Add(resizeBottom, new DragData { CursorAngle = 90, DragType = DragType.Size, WidthChange =  0, HeightChange =  1, HSignInverse =  1, VSign = -1 });
			_dragData.Add(resizeLeft,   new DragData { CursorAngle = 0,  DragType = DragType.Size, WidthChange = -1, HeightChange =  0, HSignInverse = -1, VSign =  1 });
			_dragData.Add(resizeRight,  new DragData { CursorAngle = 0,  DragType = DragType.Size, WidthChange =  1, HeightChange =  0, HSignInverse =  1, VSign = -1 });

			// The base cursor angles step by 90 degrees around the corners, so each corner's
			// rotate cursor faces outward.
			_dragData.Add(rotate00, new DragData    { CursorAngle = 0,   DragType = DragType.Rotate,    RotateIsLeft =  true, RotateIsTop =  true } );
			_dragData.Add(rotate10, new DragData    { CursorAngle = 90,  DragType = DragType.Rotate,    RotateIsLeft = false, RotateIsTop =  true } );
			_dragData.Add(rotate01, new DragData    { CursorAngle = 270, DragType = DragType.Rotate,    RotateIsLeft =  true, RotateIsTop = false } );
			_dragData.Add(rotate11, new DragData    { CursorAngle = 180, DragType = DragType.Rotate,    RotateIsLeft = false, RotateIsTop = false } );

			_dragData.Add(thumbMove,new DragData    { CursorAngle = 0,   DragType = DragType.Move } );
		}
	#region Control events
		/// <summary>
		/// The inverse rotation puts the pointer offset into unrotated coordinates; the next
		/// MouseMove overwrites _mousePosRelativeToThis. The corner's angular offset is cached here
		/// and used for the whole drag.
		/// </summary>
		private void rotate_DragStarted(object sender, DragStartedEventArgs e)
		{
			_currentDragOperation = DragType.Rotate;
			_draggedThumb = (Thumb)sender;
			var inv = trRotate.Inverse.Transform(new Point(e.HorizontalOffset - _x, e.VerticalOffset - _y));
			_mousePosRelativeToThis.X = inv.X;
			_mousePosRelativeToThis.Y = inv.Y;
			DragData data = _dragData[_draggedThumb];
			data.RotateAdornerAngleRad = GetRotateAdornerAngle(data, Width/2, Height/2);
		}

		// update cursor when user moves mouse outside of thumb
		// because thumb is disabled while drag is in progress
		private void thumb_MouseEnter(object sender, MouseEventArgs e)
		{
			_overThumbCurrently++;
			Thumb thumb = (Thumb)sender;
			DragData data = _dragData[thumb];
			// The cursor shape comes from the thumb's drag type, and its angle comes from the
			// thumb's base angle plus the current rotation.
			ShowCursor(data.DragType, e.GetPosition(this), data.CursorAngle);
		}

		private void thumb_MouseLeave(object sender, MouseEventArgs e)
		{
			_overThumbCurrently--;

			// During a drag the cursor is left as it is, so it keeps the drag shape once the
			// pointer slips off the thumb.
			if(_draggedThumb == null)
				ShowDefaultCursor();
		}

		/// <summary>
		/// Gives the angle, in radians, from the center toward the chosen corner, less pi. For a
		/// 100 by 100 adorner, the top-left corner gives atan2(50, 50) - pi = -135 degrees.
		/// </summary>
		private double GetRotateAdornerAngle(DragData data, double centerX, double centerY)
		{
			double dx = data.RotateIsLeft ?  centerX : -centerX;
			double dy = data.RotateIsTop  ?  centerY : -centerY;
			double angle = Math.Atan2(dx, dy) - Math.PI; // cursor angle to the center of rotation
			return angle;
		}

		private double RadFromDeg(double angle)
		{
			return angle * Math.PI / 180;
		}

		private double DegFromRad(double angle)
		{
			return angle *180 / Math.PI;
		}

		/// <summary>
		/// Runs for every pointer move over a thumb, drag or not. Deltas come from consecutive
		/// events, not from the drag start.
		/// </summary>
		private void thumb_MouseMove(object sender, MouseEventArgs e)
		{
			_mousePosRelativeToThis = e.GetPosition(this);

			// After StartMoveDrag the first event only records the position, so the adorner does
			// not jump by the distance from an old last position.
			if(_lastMousePosInitialized == false)
			{
				_lastMousePos.X = _mousePosRelativeToThis.X;
				_lastMousePos.Y = _mousePosRelativeToThis.Y;
				_lastMousePosInitialized = true;
				return;
			}

			var mouseGlobalDelta = new Point{ 
											 X = _mousePosRelativeToThis.X - _lastMousePos.X, 
											 Y = _mousePosRelativeToThis.Y - _lastMousePos.Y
											};
			// The cursor follows the pointer even when no drag is active.
			UpdateCursorPos(_mousePosRelativeToThis);

			switch(_currentDragOperation)
			{
				case DragType.Move:
					{
						// With bounds set, each axis is clamped to [bounds.X, bounds.Right -
						// Width]. For example, bounds 0 to 500, Width 100 and newX 450 give _x =
						// 400.
						if(_hasBounds)
						{
							double newX = _x + mouseGlobalDelta.X;
							double newY = _y + mouseGlobalDelta.Y;
							if(newX < _bounds.X)
							{
								_x = _bounds.X;
							}
							else if(newX + Width > _bounds.Right)
							{
								_x = _bounds.Right - Width;
							}
							else
							{
								_x = newX;
							}
							if(newY < _bounds.Y)
							{
								_y = _bounds.Y;
							}
							else if(newY + Height > _bounds.Bottom)
							{
								_y = _bounds.Bottom - Height;
							}
							else
							{
								_y = newY;
							}
						}
						else
						{
							// Without bounds, the full pointer delta is applied.
							_x += mouseGlobalDelta.X;
							_y += mouseGlobalDelta.Y;
						}
						
						trTranslate.X = _x;
						trTranslate.Y = _y;
						// The adorned object gets the same coordinates as trTranslate, so both
						// stay aligned.
						if(_adornedObject != null)
						{
							_adornedObject.X = _x;
							_adornedObject.Y = _y;
						}
						InvokeUpdated();
					}
					break;
				
				case DragType.Rotate:
					{
						// After reparenting inside of _gridControl the rotation center
						// is not initial (half of width and height) as would be expected
						// it contains some additional constant global offset which is
						// accounted for here.
						// Probably it is somehow connected with UserControl itself.

						double globalHalfWidth = Width/2;
						double globalHalfHeight = Height/2;
						// The center is the unrotated rectangle's midpoint in the same space as
						// _mousePosRelativeToThis.
						var globalCenter = new Point(_x + globalHalfWidth, _y + globalHalfHeight);
						
						// (_mousePosRelativeToThis - globalCenter) vector points from globalCenter to mouse position
						DragData data = _dragData[_draggedThumb];
						// The angle of the center-to-pointer vector plus the cached corner offset.
						// With the top-left thumb of a 100 by 100 adorner and the pointer still on
						// that corner, atan2(50, -50) = 135 degrees plus -135 degrees gives 0, so
						// grabbing a corner causes no jump.
						_angle = DegFromRad(Math.Atan2(globalCenter.X - _mousePosRelativeToThis.X, -globalCenter.Y + _mousePosRelativeToThis.Y) 
										  + data.RotateAdornerAngleRad);
						trRotate.Angle = _angle;
						if(_adornedObject != null)
							_adornedObject.Angle = _angle;
						
						// The cursor turns with the adorner, keeping its base angle relative to
						// the rotated edge.
						UpdateCursorAngle();
						InvokeUpdated();
					}
					break;
				
				case DragType.Size:
					{
						// Undoing the rotation puts the screen delta on the adorner's own axes, so
						// dragging along a rotated edge changes only that dimension.
						Point transformedDelta = trRotate.Inverse.Transform(mouseGlobalDelta);

						DragData data = _dragData[_draggedThumb];

						double localDeltaWidth = transformedDelta.X;
						double localDeltaHeight = transformedDelta.Y;
						if(_preserveCenterOnResize == false)
						{
							// 1 * 1 -> 1
							// 1 * -1 -> -1
							// -1 * 1 -> -1
							// -1 * -1 -> 1
							localDeltaWidth *= data.WidthChange;
							// For example, on the right edge (WidthChange 1, HeightChange 0) a
							// local move of 10 adds 10 to the width and leaves the height
							// unchanged.
							localDeltaHeight *= data.HeightChange;

							// Size bottoms out at zero instead of going negative when the pointer
							// crosses the opposite side.
							if(Width + localDeltaWidth < 0)
								localDeltaWidth = -Width;
							if(Height + localDeltaHeight < 0)
								localDeltaHeight = -Height;

							// Note: transform is: inner local -> adorner local -> outer global

							// moved data is the ghost volume or side that is removed after resize
							// (because we increase width/height by localDeltaWidth and after rotation it will be outside of initial volume)

							// We rotate it to adorner-relative coords and then add difference in apparent width/height to adorner width
							// - this way volume will be preserved when rotated into global coords

							// data.HSignInverse and data.VSign define rotation sign for mouse movement along x or y axis into global coords
							// (global in relation to adorner local that is ==1 when not rotated)
							double movedWidth = localDeltaWidth / 2;
							double movedHeight = localDeltaHeight / 2;

							var movedWidthVectorGlobal = new Point(data.HSignInverse * movedWidth,  data.VSign * movedHeight);
							Point movedWidthVectorForAdornerLocal = trRotate.Inverse.Transform(movedWidthVectorGlobal);
							//                                      ^^^ inverse of outer transform is inner transform

							double deltaForAdornerLocalWidth = movedWidthVectorForAdornerLocal.X - movedWidth;
							// The same logic with VSign: the top edge gives d/2 + d/2 = d, so _y
							// drops by d, and the bottom edge gives 0.
							double deltaForAdornerLocalHeight = movedWidthVectorForAdornerLocal.Y + movedHeight;

							Width += localDeltaWidth;
							Height += localDeltaHeight;

							_x += deltaForAdornerLocalWidth;
							_y -= deltaForAdornerLocalHeight;
						}
						else
						{
							// [       original      ]        [     new     ]
							// -_width/2           _width/2  -_width/2  _width/2
							// localDeltaWidth = localDeltaGrow*2

							// [                   new                     ]
							// -(_width/2 + localDeltaGrow)   _width/2 + localDeltaGrow
							// -_width/2 - localDeltaGrow = -(_width/2 + localDeltaGrow)
							// so if preserve center mode, x shifts by -localDeltaGrowX and y by -localDeltaGrowY
							// (grow is relative to _width/2 because we preserve center of adorner)

							localDeltaWidth *= data.WidthChange * 2;
							localDeltaHeight *= data.HeightChange * 2;

							if(Width + localDeltaWidth < 0)
								localDeltaWidth = -Width;
							if(Height + localDeltaHeight < 0)
								localDeltaHeight = -Height;

							var localDeltaGrowX = localDeltaWidth / 2;
							var localDeltaGrowY = localDeltaHeight / 2;

							Width += localDeltaWidth;
							Height += localDeltaHeight;

							_x -= localDeltaGrowX;
							_y -= localDeltaGrowY;
						}

						// Clamping uses the unrotated rectangle (_x, _y, Width, Height). A left
						// edge that overshoots is trimmed from the width: for bounds.X 0 and _x
						// -5, Width shrinks by 5 and _x becomes 0.
						if(_hasBounds)
						{
							if(_x < _bounds.X)
							{
								Width -= _bounds.X - _x;
								_x = _bounds.X;
							}
							if(_x + Width > _bounds.Right)
							{
								Width = _bounds.Right - _x;
							}
							if(_y < _bounds.Y)
							{
								Height -= _bounds.Y - _y;
								_y = _bounds.Y;
							}
							if(_y + Height > _bounds.Bottom)
							{
								Height = _bounds.Bottom - _y;
							}
						}

						trTranslate.X = _x;
						trTranslate.Y = _y;
						if(_adornedObject != null)
						{
							_adornedObject.X = _x;
							_adornedObject.Y = _y;
							// Size reaches the adorned object only on resize, after bounds
							// clamping.
							_adornedObject.ObjectWidth = Width;
							_adornedObject.ObjectHeight = Height;
						}

						InvokeUpdated();
					}
					break;
			}

			// Stored after the switch so the next event's delta is measured from this position.
			_lastMousePos.X = _mousePosRelativeToThis.X;
			_lastMousePos.Y = _mousePosRelativeToThis.Y;
		}

		/// <summary>
		/// Starts a move drag without a thumb press, for example to drag an adorner as soon as it
		/// is created. The null event args are never read by thumb_DragStarted.
		/// </summary>
		public void StartMoveDrag()
		{
			_lastMousePosInitialized = false;
			thumb_DragStarted(thumbMove, null);
		}

		/// <summary>
		/// Shared start handler; the operation comes from the sender's DragData.
		/// </summary>
		private void thumb_DragStarted(object sender, DragStartedEventArgs e)
		{
			DragData data = _dragData[(Thumb)sender];
			_currentDragOperation = data.DragType;
			_draggedThumb = (Thumb)sender;
		}

		private void thumb_DragCompleted(object sender, DragCompletedEventArgs e)
		{
			_currentDragOperation = DragType.None;
			_draggedThumb = null;

			// The default cursor returns only if the pointer is over no thumb; otherwise the last
			// entered thumb's cursor stays.
			if(_overThumbCurrently == 0)
				ShowDefaultCursor();
		}

		/// <summary>
		/// Ends a move begun by StartMoveDrag the same way a normal drag completes.
		/// </summary>
		private void thumbMove_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			_currentDragOperation = DragType.None;
			_draggedThumb = null;

			if(_overThumbCurrently == 0)
				ShowDefaultCursor();
		}
	#endregion
	#region Setters
		/// <summary>
		/// The argument must be non-null, since its values are read at once. Position, angle and
		/// size are copied from the object into the adorner; Updated is not raised.
		/// </summary>
		public void SetAdornedObject(IAdornedObject adornedObject)
		{
			_adornedObject = adornedObject;
			_x = _adornedObject.X;
			_y = _adornedObject.Y;
			_angle = _adornedObject.Angle;
			Width = _adornedObject.ObjectWidth;
			Height = _adornedObject.ObjectHeight;

			trTranslate.X = _x;
			trTranslate.Y = _y;
			trRotate.Angle = _angle;
		}

		/// <summary>
		/// The bounds are in the same coordinates as _x and _y and take effect on the next move or
		/// resize; the current position is not clamped here, and rotation is never clamped.
		/// </summary>
		public void SetBounds(double x, double y, double width, double height)
		{
			_bounds.X = x;
			_bounds.Y = y;
			_bounds.Width = width;
			_bounds.Height = height;
			_hasBounds = true;
		}

		public void ResetBounds()
		{
			_hasBounds = false;
		}

		public void SetZoom(double newZoomLevel)
		{
			// Stored even without a frame, so a frame attached later gets the current zoom.
			_zoomLevel = newZoomLevel;
			if(_adornerFrame != null)
				_adornerFrame.SetZoom(_zoomLevel);
		}

		public void SetAdornerFrame(IAdornerFrame frame)
		{
			if(_adornerFrame == frame)
				return;
			if(_adornerFrame != null)
			{
				// The old frame is taken out of the grid before Detached so it is no longer shown.
				gridControl.Children.Remove((UIElement)_adornerFrame);
				_adornerFrame.Detached();
			}

			_adornerFrame = frame;
			if(_adornerFrame != null)
			{
				// A frame must be a FrameworkElement as well as an IAdornerFrame, or this cast
				// throws.
				FrameworkElement element = (FrameworkElement)_adornerFrame;

				Grid.SetRowSpan(element, 3);
				Grid.SetColumnSpan(element, 3);

				// Index 0 makes it the first child, so it is drawn beneath the thumbs that follow
				// it. Passing null just removes the current frame.
				gridControl.Children.Insert(0, element);

				// Attached comes first, then the frame gets the current zoom and size so it can
				// draw correctly from the start.
				_adornerFrame.Attached();
				_adornerFrame.SetZoom(_zoomLevel);
				_adornerFrame.SizeChanged(Width, Height);
			}
		}

		public IAdornerFrame GetAdornerFrame()
		{
			return _adornerFrame;
		}

		/// <summary>
		/// Must be called before any thumb is entered or any drag ends, because the cursor methods
		/// call _cursor without a null check.
		/// </summary>
		public void SetCursor(ICursor cursor)
		{
			_cursor = cursor;
		}
	#endregion

	#region Cursor
		private void ShowDefaultCursor()
		{
			_cursor.Show(CursorType.Default);
		}

		private void ShowCursor(DragType type, Point pos, double angle)
		{
			CursorType newCursor;
			switch(type)
			{
				case DragType.Move:   newCursor = CursorType.Move; break;
				case DragType.Rotate: newCursor = CursorType.Rotate; break;
				case DragType.Size:   newCursor = CursorType.Size; break;
				case DragType.None:   newCursor = CursorType.Default; break;
				// Unreachable for the four declared values; it guards against a value cast from an
				// integer.
				default: throw new ArgumentException("Unknown drag type: " + type.ToString());
			}

			_cursor.Show(newCursor);
			// Storing the base angle lets later rotate steps call UpdateCursorAngle alone. For
			// example, a right-edge thumb (base 0) on an adorner at 30 degrees shows the cursor at
			// 30 degrees.
			_currentCursorData.InitAngle = angle;
			UpdateCursorAngle();
			UpdateCursorPos(pos);
		}

		private void UpdateCursorAngle()
		{
			_cursor.SetAngle(_currentCursorData.InitAngle + _angle);
		}

		public void SetCursorPosOffset(Point offset)
		{
			_posOffset = offset;
		}

		private void UpdateCursorPos(Point pos)
		{
			_cursor.SetPos(pos.X + _posOffset.X, pos.Y + _posOffset.Y);
		}
	#endregion

		/// <summary>
		/// The frame is given the adorner's Width and Height, not the grid's new size from the
		/// event.
		/// </summary>
		private void gridControl_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if(_adornerFrame != null)
				_adornerFrame.SizeChanged(Width, Height);
		}
	#region Utility
		/// <summary>
		/// Truncates toward zero, then rounds up when the fraction is at least 0.5: 2.5 gives 3.
		/// For negatives the fraction is zero or less, so -2.7 gives -2.
		/// </summary>
		private int RobustRound(double value)
		{
			var integer = (int)(value);
			var fraction = value - integer;
			if(fraction >= 0.5)
				return integer + 1;
			return integer;			
		}
	#endregion
	}
}
