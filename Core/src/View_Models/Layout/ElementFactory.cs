/*
 * Maps a document element to its matching view model by testing for text, image and color elements
 * in that order; a null element or any other element type ends in InvalidCastException.
 */
using System;
using Core.Documents;

namespace Core.View_Models.Layout
{
	public static class ElementFactory
	{
		public static ElementViewModel CreateViewModel( Element element, LayoutViewModel layout )
		{
			var textElement = element as TextElement;
			if ( textElement != null )
			{
				// Text and image view models also get the layout's workspace, while color elements
				// need only the layout.
				return new TextElementViewModel( textElement, layout, layout.Workspace );
			}
			var imageElement = element as ImageElement;
			if ( imageElement != null )
			{
				return new ImageElementViewModel( imageElement, layout, layout.Workspace );
			}
			var colorElement = element as ColorElement;
			if ( colorElement != null )
			{
				return new ColorElementViewModel( colorElement, layout );
			}

			throw new InvalidCastException( "Unknown Element type" );
		}
	}
}
