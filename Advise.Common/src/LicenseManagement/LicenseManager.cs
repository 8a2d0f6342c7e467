using System;
using ProjectBase.Utils;

namespace Advise.Common.LicenseManagement
{
    /// <summary>
    /// Singleton over the native licensing library. Every query uses application number APP_NB with
    /// either the base or the server module number.
    /// </summary>
    public class LicenseManager
    {
        private const int APP_NB = 130;
        private const int BASE_MOD_NB = 10;
        private const int SERVER_MOD_NB = 20;
        private const int KEY_EXPIRED = 3;

        private const byte VALSYSTEM_BITS_BASE = 8;
        private const uint VALSYSTEM_4M = 0x400000;
        private const uint VALSYSTEM_64K = 0x10000;
        private const uint VALSYSTEM_64B = 0x40;
        private const uint VALSYSTEM_8B = 0x8;
        private const uint VALSYSTEM_540K = 0x80000;
        private const uint VALSYSTEM_2B = 0x2;
        private const uint VALSYSTEM_32B = 0x20;

        #region Singleton

        /// <summary>
        /// The lock is taken only while no instance exists yet, and the second null check keeps two
        /// racing threads from creating two managers.
        /// </summary>
        public static LicenseManager Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (instanciationLock)
                    {
                        if (instance == null)
                        {
                            instance = new LicenseManager();
                        }
                    }
                }
                return instance;
            }
        }

        private static object instanciationLock = new object();
        private static LicenseManager instance;
        private XSAdd32Wrapper wrapper;

        private LicenseManager()
        {
            this.wrapper = new XSAdd32Wrapper();
        }

        #endregion

        /// <summary>
        /// Returns null when the key type reports expiry. Otherwise the expiration value l2 is
        /// parsed as date text. The native call's boolean result is not checked here.
        /// </summary>
        private DateTime? GetLicenseValidityTime(int package)
        {
            bool pIsThePC = false;
            long l1 = 0, l2 = 0;
            int keyType = 0;
            uint isUseKeyOK = 0;

            wrapper.GetLicInfo(APP_NB, package, ref pIsThePC, ref l1, ref l2, ref keyType, ref isUseKeyOK);

            if (keyType == KEY_EXPIRED)
            {
                return null;
            }

            return TryPaser.ParseDateTime(l2.ToString()).Value;
        }

        /// <summary>
        /// The high byte must equal a checksum of the three low bytes. The checksum is seeded with
        /// 0xB5, and each step computes chksum * 9 + byte, truncated to 8 bits. For example, with
        /// low byte 0x01 the first step gives 181 * 9 + 1 = 1630, and 1630 mod 256 = 94 (0x5E).
        /// </summary>
        private bool IsValidLicence(uint ultest)
        {
            bool bValidLicence = false;
            try
            {
                byte value = (byte)(ultest >> 24);
                byte chksum = 0xB5;
                chksum = (byte)((chksum << 3) + chksum + (byte)(ultest));
                chksum = (byte)((chksum << 3) + chksum + (byte)(ultest >> 8));
                chksum = (byte)((chksum << 3) + chksum + (byte)(ultest >> 16));

                if (chksum == value)
                {
                    // The index of the bit to test starts at 8 and rises by one for each of the
                    // seven flag masks that is set, so it ranges from 8 to 15.
                    byte bits = VALSYSTEM_BITS_BASE;

                    if ((ultest & VALSYSTEM_4M) != 0)
                    {
                        bits++;
                    }

                    if ((ultest & VALSYSTEM_64K) != 0)
                    {
                        bits++;
                    }

                    if ((ultest & VALSYSTEM_64B) != 0)
                    {
                        bits++;
                    }

                    if ((ultest & VALSYSTEM_8B) != 0)
                    {
                        bits++;
                    }

                    if ((ultest & VALSYSTEM_540K) != 0)
                    {
                        bits++;
                    }

                    if ((ultest & VALSYSTEM_2B) != 0)
                    {
                        bits++;
                    }

                    if ((ultest & VALSYSTEM_32B) != 0)
                    {
                        bits++;
                    }

                    // The licence is valid only if the checksum matches and the bit at the
                    // computed index is also set.
                    if ((ultest & ((ulong)1 << bits)) != 0)
                    {
                        bValidLicence = true;
                    }
                }
            }
            catch (Exception)
            {
                bValidLicence = false;
            }

            return bValidLicence;
        }

        /// <summary>
        /// Return the due date for base license of the server. 
        /// This date can be modified by the administrator and can be not the actual license due date.
        /// </summary>
        /// <returns>Date when the license expires or null if the license is not found.</returns>
        public DateTime? GetBaseLicenseValidityTime()
        {
            return GetLicenseValidityTime(BASE_MOD_NB);
        }

        /// <summary>
        /// Return the due date for base and server license of the server. 
        /// This date can be modified by the administrator and can be not the actual license due date.
        /// </summary>
        /// <returns>Date when the license expires or null if the license is not found.</returns>
        public DateTime? GetFullLicenseValidityTime()
        {
            return GetLicenseValidityTime(SERVER_MOD_NB);
        }

        /// <summary>
        /// The result is true only when the native call succeeds and the returned key value passes
        /// IsValidLicence.
        /// </summary>
        private bool HasValidLicense(int package)
        {
            bool pIsThePC = false;
            long l1 = 0, l2 = 0;
            int keyType = 0;
            uint isUseKeyOK = 0;

            bool result = wrapper.GetLicInfo(APP_NB, package, ref pIsThePC, ref l1, ref l2, ref keyType, ref isUseKeyOK);

            return result && IsValidLicence(isUseKeyOK);
        }

        /// <summary>
        /// Returns if the application has a valid base license (not expired).
        /// </summary>
        public bool HasValidBaseLicense()
        {
            return HasValidLicense(BASE_MOD_NB);
        }

        /// <summary>
        /// Returns if the application has a valid base and plugin license (not expired).
        /// </summary>
        public bool HasValidFullLicense()
        {
            return HasValidLicense(SERVER_MOD_NB);
        }

        /// <summary>
        /// Gets the due date of the current license. 
        /// If the application has a base and plugin license, it returns the due date of the plugin license.
        /// </summary>
        /// <returns>Returns the due date or null if there is no license.</returns>
        public DateTime? GetLicenseValidityTime()
        {
            // The server date takes precedence. The base date is used only when no server date is
            // found.
            DateTime? fullValidity = GetFullLicenseValidityTime();

            if (fullValidity.HasValue)
            {
                return fullValidity;
            }

            return GetBaseLicenseValidityTime();
        }

        /// <summary>
        /// Checks if there is a valid license for the application. The license can be base or server license.
        /// </summary>
        /// <returns>True if there is a valid license</returns>
        public bool HasValidLicense()
        {
            // The base module is checked first. Because of short-circuiting, the server module is
            // queried only when the base check fails.
            return HasValidBaseLicense() || HasValidFullLicense();
        }
    }
}
