using System.Collections.Generic;

namespace VALRABEX.Common.Model
{
    ///  List of attachments assotiated with the file
    public class MailAttachmentInfoList : List<MailAttachmentInfo>
    {
    }
}
