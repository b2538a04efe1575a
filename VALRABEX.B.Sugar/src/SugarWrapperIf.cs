/*
 * Declares KnownDBs, the database kinds that SugarWrapper uses to choose SQL and zero-date syntax.
 * Also declares SugarWrapperIf, which joins four wrapper interfaces and adds Sugar-specific
 * connect, impersonation, notes, attendees and search calls. SugarWrapper both implements this
 * interface and forwards its calls to another implementation held in Impl.
 */
using System;
using VALRABEX.Common.Model;
using System.Collections;
using System.Web.Mail;
using System.Windows.Forms;
using VALRABEX.Common;

namespace VALRABEX.B.Sugar
{
	//
	// Should be in Common because it's referenced in LorroriaTools, but talks to that assembly!
	//

	public enum KnownDBs
	{
        /// <summary>
        /// The first member has value zero, so an unassigned KnownDBs, such as a fresh
        /// SugarWrapper.DbType, means MySQL.
        /// </summary>
        KDMySQL,
        KDMSSQL,
        KDOracle
    };

    public interface SugarWrapperIf : BackendWrapper, CrmWrapper, CrmWrapperAddIn, CrmWrapperDocuments
   {
     
        string GetAttendees(String module_name, string id);


        /// <summary>
        /// The owner may be null; SugarWrapper's parameterless Connect passes null with silent set
        /// to true.
        /// </summary>
        bool Connect(IWin32Window owner, bool silent);

        bool IsUserAlreadyImpersonated();

        bool IsSudoAvailable(string login);

        bool ResolveImpersonateUser();

		ArrayList GetRelatedNotes(String module, String itemId, string[] fieldNames);

		 AttendeesInfo GetAttendeesInfo(String module_name, string id);


		/// <summary>
		/// SugarWrapper forwards this call unchanged to Impl.
		/// </summary>
		string[] FindItems(string itemType, Hashtable searchValues, int maxItems);
	}
}
