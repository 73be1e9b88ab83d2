// Plays the installer window's part: runs each job of Log and File_Size once and prints what it returns.
// Usage: Example.exe [drive] [folder or file] [log text] [service address]
// The service address may also come from CRM2_SERVICE_URL.
using System;
using PC_CRM2_Installation;

class Program
{
    static void Main(string[] args)
    {
        // Without arguments the drive is "/" and the folder is the current one.
        string drive = args.Length > 0 ? args[0] : "/";
        string path = args.Length > 1 ? args[1] : ".";
        string text = args.Length > 2 ? args[2] : "Example setup log";
        // An address given on the command line wins over CRM2_SERVICE_URL; with neither,
        // Log.CRM2_Service_Url keeps the value it already has.
        string url = args.Length > 3 ? args[3] : Environment.GetEnvironmentVariable("CRM2_SERVICE_URL");
        if (!string.IsNullOrEmpty(url))
        {
            Log.CRM2_Service_Url = url;
        }

        var log = new Log();
        Console.WriteLine("PhysicalMemory: " + log.PhysicalMemory());
        Console.WriteLine("CPUName: " + log.CPUName());
        Console.WriteLine("Get_Server_Mac: " + log.Get_Server_Mac());
        Console.WriteLine("Get_Server_DiskSN: " + log.Get_Server_DiskSN());
        Console.WriteLine("Get_Server_IP: " + log.Get_Server_IP());
        Console.WriteLine("Get_Server_Name: " + log.Get_Server_Name());
        Console.WriteLine("Get_ProductName: " + log.Get_ProductName());
        Console.WriteLine("Get_WindowsName: " + log.Get_WindowsName());
        Console.WriteLine("Get_DeviceID: " + log.Get_DeviceID());
        Console.WriteLine("Get_FirstSetup: " + log.Get_FirstSetup());
        Console.WriteLine("Get_InstallList:\n" + log.Get_InstallList());

        var size = new File_Size();
        // The second pass gives DisklistCon null, which FileSizeTests expects to list every
        // logical drive.
        foreach (string disk in new[] { drive, null })
        {
            File_Size.DiskList list = size.DisklistCon(disk);
            // A null list prints "null" and has no drives to list below.
            Console.WriteLine("DisklistCon(" + (disk ?? "null") + "): " + (list == null ? "null" : list.msg + " count " + list.count));
            if (list != null)
            {
                foreach (File_Size.DiskCon con in list.msgList)
                {
                    Console.WriteLine("  " + con.DiskName + " " + con.DiskGb);
                }
            }
        }
        Console.WriteLine("dirPath_GB(" + path + "): " + size.dirPath_GB(path));

        // Printed first so the output shows where the three posts below go.
        Console.WriteLine("Posting to " + Log.CRM2_Service_Url);
        log.CRM2_SteupState();
        log.CRM2_Update_Log(text);
        log.CRM2_Steup_Log(text);
    }
}
