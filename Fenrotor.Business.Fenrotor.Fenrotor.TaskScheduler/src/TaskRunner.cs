/*
 * Executes one Task according to its CommandType: a reflected method call, a PowerShell script, an
 * external program, a SQL script or a Razor template. Everything runs on the calling thread, and
 * any exception goes up to the caller, which GeneralScheduler turns into a failed history entry. A
 * CommandType value that matches none of the branches does nothing.
 */
using System;
using System.Text;
using System.Reflection;
using System.Diagnostics;
using DotNetNuke.Data;
using DotNetNuke.Common;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using System.Text.RegularExpressions;
using System.Web;
using RazorEngine;
using RazorEngine.Templating;

namespace Fenrotor.Business.Fenrotor.Fenrotor.TaskScheduler
{
    public class TaskRunner
    {
        private Task task;

        public TaskRunner(Task task) 
        {
            this.task = task;
        }

        public Task Task
        {
            get { return task; }
            set { task = value; }
        }

        public void Run()
        {
            if (task.CommandType == (int)CommandType.Assembly)
            {
                // Passing true makes a missing type throw rather than return null. The type also
                // needs a public parameterless constructor for CreateInstance.
                Type t = Type.GetType(task.TypeFullName, true);
                var handlerInstance = Activator.CreateInstance(t);
                if (handlerInstance != null)
                {
                    // The method is looked up by name alone, so overloads make GetMethod throw
                    // AmbiguousMatchException. It is called with no arguments, and any exception
                    // it throws arrives wrapped in TargetInvocationException.
                    MethodInfo mi = handlerInstance.GetType().GetMethod(task.MethodName);
                    if (mi == null)
                    {
                        throw new InvalidOperationException(string.Format(StringResources.StringTable.GetString(1012), task.MethodName));
                    }
                    mi.Invoke(handlerInstance, new object[] { });
                }
            }
            else if (task.CommandType == (int)CommandType.PowerShell)
            {
                var runspace = RunspaceFactory.CreateRunspace();
                runspace.Open();
                // The script sees the current HttpContext under a variable named from the string
                // table; outside a request that value is null.
                runspace.SessionStateProxy.SetVariable(StringResources.StringTable.GetString(1098), HttpContext.Current);

                var pipeline = runspace.CreatePipeline();
                pipeline.Commands.AddScript(task.Command);
                pipeline.Invoke();

                runspace.Close();
            }
            else if (task.CommandType == (int)CommandType.Program)
            {
                var si = new ProcessStartInfo();
                si.CreateNoWindow = true;
                si.ErrorDialog = false;
                si.UseShellExecute = false;

                // When the pattern matches, its first group is the program and its second the
                // arguments. Otherwise the whole command is taken as the program, with no
                // arguments.
                var m = Regex.Match(task.Command, StringResources.StringTable.GetString(1138));
                if (m.Success)
                {
                    si.FileName = m.Groups[1].Value;
                    si.Arguments = m.Groups[2].Value;
                }
                else
                {
                    si.FileName = task.Command;
                }

                // Process.Start returns without waiting and no exit code is read, so the task
                // counts as done once the program starts.
                Process.Start(si);
            }
            else if (task.CommandType == (int)CommandType.SQL)
            {
                DataProvider.Instance().ExecuteScript(task.Command);
            }
            else if (task.CommandType == (int)CommandType.Razor)
            {
                try
                {
                    // The key joins TaskID, Name and the formatted UpdateDate. So if task 7 is
                    // edited later, it gets a fresh key and is compiled again rather than reusing
                    // the cached template.
                    var key = task.TaskID.ToString() + StringResources.StringTable.GetString(1190) + task.Name + StringResources.StringTable.GetString(1196) + task.UpdateDate.ToString(StringResources.StringTable.GetString(1202));
                    var model = new
                    {
                        HttpContext = HttpContext.Current
                    };
                    if (Engine.Razor.IsTemplateCached(key, null)) Engine.Razor.Run(key, null, model);
                    else Engine.Razor.RunCompile(task.Command, key, null, model);
                }
                catch (TemplateCompilationException ex)
                {
                    var error = "";
                    foreach (var err in ex.CompilerErrors)
                    {
                        // Each compiler error adds its number, line, column and text to one
                        // message, which is rethrown with the original exception inside.
                        error += StringResources.StringTable.GetString(1234) + err.ErrorNumber + StringResources.StringTable.GetString(1274) + err.Line.ToString() + StringResources.StringTable.GetString(1300) + err.Column.ToString() + StringResources.StringTable.GetString(1322) + err.ErrorText + StringResources.StringTable.GetString(1330);
                    }
                    throw new IncompleteParseException(error, ex);
                }
            }
        }
    }
}
