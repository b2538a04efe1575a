using System.Runtime.Serialization;

namespace VALRABEX.Sync.ClientServer
{
    /// <summary>
    /// A command for the service or for one agent. CommandOption carries the profile id for
    /// CommandStart and the "repo;module;item;mailUser;crmUser" text for CommandItemSync.
    /// </summary>
    [DataContract]
    public class Command
    {
        [DataMember]
        public CommandStatus Cmd { get; set; }

        [DataMember]
        public string CommandOption { get; set; }

        public override string ToString()
        {
            return Cmd + (string.IsNullOrEmpty(CommandOption) ? "" : " " + CommandOption);
        }
    }
}
