/*
 * Streams an Ogg music asset as PCM bytes: a background thread pulls samples from a MediaExtractor
 * through a MediaCodec decoder and appends the decoded output to a fixed byte buffer, and Read
 * drains that buffer from the front. The buffer object is also the monitor, and both sides Pulse
 * after changing mPcmBytes and Wait with a short timeout so they recheck the flags. The
 * constructor starts decoding and blocks until some audio is buffered. Close stops the thread
 * before the codec and file descriptor are released.
 */
using System;
using System.Threading;
using Android.Content.Res;
using Android.Media;
using CalteRia.Context;

class AndroidMusicStreamer
{

    volatile bool mAbort;
    volatile bool mInputDone;
    volatile bool mOutputDone;
    volatile bool mOutputFlushed;
    /// <summary>
    /// Valid PCM sits from index 0 up to mPcmBytes; the decoder thread blocks when a decoded chunk
    /// will not fit in the free space.
    /// </summary>
    byte[] mPcmBuffer = new byte[768000];
    AssetFileDescriptor mAssetFileDescriptor;
    MediaExtractor mExtractor;
    MediaCodec mDecoder;
    MediaCodec.BufferInfo mTempOutputBufferInfo = new MediaCodec.BufferInfo();
    Thread mDecoderThread;
    const long DECODER_TIMEOUT_US = 10;
    public static readonly int /*ms*/ REFILL_TIMEOUT_MS = 10;
    /// <summary>
    /// Both threads change this only while holding the lock on mPcmBuffer; it is volatile so
    /// Preload can poll it without the lock.
    /// </summary>
    volatile int mPcmBytes;
    #region public properties
    public string Name { get; private set; }
    public int SampleRate { get; private set; }    
    public int ChannelCount { get; private set; }
    public bool Loop { get; set; }
    #endregion public properties
    
    #region constructors
    public AndroidMusicStreamer(string basename, bool loop)
    {
        if (String.IsNullOrEmpty(basename))
            throw new NotImplementedException("Empty audio file not supported!");

        Loop = loop;
        Name = basename;
        // Only the first track is selected, and its format supplies the decoder's mime type,
        // sample rate and channel count.
        string path = ContextManager.Singleton.GlobalContentManager.GetFilePath("Content/Audio/Music/" + basename + ".ogg");
        mAssetFileDescriptor = ContextManager.Singleton.AssetManager.OpenFd(path);
        mExtractor = new Android.Media.MediaExtractor();
        mExtractor.SetDataSource(mAssetFileDescriptor);
        MediaFormat format = mExtractor.GetTrackFormat(0); // assume the music file contain one track only
        mExtractor.SelectTrack(0);
        string mime = format.GetString(MediaFormat.KeyMime);
        SampleRate = format.GetInteger(MediaFormat.KeySampleRate);
        ChannelCount = format.GetInteger(MediaFormat.KeyChannelCount);

        mDecoder = MediaCodec.CreateDecoderByType(mime);
        mDecoder.Configure(format, null, null, MediaCodecConfigFlags.None);
        mDecoder.Start();
        mDecoderThread = new Thread(MusicDecodeLoop);
        mDecoderThread.Name = "MusicDecoder:" + Name;
        mDecoderThread.Start();

        // Returns once 96000 bytes are buffered or the whole stream has been decoded.
        Preload();
}

public void Preload(int numBytesToPreload = 96000)
{
    while (!mOutputDone && mPcmBytes < numBytesToPreload)
        Thread.Sleep(10);
}

/// <summary>
/// The interrupt makes a pending Monitor.Wait throw, and the Join completes before the codec is
/// stopped, so the codec is not released while the thread is still calling it.
/// </summary>
public void Close()
{
    mAbort = true;
    mDecoderThread.Interrupt();
    mDecoderThread.Join();
    mDecoder.Stop();
    mDecoder.Release();
    mDecoder.Dispose();
    mAssetFileDescriptor.Close();
}
#endregion constructors

#region private stuff

private void MusicDecodeLoop()
{
    try
    {
        while (!mAbort && !mOutputDone)
            MusicDecodeIteration();
    }
    catch (ThreadInterruptedException)
    {
    }
}


private void MusicDecodeIteration()
{
    if (!mInputDone)
    {
        int inputBufferIndex = -1;
        while (true)
        {
            inputBufferIndex = mDecoder.DequeueInputBuffer(DECODER_TIMEOUT_US);

            if (inputBufferIndex >= 0)
            {
                Java.Nio.ByteBuffer inputBuffer = mDecoder.GetInputBuffer(inputBufferIndex);
                int sampleSize;
                while (true)
                {
                    // A negative size means no more samples; with Loop set, the extractor seeks to
                    // the start and reads again into the same input buffer, so a looping stream
                    // never ends its input.
                    sampleSize = mExtractor.ReadSampleData(inputBuffer, 0);
                    if (sampleSize < 0)
                    {
                        if (Loop)
                        {
                            // loop
                            mExtractor.SeekTo(0, MediaExtractorSeekTo.ClosestSync);
                        }
                        else
                            break;
                    }
                    else
                    {
                        mDecoder.QueueInputBuffer(inputBufferIndex, 0, sampleSize, mExtractor.SampleTime, 0);
                        mExtractor.Advance();

                        break;
                    }
                }
                // signal endOfStream
                if (sampleSize <= 0)
                {
                    mDecoder.QueueInputBuffer(inputBufferIndex, 0, 0, 0, MediaCodecBufferFlags.EndOfStream);
                    mInputDone = true;

                }

            }
            // The outer loop always ends here: at most one input buffer is fed per call, and a
            // timed-out dequeue falls through to the output side.
            break;
        }
    }

    if (!mOutputDone)
    {

        int outputBufferIndex = mDecoder.DequeueOutputBuffer(mTempOutputBufferInfo, DECODER_TIMEOUT_US);
        if (outputBufferIndex >= 0)
        {
            if (mTempOutputBufferInfo.Flags.HasFlag(MediaCodecBufferFlags.EndOfStream))
            {
                mDecoder.ReleaseOutputBuffer(outputBufferIndex, false);
                // Setting the flag under the lock and pulsing wakes a Read waiting on an empty
                // buffer so it can return its partial count.
                lock (mPcmBuffer)
                {
                    mOutputDone = true;
                    Monitor.Pulse(mPcmBuffer);
                }
            }
            else
            {
                Java.Nio.ByteBuffer outputBuffer = mDecoder.GetOutputBuffer(outputBufferIndex);
                int avail = outputBuffer.Remaining();
                lock (mPcmBuffer)
                {
                    // For example, with 760000 bytes buffered, 8000 are free, so a 16384-byte
                    // chunk waits until Read drains at least 8384 more.
                    while (avail > mPcmBuffer.Length - mPcmBytes)
                    {
                        if (mAbort)
                        {
                            mDecoder.ReleaseOutputBuffer(outputBufferIndex, false);
                            return;
                        }
                        try
                        {
                            Monitor.Wait(mPcmBuffer, REFILL_TIMEOUT_MS);
                        }
                        catch (ThreadInterruptedException)
                        {
                            mDecoder.ReleaseOutputBuffer(outputBufferIndex, false);
                            return;
                        }
                    }
                    outputBuffer.Get(mPcmBuffer, mPcmBytes, avail);
                    mPcmBytes += avail;
                    Monitor.Pulse(mPcmBuffer);
                }
                mDecoder.ReleaseOutputBuffer(outputBufferIndex, false);
            }
        }
    }
}
#endregion private stuff

#region public methods
/// <summary>
/// Blocks until readSize bytes are copied, or the stream ends; then the shorter count is returned
/// and every later call returns 0.
/// </summary>
public int Read(byte[] intoBuffer, int bufferPos, int readSize)
{
    int cpB;
    int count = 0;
    if (mOutputFlushed)
        return 0;
    do
    {
        lock (mPcmBuffer)
        {
            while (mPcmBytes == 0)
            {
                if (mOutputDone)
                {
                    mOutputFlushed = true;
                    Monitor.Pulse(mPcmBuffer);
                    return count;
                }
                Monitor.Wait(mPcmBuffer, REFILL_TIMEOUT_MS);
            }
            cpB = Math.Min(readSize - count, mPcmBytes);
            Array.Copy(mPcmBuffer, 0, intoBuffer, bufferPos, cpB);
            count += cpB;
            bufferPos += cpB;
            if (cpB < mPcmBytes)
            {
                int ws = mPcmBytes - cpB;
                // With 10000 bytes buffered and 4000 requested, bytes 4000 to 9999 move to 0 to
                // 5999 and mPcmBytes becomes 6000.
                Array.Copy(mPcmBuffer, cpB, mPcmBuffer, 0, ws);
                mPcmBytes = ws;
            }
            else
            {
                mPcmBytes = 0;
            }
            Monitor.Pulse(mPcmBuffer);
        }

    }
    while (count < readSize);

    return count;
}
#endregion public methods
}
