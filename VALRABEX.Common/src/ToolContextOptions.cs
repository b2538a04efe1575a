using System;
using System.Collections.Generic;

namespace VALRABEX.Common
{
    public class ToolContextOptions {
        /// <summary>
        /// Keys use the default string comparer, so "Mode" and "mode" are separate options.
        /// </summary>
        private Dictionary<string, string> OptionValues = new Dictionary<string, string>();

        public virtual List<string> GetAllOptionKeys() {
            return new List<string>(OptionValues.Keys);
        }

        public virtual bool IsSet(string id) {
            return OptionValues.ContainsKey(id);
        }

        public virtual bool ContainsKey(string id)
        {
            return OptionValues.ContainsKey(id);
        }

        public void Add(string key, string value) {
            if (OptionValues.ContainsKey(key)) {
                OptionValues[key] = value;
            } else {
                OptionValues.Add(key, value);
            }
        }

        /// <summary>
        /// Unlike S, the getter throws KeyNotFoundException for an absent key.
        /// </summary>
        public string this[string key] {
            get { return OptionValues[key]; }
            set { OptionValues[key] = value; }
        }

        public virtual void Clear() {
            OptionValues.Clear();
        }

        public virtual string S(string id) {
            if (IsSet(id)) {
                return OptionValues[id];
            } else {
                return "";
            }
        }

        /// <summary>
        /// Matches only exact spellings: "y", "true" or "True" give true, while "yes", "TRUE" or an
        /// absent key give false.
        /// </summary>
        public virtual bool B(string id) {
            var value = S(id);
            return value == "y" || value == "true" || value == "True" || value == bool.TrueString;
        }

        /// <summary>
        /// An absent key gives "", which Enum.Parse rejects with an exception.
        /// </summary>
        public virtual object E(Type enumType, string id)
        {
            return Enum.Parse(enumType, S(id));
        }

        public virtual int I(string id) {
            return I(id, -1);
        }

        /// <summary>
        /// An absent or non-numeric value, such as "abc", returns defaultValue; the one-argument
        /// overload uses -1.
        /// </summary>
        public virtual int I(string id, int defaultValue) {
            int result;
            if (int.TryParse(this.S(id), out result)) {
                return result;
            } else {
                return defaultValue;
            }
        }

        /// <summary>
        /// Replaces %key% placeholders with existing options before storing, e.g. with dir=out,
        /// "%dir%/log" becomes "out/log"; unknown placeholders stay literal.
        /// </summary>
        public virtual void AddAndExpand(string option, string value) {
            foreach (var key in this.OptionValues.Keys) {
                value = value.Replace("%" + key + "%", this[key]);
            }
            this.Add(option, value);
        }

        /// <summary>
        /// Options read from the public properties of another object, such as the program's
        /// global options.
        /// </summary>
        public class ToolContextOptionsWrapper : ToolContextOptions {
            private readonly object target;

            public ToolContextOptionsWrapper(object target) {
                this.target = target;
            }

            public override bool IsSet(string id) {
                return target.GetType().GetProperty(id) != null || base.IsSet(id);
            }

            public override bool ContainsKey(string id) {
                return IsSet(id);
            }

            /// <summary>
            /// A property wins over a dictionary entry of the same name; concatenating with ""
            /// turns a null property value into "".
            /// </summary>
            public override string S(string id) {
                System.Reflection.PropertyInfo p = target.GetType().GetProperty(id);
                return p != null ? "" + p.GetValue(target, null) : base.S(id);
            }
        }

        /// <summary>
        /// Parses text such as "a=1;b=2,c=3"; null sets nothing, and pieces without exactly one
        /// '=', like "a" or "a=1=2", are skipped.
        /// </summary>
        public virtual void ApplyOverrideOptionValues(string optionValues) {
            var overrides = optionValues ?? "";
            foreach (var kv in overrides.Split(new char[] { ';', ',' })) {
                var parts = kv.Split('=');
                if (parts.Length == 2) {
                    var key = parts[0];
                    var value = parts[1];
                    this[key] = value;
                }
            }
        }
    }
}
