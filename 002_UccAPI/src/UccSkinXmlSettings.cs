/*
 * Reads a skin's UccSkin.xml into its UccSkin and turns each format's raw attribute strings into
 * usable colours, font size, style and hot spot. LoadColorsAndFonts deserializes the file, adds
 * its named colours and merges its formats into categories keyed by lowercased name.
 * ApplyFormatDefaults then fills gaps by inheritance: the "default" format of the "default"
 * category feeds each category's "default" format, which in turn feeds that category's other
 * formats. Inheritance copies only empty strings, and CalculateColors then parses the strings,
 * using the coded defaults in the static fields for anything empty or unreadable. SetCodedDefaults
 * gives a format those defaults without any XML.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Globalization;
using System.Drawing;

namespace UccAPI
{
    internal class UccSkinXmlSettings
    {
        static NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Coded defaults apply when a format's string is empty or unreadable; highlight and
        /// disabled colours fall back to the fore colour.
        /// </summary>
        static Color defaultBackColor = Color.Black;
        static Color defaultForeColor = Color.White;
        static Color defaultBorderColor = Color.White;
        static GraphicsUnit defaultGraphicsUnit = GraphicsUnit.Point;
        static float defaultFontSize = 12;
        static string defaultFont = "Arial";
        static int defaultHotSpotX = 0;
        static int defaultHotSpotY = 0;

        /// <summary>
        /// In this culture the comma is the decimal separator, and NumberStyles.Float allows no
        /// group separators. So CalculateFontSize turns '.' into ',' first, which makes both "10.5"
        /// and "10,5" parse as 10.5.
        /// </summary>
        static CultureInfo cultureInfo = CultureInfo.CreateSpecificCulture("de-DE");

        /// <summary>
        /// Returns false on an empty path, a missing file or any failure while reading.
        /// ApplyFormatDefaults then does not run for this skin, and its formats keep uncomputed
        /// fields.
        /// </summary>
        internal static bool LoadColorsAndFonts(string panelContentXmlFilePath, UccSkin uccSkin)
        {
            try
            {
                if (String.IsNullOrEmpty(panelContentXmlFilePath))
                {
                    return false;
                }

                // check if file exists
                if (!File.Exists(panelContentXmlFilePath))
                {
                    // write an error message
                    m_logger.Error("File not found: {0}", panelContentXmlFilePath);
                    return false;
                }

                // deserialize the file
                XmlSkin xmlSkin = null;
                // Malformed XML makes Deserialize throw; the catch below logs it and returns
                // false.
                XmlSerializer serializer = new XmlSerializer(typeof(XmlSkin));
                using (TextReader reader = new StreamReader(panelContentXmlFilePath, Encoding.UTF8))
                {
                    xmlSkin = (XmlSkin)serializer.Deserialize(reader);
                }

                if (xmlSkin == null)
                {
                    m_logger.Error("Loading skin settings from {0} failed.", panelContentXmlFilePath);
                    return false;
                }

                if (xmlSkin.SkinColors != null)
                {
                    // Colours are appended to the skin's list, and UccSkinManager.GetColor takes
                    // the first match by name, so with duplicate names the earliest one wins.
                    uccSkin.Colors.AddRange(xmlSkin.SkinColors);
                }

                foreach (var skinCategory in xmlSkin.SkinCategories)
                {
                    if (String.IsNullOrEmpty(skinCategory.Name))
                    {
                        continue;
                    }

                    // Lowercased to match the keys LoadSkins builds from folder names, so a
                    // category in the XML joins the category created from its image folder instead
                    // of adding a second one.
                    string categoryNameKey = skinCategory.Name.ToLower();
                    UccSkinCategory category = uccSkin.GetCategory(categoryNameKey);
                    if (category == null)
                    {
                        category = new UccSkinCategory(categoryNameKey);
                        uccSkin.AddCategory(category);
                    }
                    foreach (var format in skinCategory.SkinFormats)
                    {
                        category.AddFormat(format);
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("LoadColorsAndFonts", ex);
                return false;
            }

            // Runs only when the whole file was read without an exception.
            ApplyFormatDefaults(uccSkin);

            return true;
        }

        /// <summary>
        /// Order matters: a parent's strings must be complete before children copy from it. So the
        /// main default is computed first, then each category default, then that category's other
        /// formats. Any exception is swallowed, leaving the formats after it unfilled.
        /// </summary>
        static void ApplyFormatDefaults(UccSkin uccSkin)
        {
            try
            {
                UccSkinCategory defaultCategory = uccSkin.GetCategory("default");
                if (defaultCategory == null)
                {
                    defaultCategory = new UccSkinCategory("default");
                    uccSkin.AddCategory(defaultCategory);
                }
                // A skin with no default category or default format gets empty ones, so every
                // format still ends with coded defaults from CalculateColors.
                UccSkinFormat mainDefaultFormat = defaultCategory.GetFormat("default");
                if (mainDefaultFormat == null)
                {
                    mainDefaultFormat = new UccSkinFormat();
                    mainDefaultFormat.Name = "default";
                    defaultCategory.AddFormat(mainDefaultFormat);
                }
                CalculateColors(mainDefaultFormat);

                foreach (var skinCategory in uccSkin.Categories)
                {
                    // In the "default" category the category default is the main format itself, so
                    // updating it from itself changes nothing and its other formats inherit from it.
                    UccSkinFormat categoryDefaultFormat = skinCategory.GetFormat("default");
                    if (categoryDefaultFormat == null)
                    {
                        categoryDefaultFormat = new UccSkinFormat();
                        categoryDefaultFormat.Name = "default";
                        skinCategory.AddFormat(categoryDefaultFormat);
                    }
                    // update its default settings from the parent
                    UpdateFormatFromDefault(categoryDefaultFormat, mainDefaultFormat);
                    CalculateColors(categoryDefaultFormat);
                    foreach (var format in skinCategory.Formats)
                    {
                        // don't redefine the default format
                        if (format.Name.ToLower() == "default")
                        {
                            continue;
                        }
                        // update its default settings from the parent
                        UpdateFormatFromDefault(format, categoryDefaultFormat);
                        CalculateColors(format);
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Resets to the default before parsing, so an unreadable string such as "#12" leaves the
        /// default and not a previous value, and is only logged.
        /// </summary>
        static void CalculateColor(string htmlColor, ref Color color, Color defaultColor)
        {
            color = defaultColor;
            try
            {
                if (!string.IsNullOrEmpty(htmlColor))
                {
                    color = System.Drawing.ColorTranslator.FromHtml(htmlColor);
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("CalculateColor: " + htmlColor, ex);
            }
        }

        /// <summary>
        /// Unit comes from a lowercase "pt" or "px" suffix and is Point otherwise. For example,
        /// "10.5pt" becomes "10,5pt", giving Point and then 10.5. "12PT" matches no suffix, fails
        /// to parse and gives 12 in Point units.
        /// </summary>
        static void CalculateFontSize(string fontSizeString, ref float fontSize, ref GraphicsUnit fontUnit)
        {
            // No size string: both size and unit take the coded defaults.
            if (string.IsNullOrEmpty(fontSizeString))
            {
                fontSize = defaultFontSize;
                fontUnit = defaultGraphicsUnit;
                return;
            }

            // replace full stop with comma
            fontSizeString = fontSizeString.Replace('.', ',');

            if (fontSizeString.EndsWith("pt"))
            {
                fontUnit = GraphicsUnit.Point;
                int i = fontSizeString.IndexOf("pt");
                fontSizeString = fontSizeString.Substring(0, i);
            }
            else if (fontSizeString.EndsWith("px"))
            {
                fontUnit = GraphicsUnit.Pixel;
                int i = fontSizeString.IndexOf("px");
                fontSizeString = fontSizeString.Substring(0, i);
            }
            else
            {
                fontUnit = GraphicsUnit.Point;
            }

            // On a parse failure only the size falls back, and the unit chosen from the suffix
            // stays.
            bool success = float.TryParse(fontSizeString, NumberStyles.Float, cultureInfo, out fontSize);
            if (!success)
            {
                fontSize = defaultFontSize;
            }
        }

        /// <summary>
        /// Copies only strings that are null or empty, so values set in the XML always win. Parsed
        /// fields are not touched, so CalculateColors must run afterwards.
        /// </summary>
        static void UpdateFormatFromDefault(UccSkinFormat format, UccSkinFormat defaultFormat)
        {
            if (string.IsNullOrEmpty(format.BackColorString))
            {
                format.BackColorString = defaultFormat.BackColorString;
            }
            if (string.IsNullOrEmpty(format.ForeColorString))
            {
                format.ForeColorString = defaultFormat.ForeColorString;
            }
            if (string.IsNullOrEmpty(format.DisabledColorString))
            {
                format.DisabledColorString = defaultFormat.DisabledColorString;
            }
            if (string.IsNullOrEmpty(format.HighlightColorString))
            {
                format.HighlightColorString = defaultFormat.HighlightColorString;
            }
            if (string.IsNullOrEmpty(format.BorderColorString))
            {
                format.BorderColorString = defaultFormat.BorderColorString;
            }
            
            if (string.IsNullOrEmpty(format.Font))
            {
                format.Font = defaultFormat.Font;
            }
            if (string.IsNullOrEmpty(format.FontSizeString))
            {
                format.FontSizeString = defaultFormat.FontSizeString;
            }
            if (string.IsNullOrEmpty(format.BoldString))
            {
                format.BoldString = defaultFormat.BoldString;
            }
            if (string.IsNullOrEmpty(format.ItalicString))
            {
                format.ItalicString = defaultFormat.ItalicString;
            }
            
            if (string.IsNullOrEmpty(format.HotSpotXString))
            {
                format.HotSpotXString = defaultFormat.HotSpotXString;
            }

            if (string.IsNullOrEmpty(format.HotSpotYString))
            {
                format.HotSpotYString = defaultFormat.HotSpotYString;
            }
        }

        /// <summary>
        /// Turns every string of the format into its parsed field; run it after
        /// UpdateFormatFromDefault so inherited strings are included.
        /// </summary>
        static void CalculateColors(UccSkinFormat format)
        {
            // calculate colors
            CalculateColor(format.BackColorString, ref format.BackColor, defaultBackColor);
            CalculateColor(format.ForeColorString, ref format.ForeColor, defaultForeColor);
            CalculateColor(format.HighlightColorString, ref format.HighLightColor, defaultForeColor);
            CalculateColor(format.DisabledColorString, ref format.DisabledColor, defaultForeColor);
            CalculateColor(format.BorderColorString, ref format.BorderColor, defaultBorderColor);

            // calculate font
            CalculateFontSize(format.FontSizeString, ref format.FontSize, ref format.FontUnit);

            // Exact, case-sensitive match: only "true" turns the flag on.
            format.Bold = format.BoldString == "true";
            format.Italic = format.ItalicString == "true";

            // Style is rebuilt from Regular each time, so a flag turned off here does not survive
            // from an earlier calculation.
            format.Style = FontStyle.Regular;
            if (format.Bold)
            {
                format.Style = format.Style | FontStyle.Bold;
            }
            if (format.Italic)
            {
                format.Style = format.Style | FontStyle.Italic;
            }

            // A null, empty or non-numeric hot spot string fails to parse and gives 0.
            if (!int.TryParse(format.HotSpotXString, out format.HotSpotX))
            {
                format.HotSpotX = defaultHotSpotX;
            }
            if (!int.TryParse(format.HotSpotYString, out format.HotSpotY))
            {
                format.HotSpotY = defaultHotSpotY;
            }
        }


        /// <summary>
        /// Sets only the parsed fields and leaves the strings null; UccSkinManager uses this for
        /// the format it returns when the skin has none.
        /// </summary>
        internal static void SetCodedDefaults(UccSkinFormat format)
        {
            format.BackColor = defaultBackColor;
            format.ForeColor = defaultForeColor;
            format.BorderColor = defaultBorderColor;
            format.DisabledColor = defaultForeColor;
            format.HighLightColor = defaultForeColor;
            format.Font = defaultFont;
            format.FontSize = defaultFontSize;
            format.FontUnit = defaultGraphicsUnit;
            format.Bold = false;
            format.Italic = false;
            format.Style = FontStyle.Regular;
            format.HotSpotX = defaultHotSpotX;
            format.HotSpotY = defaultHotSpotY;
        }
    }
}
