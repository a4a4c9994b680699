/*
 * Shared test plumbing. StartCore runs a core in console mode, optionally a subclass or a
 * specially built core. Plugin casts a handle's plugin to T. RunMain runs the program's entry
 * point on its own background STA thread. WaitUntil polls a condition against a timeout. LogMark
 * and LogSince read BrivaTec.log from a byte offset, so a test sees only what was appended after
 * its mark.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using BrivaTec.Core;

namespace BrivaTec.Tests
{
    /// <summary>
    /// Starts cores as Program joins them, runs Program.Main on its own UI thread and reads the log.
    /// </summary>
    public static class Helpers
    {
        public static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;

        public static CoreBase StartCore(CoreBase core = null)
        {
            core = core ?? new CoreBase();
            // An optional core lets tests run a subclass or a core built with arguments in the
            // same way.
            core.RunOnThread(CoreRunArgs.Create4ConsoleApp());
            return core;
        }

        public static T Plugin<T>(PluginHandle handle) where T : class
        {
            // The as cast yields null, rather than throwing, when the plugin is not a T.
            return handle.Plugin as T;
        }

        /// <summary>
        /// Runs BrivaTec.exe's Main with these arguments on a new STA thread.
        /// </summary>
        public static Thread RunMain(params string[] args)
        {
            // Program is internal, so Main is reached through the assembly's EntryPoint by
            // reflection, with the string array passed as its single argument.
            Thread thread = new Thread(() => typeof(Startup4WinForm).Assembly.EntryPoint.Invoke(null, new object[] { args }));
            thread.SetApartmentState(ApartmentState.STA);
            // A background thread cannot keep the test process alive if Main's message loop never
            // ends.
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }

        public static bool WaitUntil(Func<bool> condition, int milliseconds = 15000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Checks every 20 ms and gives up once more than the limit has passed, 15000 ms by
            // default. A condition already true returns at once.
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }

        public static long LogMark()
        {
            string path = Path.Combine(Dir, "BrivaTec.log");
            // Returns the current length in bytes, or 0 when no log exists yet, so LogSince then
            // reads from the start.
            return File.Exists(path) ? new FileInfo(path).Length : 0;
        }

        public static string LogSince(long mark)
        {
            // FileShare.ReadWrite allows reading while a logger may still append to the file. The
            // tail is then decoded as UTF-8 from the mark.
            using (FileStream stream = new FileStream(Path.Combine(Dir, "BrivaTec.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(mark, SeekOrigin.Begin);
                return new StreamReader(stream, Encoding.UTF8).ReadToEnd();
            }
        }
    }
}
