using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace UccAPI
{
    /// <summary>
    /// Manages available skins. One skin per location. One skin must be the currently enabled one.
    /// </summary>
    public class UccSkinManager
    {
        /// <summary>
        /// Null until LoadSkins sees its first skin folder, and nothing in this class sets it back
        /// to null. Every getter checks for null, so calls made before loading just return nothing.
        /// </summary>
        private static UccSkin m_selectedSkin = null;
        private static Dictionary<string, UccSkin> m_skinsDictionary;
        private static List<string> m_skinNames;
        private static NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();
        private static UccSkinFormat m_fallbackFormat = new UccSkinFormat();

        /// <summary>
        /// Brushes and pens are cached per colour and never disposed, so each distinct colour keeps
        /// one GDI object for the life of the process. These dictionaries are not locked, so they
        /// should only be used from one thread.
        /// </summary>
        private static Dictionary<Color, Brush> m_solidColorBrushes = new Dictionary<Color, Brush>();
        private static Dictionary<Color, Pen> m_solidColorPens = new Dictionary<Color, Pen>();

        /// <summary>
        /// Gets the subdirectory part from a path. Is considered a subdirectory if it has no extension.
        /// </summary>
        private static string GetSubdirPart(string fullPath)
        {
            string subDirFormerWithoutExtension = fullPath;
            string full = fullPath;
            if (Path.HasExtension(fullPath))
            {
                // first get rid of the extension
                full = Path.GetDirectoryName(fullPath);
            }
            // Both kinds of separator are looked for, so paths written with either slash work.
            int lastIndex = full.LastIndexOfAny("/\\".ToCharArray());    // returns -1 if nothing is found
            // With no separator the whole input is the name. If the input had an extension, the
            // original string is returned with the extension still on it.
            if (lastIndex == -1)
            {
                return subDirFormerWithoutExtension;
            }
            subDirFormerWithoutExtension = full.Substring(lastIndex + 1);
            return subDirFormerWithoutExtension;
        }


        /// <summary>
        /// Builds the skin table from the "skins" folder under the application path. Each subfolder
        /// is one skin, each of its subfolders is one category, and the image files in a category
        /// are its elements. Calling this again builds a new table but keeps the old selection. If
        /// the "skins" folder is missing, EnumerateDirectories throws.
        /// </summary>
        public static void LoadSkins()
        {
            // Fills the last-resort format first, so GetFormat has something to return even if a
            // skin has no XML or the XML fails to load.
            UccSkinXmlSettings.SetCodedDefaults(m_fallbackFormat);

            m_skinsDictionary = new Dictionary<string, UccSkin>();
            m_skinNames = new List<string>();
            string applicationPath = UccUtils.ApplicationPath();
            string path = System.IO.Path.Combine(applicationPath, "skins");
            foreach (string skinPath in System.IO.Directory.EnumerateDirectories(path))
            {
                string skinName = GetSubdirPart(skinPath);
                // Lookups use lower-case keys, so skin, category and element names are matched
                // without regard to case. Two folders whose names differ only by case give the
                // same key, and Dictionary.Add then throws.
                string skinNameKey = skinName.ToLower();

                // create a skin object
                UccSkin skin = new UccSkin(skinNameKey);

                // add it to the dictionary
                m_skinsDictionary.Add(skinNameKey, skin);

                // select the first we load
                if (m_selectedSkin == null)
                {
                    // Which skin comes first depends on the order the file system lists the
                    // folders in.
                    m_selectedSkin = skin;
                }

                // add it to the available list
                m_skinNames.Add(skinName);
                // loop through subdirectories
                foreach (string categoryDir in System.IO.Directory.EnumerateDirectories(skinPath))
                {
                    // load all files in category folder
                    UccSkinCategory category = new UccSkinCategory(GetSubdirPart(categoryDir).ToLower());
                    skin.AddCategory(category);
                    foreach (string elementFile in System.IO.Directory.EnumerateFiles(categoryDir))
                    {
                        string elementExtension = System.IO.Path.GetExtension(elementFile).ToLower();
                        string elementName = System.IO.Path.GetFileName(elementFile);
                        UccSkinElementType elementType = UccSkinElementType.UccSkinElementUnknown;

                        // change the extension into a known type
                        if (elementExtension == ".png")
                        {
                            elementType = UccSkinElementType.UccSkinElementPng;
                        }
                        else if (elementExtension == ".gif")
                        {
                            elementType = UccSkinElementType.UcSkinElementGif;
                        }
                        else if (elementExtension == ".ico")
                        {
                            elementType = UccSkinElementType.UccSkinElementIco;
                        }
                        else if (elementExtension == ".jpg")
                        {
                            elementType = UccSkinElementType.UccSkinElementJpg;
                        }
                        else if (elementExtension == ".svg")
                        {
                            elementType = UccSkinElementType.UccSkinElementSvg;
                        }

                        // only known types
                        if (elementType == UccSkinElementType.UccSkinElementUnknown)
                        {
                            // Files of any other type are skipped without a log entry.
                            continue;
                        }

                        // create the element
                        UccSkinElement element = new UccSkinElement(elementType, elementName.ToLower(), elementFile);
                        category.AddElement(element);
                    }
                }
                // settings
                UccSkinXmlSettings.LoadColorsAndFonts(System.IO.Path.Combine(skinPath, "UccSkin.xml"), skin);
            }
        }

        /// <summary>
        /// Get a list of the names of the available skins.
        /// </summary>
        public static List<string> AvailableSkins
        {
            get
            {
                return m_skinNames;
            }
        }

        /// <summary>
        /// The name of the currently selected skin. Defaults to the first skin loaded.
        /// </summary>
        public static string SelectedSkin
        {
            get
            {
                if (m_selectedSkin != null)
                {
                    return m_selectedSkin.Name;
                }
                return "";  // this should never happen
            }
            set
            {
                UccSkin skin;
                // Unknown names are ignored and the current selection stays. A null value throws
                // on ToLower.
                bool success = m_skinsDictionary.TryGetValue(value.ToLower(), out skin);
                if (success)
                {
                    m_selectedSkin = skin;
                }
            }
        }

        public static Bitmap GetPng(string categoryName, string elementName)
        {
            Bitmap result = null;

            // is the skin loaded and set
            if (m_selectedSkin == null) {
                return result;
            }
            // is the category loaded for that skin
            UccSkinCategory category = m_selectedSkin.GetCategory(categoryName);
            if (category == null) {
                return result;
            }

            // is the element loaded for that category
            UccSkinElement element = category.GetElement(elementName);
            if (element == null) {
                return result;
            }

            result = element.GetPng();
            return result;
        }

        public static Bitmap GetJpg(string categoryName, string elementName)
        {
            Bitmap result = null;

            // is the skin loaded and set
            if (m_selectedSkin == null)
            {
                return result;
            }
            // is the category loaded for that skin
            UccSkinCategory category = m_selectedSkin.GetCategory(categoryName);
            if (category == null)
            {
                return result;
            }

            // is the element loaded for that category
            UccSkinElement element = category.GetElement(elementName);
            if (element == null)
            {
                return result;
            }

            result = element.GetJpg();
            return result;
        }

        public static Bitmap GetGif(string categoryName, string elementName)
        {
            Bitmap result = null;

            // is the skin loaded and set
            if (m_selectedSkin == null)
            {
                return result;
            }
            // is the category loaded for that skin
            UccSkinCategory category = m_selectedSkin.GetCategory(categoryName);
            if (category == null)
            {
                return result;
            }

            // is the element loaded for that category
            UccSkinElement element = category.GetElement(elementName);
            if (element == null)
            {
                return result;
            }

            result = element.GetGif();
            return result;
        }

        public static Bitmap GetUncachedGif(string categoryName, string elementName)
        {
            Bitmap result = null;

            // is the skin loaded and set
            if (m_selectedSkin == null)
            {
                return result;
            }
            // is the category loaded for that skin
            UccSkinCategory category = m_selectedSkin.GetCategory(categoryName);
            if (category == null)
            {
                return result;
            }

            // is the element loaded for that category
            UccSkinElement element = category.GetElement(elementName);
            if (element == null)
            {
                return result;
            }

            return element.GetUncachedGif();
        }

        /// <summary>
        /// frameCount and frameDuration are reset before the lookups, so on a false return they
        /// read 1 and 0. frameWidth is left as the caller passed it.
        /// </summary>
        public static bool GetSpriteInfo(string categoryName, string elementName, ref int frameCount, ref int frameWidth, ref int frameDuration)
        {
            frameCount = 1;
            frameDuration = 0;

            // is the skin loaded and set
            if (m_selectedSkin == null)
            {
                return false;
            }
            // is the category loaded for that skin
            UccSkinCategory category = m_selectedSkin.GetCategory(categoryName);
            if (category == null)
            {
                return false;
            }

            // is the element loaded for that category
            UccSkinElement element = category.GetElement(elementName);
            if (element == null)
            {
                return false;
            }

            return element.GetSpriteInfo(ref frameCount, ref frameWidth, ref frameDuration);
        }

        /// <summary>
        /// Lookup order: the named format in the named category, then that category's "default"
        /// format. If the category is missing, the same search runs in the "default" category. The
        /// coded fallback is the last resort. The result is never null.
        /// </summary>
        public static UccSkinFormat GetFormat(string categoryName, string elementName)
        {
            UccSkinFormat result = null;

            if (m_selectedSkin != null)
            {
                // is the category loaded for that skin
                UccSkinCategory category = m_selectedSkin.GetCategory(categoryName);
                if (category == null)
                {
                    category = m_selectedSkin.GetCategory("default");
                }
                if (category != null)
                {
                    result = category.GetFormat(elementName);
                    if (result == null)
                    {
                        result = category.GetFormat("default");
                    }
                }
            }

            if (result == null)
            {
                result = m_fallbackFormat;
            }

            return result;
        }

        /// <summary>
        /// The named colours of the selected skin (UccSkin.xml SkinColor elements); empty before
        /// loading.
        /// </summary>
        public static List<XmlSkinColor> Colors
        {
            get
            {
                return m_selectedSkin != null ? m_selectedSkin.Colors : new List<XmlSkinColor>();
            }
        }

        /// <summary>
        /// The skin's colour of this name, else the system colour of the name, else the default
        /// fore colour.
        /// </summary>
        public static Color GetColor(UccColors uccColor)
        {
            string name = uccColor.ToString();
            foreach (XmlSkinColor xmlSkinColor in Colors)
            {
                if (string.Equals(xmlSkinColor.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return xmlSkinColor.Color;
                }
            }
            Color namedColor = Color.FromName(name);
            return namedColor.IsKnownColor ? namedColor : GetFormat("default", "default").ForeColor;
        }

        /// <summary>
        /// Screen pixels per design pixel (96 dpi), read once from the screen; 1 when there is none.
        /// </summary>
        private static float ScaleFactor
        {
            get
            {
                if (m_scaleFactor == 0)
                {
                    try
                    {
                        using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
                        {
                            m_scaleFactor = Math.Max(1f, graphics.DpiX / 96f);
                        }
                    }
                    catch (Exception)
                    {
                        m_scaleFactor = 1f;
                    }
                }
                return m_scaleFactor;
            }
        }
        private static float m_scaleFactor = 0;

        /// <summary>
        /// A design length in screen pixels; roundUp rounds up instead of to the nearest pixel.
        /// </summary>
        public static int UpScale(int value, bool roundUp = false)
        {
            float scaled = value * ScaleFactor;
            return (int)(roundUp ? Math.Ceiling(scaled) : Math.Round(scaled));
        }

        public static Size UpScaleSize(int width, int height, bool roundUp = false)
        {
            return new Size(UpScale(width, roundUp), UpScale(height, roundUp));
        }

        public static Point UpScalePoint(int x, int y)
        {
            return new Point(UpScale(x), UpScale(y));
        }

        public static Padding UpScalePadding(int left, int top, int right, int bottom)
        {
            return new Padding(UpScale(left), UpScale(top), UpScale(right), UpScale(bottom));
        }

        /// <summary>
        /// GetPng, drawn grey when disabled, and scaled to the screen when upScale is set.
        /// </summary>
        public static Bitmap GetPng(string categoryName, string elementName, bool disabled, bool upScale)
        {
            Bitmap result = GetPng(categoryName, elementName);
            if (result == null || (!disabled && !upScale))
            {
                return result;
            }
            Size size = upScale ? UpScaleSize(result.Width, result.Height) : result.Size;
            Bitmap copy = new Bitmap(result, size);
            return disabled ? ToDisabled(copy) : copy;
        }

        /// <summary>
        /// Draws an SVG element of the skin in its own colours, grey when disabled. Null when the
        /// element is missing or cannot be drawn.
        /// </summary>
        public static Bitmap RenderSvg(string categoryName, string elementName, Size size, bool disabled)
        {
            Bitmap result = RenderSvg(categoryName, elementName, size, (Color?)null);
            return (result != null && disabled) ? ToDisabled(result) : result;
        }

        /// <summary>
        /// Draws an SVG element of the skin in one colour.
        /// </summary>
        public static Bitmap RenderSvg(string categoryName, string elementName, Size size, Color color)
        {
            return RenderSvg(categoryName, elementName, size, (Color?)color);
        }

        public static Bitmap RenderSvg(string categoryName, string elementName, Size size, UccColors color)
        {
            return RenderSvg(categoryName, elementName, size, (Color?)GetColor(color));
        }

        private static Bitmap RenderSvg(string categoryName, string elementName, Size size, Color? color)
        {
            UccSkinElement element = m_selectedSkin?.GetCategory(categoryName)?.GetElement(elementName);
            if (element == null)
            {
                return null;
            }
            try
            {
                return UccSvgRenderer.Render(element.FilePath, size, color);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("RenderSvg " + element.FilePath, ex);
                return null;
            }
        }

        /// <summary>
        /// The bitmap in grey at half opacity, drawn over itself.
        /// </summary>
        private static Bitmap ToDisabled(Bitmap bitmap)
        {
            ColorMatrix grey = new ColorMatrix(new float[][]
            {
                new float[] { 0.3f, 0.3f, 0.3f, 0, 0 },
                new float[] { 0.59f, 0.59f, 0.59f, 0, 0 },
                new float[] { 0.11f, 0.11f, 0.11f, 0, 0 },
                new float[] { 0, 0, 0, 0.5f, 0 },
                new float[] { 0, 0, 0, 0, 1 }
            });
            Bitmap result = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(result))
            using (ImageAttributes attributes = new ImageAttributes())
            {
                attributes.SetColorMatrix(grey);
                graphics.DrawImage(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height), 0, 0, bitmap.Width, bitmap.Height, GraphicsUnit.Pixel, attributes);
            }
            bitmap.Dispose();
            return result;
        }

        public static Brush GetSolidColorBrush(Color color)
        {
            Brush result;
            if (m_solidColorBrushes.TryGetValue(color, out result))
            {
                return result;
            }
            result = new SolidBrush(color);
            m_solidColorBrushes.Add(color, result);
            return result;
        }

        public static Pen GetSolidColorPen(Color color)
        {
            Pen result;
            if (m_solidColorPens.TryGetValue(color, out result))
            {
                return result;
            }
            // The pen is built from the cached brush, so both caches hold an entry for this
            // colour.
            result = new Pen(GetSolidColorBrush(color));
            m_solidColorPens.Add(color, result);
            return result;
        }
    }
}
