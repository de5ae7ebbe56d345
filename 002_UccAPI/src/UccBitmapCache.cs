using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;

namespace UccAPI
{
    /// <summary>
    /// Avatar pictures by their hash, so each is fetched from the server once per run. The hash is
    /// the one the server names avatars by: the SHA-1 of the image bytes in lower case hex. Callers
    /// get copies, so disposing one does not spoil the cache.
    /// </summary>
    internal static class UccBitmapCache
    {
        private static readonly NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();
        private static readonly Dictionary<string, Bitmap> m_bitmaps = new Dictionary<string, Bitmap>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A copy of the cached picture, or null when the hash is not cached.
        /// </summary>
        internal static Bitmap GetCachedBitmapFromHash(string hash)
        {
            if (string.IsNullOrEmpty(hash))
            {
                return null;
            }
            lock (m_bitmaps)
            {
                return m_bitmaps.TryGetValue(hash, out var bitmap) ? new Bitmap(bitmap) : null;
            }
        }

        /// <summary>
        /// Decodes the image bytes the server sent, caches them under their hash and returns a copy;
        /// null when the bytes are no image.
        /// </summary>
        internal static Bitmap GetCachedBitmapFromUciImage(byte[] imageData)
        {
            if (imageData == null || imageData.Length == 0)
            {
                return null;
            }
            try
            {
                string hash;
                using (var sha1 = SHA1.Create())
                {
                    hash = UcClient.PasswordEncryption.ToHex(sha1.ComputeHash(imageData));
                }
                Bitmap bitmap;
                using (var stream = new MemoryStream(imageData))
                using (var image = Image.FromStream(stream))
                {
                    bitmap = new Bitmap(image);
                }
                lock (m_bitmaps)
                {
                    if (m_bitmaps.TryGetValue(hash, out var old))
                    {
                        old.Dispose();
                    }
                    m_bitmaps[hash] = bitmap;
                    return new Bitmap(bitmap);
                }
            }
            catch (Exception ex)
            {
                m_logger.WarnException("Could not read avatar image.", ex);
                return null;
            }
        }
    }
}
