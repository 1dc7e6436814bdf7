// Stand-in for NAudio's DirectSoundOut, compiled in only off Windows, where there is no dsound.dll and no sound card.
// Like a sound card it takes the samples from its provider in real time, a tenth of a second every tenth of a second,
// but writes them to a WAV file in the temp folder (one file per speaker) instead of playing them.
using System.IO;
using System.Threading;

namespace NAudio.Wave
{
    public class DirectSoundOut
    {
        private static int speakers;
        private readonly string path = Path.Combine(Path.GetTempPath(), $"ConsoleWar-speaker{Interlocked.Increment(ref speakers)}.wav");
        private readonly object gate = new object();
        private IWaveProvider? provider;
        private WaveFileWriter? writer;
        private Timer? timer;

        public void Init(IWaveProvider waveProvider)
        {
            lock (gate)
            {
                writer?.Dispose();
                provider = waveProvider;
                writer = new WaveFileWriter(path, waveProvider.WaveFormat);
            }
        }

        public void Play()
        {
            lock (gate)
            {
                timer ??= new Timer(_ => Take(), null, 0, 100);
            }
        }

        public void Stop()
        {
            lock (gate)
            {
                timer?.Dispose();
                timer = null;
                // Dropping the writer makes a later Play write nothing until Init again; NAudio's
                // DirectSoundOut plays again after Stop.
                writer?.Dispose();
                writer = null;
            }
        }

        private void Take()
        {
            lock (gate)
            {
                if (writer == null || provider == null) return;
                byte[] buffer = new byte[provider.WaveFormat.AverageBytesPerSecond / 10];
                writer.Write(buffer, 0, provider.Read(buffer, 0, buffer.Length));
                writer.Flush();
            }
        }
    }
}
