/*
 * Describes the XML form of a skin's UccSkin.xml, plus a small holder for a key's caption,
 * function key id, colour and grid position. The root holds named colours and categories, and each
 * category holds formats. Each format keeps its attributes as raw strings exactly as read.
 * Alongside them are parallel XmlIgnore fields (colours, font size and unit, style, hot spot).
 * These fields stay at their type defaults until UccSkinXmlSettings parses the strings into them
 * after inheritance, or sets them directly with SetCodedDefaults.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;

namespace UccAPI
{
    [XmlRootAttribute(ElementName = "Skin")]
    public class XmlSkin
    {
        /// <summary>
        /// Repeated SkinCategory elements sit directly under Skin, with no wrapper element around
        /// the list.
        /// </summary>
        [XmlElement("SkinCategory")]
        public List<XmlSkinCategory> SkinCategories { get; set; }

        [XmlElement("SkinColor")]
        public List<XmlSkinColor> SkinColors { get; set; }
    }

    /// <summary>
    /// A named colour of the skin, e.g. &lt;SkinColor Name="White" Color="#FFFFFF"/&gt;. A colour
    /// that cannot be read is black.
    /// </summary>
    public class XmlSkinColor
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Color")]
        public string ColorString { get; set; }

        /// <summary>
        /// Not serialized; ColorString is parsed again on every read.
        /// </summary>
        [XmlIgnore]
        public Color Color
        {
            get
            {
                try
                {
                    return ColorTranslator.FromHtml(ColorString);
                }
                catch (Exception)
                {
                    return Color.Black;
                }
            }
        }
    }

    public class XmlSkinCategory
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }
        [XmlElement("SkinFormat")]
        public List<UccSkinFormat> SkinFormats { get; set; }
    }

    public class UccSkinFormat
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }


        [XmlAttribute("ForeColor")]
        public string ForeColorString { get; set; }
        /// <summary>
        /// Public fields, not properties, so UccSkinXmlSettings can pass them by ref when it fills
        /// them from the matching string.
        /// </summary>
        [XmlIgnore]
        public Color ForeColor;

        [XmlAttribute("HighlightColor")]
        public string HighlightColorString { get; set; }
        [XmlIgnore]
        public Color HighLightColor;

        [XmlAttribute("DisabledColor")]
        public string DisabledColorString { get; set; }
        [XmlIgnore]
        public Color DisabledColor;

        [XmlAttribute("BackColor")]
        public string BackColorString { get; set; }
        [XmlIgnore]
        public Color BackColor;

        [XmlAttribute("BorderColor")]
        public string BorderColorString { get; set; }
        [XmlIgnore]
        public Color BorderColor;

        [XmlAttribute("Font")]
        public string Font { get; set; }

        [XmlAttribute("FontSize")]
        public string FontSizeString { get; set; }
        /// <summary>
        /// FontSize and FontUnit are parsed together from FontSizeString, so "10.5pt" gives 10.5 in
        /// Point units and "12px" gives 12 in Pixel units. Style is then built from Bold and
        /// Italic.
        /// </summary>
        [XmlIgnore]
        public float FontSize;
        [XmlIgnore]
        public GraphicsUnit FontUnit;
        [XmlIgnore]
        public FontStyle Style;

        [XmlAttribute("Bold")]
        public string BoldString { get; set; }
        /// <summary>
        /// True only when BoldString is exactly "true"; "True" or "1" leaves it false.
        /// </summary>
        [XmlIgnore]
        public bool Bold;

        [XmlAttribute("Italic")]
        public string ItalicString { get; set; }
        [XmlIgnore]
        public bool Italic;

        [XmlAttribute("HotSpotX")]
        public string HotSpotXString { get; set; }
        [XmlAttribute("HotSpotY")]
        public string HotSpotYString { get; set; }
        /// <summary>
        /// Builds a new Point on each read from HotSpotX and HotSpotY, which are 0 unless parsed
        /// from their strings.
        /// </summary>
        [XmlIgnore]
        public Point HotSpot { get { return new Point(HotSpotX, HotSpotY); } }
        [XmlIgnore]
        public int HotSpotX;
        [XmlIgnore]
        public int HotSpotY;
    }


    /// <summary>
    /// Row and column are fixed at construction and read-only, while caption, function key id and
    /// colour can be set later.
    /// </summary>
    class UccKeyInfo
    {
        internal UccKeyInfo(int row, int column)
        {
            m_row = row;
            m_column = column;
        }

        internal string Caption { get; set; }
        internal string FunctionKeyId { get; set; }
        internal UccSnomD7Color Color { get; set; }

        int m_row;
        internal int Column { get { return m_column; } }
        int m_column;
        internal int Row { get { return m_row; } }
    }
}
