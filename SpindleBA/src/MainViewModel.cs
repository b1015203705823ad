/*
 * Drives a WiX Burn bootstrapper's installer UI as a WPF view model. Engine events move an
 * InstallationState through detection, planning and apply, and each change of State raises
 * notifications for the title and the enabled flags that the pages bind to. Detection yields
 * DetectedAbsent, DetectedPresent or DetectOlder; a user command or the automatic non-interactive
 * path calls Plan; PlanComplete starts Apply; ApplyComplete settles on Applied or Failed. Cache
 * and execute progress are merged into one Progress percentage under a lock on this instance,
 * which the cancel command shares so later engine callbacks answer Cancel. Install options live in
 * engine string variables, and the advanced page snapshots them so GoBack can restore them.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BurnResult = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result;

namespace SpindleBA
{
    public class MainViewModel : PropertyNotifyBase
    {
        /// <summary>
        /// Current stage of the installer; change it only through the State property so dependent
        /// properties get their notifications.
        /// </summary>
        private InstallationState state;
        /// <summary>
        /// Command fields are created lazily by their properties and then reused, so CanExecute is
        /// always asked of the same instance.
        /// </summary>
        private ICommand installCommand;
        private ICommand uninstallCommand;
        private ICommand updateCommand;
        private ICommand closeCommand;
        private ICommand cancelCommand;
        private ICommand tryAgainCommand;
        private ICommand selectFolder;
        /// <summary>
        /// Set by DetectRelatedMsiPackage; it makes an Install action show as updating rather than
        /// installing in Title.
        /// </summary>
        private bool isUpdate;
        private string version;
        private bool canceled;
        /// <summary>
        /// Number of progress phases the combined percentage is divided by: 2 for cache plus
        /// execute, or 1 for a Layout plan, which only caches. PlanBegin sets it, so it stays zero
        /// until a plan has begun.
        /// </summary>
        private int progressPhases;
        private int progress;
        /// <summary>
        /// Last cache and execute percentages, each 0 to 100, kept separately so either event can
        /// recompute the combined Progress.
        /// </summary>
        private int cacheProgress;
        private int executeProgress;
        private string message;
        /// <summary>
        /// Maps each package that has an execute action in the current plan to its position among
        /// those packages, counting from 0; PlanBegin clears it for each new plan.
        /// </summary>
        private Dictionary<string, int> executingPackageOrderIndex = new Dictionary<string, int>();
        /// <summary>
        /// Subscribes to the engine events and sets the default options. The defaults are written
        /// straight into engine string variables, so the engine must be usable when the view model
        /// is built. Two handlers are attached to ApplyComplete, and both run on every apply.
        /// </summary>
        public MainViewModel(BootstrapperApplication bootstrapper)
        {
            this.Bootstrapper = bootstrapper;

            // Wire up the public API events.
            this.Bootstrapper.ApplyComplete += this.OnApplyComplete;
            this.Bootstrapper.DetectPackageComplete += this.OnDetectPackageComplete;

            // Wire up the engine events.
            this.Bootstrapper.DetectRelatedMsiPackage += this.DetectRelatedMsiPackage;
            this.Bootstrapper.ExecuteMsiMessage += this.ExecuteMsiMessage;
            this.Bootstrapper.ExecuteProgress += this.ApplyExecuteProgress;
            this.Bootstrapper.PlanBegin += this.PlanBegin;
            this.Bootstrapper.PlanPackageComplete += this.PlanPackageComplete;
            this.Bootstrapper.Progress += this.ApplyProgress;
            this.Bootstrapper.CacheAcquireProgress += this.CacheAcquireProgress;
            this.Bootstrapper.CacheComplete += this.CacheComplete;
            this.Bootstrapper.DetectBegin += this.DetectBegin;
            this.Bootstrapper.PlanComplete += this.PlanComplete;
            this.Bootstrapper.Error += this.ExecuteError;
            this.Bootstrapper.DetectComplete += this.DetectComplete;
            this.Bootstrapper.ApplyComplete += this.ApplyComplete;

            // Defaults the install folder to a "Spindle" folder under Program Files; the setter
            // stores it in the InstallFolder engine variable.
            this.InstallDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Spindle");
            this.CreateDesktopShortcut = true;
            this.CreateStartmenuShortcut = true;
            this.InstallService = true;
            // MainPage is constructed last so any bindings it reads see the defaults above.
            this.PageContent = new MainPage(this);
        }

        /// <summary>
        /// Decides whether to plan automatically once detection ends. An Uninstall launch plans
        /// uninstall even if detection failed. After a successful detection, a Layout launch or any
        /// display other than Full plans the launch action at once; with Full display nothing is
        /// planned here and the user's command does it. A failed detection in other cases sets
        /// Failed, which enables TryAgain.
        /// </summary>
        private void DetectComplete(object sender, DetectCompleteEventArgs e)
        {
            if (LaunchAction.Uninstall == this.Command.Action)
            {
                this.Bootstrapper.Engine.Log(LogLevel.Verbose, "Invoking automatic plan for uninstall");
                this.Plan(LaunchAction.Uninstall);
            }
            else if (Hresult.Succeeded(e.Status))
            {
                if (LaunchAction.Layout == this.Command.Action)
                {
                    this.Plan(this.Command.Action);
                }
                else if (Display.Full != this.Command.Display)
                {
                    this.Bootstrapper.Engine.Log(LogLevel.Verbose, "Invoking automatic plan for non-interactive mode.");
                    this.Plan(this.Command.Action);
                }
            }
            else
            {
                this.State = InstallationState.Failed;
            }
        }

        /// <summary>
        /// Any related MSI package found during detection marks this run as an update and moves the
        /// state to DetectOlder, which enables UpdateCommand instead of InstallCommand.
        /// </summary>
        private void DetectRelatedMsiPackage(object sender, DetectRelatedMsiPackageEventArgs e)
        {
            this.isUpdate = true;
            this.State = InstallationState.DetectOlder;
        }

        /// <summary>
        /// Lazily fills and returns a fixed version string; nothing sets it anywhere else.
        /// </summary>
        public string Version
        {
            get
            {
                if (this.version == null)
                {
                    this.version = "v1.1.3.1";
                }                
                return this.version;
            }
        }
        /// <summary>
        /// Passes through the command line that the engine launched the bundle with: its action and
        /// display mode.
        /// </summary>
        public Command Command
        {
            get
            {
                return this.Bootstrapper.Command;
            }
        }

        /// <summary>
        /// Gets the numeric result of the bootstrapper application.
        /// </summary>
        /// <value>The numeric result of the bootstrapper application.</value>
        public int Result { get; set; }

        /// <summary>
        /// Gets the close command.
        /// </summary>
        /// <value>The close command.</value>
        public ICommand CloseCommand
        {
            get
            {
                if (this.closeCommand == null)
                {
                    // Closes the main view directly; the command has no CanExecute check, so it
                    // can run in any state.
                    this.closeCommand = new RelayCommand(param => SpindleBA.View.Close());
                }

                return this.closeCommand;
            }
        }

        /// <summary>
        /// Gets whether the exit button should be enabled.
        /// </summary>
        /// <value>Whether the exit button should be enabled.</value>
        public bool ExitEnabled
        {
            // Exiting is allowed in every state except Applying.
            get { return InstallationState.Applying != this.State; }
        }

        /// <summary>
        /// Gets the install command.
        /// </summary>
        /// <value>The install command.</value>
        public ICommand InstallCommand
        {
            get
            {
                if (this.installCommand == null)
                {
                    // Install plans LaunchAction.Install and is enabled only after detection found
                    // the product absent.
                    this.installCommand = new RelayCommand(param => this.Plan(LaunchAction.Install),
                                                           param => this.State == InstallationState.DetectedAbsent);
                }

                return this.installCommand;
            }
        }
        public bool InstallEnabled
        {
            get
            {
                // Asks the command's CanExecute predicate, so this flag follows State; the State
                // setter raises InstallEnabled so bindings re-read it.
                return this.InstallCommand.CanExecute(this);
            }            
        }

        public bool CompleteEnabled
        {
            get
            {
                return this.State == InstallationState.Applied;
            }
        }

        /// <summary>
        /// Gets the uninstall command.
        /// </summary>
        /// <value>The uninstall command.</value>
        public ICommand UninstallCommand
        {
            get
            {
                if (this.uninstallCommand == null)
                {
                    // Uninstall is enabled only when detection found the product present.
                    this.uninstallCommand = new RelayCommand(param => this.Plan(LaunchAction.Uninstall),
                                                             param => this.State == InstallationState.DetectedPresent);
                }

                return this.uninstallCommand;
            }
        }

        public bool UninstallEnabled
        {
            get
            {
                return this.UninstallCommand.CanExecute(this);
            }
        }

        public bool UpdateEnabled
        {
            get 
            {
                // Update uses the same Install action as InstallCommand but is enabled only in
                // DetectOlder, so Title shows the update wording through isUpdate.
                return this.UpdateCommand.CanExecute(this);
            }
        }

        public ICommand UpdateCommand
        {
            get
            {
                if (this.updateCommand == null)
                {
                    this.updateCommand = new RelayCommand(param => this.Plan(LaunchAction.Install),
                                                          param => this.State == InstallationState.DetectOlder);
                }

                return this.updateCommand;
            }
        }

        /// <summary>
        /// Gets and sets the state of the view model.
        /// </summary>
        /// <value>The state of the view model.</value>
        public InstallationState State
        {
            get
            {
                return this.state;
            }

            // Setting the same value does nothing. A change raises State plus the derived
            // properties listed below, because they are computed getters that bindings would
            // otherwise not re-read.
            set
            {
                if (this.state != value)
                {
                    this.state = value;
                    this.OnPropertyChanged("State");

                    // Notify of CanExecute changes of relevant commands.
                    this.OnPropertyChanged("InstallEnabled");
                    this.OnPropertyChanged("UninstallEnabled");
                    this.OnPropertyChanged("CompleteEnabled");
                    this.OnPropertyChanged("ProgressEnabled");
                    this.OnPropertyChanged("ExitEnabled");
                    this.OnPropertyChanged("CancelEnabled");
                    this.OnPropertyChanged("Title");
                    this.OnPropertyChanged("TryAgainEnabled");
                }                
            }
        }

        /// <summary>
        /// Gets the cancel command.
        /// </summary>
        /// <value>The cancel command.</value>
        public ICommand CancelCommand
        {
            get
            {
                if (this.cancelCommand == null)
                {
                    // The confirmation runs while holding the lock on this instance, so it cannot
                    // interleave with the engine callbacks that read Canceled and answer the
                    // engine; callbacks that arrive meanwhile wait for the user's answer.
                    this.cancelCommand = new RelayCommand(param => {
                        lock (this)
                        {
                            // Be sure to offer the user the chance to cancel the cancel...
                            this.Canceled = (MessageBoxResult.Yes == MessageBox.Show(SpindleBA.View, "Are you sure you want to cancel?", "SPINDLE", MessageBoxButton.YesNo, MessageBoxImage.Hand));
                        }
                    },
                    param => this.State == InstallationState.Applying);
                }

                return this.cancelCommand;
            }
        }

        public bool CancelEnabled
        {
            get
            {
                return this.CancelCommand.CanExecute(this);
            }
        }

        /// <summary>
        /// Once true, the engine callbacks below return Cancel, and Title shows "Canceled" if the
        /// apply ends in Failed. Answering No leaves or sets it false.
        /// </summary>
        public bool Canceled
        {
            get
            {
                return this.canceled;
            }

            set
            {
                if (this.canceled != value)
                {
                    this.canceled = value;
                    this.OnPropertyChanged("Canceled");
                }
            }
        }

        /// <summary>
        /// Gets the WiX bootstrapper application that is hosting this view model.
        /// </summary>
        /// <value>The WiX bootstrapper application that is hosting this view model.</value>
        public BootstrapperApplication Bootstrapper
        {
            get;
            private set;
        }

        #region Engine event handlers

        /// <summary>
        /// Called when the Bootstrapper Application has been applied (so we can return a Result).
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments for the event.</param>
        private void OnApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            // The view's state is set from the apply status: success gives Applied and anything
            // else gives Failed, unless a 1223 error restored the state from before the apply.
            if (this.State != this.PreApplyState)
            {
                // Example: a success status after Applying gives Applied; an error status gives
                // Failed.
                this.State = Hresult.Succeeded(e.Status) ? InstallationState.Applied : InstallationState.Failed;
            }
        }

        /// <summary>
        /// Called when a package (Bundle or MSI) detection phase has completed (so we can update the state).
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments for the event.</param>
        private void OnDetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            if (e.PackageId == "d43c4635fe7e4e3e81753bddf6fcdbaa" || e.PackageId == "a2524496b2d848318cabd0e2cbe0b314")
            {                
                // Absent does not replace DetectOlder, so an older related install that has
                // already been detected keeps the update path. Present replaces any earlier state,
                // including DetectOlder.
                if (e.State == PackageState.Absent && this.State != InstallationState.DetectOlder)
                {
                    this.State = InstallationState.DetectedAbsent;
                }

                if (e.State == PackageState.Present)
                {
                    this.State = InstallationState.DetectedPresent;
                }
            }
        }

        #endregion

        /// <summary>
        /// Gets the title for the current state.
        /// </summary>
        /// <value>The title for the current state.</value>
        public string Title
        {
            get 
            {
                // Builds the heading from State and, while applying, after success or after
                // failure, from PlannedAction.
                switch (this.State)
                {
                case InstallationState.Initializing:
                    return "Initializing...";

                case InstallationState.DetectedPresent:
                    return "Installed";
                case InstallationState.DetectedNewer:
                    return "Newer version installed";
                case InstallationState.DetectOlder:
                    return "Older version installed";
                case InstallationState.DetectedAbsent:
                    return "Not installed";

                case InstallationState.Applying:
                    switch (this.PlannedAction)
                    {
                    case LaunchAction.Install:
                        // PlannedAction Install covers both fresh installs and updates; isUpdate
                        // picks the wording.
                        return isUpdate ? "Updating..." : "Installing...";

                    case LaunchAction.Repair:
                        return "Repairing...";

                    case LaunchAction.Uninstall:
                        return "Uninstalling...";

                    case LaunchAction.UpdateReplace:
                    case LaunchAction.UpdateReplaceEmbedded:
                        return "Updating...";

                    default:
                        return "Unexpected action state";
                    }

                case InstallationState.Applied:
                    switch (this.PlannedAction)
                    {
                    case LaunchAction.Install:
                        return isUpdate ? "Successfully updated" : "Successfully installed";

                    case LaunchAction.Repair:
                        return "Successfully repaired";

                    case LaunchAction.Uninstall:
                        return "Successfully uninstalled";

                    case LaunchAction.UpdateReplace:
                    case LaunchAction.UpdateReplaceEmbedded:
                        return "Successfully updated";

                    default:
                        return "Unexpected action state";
                    }

                case InstallationState.Failed:
                    // Cancellation takes precedence over the action wording, because a cancel also
                    // ends the apply with a failure status.
                    if (this.Canceled)
                    {
                        return "Canceled";
                    }
                    else if (this.PlannedAction != LaunchAction.Unknown)
                    {
                        switch (this.PlannedAction)
                        {
                        case LaunchAction.Install:
                            return isUpdate ? "Failed to update" : "Failed to install";

                        case LaunchAction.Repair:
                            return "Failed to repair";

                        case LaunchAction.Uninstall:
                            return "Failed to uninstall";

                        case LaunchAction.UpdateReplace:
                        case LaunchAction.UpdateReplaceEmbedded:
                            return "Failed to update";

                        default:
                            return "Unexpected action state";
                        }
                    }
                    else
                    {
                        return "Unexpected failure";
                    }

                default:
                    return "Unknown view model state";
                }
            }
        }

        /// <summary>
        /// Gets the try again command.
        /// </summary>
        /// <value>The try again command.</value>
        public ICommand TryAgainCommand
        {
            get
            {
                if (this.tryAgainCommand == null)
                {
                    // Retries by planning the last PlannedAction again; it is enabled only in
                    // Failed.
                    this.tryAgainCommand = new RelayCommand(param => this.Plan(this.PlannedAction),
                                                            param => this.State == InstallationState.Failed);
                }

                return this.tryAgainCommand;
            }
        }
        public bool TryAgainEnabled
        {
            get
            {
                return TryAgainCommand.CanExecute(this);
            }
        }

        /// <summary>
        /// Last action passed to Plan; Title, TryAgainCommand and SelectedFolderVisible read it.
        /// </summary>
        public LaunchAction PlannedAction { get; set; }

        /// <summary>
        /// Records the action before asking the engine to plan, so the engine's plan callbacks and
        /// Title see the action that is being planned. The result arrives later through PlanBegin,
        /// PlanPackageComplete and PlanComplete.
        /// </summary>
        public void Plan(LaunchAction action)
        {
            this.PlannedAction = action;
            this.Bootstrapper.Engine.Plan(this.PlannedAction);
        }

        /// <summary>
        /// The progress bar is shown only while Applying.
        /// </summary>
        public bool ProgressEnabled
        {
            get { return InstallationState.Applying == this.State; }
        }

        public int Progress
        {
            get
            {
                return this.progress;
            }

            set
            {
                // Changes are raised only when the value differs, so repeated equal percentages
                // from the engine cause no UI updates.
                if (this.progress != value)
                {
                    this.progress = value;
                    this.OnPropertyChanged("Progress");
                }
            }
        }
        public string Message
        {
            get
            {
                return this.message;
            }

            set
            {
                // Holds the latest MSI message or error text for display; equal strings raise
                // nothing.
                if (this.message != value)
                {
                    this.message = value;
                    this.OnPropertyChanged("Message");
                }
            }
        }

        #region Engine event handlers

        private void PlanBegin(object sender, PlanBeginEventArgs e)
        {            
            lock (this)
            {
                // Layout only caches payloads, so it has one phase; every other action adds an
                // execute phase. Example: Install gives 2 and Layout gives 1.
                this.progressPhases = 1 + (LaunchAction.Layout == this.PlannedAction ? 0 : 1);

                // Clearing here lets a retry or a second plan rebuild the order from 0 without
                // duplicate-key failures from Add.
                this.executingPackageOrderIndex.Clear();
            }
        }

        private void PlanPackageComplete(object sender, PlanPackageCompleteEventArgs e)
        {
            // Packages with no execute action are left out, so indexes count only packages that
            // will run. Example: if the second of three planned packages has None, the others get
            // 0 and 1.
            if (e.Execute != ActionState.None)
            {
                lock (this)
                {
                    // Dictionary.Add throws if the same package id is reported twice within one
                    // plan.
                    this.executingPackageOrderIndex.Add(e.PackageId, this.executingPackageOrderIndex.Count);
                }
            }
        }

        private void ExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
            lock (this)
            {
                this.Message = e.Message;
                // Each engine callback answers Cancel once the user has confirmed cancelling,
                // which is how the engine learns of the cancel.
                e.Result = this.Canceled ? BurnResult.Cancel : BurnResult.Ok;
            }
        }

        private void ApplyProgress(object sender, ProgressEventArgs e)
        {
            lock (this)
            {
                // Overall progress only carries the cancel answer; the displayed percentage comes
                // from the cache and execute events.
                e.Result = this.Canceled ? BurnResult.Cancel : BurnResult.Ok;
            }
        }

        private void CacheAcquireProgress(object sender, CacheAcquireProgressEventArgs e)
        {
            lock (this)
            {
                this.cacheProgress = e.OverallPercentage;

                // Averages the phases; this depends on PlanBegin having set progressPhases.
                // Example: with 2 phases, cache at 60 and execute still 0 give 30.
                this.Progress = (this.cacheProgress + this.executeProgress) / this.progressPhases;

                e.Result = this.Canceled ? BurnResult.Cancel : BurnResult.Ok;
            }
        }

        private void CacheComplete(object sender, CacheCompleteEventArgs e)
        {
            lock (this)
            {
                // Cache is forced to 100 when it finishes, so the bar rests at half for a
                // two-phase plan (100 + 0) / 2 = 50, or at 100 for Layout.
                this.cacheProgress = 100;
                this.Progress = (this.cacheProgress + this.executeProgress) / this.progressPhases;
            }
        }

        /// <summary>
        /// Called when progress is made during execution.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments for the event.</param>
        private void ApplyExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            lock (this)
            {
                this.executeProgress = e.OverallPercentage;
                // This event always divides by 2. Example: cache 100 and execute 40 give 70.
                this.Progress = (this.cacheProgress + this.executeProgress) / 2;

                // When embedded, forward the progress to the parent engine.
                if (Display.Embedded == this.Bootstrapper.Command.Display)
                {
                    // The parent engine gets this package's progress and the combined overall
                    // value.
                    this.Bootstrapper.Engine.SendEmbeddedProgress(e.ProgressPercentage, this.Progress);
                }

                e.Result = this.Canceled ? BurnResult.Cancel : BurnResult.Ok;
            }
        }

        /// <summary>
        /// Called when the Burn engine has applied changes (so we can return a Result).
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments for the event.</param>
        private void ApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            // Stores the raw apply status as the application's numeric result.
            this.Result = e.Status;

            // Automatically close the wizard upon success of non-interactive install.
            if(Display.Full != this.Command.Display)
            {
                // Passive mode closes the window through its dispatcher, because this callback
                // does not run on the view's thread. Any other non-Full mode logs and shuts down
                // the bootstrapper dispatcher.
                if(Display.Passive == this.Command.Display)
                {
                    this.Bootstrapper.Engine.Log(LogLevel.Verbose, "Automatically closing the window for non-interactive install");
                    SpindleBA.View.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SpindleBA.View.Close();
                    }));
                }
                else
                {
                    this.Bootstrapper.Engine.Log(LogLevel.Verbose, "УУУУУУУУУУУУУУУУУУУУУУУУУУУУУУУУУУУУУУУУУ");
                    SpindleBA.BootstrapperDispatcher.InvokeShutdown();
                }
            }
            else if (Hresult.Succeeded(e.Status) && LaunchAction.UpdateReplace == this.PlannedAction)
            {
                this.Bootstrapper.Engine.Log(LogLevel.Verbose, "Automatically closing the window since update successful.");
                SpindleBA.View.Dispatcher.BeginInvoke(new Action(() =>
                {
                    SpindleBA.View.Close();
                }));
            }

            // Do not update the view model if the apply was restarted
            if (this.State != this.PreApplyState)
            {
                this.State = Hresult.Succeeded(e.Status) ? InstallationState.Applied : InstallationState.Failed;
            }
        }

        /// <summary>
        /// Gets and sets the window handle of the view.
        /// </summary>
        /// <value>The window handle of the view.</value>
        public IntPtr ViewWindowHandle { get; set; }

        /// <summary>
        /// Called when Burn has begun detecting, which initializes the view model.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments for the event.</param>
        private void DetectBegin(object sender, DetectBeginEventArgs e)
        {
            // Each detection pass starts from Initializing, which disables every action command
            // until a Detected state arrives.
            this.State = InstallationState.Initializing;
        }

        /// <summary>
        /// Called when Burn has created a plan to move from the current state to the requested state.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments for the event.</param>
        private void PlanComplete(object sender, PlanCompleteEventArgs e)
        {
            // On success, the current state is saved so a user-cancelled error during apply can
            // return to it, then Applying is set before Apply starts so Cancel is enabled and
            // ExitEnabled is off.
            if (Hresult.Succeeded(e.Status))
            {
                this.PreApplyState = this.State;
                this.State = InstallationState.Applying;
                this.Bootstrapper.Engine.Apply(this.ViewWindowHandle);
            }
            else
            {
                // A failed plan never reaches Apply; Failed enables TryAgain to plan PlannedAction
                // again.
                this.State = InstallationState.Failed;
            }
        }

        /// <summary>
        /// Called when Burn encounters an error during apply.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments for the event.</param>
        private void ExecuteError(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs e)
        {
            lock (this)
            {
                if (!this.Canceled)
                {
                    if (InstallationState.Applying == this.State && (int)Error.UserCancelled == e.ErrorCode)
                    {
                        this.State = this.PreApplyState;
                    }
                    else
                    {
                        this.Message = e.ErrorMessage;

                        if (Display.Full == this.Bootstrapper.Command.Display)
                        {
                            // Proxy or server authentication errors are answered TryAgain at once,
                            // without a dialog.
                            if (ErrorType.HttpServerAuthentication == e.ErrorType ||
                                ErrorType.HttpProxyAuthentication == e.ErrorType)
                            {
                                e.Result = BurnResult.TryAgain;
                            }
                            else
                            {
                                MessageBoxButton msgbox = MessageBoxButton.OK;
                                // The low four bits of UIHint pick the buttons; the numbers match
                                // MessageBoxButton values. Hints 2 and 5 and above are not mapped
                                // and fall back to OK.
                                switch (e.UIHint & 0xF)
                                {
                                case 0:
                                    msgbox = MessageBoxButton.OK;
                                    break;

                                case 1:
                                    msgbox = MessageBoxButton.OKCancel;
                                    break;

                                case 3:
                                    msgbox = MessageBoxButton.YesNoCancel;
                                    break;

                                case 4:
                                    msgbox = MessageBoxButton.YesNo;
                                    break;
                                }
                                MessageBoxResult result = MessageBoxResult.None;
                                // Invoke blocks this engine callback until the dialog closes, so
                                // the engine waits for the answer before it goes on. The lock is
                                // let go meanwhile: Cancel takes it on the view's thread, which
                                // this callback waits for.
                                System.Threading.Monitor.Exit(this);
                                try
                                {
                                    SpindleBA.View.Dispatcher.Invoke(new Action(() => result = MessageBox.Show(SpindleBA.View, e.ErrorMessage, "SPINDLE", msgbox, MessageBoxImage.Hand)));
                                }
                                finally
                                {
                                    System.Threading.Monitor.Enter(this);
                                }
                                // The dialog's answer is returned only when the hint was mapped.
                                // Example: hint 4 shows YesNo and returns the user's Yes or No;
                                // hint 2 shows OK but 2 != 0, so e.Result is left unchanged.
                                // MessageBoxResult is cast to the Burn result by its numeric
                                // value.
                                if ((e.UIHint & 0xF) == (int)msgbox)
                                {
                                    e.Result = (BurnResult)result;
                                }
                            }
                        }
                    }
                }
                else
                {
                    e.Result = BurnResult.Cancel;
                }
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets whether a desktop shortcut should be created.
        /// </summary>
        /// <value>Whether a desktop shortcut should be created.</value>
        public bool? CreateDesktopShortcut
        {
            get
            {
                return this.Bootstrapper.Engine.StringVariables.Contains("CreateDesktopShortcut") && !string.IsNullOrEmpty(this.Bootstrapper.Engine.StringVariables["CreateDesktopShortcut"]);
            }
            set
            {
                this.Bootstrapper.Engine.StringVariables["CreateDesktopShortcut"] = (value.HasValue && value.Value) ? bool.TrueString : null;
            }
        }

        /// <summary>
        /// Same storage rule as CreateDesktopShortcut, kept in the CreateStartMenuShortcut engine
        /// variable, whose name differs in case from the property.
        /// </summary>
        public bool? CreateStartmenuShortcut
        {
            get
            {
                return this.Bootstrapper.Engine.StringVariables.Contains("CreateStartMenuShortcut") && !string.IsNullOrEmpty(this.Bootstrapper.Engine.StringVariables["CreateStartMenuShortcut"]);
            }
            set
            {
                this.Bootstrapper.Engine.StringVariables["CreateStartMenuShortcut"] = (value.HasValue && value.Value) ? bool.TrueString : null;
            }
        }

        /// <summary>
        /// Same storage rule, kept in the InstallService engine variable.
        /// </summary>
        public bool? InstallService
        {
            get
            {
                return this.Bootstrapper.Engine.StringVariables.Contains("InstallService") && !string.IsNullOrEmpty(this.Bootstrapper.Engine.StringVariables["InstallService"]);
            }
            set
            {
                this.Bootstrapper.Engine.StringVariables["InstallService"] = (value.HasValue && value.Value) ? bool.TrueString : null;
            }
        }

        /// <summary>
        /// Reads and writes the InstallFolder engine variable directly, so the value the engine
        /// plans with is always the one shown. The setter raises no change notification, so callers
        /// raise it themselves.
        /// </summary>
        public string InstallDirectory
        {
            get
            {
                return this.Bootstrapper.Engine.StringVariables["InstallFolder"];
            }
            set
            {
                this.Bootstrapper.Engine.StringVariables["InstallFolder"] = value;
            }
        }

        public bool SelectedFolderVisible
        {
            get
            {
                // The folder is shown while install is possible, and it stays shown while an
                // install is being applied.
                return InstallEnabled || (this.State == InstallationState.Applying && this.PlannedAction == LaunchAction.Install);
            }
        }

        /// <summary>
        /// State captured when apply started; ExecuteError restores it on a user-cancelled error,
        /// and both apply-complete handlers compare against it.
        /// </summary>
        public InstallationState PreApplyState { get; set; }

        private System.Windows.Controls.Page _content;
        /// <summary>
        /// The page shown by the window; every setter call raises a notification, even for the same
        /// page.
        /// </summary>
        public System.Windows.Controls.Page PageContent
        {
            get
            {
                return _content;
            }
            set
            {
                _content = value;
                OnPropertyChanged("PageContent");
            }
        }

        /// <summary>
        /// Snapshot taken when the advanced page opens, so GoBack can undo edits made there.
        /// </summary>
        string _cachedInstallDirectory;
        bool? _cachedCreateDesktopShortcut;
        bool? _cachedCreateStartMenuShortcut;
        bool? _cachedInstallService;
        /// <summary>
        /// Builds a new command on each read. It snapshots the four options and then swaps to
        /// AdvancedPage; it is enabled only in DetectedAbsent.
        /// </summary>
        public ICommand GoToAdvanced
        {
            get
            {
                return new RelayCommand(param =>
                {
                    this._cachedInstallDirectory = this.InstallDirectory;
                    this._cachedCreateDesktopShortcut = this.CreateDesktopShortcut;
                    this._cachedCreateStartMenuShortcut = this.CreateStartmenuShortcut;
                    this._cachedInstallService = this.InstallService;
                    this.PageContent = new AdvancedPage(this);
                }, param => this.State == InstallationState.DetectedAbsent);
            }
        }

        public bool SelectFolderEnabled
        {
            get
            {
                return this.State == InstallationState.DetectedAbsent;
            }
        }

        public ICommand SelectFolder
        {
            get
            {
                // Builds a new command on each read and also stores it in the field. The folder
                // dialog runs synchronously on the bootstrapper dispatcher, with the current
                // install folder preselected.
                return selectFolder = new RelayCommand(param =>
                {
                        SpindleBA.BootstrapperDispatcher.Invoke(
                            new Action(() =>
                            {
                                try
                                {
                                    var dlg = new System.Windows.Forms.FolderBrowserDialog();
                                    dlg.RootFolder = Environment.SpecialFolder.MyComputer;
                                    dlg.SelectedPath = InstallDirectory;
                                    System.Windows.Forms.DialogResult result = dlg.ShowDialog();
                                    if (System.Windows.Forms.DialogResult.OK == result)
                                    {
                                        this.InstallDirectory = dlg.SelectedPath;
                                        // Raised by hand because the InstallDirectory setter does
                                        // not notify.
                                        this.OnPropertyChanged("InstallDirectory");
                                    }
                                }
                                catch (Exception e)
                                {
                                    // Any failure while showing the dialog is reported in a
                                    // message box with its stack trace instead of escaping the
                                    // command.
                                    MessageBox.Show(e.Message + "\r\n\r\n" + e.StackTrace);
                                }
                            }));
                }, param => State == InstallationState.DetectedAbsent);
            }
        }

        /// <summary>
        /// Restores the snapshot taken by GoToAdvanced and returns to MainPage. Without that
        /// snapshot the install folder becomes null and the three options become false.
        /// </summary>
        public ICommand GoBack
        {
            get
            {
                return new RelayCommand(param =>
                {
                    this.InstallDirectory = this._cachedInstallDirectory;
                    this.CreateDesktopShortcut = this._cachedCreateDesktopShortcut;
                    this.CreateStartmenuShortcut = this._cachedCreateStartMenuShortcut;
                    this.InstallService = this._cachedInstallService;
                    this.PageContent = new MainPage(this);
                });
            }
        }

        /// <summary>
        /// Keeps whatever was edited on the advanced page, since those edits already went into
        /// engine variables, and only returns to MainPage.
        /// </summary>
        public ICommand Apply
        {
            get
            {
                return new RelayCommand(param =>
                {
                    this.PageContent = new MainPage(this);
                });
            }
        }
    }
}
