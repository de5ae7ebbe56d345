using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NLog;

namespace UccAPI
{
    /// <summary>
    /// Turns numbers between the forms the client meets: what a user typed or copied, what the
    /// PBX reports as caller id (with the public access prefix for an outside line), canonical
    /// "+CC (AC) NUMBER" and a plain normalized "+CCACNUMBER" for comparisons. Internal numbers
    /// (not longer than InternalNumberLength, or inside an internal number range) and service
    /// numbers are kept as they are.
    /// </summary>
    public class UccPhoneNumberConverter
    {
        private readonly Logger m_logger;
        private readonly List<Tuple<string, long, long>> m_internalNumberRanges = new List<Tuple<string, long, long>>();
        private HashSet<string> m_serviceNumbers = new HashSet<string>();
        private string m_languageCode;
        private string m_countryCode;

        public UccPhoneNumberConverter(string publicAccessPrefix, string areaCode, string languageCode, int internalNumberLength,
            bool isHeadlessClient, string loggerName)
        {
            m_logger = isHeadlessClient && !string.IsNullOrEmpty(loggerName) ? LogManager.GetLogger(loggerName) : LogManager.GetCurrentClassLogger();
            CountryInfos = new List<UccCountryInfo>
            {
                new UccCountryInfo("49", "00", "0", "CountryGermany", "DE", new HashSet<string> { "110", "112", "115", "116116", "116117" }),
                new UccCountryInfo("43", "00", "0", "CountryAustria", "AT", new HashSet<string> { "112", "122", "133", "144" }),
                new UccCountryInfo("41", "00", "0", "CountrySwitzerland", "CH", new HashSet<string> { "112", "117", "118", "144" }),
                new UccCountryInfo("31", "00", "0", "CountryNetherlands", "NL", new HashSet<string> { "112" }),
                new UccCountryInfo("32", "00", "0", "CountryBelgium", "BE", new HashSet<string> { "100", "101", "112" }),
                new UccCountryInfo("33", "00", "", "CountryFrance", "FR", new HashSet<string> { "15", "17", "18", "112" }),
                new UccCountryInfo("39", "00", "", "CountryItaly", "IT", new HashSet<string> { "112", "113", "115", "118" }),
                new UccCountryInfo("34", "00", "", "CountrySpain", "ES", new HashSet<string> { "112" }),
                new UccCountryInfo("44", "00", "0", "CountryUnitedKingdom", "GB", new HashSet<string> { "112", "999" }),
                new UccCountryInfo("1", "011", "1", "CountryUnitedStates", "US", new HashSet<string> { "911" })
            };
            PublicAccessPrefix = publicAccessPrefix;
            AreaCode = areaCode;
            LanguageCode = languageCode;
            InternalNumberLength = internalNumberLength;
        }

        public List<UccCountryInfo> CountryInfos { get; }

        /// <summary>Digit(s) the PBX needs before an outside number, e.g. "0"; may be empty.</summary>
        public string PublicAccessPrefix { get; set; }

        /// <summary>Own area code without the long distance prefix, e.g. "721".</summary>
        public string AreaCode { get; set; }

        public int InternalNumberLength { get; set; }

        /// <summary>Own country as two letter code, e.g. "DE"; sets CountryCode too.</summary>
        public string LanguageCode
        {
            get { return m_languageCode; }
            set
            {
                m_languageCode = value ?? string.Empty;
                var info = CountryInfos.FirstOrDefault(c => string.Equals(c.LanguageCode, m_languageCode, StringComparison.OrdinalIgnoreCase));
                if (info != null)
                {
                    m_countryCode = info.CountryCode;
                }
            }
        }

        /// <summary>Own country calling code without prefix, e.g. "49".</summary>
        public string CountryCode
        {
            get { return m_countryCode ?? string.Empty; }
            set { m_countryCode = value ?? string.Empty; }
        }

        private UccCountryInfo OwnCountry
        {
            get { return CountryInfos.FirstOrDefault(c => c.CountryCode == CountryCode) ?? CountryInfos[0]; }
        }

        public void SetServiceNumbers(List<string> serviceNumbers)
        {
            m_serviceNumbers = new HashSet<string>((serviceNumbers ?? new List<string>()).Select(OnlyDialDigits).Where(n => n.Length != 0));
        }

        public void ClearInternalNumberRanges()
        {
            lock (m_internalNumberRanges)
            {
                m_internalNumberRanges.Clear();
            }
        }

        /// <summary>
        /// Numbers from prefix+startRange to prefix+endRange count as internal. Federation ranges
        /// (numbers of a linked PBX) are internal too.
        /// </summary>
        public void AddInternalNumberRange(string prefix, string startRange, string endRange, bool isFederation)
        {
            long start;
            long end;
            if (!long.TryParse(OnlyDialDigits(startRange), out start) || !long.TryParse(OnlyDialDigits(endRange), out end))
            {
                m_logger.Warn("Ignore internal number range {0} {1}-{2}", prefix, startRange, endRange);
                return;
            }

            lock (m_internalNumberRanges)
            {
                m_internalNumberRanges.Add(Tuple.Create(OnlyDialDigits(prefix), Math.Min(start, end), Math.Max(start, end)));
            }
        }

        public bool IsInternalNumber(string number)
        {
            var digits = OnlyDialDigits(number);
            if (digits.Length == 0 || digits.StartsWith("+"))
            {
                return false;
            }

            lock (m_internalNumberRanges)
            {
                foreach (var range in m_internalNumberRanges)
                {
                    long value;
                    if (digits.StartsWith(range.Item1) && long.TryParse(digits.Substring(range.Item1.Length), out value)
                        && value >= range.Item2 && value <= range.Item3)
                    {
                        return true;
                    }
                }
            }

            return InternalNumberLength > 0 && digits.Length <= InternalNumberLength;
        }

        /// <summary>
        /// Makes a number dialable on the PBX: strips everything but digits, '*', '#' and a
        /// leading '+', turns "+CC..." into the outside line form (public access prefix, then
        /// national or international prefix). Numbers the PBX reported and TAPI numbers already
        /// carry the prefix and are only cleaned.
        /// </summary>
        public string CleanAndFixDialstring(string phoneNumber, UccPhoneNumberSource phoneNumberSource)
        {
            var number = OnlyDialDigits(StripUriScheme(phoneNumber));
            if (number.Length == 0 || IsInternalNumber(number) || m_serviceNumbers.Contains(number) || OwnCountry.EmergencyNumbers.Contains(number))
            {
                return number;
            }

            var own = OwnCountry;
            if (number.StartsWith("+"))
            {
                number = number.Substring(1);
                if (number.StartsWith(own.CountryCode))
                {
                    return (PublicAccessPrefix ?? string.Empty) + own.LongDistanceCallPrefix + number.Substring(own.CountryCode.Length);
                }
                return (PublicAccessPrefix ?? string.Empty) + own.InternationalCallPrefix + number;
            }

            if (phoneNumberSource == UccPhoneNumberSource.IsUciCallerId || phoneNumberSource == UccPhoneNumberSource.IsFromTapi)
            {
                return number;
            }

            if (!string.IsNullOrEmpty(PublicAccessPrefix) && !number.StartsWith(PublicAccessPrefix))
            {
                return PublicAccessPrefix + number;
            }

            return number;
        }

        /// <summary>
        /// The plain comparable form: "+CCACNUMBER" for outside numbers, the digits for internal
        /// and service numbers.
        /// </summary>
        public string NormalizeNumber(string phoneNumber, UccPhoneNumberSource phoneNumberSource)
        {
            string withoutPap;
            string national;
            string canonical;
            ConvertPhoneNumber(phoneNumber, phoneNumberSource, out withoutPap, out national, out canonical);
            return canonical.Replace(" ", string.Empty).Replace("(", string.Empty).Replace(")", string.Empty);
        }

        /// <summary>
        /// Splits a number into: the number as dialed from outside the PBX (no public access
        /// prefix), the national form (own country code replaced by the long distance prefix) and
        /// the canonical form "+CC (AC) NUMBER". Internal numbers come back unchanged in all three.
        /// </summary>
        public void ConvertPhoneNumber(string phoneNumber, UccPhoneNumberSource phoneNumberSource,
            out string numberWithoutPublicAccessPrefix,
            out string numberWithoutOwnCountryCode,
            out string canonicalNumber)
        {
            var number = OnlyDialDigits(StripUriScheme(phoneNumber));
            numberWithoutPublicAccessPrefix = number;
            numberWithoutOwnCountryCode = number;
            canonicalNumber = number;
            if (number.Length == 0 || number.Contains("*") || number.Contains("#") || m_serviceNumbers.Contains(number))
            {
                return;
            }

            var own = OwnCountry;
            string international;
            if (number.StartsWith("+"))
            {
                international = number.Substring(1);
            }
            else
            {
                bool fromPbx = phoneNumberSource == UccPhoneNumberSource.IsUciCallerId || phoneNumberSource == UccPhoneNumberSource.IsFromTapi;
                // Numbers from the PBX carry the prefix of the outside line; in other numbers
                // the same digits are taken for the prefix only when a national or international
                // prefix follows (with prefix "0", "0721..." is national, "00721..." is not).
                var rest = !string.IsNullOrEmpty(PublicAccessPrefix) && number.StartsWith(PublicAccessPrefix) && number.Length > InternalNumberLength
                    ? number.Substring(PublicAccessPrefix.Length)
                    : null;
                if (rest != null && (fromPbx
                    || (!string.IsNullOrEmpty(own.LongDistanceCallPrefix) && rest.StartsWith(own.LongDistanceCallPrefix))
                    || (!string.IsNullOrEmpty(own.InternationalCallPrefix) && rest.StartsWith(own.InternationalCallPrefix))))
                {
                    number = rest;
                }
                else if (fromPbx || IsInternalNumber(number))
                {
                    return;
                }

                numberWithoutPublicAccessPrefix = number;
                if (!string.IsNullOrEmpty(own.InternationalCallPrefix) && number.StartsWith(own.InternationalCallPrefix))
                {
                    international = number.Substring(own.InternationalCallPrefix.Length);
                }
                else if (!string.IsNullOrEmpty(own.LongDistanceCallPrefix) && number.StartsWith(own.LongDistanceCallPrefix))
                {
                    international = own.CountryCode + number.Substring(own.LongDistanceCallPrefix.Length);
                }
                else if (own.EmergencyNumbers.Contains(number))
                {
                    numberWithoutOwnCountryCode = number;
                    canonicalNumber = number;
                    return;
                }
                else
                {
                    international = own.CountryCode + (AreaCode ?? string.Empty) + number;
                }
            }

            if (international.StartsWith(own.CountryCode))
            {
                var national = international.Substring(own.CountryCode.Length);
                numberWithoutOwnCountryCode = own.LongDistanceCallPrefix + national;
                numberWithoutPublicAccessPrefix = numberWithoutOwnCountryCode;
                if (!string.IsNullOrEmpty(AreaCode) && national.StartsWith(AreaCode) && national.Length > AreaCode.Length)
                {
                    canonicalNumber = $"+{own.CountryCode} ({AreaCode}) {national.Substring(AreaCode.Length)}";
                }
                else
                {
                    canonicalNumber = $"+{own.CountryCode} {national}";
                }
                return;
            }

            numberWithoutPublicAccessPrefix = own.InternationalCallPrefix + international;
            numberWithoutOwnCountryCode = numberWithoutPublicAccessPrefix;
            var country = CountryInfos.FirstOrDefault(c => international.StartsWith(c.CountryCode));
            canonicalNumber = country != null
                ? $"+{country.CountryCode} {international.Substring(country.CountryCode.Length)}"
                : "+" + international;
        }

        private static string StripUriScheme(string phoneNumber)
        {
            if (string.IsNullOrEmpty(phoneNumber))
            {
                return string.Empty;
            }

            var number = phoneNumber.Trim();
            foreach (var scheme in new[] { "callto:", "tel:", "sip:", "dial:" })
            {
                if (number.StartsWith(scheme, StringComparison.OrdinalIgnoreCase))
                {
                    number = number.Substring(scheme.Length).TrimStart('/');
                    var at = number.IndexOf('@');
                    if (at >= 0)
                    {
                        number = number.Substring(0, at);
                    }
                    break;
                }
            }
            return number;
        }

        /// <summary>Digits, '*' and '#', and a '+' only in front.</summary>
        private static string OnlyDialDigits(string number)
        {
            if (string.IsNullOrEmpty(number))
            {
                return string.Empty;
            }

            var builder = new StringBuilder();
            foreach (var c in number.Trim())
            {
                if ((c >= '0' && c <= '9') || c == '*' || c == '#' || (c == '+' && builder.Length == 0))
                {
                    builder.Append(c);
                }
            }
            return builder.ToString();
        }
    }
}
