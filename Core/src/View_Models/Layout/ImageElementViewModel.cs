/*
 * Wraps one ImageElement of a layout: its Path, Stretch and alignment setters write straight to
 * the element, first recording an undo command with the parent layout unless DoesGenerateCommands
 * is off. Image is fed by WhenAnyValue on Path, so every Path change, whether from a setter call
 * or from SelectImage, reloads the bitmap. SelectImage lets the file system service pick an
 * existing image, starting from the current file, and stores the choice relative to the workspace
 * root.
 */
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using Core.Documents;
using Core.Drawing;
using Core.Util;
using Core.View_Models.Layout.Commands;
using ReactiveUI;
using Splat;
using File = Core.Util.File;

namespace Core.View_Models.Layout
{
	/// <summary>
	/// Image element whose Image reloads synchronously from Path, which is resolved against the
	/// workspace root; a failed load gives a null image and a log entry.
	/// </summary>
	public class ImageElementViewModel : ElementViewModel
	{
		public ImageElementViewModel( ImageElement element, LayoutViewModel parent, WorkspaceViewModel workspace )
			: base( element, parent )
		{
			// The element is kept as ImageElement so the setters reach Path, Stretch and the
			// alignments without casting the base Element.
			this._imageElement = element;

			// The root is read once here, so paths always resolve against the workspace root as it
			// was at construction.
			this._root = workspace.RootPath;

			this._image = this.WhenAnyValue( vm => vm.Path )
				.Select( path =>
					{
						if ( string.IsNullOrEmpty( path ) )
						{
							return null;
						}
						IBitmap image = null;
						// Starting at null means that if path resolution or the service lookup
						// throws, nothing is opened and the finally block's null check skips
						// disposal.
						Stream stream = null;
						try
						{
							string localPath = File.GetFullPath( this._root, path );

							IFileSystem fileSystem = Locator.Current.GetService<IFileSystem>();

							stream = fileSystem.ReadLocalFile( localPath );

							// Result blocks until the loader's task finishes; a failure inside the
							// task surfaces as AggregateException and is logged by the general
							// catch.
							image = BitmapLoader.Current.Load( stream, null, null ).Result;
						}
						catch ( FileNotFoundException )
						{
							this.Log()
								.Warn( "Layout {0}, Image element {1}: Could not locate image file {2}",
									parent.DisplayName,
									this.Name,
									path );
						}
						catch ( Exception e )
						{
							this.Log()
								.Error( "Layout {0}, Image element {1}: Failed to load image file {2}:\n{3}",
									parent.DisplayName,
									this.Name,
									path,
									e );
						}
						finally
						{
							stream?.Dispose();
						}
						return image;
					} )
				.ToProperty( this, vm => vm.Image );

			// Equal to the stored value, so this records no command; the initial image load comes
			// from WhenAnyValue.
			this.Path = element.Path;
			this.SelectImage = ReactiveCommand.Create( this.DoSelectImage );
		}

		private readonly ImageElement _imageElement;

		private readonly string _root;

		private readonly ObservableAsPropertyHelper<IBitmap> _image;

		public string Path
		{
			get { return this._imageElement.Path; }
			set
			{
				if ( value == this._imageElement.Path )
				{
					return;
				}

				// The command is built before the element changes, while the element still holds
				// the old path.
				if ( this.DoesGenerateCommands )
				{
					this.Parent.AddNewCommand( new SetImagePath( this, value ) );
				}

				this._imageElement.Path = value;

				this.RaisePropertyChanged();
			}
		}

		public bool Stretch
		{
			get { return this._imageElement.Stretch; }
			set
			{
				if ( value == this._imageElement.Stretch )
				{
					return;
				}

				if ( this.DoesGenerateCommands )
				{
					this.Parent.AddNewCommand( new SetImageStretch( this, value ) );
				}

				this._imageElement.Stretch = value;

				this.RaisePropertyChanged();
			}
		}

		public HorizontalAlignment HorizontalAlignment
		{
			get { return this._imageElement.HorizontalAlignment; }
			set
			{
				if ( value == this._imageElement.HorizontalAlignment )
				{
					return;
				}

				if ( this.DoesGenerateCommands )
				{
					// Both alignments go into one command, the unchanged axis taking its current
					// value.
					this.Parent.AddNewCommand( new SetImageAlignment( this, value, this.VerticalAlignment ) );
				}

				this._imageElement.HorizontalAlignment = value;

				this.RaisePropertyChanged();
			}
		}

		public VerticalAlignment VerticalAlignment
		{
			get { return this._imageElement.VerticalAlignment; }
			set
			{
				if ( value == this._imageElement.VerticalAlignment )
				{
					return;
				}

				if ( this.DoesGenerateCommands )
				{
					// As with HorizontalAlignment, the command carries both axes, here keeping the
					// current horizontal value.
					this.Parent.AddNewCommand( new SetImageAlignment( this, this.HorizontalAlignment, value ) );
				}

				this._imageElement.VerticalAlignment = value;

				this.RaisePropertyChanged();
			}
		}

		public IBitmap Image
		{
			get { return this._image.Value; }
		}

		public ReactiveCommand<Unit, Unit> SelectImage { get; protected set; }

		private void DoSelectImage()
		{
			IFileSystem fileSystem = Locator.Current.GetService<IFileSystem>();

			string localPath;

			// A false result, such as the user cancelling, leaves Path and the image unchanged.
			if ( fileSystem.GetExistingImage( File.GetFullPath( this._root, this.Path ), out localPath ) )
			{
				// Stored relative to the root, the form GetFullPath expects when the image
				// reloads.
				this.Path = File.GetRelativePath( localPath, this._root );
			}
		}
	}
}
