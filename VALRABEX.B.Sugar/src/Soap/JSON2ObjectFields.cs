/*
 * Fills objects from Newtonsoft JSON tokens by reflection over their public fields, and compares
 * two objects through their public properties. check_last_error looks for a
 * name/number/description triple and stores what it finds in the static last_error, which every
 * caller shares. init_object_from_json runs that check first and then hands the token to
 * init_object_from_json_impl. The impl method and init_array_from_json call each other, so nested
 * objects and arrays are filled depth first. AreObjectsEqual is separate from the loader: it uses
 * CanDirectlyCompare to pick a comparison and AreValuesEqual for leaf values.
 */
using System;
using System.Reflection;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Globalization;

namespace VALRABEX.B.Sugar.Soap{
    /// <summary>
    /// converts JSON objects to local format, attempts to guess the type at runtime.
    /// handles sub-objects and arrays - all the way down the stack.
    /// any type that isnt a known primitive gets a default constructor which will be used for sub-objects or embed.
    /// </summary>
    public static class JSON2ObjectFields{ 
    
        /// <summary>
        /// Reused reflection arguments: an empty argument list for invoking parameterless
        /// constructors, an empty signature for finding them, and a single Int32 signature that
        /// matches the length constructor every array type exposes.
        /// </summary>
        static object[] noparam = new object[]{};
        static Type[] notypes = new Type[]{};
        static Type[] arrtype = new Type[]{typeof(Int32)};
        /// <summary>
        /// no_error is declared before last_error, so static initialisation gives last_error this
        /// instance; swapping the two lines would leave last_error null until the first check.
        /// </summary>
        static error_value no_error = get_no_error();
        public static error_value last_error = no_error;
        

        

        /// <summary>
        /// Builds a new instance on each call; number holds the string "0", not an integer.
        /// </summary>
        public static error_value get_no_error(){
            return new error_value {name = "NoError",description = "NoError", number = "0" };

        }

        /// <summary>
        /// this looks to see if the response is an error. this should be checked after every call
        /// </summary>
        /// <returns>returns the error contained in the response, or the no-error value</returns>
        public static error_value check_last_error(JToken response){
            // Resetting first means a successful response clears an error left by an earlier call.
            last_error = no_error;
            JObject errorobj  = response as JObject;
            // All three keys must be present; an array, a plain value or an object missing any key
            // counts as no error.
            if(null!=errorobj && null != errorobj["name"] && null != errorobj["number"] && null !=  errorobj["description"]){
                
                // construct an error object, make it from JSON then set the internal class holder
                error_value ev = new error_value ();
                // This calls the impl method because going through init_object_from_json would
                // call check_last_error again and recurse without end.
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
            // The returned error is discarded; callers read it from last_error, which is set
            // before any field is filled.
            JSON2ObjectFields.check_last_error(json);
            return init_object_from_json_impl(target,json,pfx);
        	
        }



        /// <summary>
        /// Walks the target's public fields and sets each one whose name matches a key in json;
        /// unmatched fields keep their values. It returns false only for a null target. pfx grows
        /// by one field name per level, for example "a." then "a.b.", and is only passed down.
        /// </summary>
        public static bool init_object_from_json_impl(object target, JToken json, string pfx){
            if(null== target)
                return false;
            Type t = target.GetType();
            FieldInfo[] fields = t.GetFields();
            foreach(FieldInfo fi in fields){
                // A field named error, whose type name contains error_value, is filled from the
                // whole json when the three error keys are present, and otherwise from a made-up
                // object with "No Error" text and number "0". The continue skips the normal
                // lookup, and it happens only when the type has a parameterless constructor.
                if(fi.Name == "error" && (fi.FieldType + "").Contains("error_value")){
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
                        ConstructorInfo cxe = fi.FieldType.GetConstructor(notypes);
                        if(null != cxe){
                            object o = cxe.Invoke(noparam);
                            fi.SetValue(target,o);
                            init_object_from_json_impl(o,errObject,pfx+fi.Name+".");
                            continue;
                        }
                    }
                }
                // When json is an array, every field receives the whole array; otherwise the
                // JObject lookup by field name is case-sensitive.
                JToken jf = null;
                if(json is JArray){
                    jf = json;
                }else{
                    jf = json[fi.Name];
                }

                // A target with exactly one field, where that field is an array, takes the whole
                // json when its key is missing, so a wrapper type can be filled from a token with
                // no wrapping key.
                if(jf == null && t.GetFields().Length == 1 && fi.FieldType.IsArray){
                    jf = json;
                }

                // A key that is absent yields null here and leaves the field untouched.
                if(jf != null ){
                    

                    if(fi.FieldType == typeof(string)){
                        // A string value gives its raw text; an object or array gives its JSON
                        // text.
                        fi.SetValue(target,jf + "");
                    }else if(fi.FieldType == typeof(Int32)){
                        Int32 n = 0;
                        // This reads jf, so it also works when json is an array or when jf came
                        // from the single-array fallback. With a numeric string
                        // such as "42", TryParse sets 42; if parsing fails it sets 0.
                        if(jf.Type == JTokenType.Integer){
                            n = jf.Value<Int32>();
                        }else{
                            Int32.TryParse(jf + "",out n);
                        }
                        fi.SetValue(target,n);
                    }else if(fi.FieldType == typeof(Double)){
                        // AllowThousands lets a string such as "1,234.5" parse as 1234.5.
                        Double n = 0;
                        // JSON integers are not Float tokens, so 3 goes through TryParse and gives
                        // 3.0. The parse uses the invariant culture.
                        if(jf.Type == JTokenType.Float){
                            n = jf.Value<Double>();
                        }else{
                            Double.TryParse(jf + "",NumberStyles.Float | NumberStyles.AllowThousands,CultureInfo.InvariantCulture,out n);
                        }
                        fi.SetValue(target,n);
                    }else if(fi.FieldType == typeof(Boolean)){
                        Boolean b = false;
                        // A real JSON boolean is used as is; any other token is true when its text
                        // starts with t in any case, so "True" and "t" give true while "1" or
                        // "yes" give false.
                        if(jf.Type == JTokenType.Boolean){
                            b = jf.Value<Boolean>();
                        }else{
                            if((jf+"").ToLower().StartsWith("t"))
                                b = true;
                        }
                        fi.SetValue(target,b);
                    }else if(fi.FieldType.IsArray){
                        // Any field type not handled above is treated as an array or as a
                        // sub-object.
                        init_array_from_json(fi,target,jf,pfx);
                    }else{
                        //it appears to be a sub-object
                        ConstructorInfo cx = fi.FieldType.GetConstructor(notypes);
                        // A type with no public parameterless constructor leaves the field
                        // unchanged; otherwise the new instance is stored before it is filled.
                        if(null != cx){
                            object o = cx.Invoke(noparam);
                            fi.SetValue(target, o);
                            // A non-object token leaves the new sub-object at its defaults.
                            JObject jo = jf as JObject;
                            if(null != jo)
                                init_object_from_json_impl(o,jo,pfx+fi.Name+".");
                        }
                    }
                }
            }
            
            return true;
        }



        /// <summary>
        /// Handles two shapes. A JArray becomes a new array of the same length. For fields named
        /// name_value_list or link_value, a JObject gives one element per property value. Any other
        /// token leaves the field unchanged, and the method returns true in every case.
        /// </summary>
        public static bool init_array_from_json(FieldInfo fi, object target, JToken jf, string pfx){
            JArray jas = jf as JArray;
            if(null != jas){
                
                ConstructorInfo cax = fi.FieldType.GetConstructor(arrtype);
                ConstructorInfo cxe = fi.FieldType.GetElementType().GetConstructor(notypes);
                bool isstring = fi.FieldType.GetElementType() == typeof(string);
                // String elements need no element constructor; any other element type without a
                // parameterless constructor leaves the field unchanged.
                if(null != cax && (isstring || null != cxe)){
                    Array ax = cax.Invoke(new Object[]{jas.Count}) as Array;
                    // The array is stored first and then filled in place, since each SetValue
                    // writes into the same instance.
                    fi.SetValue(target,ax);
                    for (Int32 i =0;i<jas.Count;++i){
                        if(isstring){
                            ax.SetValue(jas[i] + "",i);
                        }else{
                            object o = cxe.Invoke(noparam);
                            ax.SetValue(o, i);
                            // Each element token is passed whole, so an element that is itself an
                            // array goes through the impl method's array rule.
                            init_object_from_json_impl(o,jas[i],pfx+fi.Name+"["+i+"].");
                        }
                    }
                }
            }else if(fi.Name == "name_value_list"|| fi.Name == "link_value"){
                // Keyed objects such as {"a":{...},"b":{...}} become a two-element array in
                // property order.
                if(jf is JObject){
                    // special array support
                    JObject jao = jf as JObject;
                    ConstructorInfo cax = fi.FieldType.GetConstructor(arrtype);
                    ConstructorInfo cze = fi.FieldType.GetElementType().GetConstructor(notypes);
                    if(null != cax && null != cze ){
                        
                        Array ax = cax.Invoke(new Object[]{jao.Count}) as Array;
                        fi.SetValue(target,ax);
                        int i =0;
                        // Each property value must be a JObject, because the foreach casts every
                        // value to JObject.
                        foreach(JObject jp in jao.PropertyValues()){
                        
                            object o = cze.Invoke(noparam);
                            ax.SetValue(o, i);
                            // i is incremented before the recursive call, so the slot is
                            // zero-based while the prefix index starts at 1, for example slot 0
                            // with prefix "name_value_list[1].".
                            i++;
                            init_object_from_json_impl(o,jp,pfx+fi.Name+"["+i+"].");
                        }
                    }
                    
                }
            }
            return true;
        }

        /// <summary>
        /// If either argument is null, the result is Object.Equals, so two nulls are equal.
        /// Otherwise it reads each public readable instance property of objectA's type from both
        /// objects, so objectB must have those same properties. Fields are not compared. There is
        /// no early exit: every property is checked, and ignoreList applies by name at every depth.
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

                            // This test comes before the IEnumerable one, so a string, which is
                            // both IComparable and IEnumerable, is compared as a value rather than
                            // char by char.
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
                                    // Copying into lists gives a count and index access for any
                                    // IEnumerable.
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

                                            // The comparison is chosen by the runtime type of
                                            // objectA's element, so those elements must be
                                            // non-null.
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
                                // This is reached by a property declared with an interface type
                                // that is not IEnumerable, and such a property always makes the
                                // result false.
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
            // IsValueType already covers every struct and enum, and the IComparable check also
            // admits classes such as string.
            return typeof(IComparable).IsAssignableFrom(type) || type.IsPrimitive || type.IsValueType;
        }
        /// <summary>
        /// Values are equal only if neither null check fails, CompareTo, when available, returns 0,
        /// and object.Equals agrees; for example, a type whose CompareTo returns 0 but whose Equals
        /// compares references gives false for two distinct instances.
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
