/*
 * A node that names a glyph by Id and can be bound to a glyph view model with the same Id. It
 * raises a change on Glyph whenever the binding changes or the bound model's Image changes. It
 * drops that subscription when it is rebound or disposed.
 */
using System;
using ReactiveUI;
using Core.View_Models.Glyph_Set;
using Splat;

namespace Core.Text
{
    public class GlyphNode : Node
    {
        public string Id { get; }

        public IBitmap Glyph => _glyphViewModel?.Image;

        IGlyphViewModel _glyphViewModel;
        public IGlyphViewModel GlyphViewModel
        {
            get { return _glyphViewModel; }
            set
            {
                // Null clears the binding, but any non-null model must carry this node's Id.
                if (value != null && value.Id != Id)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), @"GlyphViewModel's Id does not match");
                }
                // The old Image subscription is disposed before rebinding, so a previous model can
                // no longer raise changes on this node.
                _glyphDisposable?.Dispose();
                _glyphViewModel = value;
                this.RaisePropertyChanged(nameof(Glyph));
                if (_glyphViewModel != null)
                {
                    _glyphDisposable = _glyphViewModel.WhenAnyValue(vm => vm.Image).Subscribe(_ => this.RaisePropertyChanged(nameof(Glyph)));
                }
            }
        }

        public GlyphNode(string id)
        {
            // A null or empty Id is refused, so every node has an Id to match against.
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentOutOfRangeException(nameof(id));
            }
            Id = id;
        }

        IDisposable _glyphDisposable;

        protected override void DoDispose(bool finalize)
        {
            base.DoDispose(finalize);
            _glyphDisposable?.Dispose();
        }
    }
}
