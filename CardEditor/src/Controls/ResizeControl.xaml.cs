/*
 * Lets the user resize an element placed on a Canvas by dragging one of eight grabber handles
 * whose directions turn with Orientation. A left press starts capture mode, recording the state
 * and window position; each move turns the window delta into canvas units and hands it to Resize;
 * a left release ends capture. Resize moves only the dragged edges, keeps each size at least one
 * unit, and pulls edges onto nearby horizontal and vertical snap points, publishing the matched
 * points through the Snapped lists and their change events. Snapping uses _adjust, kept current by
 * RecalculateOffsets, to align the rotated bounding box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Core.Util;
using ReactiveUI;
using Math = System.Math;

namespace CardEditor.Controls
{
	/// <summary>
	/// Interaction logic for ResizeControl.xaml
	/// </summary>
	public partial class ResizeControl
	{
		public enum ResizeState { Left, Right, Top, Bottom, TopLeft, TopRight, BottomLeft, BottomRight }

		/// <summary>
		/// Length of each axis component of a diagonal grow direction, so diagonal handles also get
		/// a direction vector of length 1.
		/// </summary>
		private static readonly double OneOverRootTwo = 1 / Math.Sqrt(2);
		/// <summary>
		/// About 0.383: a rotated direction whose component along one axis is at most this lies
		/// within 22.5 degrees of the other axis, which UpdateCursor uses to pick a cursor.
		/// </summary>
		private static readonly double AxisThreshold = Math.Sin(Core.Util.Math.ToRadians(22.5));

		public EventHandler IsResizingChanged;
		public EventHandler SnappedHorizontalPointsChanged;
		public EventHandler SnappedVerticalPointsChanged;
		/// <summary>
		/// Element whose Canvas.Left/Top and Width/Height get changed; Resize throws if it is
		/// unset, and RecalculateOffsets reads its size, so it must be set before Orientation is
		/// assigned.
		/// </summary>
		public static readonly DependencyProperty ResizeTargetProperty
			= DependencyProperty.Register(nameof(ResizeTarget), typeof(FrameworkElement), typeof(ResizeControl));
		public FrameworkElement ResizeTarget
		{
			get { return (FrameworkElement)GetValue(ResizeTargetProperty); }
			set { SetValue(ResizeTargetProperty, value); }
		}
		/// <summary>
		/// Window pixels per canvas unit; mouse deltas are divided by it, which is why zero and
		/// negative values are rejected.
		/// </summary>
		public float Scale
		{
			get { return _scale; }
			set
			{
				if (value <= 0)
					throw new ArgumentOutOfRangeException(nameof(value), "Scale must be a positive value");
				_scale = value;
			}
		}
		/// <summary>
		/// Rotation in degrees; setting it re-picks the grabber cursors and recomputes the snap
		/// offsets for the new angle.
		/// </summary>
		public float Orientation
		{
			get { return _orientation; }
			set
			{
				_orientation = value;
				UpdateCursors();
				RecalculateOffsets();
			}
		}
		public bool IsResizing => CurrentState != null;
		/// <summary>
		/// IsResizingChanged fires only when the value actually changes, both on entering and on
		/// leaving capture mode.
		/// </summary>
		public ResizeState? CurrentState
		{
			get { return _currentState; }
			set
			{
				if (value == _currentState)
					return;
				_currentState = value;
				IsResizingChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// A null list turns snapping off on that axis; the tolerance is compared against distances
		/// in canvas units.
		/// </summary>
		public List<HorizontalSnapPoint> HorizontalSnapPoints { get; set; }
		public float HorizontalSnapTolerance { get; set; }
		/// <summary>
		/// Points matched by the latest snap on this axis, replaced only when the set of matches
		/// changes.
		/// </summary>
		public List<HorizontalSnapPoint> SnappedHorizontalPoints { get; } = new List<HorizontalSnapPoint>();

		public List<VerticalSnapPoint> VerticalSnapPoints { get; set; }
		public float VerticalSnapTolerance { get; set; }
		public List<VerticalSnapPoint> SnappedVerticalPoints { get; } = new List<VerticalSnapPoint>();

		/// <summary>
		/// Ignored while a resize is already running. The press position is taken relative to the
		/// main window, the same reference MouseMoveHandler measures against, and the mouse is
		/// captured so moves and the release keep arriving after the pointer leaves the handle.
		/// </summary>
		public void BeginCaptureMode(ResizeState state, MouseEventArgs args)
		{
			if (IsResizing)
				return;

			CurrentState = state;
			_mousePos = args.GetPosition(Application.Current.MainWindow);
			CaptureMouse();
		}

		/// <summary>
		/// Clears the state and the anchor, so later moves are ignored until the next press.
		/// </summary>
		public void EndCaptureMode()
		{
			if (!IsResizing)
				return;

			CurrentState = null;
			_mousePos = null;
			ReleaseMouseCapture();
		}

		private float _scale = 1.0f;

		private ResizeState? _currentState;

		private Point? _mousePos;

		private float _orientation;

		/// <summary>
		/// How far the rotated target's bounding box reaches past its unrotated edges on each axis;
		/// it can be negative.
		/// </summary>
		private Vector _adjust;

		public ResizeControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Leaves the press unhandled so it keeps routing.
		/// </summary>
		private void MouseDownHandler(object sender, MouseButtonEventArgs args)
		{
			args.Handled = false;
		}

		private void MouseMoveHandler(object sender, MouseEventArgs args)
		{
			if (!IsResizing)
				return;

			if (!_mousePos.HasValue)
				return;

			// Dividing by Scale turns window pixels into canvas units: at Scale 2 a 10-pixel drag
			// is 5 units.
			var unscaled = (args.GetPosition(Application.Current.MainWindow) - _mousePos.Value) / Scale;

			var growDir = GetOrientedGrowDirection(CurrentState, _orientation);
			var resize = Resize(growDir, unscaled);

			// The anchor advances only by the movement actually applied, turned back into window
			// pixels. Motion absorbed by the 1-unit minimum or pulled by a snap stays pending for
			// the next move.
			_mousePos += resize * Scale;
			args.Handled = true;
		}

		/// <summary>
		/// Only a left release ends capture; other buttons leave the resize running.
		/// </summary>
		private void MouseUpHandler(object sender, MouseButtonEventArgs args)
		{
			if (args.ChangedButton != MouseButton.Left)
				return;
			// else

			EndCaptureMode();
		}

		/// <summary>
		/// Each grabber handler starts capture with its own state on a left press and marks the
		/// event handled.
		/// </summary>
		private void LeftGrabber_OnMouseDown(object sender, MouseButtonEventArgs args)
		{
			if (args.ChangedButton != MouseButton.Left)
				return;
			// else

			BeginCaptureMode(ResizeState.Left, args);
			args.Handled = true;
		}

		private void RightGrabber_OnMouseDown(object sender, MouseButtonEventArgs args)
		{
			if (args.ChangedButton != MouseButton.Left)
				return;
			// else

			BeginCaptureMode(ResizeState.Right, args);
			args.Handled = true;
		}

		private void TopGrabber_OnMouseDown(object sender, MouseButtonEventArgs args)
		{
			if (args.ChangedButton != MouseButton.Left)
				return;
			// else

			BeginCaptureMode(ResizeState.Top, args);
			args.Handled = true;
		}

		private void BottomGrabber_OnMouseDown(object sender, MouseButtonEventArgs args)
		{
			if (args.ChangedButton != MouseButton.Left)
				return;
			// else

			BeginCaptureMode(ResizeState.Bottom, args);
			args.Handled = true;
		}

		private void TopLeftGrabber_OnMouseDown(object sender, MouseButtonEventArgs args)
		{
			if (args.ChangedButton != MouseButton.Left)
				return;
			// else

			BeginCaptureMode(ResizeState.TopLeft, args);
			args.Handled = true;
		}

		private void TopRightGrabber_OnMouseDown(object sender, MouseButtonEventArgs args)
		{
			if (args.ChangedButton != MouseButton.Left)
				return;
			// else

			BeginCaptureMode(ResizeState.TopRight, args);
			args.Handled = true;
		}

		private void BottomLeftGrabber_OnMouseDown(object sender, MouseButtonEventArgs args)
		{
			if (args.ChangedButton != MouseButton.Left)
				return;
			// else

			BeginCaptureMode(ResizeState.BottomLeft, args);
			args.Handled = true;
		}

		private void BottomRightGrabber_OnMouseDown(object sender, MouseButtonEventArgs args)
		{
			if (args.ChangedButton != MouseButton.Left)
				return;
			// else

			BeginCaptureMode(ResizeState.BottomRight, args);
			args.Handled = true;
		}

		/// <summary>
		/// Projects the input onto growDir (Vector times Vector is a dot product), so only motion
		/// along the handle counts: for BottomRight, (0.707, 0.707), an input of (10, 0) becomes
		/// (5, 5). Then moves the dragged edges, snaps them, writes the new bounds and returns how
		/// far each edge moved.
		/// </summary>
		private Vector Resize(Vector growDir, Vector input)
		{
			if (ResizeTarget == null)
				throw new NullReferenceException("ResizeTarget not defined");
			// else

			var unscaled = growDir * input * growDir;

			var x = Canvas.GetLeft(ResizeTarget);
			var y = Canvas.GetTop(ResizeTarget);
			var width = ResizeTarget.Width;
			var height = ResizeTarget.Height;

			var right = x + width;
			var bottom = y + height;

			double inX, newX;//newValue
			double inY, newY;
			bool snapX = false, snapY = false;//Bool for if use snap point
			// A positive X component drags the right edge; zero or negative works on the left
			// edge, which with zero motion stays put.
			if (growDir.X > 0)
			{
				inX = right;
				// Dragging the far edge can't bring it within one unit of the near edge, so Width
				// stays at least 1.
				newX = Math.Max(x + 1, inX + unscaled.X);
			}
			else
			{
				inX = x;
				// Nor can dragging the near edge.
				newX = Math.Min(right - 1, inX + unscaled.X);
			}
			// Only an edge being dragged snaps; an axis the handle does not move keeps its edges.
			if (HorizontalSnapPoints != null && growDir.X != 0)
				newX = CalculateHorizontalSnapValue(newX, growDir.X < 0, out snapX);

			if (growDir.Y > 0)
			{
				inY = bottom;
				newY = Math.Max(y + 1, inY + unscaled.Y);
			}
			else
			{
				inY = y;
				newY = Math.Min(bottom - 1, inY + unscaled.Y);
			}
			if (VerticalSnapPoints != null && growDir.Y != 0)
				newY = CalculateVerticalSnapValue(newY, growDir.Y < 0, out snapY);

			// When an edge snapped, the axis whose edge moves less wins and the other axis is
			// rescaled so the drag keeps its direction: with unscaled (4, 4) and an X snap moving
			// the right edge by 6, Y also moves by 6. Ties go to X.
			if (snapX || snapY)
			{
				var distanceX = newX - inX;
				var distanceY = newY - inY;
				var vertEdgeDist = snapX ? Math.Abs(distanceX) : double.MaxValue;
				var horEdgeDist = snapY ? Math.Abs(distanceY) : double.MaxValue;
				if (vertEdgeDist <= horEdgeDist)
				{
					if (!snapX)
						throw new InvalidOperationException("Horizontal snap value should exist");
					// else

					if (unscaled.X != 0)
						newY = inY + unscaled.Y * (distanceX / unscaled.X);
				}
				else
				{
					if (!snapY)
						throw new InvalidOperationException("Vertical snap value should exist");
					// else

					if (unscaled.Y != 0)
						newX = inX + unscaled.X * (distanceY / unscaled.Y);
				}
			}
			// The 1-unit minimum holds after snapping too.
			newX = growDir.X > 0 ? Math.Max(x + 1, newX) : Math.Min(right - 1, newX);
			newY = growDir.Y > 0 ? Math.Max(y + 1, newY) : Math.Min(bottom - 1, newY);
			// The far edge changes only the size; moving the near edge shifts Left and shrinks
			// Width by the same amount so the far edge stays put: Left 10, Width 50, new Left 20
			// gives Width 40, right edge still 60.
			if (growDir.X > 0)
				ResizeTarget.Width = newX - x;
			else
			{
				Canvas.SetLeft(ResizeTarget, newX);
				ResizeTarget.Width = width + x - newX;
			}

			if (growDir.Y > 0)
				ResizeTarget.Height = newY - y;
			else
			{
				Canvas.SetTop(ResizeTarget, newY);
				ResizeTarget.Height = height + y - newY;
			}

			// The size changed, so the snap offsets for the rotated box are refreshed before the
			// next move.
			RecalculateOffsets();

			// Distance each dragged edge actually moved, which can differ from the input after
			// clamping and snapping.
			return new Vector(newX - inX, newY - inY);
		}

		/// <summary>
		/// Unit vector in canvas space for the handle, rotated by the given angle in degrees; a
		/// null state throws.
		/// </summary>
		private Vector GetOrientedGrowDirection(ResizeState? state, double orientationDeg)
		{
			var dir = new Vector();
			switch (state)
			{
				case ResizeState.Left:
					dir.X = -1;
					break;
				case ResizeState.Right:
					dir.X = 1;
					break;
				case ResizeState.Top:
					dir.Y = -1;
					break;
				case ResizeState.Bottom:
					dir.Y = 1;
					break;
				case ResizeState.TopLeft:
					dir.X = -OneOverRootTwo;
					dir.Y = -OneOverRootTwo;
					break;
				case ResizeState.TopRight:
					dir.X = OneOverRootTwo;
					dir.Y = -OneOverRootTwo;
					break;
				case ResizeState.BottomLeft:
					dir.X = -OneOverRootTwo;
					dir.Y = OneOverRootTwo;
					break;
				case ResizeState.BottomRight:
					dir.X = OneOverRootTwo;
					dir.Y = OneOverRootTwo;
					break;
				default:
					throw new InvalidOperationException("Current resize state must be valid");
			}

			var rot = Matrix.Identity;
			rot.Rotate(orientationDeg);

			return rot.Transform(dir);
		}

		private void UpdateCursors()
		{
			UpdateCursor(TopLeftGrabber, ResizeState.TopLeft);
			UpdateCursor(TopGrabber, ResizeState.Top);
			UpdateCursor(TopRightGrabber, ResizeState.TopRight);

			UpdateCursor(BottomLeftGrabber, ResizeState.BottomLeft);
			UpdateCursor(BottomGrabber, ResizeState.Bottom);
			UpdateCursor(BottomRightGrabber, ResizeState.BottomRight);

			UpdateCursor(LeftGrabber, ResizeState.Left);
			UpdateCursor(RightGrabber, ResizeState.Right);
		}

		/// <summary>
		/// Picks the cursor from the rotated grow direction: for Right at 30 degrees, (0.866, 0.5)
		/// is off both axes by more than the threshold and its components share a sign, so it gets
		/// SizeNWSE.
		/// </summary>
		private void UpdateCursor(FrameworkElement element, ResizeState state)
		{
			var growDir = GetOrientedGrowDirection(state, _orientation);

			// Left/right or up/down
			var axisAligned = growDir * new Vector(1, 0);
			var axisOrthogonal = growDir * new Vector(0, 1);

			if (Math.Abs(axisAligned) <= AxisThreshold)
			{
				element.Cursor = Cursors.SizeNS;
				return;
			}
			// else

			if (Math.Abs(axisOrthogonal) <= AxisThreshold)
			{
				element.Cursor = Cursors.SizeWE;
				return;
			}
			// else

			bool scalingXIsStretched = Math.Sign(axisAligned) == Math.Sign(axisOrthogonal);
			element.Cursor = scalingXIsStretched ? Cursors.SizeNWSE : Cursors.SizeNESW;
		}

		/// <summary>
		/// Rotates two half-extent corners; the other two are their negatives, so these bound the
		/// rotated box. A 100 by 50 target at 90 degrees reaches 25 horizontally, giving _adjust.X
		/// of -25; a 100 square at 45 degrees gives about 20.7.
		/// </summary>
		private void RecalculateOffsets()
		{
			var halfWidth = (float)ResizeTarget.Width / 2;
			var halfHeight = (float)ResizeTarget.Height / 2;

			var corner = new Vector(-halfWidth, halfHeight);
			var vert = new Vector(halfWidth, halfHeight);

			var rot = Matrix.Identity;
			rot.Rotate(_orientation);

			corner = rot.Transform(corner);
			vert = rot.Transform(vert);

			_adjust.X = Math.Max(Math.Abs(corner.X), Math.Abs(vert.X)) - halfWidth;
			_adjust.Y = Math.Max(Math.Abs(corner.Y), Math.Abs(vert.Y)) - halfHeight;
		}

		/// <summary>
		/// Returns newX pulled to the closest alignment within tolerance, or newX unchanged, and
		/// sets SnappedHorizontalPoints to every point tied for that closest distance.
		/// </summary>
		private double CalculateHorizontalSnapValue(double newX, bool leftEdge, out bool snapped)
		{
			var width = (float)ResizeTarget.Width;
			var left = (float)Canvas.GetLeft(ResizeTarget);

			var bestDelta = float.MaxValue;
			var bestValue = newX;
			List<HorizontalSnapPoint> bestPoints = new List<HorizontalSnapPoint>();

			foreach (var point in HorizontalSnapPoints)
			{
				double pointAlignedX;
				switch (point.Alignment)
				{
					case HorizontalAlignment.Left:
					case HorizontalAlignment.Right:
						// Left and Right guides are treated alike: the dragged edge is offset by
						// _adjust.X so the rotated box touches the guide, e.g. a left edge at
						// 120.7 for a guide at 100 with _adjust.X 20.7.
						pointAlignedX = leftEdge
							? point.Value + _adjust.X
							: point.Value - _adjust.X;
						break;
					case HorizontalAlignment.Center:
						// On a center guide the other edge stays fixed, so the dragged edge is
						// mirrored about the guide. With Left 10 and a guide at 50, the right edge
						// goes to 90; with the right edge at 90, Left goes to 10.
						pointAlignedX = leftEdge
							? 2 * point.Value - (left + width)
							: 2 * point.Value - left;
						break;
					default:
						continue;
				}

				var delta = (float)(pointAlignedX - newX);

				// Points beyond HorizontalSnapTolerance never snap.
				if (!Core.Util.Math.AreEquivalent(delta, 0, HorizontalSnapTolerance))
					continue;
				// else

				if (Core.Util.Math.AreEquivalent(delta, bestDelta, 1E-3f))
				{
					// A point at the same signed delta as the best one (within 1E-3) joins the
					// matches without changing the result; a point at -3 and one at +3 are not
					// tied, and the later one is dropped.
					bestPoints.Add(point);
					continue;
				}
				// else

				if (Math.Abs(delta) >= Math.Abs(bestDelta))
					continue;
				// else

				bestPoints.Clear();
				// A strictly closer point replaces all earlier matches.
				bestPoints.Add(point);

				bestDelta = delta;
				bestValue = pointAlignedX;
			}

			// Compares as sets in both directions so the event fires only when the matched points
			// really change, including when they all drop away.
			if (SnappedHorizontalPoints.Except(bestPoints).Any() || bestPoints.Except(SnappedHorizontalPoints).Any())
			{
				SnappedHorizontalPoints.Clear();
				SnappedHorizontalPoints.AddRange(bestPoints);
				SnappedHorizontalPointsChanged?.Invoke(this, EventArgs.Empty);
			}

			snapped = bestPoints.Any();

			return bestValue;
		}

		/// <summary>
		/// Same search as the horizontal one, on the Y axis with top and bottom edges, _adjust.Y
		/// and VerticalSnapTolerance.
		/// </summary>
		private double CalculateVerticalSnapValue(double newY, bool topEdge, out bool snapped)
		{
			var height = (float)ResizeTarget.Height;
			var top = (float)Canvas.GetTop(ResizeTarget);

			var bestDelta = float.MaxValue;
			var bestValue = newY;
			List<VerticalSnapPoint> bestPoints = new List<VerticalSnapPoint>();
			foreach (var point in VerticalSnapPoints)
			{
				double pointAlignedY;
				switch (point.Alignment)
				{
					case System.Windows.VerticalAlignment.Top:
					case System.Windows.VerticalAlignment.Bottom:
						pointAlignedY = topEdge
							? point.Value + _adjust.Y
							: point.Value - _adjust.Y;
						break;
					case System.Windows.VerticalAlignment.Center:
						pointAlignedY = topEdge
							? 2 * point.Value - (top + height)
							: 2 * point.Value - top;
						break;
					default:
						continue;
				}

				var delta = (float)(pointAlignedY - newY);

				if (!Core.Util.Math.AreEquivalent(delta, 0, VerticalSnapTolerance))
					continue;
				// else

				if (Core.Util.Math.AreEquivalent(delta, bestDelta, 1E-3f))
				{
					bestPoints.Add(point);
					continue;
				}
				// else
				
				if (Math.Abs(delta) >= Math.Abs(bestDelta))
					continue;
				// else

				bestPoints.Clear();
				bestPoints.Add(point);

				bestDelta = delta;
				bestValue = pointAlignedY;
			}

			// Raises SnappedVerticalPointsChanged only when the set of matches differs.
			if (SnappedVerticalPoints.Except(bestPoints).Any() || bestPoints.Except(SnappedVerticalPoints).Any())
			{
				SnappedVerticalPoints.Clear();
				SnappedVerticalPoints.AddRange(bestPoints);
				SnappedVerticalPointsChanged?.Invoke(this, EventArgs.Empty);
			}

			snapped = bestPoints.Any();

			return bestValue;
		}
	}
}
