/*
 * Builds a sample object holding a color, a string and a nested deploy-options instance. Create
 * fills it with one Teal "CRM" category bound to CtrlF12, with deploying turned off.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;

namespace VALRABEX.Sync.Settings.CategoryList
{
    public class ExchangeCategoryDeployOptionsTest
    {
        public CategoryColor TstColor { get; set; }
        public String Test { get; set; }
        
        /// <summary>
        /// ExpandableObjectConverter lets a property grid expand Opts in place and show its own
        /// properties.
        /// </summary>
        [TypeConverterAttribute(typeof(ExpandableObjectConverter))]
        public ExchangeCategoryDeployOptions Opts { get; set; }

        public static ExchangeCategoryDeployOptionsTest Create()
        {
            return new ExchangeCategoryDeployOptionsTest
            {
                Test = "Test",
                Opts = new ExchangeCategoryDeployOptions
                {
                    DeployOnStart = ExchangeCategoryDeployOptions.ExchangeCategoryDeployOnStartOptions.None,
                    Categories = new ExchangeCategoryInfoList
                    {
                        new ExchangeCategoryInfo
                        {
                            Color = CategoryColor.Teal,
                            Name="CRM",
                            Shortcut=CategoryKeyboardShortcut.CtrlF12
                        }
                    }
                }
            };
        }
    }
}
