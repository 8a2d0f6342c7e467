/*
 * Calls the native GetLicInfoV export to query licence information for an application and module
 * number, routing to the 32-bit or 64-bit native library to match the running process. The public
 * GetLicInfo owns a temporary unmanaged buffer for the soft key and passes the caller's ref
 * variables straight through, so the native code writes the start time, expiration, key type and
 * use-key value directly into them.
 */
using System;
using System.Runtime.InteropServices;

namespace Advise.Common.LicenseManagement
{
    internal class XSAdd32Wrapper
    {

        /// <summary>
        /// Both imports bind the same export with the Cdecl convention and differ only in the DLL
        /// name, because a process can load only a native library of its own bitness.
        /// </summary>
        [DllImport( "XSAdd32", EntryPoint = "GetLicInfoV", CallingConvention = CallingConvention.Cdecl )]
        static extern bool GetLicInfo_32
        (
            int AppNB,
            int ModNB,
            int DLL_version,          //=0
            IntPtr p_SoftKey,
            ref bool p_IsThePC,
            ref long p_CTStart,
            ref long p_CTExpiration,
            ref int p_keyType,        //Returned Values 1,2,3
            ref uint p_IsUseKeyOK
        );

        [DllImport( "XSAdd32_x64", EntryPoint = "GetLicInfoV", CallingConvention = CallingConvention.Cdecl )]
        static extern bool GetLicInfo_64
        (
            int AppNB,
            int ModNB,
            int DLL_version,          //=0
            IntPtr p_SoftKey,
            ref bool p_IsThePC,
            ref long p_CTStart,
            ref long p_CTExpiration,
            ref int p_keyType,        //Returned Values 1,2,3
            ref uint p_IsUseKeyOK
        );

        static bool GetLicInfo
        (
            int AppNB,
            int ModNB,
            IntPtr p_SoftKey,
            ref bool p_IsThePC,
            ref long p_CTStart,
            ref long p_CTExpiration,
            ref int p_keyType,        //Returned Values 1,2,3
            ref uint p_IsUseKeyOK
        )
        {
            // An 8-byte pointer means a 64-bit process, so the x64 library is chosen; otherwise
            // the 32-bit library is used.
            if (IntPtr.Size == 8)
            {
                return GetLicInfo_64(AppNB, ModNB, 0, p_SoftKey, ref p_IsThePC, ref p_CTStart, ref p_CTExpiration, ref p_keyType, ref p_IsUseKeyOK);
            }
            else
            {
                return GetLicInfo_32(AppNB, ModNB, 0, p_SoftKey, ref p_IsThePC, ref p_CTStart, ref p_CTExpiration, ref p_keyType, ref p_IsUseKeyOK);
            }
        }


        public bool GetLicInfo
        (
            int AppNB,
            int ModNB,
            ref bool p_IsThePC,
            ref long p_CTStart,
            ref long p_CTExpiration,
            ref int p_keyType,        //Returned Values 1,2,3
            ref uint p_IsUseKeyOK
        )
        {
            IntPtr p_SoftKey = IntPtr.Zero;
            bool returnValue = false;
            string softKey = String.Empty;
            try
            {
                // The native side writes the soft key into this 60-byte block; the finally below
                // releases it whether or not the native call throws.
                p_SoftKey = Marshal.AllocHGlobal(60);
                returnValue = GetLicInfo(AppNB, ModNB, p_SoftKey, ref p_IsThePC, ref p_CTStart, ref p_CTExpiration, ref p_keyType, ref p_IsUseKeyOK);
                softKey = Marshal.PtrToStringAuto(p_SoftKey);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                try
                {
                    // The zero check skips freeing when the allocation itself did not happen.
                    if (p_SoftKey != System.IntPtr.Zero)
                        Marshal.FreeHGlobal(p_SoftKey);
                }
                catch { }
            }

            return returnValue;
        }

    }
}
