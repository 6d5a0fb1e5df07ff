// Stand-in for the Windows Phone platform: System.Windows.Media (brushes, images, projections, the visual tree).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }

    public static class Colors
    {
        public static Color White
        {
            get { return Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF); }
        }
    }

    public abstract class Brush : DependencyObject
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public class ImageBrush : Brush
    {
        public ImageSource ImageSource { get; set; }
    }

    public abstract class ImageSource : DependencyObject
    {
    }

    public abstract class Projection : DependencyObject
    {
    }

    public class PlaneProjection : Projection
    {
        public static readonly DependencyProperty RotationXProperty = new DependencyProperty("RotationX");
    }

    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference)
        {
            var element = reference as FrameworkElement;
            return element == null ? 0 : element.VisualChildren.Count();
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            return ((FrameworkElement)reference).VisualChildren.ElementAt(childIndex);
        }

        public static IEnumerable<Popup> GetOpenPopups()
        {
            return Popup.Open.ToList();
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : ImageSource
    {
        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }
    }
}
