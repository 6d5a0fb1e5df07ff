// Stand-in for the Windows Phone platform: the bits of XNA the app uses (content files and a silent sound effect).
using System;
using System.IO;
using System.Text;

namespace Microsoft.Xna.Framework
{
    public static class TitleContainer
    {
        public static Stream OpenStream(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            return new FileStream(Path.Combine(AppContext.BaseDirectory, name), FileMode.Open, FileAccess.Read, FileShare.Read);
        }
    }

    public static class FrameworkDispatcher
    {
        /// <summary>
        /// Does nothing here; in XNA this call pumps the framework's pending audio work.
        /// </summary>
        public static void Update()
        {
        }
    }
}

namespace Microsoft.Xna.Framework.Audio
{
    public class SoundEffect : IDisposable
    {
        private readonly byte[] _data;

        private SoundEffect(byte[] data)
        {
            _data = data;
        }

        public static SoundEffect FromStream(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            byte[] bytes;
            using (MemoryStream buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                bytes = buffer.ToArray();
            }

            if (bytes.Length < 12 || ReadTag(bytes, 0) != "RIFF" || ReadTag(bytes, 8) != "WAVE")
            {
                throw new ArgumentException("The stream is not a RIFF/WAVE file.", "stream");
            }

            // Only the data chunk's bytes are kept and the fmt chunk is never read, so any sample
            // format passes, while XNA accepts only PCM wave data.
            int position = 12;
            while (position + 8 <= bytes.Length)
            {
                string chunkId = ReadTag(bytes, position);
                long chunkSize = BitConverter.ToUInt32(bytes, position + 4);
                long chunkStart = position + 8;
                if (chunkStart + chunkSize > bytes.Length)
                {
                    throw new ArgumentException("The WAVE file's \"" + chunkId + "\" chunk runs past its end.", "stream");
                }
                if (chunkId == "data")
                {
                    byte[] data = new byte[chunkSize];
                    Array.Copy(bytes, chunkStart, data, 0, chunkSize);
                    return new SoundEffect(data);
                }
                position = (int)(chunkStart + chunkSize + (chunkSize % 2));
            }

            throw new InvalidOperationException("The WAVE file has no \"data\" chunk.");
        }

        public SoundEffectInstance CreateInstance()
        {
            return new SoundEffectInstance();
        }

        public void Dispose()
        {
        }

        private static string ReadTag(byte[] bytes, int offset)
        {
            return Encoding.ASCII.GetString(bytes, offset, 4);
        }
    }

    public class SoundEffectInstance : IDisposable
    {
        private bool _disposed;

        internal SoundEffectInstance()
        {
        }

        public bool IsLooped { get; set; }

        /// <summary>
        /// Plays no sound; only the disposed check matches XNA.
        /// </summary>
        public void Play()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("SoundEffectInstance");
            }
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }
}
