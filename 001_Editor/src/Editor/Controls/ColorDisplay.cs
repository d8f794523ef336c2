/*
 * Empty obsolete subclass of PIM.Controls.ColorDisplay that adds nothing of its own.
 */
using de.BrileTia.PIM.Tools;
using System;
using System.Windows;
using System.Windows.Controls;

namespace de.BrileTia.PIM.Editor.Controls
{
    [Obsolete]
    class ColorDisplay : PIM.Controls.ColorDisplay
    {
    }
}
