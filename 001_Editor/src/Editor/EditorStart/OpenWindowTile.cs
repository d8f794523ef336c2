using System;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;

namespace de.BrileTia.PIM.Editor
{
    /// <summary>Eine Kachel des Hauptfensters, die ein Fenster des Typs <see cref="WindowType"/> öffnet.</summary>
    public class OpenWindowTile : Tile
    {
        public static readonly DependencyProperty WindowTypeProperty =
            DependencyProperty.Register(nameof(WindowType), typeof(Type), typeof(OpenWindowTile));

        public Type WindowType
        {
            get => (Type)GetValue(WindowTypeProperty);
            set => SetValue(WindowTypeProperty, value);
        }

        protected override void OnClick()
        {
            base.OnClick();
            OpenWindowHelper.Open(WindowType, this);
        }
    }

    /// <summary>Ein Menüeintrag, der ein Fenster des Typs <see cref="WindowType"/> öffnet.</summary>
    public class OpenWindowMenuItem : MenuItem
    {
        public static readonly DependencyProperty WindowTypeProperty =
            DependencyProperty.Register(nameof(WindowType), typeof(Type), typeof(OpenWindowMenuItem));

        public Type WindowType
        {
            get => (Type)GetValue(WindowTypeProperty);
            set => SetValue(WindowTypeProperty, value);
        }

        protected override void OnClick()
        {
            base.OnClick();
            OpenWindowHelper.Open(WindowType, this);
        }
    }

    internal static class OpenWindowHelper
    {
        public static void Open(Type windowType, DependencyObject source)
        {
            if (windowType == null || !typeof(Window).IsAssignableFrom(windowType))
            {
                return;
            }
            var window = (Window)Activator.CreateInstance(windowType);
            window.Owner = Window.GetWindow(source);
            window.Show();
        }
    }
}
