/*
 * Decides once, in the static constructor, whether remote addresses should be checked against the
 * block list. When more than one internal Ethernet device exists, it also records the first
 * adapter type listed under the AdapterMap registry key that ranks above the second internal
 * adapter. The blocking flag is turned on only when authentication is enabled and, on Windows CE,
 * when the stored firmware version sorts at or above a fixed string. CheckForAddressBlocking asks
 * AuthenticationInterface about one address, and the two adapter lookups delegate to
 * EthernetAdapterFiguringOutClass.
 */
using System;
using System.Text;
using Microsoft.Win32;
using Crestron.Infrastructure;
using static Crestron.Infrastructure.EthernetCommandUtilityNativeInterface;
using Crestron.SimplSharp;

namespace Crestron.Logos
{
    /// <summary>
    /// Ethernet Adapter functionality
    /// </summary>
    static class EthernetAdapter
    {
        private static StringBuilder csSubnetMaskString = new StringBuilder(20);
        private static StringBuilder csIPAddressMaskString = new StringBuilder(20);
        private static Crestron.Infrastructure.CCriticalSection lockCriticalSection = new Crestron.Infrastructure.CCriticalSection();
        private static StringBuilder lanSubnetMaskString;
        private static StringBuilder lanIPAddressMaskString;
        public static bool bDoCheckForIPAddressBlocking = false;
        private static ETHERNET_ADAPTERS m_eEnumForSecondAdapter = ETHERNET_ADAPTERS.NO_ADAPTERS;

        /// <summary>
        /// Runs once, before the class is first used, so the flag and adapter type are settled
        /// before any caller reads them.
        /// </summary>
        static EthernetAdapter()
        {
            if (InitialParametersClass.IsAuthenticationEnabled)
            {
                if (InitialParametersClass.IsPlatformWindowsCe())
                {
                    RegistryKey handle = Registry.LocalMachine.OpenSubKey("Crestron\\System\\", false);
                    if (null != handle)
                    {
                        // A missing Version value falls back to the default and sorts below the
                        // threshold, so the flag stays false.
                        string firmwareString = (string)handle.GetValue("Version", String.Empty);
                        const string firmwareIPSECString = "1.009.0000";
                        // Compares character codes left to right rather than version numbers, so a
                        // value passes when its first differing character is larger; for example
                        // "1.010.0000" passes and "1.008.9999" does not.
                        if (0 <= String.CompareOrdinal(firmwareString, firmwareIPSECString))
                        {
                            bDoCheckForIPAddressBlocking = true;
                        }
                    }
                }
                else
                {
                    bDoCheckForIPAddressBlocking = true;
                }
            }

            // NO_ADAPTERS is the value used when no second adapter is found. It stays so if the
            // AdapterMap key is missing or holds no entry above the second internal adapter.
            m_eEnumForSecondAdapter = ETHERNET_ADAPTERS.NO_ADAPTERS;
            uint uiNumberOfInternalAdapters = EthernetCommandUtilityNativeInterface.GetNumInternEthernetDevs();

            // With zero or one internal device the registry is not read and the second adapter
            // stays NO_ADAPTERS.
            if (1 < uiNumberOfInternalAdapters)
            {
                lanSubnetMaskString = new StringBuilder(200);
                lanIPAddressMaskString = new StringBuilder(200);

                RegistryKey registrySystem = null;
                RegistryKey registryAdapter = null;
                try
                {

                    registrySystem = Registry.LocalMachine.OpenSubKey("Crestron\\System\\AdapterMap", false);
                    if (null == registrySystem)
                    {
                        Logger.Error(" Unable to open Crestron\\System\\AdapterMap key ... Defaulting to a single Internal interface of type Internal LAN \r\n");
                    }
                    else
                    {
                        string[] subKeys = registrySystem.GetSubKeyNames();
                        // Subkeys are visited in the order the registry returns them, and the loop
                        // stops at the first match, so only that first qualifying adapter is kept.
                        foreach (string strSubKey in subKeys)
                        {
                            registryAdapter = null;
                            try
                            {
                                registryAdapter = registrySystem.OpenSubKey(strSubKey);
                                if (null != registryAdapter)
                                {
                                    // A missing Enum value defaults to UNKNOWN_ADAPTER_TYPE; a
                                    // stored value whose boxed type does not match the enum makes
                                    // the cast throw, and the inner catch skips that subkey.
                                    ETHERNET_ADAPTERS eThisAdapter = (ETHERNET_ADAPTERS)registryAdapter.GetValue("Enum", ETHERNET_ADAPTERS.UNKNOWN_ADAPTER_TYPE);
                                    registryAdapter.Close();
                                    // Cleared after closing so neither finally block closes the
                                    // same key a second time.
                                    registryAdapter = null;

                                    // Only values numerically greater than
                                    // ETHERNET_INTERNAL_2_ADAPTER qualify.
                                    if (ETHERNET_ADAPTERS.ETHERNET_INTERNAL_2_ADAPTER < eThisAdapter)
                                    {
                                        m_eEnumForSecondAdapter = eThisAdapter;
                                        break;
                                    }
                                }
                            }
                            catch { }
                            finally
                            {
                                if (registryAdapter != null)
                                {
                                    registryAdapter.Close();
                                }
                            }
                        }
                        registrySystem.Close();
                        registrySystem = null;
                    }
                }
                catch { }
                finally
                {
                    if (registryAdapter != null)
                    {
                        registryAdapter.Close();
                    }
                    if (registrySystem != null)
                    {
                        registrySystem.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the address is found and its block is permanent; temporary
        /// blocks, unknown addresses and any exception, including one from a null remoteIP, give
        /// false.
        /// </summary>
        internal static bool CheckForAddressBlocking(System.Net.IPAddress remoteIP)
        {
            try
            {
                long timeBlockEnded;
                bool bIsPermanent;

                if (AuthenticationInterface.FindBlockedIp(remoteIP.ToString(), out timeBlockEnded, out bIsPermanent))
                {
                    if (bIsPermanent)
                    {
                        return true;
                    }
                }
            }
            catch { };
            return false;
        }
        /// <summary>
        /// Passes the text address on and drops the interface name that the lookup reports through
        /// its out parameter.
        /// </summary>
        internal static ETHERNET_ADAPTERS GetExternalOrUsbAdapterBasedOnAddress(string addressToCheck)
        {
            string strInterfaceName;
            return EthernetAdapterFiguringOutClass.GetExternalOrUsbAdapterBasedOnAddress(addressToCheck, out strInterfaceName);
        }

        internal static ETHERNET_ADAPTERS GetInternalAdapterBasedOnAddress(string addressToCheck)
        {
            string strInterfaceName;
            return EthernetAdapterFiguringOutClass.GetInternalAdapterBasedOnAddress(addressToCheck, out strInterfaceName);
        }
    }
}
