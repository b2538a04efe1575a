// Replacement for Microsoft.JScript's JScriptCodeProvider, which Mono lacks: it hands the rule's
// CodeDom unit to Mono's C# CodeDom provider, so rule scripts are written in the syntax both share.
using System.CodeDom.Compiler;
using Microsoft.CSharp;

namespace Microsoft.JScript
{
    public class JScriptCodeProvider : CodeDomProvider
    {
        private readonly CSharpCodeProvider csharp = new CSharpCodeProvider();

        public override string FileExtension { get { return csharp.FileExtension; } }

        [System.Obsolete]
        public override ICodeCompiler CreateCompiler() { return csharp.CreateCompiler(); }

        [System.Obsolete]
        public override ICodeGenerator CreateGenerator() { return csharp.CreateGenerator(); }
    }
}
