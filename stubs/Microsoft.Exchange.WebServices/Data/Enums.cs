// Replacement for the EWS Managed API backed by a local mailbox store (the Exchange server's stand-in): the enumerations.
using System;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion { Exchange2007_SP1, Exchange2010, Exchange2010_SP1, Exchange2010_SP2, Exchange2013, Exchange2013_SP1 }

    public enum WellKnownFolderName
    {
        Calendar, Contacts, DeletedItems, Drafts, Inbox, Journal, Notes, Outbox, SentItems, Tasks, MsgFolderRoot,
        PublicFoldersRoot, Root, JunkEmail, SearchFolders, VoiceMail, RecoverableItemsRoot, RecoverableItemsDeletions,
        RecoverableItemsVersions, RecoverableItemsPurges, ArchiveRoot, ArchiveMsgFolderRoot, ArchiveDeletedItems,
        ArchiveRecoverableItemsRoot, ArchiveRecoverableItemsDeletions, ArchiveRecoverableItemsVersions,
        ArchiveRecoverableItemsPurges, SyncIssues, Conflicts, LocalFailures, ServerFailures, RecipientCache,
        QuickContacts, ConversationHistory, ToDoSearch
    }

    public enum ConnectingIdType { PrincipalName, SID, SmtpAddress }

    [Flags]
    public enum TraceFlags : long
    {
        None = 0, EwsRequest = 1, EwsResponse = 2, EwsResponseHttpHeaders = 4, AutodiscoverRequest = 8,
        AutodiscoverResponse = 16, AutodiscoverResponseHttpHeaders = 32, AutodiscoverConfiguration = 64,
        DebugMessage = 128, EwsRequestHttpHeaders = 256, AutodiscoverRequestHttpHeaders = 512, All = long.MaxValue
    }

    public enum BasePropertySet { IdOnly, FirstClassProperties }

    public enum MapiPropertyType
    {
        ApplicationTime, ApplicationTimeArray, Binary, BinaryArray, Boolean, CLSID, CLSIDArray, Currency, CurrencyArray,
        Double, DoubleArray, Error, Float, FloatArray, Integer, IntegerArray, Long, LongArray, Null, Object, ObjectArray,
        Short, ShortArray, SystemTime, SystemTimeArray, String, StringArray
    }

    public enum DefaultExtendedPropertySet { Meeting, Appointment, Common, PublicStrings, Address, InternetHeaders, CalendarAssistant, UnifiedMessaging, Task, Sharing }

    public enum Sensitivity { Normal, Personal, Private, Confidential }
    public enum Importance { Low, Normal, High }
    public enum BodyType { HTML, Text }
    public enum LegacyFreeBusyStatus { Free, Tentative, Busy, OOF, WorkingElsewhere, NoData }
    public enum AppointmentType { Single, Occurrence, Exception, RecurringMaster }
    public enum TaskStatus { NotStarted, InProgress, Completed, WaitingOnOthers, Deferred }
    public enum MeetingResponseType { Unknown, Organizer, Tentative, Accept, Decline, NoResponseReceived }
    public enum MailboxType { Unknown, OneOff, Mailbox, PublicFolder, PublicGroup, ContactGroup, Contact }
    public enum DayOfTheWeek { Sunday, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday, Day, Weekday, WeekendDay }

    public enum PhysicalAddressKey { Business, Home, Other }
    public enum PhysicalAddressIndex { None, Business, Home, Other }
    public enum EmailAddressKey { EmailAddress1, EmailAddress2, EmailAddress3 }
    public enum ImAddressKey { ImAddress1, ImAddress2, ImAddress3 }
    public enum PhoneNumberKey
    {
        AssistantPhone, BusinessFax, BusinessPhone, BusinessPhone2, Callback, CarPhone, CompanyMainPhone, HomeFax,
        HomePhone, HomePhone2, Isdn, MobilePhone, OtherFax, OtherTelephone, Pager, PrimaryPhone, RadioPhone, Telex, TtyTddPhone
    }

    public enum DeleteMode { HardDelete, SoftDelete, MoveToDeletedItems }
    public enum SendInvitationsMode { SendToNone, SendOnlyToAll, SendToAllAndSaveCopy }
    public enum SendCancellationsMode { SendToNone, SendOnlyToAll, SendToAllAndSaveCopy }
    public enum SendInvitationsOrCancellationsMode { SendToNone, SendOnlyToAll, SendOnlyToChanged, SendToAllAndSaveCopy, SendToChangedAndSaveCopy }
    public enum ConflictResolutionMode { NeverOverwrite, AutoResolve, AlwaysOverwrite }
    public enum MessageDisposition { SaveOnly, SendOnly, SendAndSaveCopy }

    public enum LogicalOperator { And, Or }
    public enum SortDirection { Ascending, Descending }
    public enum ContainmentMode { FullString, Prefixed, Substring, PrefixOnWords, ExactPhrase }
    public enum ComparisonMode { Exact, IgnoreCase, IgnoreNonSpacingCharacters, IgnoreCaseAndNonSpacingCharacters }
    public enum ItemTraversal { Shallow, SoftDeleted, Associated }
    public enum FolderTraversal { Shallow, Deep, SoftDeleted }
    public enum OffsetBasePoint { Beginning, End }

    public enum EventType { Status, NewMail, Deleted, Modified, Moved, Copied, Created, FreeBusyChanged }
    public enum IdFormat { EwsLegacyId, EwsId, EntryId, HexEntryId, StoreId, OwaId }
    public enum ResolveNameSearchLocation { DirectoryOnly, DirectoryThenContacts, ContactsOnly, ContactsThenDirectory }

    /// <summary>
    /// Only a few of the library's ServiceError names are kept, so their numbers differ from the
    /// library's. Compare or store these by name, not by number.
    /// </summary>
    public enum ServiceError
    {
        NoError, ErrorAccessDenied, ErrorConnectionFailed, ErrorExpiredSubscription, ErrorFolderExists, ErrorFolderNotFound,
        ErrorImpersonateUserDenied, ErrorInvalidIdMalformed, ErrorInvalidOperation, ErrorInvalidPropertyRequest,
        ErrorInvalidSubscription, ErrorInvalidWatermark, ErrorItemNotFound, ErrorMoveCopyFailed, ErrorNameResolutionNoResults,
        ErrorNonExistentMailbox, ErrorSubscriptionNotFound, ErrorAttachmentNotFound, ErrorInvalidRecipients,
        ErrorCalendarOccurrenceIndexIsOutOfRecurrenceRange, ErrorDeleteDistinguishedFolder
    }
}
