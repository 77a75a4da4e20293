/*
 * Captures audio from either a BASS recording device or an ASIO channel pair into one channel
 * handle, _hRecord, and from it writes timestamped MP3 files and produces short MP3 snapshots
 * raised through LiveInfoEvent. The constructor runs Initialize, which loads the native libraries
 * and opens the output device. BreakConnection stores the recording folder and the snapshot length
 * in seconds. Record and StartLiveRecord open the source through Start and then launch threads:
 * one starts file encoding through StartRecord, the other runs LiveInfoLoop, which takes a
 * snapshot and pauses for a second, over and over. Device failures, ASIO resets and failed starts
 * go through CloseGraceful, and the handles and flags in the fields are read and reset from
 * several threads.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Enc;
using Un4seen.Bass.AddOn.EncMp3;
using Un4seen.Bass.AddOn.Mix;
using Un4seen.Bass.Misc;
using Un4seen.BassAsio;

namespace Renrozo
{
    public class AudioEngine : Interfaces.IAudioEngine
    {
        /// <summary>
        /// Raised by LiveInfoLoop with a null sender, carrying the MP3 bytes of a snapshot only
        /// when it is longer than 128 bytes.
        /// </summary>
        public event EventHandler<Integration.LiveInfoEventArgs> LiveInfoEvent;
        /// <summary>
        /// Raised by BreakConnection when the folder or the snapshot length is missing, and by
        /// CloseGraceful on the first failure of a session.
        /// </summary>
        public event EventHandler ConnectionFailedEvent;

        /// <summary>
        /// Raised by MonitorLevels about every 10 ms while the source channel is playing or
        /// stalled.
        /// </summary>
        public event EventHandler<Integration.LevelUpdateEventArgs> LevelUpdateEvent;

        /// <summary>
        /// Lock object used only by CloseGraceful to serialise teardown.
        /// </summary>
        private object LockandFallback = new object();
        /// <summary>
        /// Both values are passed to BassNet.Registration in Initialize.
        /// </summary>
        private static string enckey = staticstrings.BassNetRegKey();
        private static string encname = staticstrings.companyname();

        /// <summary>
        /// Set by the first CloseGraceful of a session and cleared by Record and StartLiveRecord.
        /// </summary>
        private bool _isrecfallback = false;
        private string _recordfilepath;
        /// <summary>
        /// Snapshot length in seconds; StartCheckRecording waits this value times 1000
        /// milliseconds.
        /// </summary>
        private int _recordquality;
        /// <summary>
        /// When true, StartLiveRecord also starts file recording and StopRecord interrupts the
        /// record thread.
        /// </summary>
        private bool _withliverecord;
        /// <summary>
        /// Loop condition for LiveInfoLoop; StopRecord clears it.
        /// </summary>
        private bool _isRecording;
        private Thread _asyncrecordthread;
        private Thread _asyncliverecordthread;
        /// <summary>
        /// File encoder handle, 0 when none; StartLiveRecord skips starting another file while it
        /// is nonzero.
        /// </summary>
        private int _encoder;
        /// <summary>
        /// Snapshot encoder handle, started and stopped once per StartCheckRecording.
        /// </summary>
        private int _encoder2;
        private byte[] _bytes;
        /// <summary>
        /// Grows with each encoder callback and holds the current snapshot.
        /// </summary>
        private byte[] _mp3bytes;
        /// <summary>
        /// Created with count 0 for each snapshot, so only a timeout or a Release from StopRecord
        /// ends the wait.
        /// </summary>
        private SemaphoreSlim _artsignal;
        /// <summary>
        /// Callbacks handed to native BASS code are kept in fields so the delegates stay reachable
        /// for as long as the native side may call them.
        /// </summary>
        private ASIOPROC _asioprocedure;
        private ASIONOTIFYPROC _outChangeMeth;
        private RECORDPROC _inprocedure;
        private SYNCPROC _liverecordSyncProc;
        private ENCODEPROCEX _livernbBassEncodeProc;
        /// <summary>
        /// Device-failure sync on the recording channel, removed again in StopRecord.
        /// </summary>
        private int _hSyncInsertTitle = 0;
        /// <summary>
        /// False while a snapshot wait is pending; StopRecord releases the semaphore only in that
        /// state.
        /// </summary>
        private bool _isClosed = false;
        /// <summary>
        /// Source channel handle; 0 means no source is open, and Record skips Start when it is
        /// nonzero.
        /// </summary>
        private int _hRecord = 0;

        public bool DisableArtFallback { get; set; } = true;

        public AudioEngine()
        {
            Initialize();

            // Each delegate is created once per engine and reused for every start.
            _asioprocedure = new ASIOPROC(RecordThreadCallBack);
            _liverecordSyncProc = new SYNCPROC(LiveRecordSyncProc);
            _outChangeMeth = new ASIONOTIFYPROC(AsioNotify);
            _inprocedure = new RECORDPROC(Recordingcallback);
            _livernbBassEncodeProc = new ENCODEPROCEX(LivernbBassEncodeProc);


        }
        /// <summary>
        /// An empty url or a non-positive timeOut keeps the earlier setting, while isWindows always
        /// overwrites the live-record flag. Example: after ("/rec", 5, true), a call with ("", 0,
        /// false) returns true, keeps "/rec" and 5 seconds, but turns file recording off for
        /// StartLiveRecord.
        /// </summary>
        public bool BreakConnection(string url, int timeOut, bool isWindows)
        {
            if (!string.IsNullOrEmpty(url))
            {
                _recordfilepath = url;
            }

            if (timeOut > 0)
            {
                _recordquality = timeOut;
            }

            _withliverecord = isWindows;

            if (!string.IsNullOrEmpty(_recordfilepath) && _recordquality > 0)
            {
                return true;
            }
            else
            {
                ConnectionFailedEvent?.Invoke(null, EventArgs.Empty);
                return false;
            }



        }

        private bool Initialize()
        {

            BassNet.Registration(encname, enckey);


            // Get the directory where the assembly is located
            string assemblyLocation = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? AppDomain.CurrentDomain.BaseDirectory;


            // Check for bass.dll or other key DLLs to validate the directory
            bool bassModuleExists = Directory.GetFiles(assemblyLocation).Any(file =>
                                        file.Contains("bass.", StringComparison.InvariantCultureIgnoreCase));


            // If the assembly location isn't valid, search for platform-specific directories
            if (!bassModuleExists)
            {

                // The path becomes base, platformdepdir, a platform folder, then libdir; on an OS
                // matching none of the three branches the platform folder is left out.
                assemblyLocation += System.IO.Path.DirectorySeparatorChar + staticstrings.platformdepdir();


                Architecture osArchitecture = RuntimeInformation.OSArchitecture;
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    if (osArchitecture == Architecture.Arm64)
                    {
                        assemblyLocation += System.IO.Path.DirectorySeparatorChar + staticstrings.platformdeparm64linux();
                    }
                    else
                    {
                        assemblyLocation += System.IO.Path.DirectorySeparatorChar + staticstrings.platformdep64linux();
                    }
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    assemblyLocation += System.IO.Path.DirectorySeparatorChar + staticstrings.platformdepmacos();
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    if (osArchitecture == Architecture.Arm64)
                    {
                        assemblyLocation += System.IO.Path.DirectorySeparatorChar + staticstrings.platformdeparm64windows();
                    }
                    else
                    {
                        assemblyLocation += System.IO.Path.DirectorySeparatorChar + staticstrings.platformdep64windows();
                    }
                }


                // Final fallback to a generic lib folder
                assemblyLocation += System.IO.Path.DirectorySeparatorChar + staticstrings.libdir();


            }

            // Set the directory for loading BASS plugins
            Bass.BASS_PluginLoadDirectory(assemblyLocation);


            // query the BASS, BASSmix, BASSenc and BASSenc_MP3 versions so the libraries are loaded
            Bass.BASS_GetVersion();
            // Each version call makes the matching native library load; the ASIO library is
            // touched only on Windows.
            BassMix.BASS_Mixer_GetVersion();
            BassEnc.BASS_Encode_GetVersion();
            BassEnc_Mp3.BASS_Encode_MP3_GetVersion();
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                BassAsio.BASS_ASIO_GetVersion();
            }


            // setup output
            if (!Bass.BASS_Init(-1, 44100, BASSInit.BASS_DEVICE_DEFAULT, nint.Zero))
            {

                // If that fails, fall back to the "no sound" device
                Bass.BASS_Init(0, 44100, BASSInit.BASS_DEVICE_DEFAULT, nint.Zero);

                // Returns false whether or not the fallback to device 0 succeeded.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens the device chosen by TargetDeviceIndex at 44100 Hz and attaches a device-failure
        /// sync that routes to CloseGraceful.
        /// </summary>
        private bool StartRecording()
        {
            Bass.BASS_RecordInit(Integration.RealTime.TargetDeviceIndex);
            // Starting paused lets the sync be attached before data flows; BASS_ChannelPlay below
            // resumes it.
            _hRecord = Bass.BASS_RecordStart(44100, 0, BASSFlag.BASS_RECORD_PAUSE, _inprocedure, IntPtr.Zero);
            _hSyncInsertTitle = Bass.BASS_ChannelSetSync(_hRecord, BASSSync.BASS_SYNC_DEV_FAIL, 0, _liverecordSyncProc, IntPtr.Zero);
            // A zero handle also makes the play call fail, so either check sends the start through
            // CloseGraceful.
            if (!Bass.BASS_ChannelPlay(_hRecord, false) || _hRecord == 0)
            {
                CloseGraceful();
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// The push stream gets one channel per enabled ASIO channel. Example: CHANNELNUM 0 with
        /// CHANNELNUM2 1 gives 2 channels; with CHANNELNUM2 set to -1 it stays mono. With no
        /// TargetChannel the count is 0 and the enable flag stays false, so the start fails.
        /// </summary>
        private bool StartLooping()
        {
            BassAsio.BASS_ASIO_Free();

            bool isASIOInit = BassAsio.BASS_ASIO_Init(Integration.RealTime.TargetDeviceIndex, BASSASIOInit.BASS_ASIO_THREAD);
            BassAsio.BASS_ASIO_SetDevice(Integration.RealTime.TargetDeviceIndex);

            bool asioEnableChannelsSuccess = false;

            int channels = 0;


            if (Integration.RealTime.TargetChannel != null)
            {
                asioEnableChannelsSuccess = BassAsio.BASS_ASIO_ChannelEnable(Integration.RealTime.TargetChannel.ISINPUTCHANNEL, Integration.RealTime.TargetChannel.CHANNELNUM, _asioprocedure, IntPtr.Zero);
                channels++;
                BassAsio.BASS_ASIO_ChannelSetFormat(Integration.RealTime.TargetChannel.ISINPUTCHANNEL, Integration.RealTime.TargetChannel.CHANNELNUM, BASSASIOFormat.BASS_ASIO_FORMAT_16BIT);

                if (Integration.RealTime.TargetChannel.CHANNELNUM2 != -1)
                {

                    BassAsio.BASS_ASIO_ChannelJoin(Integration.RealTime.TargetChannel.ISINPUTCHANNEL, Integration.RealTime.TargetChannel.CHANNELNUM2, Integration.RealTime.TargetChannel.CHANNELNUM); //joins the second channel to the first
                    channels++;

                }

            }


            // Decode-only stream that RecordThreadCallBack fills with the ASIO samples.
            _hRecord = Bass.BASS_StreamCreatePush(44100, channels, BASSFlag.BASS_STREAM_DECODE, IntPtr.Zero); // create a user stream with count (horizontal) of LEFT/RIGHT channel(vertical)

            BassAsio.BASS_ASIO_SetNotify(_outChangeMeth, IntPtr.Zero);

            bool asioStartSuccess = BassAsio.BASS_ASIO_Start(-1);

            // All four steps must succeed; any failure goes through CloseGraceful.
            if (!isASIOInit || !asioStartSuccess || !asioEnableChannelsSuccess || _hRecord == 0)
            {

                CloseGraceful();
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Chooses the ASIO path when ServiceType contains staticstrings.IsAsioType(), otherwise
        /// the BASS recording device.
        /// </summary>
        private bool Start()
        {

            if (Integration.RealTime.ServiceType.Contains(staticstrings.IsAsioType()))
            {
                bool wasSuccessful = StartLooping();
                if (!wasSuccessful)
                {
                    StopRecord(true);
                }
                return wasSuccessful;
            }
            else
            {
                bool wasSuccessful = StartRecording();
                if (!wasSuccessful)
                {
                    StopRecord(true);
                }
                return wasSuccessful;
            }

        }
        /// <summary>
        /// Takes one snapshot: the MP3 encoder feeds LivernbBassEncodeProc until the wait times out
        /// or StopRecord releases it. Example: with _recordquality at 5 the wait lasts up to 5000
        /// ms. With no open source it returns an empty array at once.
        /// </summary>
        private async Task<byte[]> StartCheckRecording()
        {


            _artsignal = new SemaphoreSlim(0);

            _isClosed = false;

            // Each snapshot starts from an empty array that the encode callback extends.
            _mp3bytes = new byte[0];

            if (Integration.RealTime.TargetDeviceIndex != -1)
            {

                if (_hRecord != 0)
                {
                    // Encoder options come from staticstrings; BASS_ENCODE_AUTOFREE ties the
                    // encoder's lifetime to the source channel.
                    _encoder2 = BassEnc_Mp3.BASS_Encode_MP3_Start(_hRecord, staticstrings.quoteWrappedEmpty(), BASSEncode.BASS_ENCODE_AUTOFREE, _livernbBassEncodeProc, IntPtr.Zero);
                    await _artsignal.WaitAsync(_recordquality * 1000);

                    BassEnc.BASS_Encode_Stop(_encoder2);
                }
            }
            else
            {
                CloseGraceful();
            }

            _artsignal.Dispose();

            // Marks that no wait is pending, so StopRecord no longer releases this semaphore.
            _isClosed = true;

            return _mp3bytes;
        }

        /// <summary>
        /// Writes to root, then a year-month folder, then a timestamped .mp3 file, creating the
        /// folder if needed; both names come from separate DateTime.Now reads.
        /// </summary>
        private void StartRecord()
        {
            string recordfilename = DateTime.Now.ToString(staticstrings.isoDateFile()) + staticstrings.mp3ext();
            string recfolderpath = _recordfilepath + System.IO.Path.DirectorySeparatorChar + DateTime.Now.ToString(staticstrings.dateToYearMonth());

            Directory.CreateDirectory(recfolderpath);
            string encrecorddest = recfolderpath + System.IO.Path.DirectorySeparatorChar + recordfilename;

            if (Integration.RealTime.TargetDeviceIndex != -1)
            {
                if (_hRecord != 0)
                {
                    // Encoding continues inside BASS after this returns; StopLiveRecord or
                    // StopRecord ends it.
                    _encoder = BassEnc_Mp3.BASS_Encode_MP3_StartFile(_hRecord, staticstrings.irelandCBR128(), BASSEncode.BASS_ENCODE_AUTOFREE, encrecorddest);
                }
            }
            else
            {
                CloseGraceful();
            }
        }
        /// <summary>
        /// Pushes each ASIO buffer into the push stream and returns the full length it was given.
        /// </summary>
        private int RecordThreadCallBack(bool buffered, int channelnum, IntPtr buffer, int buflength, IntPtr user) //ASIO channel callback - pushes the incoming samples into the push stream
        {

            Bass.BASS_StreamPutData(_hRecord, buffer, buflength);

            return buflength;
        }
        /// <summary>
        /// Only a reset notification triggers teardown, and it runs on a pool task rather than
        /// inside the ASIO callback.
        /// </summary>
        private void AsioNotify(BASSASIONotify notify, IntPtr user)
        {
            if (BASSASIONotify.BASS_ASIO_NOTIFY_RESET == notify)
            {

                Task.Run(() => CloseGraceful());
            }
        }

        /// <summary>
        /// Returning true keeps the recording running; the encoders read the channel, so the
        /// callback itself ignores the data.
        /// </summary>
        private bool Recordingcallback(int handle, IntPtr channel, int length, IntPtr user)
        {
            return true;
        }

        /// <summary>
        /// Position is the encoder's byte offset, which equals the current array length when no
        /// data is skipped. Example: a first call with 417 bytes at position 0 gives 417 bytes,
        /// then 418 bytes at 417 gives 835.
        /// </summary>
        private void LivernbBassEncodeProc(int handle, int channel, IntPtr buffer, int length, long position, IntPtr user)
        {

            try
            {

                _bytes = new byte[length];
                Marshal.Copy(buffer, _bytes, 0, length);
                Array.Resize(ref _mp3bytes, _mp3bytes.Length + length);
                Array.Copy(_bytes, 0, _mp3bytes, position, length);

            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Device-failure sync; teardown runs on a pool task outside the BASS callback.
        /// </summary>
        private void LiveRecordSyncProc(int Handle, int Channel, int Data, IntPtr User)
        {
            Task.Run(() => CloseGraceful());

        }

        /// <summary>
        /// Reuses an open source and only calls Start when none exists; if Start fails no thread is
        /// launched.
        /// </summary>
        public void Record()
        {

            _isRecording = true;
            _isrecfallback = false;

            if (_hRecord == 0 && !Start())
            {
                return;
            }

            _asyncrecordthread = new Thread(RecordThreadStart);
            _asyncrecordthread.Start();

        }
        /// <summary>
        /// Always calls Start, then launches the snapshot loop and, when file recording is on and
        /// no file encoder exists, the file recording thread.
        /// </summary>
        public void StartLiveRecord()
        {

            _isRecording = true;
            _isrecfallback = false;

            if (!Start())
            {
                return;
            }

            // LiveInfoLoop is async void, so this thread ends at its first await and the loop
            // carries on in pool tasks until _isRecording turns false.
            _asyncliverecordthread = new Thread(LiveInfoLoop);
            _asyncliverecordthread.Start();

            if (_withliverecord && _encoder == 0)
            {
                _asyncrecordthread = new Thread(RecordThreadStart);
                _asyncrecordthread.Start();

            }
        }
        /// <summary>
        /// Stops only the file encoder; the source and the snapshot loop keep running.
        /// </summary>
        public void StopLiveRecord()
        {

            if (_encoder != 0)
            {

                BassEnc.BASS_Encode_Stop(_encoder);
                _encoder = 0;
            }
        }

        /// <summary>
        /// Clearing _isRecording ends LiveInfoLoop after its current pass, and the release ends a
        /// pending snapshot wait early. With nofread false the source stays open, so Record can
        /// reuse it; with true every handle is torn down and reset to 0.
        /// </summary>
        public void StopRecord(bool nofread = true)
        {

            _isRecording = false;

            if (!_isClosed)
            {
                _artsignal?.Release();
            }

            BassEnc.BASS_Encode_Stop(_encoder2);
            _encoder2 = 0;

            if (nofread)
            {

                if (_encoder != 0)
                {
                    BassEnc.BASS_Encode_Stop(_encoder);
                }

                Bass.BASS_ChannelRemoveSync(_hRecord, _hSyncInsertTitle);

                Bass.BASS_ChannelStop(_hRecord);

                if (!Integration.RealTime.ServiceType.Contains(staticstrings.IsAsioType()))
                {
                    Bass.BASS_RecordFree();
                }

                Bass.BASS_StreamFree(_hRecord);

                if (Integration.RealTime.ServiceType.Contains(staticstrings.IsAsioType()))
                {
                    BassAsio.BASS_ASIO_Stop();
                }

                Bass.BASS_Stop();

                // Waits at most 1 ms for the thread, then interrupts it.
                if (_withliverecord && _asyncrecordthread != null)
                {
                    _asyncrecordthread.Join(1);
                    _asyncrecordthread.Interrupt();
                }
                _encoder = 0;
                _hRecord = 0;
            }


            if (_asyncliverecordthread != null)
            {
                _asyncliverecordthread.Join(1);
                _asyncliverecordthread.Interrupt();
            }

        }

        /// <summary>
        /// Each pass lasts about the snapshot length plus one second; with _recordquality at 5 a
        /// snapshot is raised roughly every 6 seconds.
        /// </summary>
        private async void LiveInfoLoop()
        {
            while (_isRecording)
            {
                byte[] livebytes = await StartCheckRecording().ConfigureAwait(false);

                if (livebytes.Length > 128)
                {
                    // Copying the handler first means a subscriber removed between the check and
                    // the call does not leave a null delegate.
                    EventHandler<Integration.LiveInfoEventArgs> handler = LiveInfoEvent;
                    if (handler != null)
                    {
                        Integration.LiveInfoEventArgs args = new Integration.LiveInfoEventArgs();
                        args.Init(livebytes);
                        handler.Invoke(null, args);
                    }
                }

                await Task.Delay(1000);
            }
        }

        /// <summary>
        /// Thread entry that returns once the file encoder is started.
        /// </summary>
        private void RecordThreadStart()
        {
            StartRecord();
        }

        /// <summary>
        /// StopRecord(true) runs while the lock is held, so a second caller waits until teardown
        /// ends and then finds the flag already set.
        /// </summary>
        private void CloseGraceful()
        {

            // Device failure, an ASIO reset and a failed start can all land here, sometimes at
            // once; the flag makes sure only the first of them raises ConnectionFailedEvent and
            // stops the recording. StartLiveRecord and Record clear the flag again.
            lock (LockandFallback)
            {
                if (!_isrecfallback)
                {
                    _isrecfallback = true;
                    ConnectionFailedEvent?.Invoke(null, EventArgs.Empty);
                    StopRecord(true);
                }
            }

        }

        /// <summary>
        /// Runs until the source channel stops, then stops and disposes the meter; it returns at
        /// once when no source is open, and any exception ends monitoring without being raised.
        /// </summary>
        public async void MonitorLevels()
        {
            if (Integration.RealTime.TargetDeviceIndex != -1 && _hRecord != 0)
            {
                try
                {
                    DSP_PeakLevelMeter peakLevelMeter = new DSP_PeakLevelMeter(_hRecord, 0);
                    peakLevelMeter.Start();
                    peakLevelMeter.CalcRMS = true;

                    while (Bass.BASS_ChannelIsActive(_hRecord) == BASSActive.BASS_ACTIVE_PLAYING || Bass.BASS_ChannelIsActive(_hRecord) == BASSActive.BASS_ACTIVE_STALLED)
                    {
                        Bass.BASS_ChannelGetLevel(_hRecord);
                        // Reports the meter's average level and its left-channel level, both in
                        // dBV.
                        LevelUpdateEvent?.Invoke(null, new Integration.LevelUpdateEventArgs(peakLevelMeter.AVG_dBV, peakLevelMeter.LevelL_dBV));
                        await Task.Delay(10);
                    }

                    peakLevelMeter.Stop();
                    peakLevelMeter.Dispose();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Returns the recording flag and computes no level.
        /// </summary>
        public bool GetFFTLevel()
        {
            return _isRecording;
        }


        /// <summary>
        /// Accepts only a directory that already exists; otherwise the previous folder stays and
        /// the result is false.
        /// </summary>
        public bool SetRecordFile(string dir)
        {

            if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
            {

                _recordfilepath = dir;
                return true;
            }

            return false;
        }


    }
}
