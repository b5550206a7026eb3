/*
 * Starts SplusManager.exe under mono with "splus", the program folder and an optional NVRAM size.
 * Standard output and standard error are read asynchronously into one shared list, and error lines
 * are prefixed with "STDERR ". Send writes lines to standard input, WaitFor blocks on the list's
 * monitor until some line contains the text, Stop closes the input and waits for the exit, and
 * Dispose kills a process that is still running. The output event threads add lines under the
 * list's lock and pulse it, and readers copy or search the list under the same lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace SplusManager.Tests
{
    /// <summary>
    /// One run of the real SplusManager.exe on a program folder: lines go to its standard input
    /// and what it prints is collected line by line.
    /// </summary>
    public sealed class ProgramRun : IDisposable
    {
        public static readonly string BinDir = Path.GetDirectoryName(typeof(ProgramRun).Assembly.Location);
        /// <summary>
        /// RepoDir is the folder above the binaries; it is the process's working folder and the
        /// root the tests use to find the examples.
        /// </summary>
        public static readonly string RepoDir = Path.GetFullPath(Path.Combine(BinDir, ".."));
        private readonly Process process;
        private readonly List<string> lines = new List<string>();

        public ProgramRun(string programFolder, string nvramSize = null, IDictionary<string, string> environment = null)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono")
            {
                Arguments = string.Format("\"{0}\" splus \"{1}\"{2}", Path.Combine(BinDir, "SplusManager.exe"), programFolder, nvramSize == null ? "" : " " + nvramSize),
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = RepoDir,
            };
            // These entries are added to or override the inherited environment before the process
            // starts.
            if (environment != null)
                foreach (KeyValuePair<string, string> pair in environment)
                    start.EnvironmentVariables[pair.Key] = pair.Value;
            process = Process.Start(start);
            // A null Data marks the end of the stream, and PulseAll wakes every WaitFor so it can
            // search again.
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (lines) { lines.Add(e.Data); Monitor.PulseAll(lines); } };
            process.ErrorDataReceived += (sender, e) => { if (e.Data != null) lock (lines) { lines.Add("STDERR " + e.Data); Monitor.PulseAll(lines); } };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        /// <summary>A program folder under the test's own temporary folder, with an instance list.</summary>
        public static string MakeProgram(string name, params string[] instances)
        {
            // The first eight hex digits of a new Guid give each call its own parent folder, and a
            // sibling folder made beside the returned one shares that parent.
            string folder = Path.Combine(Path.GetTempPath(), "splus-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8), name);
            Directory.CreateDirectory(folder);
            // Each string becomes one instance line, so a call with no instances writes an empty
            // file.
            File.WriteAllLines(Path.Combine(folder, "instances.txt"), instances);
            return folder;
        }

        public void Send(params string[] input)
        {
            foreach (string line in input)
                process.StandardInput.WriteLine(line);
            // Flushing makes the lines reach the program now rather than sitting in the writer's
            // buffer.
            process.StandardInput.Flush();
        }

        public string[] Lines
        {
            // The list is copied under the lock so that callers can enumerate the copy while new
            // lines arrive.
            get { lock (lines) return lines.ToArray(); }
        }

        /// <summary>Waits for a printed line that holds the text, and returns it.</summary>
        public string WaitFor(string text, int timeoutMs = 20000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            lock (lines)
            {
                while (true)
                {
                    // Every line printed so far is searched, so a line printed before this call
                    // still matches, and repeated waits for the same text return the same earliest
                    // line.
                    string found = lines.FirstOrDefault(l => l.Contains(text));
                    if (found != null)
                        return found;
                    int left = (int)(end - DateTime.Now).TotalMilliseconds;
                    if (left <= 0)
                        throw new Xunit.Sdk.XunitException("no line with \"" + text + "\" in:\n" + string.Join("\n", lines));
                    // Wait releases the lock until a pulse or the time left runs out, and the loop
                    // then searches again and recomputes the time left.
                    Monitor.Wait(lines, left);
                }
            }
        }

        /// <summary>Ends the input as the control system stops the program, and returns the exit code.</summary>
        public int Stop(int timeoutMs = 20000)
        {
            // Closing standard input is the stop signal the program expects.
            process.StandardInput.Close();
            Assert.True(process.WaitForExit(timeoutMs), "the program did not stop:\n" + string.Join("\n", Lines));
            // The second WaitForExit has no timeout and also waits for the asynchronous output
            // handlers to finish, so Lines is complete afterwards.
            process.WaitForExit();
            return process.ExitCode;
        }

        public void Dispose()
        {
            // Killing the process covers a test that failed before Stop, or a Stop that timed out.
            if (!process.HasExited)
                process.Kill();
            process.Dispose();
        }
    }
}
