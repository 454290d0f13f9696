using System;
using System.Threading;
using NorsaVex.CMM.Common;
using NorsaVex.CMM.ControlService;
using NorsaVex.Common.Util;

namespace NorsaVex.CMM.App
{
    /// <summary>
    /// The CMM as a desktop application: runs the CmmApplicationController with CMMApp.config from the
    /// AppData folder named in the registry until Enter, Ctrl+C or SIGTERM.
    /// </summary>
    internal static class Program
    {
        private const string ConfigName = "CMMApp.config";

        private static int Main()
        {
            string errMessage;
            // The absolute config path is looked up first: the logger, the controller and the
            // data generator flag all read this file.
            string configFile = KApplicationHelper.GetAbsoluteAppConfigFilename(ConfigName, out errMessage);
            if (string.IsNullOrEmpty(configFile))
            {
                Console.Error.WriteLine("CMMApp: {0} not found. {1}", ConfigName, errMessage);
                return 1;
            }

            if (!KLogger.Init(configFile, out errMessage))
            {
                Console.Error.WriteLine("CMMApp: logging not configured. {0}", errMessage);
            }
            KResManager.AddResourceAssembly(typeof(CmmApplication).Assembly, "NorsaVex.CMM.Resources");

            var controller = new CmmApplicationController(configFile, false);
            controller.Start();

            if (KApplicationHelper.LoadStartMeasuringOnStartStateFromConfig(configFile, out errMessage))
            {
                controller.FireChangeMeasuringMode(new CmmMeasuringState { TargetState = MeasStateType.Running, Initiator = StateInitiator.CmmApp });
            }

            var exit = new ManualResetEvent(false);
            int stopped = 0;
            Action stop = () =>
            {
                if (Interlocked.Exchange(ref stopped, 1) == 0)
                {
                    controller.StopCmm();
                    controller.Dispose();
                }
            };
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; exit.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop();
            WaitForSigTerm(exit);
            // Enter ends the program; without a console input (started in the background) only
            // Ctrl+C or SIGTERM do.
            new Thread(() => { if (Console.ReadLine() != null) exit.Set(); }) { IsBackground = true }.Start();
            Console.WriteLine("CMMApp running with {0}. Press Enter or Ctrl+C to stop.", configFile);
            exit.WaitOne();

            stop();
            return 0;
        }

        /// <summary>
        /// Mono ends the process on SIGTERM without ProcessExit; its Mono.Posix UnixSignal (a wait
        /// handle) lets the program stop the CMM first. Where there is no Mono.Posix nothing is done.
        /// </summary>
        private static void WaitForSigTerm(EventWaitHandle exit)
        {
            const string posix = ", Mono.Posix, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756";
            Type signalType = Type.GetType("Mono.Unix.UnixSignal" + posix, false);
            Type signumType = Type.GetType("Mono.Unix.Native.Signum" + posix, false);
            if (signalType == null || signumType == null)
                return;
            var sigTerm = (WaitHandle)Activator.CreateInstance(signalType, Enum.Parse(signumType, "SIGTERM"));
            new Thread(() => { sigTerm.WaitOne(); exit.Set(); }) { IsBackground = true }.Start();
        }
    }
}
