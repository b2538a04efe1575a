/*
 * Fills objects from Newtonsoft JSON tokens by reflection over their public properties, and
 * compares two objects property by property. check_last_error finds a name/number/description
 * triple and records it in the static last_error that every caller shares. init_object_from_json
 * runs that check and then passes the token to init_object_from_json_impl. The impl method and
 * init_array_from_json call each other, so nested objects and arrays are filled recursively. Each
 * SetValue call passes an empty index array, so every matched property must be a writable,
 * non-indexed property.
 */
using System;
using System.Reflection;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace VALRABEX.B.Sugar.Soap{
    /// <summary>
    /// converts JSON objects to local format, attempts to guess the type at runtime.
    /// handles sub-objects and arrays - all the way down the stack.
    /// any type that isnt a known primitive gets a default constructor which will be used for sub-objects or embed.
    /// </summary>
    public static class JSON2ObjectProperties{ 
    
        /// <summary>
        /// Shared reflection inputs: no constructor arguments, an empty signature for parameterless
        /// constructors, and a one-Int32 signature matching the length constructor of array types.
        /// </summary>
        static object[] noparam = new object[]{};
        static Type[] notypes = new Type[]{};
        static Type[] arrtype = new Type[]{typeof(Int32)};
        /// <summary>
        /// The declaration order makes last_error start as this same instance; if last_error came
        /// first it would start as null.
        /// </summary>
        static error_value no_error = get_no_error();
        public static error_value last_error = no_error;
        

        

        /// <summary>
        /// Each call gives a new object whose number is the text "0".
        /// </summary>
        public static error_value get_no_error(){
            return new error_value {name = "NoError",description = "NoError", number = "0" };

        }

        /// <summary>
        /// this looks to see if the response is an error. this should be checked after every call
        /// </summary>
        /// <returns>returns the error contained in the response, or the no-error value</returns>
        public static error_value check_last_error(JToken response){
            // The reset stops an error from a previous response from remaining after a clean one.
            last_error = no_error;
            JObject errorobj  = response as JObject;
            // An error is recognised only in a JObject that has all three keys; anything else
            // returns no_error.
            if(null!=errorobj && null != errorobj["name"] && null != errorobj["number"] && null !=  errorobj["description"]){
                
                // construct an error object, make it from JSON then set the internal class holder
                error_value ev = new error_value ();
                // Going through init_object_from_json here would re-enter check_last_error
                // endlessly, so the impl method is called directly.
                init_object_from_json_impl((object)ev,errorobj,"error_value.");
                last_error = ev;
                return ev;

            }
            return no_error;
        }

    

        /// <summary>
        /// Load a target using JSON object aligning the json unnamed "Variables" in the target with the structure of the JSON
        /// the function can be called on members of the target to progressively fill out the target, JSON for the type required
        /// </summary>
        public static bool init_object_from_json(object target, JToken json, string pfx){
            // The return value is ignored; the error is kept in last_error before the target is
            // touched.
            JSON2ObjectProperties.check_last_error(json);
            return init_object_from_json_impl(target,json,pfx);
        	
        }



        /// <summary>
        /// Sets each public property of the target whose name is a key in json, leaving the others
        /// as they were. The result is false only for a null target. pfx is extended with the
        /// property name at each level, for example "x." then "x.y.", and otherwise only passed
        /// along.
        /// </summary>
        public static bool init_object_from_json_impl(object target, JToken json, string pfx){
            if(null== target)
                return false;
            Type t = target.GetType();
            PropertyInfo[] fields = t.GetProperties();
            foreach(PropertyInfo fi in fields){
                // An error property whose type name contains error_value is built from json itself
                // when name, number and description all exist; otherwise it is built from a
                // substitute object with "No Error" and "0". The normal lookup is skipped only if
                // a parameterless constructor exists.
                if(fi.Name == "error" && (fi.PropertyType + "").Contains("error_value")){
                    JToken errObject = null;
                    if(null != json["name"] && null != json["number"] &&  null != json["description"]){
                        errObject = json;
                    }else{
                        errObject = new JObject();
                        errObject["name"] = "No Error";
                        errObject["description"] = "No Error";                        
                        errObject["number"] = "0";
                    }
                    if(null != errObject){
                        ConstructorInfo cxe = fi.PropertyType.GetConstructor(notypes);
                        if(null != cxe){
                            object o = cxe.Invoke(noparam);
                            fi.SetValue(target,o,new Object[]{});
                            init_object_from_json_impl(o,errObject,pfx+fi.Name+".");
                            continue;
                        }
                    }
                }
                // An array json is given whole to every property; an object json is looked up by
                // exact, case-sensitive property name.
                JToken jf = null;
                if(json is JArray){
                    jf = json;
                }else{
                    jf = json[fi.Name];
                }

                // The single-property fallback: when the only property is an array and its key is
                // missing, the whole json is used instead.
                if(jf == null && t.GetProperties().Length == 1 && fi.PropertyType.IsArray){
                    jf = json;
                }

                // A missing key leaves the property as it is.
                if(jf != null ){
                    

                    if(fi.PropertyType == typeof(string)){
                        // Concatenation uses the token's text: raw for a string value, and JSON
                        // text for an object or array.
                        fi.SetValue(target,jf + "",new object[]{});
                    }else if(fi.PropertyType == typeof(Int32)){
                        Int32 n = 0;
                        // This reads jf, so it also works when json is an array or when jf came
                        // from the single-array fallback. A failed parse stores 0.
                        if(jf.Type == JTokenType.Integer){
                            n = jf.Value<Int32>();
                        }else{
                            Int32.TryParse(jf + "",out n);
                        }
                        fi.SetValue(target,n,new object[]{});
                    }else if(fi.PropertyType == typeof(Double)){
                        Double n = 0;
                        // An integer token such as 3 goes through TryParse and gives 3.0, parsed
                        // with the invariant culture.
                        if(jf.Type == JTokenType.Float){
                            n = jf.Value<Double>();
                        }else{
                            // With AllowThousands, "2,500" parses as 2500.
                            Double.TryParse(jf + "",System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands,System.Globalization.CultureInfo.InvariantCulture,out n);
                        }
                        fi.SetValue(target,n,new object[]{});
                    }else if(fi.PropertyType == typeof(Boolean)){
                        Boolean b = false;
                        // A non-boolean token is true only when its lowercased text begins with t;
                        // for example "TRUE" gives true and "0" gives false.
                        if(jf.Type == JTokenType.Boolean){
                            b = jf.Value<Boolean>();
                        }else{
                            if((jf+"").ToLower().StartsWith("t"))
                                b = true;
                        }
                        fi.SetValue(target,b,new object[]{});
                    }else if(fi.PropertyType.IsArray){
                        // Array properties go to init_array_from_json; every remaining type is
                        // handled as a nested object.
                        init_array_from_json(fi,target,jf,pfx);
                    }else{
                        //it appears to be a sub-object
                        
                        ConstructorInfo cx = fi.PropertyType.GetConstructor(notypes);
                        // A property type without a public parameterless constructor is skipped;
                        // otherwise the new object is assigned before its contents are filled.
                        if(null != cx){
                            
                            object o = cx.Invoke(noparam);
                            fi.SetValue(target, o,new object[]{});
                            // A non-object token becomes null after the cast and leaves the
                            // sub-object at its defaults.
                            JObject subObject = jf as JObject;
                            if(null != subObject)
                                init_object_from_json_impl(o,subObject,pfx+fi.Name+".");
                        }
                    }
                }
            }
            
            return true;
        }



        /// <summary>
        /// A JArray becomes a same-length array. For properties named name_value_list or
        /// link_value, a JObject gives one element per property value. Other tokens change nothing,
        /// and the method returns true either way.
        /// </summary>
        public static bool init_array_from_json(PropertyInfo pi, object target, JToken jf, string pfx){
            JArray jas = jf as JArray;
            if(null != jas){
                
                ConstructorInfo cax = pi.PropertyType.GetConstructor(arrtype);
                ConstructorInfo cxe = pi.PropertyType.GetElementType().GetConstructor(notypes);
                bool isstring = pi.PropertyType.GetElementType() == typeof(string);
                // Strings are copied as text and need no element constructor; any other element
                // type needs a parameterless one, or the property stays unchanged.
                if(null != cax && (isstring || null != cxe)){
                    Array ax = cax.Invoke(new Object[]{jas.Count}) as Array;
                    // Assigning the array first works because the elements are set into that same
                    // array afterwards.
                    pi.SetValue(target,ax,new object[]{});
                    for (Int32 i =0;i<jas.Count;++i){
                        if(isstring){
                            ax.SetValue(jas[i] + "",i);
                        }else{
                            object o = cxe.Invoke(noparam);
                            ax.SetValue(o, i);
                            // The element token goes through the impl method, so a nested array
                            // element is handled by its array rule.
                            init_object_from_json_impl(o,jas[i],pfx+pi.Name+"["+i+"].");
                        }
                    }
                }
            }else if(pi.Name == "name_value_list"|| pi.Name == "link_value"){
                // An object such as {"p":{...},"q":{...}} yields two elements, in the order its
                // properties appear.
                if(jf is JObject){
                    // special array support
                    JObject jao = jf as JObject;
                    ConstructorInfo cax = pi.PropertyType.GetConstructor(arrtype);
                    ConstructorInfo cze = pi.PropertyType.GetElementType().GetConstructor(notypes);
                    if(null != cax && null != cze ){
                        
                        Array ax = cax.Invoke(new Object[]{jao.Count}) as Array;
                        pi.SetValue(target,ax,new object[]{});
                        int i =0;
                        // The foreach casts every property value to JObject, so each one must be
                        // an object.
                        foreach(JObject jp in jao.PropertyValues()){
                        
                            object o = cze.Invoke(noparam);
                            ax.SetValue(o, i);
                            // Because i is incremented first, slot 0 gets the prefix
                            // "link_value[1]." and the prefix indexes run one ahead of the array
                            // slots.
                            i++;
                            init_object_from_json_impl(o,jp,pfx+pi.Name+"["+i+"].");
                        }
                    }
                    
                }
            }
            return true;
        }

        /// <summary>
        /// A null on either side falls back to Object.Equals, so null equals null. Otherwise each
        /// public readable instance property of objectA's type is read from both objects, so
        /// objectB must expose the same properties. Every property is checked, with no early
        /// return, and names in ignoreList are skipped at all depths.
        /// </summary>
        public static bool AreObjectsEqual(object objectA, object objectB, params string[] ignoreList)
        {
            if (objectA != null && objectB != null)
            {
                Type type;
                int i;

                type = objectA.GetType();
                var result = true;

                List<string> ignoreListL = new List<string>(ignoreList);
                foreach (System.Reflection.PropertyInfo pi in type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
                {
                    if (pi.CanRead)
                    {
                        if (!ignoreListL.Contains(pi.Name))
                        {

                            var objectValue = pi.GetValue(objectA, null);
                            var otherObjectValue = pi.GetValue(objectB, null);

                            // Checking direct comparability first keeps strings, which are also
                            // IEnumerable, on the value path.
                            if (CanDirectlyCompare(pi.PropertyType))
                            {
                                if (!AreValuesEqual(objectValue, otherObjectValue))
                                {
                                    result = false;
                                }
                            }
                            else if (typeof(System.Collections.IEnumerable).IsAssignableFrom(pi.PropertyType))
                            {
                                // Null vs Nothing?
                                if ((objectValue == null && otherObjectValue != null) || (objectValue != null && otherObjectValue == null))
                                {
                                    result = false;
                                }
                                else if (objectValue != null && otherObjectValue != null)
                                {
                                    //Cast a copy so we can consume it.
                                    List<object> fAsEnumerable = new List<object>();
                                    // Buffering both sequences into lists allows the count check
                                    // and indexed pairing.
                                    foreach (object a in (System.Collections.IEnumerable)objectValue)
                                    {
                                        fAsEnumerable.Add(a);
                                    }


                                    //Cast a copy so we can consume it.
                                    List<object> otherObjectAsEnumerable = new List<object>();
                                    foreach (object a in (System.Collections.IEnumerable)otherObjectValue)
                                    {
                                        otherObjectAsEnumerable.Add(a);
                                    }

                                    //Test the counts
                                    var countA = fAsEnumerable.Count;
                                    var countB = otherObjectAsEnumerable.Count;
                                    if (countA != countB)
                                    {
                                        result = false;
                                    }
                                    else
                                    {
                                        //Now test the items?
                                        for (i = 0; i < countA; i++)
                                        {
                                            var subObjectValue = fAsEnumerable[i];
                                            var otherSubObjectValue = otherObjectAsEnumerable[i];

                                            // The runtime type of objectA's element picks the
                                            // comparison, so a null element there is not allowed.
                                            if (CanDirectlyCompare(subObjectValue.GetType()))
                                            {
                                                if (!AreValuesEqual(subObjectValue, otherSubObjectValue))
                                                {
                                                    result = false;
                                                }
                                            }
                                            else
                                            {

                                                if (!AreObjectsEqual(subObjectValue, otherSubObjectValue, ignoreList))
                                                {
                                                    result = false;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else if (pi.PropertyType.IsClass)
                            {
                                if (!AreObjectsEqual(pi.GetValue(objectA, null), pi.GetValue(objectB, null), ignoreList))
                                    result = false;
                            }
                            else
                            {
                                // A property typed as a non-enumerable interface is neither a
                                // class nor a value type, so it always counts as a mismatch.
                                result = false;
                            }
                        }
                    }
                }
                return result;
            }
            else
            {
                return Object.Equals(objectA, objectB);
            }
        }

        private static bool CanDirectlyCompare(Type type)
        {
            // Structs and enums pass through IsValueType; reference types pass only by
            // implementing IComparable.
            return typeof(IComparable).IsAssignableFrom(type) || type.IsPrimitive || type.IsValueType;
        }
        /// <summary>
        /// Both values must pass both tests: CompareTo returning 0 when valueA is IComparable, and
        /// object.Equals. A null pair reaches object.Equals and returns true.
        /// </summary>
        private static bool AreValuesEqual(object valueA, object valueB)
        {
            IComparable selfValueComparer = valueA as IComparable;


            if (valueA == null && valueB != null || valueA != null && valueB == null)
                return false; // One is null, the other is not
            if (selfValueComparer != null && selfValueComparer.CompareTo(valueB) != 0)
                return false; // One is less than the other
            if (!object.Equals(valueA, valueB))
                return false; // Not equal

            return true;
        }

    }
}
