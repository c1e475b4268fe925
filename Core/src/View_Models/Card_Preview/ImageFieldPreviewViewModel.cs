/*
 * Presents an image element on a card preview. While the element is not bound to a field, Image is
 * the element's own image and its changes are forwarded. When a field view model is assigned, the
 * field's Path is watched, and each change loads the file into _image through IFileSystem and
 * BitmapLoader. The Image getter chooses between the two sources by the element's IsBoundToField
 * flag. One subscription, _imageObservable, is swapped between the element source and the field
 * source. Stretch and alignment are passed through from the element along with their change
 * notifications.
 */
using Core.Drawing;
using Core.Util;
using Core.View_Models.Data_Set;
using Core.View_Models.Layout;
using ReactiveUI;
using Splat;
using System;
using System.IO;
using System.Reactive.Linq;

namespace Core.View_Models.Card_Preview
{
    public class ImageFieldPreviewViewModel : BaseFieldPreviewViewModel
    {
        private readonly ImageElementViewModel _imageElementViewModel;
        private ImageFieldViewModel _imageFieldViewModel;

        /// <summary>
        /// The subscription currently driving Image notifications, watching either the element's
        /// Image or the field's Path. It is replaced on every bind and unbind and disposed in
        /// Dispose.
        /// </summary>
        private IDisposable _imageObservable;
        /// <summary>
        /// Bitmap loaded from the field's file. It is null when unbound, when the path is empty, or
        /// when loading failed.
        /// </summary>
        private Splat.IBitmap _image;

        public override FieldViewModel FieldViewModel
        {
            get {
                return _imageFieldViewModel;
            }
            set
            {
                // Assigning the same field again does nothing, so the image is not reloaded.
                if(value == _imageFieldViewModel)
                {
                    return;
                }
                // null is allowed and means unbind.
                if(value != null && !(value is ImageFieldViewModel))
                {
                    throw new InvalidCastException("ImageFieldPreviewViewModel can only use ImageFieldViewModels");
                }

                // The old subscription is swapped out before the new field is stored. When value
                // is null, BindToFieldVm returns early and the element subscription installed here
                // stays in place.
                UnbindFromFieldVm();

                _imageFieldViewModel = (ImageFieldViewModel)value;
                this.RaisePropertyChanged();

                BindToFieldVm();
            }
        }
        public override Type SupportedFieldType => typeof(ImageFieldViewModel);

        public override ElementViewModel ElementViewModel => _imageElementViewModel;

        /// <summary>
        /// The choice follows the element's IsBoundToField flag, not whether a field is assigned.
        /// When the flag is true and no field has been assigned, Image is null.
        /// </summary>
        public Splat.IBitmap Image => (!ElementViewModel.IsBoundToField ? _imageElementViewModel.Image : _image);
        public bool Stretch => _imageElementViewModel.Stretch;
        public HorizontalAlignment HorizontalAlignment => _imageElementViewModel.HorizontalAlignment;
        public VerticalAlignment VerticalAlignment => _imageElementViewModel.VerticalAlignment;

        public ImageFieldPreviewViewModel(ImageElementViewModel elementVm, CardPreviewViewModel parent) : base(elementVm, parent)
        {
            _imageElementViewModel = elementVm;

            // WhenAnyValue emits the current value on subscribe, so each of these raises one
            // notification during construction.
            _disposables.Add(_imageElementViewModel.WhenAnyValue(vm => vm.Stretch).Subscribe(_ => {
                this.RaisePropertyChanged(nameof(Stretch));
            }));
            _disposables.Add(_imageElementViewModel.WhenAnyValue(vm => vm.HorizontalAlignment).Subscribe(_ => {
                this.RaisePropertyChanged(nameof(HorizontalAlignment));
            }));
            _disposables.Add(_imageElementViewModel.WhenAnyValue(vm => vm.VerticalAlignment).Subscribe(_ => {
                this.RaisePropertyChanged(nameof(VerticalAlignment));
            }));
            // Until a field is bound, the preview follows the element's own image.
            UnbindFromFieldVm();
        }

        protected override void Dispose(bool finalize)
        {
            if(!_disposed)
            {
                // Only the swapped subscription is released here. The _disposed check keeps a
                // repeated call from touching it again.
                _imageObservable?.Dispose();
                _imageObservable = null;
            }

            base.Dispose(finalize);
        }

        private void UnbindFromFieldVm()
        {
            // After unbinding, the field's image is dropped and the preview follows the element's
            // own image so that Image change notifications keep firing.
            _image = null;
            _imageObservable?.Dispose();
            _imageObservable = _imageElementViewModel.WhenAnyValue(vm => vm.Image).Subscribe(image => {
                this.RaisePropertyChanged(nameof(Image));
            });
        }

        private void BindToFieldVm()
        {
            if(_imageFieldViewModel == null)
            {
                return;
            }

            // Replaces the element's Image subscription, so element image changes are no longer
            // forwarded while a field is bound.
            _imageObservable?.Dispose();
            _imageObservable = _imageFieldViewModel.WhenAnyValue(vm => vm.Path).Subscribe(_ => {
                LoadImage();
            });
            LoadImage();
        }

        /// <summary>
        /// Resolves Root plus Path and reads the file. It then blocks on the loader's task, with no
        /// requested dimensions. Because Result wraps loader exceptions in AggregateException, only
        /// a FileNotFoundException thrown by ReadLocalFile reaches the warning branch; everything
        /// else is logged as an error.
        /// </summary>
        private void LoadImage()
        {
            Splat.IBitmap image = null;
            if(!string.IsNullOrEmpty(_imageFieldViewModel.Path))
            {
                Stream stream = null;
                try
                {
                    var path = Core.Util.File.GetFullPath(_imageFieldViewModel.Root, _imageFieldViewModel.Path);
                    stream = Splat.Locator.Current.GetService<IFileSystem>().ReadLocalFile(path);
                    image = Splat.BitmapLoader.Current.Load(stream, null, null).Result;
                    stream.Dispose();
                }
                catch(FileNotFoundException)
                {
                    this.Log().Warn("Preview Card {0}, Layout {1}, Image field {2}: Could not locate image file {3}",
                        Parent.CardDataViewModel.Data.Id, Parent.LayoutViewModel.DisplayName, _imageFieldViewModel.FieldName, _imageFieldViewModel.Path);
                }
                catch(Exception ex)
                {
                    this.Log().Error("Preview Card {0}, Layout {1}, Image field {2}: Failed to load image file {3}:\n{4}",
                        Parent.CardDataViewModel.Data.Id, Parent.LayoutViewModel.DisplayName, _imageFieldViewModel.FieldName, _imageFieldViewModel.Path, ex);
                }
                finally
                {
                    stream?.Dispose();
                }
            }
            
            // This runs on failure too, so a file that fails to load clears the previous bitmap
            // instead of leaving it on screen.
            _image = image;
            this.RaisePropertyChanged(nameof(Image));
        }
    }
}
