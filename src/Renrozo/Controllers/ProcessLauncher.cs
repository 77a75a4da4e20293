/*
 * Opens the given path with the operating system's associated program via shell execute and
 * returns Process.Start's result.
 */
using System.Diagnostics;

namespace Renrozo.Controllers;


public class ProcessLauncher
{
    public ProcessLauncher()
    {
    }
    public static bool Open(string path)
    {
        Process process = new Process
        {
            StartInfo = new ProcessStartInfo(path)
            {
                UseShellExecute = true
            }
        };

        return process.Start();
    }
}
