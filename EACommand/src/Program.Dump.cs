using VALRABEX.Sync;

namespace EACommand {
   partial class Program {
      /// <summary>
      /// The text of an Exchange field for a dump, as the CRM backend writes Exchange values.
      /// </summary>
      static string OnExchangeFieldDump(string fieldName, object value) {
         return CrmBackendFactory.Factory.OnExchangeFieldDump(fieldName, value);
      }
   }
}
