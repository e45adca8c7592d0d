/*
 * Records from a chosen capture device into a timestamped WAV file in the voice view model's save
 * folder, capped at one minute. A background task lists capture endpoints, matches them to WaveIn
 * device indices by name prefix and publishes the list on the UI thread. Starting creates a
 * WaveInEvent with a file writer, begins capture and runs a timer loop on another task;
 * DataAvailable writes buffers only while Recording and sets ShowVoice from a loudness estimate.
 * Pausing only changes flags, and resuming restarts the stopwatch. Stop cancels the loop and stops
 * capture, after which RecordingStopped closes the file and device and can start a new recording
 * for restart.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Common.Core;
using System.ComponentModel;
using NAudio.Wave;
using System.Windows;
using System.IO;
using System.Threading;
using GalaSoft.MvvmLight.Messaging;
using NAudio.CoreAudioApi;
using System.Runtime;
using System.Runtime.CompilerServices;
using NetPower.Analysis;

namespace VoiceChanger.ViewModel
{
    public class VoiceRecordViewModel : ViewModelBase
    {
        /// <summary>
        /// Becomes true only when device enumeration matched at least one WaveIn device.
        /// </summary>
        private bool audioIsEnable = false;
        public bool AudioIsEnable
        {
            get { return audioIsEnable; }
            set { Set(ref audioIsEnable, value); }
        }
        public VoiceRecordViewModel()
        {
            // Enumeration runs off the UI thread; its results are handed to the dispatcher at the
            // end.
            Task.Run(() =>
            {
                DeviceChangeAction();
            });
        }
        private ObservableCollection<AudioDeviceViewModel> audioDeviceViewModels;

        public ObservableCollection<AudioDeviceViewModel> AudioDeviceViewModels
        {
            get { return audioDeviceViewModels; }
            set { Set(ref audioDeviceViewModels, value); }
        }
        private AudioDeviceViewModel selectedAudioDevice;

        public AudioDeviceViewModel SelectedAudioDevice
        {
            get { return selectedAudioDevice; }
            set { Set(ref selectedAudioDevice, value); }
        }
        /// <summary>
        /// StartRecord and PauseRecord are kept opposite: the timer loop reads PauseRecord as
        /// "capture is running".
        /// </summary>
        private bool startRecord = true;

        public bool StartRecord
        {
            get { return startRecord; }
            set { Set(ref startRecord, value); }
        }
        private bool pauseRecord = false;

        public bool PauseRecord
        {
            get { return pauseRecord; }
            set { Set(ref pauseRecord, value); }
        }

        private bool showVoice = false;

        public bool ShowVoice
        {
            get { return showVoice; }
            set { Set(ref showVoice, value); }
        }
        /// <summary>
        /// 录音停止回调方法
        /// </summary>
        public Action RecordStop;

        #region 变量定义
        private WaveFileWriter captureWriter;
        private WaveFileWriter speakerWriter;
        /// <summary>
        /// Name only, relative to SaveFolder; CancelCommand deletes the file by this name.
        /// </summary>
        public string captureDeviceFileName;
        private IWaveIn captureDevice;
        /// <summary>
        /// Replaced by each new recording, so Stop cancels only the latest timer loop.
        /// </summary>
        private CancellationTokenSource cancellationToken;
        private TimeSpan recordTime = TimeSpan.Zero;

        public TimeSpan RecordTime
        {
            get { return recordTime; }
            set { Set(ref recordTime, value); }
        }
        private Stopwatch stopwatch;
        /// <summary>
        /// NotRecording goes to Recording on start, Recording to Paused on pause, Paused back to
        /// Recording on start, and any state to NotRecording in OnRecordingStopped.
        /// </summary>
        private RecorderState recorderState = RecorderState.NotRecording;
        /// <summary>
        /// Set by restart while a capture is active, then consumed by OnRecordingStopped to start
        /// again.
        /// </summary>
        private bool reStartRecord = false;
        #endregion
        /// <summary>
        /// 设备监听事件
        /// </summary>
        public void DeviceChangeAction()
        {
            List<AudioDeviceViewModel> audioDevices = new List<AudioDeviceViewModel>();
            var devEnum = new MMDeviceEnumerator();
            // DeviceState.All also lists disabled and unplugged endpoints; each is kept only if
            // some WaveIn product name is a prefix of its friendly name, and one endpoint can
            // match several indices and so add several entries.
            foreach (var endpoint in devEnum.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.All))
            {
                // An exception on one endpoint skips the rest of it and moves on to the next.
                try
                {
                    for (int i = 0; i < NAudio.Wave.WaveInEvent.DeviceCount; i++)
                    {
                        var caps = NAudio.Wave.WaveInEvent.GetCapabilities(i);
                        if (endpoint.FriendlyName.StartsWith(caps.ProductName))
                        {
                            AudioDeviceViewModel audioDevice = new AudioDeviceViewModel();
                            audioDevice.ThisDevice = endpoint;
                            audioDevice.Description = endpoint.FriendlyName;
                            audioDevice.Index = i;
                            audioDevices.Add(audioDevice);
                        }
                    }

                }
                catch (Exception)
                {
                }
            }

            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // With no match a placeholder entry holding localized text and no device is added,
                // so the list is never empty; its Index stays 0.
                if (audioDevices.Count == 0)
                {
                    AudioDeviceViewModel audio = new AudioDeviceViewModel();
                    audio.Description = LanguageHelper.GetValue("NullCaptureDevice");
                    AudioIsEnable = false;
                    SelectedAudioDevice = audio;
                    audioDevices.Add(audio);
                }
                else
                {
                    AudioIsEnable = true;
                    SelectedAudioDevice = audioDevices[0];
                }
                AudioDeviceViewModels = new ObservableCollection<AudioDeviceViewModel>(audioDevices);
            });
        }
        /// <summary>
        /// 开始录制
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand StartRecordCommand
        {
            get => new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                AnalysisManager.ReportCustomEvent("Start_Recording", null);
                StartRecord = false;
                PauseRecord = true;
                // Resuming reuses the device, file and timer loop that are still running, and only
                // restarts the stopwatch.
                if (recorderState == RecorderState.Paused)
                {
                    stopwatch.Start();
                    recorderState = RecorderState.Recording;
                }
                else
                {
                    CreateWaveInDevice();
                    // Device creation failed, so no file is created and the start button comes back.
                    if (captureDevice == null)
                    {
                        StartRecord = true;
                        PauseRecord = false;
                        return;
                    }
                    try
                    {
                        captureDeviceFileName = GetFileName();
                        // Uses the loopback mix format set on the device; two starts within the
                        // same second produce the same file name.
                        captureWriter = new WaveFileWriter(Path.Combine(App.Locator.Voice.SaveFolder, captureDeviceFileName), captureDevice.WaveFormat);
                        // The writer exists before capture starts, and the state becomes Recording
                        // only afterwards, so earlier buffers are dropped by OnDataAvailable.
                        StartRecording();
                        recorderState = RecorderState.Recording;
                        Task.Run(() =>
                        {
                            StartAction();
                        });
                    }
                    catch (Exception ex)
                    {

                        // On failure, capture is stopped, the writer reference dropped and the
                        // start button brought back before the error is shown.
                        Stop();
                        captureWriter = null;
                        StartRecord = true;
                        PauseRecord = false;
                        MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace);
                    }
                }
            });
        }
        private void StartRecording()
        {
            try
            {
                captureDevice?.StartRecording();
            }
            catch (Exception ex)
            {
                // The device never started, so no RecordingStopped closes the file: it is closed here.
                captureWriter?.Dispose();
                captureWriter = null;
                Stop();
                // The start command shows the error, and neither records the state nor starts
                // the timer.
                throw;
            }
        }
        private void Stop()
        {
            try
            {
                // StopRecording leads to RecordingStopped, which closes the file and device; the
                // cancel ends the timer loop.
                captureDevice?.StopRecording();
                cancellationToken?.Cancel();
            }
            catch (Exception ex)
            {
                captureWriter = null;
            }
        }
        /// <summary>
        /// 暂停录制
        /// </summary>
        private void Pause()
        {
            // Capture keeps running: OnDataAvailable discards buffers while Paused, and the timer
            // loop stops the stopwatch once it sees PauseRecord false.
            StartRecord = true;
            PauseRecord = false;
            recorderState = RecorderState.Paused;
        }
        private string GetFileName()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ".wav";
        }

        private void CreateWaveInDevice()
        {
            try
            {
                // The placeholder entry yields device 0 here.
                captureDevice = new WaveInEvent { DeviceNumber = SelectedAudioDevice.Index };
                // Asks WaveIn to record in the mix format reported by a loopback capture of the
                // default output device, which is released once read.
                using (var loopback = new WasapiLoopbackCapture())
                {
                    captureDevice.WaveFormat = loopback.WaveFormat;
                }
                captureDevice.DataAvailable += OnDataAvailable;
                captureDevice.RecordingStopped += OnRecordingStopped;
            }
            catch
            {
                // Any failure leaves captureDevice null, which the start command checks before
                // creating a file.
                captureDevice = null;
            }
        }

        private void OnRecordingStopped(object sender, StoppedEventArgs e)
        {
            // Disposing the writer writes the final lengths into the WAV header. Nulling both
            // fields and leaving the paused state means the next start creates a new device and
            // file.
            captureWriter?.Dispose();
            captureWriter = null;
            captureDevice?.Dispose();
            captureDevice = null;
            recorderState = RecorderState.NotRecording;
            if (reStartRecord)
            {
                reStartRecord = false;
                // Re-enters the start path with a fresh device, file and timer loop.
                StartRecordCommand.Execute(null);
            }
        }
        private void OnDataAvailable(object sender, WaveInEventArgs e)
        {
            try
            {
                if (recorderState == RecorderState.Recording)
                {
                    captureWriter.Write(e.Buffer, 0, e.BytesRecorded);
                    long total = 0;
                    // Treats each byte as a value from 0 to 255 and sums their squares; the mean
                    // square below is turned into decibels.
                    for (int i = 0; i < e.BytesRecorded; i++)//for循环是求和
                    {
                        total += e.Buffer[i] * e.Buffer[i];
                    }
                    double amplitude = (double)total / e.BytesRecorded;
                    double decibel = 10 * Math.Log10(amplitude);
                    // Example: bytes all 200 give 40000, about 46 dB, so ShowVoice is true; bytes
                    // all 100 give 40 dB and false. An empty buffer gives NaN, which compares
                    // false.
                    if (decibel > 43)
                    {
                        ShowVoice = true;
                    }
                    else
                    {
                        ShowVoice = false;
                    }

                }
            }
            catch (Exception ex)
            {

            }
        }
        private void StartAction()
        {
            try
            {
                stopwatch = new Stopwatch();
                stopwatch.Start();
                cancellationToken = new CancellationTokenSource();
                // A new recording replaces both fields while this loop may still sleep, so the loop
                // ends on its own token and stops its own stopwatch.
                var token = cancellationToken;
                var watch = stopwatch;
                while (!token.IsCancellationRequested)
                {
                    // Ends the loop once the stopwatch passes one minute.
                    if (stopwatch.ElapsedMilliseconds >= (60 * 1000))
                    {
                        break;
                    }

                    // While running, RecordTime is refreshed on the UI thread about every 500 ms.
                    if (PauseRecord)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            RecordTime = stopwatch.Elapsed;
                            var seconds = (int)RecordTime.TotalSeconds;
                            // Ticks are 500 ms apart, so the 59-second mark is always seen before
                            // the 60-second break; RecordStop must be assigned by then.
                            if (seconds == 59)
                            {
                                Stop();
                                RecordStop.Invoke();
                            }
                        });
                    }
                    else
                    {
                        // While paused the stopwatch is halted, so paused time is not counted;
                        // resuming starts it again.
                        stopwatch.Stop();
                    }
                    Thread.Sleep(500);
                }
                watch.Stop();
            }
            catch (Exception ex)
            {
                // On failure the open writers are closed so the file is not left locked.
                captureWriter?.Dispose();
                captureWriter = null;
                speakerWriter?.Dispose();
                speakerWriter = null;
            }
        }
        /// <summary>
        /// 暂停录制
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand PauseRecordCommand
        {
            get => new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                Pause();
            }, false);
        }
        /// <summary>
        /// 重录
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand ReStartRecordCommand
        {
            get => new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                // Stops the current capture, then starts a new recording with its own device, file
                // and timer loop: at once when nothing is capturing, else once RecordingStopped has
                // closed the old file and device.
                reStartRecord = recorderState != RecorderState.NotRecording;
                Stop();
                if (!reStartRecord)
                {
                    StartRecordCommand.Execute(null);
                }
            }, false);
        }
        /// <summary>
        /// 取消录制
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand CancelCommand
        {
            get => new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                Stop();
                // Deletes the file only if some time was recorded, waiting 100 ms first so the
                // stop can close the file.
                if (RecordTime != TimeSpan.Zero)
                {
                    Task.Run(() =>
                    {
                        Thread.Sleep(100);
                        File.Delete(Path.Combine(App.Locator.Voice.SaveFolder, captureDeviceFileName));
                    });
                }

            }, false);
        }
        /// <summary>
        /// 确认录制录音结束
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand ConfirmCommand
        {
            get => new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                AnalysisManager.ReportCustomEvent("Stop_Recording", null);
                // Stopping leads OnRecordingStopped to finish the WAV header, which keeps the
                // file.
                Stop();
            }, false);
        }
    }
    /// <summary>
    /// One entry in the device list: Index is the WaveIn device number and ThisDevice the matched
    /// endpoint, null for the placeholder.
    /// </summary>
    public class AudioDeviceViewModel : ViewModelBase
    {
        string description;
        public int Index { get; set; }
        public string Description
        {
            get { return description; }
            set { description = value; RaisePropertyChanged(() => this.Description); }
        }
        public MMDevice ThisDevice { get; set; }
    }
}
