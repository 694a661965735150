// Stand-ins for the host application's services: application service (message boxes, option pages,
// tray configuration and tare/pre-weigh page requests are recorded and written to the console),
// notification log (lines kept and written), scheduling, signals, variables and units.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using CalroVex.CommonComponents.Variables;
using CalroVex.InstrumentSupport;
using CalroVex.SystemWindowsForms;
using CalroVex.ThermalCommon;

namespace CalroVex.SystemWindowsForms
{
    public enum MessageBoxButtons { OK }

    public enum MessageBoxIcon { Information, Warning }
}

namespace CalroVex.MercuryCommonApplicationService
{
    public enum TarePreweigh { Tare, Preweigh }

    public interface IApplicationService
    {
        string DefaultSavePath { get; }
        VariablesHandler VariablesHandler { get; }
        ApplicationUserLevel UserLevel { get; }
        void RequestOptions(string page);
        void PostTAMessageBox(string title, string message, MessageBoxButtons buttons, MessageBoxIcon icon, string note = null);
        void DisplayTrayConfig();
        void MakeTarePreweighVisible(TarePreweigh page);
    }

    public class ApplicationService : IApplicationService
    {
        private readonly List<string> _requests = new List<string>();
        private readonly List<string> _messageBoxes = new List<string>();

        public ApplicationService(VariablesHandler variablesHandler)
        {
            VariablesHandler = variablesHandler;
        }

        public string DefaultSavePath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "TGA Results");

        public VariablesHandler VariablesHandler { get; }

        public ApplicationUserLevel UserLevel { get; set; }

        /// <summary>The pages and dialogs requested, in order.</summary>
        public string[] Requests { get { lock (_requests) return _requests.ToArray(); } }

        /// <summary>The message boxes shown, in order, as "icon: title - message (note)".</summary>
        public string[] MessageBoxes { get { lock (_messageBoxes) return _messageBoxes.ToArray(); } }

        public void RequestOptions(string page) => Record(_requests, "Options page " + page);

        public void DisplayTrayConfig() => Record(_requests, "Tray configuration");

        public void MakeTarePreweighVisible(TarePreweigh page) => Record(_requests, page + " page");

        public void PostTAMessageBox(string title, string message, MessageBoxButtons buttons, MessageBoxIcon icon, string note = null) =>
            Record(_messageBoxes, $"{icon}: {title} - {message}" + (note == null ? "" : $" ({note})"));

        private static void Record(List<string> list, string entry)
        {
            lock (list)
            {
                list.Add(entry);
            }

            Console.WriteLine(entry);
        }
    }
}

namespace CalroVex.MercuryCommonNotificationService
{
    public interface INotificationService
    {
        void LogDebugButtonPressMessage(string message, bool thermalMessage = false, Exception exception = null);
        void LogDebugMessage(string message, bool thermalMessage = false, Exception exception = null);
        void LogErrorMessage(int code, string message, bool thermalMessage);
        void LogInfoMessage(int code, string message, bool thermalMessage);
    }

    public class NotificationService : INotificationService
    {
        private readonly List<string> _lines = new List<string>();

        /// <summary>The log so far.</summary>
        public string[] Lines { get { lock (_lines) return _lines.ToArray(); } }

        public void LogDebugButtonPressMessage(string message, bool thermalMessage = false, Exception exception = null) => Write("Button: " + message, exception);

        public void LogDebugMessage(string message, bool thermalMessage = false, Exception exception = null) => Write("Debug: " + message, exception);

        public void LogErrorMessage(int code, string message, bool thermalMessage) => Write($"Error {code}: {message}", null);

        public void LogInfoMessage(int code, string message, bool thermalMessage) => Write($"Info {code}: {message}", null);

        private void Write(string line, Exception exception)
        {
            line += exception == null ? "" : " " + exception.Message;
            lock (_lines)
            {
                _lines.Add(line);
            }

            Console.WriteLine(line);
        }
    }
}

namespace CalroVex.MercuryCommonSchedulingService
{
    public interface ISchedulingService
    {
    }

    public class SchedulingService : ISchedulingService
    {
    }
}

namespace CalroVex.ThermalCommon
{
    public static class ThermalVariableConstants
    {
        public const string mLPerMinOnly = "mLPerMinOnly";
    }
}

namespace CalroVex.CommonComponents.Variables
{
    public static class VariableConstants
    {
        public const string Temperature = "Temperature";
    }

    public class VariableDisplay
    {
        public VariableDisplay(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    public interface IMercuryVariable
    {
        VariableDisplay VariableDisplay { get; }
    }

    /// <summary>The application's variables, with the units each is displayed in.</summary>
    public class VariablesHandler
    {
        public Dictionary<string, string> DisplayUnits { get; } = new Dictionary<string, string>
        {
            [VariableConstants.Temperature] = "°C",
            [ThermalVariableConstants.mLPerMinOnly] = "mL/min",
        };
    }
}

namespace CalroVex.MercuryCommonSignalsService
{
    public interface ISignalsService
    {
        SignalFactory Factory { get; }
    }

    public class SignalFactory
    {
        public IMercuryVariable Create(VariablesHandler variablesHandler, string variable)
        {
            if (!variablesHandler.DisplayUnits.ContainsKey(variable))
            {
                throw new ArgumentException("Unknown variable " + variable, nameof(variable));
            }

            return new Signal(variable);
        }

        private class Signal : IMercuryVariable
        {
            public Signal(string id)
            {
                VariableDisplay = new VariableDisplay(id);
            }

            public VariableDisplay VariableDisplay { get; }
        }
    }

    public class SignalsService : ISignalsService
    {
        public SignalFactory Factory { get; } = new SignalFactory();
    }
}

namespace CalroVex.MercuryCommonUnitsService
{
    public interface IUnitsService : INotifyPropertyChanged
    {
        VariablesHandler VariablesHandler { get; }
        string GetDisplayUnits(string id);
        float ConvertToDisplay(string id, float value);
    }

    /// <summary>Converts values, held in °C where they are temperatures, to the units each variable is displayed in.</summary>
    public class UnitsService : IUnitsService
    {
        public UnitsService(VariablesHandler variablesHandler)
        {
            VariablesHandler = variablesHandler;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public VariablesHandler VariablesHandler { get; }

        public string GetDisplayUnits(string id) => VariablesHandler.DisplayUnits[id];

        public float ConvertToDisplay(string id, float value)
        {
            switch (GetDisplayUnits(id))
            {
                case "°F": return value * 9 / 5 + 32;
                case "K": return value + 273.15f;
                default: return value;
            }
        }

        public void SetDisplayUnits(string id, string units)
        {
            VariablesHandler.DisplayUnits[id] = units;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(VariablesHandler)));
        }
    }
}
