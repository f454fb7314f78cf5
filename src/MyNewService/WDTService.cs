/*
 * Windows service that arms the board's watchdog only after a licence check passes, then keeps
 * reloading its timeout. The constructor runs chip detection once. OnStart loads the RSA keys and
 * activation code from the registry, builds the activation request through Activator, checks the
 * code, then checks ResetDelay and the detection result; it stops the service on any failure. If
 * all checks pass, a ten-second delay leads to initWDT, which programs an initial timeout, starts
 * a 333 ms timer and starts the chip's watchdog. Each tick rewrites the timeout with ResetDelay,
 * so the machine resets only if ticking stops; OnStop and OnShutdown disarm the watchdog.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
//events log -----------------------------------
using System.Diagnostics;
using Timer = System.Timers.Timer;
//-----

using WDTLManager;
using Microsoft.Win32;

using comSIO;
//for message boxes
using System.Windows.Forms;
//for installer
using System.Configuration.Install;
using System.Reflection;

namespace MyNewService
{
    public class WDTService : ServiceBase
    {

        private EventLog eventLog1;
        private System.Timers.Timer timer;
        private System.Timers.Timer timerDealy;
        private int ResetDelay;

        private WDTLManager.Activator activator;

        /// <summary>
        /// Result of ChipUtils.datection from the constructor: 0 for success, 1 for no index port,
        /// 2 for an unsupported chip. OnStart refuses to arm the watchdog unless it is 0.
        /// </summary>
        private int wdtStatus;
        /// <summary>
        /// Counts timer ticks; it is volatile because Elapsed handlers run on thread-pool threads.
        /// Its value is only written to the log in OnStart.
        /// </summary>
        private volatile Int32 timerCnt = 0;
        /// <summary>
        /// Registry.GetValue returns the supplied default when a value under this key is missing,
        /// and null when the key itself is missing.
        /// </summary>
        private const string REGISTRY_KEY = @"HKEY_LOCAL_MACHINE\Software\Wow6432Node\WDTManager";
        private const string REGISTY_VALUE_PRIVATEKEY = "PrivateKey";
        private const string REGISTY_VALUE_SRV_PUBKEY = "PublicKeyServer";
        private const string REGISTY_VALUE_ACTCODE = "ActivationCode";
        private const string REGISTY_VALUE_RDELAY = "ResetDelay";
        private System.ComponentModel.IContainer components = null;
        private int eventId = 1;

        public WDTService()
        {
            InitializeComponent();
            // The event source must exist before eventLog1 can write; creating it needs
            // administrator rights, which a service running as LocalSystem has.
            if (!EventLog.SourceExists("Service"))
            {
                EventLog.CreateEventSource(
                    "Service", "WDTService2");
            }
            eventLog1 = new System.Diagnostics.EventLog();
            eventLog1.Source = "Service";
            eventLog1.Log = "WDTService2";
            timerCnt = 0;
            eventLog1.WriteEntry("In init");
            //chip and base datection
            wdtStatus = ChipUtils.datection();
        }
        protected override void OnStart(string[] args)
        {
            eventLog1.WriteEntry("In OnStart" + timerCnt.ToString());

            EncriptorRSA client = null;
            EncriptorRSA server = null;
            //try activate
            try
            {
                //init RSA
                client = new EncriptorRSA();
                // Read the private key value from the registry.
                string keyClientPrivate = Convert.ToString(Registry.GetValue(REGISTRY_KEY, REGISTY_VALUE_PRIVATEKEY, 0));
                // A missing value falls back to the default 0 and reaches DesPrivateKey as the
                // string "0"; any exception from either key load ends in the catch below.
                client.DesPrivateKey(keyClientPrivate);

                //load server public key
                server = new EncriptorRSA();
                string keyServerPublic = Convert.ToString(Registry.GetValue(REGISTRY_KEY, REGISTY_VALUE_SRV_PUBKEY, 0));
                server.DesPrivateKey(keyServerPublic);
            }
            catch (Exception ex)
            {
                eventLog1.WriteEntry("Activation error - valid coupe of keys no found. ", EventLogEntryType.Error, eventId++);
                Stop();
                return;
            }
            // The activator is built from the two keys just loaded. createAcrivationReques must
            // run before activate, because activate compares against the key1 it computes.
            activator = new WDTLManager.Activator(server, client);
            activator.createAcrivationReques();

            try
            {
                // An exception thrown while checking the code and a code that does not match are
                // both logged as warnings and both stop the service.
                activator.activate(Convert.ToString(Registry.GetValue(REGISTRY_KEY, REGISTY_VALUE_ACTCODE, 0)));
            }
            catch (Exception exept)
            {
                eventLog1.WriteEntry("Activation error - no valid activation.", EventLogEntryType.Warning, eventId++);
                activator = null;
                Stop();
                return;
            }
            if (!activator.activated)
            {
                eventLog1.WriteEntry("Activation error - no valid activation.", EventLogEntryType.Warning, eventId++);
                activator = null;
                Stop();
                return;
            }
            // Defaults to 9 when the value is missing. If the whole key is missing, GetValue
            // returns null and Convert.ToInt32 turns that into 0, which the next check rejects.
            ResetDelay = Convert.ToInt32(Registry.GetValue(REGISTRY_KEY, REGISTY_VALUE_RDELAY, 9));
            eventLog1.WriteEntry("ResetDelay = " + ResetDelay.ToString(), EventLogEntryType.Information, eventId++);

            // Only zero is rejected here; other values are later cast to byte, so 300 becomes 44
            // and 256 becomes 0.
            if (ResetDelay == 0)
            {
                eventLog1.WriteEntry("Timout out of range.", EventLogEntryType.Warning, eventId++);
                Stop();
                return;
            }

            //Check logical device.
            if (wdtStatus != 0)
            {
                eventLog1.WriteEntry("Chip Detection error! code: " + wdtStatus.ToString(), EventLogEntryType.Warning, eventId++);
                Stop();
                return;
            }
            //---------------
            timerDealy = new System.Timers.Timer();
            //set delay before start
            timerDealy.Interval = 10000; // value in milliseconds
            timerDealy.Elapsed += new ElapsedEventHandler(OnDelayTimer); // everytime its elapsed it will call OnDelayTimer
            // Arming is deferred until ten seconds after OnStart returns, so OnStart itself
            // finishes without touching the watchdog.
            timerDealy.Start();
        }
        //---------
        void initWDT()
        {
            eventLog1.WriteEntry("Initialize WDT");
            // System.Timers.Timer repeats by default, so it is stopped first; otherwise initWDT
            // would run again every ten seconds and create another tick timer each time.
            timerDealy.Stop();
            //Check logical device.
            comSIO.ChipUtils.datection();
            // Detection has just been repeated, which re-sends the configuration entry sequence
            // and reloads the command tables, but its result is discarded. The timeout register
            // then gets 33 before the first tick and before startWDT.
            ChipUtils.setTimeout(33);
            //---------------
            timer = new System.Timers.Timer();
            // Ticks every 333 ms, reloading the timeout about three times a second for as long as
            // the process keeps running its timers.
            timer.Interval = 333; // value in milliseconds
            timer.Elapsed += new ElapsedEventHandler(OnTimer); // everytime its elapsed it will call OnTimer
            timer.Start();
            //Start Counter
            ChipUtils.startWDT();
        }
        
        public void OnDelayTimer(object sender, ElapsedEventArgs args)
        {
            initWDT();
        }
        public void OnTimer(object sender, ElapsedEventArgs args)
        {
            timerCnt++;
            // The byte cast keeps the low eight bits of ResetDelay; if that gives 0, setTimeout
            // uses the chip table's own value instead.
            ChipUtils.setTimeout((byte)ResetDelay);
        }
        protected override void OnStop()
        {
            eventLog1.WriteEntry("In OnStop.");
            // Disarms the chip, so stopping the service does not lead to a reset.
            ChipUtils.stopWDT();
        }
        protected override void OnShutdown()
        {
            eventLog1.WriteEntry("In OnShutdown.");
            // Same disarm on system shutdown, so the watchdog does not fire while the machine goes
            // down.
            ChipUtils.stopWDT();
        }

        protected override void OnContinue()
        {
            eventLog1.WriteEntry("In OnContinue.");
            // Resumes the reloads and re-arms the chip that OnPause disarmed; timer exists only
            // after initWDT has run, so before that there is nothing to resume.
            if (timer != null)
            {
                timer.Start();
                ChipUtils.startWDT();
            }
        }

       

        protected override void OnPause()
        {
            eventLog1.WriteEntry("In OnPause.");
            base.OnPause();
            // Ticks stop, so the chip is disarmed as well; otherwise a pause longer than the
            // programmed timeout would let the watchdog expire. timer is null before initWDT.
            timer?.Stop();
            ChipUtils.stopWDT();
        }

        
        /// <summary>
        /// Alternative entry point. Run interactively, it shows the arguments in a message box,
        /// then installs or uninstalls; otherwise it runs the service under the service control
        /// manager, where no message box can be shown.
        /// </summary>
        static void Main(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
            //check if running as service or console
            if (Environment.UserInteractive)
            {
                MessageBox.Show(String.Join("\n", args));
                //Running in cosole modse
                //parse command line arg
                String cmd = String.Concat(args);
                // String.Concat joins the arguments with no separator, so "--install" matches
                // whether it is given as one argument or split as "--" "install"; any other input
                // does nothing.
                switch (cmd)
                {
                    case "--install":
                        //Please note it requires administration rights to install the service and administration rights to start and stop the service
                        ManagedInstallerClass.InstallHelper(new string[] { Assembly.GetExecutingAssembly().Location });
                        break;
                    case "--uninstall":
                        ManagedInstallerClass.InstallHelper(new string[] { "/u", Assembly.GetExecutingAssembly().Location });
                        break;

                }
            }
            else
            {
                //Running in service mode
                Run(new WDTService());
            }
        }
        /// <summary>
        /// Appends the exception message and, if present, its inner exception's message to a fixed
        /// text file; when there is no inner exception, the ?. gives null, which concatenates as
        /// empty.
        /// </summary>
        private static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            //important: is executed in the event of an unhandled exception
            
            //Write to log file
            System.IO.File.AppendAllText(@"C:\Temp\error.txt", ((Exception)e.ExceptionObject).Message + ((Exception)e.ExceptionObject).InnerException?.Message);

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            //
            // Service1
            //
            this.CanPauseAndContinue = true;
            this.ServiceName = "Service1";

        }

        #endregion

       
    }
}
