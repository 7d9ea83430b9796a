using System;
using System.Drawing;
using System.Windows;

namespace com.evritra.writeanywhere.app.Properties
{
    /// <summary>
    /// The program's own resources: the tray icons (Resources/*.ico, built in as WPF resources;
    /// blank placeholders).
    /// </summary>
    internal static class Resources
    {
        internal static Icon WriteAnywhere
        {
            get { return LoadIcon("WriteAnywhere.ico"); }
        }

        internal static Icon WriteAnywhere_Disabled
        {
            get { return LoadIcon("WriteAnywhere_Disabled.ico"); }
        }

        private static Icon LoadIcon(string name)
        {
            return new Icon(Application.GetResourceStream(new Uri("pack://application:,,,/Resources/" + name)).Stream);
        }
    }
}
