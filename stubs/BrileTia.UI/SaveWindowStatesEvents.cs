// Stand-in for the attached events StatesLoaded/StatesSaving of de.BrileTia.UI.SaveWindowState.SaveWindowStates (LSDOTNETUI):
// a window's state (position, size, Additional) is read from a file when it is loaded and written when it closes.
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;

namespace de.BrileTia.UI.SaveWindowState
{
    /// <summary>Was ein Fenster sich merkt.</summary>
    [Serializable]
    public class WindowStateObject
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public object Additional { get; set; }
    }

    public class StatesLoadedSavingEventArgs : RoutedEventArgs
    {
        public StatesLoadedSavingEventArgs(RoutedEvent routedEvent, WindowStateObject stateObject) : base(routedEvent)
        {
            StateObject = stateObject;
        }

        public WindowStateObject StateObject { get; }
    }

    public delegate void StatesLoadedSavingEventHandler(object sender, StatesLoadedSavingEventArgs e);

    public partial class SaveWindowStates
    {
        public static readonly RoutedEvent StatesLoadedEvent = EventManager.RegisterRoutedEvent("StatesLoaded", RoutingStrategy.Direct, typeof(StatesLoadedSavingEventHandler), typeof(SaveWindowStates));
        public static readonly RoutedEvent StatesSavingEvent = EventManager.RegisterRoutedEvent("StatesSaving", RoutingStrategy.Direct, typeof(StatesLoadedSavingEventHandler), typeof(SaveWindowStates));

        public static void AddStatesLoadedHandler(DependencyObject d, StatesLoadedSavingEventHandler handler)
        {
            if (!(d is Window window)) return;
            window.AddHandler(StatesLoadedEvent, handler);
            window.SourceInitialized += (s, e) =>
            {
                WindowStateObject state = Read(window);
                if (state == null) return;
                window.Left = state.Left; window.Top = state.Top; window.Width = state.Width; window.Height = state.Height;
                window.RaiseEvent(new StatesLoadedSavingEventArgs(StatesLoadedEvent, state));
            };
        }

        public static void RemoveStatesLoadedHandler(DependencyObject d, StatesLoadedSavingEventHandler handler) => (d as UIElement)?.RemoveHandler(StatesLoadedEvent, handler);

        public static void AddStatesSavingHandler(DependencyObject d, StatesLoadedSavingEventHandler handler)
        {
            if (!(d is Window window)) return;
            window.AddHandler(StatesSavingEvent, handler);
            window.Closing += (s, e) =>
            {
                var state = new WindowStateObject { Left = window.Left, Top = window.Top, Width = window.ActualWidth, Height = window.ActualHeight };
                window.RaiseEvent(new StatesLoadedSavingEventArgs(StatesSavingEvent, state));
                Directory.CreateDirectory(Path.GetDirectoryName(GetFileName(window)));
                using (var stream = File.Create(GetFileName(window)))
                    new BinaryFormatter().Serialize(stream, state);
            };
        }

        public static void RemoveStatesSavingHandler(DependencyObject d, StatesLoadedSavingEventHandler handler) => (d as UIElement)?.RemoveHandler(StatesSavingEvent, handler);

        private static string GetFileName(Window window)
        {
            string dir = ForceDirectory ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BrileTia", "WindowStates");
            return Path.Combine(dir, "WindowStates", window.GetType().FullName + ".state");
        }

        private static WindowStateObject Read(Window window)
        {
            try
            {
                if (!File.Exists(GetFileName(window))) return null;
                using (var stream = File.OpenRead(GetFileName(window)))
                    return new BinaryFormatter().Deserialize(stream) as WindowStateObject;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
