/*
 * Records edits to layout elements as commands that can be undone and redone. ElementCommand holds
 * an element, the value the element had before the edit, the new value, and a delegate that writes
 * a value through the view model's own setters. Each subclass only chooses which properties its
 * constructor reads and which its delegate writes. The constructor reads the old value from the
 * element, so the command must be built before the new value is written. TransformElement works
 * differently: it takes the original size, origin and orientation when it is built, gets the final
 * ones later through SetFinalTransform, and writes them directly.
 */
using System;
using Core.Documents;
using Core.Drawing;

namespace Core.View_Models.Layout.Commands
{
    /// <summary>
    /// A change of a layout that can be taken back and made again.
    /// </summary>
    public interface IUndoableCommand
    {
        /// <summary>
        /// LayoutViewModel calls this after taking the command off the end of its undo list, and
        /// then pushes the command onto its redo stack; Redo is the reverse path.
        /// </summary>
        void Undo();

        void Redo();
    }

    /// <summary>
    /// One change of an element's value. It is made before the new value is applied, so the old
    /// value is the element's current one; undo and redo set the value with command generation off.
    /// </summary>
    public abstract class ElementCommand<TElement, TValue> : IUndoableCommand where TElement : ElementViewModel
    {
        private readonly TElement _element;
        private readonly TValue _oldValue;
        private readonly TValue _newValue;
        /// <summary>
        /// Writes go through the view model setters, so the document and the property-change
        /// notifications are updated just as they are for a user edit.
        /// </summary>
        private readonly Action<TElement, TValue> _apply;

        protected ElementCommand(TElement element, TValue oldValue, TValue newValue, Action<TElement, TValue> apply)
        {
            _element = element;
            _oldValue = oldValue;
            _newValue = newValue;
            _apply = apply;
        }

        public void Undo() => Apply(_oldValue);

        public void Redo() => Apply(_newValue);

        /// <summary>
        /// Undo and Redo both come through here. Only the delegate changes between them, so paired
        /// properties are always restored together.
        /// </summary>
        private void Apply(TValue value)
        {
            // With command generation on, the setter would record this replay as a new command,
            // which pushes it onto the undo list and clears the redo stack in AddNewCommand. That
            // would wipe the history while it is being walked.
            _element.DoesGenerateCommands = false;
            try
            {
                _apply(_element, value);
            }
            finally
            {
                _element.DoesGenerateCommands = true;
            }
        }
    }

    public class ChangeName : ElementCommand<ElementViewModel, string>
    {
        public ChangeName(ElementViewModel element, string name)
            : base(element, element.Name, name, (e, v) => e.Name = v) { }
    }

    public class ChangeFieldBinding : ElementCommand<ElementViewModel, string>
    {
        public ChangeFieldBinding(ElementViewModel element, string fieldName)
            : base(element, element.FieldName, fieldName, (e, v) => e.FieldName = v) { }
    }

    public class ChangeVisibility : ElementCommand<ElementViewModel, bool>
    {
        public ChangeVisibility(ElementViewModel element, bool isVisible)
            : base(element, element.IsEditorVisible, isVisible, (e, v) => e.IsEditorVisible = v) { }
    }

    /// <summary>
    /// Radius and corner flags are kept in one tuple, so a single undo restores both; the delegate
    /// writes the radius first, then the flags.
    /// </summary>
    public class ChangeRoundedCorners : ElementCommand<ElementViewModel, (float Radius, ElementViewModel.RoundedCornersFlags Corners)>
    {
        public ChangeRoundedCorners(ElementViewModel element, float radius, ElementViewModel.RoundedCornersFlags corners)
            : base(element, (element.CornerRadius, element.RoundedCorners), (radius, corners), (e, v) =>
            {
                e.CornerRadius = v.Radius;
                e.RoundedCorners = v.Corners;
            }) { }
    }

    public class SetColor : ElementCommand<ColorElementViewModel, Color?>
    {
        // The document's colour, since the view model shows a missing one as BoundColor.
        public SetColor(ColorElementViewModel element, Color? color)
            : base(element, ((ColorElement)element.Element).Color, color, (e, v) => e.Color = v) { }
    }

    public class SetImagePath : ElementCommand<ImageElementViewModel, string>
    {
        public SetImagePath(ImageElementViewModel element, string path)
            : base(element, element.Path, path, (e, v) => e.Path = v) { }
    }

    public class SetImageStretch : ElementCommand<ImageElementViewModel, bool>
    {
        public SetImageStretch(ImageElementViewModel element, bool stretch)
            : base(element, element.Stretch, stretch, (e, v) => e.Stretch = v) { }
    }

    /// <summary>
    /// Both axes are stored even though a setter changes only one of them. The caller passes the
    /// untouched axis at its current value, so that part of the pair has equal old and new values.
    /// </summary>
    public class SetImageAlignment : ElementCommand<ImageElementViewModel, (HorizontalAlignment Horizontal, VerticalAlignment Vertical)>
    {
        public SetImageAlignment(ImageElementViewModel element, HorizontalAlignment horizontal, VerticalAlignment vertical)
            : base(element, (element.HorizontalAlignment, element.VerticalAlignment), (horizontal, vertical), (e, v) =>
            {
                e.HorizontalAlignment = v.Horizontal;
                e.VerticalAlignment = v.Vertical;
            }) { }
    }

    public class SetText : ElementCommand<TextElementViewModel, string>
    {
        public SetText(TextElementViewModel element, string text)
            : base(element, element.Text, text, (e, v) => e.Text = v) { }
    }

    public class SetFont : ElementCommand<TextElementViewModel, Font>
    {
        public SetFont(TextElementViewModel element, Font font)
            : base(element, element.Font, font, (e, v) => e.Font = v) { }
    }

    public class SetTextColor : ElementCommand<TextElementViewModel, Color>
    {
        public SetTextColor(TextElementViewModel element, Color color)
            : base(element, element.Color, color, (e, v) => e.Color = v) { }
    }

    /// <summary>
    /// Example: with alignment (Left, Top), setting horizontal to Right records (Left, Top) as old
    /// and (Right, Top) as new. Undo writes Left, then writes Top, which is equal to the current
    /// value and returns early in the setter.
    /// </summary>
    public class SetTextAlignment : ElementCommand<TextElementViewModel, (HorizontalAlignment Horizontal, VerticalAlignment Vertical)>
    {
        public SetTextAlignment(TextElementViewModel element, HorizontalAlignment horizontal, VerticalAlignment vertical)
            : base(element, (element.HorizontalAlignment, element.VerticalAlignment), (horizontal, vertical), (e, v) =>
            {
                e.HorizontalAlignment = v.Horizontal;
                e.VerticalAlignment = v.Vertical;
            }) { }
    }

    /// <summary>
    /// A move, resize or turn, recorded from BeginTransform to EndTransform.
    /// </summary>
    public class TransformElement : IUndoableCommand
    {
        private readonly ElementViewModel _element;

        /// <summary>
        /// Build this before the element is moved, resized or turned, because the current size,
        /// origin and orientation become the values that Undo restores.
        /// </summary>
        public TransformElement(ElementViewModel element)
        {
            _element = element;
            OriginalSize = element.Size;
            OriginalOrigin = element.Origin;
            OriginalOrientation = element.Orientation;
        }

        public Size OriginalSize { get; }

        public Point OriginalOrigin { get; }

        public float OriginalOrientation { get; }

        /// <summary>
        /// These keep their default values until SetFinalTransform is called, so call it before the
        /// command can be redone.
        /// </summary>
        private Size _finalSize;
        private Point _finalOrigin;
        private float _finalOrientation;

        public void SetFinalTransform(Size size, Point origin, float orientation)
        {
            _finalSize = size;
            _finalOrigin = origin;
            _finalOrientation = orientation;
        }

        public void Undo() => Apply(OriginalSize, OriginalOrigin, OriginalOrientation);

        public void Redo() => Apply(_finalSize, _finalOrigin, _finalOrientation);

        /// <summary>
        /// Writes size, then origin, then orientation, through the element view model's setters.
        /// </summary>
        private void Apply(Size size, Point origin, float orientation)
        {
            _element.Size = size;
            _element.Origin = origin;
            _element.Orientation = orientation;
        }
    }
}
