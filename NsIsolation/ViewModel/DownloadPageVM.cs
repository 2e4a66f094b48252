/*
 * Downloads the measure categories selected in a room's sound sessions one at a time and returns
 * what was downloaded. The base class runs in download mode. For each selected category this class
 * starts a download and blocks on an AutoResetEvent until the MeasureDownloaded override signals
 * that the download is complete. The results are the values collected in Misurazioni.
 * End-of-download and chunk notifications are ignored here.
 */
using MiriLia.NsModules.Interfaces;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ResourceDictionaries.Interface;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using log4net;
using System.Windows;
#nullable enable
namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    public class DownloadPageVM : RoomMeasurementsVM
    {
        /// <summary>
        /// Auto-reset, so each WaitOne consumes exactly one completion signal and the next download
        /// waits for its own signal.
        /// </summary>
        AutoResetEvent _eventMisuraDownloaded = new AutoResetEvent(false);

        public DownloadPageVM() : base()
        {

        }

        public DownloadPageVM(IsolationMainVM mainVM, Room room, INoiseStudioParent? bsVM, SpectreType spectreType): base(mainVM, room, bsVM, null, null, spectreType, download:true)
        {
        
        }

        public override bool CanAccept
        {
            get
            {
                // True as soon as any category of any filtered session is selected.
                return this.FilteredSoundSessions.QueryableSourceCollection.Cast<RoomSoundSession>().Any(fss => fss.SoundMeasureCategory.Any(smc => smc.IsSelected));
            }
        }

        /// <summary>
        /// Keeps the wait cursor on for the whole loop and turns it off even on failure. An
        /// exception is logged and not rethrown, so the returned list holds whatever Misurazioni
        /// contains at that point, which may be only part of the selection.
        /// </summary>
        internal List<Dl5>? DownloadSelectedMeasures()
        {
            BaseLogged.log.Debug("Begin");
            this.MainVM?.ComandiGrafici.WaitCursor(true);
            try
            {
                foreach (RoomSoundSession fss in this.FilteredSoundSessions.QueryableSourceCollection.Cast<RoomSoundSession>())
                {
                    DownloadSelctedMisuresInternal(fss);
                }
            }
            catch (Exception ex)
            {
                BaseLogged.log.Error(ex);
            }
            finally
            {
                this.MainVM?.ComandiGrafici.WaitCursor(false);
            }
            BaseLogged.log.Debug("End");
            return this.Misurazioni.Values.ToList();
        }

        protected void DownloadSelctedMisuresInternal(RoomSoundSession rss)
        {
            BaseLogged.log.Debug("Begin");
            try
            {
                // Sessions with no selected category are skipped entirely.
                if (rss.SoundMeasureCategory.Any(smc => smc.IsSelected))
                {
                    // A measure downloaded before is asked again.
                    F.DownloadMisura.Reset();
                    foreach (var smc in rss.SoundMeasureCategory.Where(smc => smc.IsSelected))
                    {
                        // A category whose session is no longer in SoundSessions is skipped
                        // without a download.
                        var session = this.SoundSessions.FirstOrDefault(s => s.Internal.id == rss.Id);
                        if (session != null)
                        {
                            // The selected measure, filter and workspace are set from this session
                            // before each download starts.
                            this.SelectedMeasure = smc;
                            this._filter = new DownloadFilter(session);
                            this.SelectedWorkSpace = this.Workspaces.FirstOrDefault(w => w.Id == session.WorkspaceId);
                            System.Diagnostics.Trace.WriteLine("downloadSession: " + session.Internal.id);
                            // Waits only when DownloadMisura reports that a download started, so a
                            // download that does not start never blocks the loop.
                            if (this.DownloadMisura(session, -1, false, rss.Type, rss.SourcePosition))
                            {
                                _eventMisuraDownloaded.WaitOne();
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                BaseLogged.log.Error(ex);
            }
            BaseLogged.log.Debug("End");
        }


        /// <summary>
        /// Releases the waiting loop; the values passed in are used only in the trace line.
        /// </summary>
        protected override void MeasureDownloaded(DateTime measureEnd, DateTime dateEnd, int categoryIndex, string misuraId, string sessionId)
        {
            System.Diagnostics.Trace.WriteLine("downloaded Session: " + sessionId);
            _eventMisuraDownloaded.Set();
        }

        protected override void EndDownload()
        {
   
        }

        protected override void ChunkDownloaded(DateTime maxTimestamp, string timeZone, DateTime lastDatetime)
        {
            
        }
    }
}
