using System.Collections.Generic;

namespace VALRABEX.Common.Model
{
    /// <summary>
    /// List of the mail items
    /// </summary>
    public class MailItemInfoList : List<MailItemInfo>
    {
    }
}
