/*
 * A Button whose Icon property, when set, replaces Content with a new Image of that source.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Brasazo.Main.View
{
    /// <summary>
    /// A button that shows the image set as its Icon.
    /// </summary>
    public class ButtonEx : Button
    {
        /// <summary>
        /// Runs on every change, null included, so clearing Icon leaves an empty Image, not the old
        /// Content.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(nameof(Icon), typeof(ImageSource), typeof(ButtonEx),
            new PropertyMetadata(null, (d, e) => ((ButtonEx)d).Content = new Image { Source = (ImageSource)e.NewValue }));

        public ImageSource Icon
        {
            get { return (ImageSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }
    }
}
