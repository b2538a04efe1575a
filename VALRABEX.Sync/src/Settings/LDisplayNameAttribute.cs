/*
 * Property-grid attributes that store a resource key and look up the display name or description
 * through Loc.S each time the property is read. Text is not fixed when the attribute is
 * constructed.
 */
using System.ComponentModel;
using VALRABEX.Common.Locale;

namespace VALRABEX.Sync.Settings
{
	public class LDisplayNameAttribute : DisplayNameAttribute {
		private readonly string resourceName;

		public LDisplayNameAttribute(string resourceName) {
			this.resourceName = resourceName;
		}

		public override string DisplayName {
			get {
				return Loc.S(resourceName);
			}
		}
	}

	public class LDescriptionAttribute : DescriptionAttribute {
		private readonly string resourceName;

		public LDescriptionAttribute(string resourceName) {
			this.resourceName = resourceName;
		}

		public override string Description {
			get {
				return Loc.S(resourceName);
			}
		}
	}

}
