namespace Crestron.Logos.SplusManager
{
    using Crestron.Logos.SplusObjects;
    using System.Collections.Generic;

    public partial class SplusManager
    {
        /// <summary>
        /// When the program stops, every socket of every module closes as its own
        /// DisconnectOnPgmStopOrReboot says.
        /// </summary>
        private void DisconnectSocketsOnProgramStop()
        {
            foreach (KeyValuePair<uint, ISplusObject> kvp in m_InstanceList)
            {
                foreach (SocketInfo socketInfo in ((SplusObject)kvp.Value).m_SocketList.ToArray())
                {
                    socketInfo.DisconnectOnPgmStopOrReboot();
                }
            }
        }
    }
}
