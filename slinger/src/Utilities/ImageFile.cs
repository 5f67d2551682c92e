using System;
using System.Drawing;
using System.IO;

namespace slinger.Utilities
{
    public static class ImageFile
    {
        public static bool IsImage(string path)
        {
            return GetImageMimeType(path) != null;
        }

        /// <summary>
        /// The MIME type of an image file by its extension, or null for any other file.
        /// </summary>
        public static string GetImageMimeType(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg":
                    return "image/jpeg";
                case ".png":
                    return "image/png";
                case ".gif":
                    return "image/gif";
                case ".bmp":
                    return "image/bmp";
            }
            return null;
        }

        /// <summary>
        /// Writes the image scaled to fit size x size, in its own format, to a temporary file.
        /// </summary>
        public static string GenerateThumbnailTempFile(string path, int size)
        {
            using (Image image = Image.FromFile(path))
            {
                double scale = Math.Min(1.0, (double)size / Math.Max(image.Width, image.Height));
                using (Bitmap thumbnail = new Bitmap(image, Math.Max(1, (int)(image.Width * scale)),
                                                     Math.Max(1, (int)(image.Height * scale))))
                {
                    string thumbnailPath = Path.GetTempFileName();
                    thumbnail.Save(thumbnailPath, image.RawFormat);
                    return thumbnailPath;
                }
            }
        }
    }
}
