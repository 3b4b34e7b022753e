using System;
using System.Windows;

namespace CaltaVex
{
    /// <summary>
    /// The program's start. Its resources create the AppBootstrapper, which runs the rest.
    /// </summary>
    public partial class App : Application
    {
        public static int ProcessId
        {
            get { return Environment.ProcessId; }
        }
    }
}
