using System.Reactive.Concurrency;
using System.Windows;
using CardEditor.Util;
using Core.Util;
using ReactiveUI;
using Splat;

namespace CardEditor
{
    public partial class App : Application
    {
        /// <summary>
        /// Registers the program's services with Splat's locator, then shows the main window.
        /// </summary>
        private void StartupHandler(object sender, StartupEventArgs args)
        {
            // ReactiveUI registers its defaults when first used, so it goes before ours. Commands,
            // timers and ObserveOn on the main-thread scheduler then run on the dispatcher.
            RxApp.MainThreadScheduler = DispatcherScheduler.Current;
            Locator.CurrentMutable.RegisterConstant<ILogger>(new Logger());
            Locator.CurrentMutable.RegisterConstant<IFileSystem>(new WindowsFileSystem());
            Locator.CurrentMutable.RegisterConstant<ICardRenderer>(new WpfCardRenderer());
            Locator.CurrentMutable.RegisterConstant<IBitmapLoader>(new PlatformBitmapLoader());
            Locator.CurrentMutable.Register(() => new DependencyObjectObservableForProperty(), typeof(ICreatesObservableForProperty));

            MainWindow = new MainWindow();
            MainWindow.Show();
        }
    }
}
