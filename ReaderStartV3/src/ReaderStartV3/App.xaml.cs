using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Xml;
using Caliburn.Micro;
using MahApps.Metro.Controls.Dialogs;
using ReaderStartV3.Globals;
using ReaderStartV3.Interfaces;
using ReaderStartV3.OEM;
using ReaderStartV3.ViewModels;

namespace ReaderStartV3
{
    public partial class App : Application
    {
        /// <summary>
        /// XML sent to the reader: UTF-8 without byte order mark, not indented.
        /// </summary>
        public static XmlWriterSettings XmlWriterSettingsReader { get; } = new XmlWriterSettings { Async = true, Encoding = new UTF8Encoding(false) };

        /// <summary>
        /// XML files of the user: indented.
        /// </summary>
        public static XmlWriterSettings XmlWriterSettingsUser { get; } = new XmlWriterSettings { Async = true, Indent = true };

        /// <summary>
        /// Builds the MEF container over this assembly with the six shared services the importing
        /// constructors ask for, points Caliburn's IoC at it and shows the main window.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            PlatformProvider.Current = new XamlPlatformProvider();

            var eventAggregator = new EventAggregator();
            var applicationSettings = new ApplicationSettings(eventAggregator);
            try
            {
                var culture = CultureInfo.GetCultureInfo(applicationSettings.LCID);
                Thread.CurrentThread.CurrentUICulture = culture;
                CultureInfo.DefaultThreadCurrentUICulture = culture;
            }
            catch (CultureNotFoundException)
            {
                // A culture that can't be built (e.g. LCID 4096) leaves the current UI culture.
            }

            var container = new CompositionContainer(new AssemblyCatalog(typeof(App).Assembly));
            var batch = new CompositionBatch();
            batch.AddExportedValue<IEventAggregator>(eventAggregator);
            batch.AddExportedValue<IDialogManager>(new global::ReaderStartV3.Caliburn.DialogManager(eventAggregator));
            batch.AddExportedValue<IDialogCoordinator>(DialogCoordinator.Instance);
            batch.AddExportedValue<IGlobalReader>(new GlobalReader(eventAggregator));
            batch.AddExportedValue(new OEMSettings());
            batch.AddExportedValue(applicationSettings);
            container.Compose(batch);

            IoC.GetInstance = (type, key) => container.GetExportedValues<object>(key ?? AttributedModelServices.GetContractName(type)).FirstOrDefault()
                                             ?? throw new InvalidOperationException($"Nothing is exported as {key ?? type.FullName}.");
            IoC.GetAllInstances = type => container.GetExportedValues<object>(AttributedModelServices.GetContractName(type));
            IoC.BuildUp = instance => container.SatisfyImportsOnce(instance);

            var windowMainViewModel = container.GetExportedValue<WindowMainViewModel>();
            var window = (Window)ViewLocator.LocateForModel(windowMainViewModel, null, null);
            ViewModelBinder.Bind(windowMainViewModel, window, null);
            MainWindow = window;
            window.Show();
            await ((IActivate)windowMainViewModel).ActivateAsync();
        }
    }
}
