/*
 * Holds one country's dialing data as an immutable data-contract object: country code, call
 * prefixes, names, language and emergency numbers, all exposed through read-only serializable
 * properties. The constructor derives two values itself: the prefix-plus-code string and a
 * localized name looked up from the country name. ToString returns the localized name, so any list
 * or control that shows these objects displays it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace UccAPI
{
    //----------------------------------------------------------------------------------------------------
    // country info

    [DataContract(Name = "UccCountryInfo")]
    public class UccCountryInfo
    {
        string m_countryCode;
        string m_internationalCallPrefix;
        string m_longDistanceCallPrefix;
        string m_countryCodeWithPrefix;
        string m_countryName;
        string m_countryNameLocalized;
        string m_languageCode;
        HashSet<string> m_emergencyNumbers;


        internal UccCountryInfo(string countryCode,
            string internationalCallPrefix, string longDistanceCallPrefix,
            string countryName, string languageCode,
            HashSet<string> emergenyNumbers)
        {
            m_countryCode = countryCode;
            m_internationalCallPrefix = internationalCallPrefix;
            m_longDistanceCallPrefix = longDistanceCallPrefix;
            // Plain string concatenation: an international prefix "00" and country code "49" give
            // "0049".
            m_countryCodeWithPrefix = internationalCallPrefix + countryCode;
            m_countryName = countryName;
            // The plain country name serves as the lookup key for the localized text.
            m_countryNameLocalized = UccUtils.GetString(countryName);
            m_languageCode = languageCode;
            // The set is stored by reference, so later changes by the caller show through
            // EmergencyNumbers.
            m_emergencyNumbers = emergenyNumbers;
        }

        [DataMember]
        public string CountryCode => m_countryCode;

        [DataMember]
        public string InternationalCallPrefix => m_internationalCallPrefix;

        [DataMember]
        public string LongDistanceCallPrefix => m_longDistanceCallPrefix;

        [DataMember]
        public string CountryCodeWithPrefix => m_countryCodeWithPrefix;

        [DataMember]
        public string CountryName => m_countryName;

        [DataMember]
        public string CountryNameLocalized => m_countryNameLocalized;

        [DataMember]
        public string LanguageCode => m_languageCode;

        [DataMember]
        public HashSet<string> EmergencyNumbers => m_emergencyNumbers;

        public override string ToString()
        {
            return CountryNameLocalized;
        }

    }
}
