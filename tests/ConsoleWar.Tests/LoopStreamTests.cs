/*
 * Checks LoopStream against ShortSound's four bytes: with looping a read wraps back to the start,
 * without it a read stops at the end.
 */
using System.IO;
using NAudio.Utils;
using NAudio.Wave;
using Xunit;

public class LoopStreamTests
{
    // A WAV of 4 samples, 8-bit mono, holding 1, 2, 3, 4.
    private static WaveFileReader ShortSound()
    {
        var file = new MemoryStream();
        using (var writer = new WaveFileWriter(new IgnoreDisposeStream(file), new WaveFormat(8000, 8, 1)))
        {
            writer.Write(new byte[] { 1, 2, 3, 4 }, 0, 4);
        }
        file.Position = 0;
        return new WaveFileReader(file);
    }

    [Fact]
    public void AReadLongerThanTheSoundStartsAgainFromTheBeginning()
    {
        var loop = new LoopStream(ShortSound());
        var buffer = new byte[10];

        // Ten bytes from a four-byte sound: 4, then 4 again, then 2, so the count is the full 10.
        Assert.Equal(10, loop.Read(buffer, 0, 10));
        Assert.Equal(new byte[] { 1, 2, 3, 4, 1, 2, 3, 4, 1, 2 }, buffer);
    }

    [Fact]
    public void WithoutLoopingOnlyWhatIsLeftIsRead()
    {
        var loop = new LoopStream(ShortSound()) { EnableLooping = false };
        loop.Position = 1;
        var buffer = new byte[10];

        // From position 1 only bytes 2, 3 and 4 remain, so 3 comes back instead of 10.
        Assert.Equal(3, loop.Read(buffer, 0, 10));
        Assert.Equal(new byte[] { 2, 3, 4 }, buffer[..3]);
    }
}
