using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;

namespace SerialProgrammer
{
    class SerialClass
    {
        /// <summary>
        /// Returns the ports that exist now and are also registered for this VID and PID, in
        /// GetPortNames order. Returns null rather than an empty list when there are none.
        /// Exceptions from the registry scan are not caught here.
        /// </summary>
        public List<string> ScanForSerialPort(string VID, string PID)
        {
            string[] portNameArr;
            List<String> PortByVPid, myIntersectList = new List<string>();
            portNameArr = SerialPort.GetPortNames();
            if (portNameArr.Length == 0 || portNameArr == null)
                return null;
            PortByVPid = getPortByVPid(VID, PID);
            try
            {

                if (PortByVPid.Count == 0)
                    return null;
                foreach (string pn in portNameArr)
                    foreach (string pv in PortByVPid)
                        if (pn == pv)
                            myIntersectList.Add(pv);
                if (myIntersectList.Count == 0)
                    return null;
                else
                    return myIntersectList;

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Data.ToString());
                return null;
            }

        }
        /// <summary>
        /// VID and PID go into the regex unescaped and match only as a prefix of the device ID,
        /// ignoring case. The '.' accepts any separator character.
        /// </summary>
        static List<string> getPortByVPid(string VID, string PID)
        {
            Regex pattern = new Regex(string.Format("^VID_{0}.PID_{1}", VID, PID), RegexOptions.IgnoreCase);

            List<string> compositeList = new List<string>();
            // Enum also lists devices that are not plugged in, which is why the caller intersects
            // the result with GetPortNames.
            RegistryKey enumKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum");

            foreach (String busName in enumKey.GetSubKeyNames())
            {
                RegistryKey busKey = enumKey.OpenSubKey(busName);
                foreach (String deviceId in busKey.GetSubKeyNames())
                {
                    try
                    {

                        if (pattern.Match(deviceId).Success)
                        {
                            RegistryKey deviceKey = busKey.OpenSubKey(deviceId);
                            foreach (String instanceName in deviceKey.GetSubKeyNames())
                            {
                                try
                                {
                                    // OpenSubKey returns null when an instance has no Device
                                    // Parameters key. The resulting exception is swallowed and
                                    // that instance is skipped.
                                    RegistryKey parametersKey = deviceKey.OpenSubKey(instanceName).OpenSubKey("Device Parameters");
                                    if (Array.IndexOf(parametersKey.GetValueNames(), "PortName") > -1)
                                    {
                                        compositeList.Add((string)parametersKey.GetValue("PortName"));
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        //unauthorized operation;
                    }
                }
            }
            return compositeList;
        }


    }
}
