/*
 * Starts WPF on an STA thread, with SetupWindow as the main window.
 */
using System;
using System.Windows;

namespace App.Media;

public static class Program
{
    [STAThread]
    public static void Main()
    {
        new Application().Run(new SetupWindow());
    }
}
