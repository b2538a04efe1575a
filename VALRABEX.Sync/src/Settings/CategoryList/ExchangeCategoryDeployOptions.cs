/*
 * Describes Exchange categories (name, color and keyboard shortcut) and whether to deploy them on
 * start, in a form that XmlSerializer writes as attributes and a property grid shows with
 * localized names, descriptions and a color editor. ExchangeCategoryDeployOptions holds the
 * DeployOnStart choice and the category list, and CreateDefault supplies three categories with
 * deploying turned off. The ToString overrides build the short summaries the grid displays.
 */
using Microsoft.Exchange.WebServices.Data;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Xml.Serialization;

namespace VALRABEX.Sync.Settings.CategoryList
{
    [Editor(typeof(CategoryColorUITypeEditor), typeof(UITypeEditor))]
    [XmlRoot("Category")]
    public class ExchangeCategoryInfo
    {
        /// <summary>
        /// A new category starts with a placeholder name and no color.
        /// </summary>
        public ExchangeCategoryInfo()
        {
            Name = "My Category";
            Color = CategoryColor.None;
        }

        [XmlAttribute]
        [LDisplayName("$attrGsStandardCategoriesCategoryColor")]
        [LDescription("$attrGsStandardCategoriesCategoryColorDescription")]
        public CategoryColor Color { get; set; }

        [XmlAttribute]
        [LDisplayName("$attrGsStandardCategoriesCategoryShortcut")]
        [LDescription("$attrGsStandardCategoriesCategoryShortcutDescription")]
        public CategoryKeyboardShortcut Shortcut { get; set; }

        [XmlAttribute]
        [LDisplayName("$attrGsStandardCategoriesCategoryName")]
        [LDescription("$attrGsStandardCategoriesCategoryNameDescription")]
        public string Name { get; set; }

        /// <summary>
        /// Builds text such as "CRM Teal (CtrlF12)"; the part in parentheses is left out when
        /// Shortcut is None.
        /// </summary>
        public override string ToString()
        {
            string res = Name + " " + Color;
            if (Shortcut != CategoryKeyboardShortcut.None)
            {
                res += " (" + Shortcut + ")";
            }
            return res;
        }
    }

    public class ExchangeCategoryInfoList : List<ExchangeCategoryInfo>
    {
        /// <summary>
        /// Joins only the names with ", " and no trailing delimiter, so "Archived", "CRM" gives
        /// "Archived, CRM" and an empty list gives "".
        /// </summary>
        public override string ToString()
        {
            string res = "";
            string delim = "";
            foreach (ExchangeCategoryInfo eci in this)
            {
                res += delim + eci.Name;
                delim = ", ";
            }
            return res;            
        }
    }

    public class ExchangeCategoryDeployOptions
    {
        public enum ExchangeCategoryDeployOnStartOptions
        {
            None, New, All
        };

        public ExchangeCategoryDeployOptions()
        {
            Categories = new ExchangeCategoryInfoList();
        }

        [XmlAttribute]
        [LDisplayName("$attrGsStandardCategoriesDeployOnStart")]
        [LDescription("$attrGsStandardCategoriesDeployOnStartDescription")]
        public ExchangeCategoryDeployOnStartOptions DeployOnStart { get; set; }

        /// <summary>
        /// XmlElement on a list makes each entry a sibling Category element directly under the
        /// parent, with no wrapping list element.
        /// </summary>
        [XmlElement("Category")]
        [LDisplayName("$attrGsStandardCategoriesCategories")]
        [LDescription("$attrGsStandardCategoriesCategoriesDescription")]
        public ExchangeCategoryInfoList Categories { get; set; }

        /// <summary>
        /// With any choice other than None, the summary is the category names; concatenating with
        /// "" calls the list's ToString and turns a null list into "".
        /// </summary>
        public override string ToString()
        {
            if (DeployOnStart != ExchangeCategoryDeployOnStartOptions.None)
            {
                return "" + Categories;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Because DeployOnStart is None, ToString of these defaults is "" even though three
        /// categories are present.
        /// </summary>
        public static ExchangeCategoryDeployOptions CreateDefault()
        {
            return new ExchangeCategoryDeployOptions
            {
                DeployOnStart = ExchangeCategoryDeployOnStartOptions.None,
                Categories = new ExchangeCategoryInfoList
                {
                    new ExchangeCategoryInfo
                    {
                        Name = "Archived",
                        Color = CategoryColor.DarkMaroon,
                        Shortcut = CategoryKeyboardShortcut.None
                    },
                    new ExchangeCategoryInfo
                    {
                        Name = "CRM",
                        Color = CategoryColor.DarkMaroon,
                        Shortcut = CategoryKeyboardShortcut.None
                    },

                    new ExchangeCategoryInfo
                    {
                        Name = "Phone",
                        Color = CategoryColor.Steel,
                        Shortcut = CategoryKeyboardShortcut.None
                    }
                }
            };
        }
    }

 

}
