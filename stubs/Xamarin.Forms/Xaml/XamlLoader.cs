// Stand-in of Xamarin.Forms.Xaml (the runtime XAML loader): builds the element tree a XAML file describes onto its root object.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml;

internal sealed class XamlLoader
{
    public const string FormsNs = "http://xamarin.com/schemas/2014/forms";
    public const string XNs = "http://schemas.microsoft.com/winfx/2009/xaml";
    private const string XNs2006 = "http://schemas.microsoft.com/winfx/2006/xaml";

    private static readonly ConcurrentDictionary<string, Type> _typeCache = new ConcurrentDictionary<string, Type>();

    /// <summary>
    /// Element types in the x: namespace come only from this table, so elements such as
    /// &lt;x:Array&gt; or &lt;x:Arguments&gt; fail here with "type was not found". Xamarin.Forms
    /// builds an array from &lt;x:Array Type=...&gt; and takes constructor arguments from
    /// &lt;x:Arguments&gt;.
    /// </summary>
    private static readonly Dictionary<string, Type> _xTypes = new Dictionary<string, Type>
    {
        { "Object", typeof(object) }, { "String", typeof(string) }, { "Boolean", typeof(bool) }, { "Char", typeof(char) },
        { "Byte", typeof(byte) }, { "Int16", typeof(short) }, { "Int32", typeof(int) }, { "Int64", typeof(long) },
        { "Single", typeof(float) }, { "Double", typeof(double) }, { "Decimal", typeof(decimal) },
        { "TimeSpan", typeof(TimeSpan) }, { "Uri", typeof(Uri) }
    };

    private readonly string _resource;
    private readonly object _root;
    private readonly NameScope _scope;
    private readonly List<object> _stack;
    private readonly List<Action> _deferred = new List<Action>();
    private readonly List<KeyValuePair<Binding, string>> _pendingSources = new List<KeyValuePair<Binding, string>>();
    private bool _finishing;

    private XamlLoader(string resource, object root, NameScope scope, List<object> stack)
    {
        _resource = resource;
        _root = root;
        _scope = scope;
        _stack = stack;
    }

    public static void Load(object root, string xaml, string resourceName)
    {
        XDocument document;
        try
        {
            document = XDocument.Parse(xaml, LoadOptions.SetLineInfo);
        }
        catch (XmlException ex)
        {
            throw new XamlParseException($"XAML {resourceName}: {ex.Message}", ex);
        }
        var loader = new XamlLoader(resourceName, root, new NameScope(), new List<object>());
        if (root is BindableObject bindable)
        {
            NameScope.SetNameScope(bindable, loader._scope);
        }
        loader.Populate(root, document.Root, new HashSet<string>());
        loader.Finish();
    }

    // ---- elements ----

    private object Build(XElement element)
    {
        if (element.Name.NamespaceName == FormsNs && element.Name.LocalName == "OnPlatform")
        {
            return BuildOnPlatform(element);
        }
        var type = ElementType(element) ?? throw Error(element, null, $"type {QualifiedName(element)} was not found");
        if (type == typeof(DataTemplate))
        {
            return BuildTemplate(element);
        }
        if (!element.HasElements && (type.IsValueType || type == typeof(string)))
        {
            return ConvertString(element.Value, type, null, null, element, null);
        }
        var consumed = new HashSet<string>();
        var instance = Create(type, element, consumed);
        Populate(instance, element, consumed);
        if (instance is IMarkupExtension extension)
        {
            // An extension written as an element gets a provider whose target object and target
            // property are both null here. Xamarin.Forms passes the object and property the value
            // is being set on.
            return extension.ProvideValue(new ServiceProvider(null, null, _root));
        }
        return instance;
    }

    private object Create(Type type, XElement element, HashSet<string> consumed)
    {
        try
        {
            // A type without a parameterless constructor is built here only through a public
            // constructor whose parameter names match attribute names, ignoring case.
            // x:FactoryMethod is an x: attribute, so the attribute filter in Populate drops it
            // without reading it. Xamarin.Forms creates such objects through x:Arguments and
            // x:FactoryMethod.
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(type, true);
            }
            var attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToList();
            foreach (var ctor in type.GetConstructors())
            {
                var parameters = ctor.GetParameters();
                var values = parameters.Select(p => attributes.FirstOrDefault(a => string.Equals(a.Name.LocalName, p.Name, StringComparison.OrdinalIgnoreCase))).ToList();
                if (parameters.Length == 0 || values.Any(v => v == null))
                {
                    continue;
                }
                var args = parameters.Select((p, i) => ConvertString(values[i].Value, p.ParameterType, null, null, element, values[i].Name.LocalName)).ToArray();
                values.ForEach(v => consumed.Add(v.Name.LocalName));
                return ctor.Invoke(args);
            }
            throw new MissingMethodException($"{type.Name} has no parameterless constructor and no constructor whose parameters are attributes here");
        }
        catch (Exception ex) when (!(ex is XamlParseException))
        {
            throw Error(element, null, "cannot create " + type.Name, ex);
        }
    }

    private void Populate(object target, XElement element, HashSet<string> consumed)
    {
        _stack.Add(target);
        try
        {
            var name = (string)element.Attribute(XName.Get("Name", XNs)) ?? (string)element.Attribute(XName.Get("Name", XNs2006));
            if (name != null)
            {
                RegisterName(name.Trim(), target, element);
            }
            var children = element.Elements().ToList();
            foreach (var resources in children.Where(c => IsPropertyElement(c) && c.Name.LocalName.EndsWith(".Resources", StringComparison.Ordinal)))
            {
                SetPropertyElement(target, resources);
            }
            var attributes = element.Attributes()
                .Where(a => !a.IsNamespaceDeclaration && a.Name.NamespaceName != XNs && a.Name.NamespaceName != XNs2006
                    && !consumed.Contains(a.Name.LocalName))
                .OrderBy(a => a.Name.LocalName == "Property" || a.Name.LocalName == "TargetType" ? 0 : 1)
                .ToList();
            foreach (var attribute in attributes)
            {
                SetAttribute(target, element, attribute);
            }
            foreach (var node in element.Nodes())
            {
                if (node is XElement child)
                {
                    if (!IsPropertyElement(child))
                    {
                        AddContent(target, element, child);
                    }
                    else if (!child.Name.LocalName.EndsWith(".Resources", StringComparison.Ordinal))
                    {
                        SetPropertyElement(target, child);
                    }
                }
                else if (node is XText text && !string.IsNullOrWhiteSpace(text.Value) && !(target is ResourceDictionary))
                {
                    var property = ContentPropertyName(target.GetType())
                        ?? throw Error(element, null, $"{target.GetType().Name} takes no text content");
                    Assign(target, property, text.Value.Trim(), true, element, null, null);
                }
            }
        }
        finally
        {
            _stack.RemoveAt(_stack.Count - 1);
        }
    }

    private void RegisterName(string name, object target, XElement element)
    {
        try
        {
            _scope.RegisterName(name, target);
        }
        catch (ArgumentException ex)
        {
            throw Error(element, "x:Name", ex.Message);
        }
        if (target is Element e && e.StyleId == null)
        {
            e.StyleId = name;
        }
    }

    private void AddContent(object target, XElement element, XElement child)
    {
        if (target is ResourceDictionary || (ContentPropertyName(target.GetType()) == null && IsCollection(target.GetType())))
        {
            AddToCollection(target, Build(child), child);
            return;
        }
        var property = ContentPropertyName(target.GetType())
            ?? throw Error(child, null, $"{target.GetType().Name} has no content property for a child <{child.Name.LocalName}>");
        SetOrAdd(target, property, null, child, element);
    }

    private void SetPropertyElement(object target, XElement propertyElement)
    {
        var local = propertyElement.Name.LocalName;
        var dot = local.LastIndexOf('.');
        var typeName = local.Substring(0, dot);
        var property = local.Substring(dot + 1);
        Type attachedOwner = null;
        if (!IsOwnTypeName(target, typeName))
        {
            attachedOwner = ResolveType(propertyElement.Name.NamespaceName, typeName, null);
            if (attachedOwner == null || attachedOwner.IsInstanceOfType(target))
            {
                attachedOwner = MemberType(target, property, null) != null ? null
                    : throw Error(propertyElement, null, $"type {typeName} was not found");
            }
        }
        var children = propertyElement.Elements().ToList();
        if (children.Count == 0)
        {
            if (!string.IsNullOrWhiteSpace(propertyElement.Value))
            {
                Assign(target, property, propertyElement.Value.Trim(), true, propertyElement, attachedOwner, null);
            }
            return;
        }
        foreach (var child in children)
        {
            SetOrAdd(target, property, attachedOwner, child, propertyElement);
        }
    }

    // Sets a property to the child's value, or adds the child to the collection the property holds.
    private void SetOrAdd(object target, string property, Type attachedOwner, XElement child, XElement owner)
    {
        var memberType = MemberType(target, property, attachedOwner);
        if (memberType == null)
        {
            throw Error(owner, property, $"no property {property} on {target.GetType().Name}");
        }
        if (IsCollection(memberType))
        {
            var childType = PeekType(child);
            if (childType == null || !memberType.IsAssignableFrom(childType))
            {
                var collection = GetMemberValue(target, property, attachedOwner)
                    ?? throw Error(owner, property, $"{property} is null; cannot add <{child.Name.LocalName}>");
                AddToCollection(collection, Build(child), child);
                return;
            }
        }
        Assign(target, property, Build(child), false, child, attachedOwner, null);
    }

    private void AddToCollection(object collection, object item, XElement itemElement)
    {
        try
        {
            if (collection is ResourceDictionary dictionary)
            {
                var key = (string)itemElement.Attribute(XName.Get("Key", XNs)) ?? (string)itemElement.Attribute(XName.Get("Key", XNs2006));
                if (key != null)
                {
                    dictionary.Add(key, item);
                }
                else if (item is Style style)
                {
                    dictionary.Add(style);
                }
                else if (item is ResourceDictionary merged)
                {
                    dictionary.MergedDictionaries.Add(merged);
                }
                else
                {
                    throw new ArgumentException("a resource needs an x:Key");
                }
                return;
            }
            if (collection is IList list)
            {
                list.Add(item);
                return;
            }
            var add = collection.GetType().GetMethods().FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1)
                ?? throw new InvalidOperationException($"{collection.GetType().Name} has no Add method");
            add.Invoke(collection, new[] { TypeConversion.ConvertTo(item, add.GetParameters()[0].ParameterType) });
        }
        catch (Exception ex) when (!(ex is XamlParseException))
        {
            throw Error(itemElement, null, "cannot add it to " + collection.GetType().Name, ex);
        }
    }

    private object BuildTemplate(XElement element)
    {
        var content = element.Elements().FirstOrDefault(e => !IsPropertyElement(e));
        var template = new DataTemplate();
        if (content == null)
        {
            return template;
        }
        var stack = _stack.ToList();
        template.LoadTemplate = () =>
        {
            var loader = new XamlLoader(_resource, _root, new NameScope { ParentScope = _scope }, stack.ToList());
            var value = loader.Build(content);
            if (value is BindableObject bindable)
            {
                NameScope.SetNameScope(bindable, loader._scope);
            }
            loader.Finish();
            return value;
        };
        return template;
    }

    private object BuildOnPlatform(XElement element)
    {
        var type = TypeArguments(element).FirstOrDefault() ?? typeof(object);
        foreach (var on in element.Elements().Where(e => e.Name.LocalName == "On"))
        {
            var platforms = ((string)on.Attribute("Platform") ?? "").Split(',').Select(p => p.Trim());
            if (platforms.Contains(Device.RuntimePlatform))
            {
                var value = on.Attribute("Value");
                return value != null ? ConvertValue(value.Value, type, on, "Value") : Build(on.Elements().First());
            }
        }
        var legacy = element.Attribute(Device.RuntimePlatform) ?? element.Attribute("Default");
        return legacy != null ? ConvertValue(legacy.Value, type, element, legacy.Name.LocalName) : (type.IsValueType ? Activator.CreateInstance(type) : null);
    }

    private object ConvertValue(string raw, Type type, XElement element, string attribute)
    {
        if (IsMarkup(raw))
        {
            var value = EvaluateMarkup(raw, element, null, attribute);
            return value is string text ? ConvertString(text, type, null, null, element, attribute) : TypeConversion.ConvertTo(value, type);
        }
        return ConvertString(Unescape(raw), type, null, null, element, attribute);
    }

    // ---- attributes ----

    private void SetAttribute(object target, XElement element, XAttribute attribute)
    {
        var name = attribute.Name.LocalName;
        var raw = attribute.Value;
        try
        {
            var dot = name.LastIndexOf('.');
            if (dot > 0)
            {
                var typeName = name.Substring(0, dot);
                var property = name.Substring(dot + 1);
                Type owner = null;
                if (!IsOwnTypeName(target, typeName))
                {
                    var ns = attribute.Name.NamespaceName.Length > 0 ? attribute.Name.NamespaceName : element.GetDefaultNamespace().NamespaceName;
                    owner = ResolveType(ns, typeName, null) ?? throw Error(element, name, $"type {typeName} was not found");
                }
                SetMember(target, property, raw, element, owner, name);
                return;
            }
            var @event = FindEvent(target.GetType(), name);
            if (@event != null && !IsMarkup(raw))
            {
                HookEvent(target, @event, raw.Trim(), element);
                return;
            }
            SetMember(target, name, raw, element, null, name);
        }
        catch (DeferException) when (!_finishing)
        {
            var stack = _stack.ToList();
            _deferred.Add(() =>
            {
                _stack.Clear();
                _stack.AddRange(stack);
                SetAttribute(target, element, attribute);
            });
        }
        catch (DeferException ex)
        {
            throw Error(element, name, ex.Message);
        }
        catch (Exception ex) when (!(ex is XamlParseException))
        {
            throw Error(element, name, ex.Message, ex);
        }
    }

    private void SetMember(object target, string property, string raw, XElement element, Type attachedOwner, string attributeName)
    {
        if (IsMarkup(raw))
        {
            var value = EvaluateMarkup(raw, element, target, property);
            Assign(target, property, value, false, element, attachedOwner, attributeName);
        }
        else
        {
            Assign(target, property, Unescape(raw), true, element, attachedOwner, attributeName);
        }
    }

    private void HookEvent(object target, EventInfo @event, string handlerName, XElement element)
    {
        var methods = new List<MethodInfo>();
        for (var t = _root.GetType(); t != null; t = t.BaseType)
        {
            methods.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Where(m => m.Name == handlerName && m.GetParameters().Length == 2));
        }
        var handler = methods.Select(m => Delegate.CreateDelegate(@event.EventHandlerType, _root, m, false)).FirstOrDefault(d => d != null)
            ?? throw Error(element, @event.Name, methods.Count == 0
                ? $"no method {handlerName}(object, EventArgs) on {_root.GetType().Name}"
                : $"{handlerName} does not match the event's handler type {@event.EventHandlerType.Name}");
        @event.AddEventHandler(target, handler);
    }

    // Puts a value (a string from XAML, or what a markup extension gave) into a property.
    private void Assign(object target, string property, object value, bool isString, XElement element, Type attachedOwner, string attributeName)
    {
        try
        {
            var bindable = target as BindableObject;
            var bp = FindBindableProperty(attachedOwner ?? target.GetType(), property, out var bpDeclaringType);
            var clr = attachedOwner == null ? Binding.FindPropertyInfo(target.GetType(), property) : null;
            if (clr != null && bp != null && clr.DeclaringType != bpDeclaringType && clr.DeclaringType.IsSubclassOf(bpDeclaringType))
            {
                bp = null;
            }
            if (bindable == null)
            {
                bp = null;
            }
            var setter = attachedOwner?.GetMethod("Set" + property, BindingFlags.Public | BindingFlags.Static);
            var memberType = bp?.ReturnType ?? clr?.PropertyType ?? setter?.GetParameters().ElementAtOrDefault(1)?.ParameterType;
            if (memberType == null)
            {
                throw new MissingMemberException($"no property, bindable property or event {property} on {(attachedOwner ?? target.GetType()).Name}");
            }
            if (value is BindingBase binding && !typeof(BindingBase).IsAssignableFrom(memberType))
            {
                if (bp == null)
                {
                    throw new InvalidOperationException($"cannot bind {property}: it is not a bindable property");
                }
                bindable.SetBinding(bp, binding);
                return;
            }
            if (value is DynamicResourceValue dynamic)
            {
                if (bp != null && target is Element element1)
                {
                    element1.SetDynamicResource(bp, dynamic.Key);
                    return;
                }
                if (memberType != typeof(object))
                {
                    value = FindResource(dynamic.Key, element);
                }
            }
            if (isString)
            {
                var valueType = target is Setter s && property == "Value" && s.Property != null ? s.Property.ReturnType : memberType;
                value = ConvertString((string)value, valueType, (MemberInfo)clr ?? setter, target, element, attributeName);
            }
            if (bp != null && !bp.IsReadOnly)
            {
                bindable.SetValue(bp, value);
            }
            else if (clr?.SetMethod != null && clr.SetMethod.IsPublic)
            {
                clr.SetValue(target, TypeConversion.ConvertTo(value, clr.PropertyType));
            }
            else if (setter != null)
            {
                setter.Invoke(null, new[] { target, TypeConversion.ConvertTo(value, memberType) });
            }
            else
            {
                throw new InvalidOperationException($"{property} cannot be set");
            }
        }
        catch (Exception ex) when (!(ex is XamlParseException) && !(ex is DeferException))
        {
            throw Error(element, attributeName ?? property, ex.Message, ex);
        }
    }

    private Type MemberType(object target, string property, Type attachedOwner)
    {
        var clr = attachedOwner == null ? Binding.FindPropertyInfo(target.GetType(), property) : null;
        if (clr != null)
        {
            return clr.PropertyType;
        }
        var bp = FindBindableProperty(attachedOwner ?? target.GetType(), property, out _);
        return bp?.ReturnType ?? attachedOwner?.GetMethod("Set" + property)?.GetParameters().ElementAtOrDefault(1)?.ParameterType;
    }

    private static object GetMemberValue(object target, string property, Type attachedOwner)
    {
        var clr = attachedOwner == null ? Binding.FindPropertyInfo(target.GetType(), property) : null;
        if (clr != null)
        {
            return clr.GetValue(target);
        }
        var bp = FindBindableProperty(attachedOwner ?? target.GetType(), property, out _);
        return bp != null && target is BindableObject bindable ? bindable.GetValue(bp) : null;
    }

    private object ConvertString(string text, Type type, MemberInfo member, object target, XElement element, string attribute)
    {
        if (type == typeof(string) || type == typeof(object))
        {
            return text;
        }
        if (type == typeof(Type))
        {
            return ResolveTypeName(text.Trim(), element);
        }
        if (type == typeof(BindableProperty))
        {
            return ResolveBindableProperty(text.Trim(), element);
        }
        var converter = ConverterFor(member) ?? ConverterFor(type);
        if (converter != null)
        {
            return converter(text);
        }
        try
        {
            return TypeConversion.FromString(text, type);
        }
        catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is InvalidCastException || ex is OverflowException)
        {
            throw Error(element, attribute, $"\"{text}\" is not a valid {type.Name}", ex);
        }
    }

    private static Func<string, object> ConverterFor(MemberInfo member)
    {
        if (member == null)
        {
            return null;
        }
        var attribute = member.GetCustomAttributes(true).FirstOrDefault(a => a.GetType().Name == "TypeConverterAttribute");
        var typeName = attribute?.GetType().GetProperty("ConverterTypeName")?.GetValue(attribute) as string;
        var converterType = typeName == null ? null : Type.GetType(typeName);
        if (converterType == null)
        {
            return null;
        }
        var converter = Activator.CreateInstance(converterType);
        if (converter is TypeConverter forms)
        {
            return forms.ConvertFromInvariantString;
        }
        if (converter is System.ComponentModel.TypeConverter component)
        {
            return component.ConvertFromInvariantString;
        }
        return null;
    }

    private BindableProperty ResolveBindableProperty(string text, XElement element)
    {
        Type owner;
        var name = text;
        var dot = text.LastIndexOf('.');
        if (dot > 0)
        {
            owner = ResolveTypeName(text.Substring(0, dot), element);
            name = text.Substring(dot + 1);
        }
        else
        {
            owner = _stack.AsEnumerable().Reverse().Select(o => o.GetType().GetProperty("TargetType")?.GetValue(o) as Type).FirstOrDefault(t => t != null)
                ?? throw new InvalidOperationException($"no TargetType to find property {text} on");
        }
        return FindBindableProperty(owner, name, out _) ?? throw new MissingMemberException($"{owner.Name} has no bindable property {name}");
    }

    // ---- markup extensions ----

    private static bool IsMarkup(string raw)
    {
        var text = raw.TrimStart();
        return text.StartsWith("{", StringComparison.Ordinal) && !text.StartsWith("{}", StringComparison.Ordinal);
    }

    private static string Unescape(string raw)
    {
        return raw.StartsWith("{}", StringComparison.Ordinal) ? raw.Substring(2) : raw;
    }

    private object EvaluateMarkup(string text, XElement element, object target, string property)
    {
        var (name, args) = ParseMarkup(text.Trim());
        var colon = name.IndexOf(':');
        var prefix = colon < 0 ? null : name.Substring(0, colon);
        var local = name.Substring(colon + 1);
        var ns = prefix == null ? element.GetDefaultNamespace().NamespaceName : element.GetNamespaceOfPrefix(prefix)?.NamespaceName
            ?? throw new XmlException($"prefix {prefix} is not declared");
        string Arg(string key) => args.FirstOrDefault(a => a.Key == key || (a.Key == null && key == null)).Value;
        object ArgValue(string value) => value != null && IsMarkup(value) ? EvaluateMarkup(value, element, target, property) : value == null ? null : Unescape(value);
        if (ns == XNs || ns == XNs2006)
        {
            switch (local)
            {
                case "Reference":
                    var referenceName = Arg(null) ?? Arg("Name");
                    return _scope.FindByName(referenceName) ?? throw new DeferException($"x:Reference {referenceName} was not found");
                case "Static":
                    return ResolveStatic(Arg(null) ?? Arg("Member"), element);
                case "Null":
                    return null;
                case "Type":
                    return ResolveTypeName(Arg(null) ?? Arg("TypeName"), element);
            }
            throw new NotSupportedException($"markup extension x:{local} is not supported");
        }
        if (ns == FormsNs)
        {
            switch (local)
            {
                case "Binding":
                    var binding = new Binding(Arg(null) ?? Arg("Path") ?? Binding.SelfPath);
                    foreach (var arg in args.Where(a => a.Key != null).Select(PendingReference))
                    {
                        var value = arg.Key == "Source!" ? arg.Value : ArgValue(arg.Value);
                        // Binding keys not named in this switch are dropped without error here.
                        // For example, UpdateSourceEventName is ignored, though Xamarin.Forms'
                        // BindingExtension accepts it.
                        switch (arg.Key)
                        {
                            case "Path":
                                binding.Path = (string)value;
                                break;
                            case "Mode":
                                binding.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), (string)value, true);
                                break;
                            case "Converter":
                                binding.Converter = (IValueConverter)value;
                                break;
                            case "ConverterParameter":
                                binding.ConverterParameter = value;
                                break;
                            case "Source":
                                binding.Source = value;
                                break;
                            case "Source!":
                                binding.Source = new PendingSource();
                                _pendingSources.Add(new KeyValuePair<Binding, string>(binding, (string)value));
                                break;
                            case "StringFormat":
                                binding.StringFormat = (string)value;
                                break;
                            case "FallbackValue":
                                binding.FallbackValue = value;
                                break;
                            case "TargetNullValue":
                                binding.TargetNullValue = value;
                                break;
                        }
                    }
                    return binding;
                case "StaticResource":
                    return FindResource(Arg(null) ?? Arg("Key"), element);
                case "DynamicResource":
                    return new DynamicResourceValue(Arg(null) ?? Arg("Key"));
                case "OnPlatform":
                    return ArgValue(Arg(Device.RuntimePlatform) ?? Arg("Default"));
            }
        }
        var type = ResolveType(ns, local + "Extension", null) ?? ResolveType(ns, local, null)
            ?? throw new TypeLoadException($"markup extension {name} was not found");
        var extension = Activator.CreateInstance(type);
        foreach (var arg in args)
        {
            var propertyName = arg.Key ?? ContentPropertyName(type) ?? throw new InvalidOperationException($"{type.Name} takes no positional argument");
            var info = Binding.FindPropertyInfo(type, propertyName) ?? throw new MissingMemberException($"{type.Name} has no property {propertyName}");
            var value = ArgValue(arg.Value);
            info.SetValue(extension, value is string s ? ConvertString(s, info.PropertyType, info, extension, element, propertyName)
                : TypeConversion.ConvertTo(value, info.PropertyType));
        }
        if (extension is IMarkupExtension markup)
        {
            var bp = target == null ? null : FindBindableProperty(target.GetType(), property, out _);
            return markup.ProvideValue(new ServiceProvider(target, (object)bp ?? (target == null ? null : Binding.FindPropertyInfo(target.GetType(), property)), _root));
        }
        return extension;
    }

    // Source={x:Reference name} naming an element not built yet: the binding waits for it.
    private KeyValuePair<string, string> PendingReference(KeyValuePair<string, string> arg)
    {
        if (arg.Key != "Source" || !IsMarkup(arg.Value))
        {
            return arg;
        }
        var (name, args) = ParseMarkup(arg.Value.Trim());
        if (!name.EndsWith(":Reference", StringComparison.Ordinal))
        {
            return arg;
        }
        var referenceName = args.FirstOrDefault(a => a.Key == null || a.Key == "Name").Value;
        return _scope.FindByName(referenceName) == null ? new KeyValuePair<string, string>("Source!", referenceName) : arg;
    }

    private static (string, List<KeyValuePair<string, string>>) ParseMarkup(string text)
    {
        if (!text.EndsWith("}", StringComparison.Ordinal))
        {
            throw new FormatException($"markup extension \"{text}\" is not closed");
        }
        var inner = text.Substring(1, text.Length - 2).Trim();
        var end = 0;
        while (end < inner.Length && !char.IsWhiteSpace(inner[end]) && inner[end] != ',')
        {
            end++;
        }
        var name = inner.Substring(0, end);
        var args = new List<KeyValuePair<string, string>>();
        foreach (var part in SplitTopLevel(inner.Substring(end), ','))
        {
            var item = part.Trim();
            if (item.Length == 0)
            {
                continue;
            }
            var equals = IndexOfTopLevel(item, '=');
            var key = equals > 0 ? item.Substring(0, equals).Trim() : null;
            if (key != null && key.All(c => char.IsLetterOrDigit(c) || c == '.' || c == '_'))
            {
                args.Add(new KeyValuePair<string, string>(key, Unquote(item.Substring(equals + 1).Trim())));
            }
            else
            {
                args.Add(new KeyValuePair<string, string>(null, Unquote(item)));
            }
        }
        return (name, args);
    }

    private static string Unquote(string value)
    {
        return value.Length >= 2 && value[0] == '\'' && value[value.Length - 1] == '\'' ? value.Substring(1, value.Length - 2) : value;
    }

    private static IEnumerable<string> SplitTopLevel(string text, char separator)
    {
        var depth = 0;
        var quoted = false;
        var current = new StringBuilder();
        foreach (var c in text)
        {
            if (c == '\'' && depth == 0)
            {
                quoted = !quoted;
            }
            else if (!quoted && (c == '{' || c == '['))
            {
                depth++;
            }
            else if (!quoted && (c == '}' || c == ']'))
            {
                depth--;
            }
            if (c == separator && depth == 0 && !quoted)
            {
                yield return current.ToString();
                current.Clear();
                continue;
            }
            current.Append(c);
        }
        yield return current.ToString();
    }

    private static int IndexOfTopLevel(string text, char c)
    {
        var depth = 0;
        for (var i = 0; i < text.Length; i++)
        {
            if (text[i] == '{' || text[i] == '\'')
            {
                return -1;
            }
            if (text[i] == c && depth == 0)
            {
                return i;
            }
        }
        return -1;
    }

    private object FindResource(string key, XElement element)
    {
        for (var i = _stack.Count - 1; i >= 0; i--)
        {
            var resources = _stack[i] as ResourceDictionary ?? (_stack[i] as Element)?.ResourcesOrNull;
            if (resources != null && resources.TryGetValue(key, out var value))
            {
                return value;
            }
        }
        if (_root is Element root && root.TryFindResource(key, out var found))
        {
            return found;
        }
        if (Application.Current?.ResourcesOrNull != null && Application.Current.ResourcesOrNull.TryGetValue(key, out found))
        {
            return found;
        }
        throw new KeyNotFoundException($"StaticResource not found for key {key}");
    }

    private object ResolveStatic(string member, XElement element)
    {
        var dot = member.LastIndexOf('.');
        var type = ResolveTypeName(member.Substring(0, dot), element);
        var name = member.Substring(dot + 1);
        var field = type.GetField(name, BindingFlags.Public | BindingFlags.Static);
        if (field != null)
        {
            return field.GetValue(null);
        }
        var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Static);
        return property != null ? property.GetValue(null) : throw new MissingMemberException($"{type.Name} has no static member {name}");
    }

    private void Finish()
    {
        _finishing = true;
        foreach (var action in _deferred)
        {
            action();
        }
        _deferred.Clear();
        foreach (var pending in _pendingSources)
        {
            var source = _scope.FindByName(pending.Value)
                ?? throw new XamlParseException($"XAML {_resource}: x:Reference {pending.Value} was not found");
            pending.Key.ResolveSource(source);
        }
        _pendingSources.Clear();
    }

    // ---- types ----

    private Type ElementType(XElement element)
    {
        return ResolveType(element.Name.NamespaceName, element.Name.LocalName, TypeArguments(element));
    }

    private Type PeekType(XElement element)
    {
        if (element.Name.NamespaceName == FormsNs && element.Name.LocalName == "OnPlatform")
        {
            return TypeArguments(element).FirstOrDefault();
        }
        return ElementType(element);
    }

    private Type[] TypeArguments(XElement element)
    {
        var text = (string)element.Attribute(XName.Get("TypeArguments", XNs));
        return text == null ? null : text.Split(',').Select(t => ResolveTypeName(t.Trim(), element)).ToArray();
    }

    private Type ResolveTypeName(string qualified, XElement element)
    {
        var colon = qualified.IndexOf(':');
        var prefix = colon < 0 ? null : qualified.Substring(0, colon);
        var ns = prefix == null ? element.GetDefaultNamespace() : element.GetNamespaceOfPrefix(prefix);
        var local = qualified.Substring(colon + 1);
        return ResolveType(ns?.NamespaceName ?? FormsNs, local, null) ?? throw new TypeLoadException($"type {qualified} was not found");
    }

    private Type ResolveType(string xmlns, string name, Type[] typeArguments)
    {
        if (xmlns == XNs || xmlns == XNs2006)
        {
            return _xTypes.TryGetValue(name, out var primitive) ? primitive : null;
        }
        var key = xmlns + "|" + name + "|" + typeArguments?.Length;
        var open = _typeCache.GetOrAdd(key, k => FindType(xmlns, typeArguments == null ? name : name + "`" + typeArguments.Length));
        return open != null && typeArguments != null && open.IsGenericTypeDefinition ? open.MakeGenericType(typeArguments) : open;
    }

    private Type FindType(string xmlns, string name)
    {
        string clrNamespace;
        string assemblyName = null;
        if (xmlns == FormsNs || string.IsNullOrEmpty(xmlns))
        {
            clrNamespace = "Xamarin.Forms";
            assemblyName = typeof(Element).Assembly.GetName().Name;
        }
        else if (xmlns.StartsWith("clr-namespace:", StringComparison.Ordinal) || xmlns.StartsWith("using:", StringComparison.Ordinal))
        {
            var parts = xmlns.Substring(xmlns.IndexOf(':') + 1).Split(';');
            clrNamespace = parts[0].Trim();
            assemblyName = parts.Skip(1).Select(p => p.Trim()).Where(p => p.StartsWith("assembly=", StringComparison.Ordinal))
                .Select(p => p.Substring("assembly=".Length)).FirstOrDefault();
        }
        else
        {
            return null;
        }
        var fullName = clrNamespace + "." + name;
        var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToList();
        var named = assemblies.FirstOrDefault(a => a.GetName().Name == assemblyName);
        if (named == null && assemblyName != null)
        {
            try
            {
                named = Assembly.Load(new AssemblyName(assemblyName));
            }
            catch (Exception)
            {
            }
        }
        var type = named?.GetType(fullName);
        if (type != null)
        {
            return type;
        }
        foreach (var assembly in new[] { _root?.GetType().Assembly }.Concat(assemblies))
        {
            type = assembly?.GetType(fullName);
            if (type != null)
            {
                return type;
            }
        }
        return null;
    }

    private static bool IsOwnTypeName(object target, string typeName)
    {
        var colon = typeName.IndexOf(':');
        typeName = typeName.Substring(colon + 1);
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var name = t.Name;
            var tick = name.IndexOf('`');
            if ((tick < 0 ? name : name.Substring(0, tick)) == typeName)
            {
                return true;
            }
        }
        return false;
    }

    private static bool IsPropertyElement(XElement element) => element.Name.LocalName.Contains('.');

    private static bool IsCollection(Type type)
    {
        return type != typeof(string) && (type == typeof(ResourceDictionary) || typeof(IList).IsAssignableFrom(type)
            || type.GetInterfaces().Append(type).Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>)));
    }

    private static string ContentPropertyName(Type type)
    {
        for (var t = type; t != null; t = t.BaseType)
        {
            var attribute = t.GetCustomAttributes(false).FirstOrDefault(a => a.GetType().Name == "ContentPropertyAttribute");
            if (attribute != null)
            {
                return (string)attribute.GetType().GetProperty("Name").GetValue(attribute);
            }
        }
        return null;
    }

    private static EventInfo FindEvent(Type type, string name)
    {
        for (var t = type; t != null; t = t.BaseType)
        {
            var @event = t.GetEvent(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (@event != null)
            {
                return @event;
            }
        }
        return null;
    }

    internal static BindableProperty FindBindableProperty(Type type, string name, out Type declaringType)
    {
        for (var t = type; t != null; t = t.BaseType)
        {
            var field = t.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
            if (field != null && field.FieldType == typeof(BindableProperty))
            {
                declaringType = t;
                return (BindableProperty)field.GetValue(null);
            }
        }
        declaringType = null;
        return null;
    }

    private static string QualifiedName(XElement element)
    {
        var prefix = element.GetPrefixOfNamespace(element.Name.Namespace);
        return string.IsNullOrEmpty(prefix) ? element.Name.LocalName : prefix + ":" + element.Name.LocalName;
    }

    private XamlParseException Error(XElement element, string attribute, string message, Exception inner = null)
    {
        var line = element is IXmlLineInfo info && info.HasLineInfo() ? $" line {info.LineNumber}" : "";
        var where = element == null ? "" : $" <{QualifiedName(element)}>";
        var what = attribute == null ? "" : $" attribute {attribute}";
        // The location shows only the line number here. Xamarin.Forms' XamlParseException message
        // starts with "Position line:column."
        return new XamlParseException($"XAML {_resource}{line}:{where}{what}: {message}", inner);
    }

    private sealed class DeferException : Exception
    {
        public DeferException(string message)
            : base(message)
        {
        }
    }

    private sealed class ServiceProvider : IServiceProvider, IProvideValueTarget, IRootObjectProvider
    {
        public ServiceProvider(object targetObject, object targetProperty, object rootObject)
        {
            TargetObject = targetObject;
            TargetProperty = targetProperty;
            RootObject = rootObject;
        }

        public object TargetObject { get; }

        public object TargetProperty { get; }

        public object RootObject { get; }

        /// <summary>
        /// Only IProvideValueTarget and IRootObjectProvider are served. A request for any other
        /// service, such as IXamlTypeResolver or IXmlLineInfoProvider, which Xamarin.Forms supplies
        /// to markup extensions, gets null here.
        /// </summary>
        public object GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;
    }
}
