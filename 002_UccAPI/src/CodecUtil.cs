/*
 * Turns a comma or semicolon separated codec list into a verified, ordered set of known audio and
 * video codecs, and derives per-codec priorities for the media stack from that order. Every parse,
 * whether from a constructor or the CodecString setter, resets all state first. Unknown tokens are
 * dropped with a warning. A list that yields no known audio codec is replaced by the default list,
 * which always parses, so after any parse at least one audio codec is enabled.
 */
namespace UccAPI
{
    using System;
    using System.Collections.Generic;

    using NLog;

    /// <summary>
    ///     Class CodecUtil.
    /// </summary>
    internal class CodecUtil
    {
        /// <summary>
        ///     The default codec string
        /// </summary>
        internal static readonly string DefaultCodecString = $"{G722},{H264}";

        private const string G722 = "g722";

        private const string ALaw = "alaw";

        private const string ULaw = "ulaw";

        private const string Opus = "opus";

        private const string H264 = "h264";

        /// <summary>
        /// Every token the parser accepts; the audio and video sets below are disjoint subsets of
        /// it and decide which counter a kept token increments.
        /// </summary>
        private static HashSet<string> m_knownTokenSet = new HashSet<string>
                                                         {
                                                             G722,
                                                             ALaw,
                                                             ULaw,
                                                             Opus,
                                                             H264
                                                         };

        private static HashSet<string> m_knownTokenSetAudio = new HashSet<string>
                                                              {
                                                                  G722,
                                                                  ALaw,
                                                                  ULaw,
                                                                  Opus
                                                              };

        private static HashSet<string> m_knownTokenSetVideo = new HashSet<string>
                                                              {
                                                                  H264
                                                              };

        /// <summary>
        /// GetPjSipCodecPrio returns 0, this disabled value, for a codec that is not in the
        /// verified list.
        /// </summary>
        internal const int PjmediaCodecPrioDisabled = 0;

        /// <summary>
        /// Highest priority handed out: the first verified codec gets 128 and each later position
        /// gets one less.
        /// </summary>
        internal const int PjmediaCodecPrioNormal = 128;

        /// <summary>
        ///     The logger
        /// </summary>
        private static Logger m_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        ///     The count audio codecs
        /// </summary>
        private int m_countAudioCodecs;

        /// <summary>
        ///     The count video codecs
        /// </summary>
        private int m_countVideoCodecs;

        /// <summary>
        ///     The verified codec string
        /// </summary>
        private string m_verifiedCodecString = String.Empty;

        /// <summary>
        ///     The verified codecs list
        /// </summary>
        private List<string> m_verifiedCodecsList = new List<string>();

        /// <summary>
        ///     The verified codecs dictionary
        /// </summary>
        private Dictionary<string, int> m_verifiedCodecsDictionary = new Dictionary<string, int>();

        /// <summary>
        ///     Initializes a new instance of the <see cref="CodecUtil" /> class.
        /// </summary>
        internal CodecUtil()
        {
            this.ParseCodecString(DefaultCodecString);
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="CodecUtil" /> class.
        /// </summary>
        /// <param name="codecString">The codec string.</param>
        internal CodecUtil(string codecString)
        {
            this.ParseCodecString(codecString);
        }

        internal bool IsG722Enabled => this.IsCodecEnabled(G722);

        internal bool IsALawEnabled => this.IsCodecEnabled(ALaw);

        internal bool IsULawEnabled => this.IsCodecEnabled(ULaw);

        internal bool IsOpusEnabled => this.IsCodecEnabled(Opus);

        internal bool IsH264Enabled => this.IsCodecEnabled(H264);

        internal uint GetPjSipPrioG722 => this.GetPjSipCodecPrio(G722);

        internal uint GetPjSipPrioALaw => this.GetPjSipCodecPrio(ALaw);

        internal uint GetPjSipPrioULaw => this.GetPjSipCodecPrio(ULaw);

        internal uint GetPjSipPrioOpus => this.GetPjSipCodecPrio(Opus);

        internal uint GetPjSipPrioH264 => this.GetPjSipCodecPrio(H264);

        /// <summary>
        /// Video is enabled only when h264 survived parsing; audio is enabled after any completed
        /// parse because of the fallback rule.
        /// </summary>
        internal bool IsVideoEnabled => this.m_countVideoCodecs > 0;

        internal bool IsAudioEnabled => m_countAudioCodecs > 0;

        /// <summary>
        /// The getter returns the normalized list, for example "opus,g722" for the input " OPUS ;
        /// G722 ", not the string that was set.
        /// </summary>
        internal string CodecString
        {
            get { return this.m_verifiedCodecString; }
            set { this.ParseCodecString(value); }
        }

        /// <summary>
        /// Maps list position to priority as 128 minus the index; for "g722,opus,h264" that gives
        /// g722 128, opus 127 and h264 126, and any codec not listed gets 0.
        /// </summary>
        internal uint GetPjSipCodecPrio(string codec)
        {
            int index;
            if (!this.m_verifiedCodecsDictionary.TryGetValue(codec, out index))
            {
                return 0;
            }

            return (uint)(CodecUtil.PjmediaCodecPrioNormal - index);
        }

        internal bool IsCodecEnabled(string codec)
        {
            return this.m_verifiedCodecsDictionary.ContainsKey(codec);
        }

        /// <summary>
        /// Lowercases the input, treats ';' like ',', trims each token and keeps only known ones,
        /// numbering kept tokens from 0 in input order. Example: "Opus; foo, H264" keeps opus at 0
        /// and h264 at 1, with a warning about foo. A repeated token is added to the list and
        /// string twice, while the dictionary keeps its later index.
        /// </summary>
        private void ParseCodecString(string codecString)
        {
            m_logger.Trace(string.Format("Parse: {0}", codecString));
            this.Reset();

            if (!string.IsNullOrEmpty(codecString))
            {
                var codecTokens = codecString.ToLower().Replace(';', ',').Split(',');
                if (codecTokens.Length > 0)
                {
                    var index = 0;
                    foreach (var codecToken in codecTokens)
                    {
                        var token = codecToken.Trim();

                        if (!CodecUtil.m_knownTokenSet.Contains(token))
                        {
                            m_logger.Warn($"Unsupported codec token {token}");
                            continue;
                        }

                        this.m_verifiedCodecsList.Add(token);
                        this.m_verifiedCodecsDictionary[token] = index++;

                        // Count audio token
                        if (CodecUtil.m_knownTokenSetAudio.Contains(token))
                        {
                            this.m_countAudioCodecs++;
                        }

                        // Count video token
                        if (CodecUtil.m_knownTokenSetVideo.Contains(token))
                        {
                            this.m_countVideoCodecs++;
                        }
                    }

                    // The verified string is built only when at least one audio codec survived; a
                    // video-only list such as "h264" falls through to the fallback below and
                    // leaves CodecString as the default.
                    if (index != 0 && this.m_countAudioCodecs != 0)
                    {
                        foreach (var codec in this.m_verifiedCodecsList)
                        {
                            if (!string.IsNullOrEmpty(this.m_verifiedCodecString))
                            {
                                this.m_verifiedCodecString += ",";
                            }

                            this.m_verifiedCodecString += codec;
                        }

                        // Done
                        return;
                    }
                }
            }

            // Try fallback
            if (codecString == DefaultCodecString)
            {
                // Comparing against the default ends the recursion: if the default list itself
                // produced nothing, the state stays reset and empty instead of parsing again.
                m_logger.Fatal(string.Format("Could not parse default codec string {0}", codecString));
                return;
            }

            // Null or empty input also reaches this point and is replaced by the default list.
            m_logger.Warn(string.Format("Could not parse codec string: {0}, fallback to default: {1}",
                                        codecString,
                                        CodecUtil.DefaultCodecString));
            this.ParseCodecString(DefaultCodecString);
        }

        /// <summary>
        /// Clearing all five pieces of state before each parse keeps a new codec string from
        /// merging with the previous one.
        /// </summary>
        private void Reset()
        {
            this.m_verifiedCodecString = String.Empty;
            this.m_verifiedCodecsList.Clear();
            this.m_verifiedCodecsDictionary.Clear();
            this.m_countAudioCodecs = 0;
            this.m_countVideoCodecs = 0;
        }
    }
}
