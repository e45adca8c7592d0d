/*
 * Drives a voice-changing screen. Audio comes from a picked or dropped .mp3/.wav file or from a
 * recording in SaveFolder, and plays through an AudioPlaybackGraph built on a shared EffectChain.
 * Each preset command stores a voice choice in voiceEnum. It builds a SuperPitch and a Delay
 * effect and their EffectSlider controls on first use, starts playback and then writes fixed
 * slider values; any slider change re-derives both effects. Converting needs an online login:
 * Changer reads the source with NAudio's AudioFileReader on a worker thread, passes each block
 * through Process, writes a new WAV file and labels it with the encrypted user name, while a modal
 * waiting dialog blocks the UI thread. The IsVoiceDefault, IsRecording and IsAudioReader flags
 * record which source is active, and the save folder is kept between runs in a small file in the
 * user's documents folder.
 */
using EasyPay;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using NAudio.Wave;
using TorlaVex.Analysis;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using VoiceChanger.Help;
using VoiceChanger.View;
using VoiceCore;
using VoiceCore.Audio;
using VoiceCore.Effects;

namespace VoiceChanger.ViewModel
{
    /// <summary>
    /// One playback graph and one effect chain live as long as the view model, and the two effects
    /// inside the chain are created at most once; every command below works on these shared
    /// objects.
    /// </summary>
    public class VoiceViewModel : ViewModelBase
    {
        /// <summary>
        /// Last chosen preset. Changer refuses to convert while this is still DefaultVoice, and
        /// adding, dropping or recording a file resets it to that value.
        /// </summary>
        private VoiceEnum voiceEnum = VoiceEnum.DefaultVoice;
        /// <summary>
        /// Start state with no source yet. InitEffect does nothing until AudioReader or AudioRecord
        /// clears this flag.
        /// </summary>
        private bool isVoiceDefault = true;
        private bool login = false;
        private bool isNoEnable = false;
        private bool isRecording = false;
        private bool isAudioReader = false;
        /// <summary>
        /// State for the waiting dialog: Changer sets waiting and not-success before converting,
        /// then flips both once the output file is written.
        /// </summary>
        private bool isChangerWaiting = true;
        private bool isChangerSuccess = false;

        /// <summary>
        /// Path of the file that remembers SaveFolder across runs. SelectedFolderCommand writes it
        /// and the constructor reads it.
        /// </summary>
        private String binaryFilePath;
        private CancellationTokenSource cancellationToken;
        private Stopwatch stopwatch;

        /// <summary>
        /// Takes the same chain that InitEffect fills and Process walks. Its outStream format also
        /// decides how Process splits channels.
        /// </summary>
        private AudioPlaybackGraph audioPlaybackGraph;
        private EffectChain effects;
        /// <summary>
        /// Both stay null until the first preset command runs on a loaded source. A non-null
        /// superPitch is the sign that the effects and sliders already exist.
        /// </summary>
        private SuperPitch superPitch;
        private Delay delay;
        /// <summary>
        /// Filled once in InitEffect, pitch sliders first and delay sliders after; WriteParameters
        /// depends on that order for its fixed indices.
        /// </summary>
        private ObservableCollection<EffectSlider> effectSliders;

        /// <summary>
        /// Folder for recordings and converted output. Together with SaveFileName it forms the
        /// recording path that InitEffect, SaveCommand and OpenFileCommand use.
        /// </summary>
        private String saveFolder;
        private string saveFileName;
        private AudioInfo audioInfo;


        private Visibility openVipBtnVisibility = Visibility.Visible;

        /// <summary>
        /// The chain must exist before the graph that receives it, and the slider collection before
        /// InitEffect can fill it. The account handlers are attached here and are not detached
        /// anywhere in this class.
        /// </summary>
        public VoiceViewModel()
        {
            effects = new EffectChain();
            audioPlaybackGraph = new AudioPlaybackGraph(effects);
            effectSliders = new ObservableCollection<EffectSlider>();

            // Set up files
            binaryFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "VoiceChanger.dat");

            UserAccountHelper.DefaultAccount.CurrentLoginStatusChanged += DefaultAccount_CurrentLoginStatusChanged;
            UserAccountHelper.DefaultAccount.CurrentPrivilegeStatusChanged += DefaultAccount_CurrentPrivilegeStatusChanged;
            // A stored folder wins. With no stored file the user's Music folder is the default,
            // and the stored path is not checked for existence here.
            var binaryFile = Common.Core.OpenFileHelper.Load(binaryFilePath);
            if (binaryFile != null)
            {
                SaveFolder = binaryFile.Path;
            }
            else
            {
                SaveFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
            }
        }

        public bool IsVoiceDefault
        {
            get => isVoiceDefault;
            set => Set(ref isVoiceDefault, value);
        }

        /// <summary>
        /// Has only a private auto setter and no Set call, so both account handlers raise its
        /// change notification by hand.
        /// </summary>
        public bool IsVIP
        {
            get;
            private set;
        }

        public bool Login
        {
            get => login;
            set => Set(ref login, value);
        }

        public bool IsNoEnable
        {
            get => isNoEnable;
            set => Set(ref isNoEnable, value);
        }

        public bool IsRecording
        {
            get => isRecording;
            set => Set(ref isRecording, value);
        }

        public bool IsAudioReader
        {
            get => isAudioReader;
            set => Set(ref isAudioReader, value);
        }

        public String SaveFolder
        {
            get => saveFolder;
            set => Set(ref saveFolder, value);
        }

        public String SaveFileName
        {
            get => saveFileName;
            set => Set(ref saveFileName, value);
        }

        public bool IsChangerWaiting
        {
            get => isChangerWaiting;
            set => Set(ref isChangerWaiting, value);
        }

        public bool IsChangerSuccess
        {
            get => isChangerSuccess;
            set => Set(ref isChangerSuccess, value);
        }

        public Visibility OpenVipBtnVisibility
        {
            get => openVipBtnVisibility;
            set => Set(ref openVipBtnVisibility, value);
        }

        private void DefaultAccount_CurrentLoginStatusChanged(LoginStatus obj)
        {
            // Invoke runs the block synchronously on the UI thread, so bound properties change on
            // the thread that owns the view. A null User counts as logged out and not VIP.
            Application.Current.Dispatcher.Invoke(() =>
            {
                IsVIP = UserAccountHelper.DefaultAccount.User != null && UserAccountHelper.DefaultAccount.User.IsVIP;
                RaisePropertyChanged(() => IsVIP);
                Login = UserAccountHelper.DefaultAccount.User != null;

                if (IsVIP)
                {
                    OpenVipBtnVisibility = Visibility.Collapsed;
                }
                else
                {
                    OpenVipBtnVisibility = Visibility.Visible;
                }
                RaisePropertyChanged(nameof(OpenVipBtnVisibility));
            });
        }
        /// <summary>
        /// Refreshes VIP and login the same way the login handler does, but leaves
        /// OpenVipBtnVisibility unchanged.
        /// </summary>
        private void DefaultAccount_CurrentPrivilegeStatusChanged(PrivilegeStatus obj)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                IsVIP = UserAccountHelper.DefaultAccount.User != null && UserAccountHelper.DefaultAccount.User.IsVIP;
                RaisePropertyChanged(() => IsVIP);
                Login = UserAccountHelper.DefaultAccount.User != null;
            });
        }

        public AudioInfo AudioInfo
        {
            get => audioInfo;
            set => Set(ref audioInfo, value);
        }

        /// <summary>
        /// Each get returns a fresh RelayCommand. All state lives in the view model's fields, so
        /// nothing is lost between instances.
        /// </summary>
        public RelayCommand AddAudioFileCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    AnalysisManager.ReportCustomEvent("OpenFile");
                    voiceEnum = VoiceEnum.DefaultVoice;
                    OpenFile();
                });
            }
        }

        /// <summary>
        /// Makes two passes over the dropped paths. The first shows one reminder if any path has
        /// another extension. The second loads only the first path that is .mp3 or .wav, compared
        /// in lower case, and at most 2147483648 bytes (2 GiB). Dropping a.txt and b.WAV shows the
        /// reminder once and then loads b.WAV.
        /// </summary>
        public RelayCommand<DragEventArgs> DropAddFileCmd
        {
            get
            {
                return new RelayCommand<DragEventArgs>(arg =>
                {
                    voiceEnum = VoiceEnum.DefaultVoice;
                    string[] fileFilters = new string[] { ".mp3", ".wav" };
                    // Drops that carry no file list are ignored before any dialog appears.
                    if (!arg.Data.GetDataPresent(DataFormats.FileDrop)) return;                    
                    var files = (string[])arg.Data.GetData(DataFormats.FileDrop);
                    foreach(var item in files)
                    {
                        FileInfo info = new FileInfo(item);
                        if (!fileFilters.Contains(info.Extension.ToLower()))
                        {
                            Remind remind = new Remind(Common.Core.LanguageHelper.GetValue("RemindText"));
                            // The main window is made topmost only while the modal reminder is
                            // open, then restored.
                            Application.Current.MainWindow.Topmost = true;
                            remind.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            remind.Owner = Application.Current.MainWindow;
                            remind.ShowDialog();
                            Application.Current.MainWindow.Topmost = false;
                            break;
                        }
                    }
                    if (files.Length > 0)
                    {
                        for (int i = 0; i < files.Count(); i++)
                        {
                            FileInfo info = new FileInfo(files[i]);
                            if (fileFilters.Contains(info.Extension.ToLower()) && info.Length <= 2147483648)
                            {
                                AudioInfo = new AudioInfo
                                {
                                    FileName = info.Name,
                                    FilePath = info.FullName
                                };
                                // Current playback is stopped before its file is replaced.
                                // LoadFile then works on the graph the constructor created.
                                audioPlaybackGraph?.Stop();
                                audioPlaybackGraph.LoadFile(info.FullName);
                                // Switches to the file-reader state, so later preset commands play
                                // this file.
                                AudioReader();
                                break;
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Only one file can be picked. A cancelled dialog leaves the current file, the state flags
        /// and playback untouched.
        /// </summary>
        private void OpenFile()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Supported Files (*.mp3;*.wav)|*.mp3;*.wav";
            openFileDialog.Multiselect = false;

            if (openFileDialog.ShowDialog() == true)
            {
                AudioInfo = new AudioInfo
                {
                    FileName = openFileDialog.SafeFileName,
                    FilePath = openFileDialog.FileName
                };
                audioPlaybackGraph?.Stop();

                audioPlaybackGraph.LoadFile(openFileDialog.FileName);
                AudioReader();
            }
        }

        /// <summary>
        /// Unlike AddAudioFileCommand it keeps voiceEnum, so the preset chosen earlier still counts
        /// for Changer.
        /// </summary>
        public RelayCommand ReSelectedFileCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    OpenFile();  
                });
            }
        }

        public RelayCommand ReturnCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    audioPlaybackGraph?.Stop();
                    Return();
                });
            }
        }

        public RelayCommand AudioRecordCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Record();
                });
            }
        }

        /// <summary>
        /// Opens the recorder at the main window's size. On confirm it switches to recording state
        /// before storing the file name. On cancel only voiceEnum is reset.
        /// </summary>
        private void Record()
        {
            VoiceRecord voiceRecord = new VoiceRecord();
            voiceRecord.Width = Application.Current.MainWindow.ActualWidth;
            voiceRecord.Height = Application.Current.MainWindow.ActualHeight;
            voiceRecord.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            voiceRecord.Owner = Application.Current.MainWindow;
            // The recording is expected at SaveFolder plus voiceRecord.FileName. The load waits
            // 500 ms on a worker thread, then opens it on the UI thread that plays the graph.
            if (voiceRecord.ShowDialog() == true)
            {
                AudioRecord();
                SaveFileName = voiceRecord.FileName;
                Task.Run(async () =>
                {
                    await Task.Delay(500);
                    Application.Current.Dispatcher.Invoke(() => audioPlaybackGraph?.LoadFile(Path.Combine(SaveFolder, SaveFileName)));
                });
            }
            voiceEnum = VoiceEnum.DefaultVoice;
        }

        /// <summary>
        /// Goes back to the start state and sends a null payload under the CancelReturn token to
        /// any registered receiver.
        /// </summary>
        private void Return()
        {
            IsVoiceDefault = true;
            IsRecording = false;
            IsAudioReader = false;
            Messenger.Default.Send<object>(null, "CancelReturn");
        }

        /// <summary>
        /// After each of these helpers exactly one of the three state flags is true. Setting
        /// IsVoiceDefault to false is what lets InitEffect run.
        /// </summary>
        private void AudioReader()
        {
            IsVoiceDefault = false;
            IsRecording = false;
            IsAudioReader = true;
        }

        private void AudioRecord()
        {
            IsVoiceDefault = false;
            IsRecording = true;
            IsAudioReader = false;
        }

        /// <summary>
        /// Writes fixed positions in effectSliders: 1, 3 to 6 and 8 to 12. Positions 0, 2 and 7
        /// keep their values. At least 13 sliders must exist, so this is only called from
        /// InitEffect's action, after the sliders are built.
        /// </summary>
        private void WriteParameters(float cents,float ms1,float ms2,float dB1,float dB2,float ms3,float dB3,float dB4, float dB5, float dB6)
        {
            effectSliders[1].SliderValue = cents;
            effectSliders[3].SliderValue = ms1;
            effectSliders[4].SliderValue = ms2;
            effectSliders[5].SliderValue = dB1;
            effectSliders[6].SliderValue = dB2;
            effectSliders[8].SliderValue = ms3;
            effectSliders[9].SliderValue = dB3;
            effectSliders[10].SliderValue = dB4;
            effectSliders[11].SliderValue = dB5;
            effectSliders[12].SliderValue = dB6;
        }

        /// <summary>
        /// Every preset command follows one pattern: store the voice choice, let InitEffect build
        /// the effects if needed and start playback, then push ten slider values. PlayVoice3, for
        /// example, writes -4.00 to position 1 where this default preset writes 0.00, and its other
        /// nine values match the default.
        /// </summary>
        public RelayCommand DefaultPlayCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    voiceEnum = VoiceEnum.DefaultVoice;
                    // The values are applied only if InitEffect reaches the action. On the start
                    // screen, or after a failed load, the sliders keep their old values.
                    InitEffect(() =>
                    {
                        WriteParameters(0.00f, 50.00f, 20.00f, 0.00f, -120.00f, 0.00f, -5.00f, 0.00f, -6.00f, 0.00f);
                    });
                });
            }
        }
        /// <summary>
        /// Seven of the ten values differ from the default: position 1 gets 10, positions 3 and 4
        /// get 100 and 10, position 8 gets 30, and positions 9 to 11 get -1, 1 and -50.
        /// </summary>
        public RelayCommand PlayVoice1Command
        {
            get
            {
                return new RelayCommand(() =>
                {
                    voiceEnum = VoiceEnum.Minions;
                    InitEffect(() =>
                    {
                        WriteParameters(10.00f, 100.00f, 10.00f, 0.00f, -120.00f, 30.00f, -1.00f, 1.00f, -50.00f, 0.00f);
                    });
                });
            }
        }
        public RelayCommand PlayVoice2Command
        {
            get
            {
                return new RelayCommand(() =>
                {
                    voiceEnum = VoiceEnum.BoyVoice2;
                    InitEffect(() =>
                    {
                        WriteParameters(3.00f, 50.00f, 20.00f, 0.00f, -120.00f, 0.00f, -5.00f, 0.00f, -6.00f, 0.00f);
                    });
                });
            }
        }
        public RelayCommand PlayVoice3Command
        {
            get
            {
                return new RelayCommand(() =>
                {
                    voiceEnum = VoiceEnum.GirlVoice1;
                    InitEffect(() =>
                    {
                        WriteParameters(-4.00f, 50.00f, 20.00f, 0.00f, -120.00f, 0.00f, -5.00f, 0.00f, -6.00f, 0.00f);
                    });
                });
            }
        }
        public RelayCommand PlayVoice4Command
        {
            get
            {
                return new RelayCommand(() =>
                {
                    voiceEnum = VoiceEnum.GirlVoice2;
                    InitEffect(() =>
                    {
                        WriteParameters(2.00f, 50.00f, 20.00f, 0.00f, -120.00f, 50.00f, -5.00f, 0.00f, -6.00f, 0.00f);
                    });
                });
            }
        }
        /// <summary>
        /// This and every later preset store GirlVoice3. Changer only checks that voiceEnum is not
        /// DefaultVoice, so the presets differ only in the slider values they write.
        /// </summary>
        public RelayCommand PlayVoice5Command
        {
            get
            {
                return new RelayCommand(() =>
                {
                    voiceEnum = VoiceEnum.GirlVoice3;
                    InitEffect(() =>
                    {
                        // Position 8 gets 1000 here, the largest value any preset writes there.
                        WriteParameters(0.00f, 50.00f, 20.00f, 0.00f, -120.00f, 1000.00f, -5.00f, 0.00f, -6.00f, 0.00f);
                    });
                });
            }
        }
        public RelayCommand PlayVoice6Command
        {
            get
            {
                return new RelayCommand(() =>
                {
                    voiceEnum = VoiceEnum.GirlVoice3;
                    InitEffect(() =>
                    {
                        WriteParameters(-2.50f, 50.00f, 20.00f, 0.00f, -120.00f, 0.00f, -5.00f, 0.00f, -6.00f, 0.00f);
                    });
                });
            }
        }
        public RelayCommand PlayVoice7Command
        {
            get
            {
                return new RelayCommand(() =>
                {
                    voiceEnum = VoiceEnum.GirlVoice3;
                    InitEffect(() =>
                    {
                        WriteParameters(-1.20f, 50.00f, 20.00f, 0.00f, -120.00f, 0.00f, -5.00f, 0.00f, -6.00f, 0.00f);
                    });
                });
            }
        }
        public RelayCommand PlayVoice8Command
        {
            get
            {
                return new RelayCommand(() =>
                {
                    voiceEnum = VoiceEnum.GirlVoice3;
                    InitEffect(() =>
                    {
                        WriteParameters(1.00f, 50.00f, 20.00f, 0.00f, -120.00f, 100.00f, -5.00f, 0.00f, -6.00f, 0.00f);
                    });
                });
            }
        }
        public RelayCommand PlayVoice9Command
        {
            get
            {
                return new RelayCommand(() =>
                {
                    voiceEnum = VoiceEnum.GirlVoice3;
                    InitEffect(() =>
                    {
                        WriteParameters(-7.00f, 50.00f, 20.00f, 0.00f, -120.00f, 0.00f, -5.00f, 0.00f, -6.00f, 0.00f);
                    });
                });
            }
        }
        public RelayCommand PlayVoice10Command
        {
            get
            {
                return new RelayCommand(() =>
                {
                    voiceEnum = VoiceEnum.GirlVoice3;
                    InitEffect(() =>
                    {
                        // One of the two presets that change position 5, to -10 here; all the
                        // others leave it at 0.
                        WriteParameters(3.00f, 100.00f, 40.00f, -10.00f, -120.00f, 0.00f, -5.00f, 0.00f, -6.00f, 0.00f);
                    });
                });
            }
        }
        public RelayCommand PlayVoice11Command
        {
            get
            {
                return new RelayCommand(() =>
                {
                    voiceEnum = VoiceEnum.GirlVoice3;
                    InitEffect(() =>
                    {
                        WriteParameters(6.00f, 50.00f, 20.00f, 0.00f, -120.00f, 0.00f, -5.00f, 0.00f, -6.00f, 0.00f);
                    });
                });
            }
        }
        public RelayCommand PlayVoice12Command
        {
            get
            {
                return new RelayCommand(() =>
                {
                    voiceEnum = VoiceEnum.GirlVoice3;
                    InitEffect(() =>
                    {
                        // Also changes the last two positions, 11 and 12, to 5 and 1.
                        WriteParameters(8.00f, 50.00f, 20.00f, 0.00f, -120.00f, 20.00f, -5.00f, 0.00f, 5.00f, 1.00f);
                    });
                });
            }
        }
        public RelayCommand PlayVoice13Command
        {
            get
            {
                return new RelayCommand(() =>
                {
                    voiceEnum = VoiceEnum.GirlVoice3;
                    InitEffect(() =>
                    {
                        WriteParameters(0.00f, 50.00f, 20.00f, 0.00f, -120.00f, 50.00f, -5.00f, 0.00f, -6.00f, 0.00f);
                    });
                });
            }
        }
        public RelayCommand PlayVoice14Command
        {
            get
            {
                return new RelayCommand(() =>
                {
                    voiceEnum = VoiceEnum.GirlVoice3;
                    InitEffect(() =>
                    {
                        // Sets positions 11 and 12 to 0 and -5.
                        WriteParameters(3.00f, 50.00f, 20.00f, 0.00f, -120.00f, 5.00f, -5.00f, 0.00f, 0.00f, -5.00f);
                    });
                });
            }
        }
        public RelayCommand PlayVoice15Command
        {
            get
            {
                return new RelayCommand(() =>
                {
                    voiceEnum = VoiceEnum.GirlVoice3;
                    InitEffect(() =>
                    {
                        // The only preset that moves position 6, to -100 instead of -120. It also
                        // sets position 5 to 1 and position 3 to 100.
                        WriteParameters(2.50f, 100.00f, 20.00f, 1.00f, -100.00f, 0.00f, -5.00f, 0.00f, -6.00f, 0.00f);
                    });
                });
            }
        }
        public RelayCommand PlayVoice16Command
        {
            get
            {
                return new RelayCommand(() =>
                {
                    voiceEnum = VoiceEnum.GirlVoice3;
                    InitEffect(() =>
                    {
                        WriteParameters(0.00f, 50.00f, 20.00f, 0.00f, -120.00f, 40.00f, -5.00f, 0.00f, 5.00f, 1.00f);
                    });
                });
            }
        }
        /// <summary>
        /// Returns at once while IsVoiceDefault is true. On the first real call it builds
        /// SuperPitch and Delay, adds them to the chain in that order and wraps each of their
        /// sliders in an EffectSlider.
        /// </summary>
        private void InitEffect(Action action)
        {
            if (!IsVoiceDefault)
            {
                // superPitch is never reset to null, so the effects and sliders are added only
                // once.
                if (superPitch == null)
                {
                    superPitch = new SuperPitch();
                    delay = new Delay();
                    // Add effects to the chain
                    effects.Add(superPitch);
                    effects.Add(delay);
                    // Create visual controls for the effect parameters and add it to the effect controls
                    foreach (var item in superPitch.Sliders)
                    {
                        EffectSlider effectSlider = new EffectSlider();
                        effectSlider.Initialize(item);
                        effectSlider.ValueChanged += OnSliderValueChanged;
                        effectSliders.Add(effectSlider);
                    }

                    foreach (var item in delay.Sliders)
                    {
                        EffectSlider effectSlider = new EffectSlider();
                        effectSlider.Initialize(item);
                        effectSlider.ValueChanged += OnSliderValueChanged;
                        effectSliders.Add(effectSlider);
                    }
                }
                // If no file is loaded yet, it falls back to the recording path. If that load
                // throws, it returns quietly and neither plays nor applies the preset.
                if (!audioPlaybackGraph.FileLoaded)
                {
                    try
                    {
                        audioPlaybackGraph.LoadFile(Path.Combine(SaveFolder, SaveFileName));
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
                // Playback starts before the action writes the slider values.
                audioPlaybackGraph.Play();
                action?.Invoke();
            }
        }

        /// <summary>
        /// One handler serves every slider, so any single change recomputes both effects.
        /// </summary>
        private void OnSliderValueChanged()
        {
            superPitch.SliderChanged();
            delay.SliderChanged();
        }

        /// <summary>
        /// Stops playback and goes back to the start state before opening the recorder again. If
        /// the recorder is cancelled, the start state remains.
        /// </summary>
        public RelayCommand ReStartRecordCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    audioPlaybackGraph?.Stop();
                    Return();
                    Record();
                });
            }
        }

        /// <summary>
        /// The chosen folder is created if missing, becomes SaveFolder and is written to
        /// binaryFilePath, which the constructor reads on the next start.
        /// </summary>
        public RelayCommand SelectedFolderCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    System.Windows.Forms.FolderBrowserDialog folder = new System.Windows.Forms.FolderBrowserDialog();
                    if (folder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        if (!Directory.Exists(folder.SelectedPath))
                            Directory.CreateDirectory(folder.SelectedPath);
                        SaveFolder = folder.SelectedPath;
                        Common.Core.OpenFileHelper.Save(binaryFilePath, new Common.Core.BinaryFile()
                        {
                            Path = SaveFolder,
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Opens the location of the active source: the recording path while recording, or the
        /// opened file's path while reading a file.
        /// </summary>
        public RelayCommand OpenFileCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    var loadFile = string.Empty;
                    if (IsRecording)
                        loadFile = Path.Combine(SaveFolder, SaveFileName);
                    else if (IsAudioReader)
                        loadFile = AudioInfo.FilePath;

                    Common.Core.OpenFileHelper.OpenFileLocation(loadFile);
                });
            }
        }

        /// <summary>
        /// Converts the recording at SaveFolder plus SaveFileName, not AudioInfo's file, then
        /// labels that recording; Changer labels its own output separately.
        /// </summary>
        public RelayCommand SaveCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    AnalysisManager.ReportCustomEvent("Save_RecordingFile");
                    if (UserAccountHelper.DefaultAccount.CurrentLoginStatus == LoginStatus.Online)
                    {
                        string file = Path.Combine(SaveFolder, SaveFileName);
                        // Playback holds the recording open, and the tag below writes to it.
                        audioPlaybackGraph?.Stop();
                        // Changer returns nothing, and the label below is written to the recording
                        // even when Changer stops early with a reminder or an error.
                        Changer(file);
                        var encryptedUserName = EncryptionExtension.AESEncryptedString(UserAccountHelper.DefaultAccount.User.UserName, "ENCRYPTION_KEY_PLACEHOLDER");
                        MediaTags.SetsMediaFileLabels(file, encryptedUserName);
                    }
                    else
                    {
                        MessageBox.Show("请先登录");
                    }

                });
            }
        }

        /// <summary>
        /// Checks the online status again because both SaveCommand and StartChangerCommand route
        /// here. If no file is loaded or no preset is chosen, it only shows a reminder. Otherwise
        /// it converts filePath on a worker thread into a new WAV file in SaveFolder. It keeps the
        /// waiting dialog modal until the worker closes it, then labels the new file.
        /// </summary>
        private void Changer(string filePath)
        {
            AnalysisManager.ReportCustomEvent("Save_ChangerFlie");
            if (UserAccountHelper.DefaultAccount.CurrentLoginStatus == LoginStatus.Online)
            {
                var encryptedUserName = EncryptionExtension.AESEncryptedString(UserAccountHelper.DefaultAccount.User.UserName, "ENCRYPTION_KEY_PLACEHOLDER");
                // Needs a loaded graph and a preset other than DefaultVoice; otherwise the
                // SelectedVoice reminder is shown and nothing is written.
                if (!audioPlaybackGraph.FileLoaded || voiceEnum == VoiceEnum.DefaultVoice)
                {
                    Remind remind = new Remind(Common.Core.LanguageHelper.GetValue("SelectedVoice"));
                    Application.Current.MainWindow.Topmost = true;
                    remind.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    remind.Owner = Application.Current.MainWindow;
                    remind.ShowDialog();
                    Application.Current.MainWindow.Topmost = false;
                    return;
                }
                else
                {
                    // Resets the dialog state so each conversion starts in the waiting view.
                    IsChangerWaiting = true;
                    IsChangerSuccess = false;
                    Waiting waiting = new Waiting();
                    waiting.Width = Application.Current.MainWindow.ActualWidth;
                    waiting.Height = Application.Current.MainWindow.ActualHeight;
                    waiting.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    waiting.Owner = Application.Current.MainWindow;
                    // Playback is stopped before the worker opens its own reader on the file.
                    audioPlaybackGraph?.Stop();
                    var conversion = Task.Run(async () =>
                    {
                        string filename;
                        // AudioFileReader delivers float samples, and the writer takes the same
                        // WaveFormat, so the output keeps the source's sample rate and channel
                        // count.
                        using (var reader = new AudioFileReader(filePath))
                        {
                            // 创建 WAV 文件并写入输入内容
                            filename = Path.Combine(SaveFolder, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ".wav");
                            // Reassigning the captured parameter makes the label written after
                            // ShowDialog go to the new WAV file rather than the source. The name
                            // uses the current time with hyphens instead of colons, which Windows
                            // file names cannot contain.
                            filePath = filename;
                            using (var writer = new WaveFileWriter(filename, reader.WaveFormat))
                            {
                                float[] buffer = new float[1024];
                                int samplesRead;
                                // Each pass reads up to 1024 floats, and the last pass may return
                                // fewer. Process is given the full buffer length, while only
                                // samplesRead values are written.
                                while ((samplesRead = reader.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    Process(buffer, 0, buffer.Length);
                                    writer.WriteSamples(buffer, 0, samplesRead);
                                }
                                writer.Close();
                            }
                        }

                        // The success flags are set on the UI thread. The containing folder is
                        // then shown, the dialog stays open two more seconds, and closing it ends
                        // ShowDialog on the UI thread.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            IsChangerWaiting = false;
                            IsChangerSuccess = true;
                        });
                        Common.Core.OpenFileHelper.OpenFileLocation(filename);
                        await Task.Delay(2000);
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            waiting.Close();
                        });
                    });
                    // A failed conversion closes the dialog too, and shows its error instead of
                    // tagging.
                    conversion.ContinueWith(t => Application.Current.Dispatcher.Invoke(() => waiting.Close()), TaskContinuationOptions.OnlyOnFaulted);

                    // Blocks until the worker closes the dialog, so the tag is written only after
                    // the file exists.
                    waiting.ShowDialog();
                    if (conversion.IsFaulted)
                    {
                        // Task.Run wraps the worker's exception in an AggregateException, so
                        // InnerException holds the original error.
                        MessageBox.Show(conversion.Exception.InnerException.Message);
                        return;
                    }
                    // Reached only after the worker succeeded, so filePath now names the new WAV
                    // file.
                    MediaTags.SetsMediaFileLabels(filePath, encryptedUserName);
                }
            }
            else
            {
                MessageBox.Show("请先登录");
            }
        }

        /// <summary>
        /// Checks the Login flag, then Changer checks the online status again. The source is
        /// AudioInfo.FilePath, so this converts the opened or dropped file, not the recording.
        /// </summary>
        public RelayCommand StartChangerCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if(!Login)
                    {
                        MessageBox.Show("请登录");
                        UserAccountHelper.DefaultAccount.ShowLoginView();
                    }
                    else
                    {
                        string filePath = AudioInfo.FilePath;
                        Changer(filePath);
                    }
                });
            }
        }

        /// <summary>
        /// Calls Block(count) once for each enabled effect before the per-sample loop. The channel
        /// count comes from the playback graph's output format. With two channels each pass reads
        /// an interleaved left and right pair and steps i one extra time, so count 1024 gives 512
        /// passes. With one channel each sample is used as both left and right, giving 1024 passes.
        /// </summary>
        private void Process(float[] buffer, int offset, int count)
        {
            // Process effects
            foreach (var item in effects.Where(e => e.Enabled))
            {
                // Call the effect function outside the sample loop to avoid performance degradation caused by frequent function calls.
                item.Block(count);
            }

            for (int i = 0; i < count; i++)
            {
                float sampleLeft = buffer[offset];

                // In mono the right input is a copy of the left, and its processed value is not
                // written back.
                float sampleRight = sampleLeft;
                if (audioPlaybackGraph.outStream.WaveFormat.Channels == 2)
                {
                    sampleRight = buffer[offset + 1];
                    i++;
                }

                foreach (var item in effects.Where(e => e.Enabled))
                {
                    item.OnSample(ref sampleLeft, ref sampleRight);
                }

                // Write the processed sampling to the buffer.
                buffer[offset++] = sampleLeft;
                if (audioPlaybackGraph.outStream.WaveFormat.Channels == 2)
                {
                    buffer[offset++] = sampleRight;
                }
            }
        }
    }
}
