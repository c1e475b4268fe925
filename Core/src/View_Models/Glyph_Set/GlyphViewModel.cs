/*
 * Wraps one glyph record of a glyph set document for editing and display. Id and Path read and
 * write the record directly, raising change notifications only when the value differs. Image is
 * derived from Path: each new path is resolved against the workspace root, read through the
 * IFileSystem service and decoded by BitmapLoader, yielding null when the path is empty or loading
 * fails. SelectPath lets the user pick an existing image and stores it relative to the root.
 */
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using Core.Documents;
using Core.Util;
using ReactiveUI;
using Splat;
using File = Core.Util.File;

namespace Core.View_Models.Glyph_Set
{
	/// <summary>
	/// Read-only view of a glyph: its id and its loaded image.
	/// </summary>
	public interface IGlyphViewModel
	{
		string Id { get; }

		IBitmap Image { get; }
	}

	public class GlyphViewModel : ReactiveObject, IGlyphViewModel
	{
		private readonly string _root;

		private readonly ObservableAsPropertyHelper<IBitmap> _image;

		public Documents.GlyphSet.Glyph Glyph { get; }

		public string Id
		{
			get { return this.Glyph.Id; }

			set
			{
				if ( value == this.Glyph.Id )
				{
					return;
				}

				this.Glyph.Id = value;

				this.RaisePropertyChanged();
			}
		}

		public string Path
		{
			get { return this.Glyph.RelativePath; }

			set
			{
				if ( value == this.Glyph.RelativePath )
				{
					return;
				}

				this.Glyph.RelativePath = value;

				this.RaisePropertyChanged();
			}
		}

		public ReactiveCommand<Unit, Unit> SelectPath { get; protected set; }

		public IBitmap Image
		{
			get { return this._image.Value; }
		}

		public GlyphViewModel( GlyphSet.Glyph glyph, string rootPath )
		{
			this.Glyph = glyph;

			this._root = rootPath;

			// Each Path value is loaded synchronously, blocking on the bitmap task, and the result
			// becomes Image; a missing file logs a warning and any other failure logs an error,
			// both leaving Image null.
			this._image = this.WhenAnyValue( vm => vm.Path )
				.Select( path =>
					{
						if ( string.IsNullOrEmpty( path ) )
						{
							return null;
						}
						string localPath = File.GetFullPath( this._root, path );

						IFileSystem fileSystem = Locator.Current.GetService<IFileSystem>();
						// Starting from Stream.Null gives the finally block a stream to dispose
						// even when ReadLocalFile throws.
						Stream stream = Stream.Null;
						IBitmap image = null;
						try
						{
							stream = fileSystem.ReadLocalFile( localPath );

							image = BitmapLoader.Current.Load( stream, null, null ).Result;
							stream.Dispose();
						}
						catch ( FileNotFoundException )
						{
							this.Log()
								.Warn( "Glyph {0}: Could not locate image file {1}", this.Id, path );
						}
						catch ( Exception e )
						{
							this.Log()
								.Error(
									"Glyph {0}: Failed to load image {1}:\n{2}",
									this.Id,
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

			this.Path = this.Glyph.RelativePath;
			this.SelectPath = ReactiveCommand.Create( this.DoSelectPath );
		}

		private void DoSelectPath()
		{
			IFileSystem fileSystem = Locator.Current.GetService<IFileSystem>();

			string localPath;

			// Path changes only when GetExistingImage reports success; the chosen local path is
			// then stored relative to the workspace root, which in turn reloads Image.
			if ( fileSystem.GetExistingImage( File.GetFullPath( this._root, this.Path ), out localPath ) )
			{
				this.Path = File.GetRelativePath( localPath, this._root );
			}
		}
	}
}
