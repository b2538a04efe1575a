/*
 * Runs rule scripts by compiling each one with JScript.NET into an assembly that holds
 * Temp.TempClass, whose GetValue(src, dst) method body is the script. Evaluate first looks for a
 * compiled assembly in the in-memory AssemblyCache keyed by the script text. It then tries an
 * optional disk folder keyed by the script's hash, and compiles only if both lookups miss. A
 * freshly compiled assembly is added to the memory cache and copied into the folder.
 * CreateRuleAssemble builds the code DOM, adds namespace imports, references every loaded assembly
 * that defines types in those namespaces, and turns compile errors into an ApplicationException
 * with source context. The resolver flag, namespace list and alias table are static and shared by
 * all calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.JScript;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

using System.CodeDom;
using System.Reflection;
using System.Collections;

using VALRABEX.Common.Model;

using log4net;

namespace VALRABEX.Common.Sync {
    public class ExpressionEngine {

        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        static bool initResolver = true;


        /// <summary>
        /// Extra namespaces that are imported into every compiled script and used to find
        /// assemblies to reference.
        /// </summary>
        public static List<string> RuleNamespaces = new List<string>();

        /// <summary>
        /// Alias to substitute before evaluating the code
        /// </summary>
        public static Dictionary<string, string> RuleNamespaceAliases = new Dictionary<string, string>();
        
        /// <summary>
        /// With no cache folder, new scripts are compiled without being stored on disk.
        /// </summary>
        public static Object Evaluate(string code, DataItem src, DataItem dst, string namespaces) {
            return Evaluate(code, src, dst, namespaces, null);
        }
        public static Object Evaluate(string code, DataItem src, DataItem dst, string namespaces, string binCacheFolder) {
            // The assembly resolver is registered once per process. Generated assemblies that ask
            // for VALRABEX.Common then resolve to the already loaded assembly holding
            // ConversionRules.
            if (initResolver) {
                AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
                initResolver = false;
            }
            Assembly ass = null;
            // The key is the raw text only, so if the same text is later evaluated with different
            // namespaces, it reuses the assembly that was compiled the first time.
            string hashKey = code;
            if (AssemblyCache.ContainsKey(hashKey)) {
                ass = AssemblyCache.GetAssembly(hashKey);
            } else {
                if (!String.IsNullOrEmpty(binCacheFolder)) {
                    // The file name is the folder joined with the hash of the code plus ".dll".
                    string assFile = CalculateAsmFileName(binCacheFolder, VALRABEX.Common.Util.MD5_ComputeHexaHash(code));
                    try {
                        if (File.Exists(assFile)) {
                            // If a cached file fails to load, the error is only logged and the
                            // code falls through to a fresh compile.
                            ass = Assembly.LoadFrom(assFile);
                        }
                    } catch (Exception ex) {
                        log.Debug("Assembly loading from cache failed: "+assFile+": "+ ex.Message);
                    }
                }
                if (ass == null) {
                    ass = CreateRuleAssemble(code, namespaces, binCacheFolder);
                    AssemblyCache.Add(ass, hashKey);
                    if (!String.IsNullOrEmpty(binCacheFolder)) {
                        string assFile = CalculateAsmFileName(binCacheFolder, VALRABEX.Common.Util.MD5_ComputeHexaHash(code));
                        try {
                            // A cache folder forces GenerateInMemory off, so the compiled assembly
                            // has a file Location to copy; if the target already exists, Copy
                            // throws and the error is only logged.
                            File.Copy(ass.Location, assFile);
                        } catch (Exception ex) {
                            log.Debug("Failed to store assembly in cache: " + assFile + ": " + ex.Message);
                        }
                    }
                }
            }
            // The names "Temp", "TempClass" and "GetValue" must match those that
            // CreateRuleAssemble builds.
            Type type = ass.GetType("Temp.TempClass");
            // A new instance is created for each call, so no instance state carries over between
            // evaluations.
            object o = Activator.CreateInstance(type);

            // In case the code or its inner classes are trying to find
            // their references (Mono has no ModuleResolve event and throws on adding a handler)
            try { type.Assembly.ModuleResolve += Assembly_ModuleResolve; } catch (NullReferenceException) { }
            
            // Arguments follow the declared parameter order (src, dst); an exception thrown inside
            // the script arrives wrapped in a TargetInvocationException.
            return type.GetMethod("GetValue").Invoke(o, new object[] { src, dst });
        }

        private static string CalculateAsmFileName(string codeBase, string hash) {
            return Path.Combine(codeBase, hash+".dll");
        }

        static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args) {
            // This is a substring match, so any assembly name containing "VALRABEX.Common"
            // resolves to this one; returning null leaves the runtime's normal failure in place.
            if (args.Name.IndexOf("VALRABEX.Common") >= 0) return typeof(ConversionRules).Assembly;
            return null;
        }

        /// <summary>
        /// We're missing stuff. 
        /// </summary>
        static Module Assembly_ModuleResolve(object sender, ResolveEventArgs e) {
            log.Debug("Trying to resolve missing module:"+e.Name);
            Module m = null;
            // GetModule returns null for an unknown name, and the resolution then fails.
            m = typeof(ConversionRules).Assembly.GetModule(e.Name);
            log.Debug("Returning module:"+m);
            return m;
        }

		private static Assembly CreateRuleAssemble(string code, string namespaces, string binCacheFolder) {
			CodeTypeDeclaration typ = new CodeTypeDeclaration("TempClass");


            // This is plain text replacement anywhere in the script, string literals included,
            // applied in dictionary order, so a later alias can rewrite the result of an earlier
            // one.
            foreach (string k in RuleNamespaceAliases.Keys ) {
                code = code.Replace(k, RuleNamespaceAliases[k]);
            }

			typ.IsClass = true;
			CodeMemberMethod meth = new CodeMemberMethod();
			meth.Name = "GetValue";
			meth.Attributes = MemberAttributes.Public;
			meth.ReturnType = new CodeTypeReference(typeof(object));
			
			
			meth.Parameters.Add( new CodeParameterDeclarationExpression( typeof(DataItem), "src"));
			meth.Parameters.Add( new CodeParameterDeclarationExpression( typeof(DataItem), "dst"));
			
			// The script is inserted verbatim as the method body, so its own statements determine
			// what GetValue returns.
			meth.Statements.Add( new CodeSnippetExpression(code));
			
			typ.Members.Add(meth);
			
			CodeCompileUnit ccu = new CodeCompileUnit();
			CodeNamespace ns = new CodeNamespace("Temp");
			
			List<string> usingNames = new List<string>();


            // These namespaces are imported into every script, together with RuleNamespaces.
            string[] usingArrNames = new string[] { "System", "VALRABEX.Common", "VALRABEX.Common.Model", "VALRABEX.Common.Sync" };
            usingNames.AddRange(usingArrNames);
            // shouldn't we always include the rules namespace?
            usingNames.AddRange(RuleNamespaces);

            // For example, namespaces "A" becomes "A,System,VALRABEX.Common,..."; when it is empty
            // the list starts at "System" with no leading comma.
            string separator = "";
            if (!String.IsNullOrEmpty(namespaces)) separator = ",";
            foreach (string nsName in usingNames) {
                CodeNamespaceImport import = new CodeNamespaceImport(nsName);
                ns.Imports.Add(import);

                // Builds the full comma-separated list that the reference search below walks.
                namespaces = namespaces + separator + nsName;
                separator = ",";
            }


            
            ArrayList refList = new ArrayList();
			CompilerParameters cparms = new CompilerParameters();

            // Each name in the list is imported again and used to look up assemblies to reference.
            if (!String.IsNullOrEmpty(namespaces)) {
                foreach (string nmsp in namespaces.Split(',')) {
                    string useNmsp = nmsp;
                    // The name "ExchangeAdapter" is swapped for "VALRABEX.Sync" in both the import
                    // and the assembly search.
                    if (useNmsp == "ExchangeAdapter") {
                        // around here there's some sort of a conflict/hack related to interops so we have to 
                        // refer to the rule set via VALRABEX interface. is it normal?
                        useNmsp = "VALRABEX.Sync";
                    }
                    CodeNamespaceImport import = new CodeNamespaceImport(useNmsp);
                    ns.Imports.Add(import);

                    // iterate through loaded assemblies to find the one having the type specified by namespace.
                    bool added = false;
                    foreach (Assembly ass in AppDomain.CurrentDomain.GetAssemblies()) {
                        try {
                            // Assemblies with no file Location, such as in-memory ones, are
                            // skipped because the compiler needs a path; a GetTypes failure is
                            // swallowed below.
                            if (!String.IsNullOrEmpty(ass.Location)) {
                                foreach (Type itp in ass.GetTypes()) {
                                    // The break only leaves the type loop, so every loaded
                                    // assembly that has at least one type in the namespace gets
                                    // referenced; for example, two assemblies both defining types
                                    // in "A" are both added.
                                    if (itp.Namespace == useNmsp) {
                                        if (!cparms.ReferencedAssemblies.Contains(ass.Location))
                                            cparms.ReferencedAssemblies.Add(ass.Location);
                                        added = true;
                                        break;
                                    }
                                }
                            }
                        } catch (Exception) {
                            // can ignore the error here, will try other assemblies
                        }
                    }
                    // A missing assembly is only logged; the compile below may then fail on
                    // unresolved names.
                    if (!added) {
                        log.Debug("Unable to find loaded assembly for namespace: " + useNmsp);
                    }
                }
            }

			ns.Types.Add(typ);
			ccu.Namespaces.Add(ns);

            if (!String.IsNullOrEmpty(binCacheFolder)) {
                cparms.GenerateInMemory = false;
            } else {
                // Without a cache folder, the assembly stays in memory unless VerboseSugarInfo is
                // on.
                cparms.GenerateInMemory = !Verbose.VerboseSugarInfo;
            }
			cparms.IncludeDebugInformation = true;
            // The calling and entry assemblies are referenced so scripts can use their types; when
            // there is no entry assembly, the executing one is used if it differs from the caller.
            if (Assembly.GetCallingAssembly() != null) {
                refList.Add(Assembly.GetCallingAssembly().Location);
            }
			if (Assembly.GetEntryAssembly() != null) {
				refList.Add( Assembly.GetEntryAssembly().Location);
            } else if (Assembly.GetExecutingAssembly() != null
                        && Assembly.GetExecutingAssembly() != Assembly.GetCallingAssembly()) {
				refList.Add( Assembly.GetExecutingAssembly().Location);
			}
            foreach (string s in refList) {
                // Skips paths already added by the namespace search.
                if (!cparms.ReferencedAssemblies.Contains(s)) {
                    cparms.ReferencedAssemblies.Add(s);
                }
            }
            ICodeCompiler comp = new Microsoft.JScript.JScriptCodeProvider().CreateCompiler();
			CompilerResults cr = comp.CompileAssemblyFromDom(cparms, ccu);
			if(cr.Errors.HasErrors) {
                string errors = string.Empty;

                // Regenerates the source text from the same DOM so compiler line numbers can be
                // shown with the line they point to.
                ICodeGenerator gen = new Microsoft.JScript.JScriptCodeProvider().CreateGenerator();
                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);
                CodeGeneratorOptions options = new CodeGeneratorOptions();
                gen.GenerateCodeFromCompileUnit(ccu, sw, options);
                string[] lines = (sb.ToString() ?? "").Split('\n');

				foreach(CompilerError err in cr.Errors) {
					if(!err.IsWarning) {
						if(errors != string.Empty) errors += "\n";
						errors += "Ln:"+err.Line+" Col:"+err.Column+" "+err.ErrorNumber+": "+err.ErrorText;
                        if (err.Line > 0 && err.Line < lines.Length) {
                            errors += "\n" + lines[err.Line-1];
                            errors+= "\n";
                            for (int i = 0; i < err.Column; i++) errors += " ";
                            errors += "^";
                        }
					}
				}
                // In verbose mode, the whole generated source, with line numbers, and the raw
                // compiler output are appended.
                if (Verbose.VerboseSugarInfo) {
                    errors += "\n Generated code: ";
                    int cnt = 1;
                    foreach (string itm in lines) {
                        errors += "\n" + cnt + "\t" + itm;
                        cnt++;
                    }
                    foreach (string o in cr.Output) {
                        errors += "\n" + o;
                    }
                }
                // Evaluate does not catch this, so it reaches the caller; ExprRule.Apply catches
                // it and records it in LastError.
                throw new ApplicationException("Could not compile:\nErrors: " + errors);
			}
			return cr.CompiledAssembly;
		}

        /// <summary>
        /// Recursively adds module dependencies
        /// </summary>
        private static void AddReferences(ArrayList list, Assembly ass) {
            // Checking Location before recursing stops repeats and cycles; Assembly.Load throws if
            // a referenced assembly cannot be loaded.
            foreach (AssemblyName asm in ass.GetReferencedAssemblies()) {
                Assembly ina = System.Reflection.Assembly.Load(asm.FullName);
                if (!list.Contains(ina.Location)) {
                    list.Add(ina.Location);
                    AddReferences(list, ina);
                }
            }
        }

    }
}
