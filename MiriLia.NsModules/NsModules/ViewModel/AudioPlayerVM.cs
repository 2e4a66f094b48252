using MiriLia.NsModules.Db;
using MiriLia.NsModules.NsEnvironment.AudioProcessing;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsUtility;
using NAudio.Wave;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// Plays the recordings of a project's audio source on the machine's output device, through the
    /// chosen low/high-pass filter. Where the machine has no output device it says so and nothing
    /// else stops.
    /// </summary>
    public class AudioPlayerVM : ViewModelBase
    {
        private readonly MainWindowViewModel _mainVM;
        private List<RegistrazioneAudio> _registrazioni = [];
        private RegistrazioneAudio _registrazione;
        private TimeSpan _inizio;
        private WaveOutEvent _uscita;
        private RelayCommand _playCommand;
        private RelayCommand _stopCommand;

        public AudioPlayerVM(MainWindowViewModel mainVM)
        {
            _mainVM = mainVM;
        }

        /// <summary>Low- or high-pass filter of the playback (null: none) and its cut-off in Hz.</summary>
        public BiQuadFilterType? Filtro { get; set; }
        public float FrequenzaTaglio { get; set; } = 1000;

        public bool IsPlaying => _uscita?.PlaybackState == PlaybackState.Playing;

        /// <summary>The instant of the recording being played (DateTime.MinValue when there is none).</summary>
        public DateTime PlayPositionAbsolute => _registrazione == null
            ? DateTime.MinValue
            : _registrazione.Start + _inizio + Suonato;

        /// <summary>How much of the recording the device has played since it started.</summary>
        private TimeSpan Suonato => _uscita == null
            ? TimeSpan.Zero
            : TimeSpan.FromSeconds((double)_uscita.GetPosition() / _uscita.OutputWaveFormat.AverageBytesPerSecond);

        public RelayCommand PlayCommand => _playCommand ??= new RelayCommand(_ => SetPlayerPosition(PlayPositionAbsolute, true), _ => _registrazione != null);
        public RelayCommand StopCommand => _stopCommand ??= new RelayCommand(_ => Stop(), _ => IsPlaying);

        /// <summary>Plays the recordings of the project's source from the offset into the first one.</summary>
        public void PlaySound(string projectId, TimeSpan offset, string sourceId)
        {
            _registrazioni = TimeSerie.GetRegistrazioni(projectId, sourceId);
            if (_registrazioni.Count > 0)
                Play(_registrazioni[0], offset, true);
        }

        /// <summary>Moves playback to the instant, in the recording that holds it; it plays when play is set or it was playing.</summary>
        public void SetPlayerPosition(DateTime istante, bool play)
        {
            var registrazione = _registrazioni.FirstOrDefault(r => r.Start <= istante && istante <= r.End);
            if (registrazione != null)
                Play(registrazione, istante - registrazione.Start, play || IsPlaying);
        }

        public void Stop()
        {
            if (_uscita != null)
            {
                _inizio += Suonato;
                _uscita.Dispose();
                _uscita = null;
            }
            OnPropertyChanged(nameof(IsPlaying));
        }

        private void Play(RegistrazioneAudio registrazione, TimeSpan offset, bool avvia)
        {
            Stop();
            _registrazione = registrazione;
            _inizio = offset;
            if (avvia)
            {
                try
                {
                    _uscita = new WaveOutEvent();
                    _uscita.Init(registrazione.Leggi(offset, Filtro, FrequenzaTaglio));
                    _uscita.Play();
                }
                catch (Exception ex)
                {
                    // No output device (or no driver) on this machine.
                    BaseLogged.log.Warn(ex);
                    _uscita?.Dispose();
                    _uscita = null;
                    _mainVM?.ShowInfo(Utility.LoadString("NessunDispositivoAudio"));
                }
            }
            OnPropertyChanged(nameof(IsPlaying));
            OnPropertyChanged(nameof(PlayPositionAbsolute));
        }
    }
}
