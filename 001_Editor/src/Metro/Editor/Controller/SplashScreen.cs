/*
 * Wraps the shared Metro splash screen instance, setting its main and secondary captions once, on
 * first use of this class, and exposing show, close, open-state and info-text calls.
 */
using System;
using MetroSplashScreen = de.BrileTia.Metro.Dialogs.SplashScreen;

namespace de.BrileTia.PIM.Editor
{
    internal static class SplashScreen
    {
        static SplashScreen()
        {
            MetroSplashScreen.Instance.MainText = "LS-PIM";
            MetroSplashScreen.Instance.SecondaryText = "Editor";
        }

        public static bool IsOpen => MetroSplashScreen.Instance.IsOpen;

        public static void CloseSplashScreen()
        {
            try
            {
                // Any exception from closing is swallowed, so callers can close without checking
                // IsOpen.
                MetroSplashScreen.Instance.Close();
            }
            catch (Exception)
            {
            }
        }

        public static void SetText(string text)
        {
            // Text is ignored while the splash screen is not open.
            if (IsOpen)
            {
                MetroSplashScreen.Instance.InfoText = text;
            }
        }

        public static void ShowSplashScreen()
        {
            MetroSplashScreen.Instance.Show();
        }
    }
}
