using Core.Drawing;
using Core.View_Models.Data_Set;
using Core.View_Models.Layout;
using Splat;

namespace Core.Util
{
    /// <summary>
    /// Draws a card with a layout into a bitmap; the program registers it with Splat's locator.
    /// </summary>
    public interface ICardRenderer
    {
        /// <summary>
        /// Null when the card could not be drawn.
        /// </summary>
        IBitmap RenderCard(CardDataViewModel card, LayoutViewModel layout, OutputParams outputParams, bool useFrontOrient);
    }
}
