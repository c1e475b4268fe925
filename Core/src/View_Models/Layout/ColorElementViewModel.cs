/*
 * Layout element that carries an optional color; when no color is set the getter shows BoundColor,
 * while the setter compares against and stores the raw nullable value, recording a SetColor
 * command first when commands are enabled.
 */
using Core.View_Models.Layout.Commands;
using ReactiveUI;
using Color = Core.Drawing.Color;

namespace Core.View_Models.Layout
{
	public class ColorElementViewModel : ElementViewModel
	{
		private readonly Documents.ColorElement _colorElement;

		public ColorElementViewModel( Documents.ColorElement element, LayoutViewModel parent )
			: base( element, parent )
		{
			this._colorElement = element;
		}

		public static readonly Color BoundColor = Core.Drawing.Color.FromArgb( 100, 255, 0, 255 );

		public Color? Color
		{
			get { return this._colorElement.Color ?? BoundColor; }

			set
			{
				if (value == this._colorElement.Color)
				{
					return;
				}
				// The command is queued before the model is changed, matching the other element
				// setters.
				if ( this.DoesGenerateCommands )
				{
					this.Parent.AddNewCommand( new SetColor( this, value ) );
				}

				this._colorElement.Color = value;

				this.RaisePropertyChanged();
			}
		}
	}
}
