/*
 * Presents a text element on a card preview. Text comes from the element or from the bound field,
 * depending on the element's IsBoundToField flag. It is parsed into ParseTree, which is built from
 * the workspace view model. Each bind parses at once, and later text changes are throttled and
 * reparsed on the main thread. One text subscription is swapped between the element and the field,
 * while four fixed subscriptions forward font, color and alignment changes. Dispose releases all
 * five subscriptions and ParseTree.
 */
using Core.Drawing;
using Core.Text;
using Core.View_Models.Data_Set;
using Core.View_Models.Layout;
using ReactiveUI;
using System;
using System.Reactive.Linq;

namespace Core.View_Models.Card_Preview
{
    public class TextFieldPreviewViewModel : BaseFieldPreviewViewModel
    {
        /// <summary>
        /// In seconds. A reparse waits until the text has been unchanged this long. For example,
        /// edits at 0, 0.3 and 0.5 s give a single parse at about 1.25 s.
        /// </summary>
        private const float TextUpdateDelay = 0.75f;

        private readonly TextElementViewModel _textElementViewModel;
        private TextFieldViewModel _textFieldViewModel;

        /// <summary>
        /// The only subscription replaced at runtime. It watches either the element's Text or the
        /// field's Text.
        /// </summary>
        private IDisposable _fieldTextObservable;

        private readonly IDisposable _fontObservable;
        private readonly IDisposable _colorObservable;
        private readonly IDisposable _hAlignObservable;
        private readonly IDisposable _vAlignObservable;

        public override FieldViewModel FieldViewModel
        {
            get {
                return _textFieldViewModel;
            }
            set
            {
                if(value == _textFieldViewModel)
                {
                    return;
                }
                if(value != null && !(value is TextFieldViewModel))
                {
                    throw new InvalidCastException("TextFieldPreviewViewModel can only use TextFieldViewModels");
                }

                // The previous text subscription is disposed before the field changes, so a stale
                // source cannot trigger a reparse.
                UnbindText();

                _textFieldViewModel = (TextFieldViewModel)value;
                this.RaisePropertyChanged();

                // With no field, the preview falls back to the element's own text.
                if(value == null)
                {
                    // We're now bound to the text element
                    BindToElemText();
                }
                else
                {
                    BindToFieldText();
                }
            }
        }
        public override Type SupportedFieldType => typeof(TextFieldViewModel);

        public override ElementViewModel ElementViewModel => _textElementViewModel;

        /// <summary>
        /// When the element is flagged as bound but no field is assigned, the null-conditional
        /// gives null Text.
        /// </summary>
        public string Text => (!ElementViewModel.IsBoundToField ? _textElementViewModel.Text : _textFieldViewModel?.Text);
        public Tree ParseTree { get; }
        public Font Font => _textElementViewModel.Font;
        public HorizontalAlignment HorizontalAlignment => _textElementViewModel.HorizontalAlignment;
        public VerticalAlignment VerticalAlignment => _textElementViewModel.VerticalAlignment;
        public Color Color => _textElementViewModel.Color;

        public TextFieldPreviewViewModel(TextElementViewModel textElemVm, CardPreviewViewModel parent, WorkspaceViewModel workspaceVm) : base(textElemVm, parent)
        {
            if(textElemVm == null)
            {
                throw new ArgumentNullException(nameof(textElemVm));
            }
            _textElementViewModel = textElemVm;

            if(workspaceVm == null)
            {
                throw new ArgumentNullException(nameof(workspaceVm));
            }
            // One tree is kept for the whole life of the preview and is disposed along with it.
            ParseTree = new Tree(workspaceVm);


            _fontObservable = _textElementViewModel.WhenAnyValue(elem => elem.Font).Subscribe(_ => {
                this.RaisePropertyChanged(nameof(Font));
            });
            _colorObservable = _textElementViewModel.WhenAnyValue(elem => elem.Color).Subscribe(_ => {
                this.RaisePropertyChanged(nameof(Color));
            });
            _hAlignObservable = _textElementViewModel.WhenAnyValue(elem => elem.HorizontalAlignment).Subscribe(_ => {
                this.RaisePropertyChanged(nameof(HorizontalAlignment));
            });
            _vAlignObservable = _textElementViewModel.WhenAnyValue(elem => elem.VerticalAlignment).Subscribe(_ => {
                this.RaisePropertyChanged(nameof(VerticalAlignment));
            });

            // When the element is already bound to a field, no text subscription exists until
            // FieldViewModel is assigned.
            if(!textElemVm.IsBoundToField)
            {
                BindToElemText();
            }
        }

        private void UnbindText()
        {
            _fieldTextObservable?.Dispose();
        }

        private void BindToElemText()
        {
            // Throttle emits on a timer thread, so the parse is handed to the main thread, where
            // the preview is drawn.
            _fieldTextObservable = _textElementViewModel.WhenAnyValue(elem => elem.Text).Throttle(TimeSpan.FromSeconds(TextUpdateDelay)).ObserveOn(RxApp.MainThreadScheduler).Subscribe(
                _ => RecalculateText()
            );
            // Throttle also delays the initial value from WhenAnyValue, so this call shows the
            // text at once instead of after 0.75 s.
            RecalculateText();
        }
        private void BindToFieldText()
        {
            _fieldTextObservable = _textFieldViewModel.WhenAnyValue(field => field.Text).Throttle(TimeSpan.FromSeconds(TextUpdateDelay)).ObserveOn(RxApp.MainThreadScheduler).Subscribe(
                _ => RecalculateText()
            );
            RecalculateText();
        }

        private void RecalculateText()
        {
            // Parses whichever Text is current under the binding rule above, including null.
            ParseTree.Parse(Text);
        }

        protected override void Dispose(bool finalize)
        {
            // A second call returns here and skips base.Dispose as well.
            if(_disposed)
            {
                return;
            }

            _fieldTextObservable?.Dispose();
            _fontObservable?.Dispose();
            _colorObservable?.Dispose();
            _hAlignObservable?.Dispose();
            _vAlignObservable?.Dispose();

            // Passes the same finalize flag on to the tree before the base class cleans up.
            ParseTree.Dispose(finalize);
            base.Dispose(finalize);
        }
    }
}
