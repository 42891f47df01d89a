using System;
using System.IO;
using System.Reflection;
using System.Text;
using Ashita.Model;

namespace Ashita.Classes
{
    /// <summary>
    /// Starts a configuration's boot file with the core loaded into it.
    /// </summary>
    public static class AshitaInjection
    {
        /// <summary>
        /// Starts the boot file suspended, loads the core DLL (the one named after this assembly,
        /// beside it) into the new process through a remote LoadLibraryA, then resumes it. The
        /// core finds its settings through the BOOT_CONFIGURATION environment variable.
        /// </summary>
        /// <returns>False when the configuration, its boot file or the core is missing, or a call fails.</returns>
        public static bool Inject(Configuration config)
        {
            if (config == null || string.IsNullOrEmpty(config.BootFile) || !File.Exists(config.BootFile))
                return false;

            var core = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Assembly.GetExecutingAssembly().GetName().Name + ".dll");
            if (!File.Exists(core))
                return false;

            var pi = new NativeAPI.PROCESS_INFORMATION();
            try
            {
                Environment.SetEnvironmentVariable("BOOT_CONFIGURATION", config.File);

                var si = new NativeAPI.STARTUPINFO();
                si.cb = System.Runtime.InteropServices.Marshal.SizeOf(si);
                var commandLine = string.Format("\"{0}\" {1}", config.BootFile, config.BootCommand);
                if (!NativeAPI.CreateProcessA(config.BootFile, commandLine, IntPtr.Zero, IntPtr.Zero, false, NativeAPI.CREATE_SUSPENDED, IntPtr.Zero, Path.GetDirectoryName(config.BootFile), ref si, out pi))
                    return false;

                var path = Encoding.Default.GetBytes(core + "\0");
                var size = new UIntPtr((uint)path.Length);
                var memory = NativeAPI.VirtualAllocEx(pi.hProcess, IntPtr.Zero, size, NativeAPI.MEM_COMMIT | NativeAPI.MEM_RESERVE, NativeAPI.PAGE_READWRITE);
                UIntPtr written;
                var loadLibrary = NativeAPI.GetProcAddress(NativeAPI.GetModuleHandleA("kernel32.dll"), "LoadLibraryA");
                if (memory == IntPtr.Zero || loadLibrary == IntPtr.Zero || !NativeAPI.WriteProcessMemory(pi.hProcess, memory, path, size, out written))
                    return Fail(pi);

                var thread = NativeAPI.CreateRemoteThread(pi.hProcess, IntPtr.Zero, UIntPtr.Zero, loadLibrary, memory, 0, IntPtr.Zero);
                if (thread == IntPtr.Zero)
                    return Fail(pi);

                NativeAPI.WaitForSingleObject(thread, NativeAPI.INFINITE);
                NativeAPI.CloseHandle(thread);
                NativeAPI.VirtualFreeEx(pi.hProcess, memory, UIntPtr.Zero, NativeAPI.MEM_RELEASE);

                if (NativeAPI.ResumeThread(pi.hThread) == uint.MaxValue)
                    return Fail(pi);

                NativeAPI.CloseHandle(pi.hThread);
                NativeAPI.CloseHandle(pi.hProcess);
                return true;
            }
            catch
            {
                return pi.hProcess != IntPtr.Zero ? Fail(pi) : false;
            }
        }

        /// <summary>
        /// Ends the suspended process that could not be prepared and closes its handles.
        /// </summary>
        private static bool Fail(NativeAPI.PROCESS_INFORMATION pi)
        {
            NativeAPI.TerminateProcess(pi.hProcess, 1);
            NativeAPI.CloseHandle(pi.hThread);
            NativeAPI.CloseHandle(pi.hProcess);
            return false;
        }
    }
}
