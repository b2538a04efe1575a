using System.Collections;

namespace VALRABEX.Common
{
    /// <summary>
    /// The hosting add-in: it shows a record picker for a module and returns the chosen record's
    /// fields, or null when nothing was chosen.
    /// </summary>
    public interface AddInWrapper
    {
        Hashtable ShowPopupPicker(ToolContext tc, string module);

        Hashtable ShowPopupPicker(ToolContext tc, string module, string currentLabel, string currentId);
    }
}
