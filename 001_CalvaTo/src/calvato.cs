/*
 * Checks license keys stored in the current user's registry against bit-flagged application types
 * and reports the result through the .NET component licensing model. GetLicense reads the AppType
 * attribute of the licensed type and accepts only the name "BurstAnalyzer". It then calls
 * calvato.ValidateLicense, which reads "LicenseNumber" under Software\BH and, failing that, under
 * Software\BH\BurstAnalyzer, and checks it with VerifyLicense. A key has 24 characters: 16 payload
 * characters followed by an 8-digit hex CRC-32 of them, and its first four payload characters hold
 * hex application flags. BhLicense reads the key from the registry again on each property access
 * and unpacks an expiry date and a time-limited flag from it, while BH.RegApp stores a key after
 * checking its flags.
 */
using System;
using System.Text;
using System.ComponentModel;
using Microsoft.Win32;

namespace CalvaTo
{
    /// <summary>
    /// Attach this attribute to the application class.
    /// It names the application for the license check.
    /// </summary>
    /// 

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class AppType : System.Attribute
    {
        /// <summary>
        /// Public field, so it is set with a named argument where the attribute is applied.
        /// </summary>
        public double version;
        private String _name;

        // initializer ensures that the Registration name can be read in static code.
        public AppType(String ApplicationName)
        {
            this._name = ApplicationName;
        }

        public String GetName()
        {
            return this._name;
        }
  
    }

    /// <summary>
    /// This class is the license provider code.  It's used 
    /// to validate the license of the application
    /// </summary>
    /// 

    public class BhLicenseProvider : LicenseProvider
    {
        /// <summary>
        /// Scans the type's attributes for the first AppType and fails unless its name is
        /// "BurstAnalyzer", throwing only when allowExceptions is set. It then validates the stored
        /// key and returns a fresh BhLicense, unless that license is time-limited with no days
        /// left.
        /// </summary>
        public override License GetLicense(LicenseContext context,
            Type type, object instance, bool allowExceptions)
        {
            // Stays null when the type has no AppType, so the name check below fails.
            String AppName = null;
            double AppVer = 0;
            Attribute[] attrs = Attribute.GetCustomAttributes(type);
            foreach (Attribute attr in attrs)
            {
                if (attr is AppType)
                {
                    AppType ap = (AppType)attr;
                    AppName = ap.GetName();
                    AppVer = ap.version;
                    // Only the first AppType found is used.
                    break;
                }
            }
            if (AppName != "BurstAnalyzer")
            {
                if (allowExceptions)
                    throw new LicenseException(type, instance,
                        "license invalid");
                return null;
            }

            String license = "";
            // The requested flag is 0x08, so the stored key's first four hex digits must include
            // that bit.
            Boolean lic = calvato.ValidateLicense((Byte)BhAppTypes.BurstAnalyzer, ref license);

            if (lic ==true)
            { 
                    BhLicense Lic = new BhLicense();
                    if ((Lic.IsLimited == true) & (Lic.DaysLeft <= 0))
                    {
                        if (allowExceptions)
                        {
                            LicenseException L =new LicenseException(type, instance, "Time limited key has expired");
                            // The "Expired" entry lets callers tell expiry apart from a missing or
                            // invalid key.
                            L.Data.Add("Expired",true);
                            throw L;
                        }
                        else
                            return null;
                    }
                return Lic;
            }

            // A missing or invalid registry key gives null even when allowExceptions is true.
            return null;
        }
    }

    /// <summary>
    /// This part of the licensing code is where you put your key validation
    /// It is also common to expose properties on this object such as 'Days until expired'
    /// this is made accessable by providing the methods below.
    /// To get hold of this object from outside, simply create an instance of the object
    /// and cast it to this type.
    /// Example:
    /// YourClass y = new YourClass();
    /// BhLicense l = y.License as BhLicense ;
    /// if(l.IsLimited == true)
    /// </summary>
    public class BhLicense : License
    {
        public Boolean IsLimited
        {
            get
            {
                int day = 0, month = 0, year = 0;
                bool limited=false;
                calvato.unscramble_date(ref day, ref month, ref year, ref limited, LicenseKey);
                return limited;
            }
        }

        public int DaysLeft
        {
            get
            {
                int day = 0, month = 0, year = 0;
                bool limited = false;
                calvato.unscramble_date(ref day, ref month, ref year, ref limited, LicenseKey);
                // The stored year is an offset from 2000, so a year field of n means 2000 + n.
                DateTime licDate = new DateTime(year + 2000, month, day);
                // TimeSpan.Days truncates, so less than one full day remaining, or any past date,
                // reports 0.
                TimeSpan t = licDate - DateTime.Now;
                if (t.Days > 0)
                    return (t.Days);
                else
                    return 0;
            }
        }
        /// <summary>
        /// The return value of ValidateLicense is ignored, so this is the last string read from the
        /// registry: empty if no key was found, otherwise the last key read, valid or not.
        /// </summary>
        public override string LicenseKey
        {
            get
            {
                string rKey="";
                calvato.ValidateLicense((Byte)BhAppTypes.BurstAnalyzer, ref rKey);
                return rKey;
            }
        }


        public override void Dispose()
        {
        }
    }

    class calvato
    {
        #region CRC32Code
        static uint[] crc32_table;
        static string APP_TEXT = "BurstAnalyzer";
        /// <summary>
        /// 16 payload characters plus 8 hex CRC digits.
        /// </summary>
        static byte LIC_LENGTH = 24;

        // Reverses bit order e.g. 00010101 becomes 10101000
        private static uint ReverseBits(uint tobereversed, byte ch)
        {
            uint reversednum = 0;
            uint bitselect = 1;
            // Starts at the top bit of the ch-bit field, e.g. ch = 8 gives 0x80. The loop then
            // moves the source bit up and the target bit down.
            uint bitposition = (uint)1 << (ch - 1);
            for (byte j = 0; j < ch; j++)
            {
                if ((tobereversed & bitselect) != 0)
                {
                    reversednum |= bitposition;
                }
                bitposition >>= 1;
                bitselect <<= 1;
            }
            return reversednum;
        }


        // Builds the CRC table
        private static void Init_CRC32_Table()
        {
            crc32_table = new uint[256];

            // This is the official polynomial used by CRC32 in PKZip.
            uint dwPolynomial = 0x04C11DB7;

            for (uint i = 0; i <= 0xFF; i++)
            {
                // Reversing the index, running eight MSB-first division steps and reversing the
                // result yields the standard reflected CRC-32 table, e.g. entry 1 is 0x77073096.
                crc32_table[i] = ReverseBits(i, 8) << 24;
                for (uint j = 0; j < 8; j++)
                    crc32_table[i] = (crc32_table[i] << 1) ^ ((crc32_table[i] & (1 << 31)) != 0 ? dwPolynomial : 0);

                crc32_table[i] = ReverseBits(crc32_table[i], 32);
            }
        }

        private static uint Get_CRC(byte[] lic)
        {
            // Standard CRC-32 with initial value and final XOR of 0xFFFFFFFF. The ASCII bytes of
            // "123456789" give 0xCBF43926.
            uint crc32 = unchecked((uint)0xFFFFFFFFL);
            foreach (byte b in lic)
                crc32 = (crc32 >> 8) ^ crc32_table[(crc32 & 0xFF) ^ b];

            return crc32 ^ unchecked((uint)0xFFFFFFFFL);
        }


        /// <summary>
        /// Runs before any static member is used, so the table exists before Get_CRC reads it.
        /// </summary>
        static calvato()
        {
            Init_CRC32_Table();
        }
        #endregion
        /// <summary>
        /// Returns 0 for a wrong length, a CRC mismatch or a non-hex prefix. Otherwise it returns
        /// the flags in the first four characters, 0 to 0xFFFF.
        /// </summary>
        public static Int32 VerifyLicense(String license_no)
        {
            String StrippedLic;
            String LicNoCRC;
            UInt32 crc;
            String CompareLic;

            if (license_no.Length > LIC_LENGTH) return 0;
            if (license_no.Length < LIC_LENGTH) return 0;

            LicNoCRC = license_no.Substring(16);
            StrippedLic = license_no.Substring(0, 16);

            // calculate crc32
            crc = Get_CRC(Encoding.ASCII.GetBytes(StrippedLic));

            // "x8" gives lower-case zero-padded digits, so a key with upper-case CRC digits does
            // not match.
            CompareLic = String.Format("{0:x8}", crc);   // convert CRC to string

            if (CompareLic.CompareTo(LicNoCRC) != 0)
                return 0;

            Int32 app_id;
            try
            {
                // e.g. a payload starting "0009" gives 9, the SPCM_DLL and BurstAnalyzer bits.
                app_id = int.Parse(StrippedLic.Substring(0, 4),
                    System.Globalization.NumberStyles.HexNumber);
            }
            catch(Exception e) 
            {
                System.Diagnostics.Debug.WriteLine(e);
                return 0;
            }

            return app_id;
        }

        /// <summary>
        /// Packs the low nibbles of characters 10 down to 6 into a 20-bit value, with character 10
        /// highest and character 6 in bits 0 to 3. It then subtracts the 5-digit hex number in
        /// characters 11 to 15 and splits the 20-bit difference into fields.
        /// </summary>
        public static void unscramble_date(ref Int32 day, ref Int32 month, ref Int32 year, ref Boolean limited, String license_no)
        {
            Int32 i;
            UInt32 tmp1 = 0;
            UInt32 tmp2 = 0;
            Int64 tmp3 = 0;
            byte[] temp;

            temp = ASCIIEncoding.ASCII.GetBytes(license_no);

            for (i = 10; !(i < 6); i--)
            {
                // Modulo 16 keeps the low nibble of the ASCII code: '7' (0x37) gives 7 and 'A'
                // (0x41) gives 1.
                byte CharNoHi4 = Convert.ToByte(Convert.ToInt32(temp[i]) % 16);
                tmp2 <<= 4;
                tmp2 |= CharNoHi4;
            }

            // Only the subtraction below is inside try, so non-hex characters here throw a
            // FormatException to the caller.
            tmp1 = UInt32.Parse(license_no.Substring(11, 5), System.Globalization.NumberStyles.HexNumber);

            try
            {
                // In the default unchecked context the uint subtraction wraps, e.g. 5 - 7 gives
                // 0xFFFFFFFE, which the mask makes 0xFFFFE.
                tmp3 = Convert.ToInt64(tmp2 - tmp1);
                tmp3 &= 0xFFFFF;
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.ToString());
            }
            // we now have limited, day month and year
            limited = ((tmp3 & 128) == 0 ? false : true);
            year = ((Int32)tmp3 & 127);
            month = ((Int32)(tmp3 >> 8) & 15);
            day = ((Int32)(tmp3 >> 12) & 255);

        }


        /// <summary>
        /// Succeeds only if the verified flags contain every bit of app_type. license_str ends up
        /// holding the last string read, even when the result is false.
        /// </summary>
        public static Boolean ValidateLicense(Int32 app_type, ref String license_str)
        {
            RegistryKey rkRegistry;
            Int32 iLicInfo;
            
            rkRegistry = Registry.CurrentUser.OpenSubKey("Software\\BH");
            if (rkRegistry == null)
            {
                return false;
            }
            license_str = (String)rkRegistry.GetValue("LicenseNumber");
            if (license_str == null)
                return false;
            iLicInfo = VerifyLicense(license_str);
             if ((iLicInfo & app_type) != app_type)
             {
                // We're here because we didn't find a valid license in the BH folder.
                rkRegistry = Registry.CurrentUser.OpenSubKey("Software\\BH\\" + APP_TEXT);
                 if (rkRegistry == null)
                 {
                     return false;
                 }
                 license_str = (String)rkRegistry.GetValue("LicenseNumber");
                 if (license_str == null)
                     return false;
                 iLicInfo = VerifyLicense(license_str);
                 if ((iLicInfo & app_type) != app_type)
                     return false;
             }

            return true;
        }

}

    /// <summary>
    /// Each member is a distinct bit, so one key's flag digits can grant several applications at
    /// once.
    /// </summary>
    public  enum BhAppTypes
    {
        SPCM_DLL = 0x01,
        GVD_DLL = 0x02,
        DCC_DLL = 0x04,
        BurstAnalyzer = 0x08,
        PMS_DLL = 0x10,
        PMM_DLL = 0x20,
        MSA_DLL = 0x40,
        DEL_DLL = 0x80,
        DDG_DLL = 0x100,
        SPCIMAGE = 0x200,
        SPCM_DLL_LV = 0x400,
        SHM_DLL = 0x800
    }

    /////////////////////////////////////////////////////////////
    public static class BH
    {
        static String RegBaseKey = @"Software\BH";

        /// <summary>
        /// Accepts the key if it shares any bit with AppCode. It writes "LicenseNumber" into
        /// RegBaseKey itself; the per-application subkey name is used only for the existence check.
        /// </summary>
        public static bool RegApp(BhAppTypes AppCode, String LicString)
        {
            RegistryKey rkRootKey;

            if ((calvato.VerifyLicense(LicString) & (int)AppCode) == 0)
                return false; 

            // Enum.GetName returns null for combined flag values, which leaves just the base path
            // and a trailing backslash.
            String sub = RegBaseKey + '\\' + Enum.GetName(typeof(BhAppTypes), AppCode);

            if (SubKeyExist(sub) == false)
            {
                // Create the subkey.
                rkRootKey = Registry.CurrentUser.CreateSubKey(RegBaseKey);

            }

            // Opened writable so SetValue can store the key. It throws when the key cannot be
            // opened.
            rkRootKey = Registry.CurrentUser.OpenSubKey(RegBaseKey, true);

            if (rkRootKey == null)
            {
                throw new System.Exception("No Registry Access");
            }

            // Save it in the new root.
            rkRootKey.SetValue("LicenseNumber", LicString);

            rkRootKey.Close();
            return true;
        }

        private static bool SubKeyExist(String Subkey)
        {
            RegistryKey rkRoot = Registry.CurrentUser.OpenSubKey(Subkey);
            if (rkRoot == null) return false;
            else return true;
        }
    }

}
