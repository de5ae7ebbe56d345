/*
 * Keeps a skin as an in-memory tree: a skin holds named categories, and each category holds image
 * elements and formats. Lookups lowercase the requested name and return null when nothing matches,
 * and adding a name already present is ignored. Elements load their image file on first request
 * and keep the bitmap for later calls. A PNG element can describe itself as a horizontal sprite
 * strip by reading the frame count and frame duration from the XMP metadata block inside the file;
 * that check runs once and its result is cached.
 */
#region using

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using NLog;

#endregion

namespace UccAPI
{
    #region Skin

    /// <summary>
    /// Root of the skin tree; categories are added once and looked up by name.
    /// </summary>
    internal class UccSkin
    {
        private string m_skinName;
        private Dictionary<string, UccSkinCategory> m_categories;

        internal UccSkin(string skinName)
        {
            m_skinName = skinName;
            m_categories = new Dictionary<string, UccSkinCategory>();
        }

        /// <summary>
        /// The first category added under a name is kept; a later one with the same name is
        /// ignored.
        /// </summary>
        internal void AddCategory(UccSkinCategory category)
        {
            if (m_categories.ContainsKey(category.Name))
            {
                //Should not happen
                return;
            }

            // Stored under the name exactly as given, while GetCategory lowercases the requested
            // name, so a lookup only matches categories whose names are already lowercase.
            m_categories.Add(category.Name, category);
        }

        internal string Name => m_skinName;

        /// <summary>
        /// Builds a new list on every access, in the dictionary's enumeration order.
        /// </summary>
        internal List<UccSkinCategory> Categories => m_categories.Values.ToList();

        /// <summary>
        /// The named colours of UccSkin.xml.
        /// </summary>
        internal List<XmlSkinColor> Colors { get; } = new List<XmlSkinColor>();

        /// <summary>
        /// Returns null when no category matches the lowercased name.
        /// </summary>
        internal UccSkinCategory GetCategory(string categoryName)
        {
            UccSkinCategory category = null;

            m_categories.TryGetValue(categoryName.ToLower(), out category);

            return category;
        }
    }

    #endregion 

    #region SkinCategory

    /// <summary>
    /// A named group of skin elements and formats, each kept in its own dictionary keyed by
    /// lowercased name.
    /// </summary>
    internal class UccSkinCategory
    {
       
        private string m_categoryName;
        private Dictionary<string, UccSkinElement> m_skinElements; //First hashtable index Name
        private Dictionary<string, UccSkinFormat> m_skinFormats; 

        internal UccSkinCategory(string categoryName)
        {
            m_categoryName = categoryName;
            m_skinElements = new Dictionary<string, UccSkinElement>();
            m_skinFormats = new Dictionary<string, UccSkinFormat>();
        }

        /// <summary>
        /// Keys are lowercased, so "Button" and "button" collide and the second one added is
        /// ignored.
        /// </summary>
        internal void AddElement(UccSkinElement element)
        {
            string name = element.Name.ToLower();
            if (m_skinElements.ContainsKey(name))
            {
                //Should not happen
                return;
            }

            m_skinElements.Add( name, element);
        }

        internal void AddFormat(UccSkinFormat format)
        {
            string name = format.Name.ToLower();
            if (m_skinFormats.ContainsKey(name))
            {
                //Should not happen
                return;
            }

            m_skinFormats.Add( name, format);

        }
 
        internal string Name => m_categoryName;

        /// <summary>
        /// A fresh list on every access; changing it does not change the category.
        /// </summary>
        internal List<UccSkinFormat> Formats => m_skinFormats.Values.ToList();

        /// <summary>
        /// Lowercases the requested name to match the keys from AddElement, and returns null when
        /// nothing matches.
        /// </summary>
        internal UccSkinElement GetElement(string elementName)
        {
            UccSkinElement element = null;
            
            m_skinElements.TryGetValue(elementName.ToLower(), out element);

            return element;
        }

        internal UccSkinFormat GetFormat(string formatName)
        {
            UccSkinFormat format = null;

            m_skinFormats.TryGetValue(formatName.ToLower(), out format);

            return format;
        }


    }

    #endregion 

    #region SkinElement

    /// <summary>
    /// One skin resource on disk. It loads the bitmap lazily and, for PNG files, works out sprite
    /// frame information.
    /// </summary>
    internal class UccSkinElement
    {
        private static Logger m_logger = LogManager.GetCurrentClassLogger();
        private string m_filePath;
        private string m_elementName;
        private UccSkinElementType m_elementType;

        //Cached vars
        private Bitmap m_bitmap;
        /// <summary>
        /// Set on the first GetSpriteInfo call, so the file is parsed for metadata at most once.
        /// </summary>
        private bool m_checkedForSprite;
        private bool m_isSprite;
        private int m_frameWidth;
        private int m_frameDuration;
        /// <summary>
        /// Starts at 1, so an element that is not a sprite reports a single frame; width and
        /// duration stay 0 until metadata is found.
        /// </summary>
        private int m_frameCount=1;

        internal UccSkinElement(UccSkinElementType elementType, string elementName, string filePath)
        {
            m_elementName = elementName;
            m_filePath = filePath;
            m_elementType = elementType;
            m_bitmap = null;
        }

        #region public readonly properties

        internal string Name => m_elementName;

        internal string FilePath => m_filePath;

        #endregion

        #region public functions

        /// <summary>
        /// Returns null unless the element is a PNG. The loaded bitmap is cached and returned on
        /// later calls. A failed load is logged and returns null, and the next call tries the file
        /// again because the cache is still empty.
        /// </summary>
        internal Bitmap GetPng()
        {
            if (m_elementType != UccSkinElementType.UccSkinElementPng)
            {
                return null;
            }

            if (m_bitmap != null)
            {
                return m_bitmap;
            }

            try
            {
                m_bitmap = (Bitmap)Image.FromFile(m_filePath);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("Could not load png from file", ex);
            }
            return m_bitmap; 
        }

        /// <summary>
        /// Same caching as GetPng, but only for JPG elements. The three typed getters share
        /// m_bitmap, and only the one matching the element type ever fills it.
        /// </summary>
        internal Bitmap GetJpg()
        {
            if (m_elementType != UccSkinElementType.UccSkinElementJpg)
            {
                return null;
            }

            if (m_bitmap != null)
            {
                return m_bitmap;
            }

            try
            {
                m_bitmap = (Bitmap)Image.FromFile(m_filePath);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("Could not load jpg from file", ex);
            }
            return m_bitmap;

        }

        /// <summary>
        /// Same caching as GetPng, but only for GIF elements.
        /// </summary>
        internal Bitmap GetGif()
        {
            if (m_elementType != UccSkinElementType.UcSkinElementGif)
            {
                return null;
            }

            if (m_bitmap != null)
            {
                return m_bitmap;
            }

            try
            {
                m_bitmap = (Bitmap)Image.FromFile(m_filePath);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("Could not load gif from file", ex);
            }
            return m_bitmap;
        }

        /// <summary>
        /// Loads a new bitmap from the file on every call. No reference is kept here, so each
        /// caller gets its own image object.
        /// </summary>
        internal Bitmap GetUncachedGif()
        {
            if (m_elementType != UccSkinElementType.UcSkinElementGif)
            {
                return null;
            }

            try
            {
                return (Bitmap)Image.FromFile(m_filePath);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("Could not load gif from file", ex);
            }
            return null;
        }




        #endregion

        #region sprites

        /// <summary>
        /// The outputs are first filled from the cache (1, 0, 0 before detection), so a non-sprite
        /// or failed parse leaves the caller with those values. Only the first call parses the
        /// file; later calls return the cached flag.
        /// </summary>
        internal bool GetSpriteInfo(ref int frameCount, ref int frameWidth, ref int frameDuration)
        {
            frameCount = m_frameCount;
            frameWidth = m_frameWidth;
            frameDuration = m_frameDuration;
            

            if (m_checkedForSprite)
            {
                return m_isSprite;
            }


            //First time want frame count
            //Gather information from PNG file
            m_checkedForSprite = true;
            m_isSprite = false;

            //The bitmap does not save the metadata, so we have to read the raw bytes
            //First lets load the image
            if (m_elementType == UccSkinElementType.UccSkinElementPng)
            {
                // The bitmap is loaded to get its pixel width, which is divided by the frame count
                // below.
                Bitmap png = GetPng();
                if (png != null)
                {
                    try
                    {
                        
                        byte[] rawData = System.IO.File.ReadAllBytes(m_filePath);
                        if (rawData != null)
                        {
                            //In the raw data find this xml (some parts may be missing)

                            //           <x:xmpmeta xmlns:x="adobe:ns:meta/">
                            //             <rdf:RDF xmlns:rdf="http://www.w3.org/1999/02/22-rdf-syntax-ns#">
                            //              <rdf:Description rdf:about=""
                            //In loop
                            //        <dc:subject>
                            //         <rdf:Bag>
                            //          <rdf:li>16</rdf:li>
                            //         <rdf:li>70</rdf:li>
                            //         </rdf:Bag>
                            //        </dc:subject>
                            // End loop

                            //              </rdf:Description>
                            //             </rdf:RDF>
                            //           </x:xmpmeta>

                            string xmlStart = "<x:xmpmeta";
                            string xmlEnd = "</x:xmpmeta>";
                            int posStart = 0, posEnd = 0;

                            // Byte-level search for the first occurrence of each tag in the raw
                            // file.
                            if (!Search(rawData, Encoding.UTF8.GetBytes(xmlStart), ref posStart))
                            {
                                goto ExitPoint;
                            }

                            if (!Search(rawData, Encoding.UTF8.GetBytes(xmlEnd), ref posEnd))
                            {
                                goto ExitPoint;
                            }
                            // Moves posEnd past the closing tag, which is 12 bytes long. Example:
                            // the start tag at 100 and the end tag at 400 give posEnd 412 and an
                            // XML length of 312.
                            posEnd += xmlEnd.Length;
                            if (posEnd <= posStart)
                            {
                                goto ExitPoint;
                            }

                            int xmlLength = posEnd - posStart;
                            // The buffer is two bytes longer than the XML, and those two trailing
                            // bytes hold zero.
                            byte[] xmlPart = new byte[xmlLength+2];

                            Buffer.SetByte(xmlPart, xmlLength, 0);
                            Buffer.SetByte(xmlPart, xmlLength+1, 0);
                            System.Buffer.BlockCopy(rawData, posStart, xmlPart, 0, xmlLength);

                            string xmlStr = Encoding.UTF8.GetString(xmlPart);

                            XmlDocument xml = new XmlDocument();
                            // With no resolver, parsing the embedded XML does not fetch external
                            // resources.
                            xml.XmlResolver = null;
                            xml.LoadXml(xmlStr);

                            // Collects the rdf:li children of the first child of every dc:subject,
                            // in document order, into one list.
                            XmlNodeList subjectList = xml.GetElementsByTagName("dc:subject");
                            if (subjectList == null)
                            {
                                goto ExitPoint;
                            }

                            List<string> liValues = new List<string>();

                            foreach (var item in subjectList)
                            {
                                XmlNode node = ((XmlNode) item).FirstChild;
                                if (node == null)
                                {
                                    continue;
                                }
                                foreach (XmlNode bagNode in node.ChildNodes)
                                {
                                    if (bagNode.Name != "rdf:li")
                                    {
                                        continue;
                                    }
                                    string liValue = bagNode.InnerText;
                                    liValues.Add(liValue);
                                }
                            }

                            // At least two values are needed, because the first is read as the
                            // frame count and the second as the duration.
                            if (liValues.Count < 2)
                            {
                                goto ExitPoint;
                            }

                            //First value should be frame count
                            if (!Int32.TryParse(liValues[0], out m_frameCount))
                            {
                                goto ExitPoint;
                            }

                            //Second value should be frame duration in miliseconds
                            if (!Int32.TryParse(liValues[1], out m_frameDuration))
                            {
                                goto ExitPoint;
                            }

                            // Prevents a division by zero when computing the frame width.
                            if (m_frameCount == 0)
                            {
                                goto ExitPoint;
                            }

                            // Example: a 1120-pixel-wide image with 16 frames gives 70-pixel
                            // frames. A width of 1130 also gives 70 but leaves a remainder of 10,
                            // which is only logged; the image still counts as a sprite.
                            m_frameWidth = png.Width/m_frameCount;
                            if ((png.Width%m_frameCount) != 0)
                            {
                                m_logger.Warn(
                                    "Sprite width is not correct. File: {0}, frame count: {1}, frame width: {2}, frame duration: {3}, image width: {4}",
                                    m_filePath, m_frameCount, m_frameWidth, m_frameDuration, png.Width);
                            }

                            // On success the outputs are overwritten with the parsed values,
                            // replacing the defaults assigned at the top.
                            m_isSprite = true;
                            frameCount = m_frameCount;
                            frameWidth = m_frameWidth;
                            frameDuration = m_frameDuration; 
                        }
                    }
                    catch (Exception ex)
                    {
                        m_logger.ErrorException("GetSpriteInfo", ex);
                    }
                }
            }

        // Every failed step jumps here with m_isSprite still false. m_checkedForSprite is already
        // true, so later calls do not try again.
        ExitPoint:
            return m_isSprite;

        }

        /// <summary>
        /// Linear scan that returns the first index where candidate matches. pos is -1 when there
        /// is no match or when either input is null or empty.
        /// </summary>
        private bool Search(byte[] self, byte[] candidate, ref int pos)
        {
            pos = -1;
            if (IsEmptyLocate(self, candidate))
                return false;
            
            for (var i = 0; i < self.Length; i++)
            {
                if (IsMatch(self, i, candidate))
                {
                    pos = i;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false when the candidate would run past the end of the array, so the loop below
        /// never reads out of bounds.
        /// </summary>
        private bool IsMatch(byte[] array, int position, byte[] candidate)
        {
            if (candidate.Length > array.Length - position)
                return false;
            for (var i = 0; i < candidate.Length; i++)
                if (array[position + i] != candidate[i])
                    return false;
            return true;
        }

        /// <summary>
        /// True when a search cannot succeed: a null or empty input, or a candidate longer than the
        /// array.
        /// </summary>
        private bool IsEmptyLocate(byte[] array, byte[] candidate)
        {
            return array == null
                   || candidate == null
                   || array.Length == 0
                   || candidate.Length == 0
                   || candidate.Length > array.Length;
        }
        
        /// <summary>
        /// Copies the string's UTF-16 code units byte for byte, two bytes per char, without any
        /// encoding conversion.
        /// </summary>
        private byte[] GetBytes(string str)
        {
            byte[] bytes = new byte[str.Length * 2];
            System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }
        
        /// <summary>
        /// Reverses GetBytes by copying pairs of bytes back into chars.
        /// </summary>
        private string GetString(byte[] bytes)
        {
            char[] chars = new char[bytes.Length / 2];
            System.Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
            return new string(chars);
        }

        #endregion
    }

    #endregion 
}
