/*
 * Runs the price uploader as one instance per machine. It asks the process manager how many copies
 * of this entry assembly are running on the machine. If there is more than one, it logs an error
 * and ends itself. Otherwise it starts the upload thread and runs a form that hides itself.
 */
using System;
using System.Windows.Forms;
using TPDotnet.Base.SystemEnvironment;
using System.Reflection;
using TPDotnet.TechServices.ProcessManagement.ProcessManagerService;
using TPDotnet.Base.Service;

namespace TSALDIPriceUpload
{
    static class Program
    {        
        
        [STAThread]
        static void Main()
        {
            TSProcessManagerInterface dProcMgrInterface = new TSProcessManagerInterface();
            int numberOfInstances = 0;
            string machineName = TPBaseSysConfig.MyMachineName;
            string assemblyName = Assembly.GetEntryAssembly().GetName().Name;
            numberOfInstances = dProcMgrInterface.GetNumberOfInstances(machineName, assemblyName);
            if (numberOfInstances > 1)
            {
                TPBaseLogging tpLog = new TPBaseLogging("TSALDIPriceUpload");
                tpLog.WriteLogError("TSALDIPriceUpload", "Main", "Process already in memory. This instance will be terminate!",0,0);
                dProcMgrInterface.KillMe();
                return;
            }

            TSALDIPriceUpload TSControl = new TSALDIPriceUpload();
            // ReadPrice starts its polling thread and returns at once; Application.Run then keeps
            // this thread in the form's message loop.
            TSControl.ReadPrice();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new TSALDIPriceForm());
        }
    }
}
