/*
 * Holds shared helpers for picking the UI culture from the settings file and the culture folders
 * beside the executable, deep-copying serializable objects by a binary round trip, walking the WPF
 * visual tree up or down to an element of a given type, and rendering an element to PNG bytes. The
 * methods share no state. The tree walkers and the renderer work on live WPF elements, so they are
 * called on those elements' dispatcher thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using ReaderStartV3.Globals;

namespace ReaderStartV3.Utilities
{
    internal static class UtilityFunctions
    {
        /// <summary>
        /// Picks the culture to show. An LCID in the settings file overrides the current culture,
        /// and that pick is returned only if it is English or matches a subfolder of the
        /// executable's directory by exact name; otherwise English is returned.
        /// </summary>
        public static CultureInfo GetCulture()
        {
            CultureInfo lcidCulture = null;

            var systemCulture = CultureInfo.CurrentCulture;

            var englishCulture = new CultureInfo("en");

            try
            {
                var xmlDocument = new XmlDocument();
                // Any failure here, such as a missing or malformed settings file or an LCID with
                // no matching culture, lands in the empty catch and leaves lcidCulture null, so
                // the current culture is used.
                xmlDocument.Load(GlobalStrings.Paths.ApplicationSettings);

                var xmlnode = xmlDocument.DocumentElement?.SelectSingleNode("LCID");

                if (xmlnode != null)
                {
                    var lcidString = xmlnode.InnerText;

                    if (int.TryParse(lcidString, out var lcid))
                    {
                        lcidCulture = new CultureInfo(lcid);
                    }
                }
            }
            catch
            { 
                // ignored
            }

            var cultures = new List<CultureInfo> { englishCulture };

            //additional Cultures
            var codeBase = Assembly.GetExecutingAssembly().Location;

            var executableLocation = Path.GetDirectoryName(codeBase);

            if (executableLocation != null)
            {

                // Each subdirectory whose folder name equals a culture Name, for example a folder
                // named fr, adds that culture; folders with other names add nothing.
                var additionalCultures = Directory.GetDirectories(executableLocation);

                foreach (var directory in additionalCultures)
                {
                    try
                    {
                        var directoryCulture = CultureInfo.GetCultures(CultureTypes.AllCultures).FirstOrDefault(c => c.Name == new DirectoryInfo(directory).Name);

                        if (directoryCulture != null)
                        {
                            cultures.Add(directoryCulture);
                        }
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        // ignored
                    }
                }
            }

            
            if (lcidCulture != null)
            {
                systemCulture = lcidCulture;
            }

            // Equals compares whole cultures, so a folder named de does not match a current
            // culture of de-DE, and the result falls back to English. Example: the settings hold
            // no LCID, the current culture is fr and a fr folder exists, so fr is returned.
            return cultures.FirstOrDefault(c => Equals(c, systemCulture)) ?? englishCulture;
        }

        /// <summary>
        /// Copies an object graph by serializing it with BinaryFormatter into memory and reading it
        /// back. The check uses the static type T and runs before the null test, so a null source
        /// of a non-serializable T still throws, while a null of a serializable T returns default.
        /// </summary>
        public static T DeepCopy<T>(this T source)
        {
            if (!typeof(T).IsSerializable)
            {
                throw new ArgumentException("The type must be serializable.", nameof(source));
            }

            if (source == null)
            {
                return default(T);
            }

            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                try
                {
                    formatter.Serialize(stream, source);
                    // Rewinds the stream, because Serialize leaves the position at the end and
                    // Deserialize reads from the current position.
                    stream.Seek(0, SeekOrigin.Begin);
                    return (T)formatter.Deserialize(stream);
                }
                catch
                {
                    // Stops in the debugger when one is attached, so the failure can be inspected
                    // before it is rethrown.
                    if (Debugger.IsAttached) Debugger.Break();
                    // A serialization failure reaches the caller rather than a missing copy.
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns current if it is already a T. Otherwise it walks VisualTreeHelper parents upward
        /// and returns the first T found, or null once the root is passed without a match.
        /// </summary>
        public static T TryFindParent<T>(this DependencyObject current) where T : DependencyObject
        {
            // first try the passed in one
            if (current is T result) return result;
            while (true)
            {
                var parent = VisualTreeHelper.GetParent(current);
                if (parent == null) return null;

                if (parent is T finalResult) return finalResult;
                current = parent;
            }
        }

        /// <summary>
        /// Walks downward following only the child at index 0 on each level, so a T in any other
        /// branch is not found; current itself is returned when it is a T.
        /// </summary>
        public static T TryFindChild<T>(DependencyObject current) where T : DependencyObject
        {
            // first try the passed in one
            if (current is T result) return result;
            while (true)
            {
                var child = VisualTreeHelper.GetChild(current, 0);
                if (child == null || child is T) return child as T;
                current = child;
            }
        }

        /// <summary>
        /// NaN for width or height means the current actual size. The element is laid out at the
        /// target size, drawn at scale, then laid out again at its earlier size. Example: a 100 by
        /// 50 element at scale 2 gives a 200 by 100 pixel bitmap at 192 dpi, which keeps the same
        /// 100 by 50 logical size.
        /// </summary>
        public static byte[] GetPNGImage(this FrameworkElement uiElement, double scale = 1.0, double width = Double.NaN, double height = Double.NaN)
        {
            var originalSize = new Size(uiElement.ActualWidth, uiElement.ActualHeight);

            var targetSize = new Size(double.IsNaN(width) ? uiElement.ActualWidth : width, double.IsNaN(height) ? uiElement.ActualHeight : height);

            uiElement.Measure(targetSize);
            uiElement.Arrange(new Rect(targetSize));
            uiElement.UpdateLayout();

            var actualHeight = uiElement.RenderSize.Height;
            var actualWidth = uiElement.RenderSize.Width;

            var renderHeight = actualHeight * scale;
            var renderWidth = actualWidth * scale;

            var dpiX = 96 * scale;
            var dpiY = 96 * scale;

            // The int casts truncate, so a render width of 100.6 becomes 100 pixels.
            var renderTarget = new RenderTargetBitmap((int)renderWidth, (int)renderHeight, dpiX, dpiY, PixelFormats.Default);

            renderTarget.Render(uiElement);

            var pngEncoder = new PngBitmapEncoder();
            pngEncoder.Frames.Add(BitmapFrame.Create(renderTarget));

            using var ms = new MemoryStream();

            // Only the PNG encoding goes into the stream, so the returned bytes are a clean PNG.
            pngEncoder.Save(ms);
            var result = ms.ToArray();

            // Lays the element out again at the size recorded before rendering, so it is not left
            // at the target size in the visible UI.
            targetSize = new Size(originalSize.Width, originalSize.Height);

            uiElement.Measure(targetSize);
            uiElement.Arrange(new Rect(targetSize));
            uiElement.UpdateLayout();

            return result;
        }
    }
}
