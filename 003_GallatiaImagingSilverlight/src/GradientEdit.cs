/*
 * Edits the colour stops of a linear gradient through draggable marks. Three collections stay
 * index-aligned: the Gradients list, the stops of gradBrush, and the marks in panelMarks, where
 * each mark's Tag holds its index. To add a stop, press on the gradient bar: a temporary mark
 * appears in panelTempAdd, follows the pointer while taking the colour sampled from the brush, and
 * is committed on release. Pressing a mark and moving it slides its offset, and pulling it far
 * enough downward removes it. A press and release without movement selects the mark and raises
 * RequestColorPicker. ValueChanged is raised after each edit that changes the list.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Collections.Generic;

namespace Gallatia.Imaging.Silverlight {
	public partial class GradientEdit : UserControl {
		/// <summary>
		/// rectGradient_MouseLeftButtonDown refuses to start an add once Gradients.Count reaches
		/// this.
		/// </summary>
		private const int MAX_GRADIENT_STOPS = 60;
		/// <summary>
		/// Pointer travel in pixels, on either axis, past which a press on a mark counts as a drag
		/// rather than a selecting click.
		/// </summary>
		private const int SLICE_THRESHOLD_PIXELS = 16;
		/// <summary>
		/// Downward pull in pixels past which a dragged mark is removed, unless it is the only stop
		/// left.
		/// </summary>
		private const int DELETE_THRESHOLD = 116;

		public event EventHandler RequestColorPicker;

		public string Title;
		public bool AutoSelectOnAdd = false;

		public delegate void ValueChangedHandler(GradientEdit sender, List<GradientInfo> gradient);
		public event ValueChangedHandler ValueChanged;

		/// <summary>
		/// Entry i matches gradBrush.GradientStops[i] and panelMarks.Children[i]; RemoveMark,
		/// CurrentColor and the selection loops index all three with the same number.
		/// </summary>
		public List<GradientInfo> Gradients = new List<GradientInfo>();

		private bool _isOnMark = false;
		private GradientMark _selectedMark = null;
		private bool _isMoving = false;
		/// <summary>
		/// Pixel gap between the mark's left edge and the pointer at press. mark_MouseMove steps it
		/// one unit toward zero per move event, so the mark eases under the pointer: pressing 5 px
		/// right of the edge gives -5, which reaches 0 after five moves.
		/// </summary>
		private int _moveOffset = 0;
		private DateTime _timeDown = DateTime.MinValue;
		private TimeSpan _moveTimeThreshold = TimeSpan.FromMilliseconds(400);
		/// <summary>
		/// The mark shown in panelTempAdd during an add; the mark handlers ignore events from it
		/// until it is committed and this field is cleared.
		/// </summary>
		private GradientMark _tempMark;
		/// <summary>
		/// Pixel width used to convert between positions and stop offsets (offset = x /
		/// TotalWidth); rectGradient_SizeChanged replaces it.
		/// </summary>
		private double TotalWidth = 387;
		private bool _isDraggingOnGradient = false;
		private Random _random = new Random();

		public GradientEdit() {
			InitializeComponent();
		}

		/// <summary>
		/// Rebuilds every stop and mark from Gradients and reselects by index. If the old selected
		/// index no longer exists, nothing ends up selected.
		/// </summary>
		public void RecreateGradients() {
			GradientStopCollection stops = gradBrush.GradientStops;
			UIElementCollection children = panelMarks.Children;
			int selected = _selectedMark == null ? -1 : (int)_selectedMark.Tag;
			_selectedMark = null;
			stops.Clear();
			children.Clear();

			int count = Gradients.Count;
			for(int i = 0; i < count; i++) {
				GradientInfo item = Gradients[i];
				stops.Add(new GradientStop { Offset = item.Offset, Color = item.Color });
				GradientMark mark = new GradientMark { Color = item.Color, Tag = i };
				mark.MouseLeftButtonDown += mark_MouseLeftButtonDown;
				mark.MouseLeftButtonUp += mark_MouseLeftButtonUp;
				mark.MouseMove += mark_MouseMove;
				mark.DeleteCompleted += mark_DeleteCompleted;
				// For example, offset 0.5 with width 387 places the mark at 193.5 px.
				Canvas.SetLeft(mark, item.Offset * TotalWidth);
				children.Add(mark);
				if(i == selected) {
					mark.IsSelected = true;
					_selectedMark = mark;
				}
			}
			if(ValueChanged != null)
				ValueChanged(this, Gradients);
		}

		/// <summary>
		/// Raises only the given mark to z-index 1 and drops any other raised mark back to 0, so
		/// the pressed mark draws above its neighbours.
		/// </summary>
		private void MoveToTop(GradientMark mark) {
			UIElementCollection children = panelMarks.Children;
			int z;
			foreach(GradientMark m in children) {
				if(m != mark) {
					z = Canvas.GetZIndex(m);
					if(z > 0)
						Canvas.SetZIndex(m, 0);
				}
			}
			Canvas.SetZIndex(mark, 1);
		}

		private void mark_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			if(sender == _tempMark)
				return;
			e.Handled = true;

			_isOnMark = true;
			_isMoving = false;
			GradientMark mark = (GradientMark)sender;
			MoveToTop(mark);
			mark.CaptureMouse();
			posDown = e.GetPosition(rectGradient);
			// Pointer and mark left edge are both taken relative to rectGradient, so the
			// difference is the grab offset.
			_moveOffset = (int)(Canvas.GetLeft(mark) - posDown.X);
			_timeDown = DateTime.Now;
		}

		public Color CurrentColor {
			get {
				if(_selectedMark == null)
					return Colors.Black;
				else
					return _selectedMark.Color;
			}
			set {
				if(_selectedMark == null)
					return;
				// Tag is the shared index, so the brush stop, the list entry and the mark are
				// updated together.
				int index = (int)_selectedMark.Tag;
				gradBrush.GradientStops[index].Color = value;
				Gradients[index].Color = value;
				_selectedMark.Color = value;
				if(ValueChanged != null)
					ValueChanged(this, Gradients);
			}
		}

		/// <summary>
		/// Press position, shared by mark drags and gradient adds; mark_MouseMove measures the pull
		/// and the drag threshold from it.
		/// </summary>
		Point posDown = new Point();
		private void mark_MouseMove(object sender, MouseEventArgs e) {
			if(sender == _tempMark)
				return;
			if(!_isOnMark)
				return;
			GradientMark mark = (GradientMark)sender;
			int index = (int)mark.Tag;
			if(index < 0)
				return;
			Point posMove = e.GetPosition(rectGradient);
			int yDiff = (int)(posMove.Y - posDown.Y);
			// Only a downward pull counts toward deletion; moving upward resets the extension to
			// 0.
			if(yDiff > 0) {
				mark.SetRopeLengthExtension(yDiff);
				if(yDiff > DELETE_THRESHOLD) {
					// RemoveMark returns false for the last remaining stop; the mark then just
					// keeps following the pointer.
					if(RemoveMark(index)) {
						if(mark == _selectedMark)
							_selectedMark = null;
						mark.ReleaseMouseCapture();
						_isOnMark = false;
						if(ValueChanged != null)
							ValueChanged(this, Gradients);
						return;
					}
				}
			} else {
				mark.SetRopeLengthExtension(0);
			}
			// Once set, the moving state stays until the next press resets it. It also trips after
			// 400 ms held, even without travel.
			if(!_isMoving) {
				if(Math.Abs(posMove.X - posDown.X) > SLICE_THRESHOLD_PIXELS ||
					Math.Abs(posMove.Y - posDown.Y) > SLICE_THRESHOLD_PIXELS ||
					DateTime.Now - _timeDown > _moveTimeThreshold) {
					_isMoving = true;
				}
			}
			if(_moveOffset > 0)
				_moveOffset--;
			else if(_moveOffset < 0)
				_moveOffset++;
			float offsetX = (float)posMove.X + _moveOffset;
			// The offset is not clamped. For example, pointer x 100 with _moveOffset -2 gives 98 /
			// 387 ≈ 0.253.
			Gradients[index].Offset = (float)(offsetX / TotalWidth);
			gradBrush.GradientStops[index].Offset = Gradients[index].Offset;
			Canvas.SetLeft(mark, offsetX);

			if(ValueChanged != null)
				ValueChanged(this, Gradients);
		}

		private void mark_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			if(sender == _tempMark)
				return;
			e.Handled = true;
			_isOnMark = false;
			GradientMark mark = (GradientMark)sender;
			mark.ResetRopeLengthExtension();
			mark.ReleaseMouseCapture();
			// A click without drag selects. The loop bound is Gradients.Count because marks and
			// list entries are aligned.
			if(!_isMoving) {
				int count = Gradients.Count;
				UIElementCollection children = panelMarks.Children;
				for(int i = 0; i < count; i++) {
					GradientMark m = (GradientMark)children[i];
					m.IsSelected = false;
				}

				mark.IsSelected = true;
				_selectedMark = mark;
				if(RequestColorPicker != null)
					RequestColorPicker(this, null);
			}
		}

		public void DeselectAllGradients() {
			int count = Gradients.Count;
			UIElementCollection children = panelMarks.Children;
			for(int i = 0; i < count; i++) {
				GradientMark m = (GradientMark)children[i];
				m.IsSelected = false;
			}
		}

		public void ShakeRandomGradient() {
			if(Gradients.Count == 0)
				return;
			GradientMark mark = (GradientMark)panelMarks.Children[_random.Next(Gradients.Count)];
			mark.Shake();
		}

		/// <summary>
		/// Removed marks wait in panelDeletions until their Delete finishes and raises
		/// DeleteCompleted, and are detached here.
		/// </summary>
		private void mark_DeleteCompleted(object sender, EventArgs e) {
			panelDeletions.Children.Remove((UIElement)sender);
		}

		/// <summary>
		/// _isOnMark is checked first so that a press already handled by a mark does not also begin
		/// an add.
		/// </summary>
		private void rectGradient_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			if(_isOnMark || Gradients.Count >= MAX_GRADIENT_STOPS)
				return;
			_isDraggingOnGradient = true;
			gridGradientHit.CaptureMouse();
			posDown = e.GetPosition(rectGradient);
			double x = posDown.X / TotalWidth;
			// The new mark takes the colour the gradient already has at that point, so adding it
			// does not visibly change the gradient.
			Color c = GetColorAtHorizPoint(gradBrush, x);
			_tempMark = new GradientMark { Color = c, Tag = Gradients.Count };
			_tempMark.MouseLeftButtonDown += mark_MouseLeftButtonDown;
			_tempMark.MouseLeftButtonUp += mark_MouseLeftButtonUp;
			_tempMark.MouseMove += mark_MouseMove;
			_tempMark.DeleteCompleted += mark_DeleteCompleted;
			Canvas.SetLeft(_tempMark, x * TotalWidth);
			panelTempAdd.Children.Add(_tempMark);
		}

		private void rectGradient_MouseMove(object sender, MouseEventArgs e) {
			if(_isOnMark || _tempMark == null)
				return;
			if(!_isDraggingOnGradient)
				return;
			Point pos = e.GetPosition(rectGradient);
			double x = pos.X / TotalWidth;
			Color c = GetColorAtHorizPoint(gradBrush, x);
			_tempMark.Color = c;
			Canvas.SetLeft(_tempMark, x * TotalWidth);
			_tempMark.PreviewAdd(true);
		}

		private void rectGradient_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			if(_isOnMark || _tempMark == null)
				return;
			_isDraggingOnGradient = false;
			gridGradientHit.ReleaseMouseCapture();
			Point pos = e.GetPosition(rectGradient);
			double x = pos.X / TotalWidth;
			// The mark joins at the end of all three collections, so its index is the current
			// count.
			_tempMark.Tag = Gradients.Count;
			_tempMark.PreviewAdd(false);
			panelTempAdd.Children.Clear();
			panelMarks.Children.Add(_tempMark);

			// The colour is sampled again before the new stop is added, so it is read from the
			// existing gradient. x is not clamped, but the sampler clamps it for the colour
			// lookup.
			GradientInfo item = new GradientInfo((float)x, GetColorAtHorizPoint(gradBrush, x));
			gradBrush.GradientStops.Add(new GradientStop { Offset = item.Offset, Color = item.Color });
			Gradients.Add(item);
			if(AutoSelectOnAdd) {
				DeselectAllGradients();
				_tempMark.IsSelected = true;
				_selectedMark = _tempMark;
				if(RequestColorPicker != null)
					RequestColorPicker(this, null);
			}
			_tempMark = null;

			if(ValueChanged != null)
				ValueChanged(this, Gradients);
		}

		/// <summary>
		/// Removes the same index from the list, the brush and panelMarks. It moves the mark to
		/// panelDeletions to play Delete and renumbers the remaining Tags. If the removed mark was
		/// selected, the mark now at its index, or else the last mark, becomes selected.
		/// </summary>
		private bool RemoveMark(int index) {
			if(Gradients.Count <= 1)
				return false;
			int count = Gradients.Count;
			GradientStopCollection stops = gradBrush.GradientStops;
			UIElementCollection children = panelMarks.Children;
			GradientInfo item = Gradients[index];
			Gradients.RemoveAt(index);
			stops.RemoveAt(index);
			GradientMark markRemoved = (GradientMark)children[index];
			children.RemoveAt(index);
			panelDeletions.Children.Add(markRemoved);
			markRemoved.Delete();
			// A Tag of -1 makes mark_MouseMove ignore the captured mark's remaining moves.
			markRemoved.Tag = -1;
			count = Gradients.Count;

			for(int i = 0; i < count; i++) {
				((GradientMark)(children[i])).Tag = i;
			}
			if(markRemoved.IsSelected) {
				int indexTarget = index;
				if(indexTarget >= count)
					indexTarget = count - 1;
				GradientMark markTarget = (GradientMark)(children[indexTarget]);
				markTarget.IsSelected = true;
				_selectedMark = markTarget;
				if(RequestColorPicker != null)
					RequestColorPicker(this, null);
			}
			return true;
		}

		/// <summary>
		/// Linear ARGB interpolation between the nearest stops. x is clamped to the outermost
		/// offsets so both Where queries find a stop. Example: stops black at 0 and white at 1, x =
		/// 0.25, factor 0.25, each colour channel 255 × 0.25 = 63.75, truncated to 63.
		/// </summary>
		private Color GetColorAtHorizPoint(LinearGradientBrush brush, double x) {
			if(brush.GradientStops.Count == 0)
				return Colors.Black;
			double maxOffset = brush.GradientStops.Max(n => n.Offset);
			if(x > maxOffset)
				x = maxOffset;
			double minOffset = brush.GradientStops.Min(n => n.Offset);
			if(x < minOffset)
				x = minOffset;

			GradientStop stopA = brush.GradientStops.Where(n => n.Offset <= x).OrderBy(n => n.Offset).Last();
			GradientStop stopB = brush.GradientStops.Where(n => n.Offset >= x).OrderBy(n => n.Offset).First();
			float factor = 0;
			// When x sits exactly on a stop, stopA and stopB are the same offset and the factor
			// stays 0.
			if(stopA.Offset != stopB.Offset) {
				factor = (float)((x - stopA.Offset) / (stopB.Offset - stopA.Offset));
			}
			return Color.FromArgb(
				(byte)((stopB.Color.A - stopA.Color.A) * factor + stopA.Color.A),
				(byte)((stopB.Color.R - stopA.Color.R) * factor + stopA.Color.R),
				(byte)((stopB.Color.G - stopA.Color.G) * factor + stopA.Color.G),
				(byte)((stopB.Color.B - stopA.Color.B) * factor + stopA.Color.B));
		}

		/// <summary>
		/// Projects a point in the rectangle onto the brush's start–end line, scaled to the
		/// rectangle's actual size. The signed distance along that line, divided by the line's
		/// length, gives the position, and the colour is then interpolated as in
		/// GetColorAtHorizPoint.
		/// </summary>
		private Color GetColorAtPoint(Rectangle theRec, Point thePoint) {
			LinearGradientBrush theBrush = (LinearGradientBrush)theRec.Fill;
			double y = thePoint.Y; double x = thePoint.X;
			double x1 = theBrush.StartPoint.X * theRec.ActualWidth; double y1 = theBrush.StartPoint.Y * theRec.ActualHeight;
			Point start = new Point(x1, y1);
			double x2 = theBrush.EndPoint.X * theRec.ActualWidth;
			double y2 = theBrush.EndPoint.Y * theRec.ActualHeight;
			Point end = new Point(x2, y2);
			Point intercept = new Point();

			if(y1 == y2)  //horizontal gradient
				intercept = new Point(x, y1);
			else if(x1 == x2)   //vertical gradient       
				intercept = new Point(x1, y);
			else   //diagal gradient
			{
				// The foot of the perpendicular from the point is where the gradient line meets
				// the line through the point with slope -1/slope.
				double slope = (y2 - y1) / (x2 - x1); //slope of gradient           
				double slope2 = -1 / slope; //slope of perpendicular line            
				double b = (y1 - (slope * x1));  //y intercept of gradient line         
				double b2 = (y - (slope2 * x));  //y intercept of perpendicular line           
				double poix = (b2 - b) / (slope - slope2); //point of intersection       
				double poiy = (slope * poix) + b;
				intercept = new Point(poix, poiy);
			}

			//find distance ratio of start <-- intercept / start --> end
			double numerator = dist(intercept, start, end);
			// Distance from start to end, i.e. the full length of the gradient line.
			double denominator = dist(end, start, end);
			double ratio = numerator / denominator;
			double max = theBrush.GradientStops.Max(n => n.Offset);
			if(ratio > max)
				ratio = max;
			double min = theBrush.GradientStops.Min(n => n.Offset);
			if(ratio < min)
				ratio = min;

			GradientStop gsBefore = theBrush.GradientStops.Where(n => n.Offset <= ratio).OrderBy(n => n.Offset).Last();
			GradientStop gsAfter = theBrush.GradientStops.Where(n => n.Offset >= ratio).OrderBy(n => n.Offset).First();
			float amount = 0;
			if(gsBefore.Offset != gsAfter.Offset) {
				amount = (float)((ratio - gsBefore.Offset) / (gsAfter.Offset - gsBefore.Offset));
			}
			Color c = new Color();
			byte bA = (byte)((gsAfter.Color.A - gsBefore.Color.A) * amount + gsBefore.Color.A);
			byte bR = (byte)((gsAfter.Color.R - gsBefore.Color.R) * amount + gsBefore.Color.R);
			byte bG = (byte)((gsAfter.Color.G - gsBefore.Color.G) * amount + gsBefore.Color.G);
			byte bB = (byte)((gsAfter.Color.B - gsBefore.Color.B) * amount + gsBefore.Color.B);

			c = Color.FromArgb(bA, bR, bG, bB);
			return c;
		}

		/// <summary>
		/// Euclidean distance from po to px, negated when px lies on the opposite side of po from
		/// pf, judged by Y, or by X when the Y values are equal. Example: po (0,0), pf (10,0), px
		/// (-5,0) gives -5.
		/// </summary>
		private double dist(Point px, Point po, Point pf) {
			//Distance from origin
			double dOPx = Math.Sqrt((px.Y - po.Y) * (px.Y - po.Y) + (px.X - po.X) * (px.X - po.X));
			if((px.Y < po.Y && pf.Y > po.Y || (px.Y > po.Y && pf.Y < po.Y) || (px.Y == po.Y && px.X < po.X && pf.X > po.X) || (px.Y == po.Y && px.X > po.X && pf.X < po.X)))
				dOPx = -dOPx;
			return dOPx;
		}

		/// <summary>
		/// A new width changes every mark's pixel position, so the marks are rebuilt at offset ×
		/// new width.
		/// </summary>
		private void rectGradient_SizeChanged(object sender, SizeChangedEventArgs e) {
			TotalWidth = e.NewSize.Width;
			RecreateGradients();
		}
	}
}
