/*
 * Two static flags readable and settable from anywhere, with no other logic.
 */
namespace VALRABEX.Common {
    public class Verbose {
	public static bool VerboseSugarInfo { get; set; }

	public static bool VerboseLicense { get; set; }
    }
}
