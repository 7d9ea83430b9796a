using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using com.evritra.rallazo.pil.nodes;
using com.evritra.utilities;

namespace com.evritra.writeanywhere.Core
{
    /// <summary>
    /// The clipboard around WRITEit's pastes: its formats saved before and put back after, ink and
    /// screen captures put on it as images, and the size of ink for that. Callers are on an STA thread.
    /// </summary>
    public static class ClipboardFormatter
    {
        /// <summary>
        /// Everything on the clipboard, format by format; formats lists them in the clipboard's order.
        /// A bitmap (when bitmapFormatPresent) is kept as an image and HTML (when htmlFormatPresent)
        /// as text, which stay readable once the clipboard is cleared; a format that cannot be read is left out.
        /// </summary>
        public static Dictionary<string, object> GetClipboardData(out List<string> formats, bool bitmapFormatPresent, bool htmlFormatPresent)
        {
            Dictionary<string, object> saved = new Dictionary<string, object>();
            formats = new List<string>();
            IDataObject data = Clipboard.GetDataObject();
            if (data == null)
            {
                return saved;
            }
            foreach (string format in data.GetFormats(false))
            {
                object value;
                try
                {
                    value = bitmapFormatPresent && format == DataFormats.Bitmap ? Clipboard.GetImage()
                        : htmlFormatPresent && format == DataFormats.Html ? Clipboard.GetText(TextDataFormat.Html)
                        : data.GetData(format, false);
                }
                catch (Exception ex)
                {
                    DesktopLogger.WriteLine("Clipboard format " + format + " not saved: ", ex);
                    continue;
                }
                if (value != null)
                {
                    formats.Add(format);
                    saved[format] = value is MemoryStream ? new MemoryStream(((MemoryStream)value).ToArray()) : value;
                }
            }
            return saved;
        }

        /// <summary>Puts the saved formats back on the clipboard in their order, images among them, and empties the saved data.</summary>
        public static void SetClipboardData_ContainsImage(ref Dictionary<string, object> clipboardData, List<string> formats)
        {
            DataObject restored = new DataObject();
            foreach (string format in formats)
            {
                object value;
                if (clipboardData.TryGetValue(format, out value))
                {
                    restored.SetData(format, value);
                }
            }
            Clipboard.SetDataObject(restored, true);
            clipboardData = new Dictionary<string, object>();
        }

        public static bool HasItems(this Dictionary<string, object> dictionary)
        {
            return dictionary != null && dictionary.Count > 0;
        }

        /// <summary>Puts ink, rendered on a transparent bitmap, on the clipboard on white: a clipboard bitmap turns transparent pixels black.</summary>
        public static void CopyImageToClipboard(BitmapSource ink)
        {
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
            {
                Rect area = new Rect(0, 0, ink.Width, ink.Height);
                context.DrawRectangle(Brushes.White, null, area);
                context.DrawImage(ink, area);
            }
            RenderTargetBitmap onWhite = new RenderTargetBitmap(ink.PixelWidth, ink.PixelHeight, ink.DpiX, ink.DpiY, PixelFormats.Pbgra32);
            onWhite.Render(visual);
            Clipboard.SetImage(onWhite);
        }

        public static void CopyBitmapSourceToClipboard(BitmapSource image)
        {
            Clipboard.SetImage(image);
        }

        /// <summary>The size of the box around the strokes, their pens' width included; zero for no strokes.</summary>
        public static Size GetInkStrokeBoundingRegion(List<StrokeNode> strokeNodes)
        {
            BoundingRegion all = new BoundingRegion();
            double penWidth = 0;
            foreach (StrokeNode node in strokeNodes)
            {
                all.union(node.GetBoundingRegion());
                penWidth = Math.Max(penWidth, node.GetStroke().pen.LineWidth);
            }
            return all.getWidth() < 0 ? new Size(0, 0) : new Size(all.getWidth() + penWidth, all.getHeight() + penWidth);
        }
    }
}
