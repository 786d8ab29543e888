/*
 * Runs a single-window setup wizard that shows one page at a time in contentHost: welcome,
 * license, media list (step 1), item list (step 2), capacity check (step 3), item details (step
 * 4), transfer (step 5) and a result view. Most Show methods set the step bar, call
 * ConfigureActions to bind the primary and next buttons to neighbouring Show methods, then build
 * the page and subscribe its events. Those handlers enable buttons, change status text or jump to
 * another page. State shared across pages is the selected item, the externally supplied check
 * sessions, the scan result and the transfer flags. Closing the window asks for confirmation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using FakeCapacityRWChecker.WpfMock;

namespace App.Media
{
    /// <summary>
    /// 主窗口
    /// </summary>
    public sealed partial class SetupWindow : Window
    {
        /// <summary>
        /// Delegates run by the primary and next buttons. ConfigureActions replaces them on each
        /// page change, and some page event handlers rebind them, so the buttons act for the page
        /// now shown.
        /// </summary>
        private Action primaryAction;
        private Action nextAction;
        /// <summary>
        /// Set only by the details page's ItemSelected event. The capacity check, details, transfer
        /// and result pages need it and fall back to the item list when it is null.
        /// </summary>
        private MediaItem selectedItem;
        /// <summary>
        /// Read only by ShowResult, both to decide whether a scan starts and to pick its scenario.
        /// </summary>
        private ConnectionState connectionState;
        private CheckResult currentSession;
        private CheckResult previousSession;
        private ScanResult lastResult;
        /// <summary>
        /// Set when a transfer is stopped and passed into the next TransferProgressView. Only
        /// ResetSession clears it.
        /// </summary>
        private bool transferStopped;
        /// <summary>
        /// Set when the transfer view closes. ShowResult reads it once for the result view and
        /// clears it.
        /// </summary>
        private bool transferClosed;
        /// <summary>
        /// When true, OnClosing lets the window close without showing the confirmation dialog.
        /// </summary>
        private bool closeConfirmed;
        private List<MediaItem> items = new List<MediaItem>();

        internal CheckResult CurrentSession
        {
            get
            {
                return this.currentSession;
            }
            private set
            {
                this.currentSession = value;
            }
        }

        internal CheckResult PreviousSession
        {
            get
            {
                return this.previousSession;
            }
            private set
            {
                this.previousSession = value;
            }
        }

        internal ScanResult LastResult
        {
            get
            {
                return this.lastResult;
            }
            private set
            {
                this.lastResult = value;
            }
        }

        /// <summary>
        /// The property setters are private, so these internal methods are how other code supplies
        /// the sessions. ShowItemDetails and ShowTransfer take the folder from CurrentSession, and
        /// ShowResult checks it with IsPassed.
        /// </summary>
        internal void SetCurrentSession(CheckResult e)
        {
            this.CurrentSession = e;
        }

        internal void SetPreviousSession(CheckResult e)
        {
            this.PreviousSession = e;
        }

        public SetupWindow()
        {
            // InitializeComponent must run first so the named elements used by ApplyStrings and
            // the page methods exist.
            this.InitializeComponent();
            // A failure to load the icon is swallowed, so the window still opens with its default
            // icon.
            try
            {
                this.Icon = new BitmapImage(new Uri(ResourceStrings.Get(-116914735)));
            }
            catch
            {
            }
            // ShowWelcome comes last, after sizing, so the first page is placed into a window that
            // is already laid out.
            this.ApplyStrings();
            this.FitToWorkArea();
            this.ShowWelcome();
        }

        /// <summary>
        /// Clears the sessions, the scan result and both transfer flags for a new run.
        /// selectedItem, items and connectionState are kept.
        /// </summary>
        private void ResetSession()
        {
            this.CurrentSession = null;
            this.PreviousSession = null;
            this.LastResult = null;
            this.transferStopped = false;
            this.transferClosed = false;
        }

        private void ApplyStrings()
        {
            this.Title = UIStrings.cc.ajo;
            this.headerText.Text = UIStrings.cc.ajp;
            this.subtitleText.Text = UIStrings.cc.ajq;
            this.descriptionText.Text = UIStrings.cc.ajr;
            this.noteText.Text = UIStrings.cc.ajs;
            this.detailText.Text = UIStrings.cc.ajt;
            this.actionTitleText.Text = UIStrings.cc.ajv;
            this.footerText.Text = UIStrings.cc.ajw;
            this.backButton.Content = UIStrings.cc.aju;
        }

        private void FitToWorkArea()
        {
            Rect workArea = SystemParameters.WorkArea;
            // The design size is 1280x720 plus a 36-pixel title strip, scaled down but never up.
            // For a 1366x728 work area: 1366/1280 = 1.067 and 692/720 = 0.961, so the scale is
            // 0.961 and the window is about 1230x728. For 1920x1040 the scale stays at 1, giving
            // 1280x756.
            double scale = Math.Min(1d, Math.Min(workArea.Width / 1280d, (workArea.Height - 36d) / 720d));
            this.Width = 1280d * scale;
            this.Height = 720d * scale + 36d;
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Both this button and CloseWindow go through OnClosing, so the confirmation dialog
            // still applies.
            base.Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The base call runs first so other Closing handlers can cancel; in that case no
            // dialog is shown.
            base.OnClosing(e);
            if (e.Cancel)
            {
                return;
            }
            if (this.closeConfirmed)
            {
                return;
            }
            // The dialog is modal with this window as owner. Closing goes ahead only when
            // GetConfirmed is true; dismissing it any other way cancels the close.
            ConfirmDialog dialog = new ConfirmDialog(ResourceStrings.Get(-116913641), ResourceStrings.Get(-116913658)) { Owner = this };
            dialog.ShowDialog();
            if (!dialog.GetConfirmed())
            {
                e.Cancel = true;
            }
        }

        private void PrimaryButton_Click(object sender, RoutedEventArgs e)
        {
            // The buttons carry no logic of their own; they run whatever delegate the current page
            // bound, and do nothing when it is null.
            this.primaryAction?.Invoke();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            this.nextAction?.Invoke();
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Hands a resource string to Launcher.Open; the wizard page itself does not change.
            Launcher.Open(ResourceStrings.Get(-116914965));
        }

        private void ChangeButton_Click(object sender, RoutedEventArgs e)
        {
            // This button is visible only on the result page. After confirmation it clears the
            // session state and restarts at step 1.
            ConfirmDialog dialog = new ConfirmDialog(ResourceStrings.Get(-116913623), ResourceStrings.Get(-116913596)) { Owner = this };
            dialog.ShowDialog();
            if (dialog.GetConfirmed())
            {
                this.ResetSession();
                this.ShowMediaList();
            }
        }

        private void OnLicenseAcceptedChanged(bool e)
        {
            this.nextButton.IsEnabled = e;
        }

        private void LoadItemsAndShowList()
        {
            // Items are reloaded from PageCatalog each time step 1 advances, and ShowItemList
            // builds its control from this list.
            this.items = PageCatalog.GetItems();
            this.ShowItemList();
        }

        private void OnMediaListStateChanged(bool e)
        {
            this.nextButton.IsEnabled = e;
        }

        private void OnCapacityRunStateChanged(bool e)
        {
            // Next is disabled while a capacity run is active and re-enabled when it ends; the
            // status text follows the same flag.
            this.nextButton.IsEnabled = !e;
            this.statusText.Text = (e ? ResourceStrings.Get(-116914101) : ResourceStrings.Get(-116913354));
        }

        private void OnCapacitySucceeded()
        {
            this.primaryButton.Visibility = Visibility.Collapsed;
        }

        private void OnCapacitySkipped()
        {
            // After a skip, the primary button is shown again and rebound to the welcome page, and
            // next stays disabled, so this page cannot move forward.
            this.primaryButton.Visibility = Visibility.Visible;
            this.actionTitleText.Text = ResourceStrings.Get(-116914171);
            this.primaryAction = new Action(this.ShowWelcome);
            this.nextButton.IsEnabled = false;
            this.statusText.Text = ResourceStrings.Get(-116914101);
        }

        private void OnItemSelected(MediaItem e)
        {
            this.selectedItem = e;
        }

        private void OnAvailabilityChanged(bool e)
        {
            this.nextButton.IsEnabled = e;
        }

        private void OnTransferRunningChanged(bool e)
        {
            // Next is disabled while the transfer runs; the status text is switched together with
            // it.
            this.nextButton.IsEnabled = !e;
            this.statusText.Text = (e ? ResourceStrings.Get(-116914080) : ResourceStrings.Get(-116913181));
        }

        private void OnTransferStarted()
        {
            // Once a transfer starts, next is enabled and rebound to the welcome page, and the
            // primary button is hidden.
            this.nextButton.IsEnabled = true;
            this.statusText.Text = ResourceStrings.Get(-116914171);
            this.nextAction = new Action(this.ShowWelcome);
            this.primaryButton.Visibility = Visibility.Collapsed;
        }

        private void OnTransferStopped()
        {
            this.transferStopped = true;
            // Going back to details keeps transferStopped set, so a later ShowTransfer passes it
            // to the new transfer view.
            this.ShowItemDetails();
        }

        private void OnTransferClosed()
        {
            this.transferClosed = true;
            this.ShowResult();
        }

        private ScanResult StoreLastResult(Task<ScanResult> e)
        {
            // Continuation for the scan task. It is scheduled on the UI synchronization context,
            // so LastResult is assigned on the UI thread after the task has completed.
            return this.LastResult = e.Result;
        }

        private void CloseWindow()
        {
            base.Close();
        }

        /// <summary>
        /// Shows the step bar with label and step number (1 to 5 across the wizard) and hides
        /// the content header.
        /// </summary>
        private void ShowStep(string label, int step)
        {
            this.stepLabel.Text = label;
            this.stepIndicator.CurrentStep = step;
            this.stepPanelBorder.Visibility = Visibility.Visible;
            this.contentBorder.Visibility = Visibility.Collapsed;
        }

        private void ConfigureActions(string status, Action primary, Action next, bool nextEnabled, string actionTitle, bool showPrimary)
        {
            // Shared setup of the action bar: it binds both buttons, sets the texts and the next
            // enable state, and collapses actionPanel and changeButton. Only ShowResult shows
            // those two again, after calling this.
            this.primaryAction = primary;
            this.nextAction = next;
            this.actionTitleText.Text = actionTitle;
            this.statusText.Text = status;
            this.nextButton.IsEnabled = nextEnabled;
            this.primaryButton.Visibility = (showPrimary ? Visibility.Visible : Visibility.Collapsed);
            this.actionPanel.Visibility = Visibility.Collapsed;
            this.changeButton.Visibility = Visibility.Collapsed;
            this.actionBorder.Visibility = Visibility.Visible;
        }

        private bool TryGetSelectedItem(out MediaItem e)
        {
            // When nothing is selected, this shows a modal warning and returns false; every caller
            // then switches to the item list.
            if (this.selectedItem != null)
            {
                e = this.selectedItem;
                return true;
            }
            e = null;
            System.Windows.MessageBox.Show(this, ResourceStrings.Get(-116913543), ResourceStrings.Get(-116913444), MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        private void ShowWelcome()
        {
            // All three bars are hidden, so navigation continues through the welcome page's
            // StartRequested event.
            this.stepPanelBorder.Visibility = Visibility.Collapsed;
            this.contentBorder.Visibility = Visibility.Collapsed;
            this.actionBorder.Visibility = Visibility.Collapsed;
            WelcomePage welcomePage = new WelcomePage();
            welcomePage.StartRequested += new Action(this.ShowLicense);
            this.contentHost.Content = welcomePage;
        }

        private void ShowLicense()
        {
            this.stepPanelBorder.Visibility = Visibility.Collapsed;
            this.contentBorder.Visibility = Visibility.Collapsed;
            // Next starts disabled; only the license page's AgreementChanged event enables it.
            this.ConfigureActions(ResourceStrings.Get(-116913459), new Action(this.ShowWelcome), new Action(this.ShowMediaList), false, ResourceStrings.Get(-116913416), true);
            LicensePage licensePage = new LicensePage();
            licensePage.AgreementChanged += new Action<bool>(this.OnLicenseAcceptedChanged);
            this.contentHost.Content = licensePage;
        }

        private void ShowMediaList()
        {
            this.ShowStep(ResourceStrings.Get(-116913437), 1);
            // Next loads the catalog before showing step 2. It stays disabled until the media list
            // raises BusyChanged with true.
            this.ConfigureActions(ResourceStrings.Get(-116913354), new Action(this.ShowLicense), new Action(this.LoadItemsAndShowList), false, ResourceStrings.Get(-116913416), true);
            MediaListControl mediaList = new MediaListControl();
            mediaList.BusyChanged += new Action<bool>(this.OnMediaListStateChanged);
            this.contentHost.Content = mediaList;
        }

        private void ShowItemList()
        {
            // A fresh StepState is made on each visit. It holds this window and the list control
            // that its methods, bound to next and SelectionStateChanged, work with.
            SetupWindow.StepState state = new SetupWindow.StepState();
            state.owner = this;
            this.ShowStep(ResourceStrings.Get(-116913371), 2);
            state.listControl = null;
            this.ConfigureActions(ResourceStrings.Get(-116913330), new Action(this.ShowMediaList), new Action(state.ConfirmSelection), false, ResourceStrings.Get(-116913416), true);
            state.listControl = new ItemListControl(this.items);
            state.listControl.SelectionStateChanged += new Action<bool>(state.SetNextEnabled);
            this.contentHost.Content = state.listControl;
        }

        private void ShowCapacityCheck()
        {
            // ConfigureActions runs before the selection check. If no item is selected, the
            // warning appears and ShowItemList binds the buttons again.
            this.ShowStep(ResourceStrings.Get(-116913283), 3);
            this.ConfigureActions(ResourceStrings.Get(-116913354), new Action(this.ShowMediaList), new Action(this.ShowItemDetails), false, ResourceStrings.Get(-116913276), true);
            if (!this.TryGetSelectedItem(out MediaItem item))
            {
                this.ShowItemList();
                return;
            }
            CapacityCheckWindow capacityCheck = new CapacityCheckWindow(item);
            capacityCheck.RunStateChanged += new Action<bool>(this.OnCapacityRunStateChanged);
            capacityCheck.Succeeded += new Action(this.OnCapacitySucceeded);
            capacityCheck.Skipped += new Action(this.OnCapacitySkipped);
            // A declined retry returns to step 1, and a confirmed retry jumps straight to the
            // result view.
            capacityCheck.RetryDeclined += new Action(this.ShowMediaList);
            capacityCheck.RetryConfirmed += new Action(this.ShowResult);
            this.contentHost.Content = capacityCheck;
        }

        private void ShowItemDetails()
        {
            this.ShowStep(ResourceStrings.Get(-116913269), 4);
            this.ConfigureActions(ResourceStrings.Get(-116913354), new Action(this.ShowMediaList), new Action(this.ShowTransfer), false, ResourceStrings.Get(-116913416), true);
            if (!this.TryGetSelectedItem(out MediaItem item))
            {
                this.ShowItemList();
                return;
            }
            // The folder is null when no current session has been set.
            ItemDetailsPanel detailsPanel = new ItemDetailsPanel(item, this.CurrentSession?.GetFolder());
            detailsPanel.ItemSelected += new Action<MediaItem>(this.OnItemSelected);
            detailsPanel.AvailabilityChanged += new Action<bool>(this.OnAvailabilityChanged);
            this.contentHost.Content = detailsPanel;
        }

        private void ShowTransfer()
        {
            this.ShowStep(ResourceStrings.Get(-116913212), 5);
            // The primary button is hidden on this step. Next goes to the result view but stays
            // disabled until the transfer view reports that it is not running.
            this.ConfigureActions(ResourceStrings.Get(-116913181), new Action(this.ShowItemDetails), new Action(this.ShowResult), false, ResourceStrings.Get(-116913276), false);
            if (!this.TryGetSelectedItem(out MediaItem item))
            {
                this.ShowItemList();
                return;
            }
            // transferStopped tells the view whether an earlier transfer was stopped; it persists
            // across visits until ResetSession.
            TransferProgressView transferView = new TransferProgressView(item, this.CurrentSession?.GetFolder(), this.transferStopped);
            transferView.RunningChanged += new Action<bool>(this.OnTransferRunningChanged);
            transferView.Started += new Action(this.OnTransferStarted);
            transferView.Stopped += new Action(this.OnTransferStopped);
            transferView.Closed += new Action(this.OnTransferClosed);
            this.contentHost.Content = transferView;
        }

        private void ShowResult()
        {
            this.stepPanelBorder.Visibility = Visibility.Collapsed;
            this.contentBorder.Visibility = Visibility.Visible;
            this.actionBorder.Visibility = Visibility.Collapsed;
            if (!this.TryGetSelectedItem(out MediaItem item))
            {
                this.ShowItemList();
                return;
            }
            // LastResult is cleared before a new scan may start, so a result from an earlier visit
            // is not left behind; the continuation fills it in later.
            this.LastResult = null;
            // A scan starts only when the session reports IsPassed(), the connection state is one of the
            // two listed, and the item yields a non-negative disk index. A null Source gives -1 and
            // skips it.
            if (this.CurrentSession?.IsPassed() ?? false)
            {
                if (this.connectionState == ConnectionState.FullCapacity || this.connectionState == ConnectionState.NonFullCapacityNoBackup)
                {
                    int diskIndex = item.Source?.GetDiskIndex() ?? -1;
                    if (diskIndex >= 0)
                    {
                        // The scenario comes from the connection state and the source's total byte
                        // count.
                        ConnectionState scenario = Installer.GetScenario(this.connectionState, item.Source.GetTotalBytes());
                        // The scan is not cancellable and not awaited. The page is shown at once
                        // and LastResult arrives later on the UI thread.
                        Installer.ScanAsync(diskIndex, scenario, CancellationToken.None)
                            .ContinueWith<ScanResult>(new Func<Task<ScanResult>, ScanResult>(this.StoreLastResult), TaskScheduler.FromCurrentSynchronizationContext());
                    }
                }
            }
            // Next closes the window, through OnClosing's confirmation. actionPanel and
            // changeButton must be shown after this call, because ConfigureActions collapses them.
            this.ConfigureActions(ResourceStrings.Get(-116914158), new Action(this.ShowWelcome), new Action(this.CloseWindow), true, ResourceStrings.Get(-116914171), false);
            this.actionPanel.Visibility = Visibility.Visible;
            this.changeButton.Visibility = Visibility.Visible;
            // The flag is consumed here, so it affects only this one result view.
            bool closed = this.transferClosed;
            this.transferClosed = false;
            this.contentHost.Content = new CapacityResultView(item, closed);
        }

        private sealed partial class StepState
        {
            /// <summary>
            /// Filled in by ShowItemList before its handlers are bound: owner first, then
            /// listControl once the control is created.
            /// </summary>
            public SetupWindow owner;
            public ItemListControl listControl;
        }
    }
}
