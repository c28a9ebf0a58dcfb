/*
 * Hosts the display window: it reads screen, connection and behaviour settings from MPDisplay.xml
 * in a data folder found through the registry, builds the GUIBase skin into MainFrame, and
 * connects to a net.tcp WCF service as its duplex callback target. Startup runs from
 * ContentRendered in a set order: LoadSettings, then InitializeGUI, then
 * InitializeServerConnection, because the connection uses the loaded address and the GUI's
 * property list. Server messages reach the GUI through the IMessageCallback methods, and GUI
 * messages go back through the static client. Failures show an error image and set HasException;
 * the next mouse press either reloads everything or closes the window. One timer, guarded by
 * reconnectLock, retries the connection after a fault or a failed connect.
 */
namespace MPDisplay.Skin.Controls {
    using System;
    using System.IO;
    using System.Net;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Threading;
    using System.Windows.Interop;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Imaging;
    using global::MPDisplay.API;
    using global::MPDisplay.GUIFramework;
    using global::MPDisplay.GUIFramework.GUI.Settings;
    using global::MPDisplay.Utils;
    using Microsoft.Win32;
    using System.Runtime;
    using System.Security;
    using System.Security.Permissions;
    
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.ControlAppDomain)]
    public partial class MPDisplay : System.Windows.Window, IMessageCallback, System.ComponentModel.INotifyPropertyChanged {
        /// <summary>
        /// Static and created in the constructor; every handler writes to it, so it is null only
        /// when the data folder was not found.
        /// </summary>
        public static MPD2_Log Log;

        /// <summary>
        /// Ends with a backslash because file names are appended directly, e.g. ProgramData +
        /// "MPDisplay.xml".
        /// </summary>
        private string ProgramData = @"C:\ProgramData\MPDisplay++\";
        /// <summary>
        /// Both image paths are rebuilt in LoadSettings from the configured aspect ratio; these
        /// values apply only before that runs.
        /// </summary>
        private string ImageError = @"\Images\Error16x9.png";
        private string ImageSplash = @"\Images\Splash16x9.png";

        /// <summary>
        /// Set true at the end of a successful startup; the restart path clears it so
        /// MainWindow_Loaded runs its body again.
        /// </summary>
        private bool IsGUILoaded = false;
        /// <summary>
        /// Set by every exception path and by the GUI exception event; OnPreviewMouseDown reads it
        /// to decide on a restart.
        /// </summary>
        private bool HasException = false;
        private bool RestartOnException = true;
        private string connectString = string.Empty;
        private string connection_Name = string.Empty;
        private string connectionIP = string.Empty;
        private int connection_Port = 0;

        /// <summary>
        /// Static and replaced on every connection attempt, so callers must not hold on to an older
        /// instance.
        /// </summary>
        public static MessageClient MPDisplayClient;
        private MPDisplayUser ThisUser;
        /// <summary>
        /// Replaced by the GUI's own list in InitializeGUI and sent to the server inside the
        /// MPDisplayUser on each connect.
        /// </summary>
        public List<MPProperty> PropertyList = new List<MPProperty>();
        private EndpointAddress serverEndpoint;
        private NetTcpBinding serverBinding;
        /// <summary>
        /// Null whenever no retry is pending; it is only read or written under reconnectLock.
        /// </summary>
        private System.Threading.Timer ReconnectionTimer = null;
        private readonly object reconnectLock = new object();
        private GUIBase mpdisplayGUI;
        public GUIBase MPDisplayGUI {
            get {
                return mpdisplayGUI;
            }
            set {
                mpdisplayGUI = value;
            }
        }
        
        private string currentCursor;
        
        public MPDisplay() {
            // Tries the 64-bit key, then the Wow6432Node key, then the field default;
            // Registry.GetValue returns null only when the key is absent and returns the supplied
            // default when just the value is missing.
            string programData = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\MPDisplay", "ProgramDataPath", @"C:\ProgramData\MPDisplay++\") ?? (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\MPDisplay", "ProgramDataPath", @"C:\ProgramData\MPDisplay++\") ?? this.ProgramData;
            // Without the folder the window closes here, Log stays null and no handlers are
            // attached.
            if(Directory.Exists(programData)) {
                this.ProgramData = programData;
                Log = new MPD2_Log();
                Log.StartLogging(this.ProgramData + @"Logs\", "MPDisplayGUI", false);
                InitializeComponent();
                // The exception handlers use Log and MainFrame, so they are attached only once both exist.
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
                Application.Current.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(Current_DispatcherUnhandledException);
                // Borderless and fixed size by default; LoadSettings switches to a bordered,
                // resizable window when ShowWindowBorder is set.
                this.WindowStyle = WindowStyle.None;
                this.ResizeMode = ResizeMode.NoResize;
                this.DataContext = this;
                this.Closing += new CancelEventHandler(MPDisplay_Closing);
                // Startup waits for ContentRendered, when the window has been shown and has a
                // presentation source that LoadSettings can read DPI from.
                this.ContentRendered += new EventHandler(MainWindow_Loaded);
            }  else {
                MessageBox.Show("Could Not Locate MPDisplay Data Path '" + programData + "'" + Environment.NewLine + "If Problem Persists Please Reinstall MPDisplay++", "Install Error", MessageBoxButton.OK);
                this.Close();
            }
        }

        private void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) {
            Log.Error("[MPDisplay++] - [UnhandledException()] - An Unhandled Exception Occured, Sender: " + (sender != null ? sender.ToString() : "Unknown") + Environment.NewLine + e.Exception.ToString());
            // Marking it handled keeps the dispatcher running, so the error image can be shown and
            // a later click can restart.
            e.Handled = true;
            // The failing skin tree is detached before the error image replaces it.
            MainFrame.Child = null;
            HasException = true;
            GUIBase_OnGUIBaseGUIExceptionEvent(sender);
        }

        /// <summary>
        /// Runs on whichever thread threw, so the error image is set through the dispatcher; it cannot
        /// be marked handled, so the process may still end after the error image is set.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
            Log.Error("[MPDisplay++] - [UnhandledException()] - An Unhandled Exception Occured, Sender: " + (sender != null ? sender.ToString() : "Unknown") + Environment.NewLine + (e.ExceptionObject == null ? "Unknown Exception" : e.ExceptionObject is Exception ? (e.ExceptionObject as Exception).ToString() : "Unknown Exception"));
            this.Dispatcher.Invoke(new Action(delegate() {
                MainFrame.Child = null;
                HasException = true;
                GUIBase_OnGUIBaseGUIExceptionEvent(sender);
            }));
        }
        
        /// <summary>
        /// Sender and arguments are ignored, which lets the restart path call this directly with
        /// null.
        /// </summary>
        private void MainWindow_Loaded(object sender, EventArgs e) {
            if(!IsGUILoaded) {
                Log.Info("[MPDisplay++] - [Initialize] - Initialize MPDisplay Core...");
                this.LoadSettings();
                Log.Info("[MPDisplay++] - [Initialize] - Initialize GUIFramework...");
                InitializeGUI(ProgramData);
                Log.Info("[MPDisplay++] - [Initialize] - Initialize GUIFramework Complete.");
                Log.Info("[MPDisplay++] - [Initialize] - Initialize Server Connection...");
                InitializeServerConnection();
                Log.Info("[MPDisplay++] - [Initialize] - Initialize Server Connection Complete.");
                IsGUILoaded = true;
                FocusHelper.ActivateApplication("Mediaportal");
                Log.Info("[MPDisplay++] - [Initialize] - Initialize MPDisplay Core Complete.");
            } 
        }

        /// <summary>
        /// Closing always disconnects from the server; failures there are only logged and do not
        /// cancel the close.
        /// </summary>
        private void MPDisplay_Closing(object sender, CancelEventArgs e) {
            Log.Info("[MPDisplay++] - [MPDisplay_Closing()] - Closing MPDisplay GUI");
            DisconnectFromServer();
        }
        
        /// <summary>
        /// Raises PropertyChanged; with DataContext set to this window, bindings to CurrentCursor
        /// update when the setting loads.
        /// </summary>
        public string CurrentCursor {
            get {
                return currentCursor;
            }
            set {
                currentCursor = value;
                this.NotifyPropertyChanged("CurrentCursor");
            }
        }
        
        private void LoadSettings() {
            Log.Info("[MPDisplay++] - [LoadSettings()] - Loading MPDisplay Core Settings...");
            // The reader is disposed when the using block ends, so every setting is read inside
            // it.
            using (MPD_Xml xmlreader = new MPD_Xml(ProgramData + "MPDisplay.xml")) {
                
                // The aspect ratio picks the image, e.g. "16:9" gives "\Images\Error16x9.png" and
                // "4:3" gives "\Images\Error4x3.png".
                ImageError = @"\Images\Error" + xmlreader.GetValueAsString("ScreenSettings", "ScreenAspect", "16:9").Replace(":", "x") + ".png";
                ImageSplash = @"\Images\Splash" + xmlreader.GetValueAsString("ScreenSettings", "ScreenAspect", "16:9").Replace(":", "x") + ".png";
                
                // The splash stays visible until InitializeGUI puts the skin in MainFrame, or
                // remains if the skin fails to load.
                MainFrame.Child = new System.Windows.Controls.Image() {
                    Source = new BitmapImage(new Uri(ImageSplash, UriKind.RelativeOrAbsolute))
                };

                SetThreadPriority(xmlreader.GetValueAsString("Advanced", "Priority", "Normal"));
                // ProcessRenderMode applies to the whole process; turning GFXAcceleration off
                // forces software rendering.
                RenderOptions.ProcessRenderMode = xmlreader.GetValueAsBool("Advanced", "GFXAcceleration", true) ? RenderMode.Default : RenderMode.SoftwareOnly;
                RestartOnException = xmlreader.GetValueAsBool("Advanced", "RestartOnException", true);
                connectionIP = xmlreader.GetValueAsString("Connection", "IPAddress", "127.0.0.1");
                connection_Port = xmlreader.GetValueAsInt("Connection", "Port", 44444);
                connection_Name = xmlreader.GetValueAsString("Connection", "Name", "MPDisplay1");
                if(xmlreader.GetValueAsBool("ScreenSettings", "ShowWindowBorder", true)) {
                    this.WindowStyle = WindowStyle.SingleBorderWindow;
                    this.ResizeMode = ResizeMode.CanResize;
                }
                this.CurrentCursor = xmlreader.GetValueAsString("GlobalSkinSettings", "CursorStyle", "Arrow");
                GUISettings.GUIOffsetX = xmlreader.GetValueAsInt("ScreenSettings", "ScreenOffSetX", 0);
                GUISettings.GUIOffsetY = xmlreader.GetValueAsInt("ScreenSettings", "ScreenOffSetY", 0);
                
                // The integer settings are held as doubles so the DPI scaling below is not integer
                // division.
                double ScreenWidth = xmlreader.GetValueAsInt("ScreenSettings", "ScreenWidth", 1280);
                double ScreenHeight = xmlreader.GetValueAsInt("ScreenSettings", "ScreenHeight", 720); 
                double dpiX = 96.0;
                double dpiY = 96.0;
                // TransformToDevice holds the scale from device-independent units to pixels; with
                // no source the factors stay at 96.
                PresentationSource source = PresentationSource.FromVisual(this);
                if(source != null) {
                    dpiX *= source.CompositionTarget.TransformToDevice.M11;
                    dpiY *= source.CompositionTarget.TransformToDevice.M22;
                }
                Log.Info("[MPDisplay++] - [LoadSettings()] - Screen DPI Settings Detected, DPI: " + dpiX + "%");
                //convert the dpi to pixels so its gets scaled up or down
                this.Left = dpiX != 96.0 ? (GUISettings.GUIOffsetX * 96.0) / dpiX : GUISettings.GUIOffsetX;
                this.Top = dpiY != 96.0 ? (GUISettings.GUIOffsetY * 96.0) / dpiY : GUISettings.GUIOffsetY;

                this.Width = dpiX != 96.0 ? (ScreenWidth * 96.0) / dpiX : ScreenWidth;
                this.Height = dpiY != 96.0 ? (ScreenHeight * 96.0) / dpiY : ScreenHeight;
            } 
            Log.Info("[MPDisplay++] - [LoadSettings()] - MPDisplay Core Settings Loaded.");
        }
        
        /// <summary>
        /// Runs on each startup and restart, building a fresh GUIBase every time.
        /// </summary>
        private void InitializeGUI(string dataFolder) {
            // The event is static, so the handler is removed first and each restart leaves just one.
            GUIBase.OnGUIBaseGUIExceptionEvent -= new GUIExceptionEvent(GUIBase_OnGUIBaseGUIExceptionEvent);
            GUIBase.OnGUIBaseGUIExceptionEvent += new GUIExceptionEvent(GUIBase_OnGUIBaseGUIExceptionEvent);
            this.MPDisplayGUI = new GUIBase(dataFolder, Log);
            // If the GUI did not load, MainFrame and PropertyList keep their previous content and
            // no message handler is attached.
            if(MPDisplayGUI.IsGUILoaded) {
                MPDisplayGUI.GUIBaseMessageCallback += new GUIMessageEvent(MPDisplayGUI_GUIBaseMessageCallback);
                // Sharing the GUI's list means the user sent on the next connect carries the
                // skin's properties.
                PropertyList = MPDisplayGUI.PropertyList;
                MainFrame.Child = MPDisplayGUI;
            }
        }

        /// <summary>
        /// Sends asynchronously through whichever client is current; failures appear only in
        /// SendToMediaPortal_Completed.
        /// </summary>
        private void MPDisplayGUI_GUIBaseMessageCallback(object sender, MPMessage message) {
            MPDisplayClient.SendToMediaPortalAsync(message);
        }

        /// <summary>
        /// Shared by the static GUIBase event and both unhandled exception handlers, so every error
        /// path shows the same image and arms the restart.
        /// </summary>
        private void GUIBase_OnGUIBaseGUIExceptionEvent(object sender) {
            MainFrame.Child = new System.Windows.Controls.Image() {
                Source = new BitmapImage(new Uri(ImageError, UriKind.RelativeOrAbsolute))
            };
            HasException = true;
        }

        private void InitializeServerConnection() {
            Log.Info("[MPDisplay++] - [InitializeServerConnection()] - Initializing Server Connection...");
            connectString = @"net.tcp://" + connectionIP + @":" + connection_Port + @"/MPDisplayService";
            serverEndpoint = new EndpointAddress(connectString);
            serverBinding = new NetTcpBinding();
            // No transport or message security and no client credentials are used, so the server
            // binding must be set the same way.
            serverBinding.Security.Mode = SecurityMode.None;
            serverBinding.Security.Message.ClientCredentialType = MessageCredentialType.None;
            serverBinding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
            serverBinding.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.None;
            serverBinding.Name = "NetTcpBinding_IMessage";
            serverBinding.CloseTimeout = new TimeSpan(0, 10, 0);
            serverBinding.OpenTimeout = new TimeSpan(0, 10, 0);
            // The seven-day receive timeout keeps an idle duplex session open, since WCF closes a
            // session channel that receives nothing within this time.
            serverBinding.ReceiveTimeout = new TimeSpan(7, 0, 0, 0, 0);
            serverBinding.SendTimeout = new TimeSpan(0, 10, 0);
            serverBinding.TransferMode = TransferMode.Buffered;
            serverBinding.ListenBacklog = 50000;
            serverBinding.MaxConnections = 50000;
            // Message, buffer and quota sizes are all set to int.MaxValue, while nesting depth
            // stays at 32.
            serverBinding.MaxReceivedMessageSize = int.MaxValue; //bytes
            serverBinding.MaxBufferSize = int.MaxValue;
            serverBinding.MaxBufferPoolSize = int.MaxValue;
            serverBinding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            serverBinding.ReaderQuotas.MaxDepth = 32;
            serverBinding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            serverBinding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            serverBinding.ReliableSession.Enabled = false;
            serverBinding.ReliableSession.InactivityTimeout = new TimeSpan(7, 0, 0, 0, 0);
            Log.Info("[MPDisplay++] - [InitializeServerConnection()] - Server Connection Initialized.");

            // The first attempt passes null state, which the timer check in ConnectToServer lets
            // through.
            ConnectToServer(null);
        }

        /// <summary>
        /// Called directly with null or by the reconnection timer with the timer itself as state;
        /// both paths hold reconnectLock.
        /// </summary>
        private void ConnectToServer(object state) {
            lock(this.reconnectLock) {
                // A tick of a timer that has been stopped meanwhile must not replace a connected client.
                if(state != null && state != this.ReconnectionTimer) {
                    return;
                }
                Log.Info("[MPDisplay++] - [ConnectToServer()] - Attempting To Connect To MPDisplayServer....");
                // Wrapping this window in the InstanceContext makes the server's callbacks run the
                // IMessageCallback methods below.
                InstanceContext context = new InstanceContext(this);
                // Each attempt creates a new client, so the old one is unhooked and aborted first,
                // which releases its channel.
                if(MPDisplayClient != null) {
                    MPDisplayClient.InnerChannel.Faulted -= new EventHandler(Channel_Faulted);
                    MPDisplayClient.ConnectCompleted -= Connect_Completed;
                    MPDisplayClient.DisconnectCompleted -= Disconnect_Completed;
                    MPDisplayClient.SendToMediaPortalCompleted -= SendToMediaPortal_Completed;
                    MPDisplayClient.Abort();
                }
                MPDisplayClient = new MessageClient(context, serverBinding, serverEndpoint);
                MPDisplayClient.InnerChannel.Faulted += new EventHandler(Channel_Faulted);
                MPDisplayClient.ConnectCompleted += Connect_Completed;
                MPDisplayClient.DisconnectCompleted += Disconnect_Completed;
                MPDisplayClient.SendToMediaPortalCompleted += SendToMediaPortal_Completed;     

                // A new user is built per attempt with the current name and property list, so a
                // restart sends the new GUI's list.
                ThisUser = new MPDisplayUser(connection_Name, PropertyList);
                // The outcome arrives in Connect_Completed, which either stops the timer or starts
                // it.
                MPDisplayClient.ConnectAsync(ThisUser);
            }
        }

        /// <summary>
        /// Uses the blocking Disconnect; any exception, such as one from a faulted or missing
        /// client, is logged and swallowed so closing and restarting continue.
        /// </summary>
        private void DisconnectFromServer() {
            try {
                Log.Info("[MPDisplay++] - [DisconnectFromServer()] - Disconnecting From MPDisplay Server...");
                MPDisplayClient.Disconnect();
                Log.Info("[MPDisplay++] - [DisconnectFromServer()] - Disconneced From MPDisplay Server.");
            } catch(Exception ex) {
                Log.Error("[MPDisplay++] - [DisconnectFromServer()] - Error Disconnecting From MPDisplay Server " + Environment.NewLine + ex.ToString());
            }
        }

        
        /// <summary>
        /// A faulted channel cannot be reused, so this only starts the timer; the tick builds a new
        /// client.
        /// </summary>
        private void Channel_Faulted(object sender, EventArgs e) {
            Log.Info("[MPDisplay++] - [Channel_Faulted()] - Server Connection Faulted, The Channel Between GUI And The Server Is Down. Attempting To Reconnect...");
            ReconnectToServer();
        }

        /// <summary>
        /// Success stops retries; an error starts the timer, or does nothing if it is already
        /// running.
        /// </summary>
        private void Connect_Completed(object sender, ConnectCompletedEventArgs e) {
            if(e.Error == null) {
                Log.Info("[MPDisplay++] - [Connect_Completed()] - Connection Successfully Established To MPDisplay Server");
                StopTryingToReconnect();
            } else {
                Log.Error("[MPDisplay++] - [Connect_Completed()] - Failed To Establish A Connection To MPDisplay Server,  EndPoint:" + connectString + Environment.NewLine + e.Error.ToString());
                ReconnectToServer();
            }
        }

        private void ReconnectToServer() {
            lock(this.reconnectLock) {
                if(ReconnectionTimer == null) {
                    // The timer is its own state, so ConnectToServer can tell a tick of a stopped timer.
                    ReconnectionTimer = new System.Threading.Timer(new TimerCallback(ConnectToServer));
                    // The first retry comes after 10 seconds, then every 30 seconds until a
                    // connect succeeds.
                    ReconnectionTimer.Change(10000, 30000);
                }
            }
        }

        private void StopTryingToReconnect() {
            lock(this.reconnectLock) {
                if(ReconnectionTimer != null) {
                    // Disposing does not wait for a callback already running; that tick finds the
                    // timer stopped and does nothing.
                    ReconnectionTimer.Dispose();
                }
                ReconnectionTimer = null;
            }
        }

        private void Disconnect_Completed(object sender, AsyncCompletedEventArgs e) {
            if(e.Error == null) {
                Log.Info("[MPDisplay++] - [Disconnect_Completed()] - Successfully Disconnected From MPDisplay Server");
            } else {
                Log.Error("[MPDisplay++] - [Disconnect_Completed()] - Failed To Disconnect From MPDisplay Server." + Environment.NewLine + e.Error.Message);
            }
        }

        /// <summary>
        /// Success needs no action; only errors are logged.
        /// </summary>
        private void SendToMediaPortal_Completed(object sender, AsyncCompletedEventArgs e) {
            if(e.Error == null) {
            } else {
                Log.Error("[MPDisplay++] - [SendToMediaPortal_Completed()] - Failed To Send Message To MediaPortal." + Environment.NewLine + e.Error.Message);
            }
        }

        /// <summary>
        /// The three receive methods forward to the GUI and drop messages while no GUI exists.
        /// </summary>
        public void ReceiveMPPropertyMessage(MPProperty property) {
            if(MPDisplayGUI != null) {
                MPDisplayGUI.OnPropertyReceived(property);
            }
        }

        public void ReceiveMPGUIListMessage(MPGUIList property) {
            if(MPDisplayGUI != null) {
                MPDisplayGUI.OnListMessageReceived(property);
            }
        }

        public void ReceiveMPMultiMessage(MPMultiMessage property) {
            if (MPDisplayGUI != null) {
                MPDisplayGUI.OnMultiMessageReceived(property);
            }
        }

        public void UserConnected(MPDisplayUser user) { 
        }

        /// <summary>
        /// Only the user named "MPDisplayPlugin" closes the window; other disconnects are ignored.
        /// </summary>
        public void UserDisconneted(MPDisplayUser user) {
            if(user != null) {
                if(user.UserName == "MPDisplayPlugin") {
                    Log.Info("[MPDisplay++] - [UserDisconneted()] - MPDisplayPlugin Has Disconnected From The Server, Closing MPDisplay++");
                    // Callbacks run off the UI thread because UseSynchronizationContext is false,
                    // so Close is marshalled to the dispatcher.
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate() {
                        this.Close();
                    }));                    
                }
            }
        }
        
        public void ReceiveMPDisplayMessage(MPMessage message) { 
        }

        /// <summary>
        /// Matches by enum name, e.g. "Highest" selects ThreadPriority.Highest; an unknown name
        /// leaves the priority unchanged. Called from LoadSettings, so it sets the UI thread's
        /// priority.
        /// </summary>
        private void SetThreadPriority(string priority) {
            if(System.Threading.Thread.CurrentThread.Priority.ToString() != priority) {
                foreach(ThreadPriority pri in Enum.GetValues(typeof(ThreadPriority))) {
                    if(pri.ToString() == priority) {
                        System.Threading.Thread.CurrentThread.Priority = pri; 
                    }
                }
            }
        }
        
        //INPUT
        
        protected override void OnActivated(EventArgs e) {
            base.OnActivated(e);
        }
        
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e) {
            base.OnPreviewMouseUp(e);
        }

        protected override void OnMouseEnter(MouseEventArgs e) {
            base.OnMouseEnter(e);
        }

        /// <summary>
        /// Any mouse press while HasException is set triggers a restart or a close, after the base
        /// handling runs.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e) {
            base.OnPreviewMouseDown(e);
            if(HasException) {
                if(RestartOnException) {
                    Log.Info("[MPDisplay++] - [RestartOnException] - RestartOnException Is Enabled, Attempting To Restart MPDisplay++...");
                    MainFrame.Child = null;
                    // An empty Invoke at Background priority returns only after queued work of
                    // higher priority, including rendering, has run, so the cleared frame and then
                    // the splash are drawn before the reload blocks the thread.
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate {
                        
                    }));
                    MainFrame.Child = new System.Windows.Controls.Image() {
                        Source = new BitmapImage(new Uri(ImageSplash, UriKind.RelativeOrAbsolute))
                    };
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate {
                        
                    }));
                    IsGUILoaded = false;
                    HasException = false;
                    // A reload also reconnects, so the current client disconnects first.
                    DisconnectFromServer();
                    // Reruns LoadSettings, InitializeGUI and InitializeServerConnection; the new
                    // connection aborts the old client and sends a new user.
                    MainWindow_Loaded(this, null);
                    // IsGUILoaded is set whenever MainWindow_Loaded finishes without throwing,
                    // even if the new GUIBase itself did not load.
                    if(IsGUILoaded) {
                        Log.Info("[MPDisplay++] - [RestartOnException] - RestartOnException Successfull.");
                    }
                } else {
                    Log.Info("[MPDisplay++] - [RestartOnException] - RestartOnException Is Disabled, Closing MPDisplay++...");
                    this.Close();
                }
            }
        }
        
        //INTERFACES
        
        //INotifyPropertyChanged Members
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property when any handler is attached.
        /// </summary>
        public void NotifyPropertyChanged(string info) {
            if(PropertyChanged != null) {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }
    }
}
