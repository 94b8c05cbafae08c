/*
 * Runs BatchRestartStatus.dll as a child process with a user, a data source and a workflow name,
 * then checks its printed lines and exit code. Track first resets the batch_proctrack row for a
 * workflow, and Run asserts the exit code before handing back the output. The expected codes are
 * 9000 (not pending), 9001 (pending), 9002 (running), -9002 (usage) and -9001 (failure).
 */
using System;
using System.Diagnostics;
using System.IO;
using Npgsql;
using Xunit;

namespace QuavoVel.Tests
{
    /// <summary>
    /// Runs the built program as its own process against the database that
    /// stubs/start-database.sh sets up, and checks the line it prints and its exit code.
    /// </summary>
    public class BatchRestartStatusTests
    {
        /// <summary>
        /// With a live proc_id the workflow counts as running (9002); with no proc_id a task name
        /// means a pending restart (9001), and no task means none is pending (9000).
        /// </summary>
        [Theory]
        [InlineData(false, "load", 9001, "Restart pending for Workflow [tracked]")]
        [InlineData(true, "load", 9002, "Workflow is currently running [tracked]")]
        [InlineData(false, null, 9000, "Restart not pending for Workflow [tracked]")]
        public void ReportsTheTrackedRow(bool live, string task, int code, string line)
        {
            // This test's own process is live; a null proc_id names none.
            Track("tracked", live ? Environment.ProcessId : DBNull.Value, task ?? (object)DBNull.Value);
            Assert.Contains(line, Run(code, "batch", "localhost/batch", "tracked"));
        }

        [Fact]
        public void UnknownWorkflowIsNotPending()
        {
            // No test inserts a row for "untracked", so the program reports an unknown name and
            // still exits 9000.
            string output = Run(9000, "batch", "localhost/batch", "untracked");
            Assert.Contains("Unknown Workflow Name", output);
            Assert.Contains("Restart not pending for Workflow [untracked]", output);
        }

        [Fact]
        public void MissingArgumentPrintsUsage()
        {
            // Only two of the three arguments are given.
            Assert.Contains("Usage: [user] [data source] [workflow name]", Run(-9002, "batch", "localhost/batch"));
        }

        /// <summary>
        /// The first case fails when connecting to a database that does not exist; the second fails
        /// because the config has no Password entry for "nobody".
        /// </summary>
        [Theory]
        [InlineData("batch", "localhost/nosuchdb", "nosuchdb")]
        [InlineData("nobody", "localhost/batch", "key nobody")]
        public void FailureCannotDetermine(string login, string dataSource, string message)
        {
            string output = Run(-9001, login, dataSource, "tracked");
            Assert.Contains(message, output);
            Assert.Contains("Cannot determine if restart is pending [tracked]", output);
        }

        private static void Track(string workflow, object procId, object task)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection("Host=localhost;Username=batch;Password=batch;Database=batch"))
            {
                connection.Open();
                // Deleting before inserting leaves one row per workflow, so a row from an earlier
                // case cannot affect the next one.
                NpgsqlCommand command = new NpgsqlCommand("DELETE FROM batch_proctrack WHERE workflow_name = @workflow;" +
                    " INSERT INTO batch_proctrack (workflow_name, proc_id, current_task_name) VALUES (@workflow, @procId, @task)", connection);
                command.Parameters.AddWithValue("workflow", workflow);
                command.Parameters.AddWithValue("procId", procId);
                command.Parameters.AddWithValue("task", task);
                command.ExecuteNonQuery();
            }
        }

        private static string Run(int code, params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet");
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "BatchRestartStatus.dll"));
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            start.RedirectStandardOutput = true;
            using (Process process = Process.Start(start))
            {
                // Reading all of stdout before waiting avoids a hang if the pipe buffer fills.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Linux hands on only the low 8 bits of the exit code.
                Assert.Equal(code & 0xFF, process.ExitCode);
                return output;
            }
        }
    }
}
