/*
 * Start splits the file once into a header and its samples, and Play builds a fresh wave from a
 * sample offset each time playback begins, so resuming means playing the rest of the file from the
 * kept position. The position is a stopwatch running since the last Play, added to the offset that
 * Play began at. For non-looping playback, a one-shot timer set to the remaining length marks the
 * end. One lock guards all state, because the timer calls back on a thread-pool thread.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace UccAPI
{
    /// <summary>
    /// Plays one wave file at a time (ringing, notifications, voicemail recordings) with pause,
    /// resume and the play position, on a device of the SIP client's device lists (0: the
    /// default one) through the SIP engine's wave player; Start throws for a file that is no wave
    /// or a device that cannot play. PlaybackStopped is raised only when a file ends by itself,
    /// not on Stop.
    /// </summary>
    public class UccSoundPlayer
    {
        private readonly object m_lock = new object();
        private readonly UccSipClient m_sipClient;
        /// <summary>
        /// This is the end timer of the current Play. OnPlaybackEnded compares against it, so a
        /// callback from a timer that has since been replaced or disposed does nothing.
        /// </summary>
        private Timer m_endTimer;
        private byte[] m_waveHeader;
        private byte[] m_waveData;
        private int m_bytesPerSecond;
        private int m_blockAlign;
        private TimeSpan m_totalTime;
        private TimeSpan m_startOffset;
        private readonly Stopwatch m_playTime = new Stopwatch();
        private bool m_loop;
        private UccWavePlaybackState m_state = UccWavePlaybackState.PlaybackStopped;
        private int m_deviceId;

        public event EventHandler PlaybackStopped;

        public UccSoundPlayer(UccSipClient sipClient)
        {
            m_sipClient = sipClient;
        }

        public void Start(string waveFile, int deviceId, bool loop)
        {
            lock (m_lock)
            {
                // Dropping the previous end timer first means the earlier file can no longer raise
                // PlaybackStopped.
                StopPlayer();
                // If reading or playing throws, the player stays stopped, because Play sets
                // Playing only after PlayWave has returned.
                m_state = UccWavePlaybackState.PlaybackStopped;
                m_deviceId = deviceId;
                m_loop = loop;
                ReadWaveFile(waveFile);
                Play(TimeSpan.Zero);
            }
        }

        public void Stop()
        {
            lock (m_lock)
            {
                StopPlayer();
                m_state = UccWavePlaybackState.PlaybackStopped;
            }
        }

        public void Pause()
        {
            lock (m_lock)
            {
                if (m_state != UccWavePlaybackState.Playing)
                {
                    return;
                }
                // This is read before StopPlayer halts the stopwatch that GetCurrentTime relies
                // on. With looping, the wrapped position is kept.
                var position = GetCurrentTime();
                StopPlayer();
                m_startOffset = position;
                m_state = UccWavePlaybackState.Paused;
            }
        }

        public void Resume()
        {
            lock (m_lock)
            {
                if (m_state == UccWavePlaybackState.Paused)
                {
                    Play(m_startOffset);
                }
            }
        }

        public bool IsPlaying()
        {
            return GetState() == UccWavePlaybackState.Playing;
        }

        public bool IsPaused()
        {
            return GetState() == UccWavePlaybackState.Paused;
        }

        public UccWavePlaybackState GetState()
        {
            lock (m_lock)
            {
                return m_state;
            }
        }

        public TimeSpan GetTotalTime()
        {
            lock (m_lock)
            {
                return m_totalTime;
            }
        }

        public TimeSpan GetCurrentTime()
        {
            lock (m_lock)
            {
                if (m_state != UccWavePlaybackState.Playing)
                {
                    return m_state == UccWavePlaybackState.Paused ? m_startOffset : TimeSpan.Zero;
                }
                var position = m_startOffset + m_playTime.Elapsed;
                // Looping wraps the position: total 10 s, offset 4 s and 8 s elapsed give 2 s.
                // Without looping, the same numbers clamp to 10 s. The zero check avoids a modulo
                // by zero.
                if (m_loop && m_totalTime > TimeSpan.Zero)
                {
                    return TimeSpan.FromTicks(position.Ticks % m_totalTime.Ticks);
                }
                return position < m_totalTime ? position : m_totalTime;
            }
        }

        /// <summary>Splits a RIFF wave file into the header up to the data chunk and the samples.</summary>
        private void ReadWaveFile(string waveFile)
        {
            var bytes = File.ReadAllBytes(waveFile);
            m_waveHeader = null;
            m_waveData = null;
            m_bytesPerSecond = 0;
            m_blockAlign = 1;
            // This skips the 12-byte RIFF header. Each chunk after it is a 4-byte id followed by a
            // 4-byte size.
            int position = 12;
            while (bytes.Length >= 12 && position + 8 <= bytes.Length)
            {
                var chunkId = System.Text.Encoding.ASCII.GetString(bytes, position, 4);
                var chunkSize = BitConverter.ToInt32(bytes, position + 4);
                // In the fmt chunk, the byte rate sits 16 bytes and the block alignment 20 bytes
                // from the chunk id. An alignment below 1 is raised to 1 so that offsets can be
                // divided by it.
                if (chunkId == "fmt " && position + 22 <= bytes.Length)
                {
                    m_bytesPerSecond = BitConverter.ToInt32(bytes, position + 16);
                    m_blockAlign = Math.Max(1, (int)BitConverter.ToInt16(bytes, position + 20));
                }
                else if (chunkId == "data")
                {
                    // A data chunk claiming more bytes than the file holds is cut to what is
                    // there. The loop stops at data, so a fmt chunk placed after it is never read
                    // and the file is rejected.
                    var length = Math.Max(0, Math.Min(chunkSize, bytes.Length - position - 8));
                    m_waveHeader = new byte[position + 8];
                    Array.Copy(bytes, m_waveHeader, position + 8);
                    m_waveData = new byte[length];
                    Array.Copy(bytes, position + 8, m_waveData, 0, length);
                    break;
                }
                // Chunks are padded to an even length: a 17-byte chunk moves the position by 8 +
                // 17 + 1 = 26.
                position += 8 + chunkSize + (chunkSize & 1);
            }

            if (m_waveHeader == null || m_bytesPerSecond <= 0)
            {
                throw new InvalidDataException($"{waveFile} is not a wave file");
            }
            // For example, 88200 sample bytes at 44100 bytes per second give 2 seconds.
            m_totalTime = TimeSpan.FromSeconds((double)m_waveData.Length / m_bytesPerSecond);
        }

        /// <summary>Plays the samples from the given position on, in a wave built in memory.</summary>
        private void Play(TimeSpan from)
        {
            // The offset is rounded down to a whole block and never passes the end of the data.
            // For example, 1.5 s at 44100 bytes per second with 4-byte blocks gives 66150, rounded
            // down to 66148.
            var offset = (int)Math.Min(m_waveData.Length, (long)(from.TotalSeconds * m_bytesPerSecond) / m_blockAlign * m_blockAlign);
            var length = m_waveData.Length - offset;
            var stream = new MemoryStream(m_waveHeader.Length + length);
            stream.Write(m_waveHeader, 0, m_waveHeader.Length);
            stream.Write(m_waveData, offset, length);
            var wave = stream.ToArray();
            // This patches the RIFF size (the wave's length minus 8) and the data size, which is
            // the header's last 4 bytes, to match the shortened samples.
            Array.Copy(BitConverter.GetBytes(wave.Length - 8), 0, wave, 4, 4);
            Array.Copy(BitConverter.GetBytes(length), 0, wave, m_waveHeader.Length - 4, 4);

            m_sipClient.SipUserAgent.PlayWave(wave, m_deviceId);
            m_startOffset = from;
            m_state = UccWavePlaybackState.Playing;
            m_playTime.Restart();

            if (!m_loop)
            {
                Timer endTimer = null;
                // The timer is created stopped and armed only after both the variable and
                // m_endTimer hold it, so even a zero due time cannot call back with null. Looping
                // playback gets no timer and never raises PlaybackStopped.
                endTimer = new Timer(_ => OnPlaybackEnded(endTimer), null, Timeout.Infinite, Timeout.Infinite);
                m_endTimer = endTimer;
                endTimer.Change(m_totalTime - from, Timeout.InfiniteTimeSpan);
            }
        }

        private void OnPlaybackEnded(Timer endTimer)
        {
            lock (m_lock)
            {
                if (endTimer != m_endTimer || m_state != UccWavePlaybackState.Playing)
                {
                    return;
                }
                StopPlayer();
                m_state = UccWavePlaybackState.PlaybackStopped;
            }
            // The event is raised after the lock is released, so handlers do not run while holding
            // it.
            PlaybackStopped?.Invoke(this, EventArgs.Empty);
        }

        private void StopPlayer()
        {
            m_endTimer?.Dispose();
            m_endTimer = null;
            m_playTime.Stop();
        }
    }
}
