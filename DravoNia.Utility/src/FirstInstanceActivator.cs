/*
 * Makes a Windows Forms app run as a single instance per channel name. A named mutex decides
 * whether this process is first. The first instance then publishes a MainFormActivator over an IPC
 * remoting channel, and later instances connect to that object to pass on their arguments.
 * Register and Activate depend on every process deriving the same ChannelName and Port. Dispose
 * unregisters the channel and releases the mutex.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Security.Principal;
using System.Threading;

namespace DravoNia.Utility
{
    public class FirstInstanceActivator : IDisposable
    {
        private string channelName = null;
        private int port = -1;
        private IpcChannel ipcChannel = null;
        private Mutex mutex = null;
        private bool? firstInstance = null;

        public string ChannelName
        {
            // With no name given, the default comes from the per-user application data path,
            // lowercased, with backslashes turned into underscores, so each user and application
            // gets its own name.
            get { return channelName ?? Application.UserAppDataPath.ToLower().Replace("\\", "_"); }
            set { channelName = value; }
        }

        public int Port
        {
            get
            {
                // Any port of 1024 or less, including the default -1, is replaced by one derived
                // from the channel name's hash. The hash is halved before Math.Abs so int.MinValue
                // cannot overflow, and the result falls in 1024 to 32766. For example, hash 5000
                // gives 2500 % 31743 + 1024 = 3524.
                if (port <= 1024)
                    return Math.Abs(ChannelName.GetHashCode() / 2) % (0x7FFF - 1024) + 1024;
                else
                    return port;
            }
        }

        public string Uri
        {
            // The path segment is ChannelName, which matches the object URI passed to
            // RemotingServices.Marshal in RegisterCore. The host and port match the server's
            // portName.
            get { return "ipc://localhost:" + Port + "/" + ChannelName; }
        }

        public bool WeAreFirst
        {
            get { return CheckFirstInstance(); }
        }

        public FirstInstanceActivator()
        {
        }

        public FirstInstanceActivator(string channelName)
        {
            this.channelName = channelName;
        }

        public FirstInstanceActivator(string channelName, int port)
        {
            this.channelName = channelName;
            this.port = port;
        }

        ~FirstInstanceActivator()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Each step swallows its own exception, so a failed unregister still lets the mutex
        /// release run, including when called from the finalizer.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            try
            {
                if (ipcChannel != null)
                    ChannelServices.UnregisterChannel(ipcChannel);
            }
            catch
            {
            }

            try
            {
                if (mutex != null)
                    mutex.ReleaseMutex();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Marshaled by reference, so calls made by another process run inside the first instance.
        /// </summary>
        public class MainFormActivator : MarshalByRefObject
        {
            private ApplicationContext context;
            private OtherInstanceCallback callback;
            private string[] activeArgs;

            public MainFormActivator(ApplicationContext context, OtherInstanceCallback callback)
            {
                this.context = context;
                this.callback = callback;
            }

            public override object InitializeLifetimeService()
            {
                // Create an infinite-life service object 
                var l = (System.Runtime.Remoting.Lifetime.ILease)base.InitializeLifetimeService();
                // A zero initial lease time means the lease never expires, so the published object
                // is not disconnected while idle.
                l.InitialLeaseTime = TimeSpan.Zero;
                return l;
            }

            public void OnOtherInstance(string[] args)
            {
                // A non-null activeArgs marks an activation in progress, and further calls are
                // ignored until it is cleared. Null arguments become an empty array.
                if (activeArgs != null)
                    return;

                this.activeArgs = args ?? new string[] { };

                // With no visible main form, the callback runs directly on the calling thread and
                // the form is not activated.
                if (context.MainForm == null || context.MainForm.Visible == false)
                {
                    try
                    {
                        if (callback != null) callback(activeArgs);
                    }
                    finally
                    {
                        activeArgs = null;
                    }
                    return;
                }

                DoActivation();
            }

            private void DoActivation()
            {
                // Re-posts itself to the form's thread, because Application.Idle handlers fire on
                // the thread that subscribed them.
                if (context.MainForm.InvokeRequired)
                {
                    context.MainForm.BeginInvoke(new Proc(DoActivation));
                    return;
                }

                Application.Idle += HandleIdle;
            }

            private void HandleIdle(object sender, EventArgs e)
            {
                try
                {
                    Application.Idle -= HandleIdle;

                    if (callback != null) callback(activeArgs);

                    // The window is brought forward and restored from minimized only when no
                    // arguments were passed.
                    if (activeArgs.Length == 0)
                    {
                        context.MainForm.Activate();
                        if (context.MainForm.WindowState == FormWindowState.Minimized)
                            context.MainForm.WindowState = FormWindowState.Normal;
                    }
                }
                finally
                {
                    activeArgs = null;
                }
            }
        }

        private bool CheckFirstInstance()
        {
            if (firstInstance.HasValue) return firstInstance.Value;

            bool createdNew;
            // createdNew is true only when no mutex with this name existed. The result is cached,
            // so repeated checks do not create more mutexes.
            mutex = new Mutex(true, this.ChannelName, out createdNew);
            firstInstance = createdNew;

            return createdNew;
        }

        private void ActivateCore(string[] args)
        {
            if (ipcChannel == null)
            {
                var clientAttrs = new System.Collections.Hashtable();
                // The "_client" suffix keeps this channel's name apart from the server channel
                // registered under ChannelName.
                clientAttrs["name"] = this.ChannelName + "_client";
                clientAttrs["secure"] = true;

                ipcChannel = new IpcChannel(clientAttrs, null, null);
                ChannelServices.RegisterChannel(ipcChannel, true);
            }

            var service = (MainFormActivator)RemotingServices.Connect(typeof(MainFormActivator), this.Uri);
            service.OnOtherInstance(args);
        }

        private void RegisterCore(ApplicationContext context, OtherInstanceCallback callback)
        {
            var channelAttrs = new System.Collections.Hashtable();
            channelAttrs["name"] = this.ChannelName;
            channelAttrs["portName"] = string.Format("localhost:{0}", this.Port);
            channelAttrs["exclusiveAddressUse"] = false;
            channelAttrs["secure"] = true;
            using (var identity = WindowsIdentity.GetCurrent())
            {
                // The current user's name is the only authorized group, so only that user's
                // processes can connect.
                channelAttrs["authorizedGroup"] = identity.Name;
            }

            ipcChannel = new IpcChannel(channelAttrs, null, null);
            ChannelServices.RegisterChannel(ipcChannel, true);

            RemotingServices.Marshal(
                new MainFormActivator(context, callback), this.ChannelName);
        }

        public bool Activate()
        {
            return Activate(null);
        }

        public bool Activate(string[] args)
        {
            // Returns false in the first instance, where there is no other instance to signal, and
            // true once the arguments have been sent.
            if (CheckFirstInstance()) return false;

            ActivateCore(args);
            return true;
        }

        public bool Register(Form mainForm, OtherInstanceCallback callback)
        {
            return Register(new ApplicationContext(mainForm), callback);
        }

        public bool Register(ApplicationContext context, OtherInstanceCallback callback)
        {
            // Only the first instance publishes the activator; any other instance gets false.
            if (!CheckFirstInstance()) return false;

            RegisterCore(context, callback);
            return true;
        }

        [Conditional("DEBUG")]
        private static void Log(string message)
        {
        }
    }
}
