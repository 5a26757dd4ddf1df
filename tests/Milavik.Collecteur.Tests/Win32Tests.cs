/*
 * Runs the process helpers against the test host's own executable, which must be running, and
 * against a random GUID name, which matches no process.
 */
using System;
using System.Diagnostics;
using System.IO;
using Win32Application;
using Xunit;

namespace Milavik.Collecteur.Tests
{
    public class Win32Tests
    {
        private static readonly string s_Executable = Path.GetFileName(Environment.ProcessPath);

        [Fact]
        public void IsProcessRunning_PidDuPremierProcessusDeCeNom()
        {
            int pid = Win32.IsProcessRunning(s_Executable);

            Assert.True(pid > 0);
            // The pid returned belongs to a process whose main module has the requested file name.
            Assert.Equal(s_Executable, Path.GetFileName(Process.GetProcessById(pid).MainModule.FileName));
            Assert.Equal(0, Win32.IsProcessRunning(Guid.NewGuid().ToString("N") + ".exe"));
        }

        [Fact]
        public void BringToTheTop_ProcessusConnuOuInconnu()
        {
            Assert.True(Win32.BringToTheTop(s_Executable, "", Win32.SW_RESTORE));
            // An unknown module name gives false instead of an exception.
            Assert.False(Win32.BringToTheTop(Guid.NewGuid().ToString("N") + ".exe", "", Win32.SW_RESTORE));
        }
    }
}
