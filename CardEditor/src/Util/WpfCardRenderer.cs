/*
 * Renders one card to a bitmap by building a preview view model and view off-screen. The view is
 * laid out at the pixel size given by the layout's size and the output PPI, then rotated for the
 * chosen face's orientation. It is drawn into a frozen RenderTargetBitmap, and any error is logged
 * and returns null.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CardEditor.Views.Card_Preview;
using Core.Drawing;
using Core.Util;
using Core.View_Models;
using Core.View_Models.Card_Preview;
using Core.View_Models.Data_Set;
using Core.View_Models.Layout;
using Splat;

namespace CardEditor.Util
{
    public class WpfCardRenderer : ICardRenderer, IEnableLogger
    {
        public IBitmap RenderCard(CardDataViewModel card, LayoutViewModel layout, OutputParams outputParams, bool useFrontOrient)
        {
            // Including bleed switches to the layout's full size, which is then converted to
            // pixels at the output PPI on both axes.
            var size = outputParams.IncludeBleed ? layout.FullSize : layout.Size;
            var ppiScale = new Core.Drawing.Size(outputParams.Ppi, outputParams.Ppi);
            
            var outputSize = Core.Util.Math.GetDisplaySizeFromInches(size, ppiScale);

            var orient = useFrontOrient ? outputParams.FrontOrientation : outputParams.BackOrientation;
            // Quarter turns use the inverted size so the bitmap matches the rotated card.
            if (orient == OutputParams.Orientation.Rotation90 || orient == OutputParams.Orientation.Rotation270)
                outputSize = outputSize.Inverse();
            
            CardPreviewViewModel vm = null;
            try
            {
                vm = new CardPreviewViewModel(layout.Workspace) { CardDataViewModel = card, LayoutViewModel = layout, IncludeBleed = outputParams.IncludeBleed, Ppi = ppiScale};
                var view = new CardPreviewView {ViewModel = vm};
                view.ForceRender();
                // Rotation is centred on the output size. As a LayoutTransform it is applied
                // during layout, so the Measure and Arrange below see the rotated bounds.
                var transform = new RotateTransform {CenterX = outputSize.Width / 2, CenterY = outputSize.Height / 2};
                switch (orient)
                {
                    case OutputParams.Orientation.NoRotation:
                        transform.Angle = 0;
                        break;
                    case OutputParams.Orientation.Rotation90:
                        transform.Angle = 90;
                        break;
                    case OutputParams.Orientation.Rotation180:
                        transform.Angle = 180;
                        break;
                    case OutputParams.Orientation.Rotation270:
                        transform.Angle = 270;
                        break;
                    default:
                        throw new InvalidOperationException("Unknown Orientation type");
                }
                view.LayoutTransform = transform;
                System.Windows.Size viewSize = new System.Windows.Size(outputSize.Width, outputSize.Height);
                // Measure, Arrange and UpdateLayout are called by hand because the view is never
                // placed in a window.
                view.Measure(viewSize);
                view.Arrange(new Rect(viewSize));
                view.UpdateLayout();

                // Sizes are rounded to the nearest pixel, so 749.6 becomes 750 and 749.4 becomes
                // 749.
                int width = (int)(outputSize.Width + 0.5f);
                int height = (int)(outputSize.Height+0.5f);
                // At 96 DPI one device-independent unit is one pixel, so the PPI scaling is
                // carried by the view model and not by the bitmap.
                var outputImage = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);
                outputImage.Render(view);
                // Freezing makes the bitmap immutable and usable from other threads.
                outputImage.Freeze();

                // The view model is disposed here on success and in the catch on failure.
                vm.Dispose();
                return outputImage.FromNative();
            }
            catch (Exception e)
            {
                this.Log().Error($"Could not output card \"{card?.Id}\", layout \"{layout.DisplayName}\" to file:\n{e}");
                vm?.Dispose();
                return null;
            }
        }
    }
}
