/*
 * Runs a chunked check of the media item's source through CheckService and shows its progress,
 * starting when the control loads. Run sizes the job, builds a TransferRequest and awaits the
 * engine. Engine reports reach OnProgress, which records bytes done under progressLock. A 500 ms
 * timer redraws the progress from that figure, and a one-second timer checks that the disk is
 * still attached. Completion, cancellation or failure stops both timers, raises
 * RunningChanged(false) and, on success or failure, passes a CheckResult to the hosting
 * SetupWindow. Unloading cancels the run and disposes the engine.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using FakeCapacityRWChecker.WpfMock;

namespace App.Media
{
    public sealed partial class TransferProgressView : UserControl
    {
        /// <summary>
        /// Run reads the source from this item, and CheckDevice reads the disk index from it.
        /// </summary>
        private readonly MediaItem context;

        /// <summary>
        /// A null folder is stored as an empty string, so the request always gets a non-null
        /// folder.
        /// </summary>
        private readonly string targetFolder;

        /// <summary>
        /// A new source is created on each Run, and OnUnloaded cancels it.
        /// </summary>
        private CancellationTokenSource cancellation;
        private readonly CheckService engine = new CheckService();

        private readonly DispatcherTimer refreshTimer;
        private readonly DispatcherTimer watchTimer;

        /// <summary>
        /// Guards doneBytes, which OnProgress writes and which UpdateProgress and Run read.
        /// </summary>
        private readonly object progressLock = new object();

        /// <summary>
        /// Run sets these four fields before the engine starts, so the timers and OnProgress read
        /// values for the current job.
        /// </summary>
        private ulong chunkSize;
        private ulong chunkCount;
        private ulong totalBytes;
        private ulong doneBytes;
        /// <summary>
        /// Holds the formatted total size, which the size line reuses on every refresh so the total
        /// is not formatted again.
        /// </summary>
        private string totalText = ResourceStrings.Get(-116907218);

        /// <summary>
        /// True from just before the engine starts until Run reaches an outcome; UpdateProgress
        /// uses it to choose the status text.
        /// </summary>
        private bool running;
        private bool stopping;
        /// <summary>
        /// Makes ShowError schedule its follow-up reset only once for the life of the control.
        /// </summary>
        private bool errorShown;

        private readonly bool optionFlag;
        private readonly Stopwatch stopwatch = new Stopwatch();

        /// <summary>
        /// The timers are created here but not started; Run starts them, and OnLoaded calls Run.
        /// </summary>
        public TransferProgressView(MediaItem context, string folder = null, bool option = false)
        {
            this.context = context;
            targetFolder = folder ?? string.Empty;
            optionFlag = option;

            InitializeComponent();

            refreshTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            refreshTimer.Tick += OnRefreshTick;
            watchTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            watchTimer.Tick += OnWatchTick;

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        public event Action<bool> RunningChanged;

        public event Action Started;

        public event Action Stopped;

        public event Action Closed;

        private void ApplyStrings()
        {
            titleText.Text = UIStrings.cj.amv;
            resultText.Text = UIStrings.cj.amw;
            statusText.Text = UIStrings.cj.amx;
            captionText.Text = UIStrings.cj.amy;
            sourceLabel.Text = UIStrings.cj.amz;
            targetLabel.Text = UIStrings.cj.ana;
            startedLabel.Text = UIStrings.cj.anb;
            speedLabel.Text = UIStrings.cj.anc;
            bytesLabel.Text = UIStrings.cj.ane;
        }

        private async void Run()
        {
            var source = context.Source;

            // A missing or empty source ends the run before any state changes, so RunningChanged
            // is never raised for it.
            if (source == null || source.GetTotalBytes() == 0) {
                ShowError(ResourceStrings.Get(-116908683));
                return;
            }

            cancellation = new CancellationTokenSource();
            var token = cancellation.Token;

            RunningChanged?.Invoke(true);
            statusText.Text = ResourceStrings.Get(-116908610);
            progressBar.Value = 0;
            percentText.Text = ResourceStrings.Get(-116908581);
            elapsedText.Text = ResourceStrings.Get(-116908596);
            remainingText.Text = ResourceStrings.Get(-116908560);

            chunkSize = TransferRequest.DefaultChunkSize;
            // Ceiling division, so a partial last chunk counts as a whole chunk. For example, 130
            // bytes in chunks of 64 gives 2 + 1 = 3.
            chunkCount = (source.GetTotalBytes() / chunkSize) + (source.GetTotalBytes() % chunkSize > 0 ? 1UL : 0UL);
            totalBytes = source.GetTotalBytes();
            doneBytes = 0;
            totalText = FormatSize(source.GetTotalBytes());
            sizeText.Text = ResourceStrings.Get(-116908572) + totalText;

            var request = new TransferRequest {
                Source = source,
                ChunkSize = chunkSize
            };

            request.SetFlag(default(RequestFlag));
            request.SetVerify(true);
            request.SetFolder(targetFolder);

            // The stopwatch and timers start before the await so the display keeps refreshing
            // while the engine runs.
            stopwatch.Restart();
            running = true;
            refreshTimer.Start();
            watchTimer.Start();

            CheckResult result;

            try {
                // Progress<T> captures the synchronization context of the thread that creates it,
                // and Run is reached from Loaded, so OnProgress is posted back to the UI thread.
                var progress = new Progress<ProgressReport>(OnProgress);
                result = await engine.RunAsync(request, progress, token);
            }
            catch (OperationCanceledException)
            {
                running = false;
                refreshTimer.Stop();
                watchTimer.Stop();

                if (!stopping)
                {
                    statusText.Text = ResourceStrings.Get(-116908567);
                    RunningChanged?.Invoke(false);
                }

                return;
            }
            catch (Exception ex)
            {
                running = false;
                refreshTimer.Stop();
                watchTimer.Stop();

                ulong doneSoFar;
                lock (progressLock) {
                    doneSoFar = doneBytes;
                }

                // If every byte was already reported, the exception is treated as a pass: the
                // window receives a passed result with the chunk count, and no error is shown.
                if (totalBytes > 0 && doneSoFar >= totalBytes)
                {
                    if (Window.GetWindow(this) is SetupWindow finishedWindow)
                    {
                        var partial = new CheckResult();
                        partial.SetPassed(true);
                        partial.SetTotalCount(chunkCount);
                        finishedWindow.SetPreviousSession(partial);
                    }

                    RunningChanged?.Invoke(false);
                    return;
                }

                // Only an IOException gives an error code: the low 16 bits of its HResult. For
                // example, 0x80070015 & 0xFFFF = 0x15. Any other exception gives 0.
                var errorCode = ex is System.IO.IOException ? ex.HResult & 0xFFFF : 0;

                if (Window.GetWindow(this) is SetupWindow failedWindow)
                {
                    var failure = new CheckResult();
                    failure.SetPassed(false);
                    failure.SetErrorMessage(ex.Message);
                    failure.SetErrorCode(errorCode);
                    failure.SetTotalCount(chunkCount);
                    failedWindow.SetPreviousSession(failure);
                }

                RunningChanged?.Invoke(false);
                ShowError(ResourceStrings.Get(-116907512) + ex.Message);
                return;
            }

            stopwatch.Stop();
            running = false;
            refreshTimer.Stop();
            watchTimer.Stop();

            // Sets the byte count to the full total, so any later read of doneBytes shows the job
            // as complete.
            lock (progressLock) {
                doneBytes = totalBytes;
            }

            progressBar.Value = 100;
            percentText.Text = ResourceStrings.Get(-116907399);
            statusText.Text = ResourceStrings.Get(-116907412);
            titleText.Text = ResourceStrings.Get(-116907389);
            // The result text depends only on whether the engine counted any failed chunks.
            resultText.Text = result.GetFailedCount() == 0 ? ResourceStrings.Get(-116907247) : ResourceStrings.Get(-116907308);
            elapsedText.Text = FormatTime(stopwatch.Elapsed);
            remainingText.Text = ResourceStrings.Get(-116908596);
            sizeText.Text = totalText + ResourceStrings.Get(-116907228) + totalText;

            RunningChanged?.Invoke(false);

            if (Window.GetWindow(this) is SetupWindow setupWindow)
                setupWindow.SetPreviousSession(result);
        }

        /// <summary>
        /// Runs every second. It returns early while stopping, or when the source or its disk index
        /// is missing (-1). Otherwise it shows an error if PageCatalog reports the disk as
        /// detached, but it does not stop the run.
        /// </summary>
        private void CheckDevice()
        {
            if (stopping)
                return;

            var index = context.Source?.GetDiskIndex() ?? -1;

            if (index < 0)
                return;

            if (!PageCatalog.IsAttached(index))
                ShowError(ResourceStrings.Get(-116907178));
        }

        private void UpdateProgress()
        {
            ulong done;
            lock (progressLock) {
                done = doneBytes;
            }

            // A zero total gives 0 rather than a division by zero, and the value is capped at 100.
            // For example, 75 of 300 bytes gives 25.
            var percent = totalBytes == 0UL ? 0.0 : Math.Min(100.0, done * 100.0 / totalBytes);
            progressBar.Value = percent;
            percentText.Text = percent.ToString(ResourceStrings.Get(-116915362)) + ResourceStrings.Get(-116907107);

            if (running)
                statusText.Text = ResourceStrings.Get(-116907131);

            elapsedText.Text = FormatTime(stopwatch.Elapsed);
            remainingText.Text = FormatRemaining(stopwatch.Elapsed, done, totalBytes);
            sizeText.Text = FormatSize(done) + ResourceStrings.Get(-116907228) + totalText;
        }

        /// <summary>
        /// The message is set at once. The first call also queues a later update that replaces the
        /// text and clears the bar; calls after that only set the message.
        /// </summary>
        private void ShowError(string message)
        {
            Dispatcher.Invoke(() => {
                resultText.Text = message;
            });

            if (errorShown)
                return;

            errorShown = true;

            Dispatcher.BeginInvoke(new Action(() => {
                resultText.Text = ResourceStrings.Get(-116908106);
                progressBar.Value = 0;
            }));
        }

        private static string FormatSize(ulong value)
        {
            return ByteFormatter.Format(value);
        }

        /// <summary>
        /// Above one hour, the hour field uses the truncated total hours, so 26 h 5 m 3 s shows 26
        /// rather than 2 in that field.
        /// </summary>
        private static string FormatTime(TimeSpan time)
        {
            return time.TotalHours >= 1 ? $"{((int)time.TotalHours).ToString(ResourceStrings.Get(-116907098))}{ResourceStrings.Get(-116909817)}{time.Minutes.ToString(ResourceStrings.Get(-116907098))}{ResourceStrings.Get(-116909817)}{time.Seconds.ToString(ResourceStrings.Get(-116907098))}" : $"{time.Minutes.ToString(ResourceStrings.Get(-116907098))}{ResourceStrings.Get(-116909817)}{time.Seconds.ToString(ResourceStrings.Get(-116907098))}";
        }

        /// <summary>
        /// Extrapolates linearly from the rate so far. For example, 30 s elapsed with 100 of 400
        /// bytes done gives 30 × 300 / 100 = 90 s. No bytes, a zero total, or under half a second
        /// elapsed returns the placeholder instead.
        /// </summary>
        private static string FormatRemaining(TimeSpan elapsed, ulong done, ulong total)
        {
            if (total == 0 || done == 0 || elapsed.TotalSeconds < 0.5)
                return ResourceStrings.Get(-116908560);

            if (done >= total)
                return ResourceStrings.Get(-116908596);

            var seconds = elapsed.TotalSeconds * ((double)(total - done) / done);

            if (double.IsNaN(seconds) || double.IsInfinity(seconds) || seconds < 0)
                return ResourceStrings.Get(-116908560);

            return FormatTime(TimeSpan.FromSeconds(seconds));
        }

        private void OnRefreshTick(object sender, EventArgs args)
        {
            UpdateProgress();
        }

        private void OnWatchTick(object sender, EventArgs args)
        {
            CheckDevice();
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            ApplyStrings();
            Run();
        }

        /// <summary>
        /// Cancels first, so the awaiting Run ends through its cancellation path, then disposes the
        /// engine and stops both timers.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs args)
        {
            cancellation?.Cancel();
            engine.Dispose();

            refreshTimer.Stop();
            watchTimer.Stop();
        }

        /// <summary>
        /// Only Writing and Verifying reports change the byte count; reports in any other state are
        /// ignored.
        /// </summary>
        private void OnProgress(ProgressReport report)
        {
            switch (report.GetState())
            {
                case ReportState.Writing:
                case ReportState.Verifying:
                    break;

                default:
                    return;
            }

            lock (progressLock)
            {
                // Counts the chunk index plus one chunks as done, capped at chunkCount and then at
                // totalBytes. For 250,000,000 bytes and chunk index 2 this gives 300,000,000, which
                // is clamped to 250,000,000.
                var done = Math.Min(report.GetChunkIndex() + 1UL, chunkCount) * chunkSize;
                doneBytes = Math.Min(done, totalBytes);
            }
        }
    }
}
