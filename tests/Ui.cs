using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Input;
using CalroVex.HostApplication;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonViewModels.WinFormControlsFromDiscovery;
using Xunit;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalroVex.MercuryTgaViewModels.Tests
{
    /// <summary>
    /// One host per test run, as in the program. Each test builds its view models on a fresh thread of
    /// its own and pumps that thread's message loop, so no view model of an earlier test runs on it.
    /// </summary>
    internal static class Ui
    {
        public static readonly Host Host = Start();

        public static void Run(Action test)
        {
            Exception failure = null;
            var thread = new Thread(() =>
            {
                try
                {
                    test();
                }
                catch (Exception e)
                {
                    failure = e;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            if (!thread.Join(TimeSpan.FromMinutes(1)))
            {
                throw new XunitException("The test's thread did not finish");
            }

            if (failure != null)
            {
                ExceptionDispatchInfo.Capture(failure).Throw();
            }
        }

        /// <summary>Presses a command's button: it must be enabled.</summary>
        public static void Press(ICommand command, object parameter = null)
        {
            Assert.True(command.CanExecute(parameter), "the button is enabled");
            command.Execute(parameter);
        }

        /// <summary>Clicks the tray's centre button, as the user does.</summary>
        public static void PressCentreButton(TrayControl tray) => ((Button)tray.Controls["CenterButton"]).PerformClick();

        public static void PumpUntil(Func<bool> condition, string what, int timeoutMilliseconds = 10000)
        {
            if (!Host.PumpUntil(condition, timeoutMilliseconds))
            {
                throw new XunitException("Timed out waiting until " + what);
            }
        }

        /// <summary>
        /// Shows the tray as its view does, then counts the changes made to it (repaint, centre button,
        /// pan checks) from a thread other than this one, which built it and alone may change it.
        /// </summary>
        public static Func<int> ChangesFromOtherThreads(ProgressTrayControl trayProgress)
        {
            var thread = Thread.CurrentThread;
            var changes = 0;
            EventHandler seen = (sender, args) =>
            {
                if (Thread.CurrentThread != thread)
                {
                    Interlocked.Increment(ref changes);
                }
            };
            trayProgress.CreateControl();
            trayProgress.Invalidated += (sender, args) => seen(sender, args);
            var centre = trayProgress.Tray.Controls["CenterButton"];
            centre.EnabledChanged += seen;
            centre.TextChanged += seen;
            trayProgress.Tray.Pans.ForEach(pan => pan.CheckedChanged += seen);
            return () => changes;
        }

        public static void WaitForFurnace(MercuryFurnacePositionState position) =>
            PumpUntil(() => Host.Instrument.PCU.FurnacePositionState == position && !Host.Instrument.Cortex.InstrumentIsBusy, "the furnace is " + position);

        /// <summary>Lets the instrument's runs last past a tray screen's one-second progress tick.</summary>
        public static void RunSlowly(Action test)
        {
            Host.Instrument.StepMilliseconds = 400;
            try
            {
                test();
            }
            finally
            {
                Host.Instrument.StepMilliseconds = 30;
            }
        }

        private static Host Start()
        {
            var host = Host.Start();
            host.Instrument.StepMilliseconds = 30;
            return host;
        }
    }
}
