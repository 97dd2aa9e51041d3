// Stand-in of Xamarin.Forms.Xaml (attributes, markup extension interfaces, LoadFromXaml): only the members Alrerel calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;

namespace Xamarin.Forms.Xaml;

public interface IMarkupExtension
{
    object ProvideValue(IServiceProvider serviceProvider);
}

public interface IMarkupExtension<out T> : IMarkupExtension
{
    new T ProvideValue(IServiceProvider serviceProvider);
}

public interface IProvideValueTarget
{
    object TargetObject { get; }

    object TargetProperty { get; }
}

public interface IRootObjectProvider
{
    object RootObject { get; }
}

/// <summary>
/// This stub keeps only a message and an inner exception, while the library's XamlParseException
/// can also carry the IXmlLineInfo of the failing node and prefix its position to the message.
/// </summary>
public class XamlParseException : Exception
{
    public XamlParseException(string message, Exception innerException = null)
        : base(message, innerException)
    {
    }
}

[Flags]
public enum XamlCompilationOptions
{
    Skip = 1 << 0,
    Compile = 1 << 1
}

[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
public sealed class XamlCompilationAttribute : Attribute
{
    public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions)
    {
        XamlCompilationOptions = xamlCompilationOptions;
    }

    public XamlCompilationOptions XamlCompilationOptions { get; set; }
}

[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class XamlFilePathAttribute : Attribute
{
    public XamlFilePathAttribute([CallerFilePath] string filePath = "")
    {
        FilePath = filePath;
    }

    public string FilePath { get; }
}

public static class Extensions
{
    private static readonly ConcurrentDictionary<Assembly, Dictionary<string, string>> _resources =
        new ConcurrentDictionary<Assembly, Dictionary<string, string>>();

    // Finds the embedded .xaml whose x:Class is callingType and applies it onto view.
    public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
    {
        var assembly = callingType.Assembly;
        var map = _resources.GetOrAdd(assembly, ScanResources);
        if (!map.TryGetValue(callingType.FullName, out var resourceName))
        {
            throw new XamlParseException($"No embedded .xaml resource with x:Class=\"{callingType.FullName}\" in assembly {assembly.GetName().Name}");
        }
        using (var stream = assembly.GetManifestResourceStream(resourceName))
        using (var reader = new StreamReader(stream))
        {
            XamlLoader.Load(view, reader.ReadToEnd(), resourceName);
        }
        return view;
    }

    public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml)
    {
        XamlLoader.Load(view, xaml, "(string)");
        return view;
    }

    private static Dictionary<string, string> ScanResources(Assembly assembly)
    {
        var map = new Dictionary<string, string>();
        foreach (var name in assembly.GetManifestResourceNames())
        {
            if (!name.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            try
            {
                using (var stream = assembly.GetManifestResourceStream(name))
                using (var reader = XmlReader.Create(stream))
                {
                    reader.MoveToContent();
                    var className = reader.GetAttribute("Class", XamlLoader.XNs)?.Trim();
                    if (!string.IsNullOrEmpty(className) && !map.ContainsKey(className))
                    {
                        map[className] = name;
                    }
                }
            }
            catch (XmlException)
            {
            }
        }
        return map;
    }
}
