/*
 * Wraps a TextElement document so each of its properties can be edited with undo. Every setter
 * follows the same steps: return if the value is unchanged, record a command on the parent layout
 * when DoesGenerateCommands is on, write the document, then raise PropertyChanged. When a command
 * replays a value, generation is off, so the replayed write is not recorded again.
 */
using Core.Documents;
using Core.Drawing;
using Core.View_Models.Layout.Commands;
using ReactiveUI;

namespace Core.View_Models.Layout
{
	/// <summary>
	/// Text element; its text is markup that previews parse into runs, font spans and glyphs.
	/// </summary>
	public class TextElementViewModel : ElementViewModel
	{
		private readonly TextElement _textElement;

		public TextElementViewModel( TextElement element, LayoutViewModel parent, WorkspaceViewModel workspace )
			: base( element, parent )
		{
			this._textElement = element;
		}

		public string Text
		{
			get { return this._textElement.Text; }
			set
			{
				if ( value == this._textElement.Text )
				{
					return;
				}

				// The command is built before the write below because its constructor reads the
				// current text as the old value; swapping the two steps would record the new text
				// as both old and new.
				if ( this.DoesGenerateCommands )
				{
					this.Parent.AddNewCommand( new SetText( this, value ) );
				}

				this._textElement.Text = value;

				this.RaisePropertyChanged();
			}
		}

		/// <summary>
		/// Replaced whole, never changed in place, so that the old font can be restored.
		/// </summary>
		public Font Font
		{
			get { return this._textElement.Font; }
			set
			{
				if ( value == this._textElement.Font )
				{
					return;
				}

				if ( this.DoesGenerateCommands )
				{
					this.Parent.AddNewCommand( new SetFont( this, value ) );
				}

				this._textElement.Font = value;

				this.RaisePropertyChanged();
			}
		}

		public Color Color
		{
			get { return this._textElement.Color; }
			set
			{
				if ( value == this._textElement.Color )
				{
					return;
				}

				if ( this.DoesGenerateCommands )
				{
					this.Parent.AddNewCommand( new SetTextColor( this, value ) );
				}

				this._textElement.Color = value;

				this.RaisePropertyChanged();
			}
		}

		public HorizontalAlignment HorizontalAlignment
		{
			get { return this._textElement.HorizontalAlignment; }
			set
			{
				if ( value == this._textElement.HorizontalAlignment )
				{
					return;
				}

				if ( this.DoesGenerateCommands )
				{
					// The vertical axis is passed at its current value so that the shared
					// alignment command restores only this axis.
					this.Parent.AddNewCommand( new SetTextAlignment( this, value, this.VerticalAlignment ) );
				}

				this._textElement.HorizontalAlignment = value;

				this.RaisePropertyChanged();
			}
		}

		public VerticalAlignment VerticalAlignment
		{
			get { return this._textElement.VerticalAlignment; }
			set
			{
				if ( value == this._textElement.VerticalAlignment )
				{
					return;
				}

				if ( this.DoesGenerateCommands )
				{
					this.Parent.AddNewCommand( new SetTextAlignment( this, this.HorizontalAlignment, value ) );
				}

				this._textElement.VerticalAlignment = value;

				this.RaisePropertyChanged();
			}
		}
	}
}
