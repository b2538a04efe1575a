/*
 * Exposes AxHost's protected picture conversion, turning a drawing Image into a COM IPictureDisp.
 */
namespace VALRABEX.Common {
	using System.Windows.Forms;
	using stdole;
	using System.Drawing;

	internal class ConvertImage : AxHost {
		private ConvertImage() : base(null) {
		}

		public static IPictureDisp ImageToIPicture(Image image) {
			return (IPictureDisp) GetIPictureDispFromPicture(image);
		}
	}
}
