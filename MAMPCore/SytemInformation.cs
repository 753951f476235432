/*
 * Reports facts about the machine and about executables on it. SysInfo builds a plain-text summary
 * of the OS, region, user and drives. GetOSDetails classifies the Windows version.
 * CheckAndSetPHPVersionBasedOnCurrentOS uses that result to fall back to an older PHP version
 * found on disk when the OS predates Vista. CheckIfExeIs64bit reads an executable's PE header to
 * tell whether it targets a 64-bit machine.
 */
namespace MAMPCore.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using MAMPCore.Utility;

    public class SytemInformation
    {
        public static string SysInfo()
        {
            StringBuilder sb = new StringBuilder(string.Empty);
            RegionInfo reg = RegionInfo.CurrentRegion;

            // Report lines end in a bare \n, while this AppendLine uses the platform's line break.
            sb.AppendLine(string.Empty);

            sb.AppendFormat("Operation System:  {0}\n", Environment.OSVersion);
            sb.AppendFormat("ProcessorCount:  {0}\n", Environment.ProcessorCount);
            sb.AppendFormat("64Bit OS:  {0}\n", Environment.Is64BitOperatingSystem ? "Yes" : "No");
            sb.AppendFormat("Region:  {0}\n", reg.EnglishName.ToString());
            sb.AppendFormat("Region DisplayName:  {0}\n", reg.DisplayName.ToString());
            sb.AppendFormat("TwoLetterISORegionName:  {0}\n", reg.TwoLetterISORegionName.ToString());
            sb.AppendFormat("ThreeLetterISORegionName:  {0}\n", reg.ThreeLetterISORegionName.ToString());
            sb.AppendFormat("System Page Size:  {0}\n", Environment.SystemPageSize);
            sb.AppendFormat("SystemDirectory:  {0}\n", Environment.SystemDirectory);
            sb.AppendFormat("UserDomainName:  {0}\n", Environment.UserDomainName);
            sb.AppendFormat("UserName: {0}\n", Environment.UserName);

            // Reading the label, format or sizes of a drive that is not ready, such as an empty
            // card reader, throws. The catch leaves that drive out of the report instead of
            // failing the whole report.
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                try {
                    sb.AppendFormat("\t Drive: {0}\n\t\t VolumeLabel: {1}\n\t\t DriveType: {2}\n\t\t DriveFormat: {3}\n\t\t TotalSize: {4}\n\t\t AvailableFreeSpace: {5}\n",
                        d.Name, d.VolumeLabel, d.DriveType, d.DriveFormat, d.TotalSize, d.AvailableFreeSpace);
                } catch (Exception) {
                }
            }
            return sb.ToString();
        }

        public SytemInformation()
        {
        }

        public static OSDetails GetOSDetails()
        {
            // Both flags start false, and each can only be switched to true below.
            OSDetails returnValue = new OSDetails();
            returnValue.tooOldOS = false;
            returnValue.VistaOrNewer = false;

            // The Win32s and Win9x platform ids mark pre-NT Windows as too old.
            if (Environment.OSVersion.Platform == PlatformID.Win32S || Environment.OSVersion.Platform == PlatformID.Win32Windows)
            {
                returnValue.tooOldOS = true;
            }
            // NT major version 6 and above counts as Vista or newer; XP (5.1) and 2000 (5.0) do
            // not.
            if (Environment.OSVersion.Version.Major > 5 && returnValue.tooOldOS == false)
            {
                returnValue.VistaOrNewer = true;
            }
            return returnValue;
        }

        public static string CheckAndSetPHPVersionBasedOnCurrentOS(string phpversion)
        {
            OSDetails osDetails = GetOSDetails();

            string returnvalue = phpversion;

            // On Vista or newer, the input comes back unchanged with any "php" prefix kept. The
            // prefix is stripped only on older systems.
            if (osDetails.VistaOrNewer == false)
            {
                // on Windows versions older than Vista, PHP 5.4 or older has to be used
                if (returnvalue.StartsWith("php"))
                {
                    returnvalue = returnvalue.Substring(3, returnvalue.Length - 3);
                }
                // Example: "php7.4" becomes "7.4", which fails this test, so a 5.1 to 5.4 version
                // is looked for on disk. When none exists, the stripped "7.4" is returned.
                if (!returnvalue.StartsWith("5.4") && !returnvalue.StartsWith("5.3") && !returnvalue.StartsWith("5.2") && !returnvalue.StartsWith("5.1"))
                {
                    string phpVersion = string.Empty;
                    Dictionary<double, string> phpVersions = FileManager.GetPHPVersionsFromDirectoryNoPhpPrefix();
                    // There is no break, so each qualifying entry overwrites the previous one and
                    // the last in the dictionary's enumeration order wins.
                    foreach (KeyValuePair<double, string> entry in phpVersions)
                    {
                        if (entry.Value.StartsWith("5.4") || entry.Value.StartsWith("5.3") || entry.Value.StartsWith("5.2") || entry.Value.StartsWith("5.1"))
                        {
                            returnvalue = entry.Value;
                        }
                    }
                }
            }

            // Logged through the shared debug log, so this line appears only while logging is
            // enabled.
            SimpleLogger.Add2LogDirectly("Default php version: -" + returnvalue + "-");
            return returnvalue;
        }

        /// <summary> Checks if exe is 64bit.</summary>
        /// <returns>true when it is 64 bit.</returns>
        public static bool CheckIfExeIs64bit(string filename)
        {
            // Any failure, such as a missing, locked or truncated file, ends in the empty catch
            // and yields false. So false does not prove a 32-bit build.
            try
            {
                using (Stream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
                using (BinaryReader br = new BinaryReader(fs))
                {
                    if (br.ReadUInt16() == 0x5A4D)       //check the MZ signature
                    {
                        fs.Position = 0x3C;               //seek to e_lfanew.
                        uint peloc = br.ReadUInt32();   //read e_lfanew.
                        fs.Position = peloc + 4;          //seek to the start of the NT header+4 bytes for the signature
                        ushort m = br.ReadUInt16();
                        // from: http://www.microsoft.com/whdc/system/platform/firmware/PECOFF.mspx
                        switch (m)
                        {
                            case 0x014c:		// Machine Type 0x014c = Intel 386
                                {
                                    return false;
                                }
                            case 0x8664:		// Machine Type = x64
                                {
                                    return true;
                                }
                            case 0x0200:		// Machine Type = Intel Itanium
                                {
                                    return true;
                                }
                        }
                        // Any other machine value is reported as not 64-bit.
                        return false;
                    }
                    else
                    {
                        br.Close();           //if DOS header != 0x4d5a then exit [no MZ] 
                        return false;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
    }
}
