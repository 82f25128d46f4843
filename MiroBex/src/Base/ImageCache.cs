/*
 * Keeps one static map from data id strings to Xamarin.Forms image sources that all callers share,
 * so they can add, look up, remove or wipe entries; null ids are ignored rather than thrown on.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Base
{
    public class ImageCache
    {
        private static Dictionary<string, ImageSource> cache = new Dictionary<string, ImageSource>();

        public static ImageSource GetImage(string dataId)
        {
            ImageSource image = null;
            if (dataId != null)
            {
                // A miss leaves image null, so unknown and null ids both return null.
                cache.TryGetValue(dataId, out image);
            }
            return image;
        }

        public static void AddImage(string dataId, ImageSource source)
        {
            // Removing first means adding a null source clears any earlier entry for that id.
            RemoveImage(dataId);
            if (dataId != null && source != null)
            {
                cache[dataId] = source;
            }
        }

        public static void RemoveImage(string dataId)
        {
            if (dataId != null)
            {
                cache.Remove(dataId);
            }
        }

        public static void clear()
        {
            cache.Clear();
        }
    }
}
