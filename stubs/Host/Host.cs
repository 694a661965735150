// Stand-in for the host application that loads the module: it registers its services and the
// instrument in the container, creates the module by type name as a module catalog does, calls
// Initialize(), and resolves view models by interface. Whoever builds view models pumps the Windows
// Forms message loop of that thread (PumpUntil).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CalroVex.CommonComponents.Variables;
using CalroVex.InstrumentMercuryTga;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonNotificationService;
using CalroVex.MercuryCommonSchedulingService;
using CalroVex.MercuryCommonSignalsService;
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryCommonUnitsService;
using CalroVex.MercuryTGATestService;
using Prism.Regions;
using Unity;

namespace CalroVex.HostApplication
{
    public sealed class Host
    {
        public const string ModuleTypeName = "CalroVex.MercuryTgaViewModels.Module, CalroVex.MercuryTgaViewModels";

        private Host()
        {
            var variables = new VariablesHandler();
            ApplicationService = new ApplicationService(variables);
            UnitsService = new UnitsService(variables);
            TestService = new TgaTestService(ApplicationService, Instrument);
            CalibrationService = new TgaCalibrationService(TestService);
        }

        public TGAInstrument Instrument { get; } = new TGAInstrument();
        public ApplicationService ApplicationService { get; }
        public NotificationService Notifications { get; } = new NotificationService();
        public RegionManager RegionManager { get; } = new RegionManager();
        public UnitsService UnitsService { get; }
        public TgaTestService TestService { get; }
        public TgaCalibrationService CalibrationService { get; }

        /// <summary>The view-model interfaces that the module registered.</summary>
        public IReadOnlyList<Type> ViewModelInterfaces { get; private set; }

        /// <summary>Starts the host: one per process, as in the application.</summary>
        public static Host Start()
        {
            var host = new Host();
            var container = PrismUtility.Module.Container;
            container.RegisterInstance<IMercuryInstrument>(host.Instrument);
            container.RegisterInstance<IApplicationService>(host.ApplicationService);
            container.RegisterInstance<INotificationService>(host.Notifications);
            container.RegisterInstance<IRegionManager>(host.RegionManager);
            container.RegisterInstance<ISignalsService>(new SignalsService());
            container.RegisterInstance<IUnitsService>(host.UnitsService);
            container.RegisterInstance<ITestService>(host.TestService);
            container.RegisterInstance<ICalibrationService>(host.CalibrationService);
            container.RegisterInstance<ISchedulingService>(new SchedulingService());

            var before = container.Registrations.Select(registration => registration.RegisteredType).ToList();
            var module = (PrismUtility.Module)Activator.CreateInstance(Type.GetType(ModuleTypeName, true), true);
            module.Initialize();
            host.ViewModelInterfaces = container.Registrations.Select(registration => registration.RegisteredType).Except(before).ToList();
            return host;
        }

        public T Resolve<T>() => PrismUtility.Module.Container.Resolve<T>();

        public object Resolve(Type type) => PrismUtility.Module.Container.Resolve(type);

        /// <summary>Pumps this thread's message loop until the condition holds; false when the time runs out first.</summary>
        public static bool PumpUntil(Func<bool> condition, int timeoutMilliseconds = 10000)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.ElapsedMilliseconds > timeoutMilliseconds)
                {
                    return false;
                }

                Application.DoEvents();
                Thread.Sleep(5);
            }

            return true;
        }
    }
}
