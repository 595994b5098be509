/*
 * Runs the join flow as a single instance. With no arguments it only shows MainAccess. Otherwise a
 * named global event decides whether this process is the first copy. A later copy forwards the
 * request over a duplex named pipe to the running copy and exits. The first copy opens a WCF host
 * around a ConnManager and passes it the jid, joinauth and joinhash values. On exit the pipe
 * client is stopped, then the host is closed, each step guarded on its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using TalroLin.IPC;
using Application = System.Windows.Application;
using File = System.IO.File;

namespace TalroLin {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App {
        /// <summary>
        /// Maps a jid to its computer name; it is filled here only when compname is supplied.
        /// </summary>
        public static Dictionary<string, string> JidNameMap { get; } = new Dictionary<string, string>();
        /// <summary>
        /// Set only in the first copy; ConnectingWindow falls back to it when it has no jid of its
        /// own.
        /// </summary>
        public static string FirstJid;
        private static EventWaitHandle _sEvent;
        private ConnManager _connMan;
        private ServiceHost _host;

        private void InitializeComponents() {
            _connMan = new ConnManager();
            // Relative paths then resolve against the program folder rather than the directory of
            // whatever launched the link.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            var simpleService = new SimpleServiceServer(_connMan);
            _host = new ServiceHost(simpleService);
        }

        protected override void OnStartup(StartupEventArgs e) {
            if (e == null || e.Args.Length == 0) {
                new MainAccess().Show();
                return;
            }
            const string eventGuid = @"Global\{7A8FC214-E209-4FBC-87B2-19662B706F67}";
            // createdNew is true only for the process that first creates the named event; keeping
            // the handle in a static field holds the event open for this process's lifetime.
            _sEvent = new EventWaitHandle(false, EventResetMode.ManualReset, eventGuid, out var createdNew);
            var args = AppHelper.CleanStartupArgs(e);
            var stringArgs = AppHelper.CleanStartupArguments(e);
            if (!createdNew) {
                // A second copy never opens the host; it only forwards and shuts down.
                SendToRunningInstance(args);
                Shutdown();
                return;
            }
            InitializeComponents();
            _host.Open();
            ParseCommandLine(stringArgs);
        }

        private static bool SendToRunningInstance(IList<string> arguments) {
            // The fourth argument is appended after a semicolon, e.g. ["jidA", a, b, "PC1"] gives
            // "jidA;PC1".
            var joinString = arguments[0];
            if (arguments.Count >= 4) {
                joinString += ";" + arguments[3];
            }
            var binding = new NetNamedPipeBinding {
                OpenTimeout = new TimeSpan(0, 0, 15)
            };
            try {
                var pipeCallback = new SimpleServiceClient();
                var instanceContext = new InstanceContext(pipeCallback);
                var channel =
                    DuplexChannelFactory<ISimpleInterfaces>.CreateChannel(instanceContext, binding,
                        new EndpointAddress("net.pipe://localhost/TalroLinClient"));
                // Yields true only when the running copy accepts the jid; any failure, such as no
                // listener within the 15-second open timeout, falls through to false.
                if (channel.AddJid(joinString)) return true;
            }
            catch (Exception) {
                //ignored
            }
            return false;
        }

        private void ParseCommandLine(IDictionary<string, string> stringArgs) {
            if (!stringArgs.ContainsKey("jid") ||
                !stringArgs.ContainsKey("joinauth") ||
                !stringArgs.ContainsKey("joinhash")
            ) {
                // Exit code 450 marks a missing required key; beta and compname stay optional.
                Current.Shutdown(450);
                return;
            }
            FirstJid = stringArgs["jid"];
            var beta = false;
            var authKey = stringArgs["joinauth"];
            var hostForHash = stringArgs["joinhash"];
            if (stringArgs.ContainsKey("beta")) beta = true;
            if (stringArgs.ContainsKey("compname")) JidNameMap[FirstJid] = stringArgs["compname"];
            _connMan.StartPipeClient(authKey, hostForHash, beta);
        }

        protected override void OnExit(ExitEventArgs e) {
            base.OnExit(e);
            try {
                // The null checks cover runs that returned before InitializeComponents, i.e. no
                // arguments or a second copy.
                _connMan?.StopPipeClient();
            }
            catch (Exception) {
                //ignored
            }
            try {
                _host?.Close();
            }
            catch (Exception) {
                //ignored
            }
        }
    }
}
