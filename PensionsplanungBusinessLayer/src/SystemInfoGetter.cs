/*
 * Builds a plain-text report for MainModel.Run to mail. It contains the serial read from the
 * registry, a demo marker when asked for, user and machine names, the working directory and the OS
 * version. It adds the assembly description as the build date and, for each network interface, its
 * hardware address as uppercase hex pairs joined by dashes, one per line.
 */
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;

namespace Pensionsplanung.BusinessLayer
{
    public class SystemInfoGetter
    {

        public static string GetSystemInfo(bool demoVersion)
        {
            StringBuilder infos = new StringBuilder();

            infos.AppendLine("Serial Number: " + WriteToRegistry.GetValue("Serial"));
            if (demoVersion)
            {
                infos.AppendLine("DEMO VERSION");
            }

            infos.AppendLine("Username: " + System.Environment.UserName);
            infos.AppendLine("MachineName: " + System.Environment.MachineName);
            infos.AppendLine("CurrentDirectory: " + System.Environment.CurrentDirectory);
            infos.AppendLine("OSVersion: " + System.Environment.OSVersion);


            // With no description attribute, GetCustomAttribute returns null and reading
            // Description throws; the empty catch only drops the build-date line.
            try
            {
                AssemblyDescriptionAttribute attribute = (AssemblyDescriptionAttribute)System.Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyDescriptionAttribute));
                string buildDate = attribute.Description;
                infos.AppendLine("Build-Date: " + buildDate);
            }
            catch { }

            infos.AppendLine("MAC-Addresses: ");
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface nic in interfaces)
            {
                byte[] addressBytes = nic.GetPhysicalAddress().GetAddressBytes();
                // For example, bytes 0x00, 0x1A and 0x2B print as 00-1A-2B. An interface with no
                // address still gets an empty line.
                for (int i = 0; i < addressBytes.Length; i++)
                {
                    infos.Append(string.Format("{0}", addressBytes[i].ToString("X2")));
                    if (i != addressBytes.Length - 1)
                    {
                        infos.Append("-");
                    }
                }
                infos.AppendLine("");
            }

            return infos.ToString();
        }

    }
}
