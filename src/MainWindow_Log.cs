/*
 * Gathers details about this machine and reports them to a remote service as URL-encoded form
 * posts. The report methods build a payload by calling the Get_* and WMI helpers, then hand it to
 * PostRequestData: CRM2_SteupState and CRM2_Steup_Log do this on a new thread, CRM2_Update_Log on
 * the caller's thread. Each string-returning helper in Log catches its own exceptions and returns
 * an empty string, so a failing probe only blanks one field instead of stopping the report.
 * File_Size supplies per-drive free space for the software report, and cluster-rounded disk usage
 * computed with the Win32 GetDiskFreeSpace call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Web;
using Microsoft.Win32;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Management;
using System.Runtime.InteropServices;

namespace PC_CRM2_Installation
{
    /// <summary>
    /// 日志记录类
    /// </summary>
    public class Log
    {
        /// <summary>
        /// CRM2服务地址，提交时附加 ?Cate=…
        /// </summary>
        public static string CRM2_Service_Url = "https://ws.setupvendor.example/CRM2_Service.aspx";

        /// <summary>
        /// 向服务器提交更新进度（成功）
        /// </summary>
        public void CRM2_SteupState()
        {
            try
            {
                // All probing and the post run on a new thread, so the caller returns at once. The
                // thread is not marked IsBackground, so the process stays alive until the post
                // finishes or fails. The surrounding catch only covers creating and starting the
                // thread; errors inside are handled by each helper's own catch.
                System.Threading.Thread thread = new System.Threading.Thread(delegate ()
                {
                    string Install_List = Get_InstallList();
                    string strContent = "C_LanIP=" + HttpUtility.UrlEncode(Get_Server_IP()) +
                        "&C_Os=" + HttpUtility.UrlEncode(Get_ProductName()) +
                        "&Vstr=v" + HttpUtility.UrlEncode(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString().Trim()) +
                        "&DeviceID=" + HttpUtility.UrlEncode(Get_DeviceID()) +
                        "&FirstSetup=" + HttpUtility.UrlEncode(Get_FirstSetup()) +
                        "&AppList=" + HttpUtility.UrlEncode(Install_List) +
                        "&Mac=" + HttpUtility.UrlEncode(Get_Server_Mac()) +
                        "&DiskSN=" + HttpUtility.UrlEncode(Get_Server_DiskSN()) +
                        "&WinName=" + HttpUtility.UrlEncode(Get_WindowsName()) +
                        "&CPU=" + HttpUtility.UrlEncode(CPUName()) +
                        "&Memory=" + HttpUtility.UrlEncode(PhysicalMemory()) +
                        "&PlatformBit=" + PlatformBit();
                    // The reply string is ignored, and a failed post returns "" without any retry.
                    PostRequestData(CRM2_Service_Url + "?Cate=CRM2_SteupState", strContent);

                });
                thread.Start();

            }
            catch
            {
            }
        }

        /// <summary>
        /// 向服务器提交更新进度（失败）
        /// </summary>
        public void CRM2_Update_Log(string Log_Content)
        {
            try
            {
                // Runs synchronously on the caller's thread, so the caller blocks for the whole
                // WMI, DNS and HTTP round trip. Content is HTML-encoded first and then
                // URL-encoded. For example, "<a>" becomes "&lt;a&gt;" and then
                // "%26lt%3ba%26gt%3b". Any error is swallowed.
                PostRequestData(CRM2_Service_Url + "?Cate=CRM2_Steup_Log", "C_SystemOs=" + HttpUtility.UrlEncode(Get_ProductName()) +
                "&C_LanIP=" + HttpUtility.UrlEncode(Get_Server_IP()) +
                "&WinName=" + HttpUtility.UrlEncode(Get_WindowsName()) +
                "&DeviceID=" + HttpUtility.UrlEncode(Get_DeviceID()) +
                "&FirstSetup=" + HttpUtility.UrlEncode(Get_FirstSetup()) +
                "&Vstr=v" + HttpUtility.UrlEncode(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString().Trim()) +
                "&Content=" + HttpUtility.UrlEncode(HttpUtility.HtmlEncode(Log_Content)) +
                "&C_ComputeName=" + HttpUtility.UrlEncode(Get_Server_Name()) +
                "&Mac=" + HttpUtility.UrlEncode(Get_Server_Mac()) +
                "&DiskSN=" + HttpUtility.UrlEncode(Get_Server_DiskSN()) +
                "&PlatformBit=" + PlatformBit());

            }
            catch (Exception)
            {

                
            }
        }



        /// <summary>
        /// 获取物理内存总容量
        /// </summary>
        /// <returns></returns>
        public string PhysicalMemory()
        {
            try
            {
                // Sums the Capacity of every installed memory module.
                ManagementClass cimobject = new ManagementClass("Win32_PhysicalMemory");
                ManagementObjectCollection moc = cimobject.GetInstances();
                double physicalMemory = 0;
                foreach (ManagementObject mo in moc)
                {
                    // Each module is converted by integer division down to MiB, then divided by
                    // 1024.0 to GiB and rounded to one decimal. For example, 8589934592 bytes
                    // gives 8192, then 8.0. Two such modules add up to 16, reported as "16G".
                    physicalMemory = physicalMemory + Math.Round(long.Parse(mo.Properties["Capacity"].Value.ToString()) / 1024 / 1024 / 1024.0, 1);

                }
                moc.Dispose(); 
                cimobject.Dispose();
                // With no modules the loop never runs, and the result is "0G". Any WMI or parse
                // error gives "" instead.
                return physicalMemory + "G";

            }
            catch
            {
                return "";
            }
        }


        /// <summary>
        /// cpu型号
        /// </summary>
        /// <returns></returns>
        public string CPUName()
        {
            try
            {
                string CPU_Name = "";
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_Processor");
                // On a machine with several processors, each iteration overwrites CPU_Name, so the
                // name of the last one enumerated is kept.
                foreach (ManagementObject mo in searcher.Get())
                {
                    CPU_Name = mo["Name"].ToString();
                }
                searcher.Dispose();

                return CPU_Name;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 获取客户端硬盘信息
        /// </summary>
        /// <returns></returns>
        public string Get_InstallList()
        {
            try
            {
                // Builds one multi-line text. It starts with a line per drive, then a numbered
                // line per installed program's DisplayName.
                string Install_List = "";
                //硬盘信息
                System.IO.DriveInfo[] drives = System.IO.DriveInfo.GetDrives();
                foreach (System.IO.DriveInfo drive in drives)
                {
                    try
                    {
                        File_Size fileSize = new File_Size();
                        // Produces, for example, "C:\（Fixed，12.50GB）". The size is the free space
                        // available to the current user, not the total capacity. A drive that is
                        // not ready makes DisklistCon return null or throw, and the inner catch
                        // then skips just that drive.
                        Install_List = Install_List + drive.Name + "（" + drive.DriveType.ToString() + "，" + fileSize.DisklistCon(drive.Name).msgList[0].DiskGb + "）\r\n";
                    }
                    catch (Exception)
                    {

                    }

                }
                //已安装软件

                string[] rLocalMachine = new string[]{
                             @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                             @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall"};

                // The counter i is shared by both registry views, so numbering continues from the
                // 64-bit list into the 32-bit list instead of restarting at 1.
                int i = 0;
                RegistryKey rk = null;
                foreach (string r in rLocalMachine)
                {
                    object oValue = null;
                    // A view that does not exist (for example, the Wow6432Node path on a 32-bit
                    // OS) yields null and is skipped.
                    RegistryKey currentKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(r);
                    if (currentKey == null)
                    {
                        continue;
                    }
                    foreach (string keyName in currentKey.GetSubKeyNames())
                    {
                        rk = currentKey.OpenSubKey(keyName);
                        if (rk == null)
                        {
                            continue;
                        }

                        // The value is read before rk is closed. Closing the key does not affect
                        // the object already returned.
                        oValue = rk.GetValue("DisplayName");
                        rk.Close();

                        bool IsFiltered = false;
                        if (oValue != null)
                        {
                            // The filter uses IndexOf(string), which is case-sensitive. So
                            // "update" in lower case is not filtered, while "Security Update for
                            // X" is.
                            if (oValue.ToString().IndexOf("Update") > -1 || oValue.ToString().IndexOf("Service Pack") > -1 || oValue.ToString().IndexOf("Publisher") > -1 ||
                                oValue.ToString().IndexOf("Simplified") > -1 || oValue.ToString().IndexOf("SDK") > -1 || oValue.ToString().IndexOf("Microsoft .NET Framework") > -1 ||
                                oValue.ToString().IndexOf("C++") > -1)
                            {
                                IsFiltered = true;
                            }
                        }

                        if (IsFiltered == false)
                        {
                            // Uninstall entries without a DisplayName are left out and do not
                            // advance the counter.
                            if (oValue != null)
                            {
                                i = i + 1;
                                Install_List = Install_List + i.ToString() + "、" + oValue.ToString() + "\r\n";
                            }
                        }
                    }
                    currentKey.Close();
                }


                return Install_List;



            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 发送Post请求数据到服务器
        /// </summary>
        /// <param name="sUrl"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public string PostRequestData(string sUrl, string data)
        {
            try
            {
                string strResult = "";
                // The body is measured as UTF-8 bytes, because ContentLength must match the bytes
                // written. Non-ASCII characters are percent-encoded beforehand, so the byte count
                // equals the character count in practice.
                byte[] bData = System.Text.Encoding.UTF8.GetBytes(data);

                HttpWebRequest wReq = (HttpWebRequest)WebRequest.Create(sUrl);
                //设置以TLS1.1或TLS1.2传输(看wReq支持哪个用哪个)
                System.Net.ServicePointManager.Expect100Continue = true;
                // These are process-wide ServicePointManager settings, reapplied on every call.
                // They affect every later HTTP connection in the process, not just this request.
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                wReq.ContentType = "application/x-www-form-urlencoded";
                wReq.ContentLength = bData.Length;
                wReq.Method = "POST";
                using (Stream srmInput = wReq.GetRequestStream())
                {
                    srmInput.Write(bData, 0, bData.Length);
                    srmInput.Close();
                }

                // A 4xx or 5xx reply makes GetResponse throw a WebException, which lands in the
                // catch and yields "".
                HttpWebResponse resp = (HttpWebResponse)wReq.GetResponse();

                // Only a 200 reply has its body read. Other success codes return "".
                if (resp.StatusCode == HttpStatusCode.OK)
                {
                    using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
                    {
                        strResult = sr.ReadToEnd();
                    }
                }
                resp.Close();


                return strResult;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 获得当前本机IP
        /// </summary>
        /// <returns></returns>
        public string Get_Server_IP()
        {
            try
            {
                string LanIP = "";
                // Resolves this machine's own host name and keeps only the IPv4 results.
                IPHostEntry IpEntry = Dns.GetHostEntry(Dns.GetHostName().Trim());
                foreach (IPAddress IP in IpEntry.AddressList)
                {
                    if (Is_IPv4(IP.ToString()) == true)
                    {
                        // Each address is prefixed with a comma, so the list starts with one stray
                        // comma, which is removed below.
                        LanIP = LanIP + "," + IP.ToString();
                    }
                    //最多只取前300个字符
                    if (LanIP.Length > 300)
                    {
                        // The length check runs after appending, so the result can run a little
                        // past 300 characters before the loop stops.
                        break;
                    }
                }
                if (LanIP.Length > 0)
                {
                    // Drops the leading comma. For example, ",A,B" becomes "A,B". When no IPv4
                    // address was found, "" is returned unchanged.
                    LanIP = LanIP.Substring(1);
                }
                return LanIP;
            }
            catch
            {
                return "";
            }
        }


        /// <summary>
        /// 获得当前本机名称
        /// </summary>
        /// <returns></returns>
        public string Get_Server_Name()
        {
            try
            {
                return Dns.GetHostName().Trim();
            }
            catch
            {
                return "";
            }
        }



        /// <summary>
        /// 向服务器提交引导下载安装日志
        /// </summary>
        /// <param name="Log_Content"></param>
        public void CRM2_Steup_Log(string Log_Content)
        {
            try
            {

                // Whitespace-only content is not sent. A null argument throws in Trim and is
                // silently swallowed by the outer catch.
                if (Log_Content.Trim().Length > 0)
                {
                    // Builds the same payload as CRM2_Update_Log, but on a new, non-background
                    // thread so the caller does not wait.
                    System.Threading.Thread thread = new System.Threading.Thread(delegate ()
                    {

                        PostRequestData(CRM2_Service_Url + "?Cate=CRM2_Steup_Log", "C_SystemOs=" + HttpUtility.UrlEncode(Get_ProductName()) +
                        "&C_LanIP=" + HttpUtility.UrlEncode(Get_Server_IP()) +
                        "&WinName=" + HttpUtility.UrlEncode(Get_WindowsName()) +
                        "&DeviceID=" + HttpUtility.UrlEncode(Get_DeviceID()) +
                        "&FirstSetup=" + HttpUtility.UrlEncode(Get_FirstSetup()) +
                        "&Vstr=v" + HttpUtility.UrlEncode(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString().Trim()) +
                        "&Content=" + HttpUtility.UrlEncode(HttpUtility.HtmlEncode(Log_Content)) +
                        "&C_ComputeName=" + HttpUtility.UrlEncode(Get_Server_Name()) +
                        "&Mac=" + HttpUtility.UrlEncode(Get_Server_Mac()) +
                        "&DiskSN=" + HttpUtility.UrlEncode(Get_Server_DiskSN()) +
                         "&PlatformBit=" + PlatformBit());
                    });
                    thread.Start();
                }
            }
            catch
            {
            }
        }

        //运行平台32位还是64位模式
        private string PlatformBit()
        {
            try
            {
                // Reports the bitness of the operating system, not of the running process. A
                // 32-bit process on 64-bit Windows still reports "x64".
                if (System.Environment.Is64BitOperatingSystem)
                {
                    return "x64";
                }
                else
                {
                    return "x86";
                }

            }
            catch
            {
                return "";
            }

        }

        /// <summary>
        /// 获得首次安装日期
        /// </summary>
        /// <returns></returns>
        public string Get_FirstSetup()
        {
            try
            {
                string FirstSetup = "";
                Microsoft.Win32.RegistryKey Reg = Microsoft.Win32.Registry.LocalMachine;
                // CreateSubKey creates the key when it is missing, which needs write access under
                // HKLM. Without those rights it throws and "" is returned. The FirstSetup value is
                // only read here, never written.
                Microsoft.Win32.RegistryKey key = Reg.CreateSubKey(@"SOFTWARE\Wow6432Node\ralreTixCRM", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);
                FirstSetup = key.GetValue("FirstSetup", "").ToString();
                return FirstSetup;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 获得本机唯一编号
        /// </summary>
        /// <returns></returns>
        public string Get_DeviceID()
        {
            try
            {

                string DeviceID = "";
                Microsoft.Win32.RegistryKey Reg = Microsoft.Win32.Registry.LocalMachine;
                // Opens the same key as Get_FirstSetup, with write rights, so a missing DeviceID
                // can be stored.
                Microsoft.Win32.RegistryKey key = Reg.CreateSubKey(@"SOFTWARE\Wow6432Node\ralreTixCRM", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                DeviceID = key.GetValue("DeviceID", "").ToString();
                if (DeviceID.Trim().Length == 0)
                {
                    // A new GUID is generated and persisted only when no non-blank ID exists.
                    // Later calls return the stored value, so the ID stays stable across runs. If
                    // SetValue fails, the catch returns "" rather than an unsaved GUID.
                    DeviceID = Guid.NewGuid().ToString();
                    key.SetValue("DeviceID", DeviceID);
                }
                return DeviceID;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 是否IPv4地址
        /// </summary>
        /// <param name="IP"></param>
        /// <returns></returns>
        public Boolean Is_IPv4(string IP)
        {
            Boolean Is_Ok = false;

            try
            {

                // Throws FormatException for text that is not an IP address. That case falls to
                // the catch and returns false.
                IPAddress address = IPAddress.Parse(IP);
                if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    Is_Ok = true;
                }
            }
            catch (Exception ex)
            {
                // A parse failure is reported through CRM2_Steup_Log on a new thread, and false is
                // returned.
                CRM2_Steup_Log("[引导包异常] " + ex.ToString());
            }

            return Is_Ok;
        }

        /// <summary>
        /// 获得本机有效网卡Mac地址
        /// </summary>
        /// <returns></returns>
        public string Get_Server_Mac()
        {
            try
            {

                string MAC = "";
                using (ManagementClass adapters = new ManagementClass("Win32_NetworkAdapterConfiguration"))
                {
                    ManagementObjectCollection moCollection = adapters.GetInstances();

                    foreach (ManagementObject mo in moCollection)
                    {
                        // IPEnabled is compared as the text "True". The last IP-enabled adapter
                        // enumerated overwrites earlier ones, so only one MAC is reported.
                        if (mo["IPEnabled"].ToString() == "True")
                        {
                            MAC = mo["MacAddress"].ToString();
                        }
                    }

                }
                return MAC;

            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 获取本机默认硬盘序列号（C盘）
        /// </summary>
        /// <returns></returns>
        public string Get_Server_DiskSN()
        {
            try
            {
                string DiskSN = "";
                // Binds to the logical disk C: by its WMI key. The value is the volume serial
                // number of C:, not a physical disk serial.
                using (ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"c:\""))
                {
                    // A null property value or a missing C: throws, and "" is returned.
                    DiskSN = disk.Properties["VolumeSerialNumber"].Value.ToString();

                }
                return DiskSN;

            }
            catch
            {
                return "";
            }
        }




        /// <summary>
        /// 获取操作系统名称
        /// </summary>
        /// <returns></returns>
        public string Get_ProductName()
        {
            try
            {
                string ProductName = "";
                // Uses the Visual Basic ComputerInfo helper, so the project must reference
                // Microsoft.VisualBasic.
                ProductName = new Microsoft.VisualBasic.Devices.ComputerInfo().OSFullName;


                return ProductName;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 获取电脑操作系统授权人以及企业
        /// </summary>
        /// <returns></returns>
        public string Get_WindowsName()
        {
            try
            {
                string WindowsName = "";
                Microsoft.Win32.RegistryKey OEMKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\OEMInformation");
                if (OEMKey != null)
                {
                    string[] ReglocalNames = OEMKey.GetValueNames();
                    foreach (string Regname in ReglocalNames)
                    {
                        // Skips the unnamed default value, whose name is the empty string.
                        if (Regname.Trim().Length > 0)
                        {
                            string Regname_V = OEMKey.GetValue(Regname, "").ToString();
                            if (Regname_V.Trim().Length > 0)
                            {
                                // Each non-empty entry is appended as "name：value； ". With two
                                // entries the result is "A：x； B：y； ", including the trailing
                                // separator and space.
                                WindowsName = WindowsName + Regname + "：" + Regname_V + "； ";
                            }
                        }
                    }
                    OEMKey.Close();

                }

                // When the OEMInformation key is missing, the result is "".
                return WindowsName;
            }
            catch
            {
                return "";
            }
        }
    }

    /// <summary>
    /// 计算目录或者文件空间类
    /// </summary>
    public class File_Size
    {


        /// <summary>
        /// CharSet.Auto lets the runtime pick the Unicode or ANSI export. The rootPathName should
        /// be a drive root such as "C:\".
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetDiskFreeSpace", CharSet = CharSet.Auto)]
        private static extern bool GetDiskFreeSpace([MarshalAs(UnmanagedType.LPTStr)] string rootPathName, ref int sectorsPerCluster, ref int bytesPerSector, ref int numberOfFreeClusters, ref int totalNumberOfClusters);


        /// <summary>
        /// 硬盘实体
        /// </summary>
        public class DiskList
        {
            /// <summary>
            /// Status text. DisklistCon always sets it to "成功！", even when no drives were found.
            /// </summary>
            public string msg { get; set; }
            /// <summary>
            /// One entry per drive examined. DiskLength holds that drive's free space in bytes.
            /// </summary>
            public List<DiskCon> msgList { get; set; }
            /// <summary>
            /// Number of entries added. It stays 0 when no drive was listed.
            /// </summary>
            public int count { get; set; }

        }

        public class DiskCon
        {
            public string DiskName { get; set; }
            public long DiskLength { get; set; }
            /// <summary>
            /// Below 1 GiB this falls back to the MB form. For example, 536870912 bytes gives 0.5,
            /// so the value is "512.00MB", while 13421772800 bytes gives "12.50GB".
            /// </summary>
            public string DiskGb
            {
                get
                {

                    if ((DiskLength * 1.00 / 1024 / 1024 / 1024) < 1.00)
                    {
                        return DiskMb;

                    }
                    else
                        return (DiskLength * 1.00 / 1024 / 1024 / 1024).ToString("0.00GB");

                }
            }
            /// <summary>
            /// Multiplying by 1.00 turns the long into a double first, so the divisions are not
            /// truncated.
            /// </summary>
            public string DiskMb
            {
                get
                {

                    return (DiskLength * 1.00 / 1024 / 1024).ToString("0.00MB");

                }
            }
        }


        /// <summary>
        /// With a drive name, returns one entry holding that drive's AvailableFreeSpace. With null
        /// or "", lists every logical drive. Any exception, such as a drive that is not ready,
        /// makes it return null instead of a partial list. Callers must check for null.
        /// </summary>
        public DiskList DisklistCon(string disk)
        {

            try
            {

                DiskList d = new DiskList();
                string[] drives = null;

                d.msgList = new List<DiskCon>();

                d.msg = "成功！";
                if (!string.IsNullOrEmpty(disk))
                {
                    DriveInfo driveInfo = new DriveInfo(disk);

                    DiskCon dc = new DiskCon();
                    dc.DiskName = disk;
                    dc.DiskLength = driveInfo.AvailableFreeSpace;
                    d.msgList.Add(dc);
                    d.count = 1;
                }
                else
                {
                    try
                    {
                        // If listing the drives fails, drives stays null. The method then returns
                        // a list with zero entries, count 0, and the success message.
                        drives = Directory.GetLogicalDrives();
                    }
                    catch
                    {

                    }
                    if (drives != null)
                    {
                        if (drives.Count() > 0)
                        {
                            foreach (string drive in drives)
                            {
                                DriveInfo driveInfo = new DriveInfo(drive);
                                DiskCon dc = new DiskCon();
                                dc.DiskName = drive;
                                dc.DiskLength = driveInfo.AvailableFreeSpace;
                                d.msgList.Add(dc);
                            }
                            // Count() here is the LINQ extension on the array. It equals
                            // drives.Length.
                            d.count = drives.Count();
                        }
                    }
                }

                return d;

            }
            catch (Exception)
            {
                return null;
            }

        }


        /// <summary>
        /// 获取磁盘驱动器的簇大小（以字节为单位）
        /// </summary>
        /// <returns>返回一个long类型值表示簇大小</returns>
        public static long GetClusterSize(FileInfo file)
        {
            // The product is cluster size in bytes. For example, 512 bytes per sector times 8
            // sectors per cluster gives 4096. Both operands are int, so the multiplication happens
            // in int before widening to long.
            long clusterSize = 0;
            DiskInfo diskInfo = GetDiskInfo(file.Directory.Root.FullName);
            clusterSize = diskInfo.BytesPerSector * diskInfo.SectorsPerCluster;
            return clusterSize;
        }
        /// <summary>
        /// 获取磁盘驱动器的簇大小（以字节为单位）
        /// </summary>
        /// <returns>返回一个long类型值表示簇大小</returns>
        public static long GetClusterSize(DirectoryInfo dir)
        {
            long clusterSize = 0;
            DiskInfo diskInfo = GetDiskInfo(dir.Root.FullName);
            clusterSize = diskInfo.BytesPerSector * diskInfo.SectorsPerCluster;
            return clusterSize;
        }

        /// <summary>
        /// Plain copy of the four values returned by GetDiskFreeSpace, plus the root path that was
        /// queried.
        /// </summary>
        public struct DiskInfo
        {
            public string RootPathName;
            public int SectorsPerCluster;
            public int BytesPerSector;
            public int NumberOfFreeClusters;
            public int TotalNumberOfClusters;
        }

        public static DiskInfo GetDiskInfo(string rootPathName)
        {
            DiskInfo diskInfo = new DiskInfo();
            int SectorsPerCluster = 0;
            int BytesPerSector = 0;
            int NumberOfFreeClusters = 0;
            int TotalNumberOfClusters = 0;
            //调用DLL方法获取磁盘驱动器信息
            GetDiskFreeSpace(rootPathName, ref SectorsPerCluster, ref BytesPerSector, ref NumberOfFreeClusters, ref TotalNumberOfClusters);
            diskInfo.SectorsPerCluster = SectorsPerCluster;//每簇扇区数
            diskInfo.BytesPerSector = BytesPerSector;//每扇区字节数
            diskInfo.NumberOfFreeClusters = NumberOfFreeClusters;//空闲簇数
            diskInfo.TotalNumberOfClusters = TotalNumberOfClusters;//总簇数
            diskInfo.RootPathName = rootPathName;
            return diskInfo;
        }


        /// <summary>
        /// 根据给出的目录返回自动换算好单位的所占空间
        /// </summary>
        /// <param name="dirPath">文件夹的路径</param>
        /// <returns>返回当前换算后的大小</returns>
        public string dirPath_GB(string dirPath)   //dirPath 为文件夹的路径
        {
            // Any error, such as a missing path or a zero cluster size, is reported as "0GB".
            try
            {
                long size = GetDirectorySpace(dirPath);
                // Uses the same MB/GB cutoff as DiskCon.DiskGb, at 1 GiB. For example, 1073741824
                // bytes gives 1.0, so "1.00GB".
                if ((size * 1.00 / 1024 / 1024 / 1024) < 1.00)
                {
                    return ((size * 1.00 / 1024 / 1024).ToString("0.00MB"));

                }
                else
                    return ((size * 1.00 / 1024 / 1024 / 1024).ToString("0.00GB"));


            }
            catch (Exception)
            {
                return "0GB";
            }
        }

        /// <summary>
        /// 根据指定目录获取目录所占空间大小（以字节为单位），如果PATH不是目录则返回文件所占空间。
        /// </summary>
        /// <returns>
        /// 返回一个long类型值表示所占空间大小
        /// </returns>
        /// 
        public static long GetDirectorySpace(string dirPath)
        {
            long Length = 0;
            // A path that is not an existing directory is sized as a file. A path that does not
            // exist at all throws FileNotFoundException from FileInfo.Length.
            if (!Directory.Exists(dirPath))
            {
                //不管FilePath是不是目录都把它当文件计算
                Length = FileSpace(dirPath);
            }
            else
            {
                DirectoryInfo dir = new DirectoryInfo(dirPath);
                // Queried once per directory, including once in each recursive call.
                long clusterSize = GetClusterSize(dir);
                foreach (FileInfo file in dir.GetFiles())
                {
                    // A file whose length is not an exact multiple of the cluster size is charged
                    // whole clusters. For example, 5000 bytes with 4096-byte clusters: 5000/4096
                    // is 1 by integer division, Ceiling keeps 1, +1 gives 2, so 8192 bytes are
                    // added.
                    if (file.Length % clusterSize != 0)
                    {
                        decimal fileSize = new decimal(file.Length / clusterSize);
                        int size = Convert.ToInt32(System.Math.Ceiling(fileSize)) + 1;
                        long totalSize = clusterSize * size;
                        Length += totalSize;
                    }
                    else
                    {
                        // An exact multiple is charged its own length. For example, an 8192-byte
                        // file adds 8192, and an empty file adds 0.
                        Length += file.Length;
                    }
                }
                DirectoryInfo[] subDirs = dir.GetDirectories();
                if (subDirs.Length != 0)
                {
                    for (int i = 0; i < subDirs.Length; i++)
                    {
                        // Recurses into each subdirectory. Any access error propagates to the
                        // caller, since this method has no catch.
                        Length += GetDirectorySpace(subDirs[i].FullName);
                    }
                }
            }
            return Length;
        }

        public static long FileSpace(string filePath)
        {
            long Length = 0;
            FileInfo file = new FileInfo(filePath);
            long clusterSize = GetClusterSize(file);
            // Same rounding as in GetDirectorySpace. For example, 100 bytes with 4096-byte
            // clusters: 100/4096 is 0, +1 gives 1, so the result is 4096.
            if (file.Length % clusterSize != 0)
            {
                decimal fileSize = new decimal(file.Length / clusterSize);
                int size = Convert.ToInt32(System.Math.Ceiling(fileSize)) + 1;
                Length = clusterSize * size;
            }
            else
            {
                return file.Length;
            }
            return Length;
        }


    }
}
