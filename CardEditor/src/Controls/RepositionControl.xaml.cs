using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Core.Util;
using Math = System.Math;

namespace CardEditor.Controls
{
    /// <summary>
    /// Interaction logic for RepositionControl.xaml
    /// </summary>
    public partial class RepositionControl : UserControl
    {

        #region RepositionTarget
        /// <summary>
        /// Dependency property to get/set the element behind this control which
        /// is being repositioned.
        /// </summary>
        public static readonly DependencyProperty RepositionTargetProperty =
            DependencyProperty.Register(
                "RepositionTarget",
                typeof(FrameworkElement),
                typeof(RepositionControl)
            );

        /// <summary>
        /// The element behind this control which is being repositioned.
        /// </summary>
        public FrameworkElement RepositionTarget
        {
            get { return (FrameworkElement)GetValue(RepositionTargetProperty); }
            set { SetValue(RepositionTargetProperty, value); }
        }
        #endregion

        #region Scale
        /// <summary>
        /// The scale at which this control is being displayed (i.e. it is zoomed in or
        /// out).
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">value is not positive</exception>
        public float Scale
        {
            get
            {
                return _scale;
            }
            set
            {
                // Zero is rejected because MouseMoveHandler divides by Scale.
                if (value <= 0)
                    throw new ArgumentOutOfRangeException("value", "Scale must be a positive value");
                _scale = value;
            }
        }
        private float _scale = 1;
        #endregion

        #region Orientation

        /// <summary>
        /// The orientation in degrees of the centerpoint of this RepositionControl.
        /// </summary>
        public float Orientation
        {
            get
            {
                return _orientation;
            }
            set
            {
                _orientation = value;
                RecalculateOffsets();
            }
        }
        private float _orientation;

        #endregion

        /// <summary>
        /// An EventHandler which will be raised when IsRepositioning changes (at the
        /// beginning and end of a click-and-drag operation).
        /// </summary>
        public EventHandler IsRepositioningChanged;
        #region IsRepositioning

        /// <summary>
        /// Indicates whether a click-and-drag is currently happening.
        /// </summary>
        public bool IsRepositioning
        {
            get
            {
                return _isMoving;
            }
            protected set
            {
                // The event is raised only on a real change, so a repeated begin or end raises
                // nothing.
                if (_isMoving == value)
                    return;
                _isMoving = value;
                IsRepositioningChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        private bool _isMoving;
        #endregion

        #region Snapping
        /// <summary>
        /// All of the HorizontalSnapPoints this instance should check against during a
        /// click-and-drag.  A given newly-calculated position will snap to the HorizontalSnapPoint
        /// with the value closest to the new position.
        /// </summary>
        public List<HorizontalSnapPoint> HorizontalSnapPoints { get; set; }

        /// <summary>
        /// Read-only property returning the currently snapped HorizontalSnapPoints.
        /// </summary>
        public List<HorizontalSnapPoint> SnappedHorizontalPoints { get; } = new List<HorizontalSnapPoint>();

        /// <summary>
        /// The horizontal distance within which newly-calculated positions will
        /// snap to HorizontalSnapPoints in this instance.
        /// </summary>
        public float HorizontalSnapTolerance { get; set; }

        /// <summary>
        /// An EventHandler which will be raised when SnappedHorizontalPoints changes.
        /// </summary>
        public EventHandler SnappedHorizontalPointsChanged;


        /// <summary>
        /// All of the VerticalSnapPoints this instance should check against during a
        /// click-and-drag.  A given newly-calculated position will snap to the VerticalSnapPoint
        /// with the value closest to the new position.
        /// </summary>
        public List<VerticalSnapPoint> VerticalSnapPoints { get; set; }

        /// <summary>
        /// Read-only property returning the currently snapped VerticalSnapPoints.
        /// </summary>
        public List<VerticalSnapPoint> SnappedVerticalPoints { get; } = new List<VerticalSnapPoint>();

        /// <summary>
        /// The vertical distance within which newly-calculated positions will
        /// snap to VerticalSnapPoints in this instance.
        /// </summary>
        public float VerticalSnapTolerance { get; set; }

        /// <summary>
        /// An EventHandler which will be raised when SnappedVerticalPoints changes.
        /// </summary>
        public EventHandler SnappedVerticalPointsChanged;
        #endregion

        private Point? _mousePos;

        public RepositionControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Indicates the start of a click-and-drag operation.
        /// </summary>
        /// <param name="args">the MouseEventArgs which initiated the click-and-drag operation</param>
        public void BeginCapture(MouseEventArgs args)
        {
            // A second press during a drag is ignored, so the anchor and the mouse capture stay as
            // they were.
            if (IsRepositioning)
                return;
            IsRepositioning = true;
            //Reserve the starting MouseButton position
            _mousePos = args.GetPosition(Application.Current.MainWindow);
            //Start capturing
            CaptureMouse();
            // OverrideCursor applies to the whole application until EndCapture clears it.
            Mouse.OverrideCursor = Cursors.SizeAll;
        }

        /// <summary>
        /// Ends a click-and-drag operation, if one is started.
        /// </summary>
        public void EndCapture()
        {
            if (!IsRepositioning)
                return;
            IsRepositioning = false;
            _mousePos = null;
            ReleaseMouseCapture();
            Mouse.OverrideCursor = null;
        }

        private void MouseDownHandler(object sender, MouseButtonEventArgs args)
        {
            // Handled is reset so that elements underneath still receive the press, for example
            // for selection.
            BeginCapture(args);
            //Continue sending event to control underneath
            args.Handled = false;
        }

        private void MouseMoveHandler(object sender, MouseEventArgs args)
        {
            //Only do stuff if we're repositioning
            if (!IsRepositioning)
                return;
            // IsRepositioning and _mousePos are set and cleared together in BeginCapture and
            // EndCapture, so this only fires if that pairing is broken.
            if (_mousePos == null)
                throw new InvalidOperationException("Cannot click-and-drag without a mouse position");
            //Calculate the new position
            Vector diff = (args.GetPosition(Application.Current.MainWindow) - _mousePos.Value) / Scale;
            // Translate returns the shift actually applied after snapping, in canvas units, so
            // multiplying by Scale turns it back into window pixels. Moving the anchor by that
            // amount instead of to the current mouse position stops snapping drift: while the
            // element is held on a guide, the gap between mouse and anchor keeps growing until it
            // leaves the tolerance. For example, at Scale 2 a 10-pixel mouse move is a 5-unit
            // diff; if a snap makes it 3 units, the anchor moves only 6 pixels.
            _mousePos += Translate(diff) * Scale;
        }

        private void MouseUpHandler(object sender, MouseButtonEventArgs args)
        {
            EndCapture();
        }

        /// <summary>
        /// Changes the position of this control's target by the indicated amount.
        /// </summary>
        /// <param name="diff">the amount the position should be changed up or down</param>
        /// <returns>the actual amount the position was changed, taking into account
        /// snapping</returns>
        private Vector Translate(Vector diff)
        {
            if (RepositionTarget == null)
                throw new NullReferenceException("RepositionTarget not defined");
            // Canvas.GetLeft and Canvas.GetTop return NaN when the target has no attached Left or
            // Top, and NaN then spreads through every position and snap distance.
            double oldX = Canvas.GetLeft(RepositionTarget);
            double newX = oldX + diff.X;
            double oldY = Canvas.GetTop(RepositionTarget);
            double newY = oldY + diff.Y;

            // A null list turns snapping off on that axis and leaves the snapped list and its
            // event untouched.
            if (HorizontalSnapPoints != null)
                newX = CalculateHorizontalSnapValue(newX);
            if (VerticalSnapPoints != null)
                newY = CalculateVerticalSnapValue(newY);
            Canvas.SetLeft(RepositionTarget, newX);
            Canvas.SetTop(RepositionTarget, newY);

            return new Vector(newX - oldX, newY - oldY);
        }

        /// <summary>
        /// Works out how far the rotated bounding box spreads past the unrotated width and height
        /// on each side. For a 100 by 50 target at 90 degrees, the corners (-50,25) and (50,25)
        /// rotate to about (-25,-50) and (-25,50), so _adjust is (25-50, 50-25) = (-25, 25).
        /// </summary>
        private void RecalculateOffsets()
        {
            // This reads Width and Height directly, so a target without explicit sizes gives NaN.
            // A null target throws, and setting Orientation before RepositionTarget is assigned
            // fails here.
            float halfWidth = (float)RepositionTarget.Width / 2;
            float halfHeight = (float)RepositionTarget.Height / 2;

            Vector topCorner = new Vector(-halfWidth, halfHeight);
            Vector rightCorner = new Vector(halfWidth, halfHeight);
            
            Matrix matrix = Matrix.Identity;
            // The rotation is in degrees, the same unit as Orientation.
            matrix.Rotate(_orientation);

            topCorner = matrix.Transform(topCorner);
            rightCorner = matrix.Transform(rightCorner);

            // Only two corners are needed because the opposite corners are reflections of these
            // through the centre and have the same absolute coordinates.
            _adjust.X = Math.Max(Math.Abs(topCorner.X), Math.Abs(rightCorner.X)) - halfWidth;
            _adjust.Y = Math.Max(Math.Abs(topCorner.Y), Math.Abs(rightCorner.Y)) - halfHeight;
        }
        private Vector _adjust;

        /// <summary>
        /// Calculates what the horizontal displacement from of the RepositionControl's
        /// target from its left edge should be, given a new target left edge displacement.
        /// </summary>
        /// <param name="newX">The new target left edge displacement</param>
        /// <returns>the actual horizontal displacement from the RepositionControl</returns>
        double CalculateHorizontalSnapValue(double newX)
        {
            //Open variables to track the closest point the target's left edge can be
            //placed
            float rWidth = (float)RepositionTarget.Width;
            float minDistance = float.MaxValue;
            double snapX = newX;
            List<HorizontalSnapPoint> newSnapped = new List<HorizontalSnapPoint>();
            //Iterate over all snap points
            foreach (HorizontalSnapPoint point in HorizontalSnapPoints)
            {
                double pointX;
                switch (point.Alignment)
                {
                    //If the HorizontalSnapPoint is left-aligned, we need the distance
                    //between the target control's left edge and this HorizontalSnapPoint
                    case HorizontalAlignment.Left:
                        // The left edge of the rotated box sits _adjust.X to the left of
                        // Canvas.Left, so a box edge on the guide puts Left at the guide plus
                        // _adjust.X.
                        pointX = point.Value + _adjust.X;
                        break;
                    case HorizontalAlignment.Center:
                        // Centre alignment ignores rotation, because rotating about the centre
                        // does not move the centre.
                        pointX = point.Value - rWidth / 2;
                        break;
                    case HorizontalAlignment.Right:
                        // The right edge of the rotated box is at Left + width + _adjust.X, so
                        // Left must be the guide minus that.
                        pointX = point.Value - (rWidth + _adjust.X);
                        break;
                    default:
                        // Alignments other than Left, Center and Right, such as Stretch, are
                        // skipped, so those points never snap.
                        continue;
                }
                //Subract to get distance
                float distance = (float)(pointX - newX);
                //Check if the snap point is in range
                if (Core.Util.Math.AreEquivalent(distance, 0, HorizontalSnapTolerance))
                {
                    // Points within a thousandth of a unit of the current best distance are
                    // treated as ties and reported together. The target moves only to the first of
                    // them. Because minDistance starts at float.MaxValue, the first in-range point
                    // always takes the else branch.
                    if (Core.Util.Math.AreEquivalent(distance, minDistance, 1 / 1000f))
                        newSnapped.Add(point);
                    else if (Math.Abs(distance) < Math.Abs(minDistance))
                    {
                        // A strictly closer point replaces every earlier tie, so the list only
                        // ever holds the points at the closest distance found.
                        newSnapped.Clear();
                        newSnapped.Add(point);
                        // minDistance keeps its sign, but the comparison uses absolute values. A
                        // point at -2 and one at +2 are ties only if AreEquivalent compares signed
                        // values, which this code leaves to Core.Util.Math.
                        minDistance = distance;
                        snapX = pointX;
                    }
                }
            }
            //If any newly snapped items aren't in the old list, or vice versa, update
            if (SnappedHorizontalPoints.Except(newSnapped).Any() || newSnapped.Except(SnappedHorizontalPoints).Any())
            {
                SnappedHorizontalPoints.Clear();
                SnappedHorizontalPoints.AddRange(newSnapped);
                SnappedHorizontalPointsChanged?.Invoke(this, EventArgs.Empty);
            }
            // If no point is in range, newX comes back unchanged and the snapped list is emptied.
            return snapX;
        }

        /// <summary>
        /// Calculates what the vertical displacement from of the RepositionControl's
        /// target from its top edge should be, given a new target top edge displacement.
        /// </summary>
        /// <param name="newY">The new target top edge displacement</param>
        /// <returns>the actual vertical displacement from the RepositionControl</returns>
        double CalculateVerticalSnapValue(double newY)
        {
            List<VerticalSnapPoint> newSnapped = new List<VerticalSnapPoint>();
            //Open variables to track the closest point the target's top edge can be
            //placed
            float height = (float)RepositionTarget.Height;
            float minDistance = float.MaxValue;
            double snapY = newY;
            //Iterate over all snap points
            foreach (VerticalSnapPoint point in VerticalSnapPoints)
            {
                double pointY;
                switch (point.Alignment)
                {
                    //If the VerticalSnapPoint is top-aligned, we need the distance
                    //between the target control's top edge and this VerticalSnapPoint
                    case VerticalAlignment.Top:
                        // This mirrors the horizontal case using _adjust.Y. A positive _adjust.Y
                        // means the rotated box reaches above Canvas.Top.
                        pointY = point.Value + _adjust.Y;
                        break;
                    case VerticalAlignment.Center:
                        pointY = point.Value - height / 2;
                        break;
                    case VerticalAlignment.Bottom:
                        pointY = point.Value - (height + _adjust.Y);
                        break;
                    default:
                        continue;
                }
                //Subract to get distance
                float distance = (float)(pointY - newY);
                //Check if the snap point is in range
                if (Core.Util.Math.AreEquivalent(distance, 0, VerticalSnapTolerance))
                {
                    // The tie tolerance and the closest-point rules are the same as for horizontal
                    // snapping.
                    if (Core.Util.Math.AreEquivalent(distance, minDistance, 1 / 1000f))
                        newSnapped.Add(point);
                    else if (Math.Abs(distance) < Math.Abs(minDistance))
                    {
                        newSnapped.Clear();
                        newSnapped.Add(point);
                        minDistance = distance;
                        snapY = pointY;
                    }
                }
            }
            //If any newly snapped items aren't in the old list, or vice versa, update
            if (SnappedVerticalPoints.Except(newSnapped).Any() || newSnapped.Except(SnappedVerticalPoints).Any())
            {
                SnappedVerticalPoints.Clear();
                SnappedVerticalPoints.AddRange(newSnapped);
                SnappedVerticalPointsChanged?.Invoke(this, EventArgs.Empty);
            }
            return snapY;
        }
    }
}
