/*
 * Reports whether a named batch workflow needs a restart, taking a user, a data source and a
 * workflow name on the command line. Main checks the argument count, builds an instance that
 * locates the configuration file beside the executable, and calls GetStatus. GetStatus looks up
 * the workflow's row in batch_proctrack over Oracle: if the recorded process id still exists on
 * this machine the workflow is running, otherwise a non-empty current task name means a restart is
 * pending. Main prints a message for the outcome and returns the ReturnCode value as the exit
 * status.
 */
using System;
using System.IO;
using System.Reflection;
using ElredorEPLibrary;
using Oracle.ManagedDataAccess.Client;

namespace QuavoVel
{
    class BatchRestartStatus
    {
        private readonly string configurationPath = string.Empty;
        private readonly string dataSource = string.Empty;
        private readonly string login = string.Empty;
        /// <summary>
        /// Static so Main can still put the name in its message after the instance is gone or
        /// failed; with fewer than three arguments it stays empty and the message shows "[]".
        /// </summary>
        private static string workflowName = string.Empty;

        private BatchRestartStatus(string[] args)
        {
            login = args[0].Trim();
            dataSource = args[1].Trim();
            workflowName = args[2].Trim();
            // The configuration file is found next to the entry assembly, not in the current
            // directory, so the tool behaves the same wherever it is launched from.
            string workingDirectory = new FileInfo(Assembly.GetEntryAssembly().Location).Directory.ToString();
            configurationPath = Path.Combine(workingDirectory, "EPBatchFacility.xml");
        }

        static int Main(string[] args)
        {
            int returnValue = (int)ReturnCode.NO_RESTART_PENDING;

            if (args.Length < 3)
            {
                returnValue = (int)ReturnCode.ARGUMENT_MISSING;
            }
            else
            {
                try
                {
                    BatchRestartStatus brs = new BatchRestartStatus(args);
                    returnValue = brs.GetStatus();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    returnValue = (int)ReturnCode.CANNOT_DETERMINE;
                }
            }


            string bracketedName = "[" + workflowName + "]";
            switch (returnValue)
            {
                case (int)ReturnCode.ARGUMENT_MISSING:
                    Console.WriteLine("Usage: [user] [data source] [workflow name]");
                    break;
                case (int)ReturnCode.NO_RESTART_PENDING:
                    Console.WriteLine("Restart not pending for Workflow " + bracketedName);
                    break;
                case (int)ReturnCode.RESTART_PENDING:
                    Console.WriteLine("Restart pending for Workflow " + bracketedName);
                    break;
                case (int)ReturnCode.PROCESS_RUNNING:
                    Console.WriteLine("Workflow is currently running " + bracketedName);
                    break;
                default:
                    Console.WriteLine("Cannot determine if restart is pending " + bracketedName);
                    break;
            }

            return returnValue;
        }

        /// <summary>
        /// Yields exactly one ReturnCode value: any exception from configuration, connection or
        /// query becomes CANNOT_DETERMINE, and a workflow name with no rows keeps
        /// NO_RESTART_PENDING.
        /// </summary>
        int GetStatus()
        {
            int returnValue = (int)ReturnCode.NO_RESTART_PENDING;

            ConfigurationManager configuration = ConfigurationManager.Instance;
            configuration.Initialize(configurationPath);

            string password = configuration.PasswordForKey(login, login);
            string connectString = string.Format("Data Source={0};User ID={1};Password={2}", dataSource, login, password);
            OracleConnection oraConn = new OracleConnection(connectString);
            try
            {
                oraConn.Open();
                OracleCommand oraComm = oraConn.CreateCommand();
                oraComm.CommandText = "SELECT proc_id, current_task_name" +
                    "   FROM batch_proctrack  WHERE workflow_name = :workflowName";
                // The parameter name omits the colon yet binds to :workflowName in the SQL.
                oraComm.Parameters.Add(new OracleParameter("workflowName", workflowName));

                OracleDataReader dr = oraComm.ExecuteReader();
                if (!dr.HasRows)
                {
                    Console.WriteLine("Unknown Workflow Name");
                }
                else
                {
                    // Only the first matching row is examined; any further rows for the same
                    // workflow name are ignored.
                    if (dr.Read())
                    {
                        try
                        {
                            int pid = Convert.ToInt32(dr["proc_id"]);
                            // GetProcessById throws when no process with that id exists, so
                            // reaching the next line means the recorded process is alive. A NULL
                            // or non-numeric proc_id makes Convert throw and lands in the same
                            // catch.
                            System.Diagnostics.Process.GetProcessById(pid);
                            returnValue = (int)ReturnCode.PROCESS_RUNNING;
                        }
                        catch
                        {
                            Object currentTaskName = dr["current_task_name"];
                            // DBNull converts to an empty string, so a NULL task name leaves
                            // NO_RESTART_PENDING just as an empty one does.
                            if ((currentTaskName != null) && (currentTaskName.ToString() != string.Empty))
                            {
                                returnValue = (int)ReturnCode.RESTART_PENDING;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                returnValue = (int)ReturnCode.CANNOT_DETERMINE;
            }
            finally
            {
                // Runs on every path, including after a failed Open.
                oraConn.Close();
            }

            return returnValue;
        }
        /// <summary>
        /// Error outcomes are negative and status outcomes run from 9000 to 9002, so a calling
        /// script can tell failures from answers by the exit code alone.
        /// </summary>
        enum ReturnCode : int
        { CANNOT_DETERMINE = -9001, ARGUMENT_MISSING = -9002, NO_RESTART_PENDING = 9000, RESTART_PENDING = 9001, PROCESS_RUNNING = 9002 }
    }
}
