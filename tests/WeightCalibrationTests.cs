/*
 * Exercises the weight calibration screens against the instrument reached through Ui.Host. Each
 * test resolves a view model, writes its fields as strings and presses its commands. It then pumps
 * the UI with Ui.PumpUntil until one of these shows the expected outcome: the transducer's
 * calibration state, the screen's status, which commands are enabled, or the notification log.
 * KeepingTheInstrument wraps every test: it stops any calibration, snapshots the parameters, tray
 * masses and cortex weight, and restores them afterwards. EnterFixtures sets up the pans and
 * reference weights shared by the automatic tests, and Button tracks a command's enabled state
 * from CanExecuteChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CalroVex.InstrumentMercury.Nodes;
using CalroVex.InstrumentMercuryTga.Nodes.Transducer;
using CalroVex.InstrumentMercuryTypesTga.Actions.Commands.Transducer.WeightCal;
using CalroVex.MercuryTgaViewModels.ViewModels.Calibrations.WeightCal;
using Xunit;

namespace CalroVex.MercuryTgaViewModels.Tests
{
    public class WeightCalibrationTests
    {
        /// <summary>
        /// Read through Ui.Host on each access rather than captured once.
        /// </summary>
        private static TGATransducerNode Transducer => Ui.Host.Instrument.Transducer;

        [Fact]
        public void CalibratesAndVerifiesWithTheFixturesEntered() => KeepingTheInstrument(() =>
        {
            var screen = Ui.Host.Resolve<IAutoWeightCalViewModel>();
            // A 0.10 % criterion admits the 0.0556 % low range error logged below, so the run
            // passes verification.
            EnterFixtures(screen, "0.10");
            screen.AutoCalRadio = true;
            screen.VerifyAfterCheckBox = true;
            // Counting the existing log lines first lets PumpUntilLogged look only at lines this
            // run adds, so an identical older line cannot satisfy it.
            var logged = Ui.Host.Notifications.Lines.Length;

            Ui.Press(StartOf(screen));

            Ui.PumpUntil(() => Transducer.CurrentCalibrationState == WeightCalibrationStates.Finish, "the run finishes");
            Assert.Equal("Complete", screen.LocalizedStatus);
            // The balance is calibrated on the low and high fixtures; the low one's true mass is 0.05 mg over its reference.
            PumpUntilLogged(logged, "Info 4012: Weight verification completed. Low range error 0.0556 %, high range error 0.0056 %");
        });

        [Fact]
        public void AVerificationOutsideTheCriterionFailsAndLogsItsRangeErrors() => KeepingTheInstrument(() =>
        {
            var screen = Ui.Host.Resolve<IAutoWeightCalViewModel>();
            // A 0.05 % criterion is below the same 0.0556 % low range error the passing test logs,
            // so verification fails with identical figures.
            EnterFixtures(screen, "0.05");
            screen.AutoCalRadio = true;
            screen.VerifyAfterCheckBox = true;
            var logged = Ui.Host.Notifications.Lines.Length;

            Ui.Press(StartOf(screen));

            Ui.PumpUntil(() => Transducer.CurrentCalibrationState == WeightCalibrationStates.Failed, "the run fails");
            Assert.Equal("Weight calibration failed", screen.LocalizedStatus);
            PumpUntilLogged(logged, "Error 4010: Weight verification failed. Low range error 0.0556 %, high range error 0.0056 %");
        });

        [Fact]
        public void AnOutOfRangeFixtureWeightIsNotWrittenAndDisablesStart() => KeepingTheInstrument(() =>
        {
            var screen = Ui.Host.Resolve<IAutoWeightCalViewModel>();
            EnterFixtures(screen, "0.10");
            var start = new Button(StartOf(screen));
            Assert.True(start.Enabled);

            // Fixture 3 feeds AutoHighWeight. This value is out of range, so AutoHighWeight keeps
            // the 1000 mg from EnterFixtures and Start's CanExecute turns false.
            screen.AutoFixture3Weight.Value = "1500.001";

            // Button's state changes only when the command raises CanExecuteChanged, hence pumping
            // rather than asserting at once.
            Ui.PumpUntil(() => !start.Enabled, "Start is disabled");
            Assert.Equal(1000, Transducer.WeightCal.AutoWeightParameters.AutoHighWeight);
        });

        [Fact]
        public void CalibratesManuallyStepByStep() => KeepingTheInstrument(() =>
        {
            var screen = Ui.Host.Resolve<ISemiWeightCalViewModel>();
            var start = new Button(screen.StartCommand);
            var low = new Button(screen.CalibrateLowCommand);
            var high = new Button(screen.CalibrateHighCommand);
            screen.SemiLowWeight.Value = "200.000";
            screen.SemiHighWeight.Value = "800.000";
            // Manual weights reach the transducer as soon as the fields are set, before any
            // command runs.
            Assert.Equal(200, Transducer.WeightCal.ManualWeightInput.ManualLowWeight);
            Assert.Equal(800, Transducer.WeightCal.ManualWeightInput.ManualHighWeight);

            start.Press();
            // Each manual step is awaited through the buttons' enabled states. Start stays
            // disabled while the run is busy, and only the command for the weight expected next is
            // enabled.
            Ui.PumpUntil(() => low.Enabled && !start.Enabled, "the instrument waits for the low weight, busy");
            low.Press();
            Ui.PumpUntil(() => high.Enabled && !low.Enabled, "the instrument waits for the high weight");
            high.Press();

            Ui.PumpUntil(() => Transducer.CurrentCalibrationState == WeightCalibrationStates.Finish && start.Enabled, "the calibration finishes");
            // A finished manual run leaves the balance in the Manual state.
            Assert.Equal(BalanceStates.Manual, Transducer.BalanceState);
        });

        [Fact]
        public void TheBalanceShowsTheCortexWeight() => KeepingTheInstrument(() =>
        {
            var balance = Ui.Host.Resolve<IWeightCalMainViewModel>().BalanceUiControl;
            // Shown by its view: from now on the balance is updated on this thread.
            balance.CreateControl();
            try
            {
                var weight = Ui.Host.Instrument.Cortex.CurrentWeightValue + 12.5;

                // The weight is written from a worker thread while the balance is updated on this
                // one, so the test pumps until the write is done before comparing.
                var reading = Task.Run(() => Ui.Host.Instrument.Cortex.CurrentWeightValue = weight);

                Ui.PumpUntil(() => reading.IsCompleted, "the instrument reads the weight");
                Assert.Equal(weight, balance.Weight);

                // During an automatic calibration the reading is shown with the empty pan's weight.
                Transducer.WeightCal.StartWeightCal(WeightCalibrationModes.Cal);
                Ui.PumpUntil(() => Transducer.CurrentCalibrationState == WeightCalibrationStates.Unload, "a fixture is weighed");
                // The run then waits on its next pan, which reads no weight.
                Ui.Host.Instrument.StepMilliseconds = 60000;
                Ui.Host.Instrument.Cortex.CurrentWeightValue = 2.5;
                Assert.Equal(2.5 + Transducer.WeightCal.AutoWeightParameters.AutoEmptyWeight, balance.Weight);
            }
            finally
            {
                Ui.Host.Instrument.StepMilliseconds = 30;
                // Disposing in finally releases the created control even when an assertion fails.
                balance.Dispose();
            }
        });

        /// <summary>Fixtures on pans 7, 8 and 9, weighing 50, 100 and 1000 mg; the one on pan 8 is truly 100.05 mg.</summary>
        private static void EnterFixtures(IAutoWeightCalViewModel screen, string criterion)
        {
            Transducer.TrayMasses[7] = 50;
            Transducer.TrayMasses[8] = 100.05;
            Transducer.TrayMasses[9] = 1000;
            // Fixture 1 goes to the empty location, fixture 2 to the low and fixture 3 to the
            // high.
            screen.AutoFixture1PanNumber.Value = "7";
            screen.AutoFixture2PanNumber.Value = "8";
            screen.AutoFixture3PanNumber.Value = "9";
            screen.AutoFixture1Weight.Value = "50.000";
            screen.AutoFixture2Weight.Value = "100.000";
            screen.AutoFixture3Weight.Value = "1000.000";
            screen.ValidationCriteria.Value = criterion;
        }

        /// <summary>The screen's Start, which its view binds from the weight calibration base.</summary>
        private static ICommand StartOf(IAutoWeightCalViewModel screen) => ((IBaseWeightCalModel)screen).StartCommand;

        /// <summary>
        /// Contains compares whole lines, so the expected text must match exactly, figures
        /// included.
        /// </summary>
        private static void PumpUntilLogged(int logged, string line) =>
            Ui.PumpUntil(() => Ui.Host.Notifications.Lines.Skip(logged).Contains(line), "logged: " + line);

        /// <summary>
        /// Runs the test on its own thread, then puts back what it changed on the instrument and leaves the
        /// weight calibration idle.
        /// </summary>
        private static void KeepingTheInstrument(Action test) => Ui.Run(() =>
        {
            var weightCal = Transducer.WeightCal;
            var auto = weightCal.AutoWeightParameters;
            var manual = weightCal.ManualWeightInput;
            // The tuple holds every automatic and manual parameter and is restored by one
            // deconstructing assignment in finally. A parameter added here must be added to both
            // lists.
            var parameters = (auto.AutoEmptyLocation, auto.AutoLowLocation, auto.AutoHighLocation, auto.AutoEmptyWeight,
                auto.AutoLowWeight, auto.AutoHighWeight, auto.ValidationCriteria, manual.ManualLowWeight, manual.ManualHighWeight);
            // Copied because tests write into TrayMasses directly.
            var masses = new Dictionary<int, double>(Transducer.TrayMasses);
            var weight = Ui.Host.Instrument.Cortex.CurrentWeightValue;
            // Stopping before the test means no earlier run can drive the calibration state the
            // test waits on.
            weightCal.StopWeightCal();
            try
            {
                test();
            }
            finally
            {
                // Stopped before the values are written back, leaving the calibration idle.
                weightCal.StopWeightCal();
                (auto.AutoEmptyLocation, auto.AutoLowLocation, auto.AutoHighLocation, auto.AutoEmptyWeight,
                    auto.AutoLowWeight, auto.AutoHighWeight, auto.ValidationCriteria, manual.ManualLowWeight, manual.ManualHighWeight) = parameters;
                // Each saved pan's mass is written back by key.
                foreach (var mass in masses)
                {
                    Transducer.TrayMasses[mass.Key] = mass.Value;
                }

                Ui.Host.Instrument.Cortex.CurrentWeightValue = weight;
            }
        });

        /// <summary>A button bound to a command: enabled as the command said when it last raised CanExecuteChanged.</summary>
        private sealed class Button
        {
            private readonly ICommand _command;

            public Button(ICommand command)
            {
                _command = command;
                // Read once here, since the command may not raise CanExecuteChanged until its
                // state changes.
                Enabled = command.CanExecute(null);
                command.CanExecuteChanged += (sender, args) => Enabled = command.CanExecute(null);
            }

            public bool Enabled { get; private set; }

            public void Press()
            {
                // Pressing a disabled button fails the test instead of executing the command.
                Assert.True(Enabled);
                _command.Execute(null);
            }
        }
    }
}
