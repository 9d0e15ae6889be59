/*
 * Starts the program in one of two modes chosen by the argument count: with any argument it
 * attaches to the parent process's console, runs CommandLine.ConsoleMain and frees the console
 * again; with none it opens the FrmADCUnitTests window. InitConsoleHandles must run before
 * ConsoleMain so the standard handles are set up before any console output is written.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32.SafeHandles;

namespace ADCUnit
{
    static partial class Program
    {
        /// <summary>
        /// Unsigned forms of -1, -11 and -12, because these kernel32 imports declare the parameters
        /// as uint.
        /// </summary>
        private const uint AttachParentProcess = 0x0ffffffff;
        private const uint StdOutputHandle = 0xFFFFFFF5;
        private const uint StdErrorHandle = 0xFFFFFFF4;
        private const uint DuplicateSameAccess = 0x00000002;

        private static SafeFileHandle _hStdOut;
        private static SafeFileHandle _hStdErr;

        /// <summary>
        /// Copies of the pre-attach standard handles, made inheritable with the same access; one is
        /// installed when the post-attach handle passes GetFileInformationByHandle.
        /// </summary>
        private static SafeFileHandle _hStdOutDup;
        private static SafeFileHandle _hStdErrDup;
        /// <summary>
        /// Only an out target for GetFileInformationByHandle; its contents are never read, only
        /// whether the call succeeded.
        /// </summary>
        private static ByHandleFileInformation _bhfi;

        [DllImport("kernel32.dll")]
        static extern bool AttachConsole(uint dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool FreeConsole();

        [DllImport("kernel32.dll")]
        static extern bool GetFileInformationByHandle(
            SafeFileHandle hFile, out ByHandleFileInformation lpFileInformation);

        [DllImport("kernel32.dll")]
        static extern SafeFileHandle GetStdHandle(
            uint nStdHandle);

        [DllImport("kernel32.dll")]
        static extern bool SetStdHandle(
            uint nStdHandle, SafeFileHandle hHandle);

        [DllImport("kernel32.dll")]
        static extern bool DuplicateHandle(
            IntPtr hSourceProcessHandle, SafeFileHandle hSourceHandle,
            IntPtr hTargetProcessHandle, out SafeFileHandle lpTargetHandle,
            uint dwDesiredAccess, bool bInheritHandle, uint dwOptions);


        private static void InitConsoleHandles()
        {
            _hStdOut = GetStdHandle(StdOutputHandle);
            _hStdErr = GetStdHandle(StdErrorHandle);

            IntPtr hCurrentProcess = System.Diagnostics.Process.GetCurrentProcess().Handle;

            // Duplicate both handles, in case the same handle is used for hStdOut and hStdErr
            DuplicateHandle(hCurrentProcess, _hStdOut, hCurrentProcess,
                out _hStdOutDup, 0, true, DuplicateSameAccess);
            DuplicateHandle(hCurrentProcess, _hStdErr, hCurrentProcess,
                out _hStdErrDup, 0, true, DuplicateSameAccess);

            AttachConsole(AttachParentProcess); // AttachedConsole automatically released when process exit.  

            // For each stream, when GetFileInformationByHandle succeeds on the standard handle
            // seen after attaching, the duplicate of the pre-attach handle is installed, otherwise
            // the pre-attach handle itself.
            SetStdHandle(StdOutputHandle,
                GetFileInformationByHandle(GetStdHandle(StdOutputHandle),
                out _bhfi) ? _hStdOutDup : _hStdOut);

            SetStdHandle(StdErrorHandle,
                GetFileInformationByHandle(GetStdHandle(StdErrorHandle),
                out _bhfi) ? _hStdErrDup : _hStdErr);

            Console.WriteLine("");
        }

        private static void ReleaseConsoleHandles()
        {
            FreeConsole();
        }

        /// <summary>
        /// Point d'entrée principal de l'application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Any argument at all selects console mode, even one that CommandLine later rejects.
            bool consoleMode = args.Length > 0;

            if (consoleMode)
            {
                InitConsoleHandles();
                CommandLine.ConsoleMain(args);
                ReleaseConsoleHandles();
            }
            else
            {
                // Main is marked STAThread, which Windows Forms needs for this message loop.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new FrmADCUnitTests());
            }
        }
    }
}
