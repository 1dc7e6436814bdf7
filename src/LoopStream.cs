/*
 * Wraps another WaveStream so that reads carry on from its start whenever it runs out, giving
 * endless playback until EnableLooping is turned off. Format, length and position all pass
 * straight through to the wrapped stream, so Position wraps back to 0 on each loop.
 */
using NAudio.Wave;

public class LoopStream : WaveStream
{
    WaveStream sourceStream;

    public LoopStream(WaveStream sourceStream)
    {
        this.sourceStream = sourceStream;
        this.EnableLooping = true;
    }

    public bool EnableLooping { get; set; }

    public override WaveFormat WaveFormat
    {
        get { return sourceStream.WaveFormat; }
    }

    public override long Length
    {
        get { return sourceStream.Length; }
    }

    public override long Position
    {
        get { return sourceStream.Position; }
        set { sourceStream.Position = value; }
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        int totalBytesRead = 0;

        while (totalBytesRead < count)
        {
            int bytesRead = sourceStream.Read(buffer, offset + totalBytesRead, count - totalBytesRead);
            if (bytesRead == 0)
            {
                // A zero read at position 0 means the source holds no data, and stopping here
                // keeps the loop from spinning forever.
                if (sourceStream.Position == 0 || !EnableLooping)
                {
                    break;
                }
                sourceStream.Position = 0;
            }

            totalBytesRead += bytesRead;
        }
        return totalBytesRead;
    }
}
