// Stand-in for TPDotnet.Base.Service of the TP.net framework, a host that can't be had here:
// TPBaseLogging writes each entry as one line to standard output, and TPDatabase connects to the
// stand-in global database, a folder of CSV files named by the environment variable TP_GLOBAL_DB.
using System;
using System.Data.OleDb;

namespace TPDotnet.Base.Service
{
    public class TPBaseLogging
    {
        private readonly string logName;

        public TPBaseLogging(string logName)
        {
            this.logName = logName;
        }

        public void WriteFunctionEnter(object caller, string functionName)
        {
            Write("ENTER", caller, functionName, string.Empty);
        }

        public void WriteLogInfo(object caller, string functionName, string message)
        {
            Write("INFO", caller, functionName, message);
        }

        public void WriteLogWarning(object caller, string functionName, string message)
        {
            Write("WARNING", caller, functionName, message);
        }

        public void WriteLogError(object caller, string functionName, string message)
        {
            Write("ERROR", caller, functionName, message);
        }

        public void WriteLogError(object caller, string functionName, string message, int errorNumber, int errorLevel)
        {
            Write("ERROR", caller, functionName, message);
        }

        public void WriteLogError(object caller, string functionName, Exception exception, int errorNumber, int errorLevel)
        {
            Write("ERROR", caller, functionName, exception.Message);
        }

        private void Write(string level, object caller, string functionName, string message)
        {
            string callerName = caller as string ?? caller.GetType().Name;
            Console.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1} [{2}] {3}.{4}: {5}", DateTime.Now, level, logName, callerName, functionName, message);
        }
    }

    public class TPDatabase
    {
        public OleDbConnection GetConnectionToGlobalTPDB(bool readOnly)
        {
            return new OleDbConnection(Environment.GetEnvironmentVariable("TP_GLOBAL_DB"));
        }
    }
}
