using System;

namespace VALRABEX.Sync
{
    /// <summary>
    /// The Graph connection data of a mailbox: who is signed in, the token, the mailbox's time
    /// zone and the folders being synchronised.
    /// </summary>
    public class ExchangeConnectorGraph
    {
        public string User { get; set; }

        public string Email { get; set; }

        public string AccessToken { get; set; }

        public TimeZoneInfo TimeZone { get; set; }

        public string CurrentFolderId { get; set; }

        public string CurrentContactFolderId { get; set; }

        public string CurrentMailFolderId { get; set; }
    }
}
