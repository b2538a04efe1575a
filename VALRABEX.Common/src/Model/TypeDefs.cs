/*
 * Declares the contracts a CRM backend must fulfil, with no implementation here. CrmWrapper
 * extends BackendWrapper with connection control, module and field metadata, item reads and
 * writes, searches, user lookup and conversion between DateTime and CRM text. CrmWrapperAddIn adds
 * lookup by name, archiving of mail and files into CRM items, and access to the last protocol
 * request and response. CrmWrapperDocuments covers documents and templates tied to CRM items.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;

namespace VALRABEX.Common.Model
{
    public interface CrmWrapper: BackendWrapper
    {
        bool IsConnected();
        bool Connect();
        bool Disconnect();

        /// <summary>
        /// GetEnumKey and GetEnumValue translate in opposite directions between an enum field's key
        /// and value, scoped by the item and the field name.
        /// </summary>
        string GetEnumKey(DataItem itm, string fieldName, object enumValue);
        string GetEnumValue(DataItem itm, string fieldName, object enumKey);

        CrmFieldsList GetModuleFields(string moduleName);
        List<String> GetAvailableModules();


        DataItem GetItem(ModuleInfo mi, string id);
        DataItem GetItem(string module, string id);
        DataItem GetItem(string module, string id, string[] fieldNames);
        string SetItem(string module, Hashtable data);
        CrmSearchInfo[] GetSearchInfo();
        CrmSearchInfo GetSearchInfo(string modType);

        ArrayList GetItemsByType(string module, DateTime updatedSince);
        /// <summary>
        /// Paged read: readOffset and readCount select a window, updatedSince, deleted and subQuery
        /// filter, and order_by sorts. GetItemsCount takes the same filters, so it can size the
        /// pages.
        /// </summary>
        List<DataItem> GetItems(string module, string[] fieldNames,
                      int readOffset, int readCount, DateTime updatedSince, bool deleted, string subQuery, string order_by);

        int GetItemsCount(string module, DateTime updatedSince, bool deleted, string subQuery);
        /// <summary>
        /// Besides its return value, this passes error text back through errText.
        /// </summary>
        string RelateTo(string module1, string id1, string module2, string id2, out string errText);

        Hashtable GetUserInfo();
        string GetImpersonatedUserId();
        string GetImpersonatedUserName();
        string GetUserNameById(string id);

        /// <summary>
        /// Each Make method pairs with the Parse method below for the same part (date-time, date or
        /// time), converting to and from the CRM's text form.
        /// </summary>
        string MakeCrmDateTime(DateTime dt);
        string MakeCrmDate(DateTime dt);
        string MakeCrmTime(DateTime dt);

        DateTime ParseCrmDateTime(string strdt);
        DateTime ParseCrmDate(string strdt);
        DateTime ParseCrmTime(string strdt);

        string[] FindItems(string itemType, Hashtable searchValues, int maxItems);
        List<string> SearchCrmItemsByEmail(string moduleName, string email);
        string SearchItemByEmail(string moduleName, string email);
        string ArchiveCrmAttachment(string parentType, string parentId, string attachmentName, string fileName, string attachmentContentType, byte[] attachmentData);

        CrmItemInfo GetSearchItem(CrmSearchInfo sinf, string itemId);
        string GetCrmVersion();
    }

    public interface CrmWrapperAddIn
    {
        List<CrmItemInfo> FindItems(Model.CrmSearchInfo sinf, string name);
        List<CrmItemInfo> FindItems(string modType, string name);

        /// <summary>
        /// Takes an array of target items, whereas ArchiveFile takes a single one.
        /// </summary>
        void ArchiveEmail(ToolContext tc, MailItemInfo item, CrmItemInfo[] pinf, bool sent,
                        bool autoAssignContacts, string subject, string body,
                        CrmItem additionalProps, bool includeAttachments);

        void ArchiveFile(FileInfo file, CrmItemInfo pinf, string docname, string docid, DataItem additionalProps);
        List<CrmItemInfo> GetRelatedSearchItems(string module, string id, CrmSearchInfo relModuleSearchInfo);
        string GetLastProtocolRequest();
        string GetLastProtocolResponse();
    }

    public interface CrmWrapperDocuments
    {
        string FindRelatedDocumentWithSameName(CrmItemInfo pinf, string docname);

        List<DocumentInfo> GetDocuments();
        string GetDocumentAsFile(DocumentInfo di, bool forceDoc);
        string[] GetRelatedTemplateItems(string module, string id, CrmSearchRelationshipInfo sri);
        string FindSimilarDocument(CrmItemInfo pinf, string docname);
    }
}
