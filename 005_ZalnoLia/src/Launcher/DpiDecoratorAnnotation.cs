/*
 * Once loaded, the decorator applies a layout transform that divides out the screen's DPI scaling
 * so its content is laid out in device pixels. It takes the scale from the first of the app's
 * annotation canvas, desktop UE image, new control panel or the decorator itself that is attached
 * to a presentation source. If none is attached, it uses the app's CurrentMatrix instead.
 */
using psy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Automation;
using LiveResources;

namespace Launcher
{
    public class DpiDecoratorAnnotation : Decorator
    {


        public DpiDecoratorAnnotation()
        {
            this.Loaded += delegate
            {
                PresentationSource source = null;
                App app = Application.Current as App;

                if (app.m_annoCanvas != null)
                    source = PresentationSource.FromVisual(app.m_annoCanvas);

                if (source == null && app.m_desktopUe != null)
                    source = PresentationSource.FromVisual(app.m_desktopUe.UEImage);

                if (source == null && app.m_newControlPanel != null)
                    source = PresentationSource.FromVisual(app.m_newControlPanel);

                if (source == null)
                    source = PresentationSource.FromVisual(this);

                Matrix matrix;
                if (source != null)
                {
                    matrix = source.CompositionTarget.TransformToDevice;
                }
                else
                {
                    matrix = app.CurrentMatrix;
                }

                // With 150% scaling M11 and M22 are 1.5, so the scale is about 0.667 and content
                // measured at 150 DIPs renders as 150 device pixels instead of 225.
                var dpiTransform = new ScaleTransform(1d / matrix.M11, 1d / matrix.M22);

                // Freeze throws when CanFreeze is false, so it is checked first; a frozen
                // transform needs no change tracking.
                if (dpiTransform.CanFreeze)
                    dpiTransform.Freeze();

                LayoutTransform = dpiTransform;

            };
        }
    }
}
