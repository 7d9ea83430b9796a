using System;
using System.IO;
using System.Reflection;
using com.evritra.utilities;

namespace com.evritra.writeanywhere.Core
{
    public static class TaskbarIcon
    {
        /// <summary>
        /// Takes a program off the taskbar where it is pinned, by the shell's "taskbarunpin" verb on
        /// its file (through the shell's automation object). Where there is no shell, nothing happens.
        /// </summary>
        public static void UnpinFromTaskbar(string filePath)
        {
            try
            {
                Type shellType = Type.GetTypeFromProgID("Shell.Application");
                if (shellType == null)
                {
                    return;
                }
                object shell = Activator.CreateInstance(shellType);
                object folder = shellType.InvokeMember("NameSpace", BindingFlags.InvokeMethod, null, shell, new object[] { Path.GetDirectoryName(filePath) });
                object item = folder.GetType().InvokeMember("ParseName", BindingFlags.InvokeMethod, null, folder, new object[] { Path.GetFileName(filePath) });
                if (item != null)
                {
                    item.GetType().InvokeMember("InvokeVerb", BindingFlags.InvokeMethod, null, item, new object[] { "taskbarunpin" });
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("UnpinFromTaskbar failed: ", ex);
            }
        }
    }
}
