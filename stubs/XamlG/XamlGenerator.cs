// Stand-in of the Xamarin.Forms XAML build task (XamlG): a Roslyn source generator that writes, for each
// AdditionalFiles *.xaml with an x:Class, the partial class with one field per x:Name and InitializeComponent().
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;

namespace XamlG
{
    [Generator(LanguageNames.CSharp)]
    public sealed class XamlGenerator : IIncrementalGenerator
    {
        private const string FormsXmlns = "http://xamarin.com/schemas/2014/forms";
        private const string XamlXmlns = "http://schemas.microsoft.com/winfx/2009/xaml";
        private const string FormsNamespace = "Xamarin.Forms";

        private static readonly DiagnosticDescriptor InvalidXaml = new DiagnosticDescriptor(
            "XG0001", "Invalid XAML", "XAML file '{0}' could not be read: {1}", "XamlG", DiagnosticSeverity.Warning, true);

        private static readonly DiagnosticDescriptor DuplicateClass = new DiagnosticDescriptor(
            "XG0002", "Duplicate x:Class", "x:Class '{0}' of '{1}' is already generated from '{2}'", "XamlG", DiagnosticSeverity.Warning, true);

        private static readonly DiagnosticDescriptor InvalidName = new DiagnosticDescriptor(
            "XG0003", "Invalid x:Name", "x:Name '{0}' in '{1}' is not a valid C# identifier or is used twice", "XamlG", DiagnosticSeverity.Warning, true);

        // x: primitives that may appear in x:TypeArguments
        private static readonly Dictionary<string, string> XamlPrimitives = new Dictionary<string, string>
        {
            { "Object", "object" }, { "String", "string" }, { "Boolean", "bool" }, { "Char", "char" },
            { "Byte", "byte" }, { "Int16", "short" }, { "Int32", "int" }, { "Int64", "long" },
            { "Single", "float" }, { "Double", "double" }, { "Decimal", "decimal" },
            { "TimeSpan", "global::System.TimeSpan" }, { "Uri", "global::System.Uri" }, { "Array", "global::System.Array" }
        };

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var files = context.AdditionalTextsProvider
                .Where(f => f.Path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                .Select((f, ct) => new XamlFile(f.Path, f.GetText(ct)?.ToString()))
                .Collect();

            context.RegisterSourceOutput(files.Combine(context.CompilationProvider), (spc, pair) => Execute(spc, pair.Left, pair.Right));
        }

        private static void Execute(SourceProductionContext context, IEnumerable<XamlFile> files, Compilation compilation)
        {
            var generated = new Dictionary<string, string>();
            foreach (var file in files.OrderBy(f => f.Path, StringComparer.Ordinal))
            {
                context.CancellationToken.ThrowIfCancellationRequested();
                if (string.IsNullOrWhiteSpace(file.Text))
                {
                    continue;
                }
                XDocument document;
                try
                {
                    document = XDocument.Parse(file.Text);
                }
                catch (XmlException ex)
                {
                    context.ReportDiagnostic(Diagnostic.Create(InvalidXaml, Location.None, file.Path, ex.Message));
                    continue;
                }

                var root = document.Root;
                var className = (string)root?.Attribute(XName.Get("Class", XamlXmlns));
                if (string.IsNullOrWhiteSpace(className))
                {
                    continue;
                }
                className = className.Trim();
                if (generated.TryGetValue(className, out var firstPath))
                {
                    context.ReportDiagnostic(Diagnostic.Create(DuplicateClass, Location.None, className, file.Path, firstPath));
                    continue;
                }
                generated[className] = file.Path;

                var source = Generate(context, compilation, file.Path, root, className);
                context.AddSource(className + ".xaml.g.cs", SourceText.From(source, Encoding.UTF8));
            }
        }

        private static string Generate(SourceProductionContext context, Compilation compilation, string path, XElement root, string className)
        {
            var dot = className.LastIndexOf('.');
            var ns = dot < 0 ? null : className.Substring(0, dot);
            var name = className.Substring(dot + 1);
            var handWritten = compilation.GetTypeByMetadataName(className);
            var hasInitializeComponent = handWritten != null && handWritten.GetMembers("InitializeComponent")
                .OfType<IMethodSymbol>().Any(m => m.Parameters.Length == 0);

            // (field name, field type, declared here?)
            var fields = new List<(string Name, string Type, bool Generate)>();
            var seen = new HashSet<string>();
            foreach (var element in NamedElements(root))
            {
                var fieldName = ((string)element.Attribute(XName.Get("Name", XamlXmlns))).Trim();
                if (!SyntaxFacts.IsValidIdentifier(fieldName) || !seen.Add(fieldName))
                {
                    context.ReportDiagnostic(Diagnostic.Create(InvalidName, Location.None, fieldName, path));
                    continue;
                }
                var existing = handWritten?.GetMembers(fieldName).FirstOrDefault();
                if (existing == null)
                {
                    fields.Add((fieldName, ResolveElementType(compilation, element), true));
                }
                else if (existing is IFieldSymbol field && !field.IsStatic && !field.IsReadOnly && !field.IsConst)
                {
                    // declared by hand: keep the declaration, still look it up after loading
                    fields.Add((fieldName, field.Type.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat), false));
                }
                else if (existing is IPropertySymbol property && !property.IsStatic && property.SetMethod != null)
                {
                    fields.Add((fieldName, property.Type.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat), false));
                }
            }

            var sb = new StringBuilder();
            sb.AppendLine("// Stand-in of the Xamarin.Forms XamlG build task: generated from " + System.IO.Path.GetFileName(path) + ".");
            sb.AppendLine("// <auto-generated/>");
            sb.AppendLine("#pragma warning disable");
            var indent = "";
            if (ns != null)
            {
                sb.AppendLine("namespace " + ns);
                sb.AppendLine("{");
                indent = "    ";
            }
            sb.AppendLine(indent + "partial class " + name);
            sb.AppendLine(indent + "{");
            foreach (var field in fields.Where(f => f.Generate))
            {
                sb.AppendLine(indent + "    private " + field.Type + " " + Escape(field.Name) + ";");
            }
            if (!hasInitializeComponent)
            {
                if (fields.Any(f => f.Generate))
                {
                    sb.AppendLine();
                }
                sb.AppendLine(indent + "    private void InitializeComponent()");
                sb.AppendLine(indent + "    {");
                sb.AppendLine(indent + "        global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::" + className + "));");
                foreach (var field in fields)
                {
                    sb.AppendLine(indent + "        " + Escape(field.Name) + " = global::Xamarin.Forms.NameScopeExtensions.FindByName<"
                        + field.Type + ">(this, \"" + field.Name + "\");");
                }
                sb.AppendLine(indent + "    }");
            }
            sb.AppendLine(indent + "}");
            if (ns != null)
            {
                sb.AppendLine("}");
            }
            return sb.ToString();
        }

        // Elements carrying x:Name in the root's name scope: templates open a name scope of their own.
        private static IEnumerable<XElement> NamedElements(XElement element)
        {
            if (element.Attribute(XName.Get("Name", XamlXmlns)) != null)
            {
                yield return element;
            }
            foreach (var child in element.Elements())
            {
                var local = child.Name.LocalName;
                if (local == "DataTemplate" || local == "ControlTemplate")
                {
                    continue;
                }
                foreach (var named in NamedElements(child))
                {
                    yield return named;
                }
            }
        }

        private static string ResolveElementType(Compilation compilation, XElement element)
        {
            var typeArguments = ((string)element.Attribute(XName.Get("TypeArguments", XamlXmlns)))?
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(a => ResolveTypeName(compilation, element, a.Trim(), new string[0]))
                .ToArray() ?? new string[0];
            return ResolveType(compilation, element, element.Name.NamespaceName, element.Name.LocalName, typeArguments);
        }

        // "prefix:Name" (as written in x:TypeArguments) → C# type text
        private static string ResolveTypeName(Compilation compilation, XElement scope, string qualified, string[] typeArguments)
        {
            var colon = qualified.IndexOf(':');
            var prefix = colon < 0 ? null : qualified.Substring(0, colon);
            var local = qualified.Substring(colon + 1);
            var xmlns = prefix == null ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(prefix);
            return ResolveType(compilation, scope, xmlns?.NamespaceName ?? FormsXmlns, local, typeArguments);
        }

        private static string ResolveType(Compilation compilation, XElement scope, string xmlns, string local, string[] typeArguments)
        {
            if (xmlns == XamlXmlns && XamlPrimitives.TryGetValue(local, out var primitive))
            {
                return primitive;
            }
            var namespaces = ClrNamespaces(compilation, xmlns);
            var metadataName = typeArguments.Length == 0 ? local : local + "`" + typeArguments.Length;
            foreach (var clrNamespace in namespaces)
            {
                var symbol = compilation.GetTypeByMetadataName(clrNamespace + "." + metadataName);
                if (symbol != null)
                {
                    var text = symbol.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat);
                    if (typeArguments.Length > 0)
                    {
                        text = text.Substring(0, text.IndexOf('<')) + "<" + string.Join(", ", typeArguments) + ">";
                    }
                    return text;
                }
            }
            return "global::" + namespaces[0] + "." + local.Replace('+', '.')
                + (typeArguments.Length == 0 ? "" : "<" + string.Join(", ", typeArguments) + ">");
        }

        // CLR namespaces an xmlns stands for: clr-namespace:Ns[;assembly=X], or Xamarin.Forms and the
        // namespaces the referenced assemblies map to the Forms xmlns with [XmlnsDefinition].
        private static string[] ClrNamespaces(Compilation compilation, string xmlns)
        {
            if (xmlns.StartsWith("clr-namespace:", StringComparison.Ordinal) || xmlns.StartsWith("using:", StringComparison.Ordinal))
            {
                return new[] { xmlns.Substring(xmlns.IndexOf(':') + 1).Split(';')[0].Trim() };
            }
            var result = new List<string> { FormsNamespace };
            foreach (var assembly in compilation.SourceModule.ReferencedAssemblySymbols)
            {
                foreach (var attribute in assembly.GetAttributes())
                {
                    if (attribute.AttributeClass?.Name == "XmlnsDefinitionAttribute"
                        && attribute.ConstructorArguments.Length == 2
                        && attribute.ConstructorArguments[0].Value as string == xmlns
                        && attribute.ConstructorArguments[1].Value is string clrNamespace
                        && !result.Contains(clrNamespace))
                    {
                        result.Add(clrNamespace);
                    }
                }
            }
            return result.ToArray();
        }

        private static string Escape(string identifier)
        {
            return SyntaxFacts.GetKeywordKind(identifier) != SyntaxKind.None ? "@" + identifier : identifier;
        }

        private sealed class XamlFile
        {
            public XamlFile(string path, string text)
            {
                Path = path;
                Text = text;
            }

            public string Path { get; }

            public string Text { get; }
        }
    }
}
