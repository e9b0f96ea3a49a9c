// Stands in for PowerShell 5's hosting API (System.Management.Automation, not served for net48):
// RunspaceFactory.CreateRunspace(), Runspace.Open/Close, SessionStateProxy.SetVariable,
// CreatePipeline(), Pipeline.Commands.AddScript and Invoke, as the task scheduler's TaskRunner calls them.
// A pipeline's scripts run through `pwsh` when it is on the PATH; otherwise Invoke reports that
// PowerShell is not available.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

namespace System.Management.Automation
{
    /// <summary>An object a pipeline wrote (here: one line of its output).</summary>
    public class PSObject
    {
        public PSObject(object obj) { BaseObject = obj; }

        public object BaseObject { get; private set; }

        public override string ToString() { return Convert.ToString(BaseObject, CultureInfo.InvariantCulture); }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }

        public RuntimeException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class ParseException : RuntimeException
    {
        public ParseException(string message) : base(message) { }

        public ParseException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class IncompleteParseException : ParseException
    {
        public IncompleteParseException(string message) : base(message) { }

        public IncompleteParseException(string message, Exception innerException) : base(message, innerException) { }
    }
}

namespace System.Management.Automation.Runspaces
{
    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace()
        {
            return new Runspace();
        }
    }

    public class SessionStateProxy
    {
        internal readonly Dictionary<string, object> Variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public void SetVariable(string name, object value)
        {
            Variables[name ?? ""] = value;
        }
    }

    public class Runspace : IDisposable
    {
        private readonly SessionStateProxy sessionStateProxy = new SessionStateProxy();

        public SessionStateProxy SessionStateProxy { get { return sessionStateProxy; } }

        public bool IsOpen { get; private set; }

        /// <summary>
        /// Open only sets a flag, and nothing here reads it: CreatePipeline and Invoke run on a
        /// runspace that was never opened or is already closed, and opening twice is accepted,
        /// whereas PowerShell refuses all three with an invalid-runspace-state error.
        /// </summary>
        public void Open() { IsOpen = true; }

        public void Close() { IsOpen = false; }

        public void Dispose() { Close(); }

        public Pipeline CreatePipeline()
        {
            return new Pipeline(this);
        }
    }

    public class CommandCollection : Collection<string>
    {
        public void AddScript(string scriptContents)
        {
            Add(scriptContents);
        }
    }

    public class Pipeline : IDisposable
    {
        private readonly Runspace runspace;
        private readonly CommandCollection commands = new CommandCollection();

        internal Pipeline(Runspace runspace) { this.runspace = runspace; }

        public CommandCollection Commands { get { return commands; } }

        public void Dispose() { }

        /// <summary>
        /// Runs the scripts in one pwsh process. The runspace's variables that are plain values
        /// (strings, numbers, booleans) are set first; other objects cannot cross to another
        /// process and are left unset. Each output line comes back as a PSObject; a failing script
        /// throws a RuntimeException with its error output.
        /// </summary>
        public Collection<PSObject> Invoke()
        {
            string pwsh = FindPwsh();
            if (pwsh == null) throw new RuntimeException("PowerShell is not available on this machine (pwsh was not found on the PATH).");

            var script = new StringBuilder();
            foreach (var variable in runspace.SessionStateProxy.Variables)
            {
                var value = variable.Value;
                if (value is string || value is char) script.AppendFormat("${{{0}}} = '{1}'\n", variable.Key, Convert.ToString(value).Replace("'", "''"));
                else if (value is bool) script.AppendFormat("${{{0}}} = ${1}\n", variable.Key, ((bool)value) ? "true" : "false");
                else if (value != null && value.GetType().IsPrimitive || value is decimal) script.AppendFormat(CultureInfo.InvariantCulture, "${{{0}}} = {1}\n", variable.Key, value);
            }
            foreach (var command in commands) script.Append(command).Append('\n');

            string file = Path.Combine(Path.GetTempPath(), "pipeline-" + Guid.NewGuid().ToString("N") + ".ps1");
            File.WriteAllText(file, script.ToString());
            try
            {
                var si = new ProcessStartInfo(pwsh, "-NoProfile -NonInteractive -ExecutionPolicy Bypass -File \"" + file + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };
                using (var process = Process.Start(si))
                {
                    var error = process.StandardError.ReadToEndAsync();
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    if (process.ExitCode != 0) throw new RuntimeException(error.Result.Trim());
                    var result = new Collection<PSObject>();
                    foreach (var line in output.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)) result.Add(new PSObject(line));
                    return result;
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        private static string FindPwsh()
        {
            foreach (var dir in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator))
            {
                if (dir.Length == 0) continue;
                foreach (var name in new[] { "pwsh", "pwsh.exe" })
                {
                    string path = Path.Combine(dir, name);
                    if (File.Exists(path)) return path;
                }
            }
            return null;
        }
    }
}
