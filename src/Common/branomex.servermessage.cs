using System;
using System.Collections.Generic;

namespace Velmera
{
    public partial class branomex
    {
        #region Start of fnGetServermessage method
        // The server's messages by their code (the financial statement's decryption reports 1220
        // when the connection is closed and when the firm's year has no statement rows).
        private static readonly Dictionary<string, string> maServermessages = new Dictionary<string, string>
        {
            { "1220", "Financial statement data not available: database not connected or no records found for the firm's year!!" }
        };

        public string fnGetServermessage(int tnDatasessionid, string tcCode)
        {
            string lcMessage;
            if (tcCode != null && maServermessages.TryGetValue(tcCode.Trim(), out lcMessage))
                return lcMessage;
            return "Server message " + tcCode + " not found";
        }
        #endregion End of fnGetServermessage method
    }
}
