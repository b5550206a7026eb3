/*
 * Keeps a process-wide map from UDP port number to the socket wrapper shared by the servers on
 * that port. Each accessor holds one static critical section for the lookup or change. Exceptions
 * are swallowed, so callers see false or null instead of an error.
 */
using System.Collections.Generic;
using Crestron.SimplSharp;
using Crestron.Infrastructure;

namespace Crestron.Logos.SplusObjects
{
    public static class DirectSocketUDPServerDataBase
    {
        /// <summary>
        /// At most one wrapper per port, because Dictionary.Add rejects a second one.
        /// </summary>
        public static Dictionary<int, DirectSocketUDPServerSocketWrapper> m_pUDPServerWrapperDataBase;
        public static Crestron.Infrastructure.CCriticalSection m_pUDPServerWrapperCS;

        static DirectSocketUDPServerDataBase()
        {
            m_pUDPServerWrapperCS = null;
            m_pUDPServerWrapperCS = new Crestron.Infrastructure.CCriticalSection();
            m_pUDPServerWrapperDataBase = new Dictionary<int, DirectSocketUDPServerSocketWrapper>();
        }

        /// <summary>
        /// Empty; setup happens in the static constructor.
        /// </summary>
        public static void InitializeLogicUDPServerDataBase()
        {
        }

        public static bool DoesEntryExist(int portNumber)
        {
            bool bret = false;
            try
            {
                m_pUDPServerWrapperCS.Enter();

                if (m_pUDPServerWrapperDataBase.ContainsKey(portNumber))
                    bret = true;

            }
            catch(System.Exception) {}
            finally
            {
                m_pUDPServerWrapperCS.Leave();
            }

            return bret;
        }

        /// <summary>
        /// A duplicate port makes Add throw, so false is returned; the details are logged only when
        /// extra logging is on.
        /// </summary>
        public static bool AddEntryToDataBase(DirectSocketUDPServerSocketWrapper pServerToAdd, int portNumber)
        {
            bool bret = false;
            try
            {
                m_pUDPServerWrapperCS.Enter();
                m_pUDPServerWrapperDataBase.Add(portNumber, pServerToAdd);
                bret = true;
            }
            catch(System.Exception e) 
            {
                if (InitialParametersClass.IsShowExtraEnabled)
                {
                    ErrorLog.Error(" Port Number specified is {0} \r\n", portNumber);
                    Logger.Exception("AddEntryToDataBase:", e);
                }
            }
            finally
            {
                m_pUDPServerWrapperCS.Leave();
            }

            return bret;
        }

        /// <summary>
        /// Returns false when the port had no entry.
        /// </summary>
        public static bool RemoveEntryFromDataBase(int portNumber)
        {
            bool bret = false;
            try
            {
                m_pUDPServerWrapperCS.Enter();

                bret = m_pUDPServerWrapperDataBase.Remove(portNumber);
               
            }
            catch(System.Exception) {}
            finally
            {
                m_pUDPServerWrapperCS.Leave();
            }

            return bret;
        }

        /// <summary>
        /// Returns null when the port has no entry or the lookup throws.
        /// </summary>
        public static DirectSocketUDPServerSocketWrapper GetEntry(int portNumber)
        {
            DirectSocketUDPServerSocketWrapper pDirectSocketUDPServerSocketWrapper = null;
            try
            {
                m_pUDPServerWrapperCS.Enter();

                if(m_pUDPServerWrapperDataBase.TryGetValue(portNumber, out pDirectSocketUDPServerSocketWrapper) == true)
                    return pDirectSocketUDPServerSocketWrapper;
                
            }
            catch(System.Exception) {}
            finally
            {
                m_pUDPServerWrapperCS.Leave();
            }

            return pDirectSocketUDPServerSocketWrapper;
        }
    }
}
