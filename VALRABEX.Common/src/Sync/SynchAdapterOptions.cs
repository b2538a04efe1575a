/*
 * Applies overrides written as name=value pairs separated by ';' or ','. For "a=1;b=x=y,c" it sets
 * a to 1 and b to x=y, and skips c.
 */
using System;
using System.Xml.Serialization;

using VALRABEX.Common.Model;
using VALRABEX.Common.Sync;

namespace VALRABEX.Common.Sync {
    public class SynchAdapterOptions : ToolContextOptions {
        public void ApplyOverrideOptionValues(string optionValues) {
            foreach (string s in (optionValues ?? "").Split(new char[] { ';', ',' })) {
                int ix = s.IndexOf('=');
                if (ix == -1) continue;

                string op = s.Substring(0, ix);
                string val = s.Substring(ix + 1);
                this[op] = val;
            }
        }
    }
}
