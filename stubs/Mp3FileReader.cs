// Stand-in for NAudio's Mp3FileReader, compiled in only off Windows: NAudio's own decodes through
// Windows' ACM codec (Msacm32.dll), which is missing there. This one hands the decoding to the managed NLayer decoder.
using System.IO;
using NLayer;

namespace NAudio.Wave
{
    public class Mp3FileReader : WaveStream
    {
        private readonly MpegFile mpegFile;

        public Mp3FileReader(Stream inputStream)
        {
            // A copy of its own: a speaker reads the sound on its own thread while the next reader is made from the same stream.
            var copy = new MemoryStream();
            inputStream.CopyTo(copy);
            copy.Position = 0;
            mpegFile = new MpegFile(copy);
            // Samples come out as 32-bit float, where NAudio's Mp3FileReader gives 16-bit PCM.
            WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(mpegFile.SampleRate, mpegFile.Channels);
        }

        public override WaveFormat WaveFormat { get; }

        public override long Length
        {
            get { return mpegFile.Length; }
        }

        public override long Position
        {
            get { return mpegFile.Position; }
            set { mpegFile.Position = value; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return mpegFile.ReadSamples(buffer, offset, count);
        }
    }
}
