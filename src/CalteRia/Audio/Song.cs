/*
 * Streams music from an optional intro file and a main file into one DynamicSoundEffectInstance.
 * In raw-data mode it reads WAV data, and otherwise it decodes Ogg Vorbis. The constructor starts
 * a background task that opens the streams, creates the sound instance and leases buffers from
 * static pools; Play waits for that task if it is still running. Each BufferNeeded callback fills
 * one buffer from the current stream and moves on from the intro to the main stream. Tick copies
 * the sound instance's state into songState and applies the fade and dim volume. Stop and Pause
 * either act at once or start a fade that UpdateVolume finishes when its timer runs out.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using NVorbis;
using CalteRia.Helper;
using System.Linq;
using System.Diagnostics;
using System.Threading.Tasks;

namespace CalteRia.Audio
{
    public class Song : IDisposable
    {
        /// <summary>
        /// Seconds over which UpdateVolume moves the dim multiplier from the previous target to a
        /// new one.
        /// </summary>
        private const float SONG_DIM_DURATION = 0.3f;

        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        private string introFilePath;	
        private string mainFilePath;

        /// <summary>
        /// DimVolume writes targetDimVolume. UpdateVolume compares it with previousTargetDimVolume
        /// to notice a change, then blends from startDimVolume towards the new target.
        /// </summary>
        private float targetDimVolume = 1;
        private float startDimVolume = 1;
        private float previousTargetDimVolume = 1;
        /// <summary>
        /// Seconds since the current fade began. Fade-out and fade-in share this timer, and it is
        /// reset to 0 whenever either one starts.
        /// </summary>
        private float fadeTimer;
        private float fadeOutDuration;
        private float fadeInDuration;
        /// <summary>
        /// dimDuration stays 0 until the first dim change, so until then the blend ratio is 0 and
        /// the applied dim equals startDimVolume.
        /// </summary>
        private float dimTimer;
        private float dimDuration;

        /// <summary>
        /// Written by InternalPlay and by the BufferNeeded handler, and read by PlatformTick. It
        /// can equal streams.Count, which means the last stream has been used up.
        /// </summary>
        private volatile int currentStream;
        /// <summary>
        /// The intro stream comes first when there is one, and the main stream is always last.
        /// </summary>
        private List<StreamInfo> streams = new List<StreamInfo>();

        private enum State
        {
            Loading,
            Loaded,
            Playing,
            FadingToStop,
            Stopping,
            Stopped,
            FadingToPause,
            Pausing,
            Paused,
            FadingToPlay
        }
        /// <summary>
        /// LoadMainSong sets this on the load task's thread while other methods read it, so it is
        /// volatile.
        /// </summary>
        private volatile State songState;

        /// <summary>
        /// Upper bound on the bytes requested by one Stream.Read call on the WAV path.
        /// </summary>
        private const int SONG_MAX_READ_SIZE = 32767;
        /// <summary>
        /// The submit buffer holds this much audio in the main stream's format.
        /// </summary>
        private const int SONG_BUFFER_DURATION = 1000;  //milliseconds
        private const int SONG_MIN_PREBUFFER_COUNT = 1;

        private DynamicSoundEffectInstance soundEffect;
        /// <summary>
        /// LoadMainSong holds this lock while it builds the streams and buffers, and
        /// BufferNeededEvent holds it while it fills the buffer, so the two never overlap.
        /// </summary>
        private object bufferLock = new object();
        /// <summary>
        /// buffer holds the 16-bit PCM bytes that are submitted. oggReadBuffer holds float samples
        /// before they are converted. bufferHandle keeps buffer pinned until disposal.
        /// </summary>
        private byte[] buffer;
        private float[] oggReadBuffer;
        private System.Runtime.InteropServices.GCHandle bufferHandle;
        private int bufferSize;

        /// <summary>
        /// BufferNeededEvent applies this only to the last stream, so an intro is never repeated.
        /// </summary>
        private bool loop;

        private Task loadSong = null;

        /// <summary>
        /// The pools are shared by every Song. Dispose returns a song's buffers here, and a later
        /// song reuses the first array that is large enough. All pool access goes through
        /// bufferAllocLock.
        /// </summary>
        private static object bufferAllocLock = new object();
        private static List<byte[]> readBufferBytes = new List<byte[]>();
        private static List<float[]> readBufferFloats = new List<float[]>();

        /// <summary>
        /// Wraps one audio file. A WAV file is parsed by hand and positioned in bytes. An Ogg file
        /// is decoded by a VorbisReader and positioned in TimeSpan ticks of decoded time.
        /// </summary>
        private class StreamInfo
        {
            public Stream Stream { get; set; }
            public BinaryReader Reader { get; set; }
            /// <summary>
            /// For WAV, the file offset of the first sample, used to rewind when looping or
            /// restarting. It stays 0 for Ogg.
            /// </summary>
            public int StartPos { get; private set; }
            public int DataSize { get; private set; }
            public int BitDepth { get; private set; }

            private int sampleRate;
            public int SampleRate
            {
                get
                {
                    if (oggReader != null)
                        return oggReader.SampleRate;

                    return sampleRate;
                }
            }

            private int channels;
            public int Channels
            {
                get
                {
                    if (oggReader != null)
                        return oggReader.Channels;

                    return channels;
                }
            }

            /// <summary>
            /// The unit depends on the format: decoded-time ticks for Ogg and file byte offset for
            /// WAV. A saved position only makes sense for the same kind of stream.
            /// </summary>
            public long Position
            {
                get
                {
                    if (oggReader != null)
                        return oggReader.DecodedTime.Ticks;
                    else if (Stream != null)
                        return Stream.Position;

                    return 0;
                }
                set
                {
                    // Tries up to 5 times to seek the decoder. After each failure it moves the
                    // target back 10000 ticks (1 ms), but never below 0. For example, 50000 that
                    // keeps failing tries 50000, 40000, 30000, 20000 and 10000, then gives up
                    // without an error.
                    if (oggReader != null)
                    {
                        bool success = false;
                        int tries = 0;
                        while (!success && tries < 5)
                        {
                            tries++;
                            TimeSpan time = TimeSpan.FromTicks(value);
                            try
                            {
                                oggReader.DecodedTime = time;
                                success = true;
                            }
                            catch (Exception)
                            {
                                value = Math.Max(value - 10000, 0);
                            }
                        }
                    }
                    else if (Stream != null)
                        Stream.Position = value;
                }
            }

            private NVorbis.VorbisReader oggReader;

            /// <summary>
            /// An empty filename leaves Stream null and both sizes at 0.
            /// </summary>
            public StreamInfo(string filename)
            {
                DataSize = 0;
                StartPos = 0;
                Stream = null;

                if (String.IsNullOrEmpty(filename))
                  return;

                filename = PathManager.NormalizePath("Audio\\Music\\" + filename);

                // Raw-data mode opens a .wav file under the raw data path, and otherwise a .ogg
                // file under Content is used.
                if (SyrirenContentManager.RawDataMode)
                {
                    string path = SyrirenContentManager.RawDataPath;
                    path += Path.DirectorySeparatorChar + filename + ".wav";
                    Stream = new FileStream(path, FileMode.Open, FileAccess.Read);
                    Reader = new BinaryReader(Stream);

                    // The RIFF header is chunk id, total size and form type, 4 bytes each. None of
                    // these values are kept.
                    Reader.ReadChars(4);	// ChunkId
                    int size = Reader.ReadInt32();	// File Size
                    string waveId = new string(Reader.ReadChars(4));	// Format

                    ASCIIEncoding asc = new System.Text.ASCIIEncoding();
                    string idStr;
                    int size2 = 0;

                    //keep looking till fmt chunk
                    do
                    {
                        // Skips the body of the chunk found in the previous pass. In the first
                        // pass size2 is 0, so nothing is skipped.
                        if (size2 > 0)
                            Reader.ReadBytes(size2);

                        // NULs and spaces are stripped so that the padded tag "fmt " compares
                        // equal to "fmt".
                        idStr = asc.GetString(Reader.ReadBytes(4)).Replace("\0", "").Trim();	// Value of Subchunk1ID
                        size2 = Reader.ReadInt32();	// Subchunksize
                    } while (idStr.ToLower() != "fmt");

                    // Reads the fmt fields in their fixed order and keeps only the channel count,
                    // sample rate and bits per sample.
                    Reader.ReadInt16();	// Audio Format					
                    channels = Reader.ReadInt16();	// NumChannels

                    this.sampleRate = Reader.ReadInt32();	// Sample Rate
                    Reader.ReadInt32();	// ByteRate
                    Reader.ReadInt16();	// BlockAlign                                        
                    BitDepth = Reader.ReadInt16();	// BitsPerSample
                    // Skips any fmt bytes after the 16 already read; for example, an 18-byte fmt
                    // chunk skips 2.
                    Reader.ReadChars(size2 - 16);

                    //keep looking till data is found
                    idStr = new string(Reader.ReadChars(4));

                    // Reads each non-data chunk's size and skips its body. The first tag here is
                    // read untrimmed, so it must be exactly four letters matching "data" in any
                    // case.
                    while (idStr.ToLower() != "data")
                    {
                        size2 = Reader.ReadInt32();
                        if (size2 > 0)
                            Reader.ReadBytes(size2);

                        idStr = asc.GetString(Reader.ReadBytes(4)).Replace("\0", "").Trim();	// "data" tag
                    }

                    // DataSize is the byte length of the data chunk, and StartPos is where that
                    // data begins in the file.
                    DataSize = Reader.ReadInt32();	// SampleCount * NumChannels *BitsPerSample/8
                    StartPos = (int)Reader.BaseStream.Position;
                }
                else
                {
                    //Microsoft.Xna.Framework.TitleContainer.OpenStream does not support Position		
                    filename = PathManager.NormalizePath("Content/" + filename + ".ogg");
                    Stream = new FileStream(filename, FileMode.Open, FileAccess.Read);
                    OpenOggStream();
                }
            }

            private void OpenOggStream()
            {
                if (Stream.CanRead)
                {

                    // Rewinds the file so the new VorbisReader decodes from the start; this is how
                    // Read loops an Ogg stream.
                    Stream.Seek(0, SeekOrigin.Begin);
                    //we 'own' the stream, so don't dispose it...
                    try
                    {
                        oggReader = new NVorbis.VorbisReader(Stream, false);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
            }
            private void CloseOggStream()
            {
                if (oggReader != null)
                {
                    oggReader.Dispose();
                    oggReader = null;
                }
            }

            /// <summary>
            /// Returns the number of bytes written. bufferPos and readSize count bytes of 16-bit
            /// output, so sample counts are half of them. For Ogg with readSize 8000, it asks for
            /// 4000 samples. If only 1500 remain and loop is set, it reopens the decoder and writes
            /// 2500 more at sample offset bufferPos/2+1500, returning 8000.
            /// </summary>
            public int Read(byte[] buffer, float[] readBuffer, int bufferPos, int readSize, bool loop, int bitDepth = 16)
            {
                if (oggReader != null)
                {
                    int samples = oggReader.ReadSamples(readBuffer, 0, readSize / 2);

                    ConvertOggBuffer(buffer, readBuffer, bufferPos / 2, samples);

                    // Keeps reopening from the start until the request is filled, and only while
                    // loop is set.
                    while (samples < readSize / 2 && loop)
                    {
                        CloseOggStream();
                        OpenOggStream();
                        if (oggReader != null)
                        {
                            int samples2 = oggReader.ReadSamples(readBuffer, 0, readSize / 2 - samples);
                            ConvertOggBuffer(buffer, readBuffer, bufferPos / 2 + samples, samples2);
                            samples += samples2;
                        }
                        else
                            return samples * 2;
                    }
                    return samples * 2;
                }
                else
                {
                    int amount = 0;
                    // WAV path: bitDepth 16 copies file bytes straight into buffer, and any other
                    // value reads 32-bit floats and converts them.
                    while (amount < readSize && (Stream.Position < DataSize || loop))
                    {
                        // Each pass is capped by the bytes still wanted, by SONG_MAX_READ_SIZE,
                        // and by the bytes left before DataSize.
                        int size = Math.Min(Math.Min(readSize - amount, SONG_MAX_READ_SIZE), (int)(DataSize - Stream.Position));
                        int readAmount = 0;

                        if (bitDepth == 16)
                        {
                            readAmount = Stream.Read(buffer, bufferPos + amount, size);
                        }
                        else
                        {
                            // Each 4-byte float becomes 2 output bytes, so size/2 floats fill size
                            // bytes, with at least one float per pass.
                            int x = Math.Max(size / 2, 1);

                            for (int i = 0; i < x && Stream.Position < DataSize; i++)
                            {
                                readBuffer[i] = Reader.ReadSingle();
                                readAmount++;
                            }

                            ConvertOggBuffer(buffer, readBuffer, (bufferPos + amount) / 2, readAmount);
                            readAmount *= 2;
                        }

                        amount += readAmount;
                        if (amount > readSize)
                            amount = readSize;

                        // When looping, the position is moved back to StartPos so reading
                        // continues from the first sample.
                        if (loop && amount < readSize && Stream.Position >= DataSize)
                        {
                            Stream.Position = StartPos;
                        }
                    }

                    return amount;
                }
            }

            /// <summary>
            /// bufferPos counts samples here, not bytes. Each float is scaled by 32767, clamped to
            /// the 16-bit range and written low byte first. For example, 0.5 gives 16383, written
            /// as 0xFF then 0x3F, and 1.2 gives 39320, which is clamped to 32767.
            /// </summary>
            private void ConvertOggBuffer(byte[] buffer, float[] readBuffer, int bufferPos, int bufferSize)
            {
                for (int i = 0; i < bufferSize; i++)
                {
                    int val = (int)(32767.0f * readBuffer[i]);
                    if (val > 32767)
                        val = 32767;
                    else if (val < -32768)
                        val = -32768;

                    buffer[(bufferPos + i) * 2] = (byte)(val);
                    buffer[(bufferPos + i) * 2 + 1] = (byte)(val >> 8);
                }
            }

            /// <summary>
            /// Closes the file, then disposes and clears the decoder if there is one.
            /// </summary>
            public void Close()
            {
                if (Stream != null)
                    Stream.Close();

                CloseOggStream();
            }
        }

        public string IntroFilePath
        {
            get { return introFilePath; }
        }

        public string MainFilePath
        {
            get { return mainFilePath; }
        }

        /// <summary>
        /// Index of the stream we want to resume playing (intro, or main)
        /// </summary>
        public int RequestedStreamIndex { get; set; }

        /// <summary>
        /// Position in the stream the instance is at (used to resume music playback)
        /// </summary>
        public long RequestedPositionInStream { get; set; }

        /// <summary>
        /// Scale (0 - 1) for the song file, not accounting for dim or fade
        /// </summary>
        public float Volume { get; set; }

        /// <summary>
        /// Scale for the fade effect
        /// </summary>
        public float FadeVolumeScale { get; set; }

        /// <summary>
        /// How long the song's been playing
        /// </summary>
        public float PlayTime { get; private set; }

        /// <summary>
        /// Index of the stream being played; the intro comes first when there is one
        /// </summary>
        public int StreamIndex
        {
            get { return currentStream; }
            private set { currentStream = value; }
        }

        /// <summary>
        /// If true, the song is neither stopped nor paused
        /// </summary>
        public bool IsPlaying { get { return songState != State.Stopped && songState != State.Paused; } }

        /// <summary>
        /// If true if the song is fading out to stop
        /// </summary>
        public bool IsStopping { get { return (songState == State.FadingToStop || songState == State.Stopping); } }

        /// <summary>
        /// If true, the song is stopped because it's loading
        /// </summary>
        public bool IsLoading { get { return (songState == State.Loading || songState == State.Loaded); } }

        /// <summary>
        /// If true, the song is completely stopped; no sound is playing
        /// </summary>
        public bool IsStopped { get { return songState == State.Stopped; } }

        /// <summary>
        /// If true, the song is fading out to pause
        /// </summary>
        public bool IsPausing { get { return (songState == State.FadingToPause || songState == State.Pausing); } }

        /// <summary>
        /// if true, the song's pause status has been explicitly requested
        /// </summary>
        public bool IsPaused { get { return songState == State.Paused; } }

        /// <summary>
        /// Multipler applied to Volume when muffling temporarily
        /// </summary>
        public float DimVolume
        {
            get { return targetDimVolume; }
            set { targetDimVolume = value; }
        }

        /// <summary>
        /// Duration to fade music in when starting/resuming
        /// </summary>
        public float FadeInDuration
        {
            get { return fadeInDuration; }
            set { fadeInDuration = value; }
        }

        /// <summary>
        /// In bytes. Should only be set while stopping/stopped/starting
        /// </summary>
        public long PositionInStream
        {
            get { return PlatformPositionInStream(); }
            private set { PlatformSetPositionInStream(value); }
        }

        /// <summary>
        /// -1 in RequestedStreamIndex and RequestedPositionInStream means no resume point. Loading
        /// runs on a task, so the song stays in Loading until LoadMainSong finishes.
        /// </summary>
        public Song(string filename, string introFilename)
        {
            Volume = 1;
            FadeVolumeScale = 1;
            PlayTime = 0;

            RequestedStreamIndex = -1;
            RequestedPositionInStream = -1;

            introFilePath = introFilename;
            mainFilePath = filename;

            songState = State.Loading;

            PlatformLoad();
        }
        public Song(string filename) : this(filename, "")
        { }

        /// <summary>
        /// PlatformDispose does nothing when passed false, so resources are only released through
        /// Dispose.
        /// </summary>
        ~Song()
        {
            PlatformDispose(false);
        }

        public void Dispose()
        {
            PlatformDispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// PlatformTick runs first so that songState reflects the sound instance before
        /// UpdateVolume uses it. Volume is left alone while loading.
        /// </summary>
        public void Tick(float deltaTime)
        {
            if (IsPlaying)
            {
                PlayTime += deltaTime;
            }

            PlatformTick();

            if (!IsLoading)
                UpdateVolume(deltaTime);
        }

        public void Play(bool loop)
        {
            PlayTime = 0;
            PlatformPlay(loop);
        }

        /// <summary>
        /// A duration of zero or less stops at once. Otherwise a fade starts, unless the song is
        /// already stopping or stopped; a repeated call does not restart the fade.
        /// </summary>
        public void Stop(float duration)
        {
            if (duration <= 0)
            {
                StopImmediate();
                return;
            }

            if (!IsStopping && !IsStopped)
            {
                songState = State.FadingToStop;
                log.Debug("Fade out music over {0} seconds (stopping) : {1}", duration, mainFilePath);

                fadeTimer = 0;
                fadeOutDuration = duration;
            }
        }

        /// <summary>
        /// Stopping lasts until PlatformTick sees the instance reach Stopped and sets Stopped.
        /// </summary>
        private void StopImmediate()
        {
            if (songState != State.Stopping && songState != State.Stopped)
            {
                log.Debug("Music stopped : {0}", mainFilePath);
                songState = State.Stopping;
                PlatformStop();
            }
        }

        /// <summary>
        /// A fade-out of zero or less, or a song that is stopping or stopped, goes straight to
        /// PauseImmediate. fadeInDuration is still stored for the later resume. A fade only starts
        /// when the song is not already pausing or paused.
        /// </summary>
        public void Pause(float fadeOutDuration, float fadeInDuration)
        {
            if (fadeOutDuration <= 0 || IsStopped || IsStopping)
            {
                fadeTimer = 0;
                this.fadeInDuration = fadeInDuration;
                PauseImmediate();
                return;
            }

            if (!IsStopped && !IsStopping && !IsPausing && !IsPaused)
            {
                songState = State.FadingToPause;
                log.Debug("Fade out music over {0} seconds (pausing) : {1}", fadeOutDuration, mainFilePath);

                fadeTimer = 0;
                this.fadeOutDuration = fadeOutDuration;
                this.fadeInDuration = fadeInDuration;
            }
        }

        /// <summary>
        /// Pausing lasts until PlatformTick sees the instance paused and sets Paused.
        /// </summary>
        public void PauseImmediate()
        {
            if (songState != State.Stopping && songState != State.Stopped && songState != State.Pausing && songState != State.Paused)
            {
                log.Debug("Music paused : {0}", mainFilePath);
                songState = State.Pausing;
                PlatformPause();
            }
        }

        /// <summary>
        /// A deltaTime of 0 only reapplies the current volume without moving any timer. For
        /// example, a 2 s fade-out after 0.5 s gives a scale of 1 - 0.25 = 0.75. When a fade-out
        /// completes, it calls StopImmediate or PauseImmediate.
        /// </summary>
        public void UpdateVolume(float deltaTime)
        {
            if (deltaTime > 0)
            {
                if (songState == State.FadingToStop || songState == State.FadingToPause)
                {
                    fadeTimer += deltaTime;
                    FadeVolumeScale = fadeOutDuration > 0 ? 1.0f - SyrirenMath.Clamp(fadeTimer / fadeOutDuration, 0.0f, 1.0f) : 0;

                    if (fadeTimer >= fadeOutDuration)
                    {
                        if (songState == State.FadingToStop)
                            StopImmediate();
                        else if (songState == State.FadingToPause)
                            PauseImmediate();
                    }
                }
                else if (songState == State.FadingToPlay)
                {
                    fadeTimer += deltaTime;
                    FadeVolumeScale = fadeInDuration > 0 ? SyrirenMath.Clamp(fadeTimer / fadeInDuration, 0.0f, 1.0f) : 1.0f;

                    if (fadeTimer >= fadeInDuration)
                    {
                        songState = State.Playing;
                    }
                }
                else
                {
                    fadeTimer = 0;
                    FadeVolumeScale = 1.0f;
                }

                // A new target starts a fresh 0.3 s blend from the previous target, not from the
                // value currently heard. For example, going from 1 to 0.4, after 0.15 s the ratio
                // is 0.5 and the applied dim is 0.7.
                if (targetDimVolume != previousTargetDimVolume)
                {
                    startDimVolume = previousTargetDimVolume;

                    dimTimer = 0;
                    dimDuration = SONG_DIM_DURATION;
                    previousTargetDimVolume = targetDimVolume;
                }

                dimTimer += deltaTime;
            }

            // The final volume is the product of the song volume, the fade scale and the blended
            // dim.
            float ratio = dimDuration != 0 ? SyrirenMath.Clamp(dimTimer / dimDuration, 0.0f, 1.0f) : 0;
            float actualDimVolume = ratio * targetDimVolume + ((1.0f - ratio) * startDimVolume);

            PlatformSetVolume(Volume * FadeVolumeScale * actualDimVolume);
        }

        /// <summary>
        /// Every play resets all dim values to 1, so a DimVolume set before playing is lost.
        /// UpdateVolume(0) applies the starting volume without moving the timers.
        /// </summary>
        private void PreparePlayVolume()
        {
            if (fadeInDuration > 0)
            {
                fadeTimer = 0;
                FadeVolumeScale = 0;
                songState = State.FadingToPlay;
            }
            else
            {
                FadeVolumeScale = 1.0f;
                songState = State.Playing;
            }

            previousTargetDimVolume = startDimVolume = targetDimVolume = 1;
            UpdateVolume(0);
        }

        private void PlatformLoad()
        {
            loadSong = Task.Factory.StartNew(() => { LoadMainSong(); });
        }

        /// <summary>
        /// Waits for the load task so that everything it creates exists before cleanup. It then
        /// stops the sound, closes the streams, unpins buffer and returns both buffers to the
        /// static pools.
        /// </summary>
        private void PlatformDispose(bool disposing)
        {
            if (disposing && soundEffect != null)
            {
                if (loadSong != null)
                {
                    if (!loadSong.IsCompleted)
                        loadSong.Wait();

                    loadSong.Dispose();
                }

                StopImmediate();

                lock ((soundEffect as SoundEffectInstance))
                {
                    soundEffect.Dispose();
                    soundEffect = null;
                }

                foreach (var stream in streams)
                    stream.Close();

                streams.Clear();

                lock (bufferAllocLock)
                {
                    bufferHandle.Free();
                    readBufferBytes.Add(buffer);
                    readBufferFloats.Add(oggReadBuffer);
                    buffer = null;
                    oggReadBuffer = null;
                }
            }
        }

        /// <summary>
        /// If currentStream is out of range, setting the position is ignored and reading it returns
        /// 0.
        /// </summary>
        private void PlatformSetPositionInStream(long value)
        {
            if (currentStream >= 0 && currentStream < streams.Count)
                streams[currentStream].Position = value;
        }

        private long PlatformPositionInStream()
        {
            if (currentStream >= 0 && currentStream < streams.Count)
                return streams[currentStream].Position;

            return 0;
        }

        /// <summary>
        /// Runs on the load task. Returns at once if the streams are already built.
        /// </summary>
        private void LoadMainSong()
        {
            if (streams.Count > 0)
                return;

            lock (bufferLock)
            {
                if (!String.IsNullOrEmpty(introFilePath))
                    streams.Add(new StreamInfo(introFilePath));

                streams.Add(new StreamInfo(mainFilePath));

                try
                {
                    // The instance uses the last (main) stream's sample rate and channels, and
                    // intro bytes go to the same instance. If creation throws, soundEffect stays
                    // null and InternalPlay later sets Stopped.
                    soundEffect = new DynamicSoundEffectInstance(streams[streams.Count - 1].SampleRate, (AudioChannels)streams[streams.Count - 1].Channels);
                }
                catch (Exception)
                {
                }

                if (soundEffect != null)
                {
                    // For example, 44100 Hz stereo 16-bit audio needs 44100 × 2 × 2 = 176400 bytes
                    // for one second, and 88200 floats.
                    bufferSize = soundEffect.GetSampleSizeInBytes(TimeSpan.FromMilliseconds(Song.SONG_BUFFER_DURATION));
                    soundEffect.BufferNeeded += BufferNeededEvent;

                    lock (bufferAllocLock)
                    {
                        // A pooled array may be longer than bufferSize; only the first bufferSize
                        // bytes are used.
                        buffer = readBufferBytes.FirstOrDefault(buf => buf.Length >= bufferSize);
                        if (buffer == null)
                        {
                            buffer = new byte[bufferSize];
                            log.Info("Allocating new byte read buffer of {0}", Helpers.ToHumanReadableByteSize(buffer.Length));
                        }
                        readBufferBytes.Remove(buffer);
                        bufferHandle = System.Runtime.InteropServices.GCHandle.Alloc(buffer, System.Runtime.InteropServices.GCHandleType.Pinned);

                        // Each float becomes 2 output bytes, so bufferSize/2 floats fill the byte
                        // buffer.
                        oggReadBuffer = readBufferFloats.FirstOrDefault(buf => buf.Length >= bufferSize / 2); // half because float
                        if (oggReadBuffer == null)
                        {
                            oggReadBuffer = new float[bufferSize / 2];
                            log.Info("Allocating new float read buffer of {0}", Helpers.ToHumanReadableByteSize(oggReadBuffer.Length));
                        }
                        readBufferFloats.Remove(oggReadBuffer);
                    }
                }
            }

            // Set even when the sound instance could not be created.
            songState = State.Loaded;
        }

        private void PlatformTick()
        {
            if (soundEffect == null)
                return;

            // Once loading is over, this is where Stopping becomes Stopped and Pausing becomes
            // Paused. Loaded stays until InternalPlay sets a playing state.
            if (!IsLoading)
            {
                if (soundEffect.State == SoundState.Stopped)
                    songState = State.Stopped;
                else if (soundEffect.State == SoundState.Paused)
                    songState = State.Paused;
            }

            if (songState == State.Playing || songState == State.FadingToStop || songState == State.FadingToPause || songState == State.FadingToPlay)
            {

                if (soundEffect.State == SoundState.Playing && soundEffect.PendingBufferCount <= 1)
                {
                    var stream = currentStream < streams.Count ? streams[currentStream] : null;

                    // currentStream passes the last index only after the last stream runs dry.
                    // Stopping also waits until no submitted buffers remain, so the final audio
                    // still plays out.
                    if ((!loop) && stream == null && soundEffect.PendingBufferCount == 0)
                        StopImmediate();
                }
            }
        }
        /// <summary>
        /// loop is stored before playing starts. While loading, InternalPlay is chained to the load
        /// task and runs after it on another thread.
        /// </summary>
        private void PlatformPlay(bool loop)
        {
            this.loop = loop;
            if (songState == State.Loading)
            {
                loadSong.ContinueWith((task) => { InternalPlay(); });
            }
            else
            {
                InternalPlay();
            }
        }

        /// <summary>
        /// A pending resume request takes priority and is consumed. Otherwise every stream is
        /// rewound to StartPos and playback restarts from stream 0, except when resuming from a
        /// pause or during a stop, where the position carries on.
        /// </summary>
        private void InternalPlay()
        {
            if (soundEffect == null)
            {
                songState = State.Stopped;
                return;
            }

            lock (soundEffect)
            {
                if (RequestedStreamIndex >= 0 && RequestedPositionInStream >= 0)
                {
                    StreamIndex = RequestedStreamIndex;
                    PositionInStream = RequestedPositionInStream;

                    RequestedStreamIndex = -1;
                    RequestedPositionInStream = -1;
                }
                else if (soundEffect != null && soundEffect.State != SoundState.Paused && !IsStopping)
                {
                    currentStream = 0;
                    foreach (var s in streams)
                        s.Position = s.StartPos;
                }

                if (soundEffect == null)
                {
                    songState = State.Stopped;
                    return;
                }

                PreparePlayVolume();

                // Looping is done in StreamInfo.Read by rewinding, not by the instance.
                soundEffect.IsLooped = false;
                if (!soundEffect.IsDisposed)
                    soundEffect.Play();
            }
        }

        private void PlatformStop()
        {
            if (soundEffect != null)
                soundEffect.Stop();
        }

        private void PlatformPause()
        {
            if (soundEffect != null)
                soundEffect.Pause();
        }

        private void PlatformSetVolume(float volume)
        {
            if (soundEffect != null)
            {
                soundEffect.Volume = volume;
            }
        }

        /// <summary>
        /// Fills and submits one buffer per callback. For example, with a 176400-byte buffer and
        /// only 50000 intro bytes left, it moves to the main stream and reads 126400 bytes at
        /// offset 50000.
        /// </summary>
        private void BufferNeededEvent(object sender, EventArgs e)
        {
            if (soundEffect == null || soundEffect.State == SoundState.Stopped || IsStopped || IsLoading)
                return;

            Stopwatch timer = Stopwatch.StartNew();
            lock (bufferLock)
            {
                double t = timer.ElapsedMilliseconds;
                if (t > 5)
                    log.Info("Had to wait {0} ms to fill buffer because of threading locking.", t);

                if (currentStream < streams.Count)
                {
                    // The loop flag is passed only for the last stream, so the intro plays once.
                    int amount = streams[currentStream].Read(buffer, oggReadBuffer, 0, bufferSize, loop && currentStream == streams.Count - 1, streams[currentStream].BitDepth);

                    if (amount < bufferSize)
                    {
                        // If another stream follows, the rest is zeroed and then overwritten with
                        // the next stream's data, so any unfilled tail stays silent.
                        if (currentStream < streams.Count - 1)
                        {
                            currentStream++;

                            //fill in the rest of the buffer with zeroes
                            for (int i = amount; i < bufferSize; i++)
                                buffer[i] = 0;

                            //fill in the rest of the buffer with data from next song
                            amount += streams[currentStream].Read(buffer, oggReadBuffer, amount, bufferSize - amount, loop, streams[currentStream].BitDepth);
                        }
                        else
                        {
                            //fill in the rest of the buffer with zeroes
                            for (int i = amount; i < bufferSize; i++)
                                buffer[i] = 0;

                            // The last stream is exhausted: a full buffer padded with silence is
                            // submitted, and currentStream moves past the end so PlatformTick can
                            // stop the song.
                            amount = bufferSize;
                            currentStream++;
                        }
                    }

                    if (soundEffect != null && soundEffect.State != SoundState.Stopped)
                        soundEffect.SubmitBuffer(buffer, 0, amount);
                }
            }
        }
    }
}
