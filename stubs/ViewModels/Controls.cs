// Stand-ins for the application's Windows Forms controls (CalroVex.MercuryCommonViewModels.WinFormControlsFromDiscovery):
// small, real controls with the members the module uses. The tray shows 25 pans, each a check box,
// around a centre button; the balance control shows a weight and the balance state.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace CalroVex.MercuryCommonViewModels.WinFormControlsFromDiscovery
{
    public delegate void SelectAllStateChangedHandler(object sender);

    public class TrayCheckChangedArgs : EventArgs
    {
    }

    /// <summary>One pan of the tray: checked when selected for the next run.</summary>
    public class PanState : CheckBox
    {
        public PanState(int trayNumber)
        {
            TrayNumber = trayNumber;
            Text = trayNumber.ToString();
            AutoSize = true;
        }

        public enum Selectedstate
        {
            Enabled,
            Disabled,
            Selected = Enabled,
            Unselected = Disabled,
        }

        public enum Actionstate
        {
            None,
            Taring,
            InvalidError,
            Complete,
            Available,
            Disabled,
            Testing = Taring,
            Passed = Complete,
        }

        public int TrayNumber { get; }

        public Actionstate ActionState { get; set; }

        /// <summary>Set by the program: checks or unchecks the pan without raising the tray's check event.</summary>
        public Selectedstate SelectedState
        {
            get => Checked ? Selectedstate.Enabled : Selectedstate.Disabled;
            set
            {
                SettingState = true;
                Checked = value == Selectedstate.Enabled;
                SettingState = false;
            }
        }

        internal bool SettingState { get; private set; }
    }

    public class TrayControl : UserControl
    {
        private readonly Button _centerButton = new Button { Name = "CenterButton", Location = new Point(110, 110), Size = new Size(60, 60) };
        private StartButtonState _buttonState;

        public TrayControl()
        {
            Size = new Size(280, 280);
            for (var number = 1; number <= 25; number++)
            {
                var angle = 2 * Math.PI * (number - 1) / 25;
                var pan = new PanState(number) { Location = new Point(125 + (int)(110 * Math.Sin(angle)), 125 - (int)(110 * Math.Cos(angle))) };
                pan.CheckedChanged += (sender, args) =>
                {
                    if (!pan.SettingState)
                    {
                        ItemCheckStateChanged?.Invoke(this, new TrayCheckChangedArgs());
                    }
                };
                Pans.Add(pan);
                Controls.Add(pan);
            }

            _centerButton.Click += (sender, args) =>
            {
                if (_centerButton.Enabled)
                {
                    CenterButtonPressed?.Invoke(this, EventArgs.Empty);
                }
            };
            Controls.Add(_centerButton);
            ButtonState = StartButtonState.None;
        }

        public enum StartButtonState
        {
            None,
            Start,
            Stop,
            Disable,
            Disabled = None,
            StartTareEnabled = Start,
            StopTareEnabled = Stop,
            MoveToTareEnabled = Disable,
        }

        public event EventHandler CenterButtonPressed;
        public event EventHandler<TrayCheckChangedArgs> ItemCheckStateChanged;
        public event SelectAllStateChangedHandler SelectAllStateChanged;

        public List<PanState> Pans { get; } = new List<PanState>();

        /// <summary>The centre button is enabled only to start or to stop a run.</summary>
        public StartButtonState ButtonState
        {
            get => _buttonState;
            set
            {
                _buttonState = value;
                _centerButton.Enabled = value == StartButtonState.Start || value == StartButtonState.Stop;
                _centerButton.Text = value == StartButtonState.Stop ? "Stop" : "Start";
            }
        }

        public bool InstrumentIsBusy { get; set; }

        public TimeSpan TimeRemaining { get; set; }

        public int CheckedItems => Pans.Count(pan => pan.Checked);

        /// <summary>The 0-based positions of the checked pans.</summary>
        public List<int> SelectedItems => Pans.Where(pan => pan.Checked).Select(pan => pan.TrayNumber - 1).ToList();

        public void SelectAll(bool select, bool raiseEvent = true)
        {
            foreach (var pan in Pans)
            {
                pan.SelectedState = select ? PanState.Selectedstate.Enabled : PanState.Selectedstate.Disabled;
            }

            if (raiseEvent)
            {
                SelectAllStateChanged?.Invoke(this);
            }
        }
    }

    /// <summary>The tray with a progress bar; any progress of 100 or more shows the run complete.</summary>
    public class ProgressTrayControl : UserControl
    {
        private readonly ProgressBar _bar = new ProgressBar { Dock = DockStyle.Bottom };
        private int _progress;

        public ProgressTrayControl()
        {
            Size = new Size(280, 310);
            Controls.Add(Tray);
            Controls.Add(_bar);
        }

        public TrayControl Tray { get; } = new TrayControl();

        public int Progress
        {
            get => _progress;
            set
            {
                _progress = value;
                _bar.Value = Math.Max(0, Math.Min(100, value));
            }
        }
    }

    public class BalanceControl : Label
    {
        private double _weight;
        private BalanceStates _balanceState;

        public enum BalanceStates { Uncalibrated, Balanced, Unbalanced, Zeroing }

        public double Weight { get => _weight; set { _weight = value; Display(); } }

        public BalanceStates BalanceState { get => _balanceState; set { _balanceState = value; Display(); } }

        // As on the .NET Framework, a control without a handle (e.g. disposed) needs no Invoke; Mono's
        // answers true from other threads even then, and its Invoke throws.
        public new bool InvokeRequired => IsHandleCreated && base.InvokeRequired;

        private void Display() => Text = $"{_weight:F3} mg  {_balanceState}";
    }
}
