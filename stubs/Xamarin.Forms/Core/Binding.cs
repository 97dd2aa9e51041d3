// Stand-in of Xamarin.Forms (Binding, BindingBase and the binding engine): only the members Alrerel calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Xamarin.Forms;

public abstract class BindingBase
{
    /// <summary>
    /// None of these setters check whether the binding is already in use. Xamarin.Forms throws
    /// InvalidOperationException when a property of a binding is set after it has been applied.
    /// </summary>
    public BindingMode Mode { get; set; }

    public string StringFormat { get; set; }

    public object FallbackValue { get; set; }

    public object TargetNullValue { get; set; }
}

public sealed class Binding : BindingBase
{
    public const string SelfPath = ".";

    public Binding()
    {
    }

    public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
        object converterParameter = null, string stringFormat = null, object source = null)
    {
        // A null or blank path is accepted here and binds to the source itself. Xamarin.Forms
        // throws ArgumentNullException for a null path and ArgumentException for a blank one.
        Path = path;
        Mode = mode;
        Converter = converter;
        ConverterParameter = converterParameter;
        StringFormat = stringFormat;
        Source = source;
    }

    public string Path { get; set; } = SelfPath;

    public IValueConverter Converter { get; set; }

    public object ConverterParameter { get; set; }

    public object Source { get; set; }

    public override string ToString()
    {
        return "{Binding " + Path + "}";
    }

    // A Source given as {x:Reference} to an element defined further down the XAML is set when the XAML is loaded.
    internal event Action SourceResolved;

    internal void ResolveSource(object source)
    {
        Source = source;
        SourceResolved?.Invoke();
    }

    internal static PropertyInfo FindPropertyInfo(Type type, string name) => BindingExpression.FindProperty(type, name);
}

internal sealed class PendingSource
{
}

// One binding applied to one target property: follows the path, listens to every INotifyPropertyChanged on it.
internal sealed class BindingExpression
{
    private readonly BindableObject _target;
    private readonly BindableProperty _property;
    private readonly Binding _binding;
    private readonly List<PathPart> _parts;
    private readonly List<KeyValuePair<INotifyPropertyChanged, int>> _subscribed = new List<KeyValuePair<INotifyPropertyChanged, int>>();
    private object _leafOwner;
    private PathPart _leaf;
    private bool _resolved;
    private bool _applied;
    private bool _updatingTarget;

    public BindingExpression(BindableObject target, BindableProperty property, BindingBase binding)
    {
        _target = target;
        _property = property;
        // Any other BindingBase, such as a MultiBinding, throws here, whereas Xamarin.Forms
        // applies those kinds as well.
        _binding = binding as Binding ?? throw new NotSupportedException("Only Binding is supported");
        _parts = PathPart.Parse(_binding.Path);
        Mode = _binding.Mode == BindingMode.Default ? property.DefaultBindingMode : _binding.Mode;
        if (_binding.Source is PendingSource)
        {
            _binding.SourceResolved += () =>
            {
                if (_applied)
                {
                    Apply();
                }
            };
        }
    }

    public BindingMode Mode { get; }

    public void Apply()
    {
        Unsubscribe();
        _applied = true;
        // A binding set on BindingContextProperty reads from this same object's BindingContext
        // here. Xamarin.Forms gives such a binding the context inherited from the parent as its
        // source.
        var source = _binding.Source ?? _target.BindingContext;
        if (source is PendingSource)
        {
            source = null;
        }
        var value = Resolve(source, Mode != BindingMode.OneTime && Mode != BindingMode.OneWayToSource);
        if (Mode == BindingMode.OneWayToSource)
        {
            OnTargetChanged();
            return;
        }
        UpdateTarget(value);
    }

    public void Unapply()
    {
        _applied = false;
        Unsubscribe();
    }

    // the target property changed by other means than this binding
    public void OnTargetChanged()
    {
        if (!_applied || _updatingTarget || (Mode != BindingMode.TwoWay && Mode != BindingMode.OneWayToSource))
        {
            return;
        }
        if (!_resolved || _leafOwner == null)
        {
            return;
        }
        var value = _target.GetValue(_property);
        var sourceType = _leaf.GetValueType(_leafOwner) ?? typeof(object);
        if (_binding.Converter != null)
        {
            value = _binding.Converter.ConvertBack(value, sourceType, _binding.ConverterParameter, CultureInfo.CurrentUICulture);
        }
        if (value != null && !sourceType.IsInstanceOfType(value))
        {
            try
            {
                value = TypeConversion.ConvertTo(value, sourceType);
            }
            catch (Exception)
            {
                return;
            }
        }
        _leaf.SetValue(_leafOwner, value);
    }

    private object Resolve(object source, bool subscribe)
    {
        _resolved = false;
        _leafOwner = null;
        _leaf = null;
        if (source == null)
        {
            return null;
        }
        var current = source;
        for (var i = 0; i < _parts.Count; i++)
        {
            var part = _parts[i];
            if (subscribe && current is INotifyPropertyChanged npc)
            {
                // The handler is attached directly, so the source keeps this expression and its
                // target alive until Unapply or the next Apply. Xamarin.Forms listens through weak
                // proxies instead.
                npc.PropertyChanged += OnSourcePropertyChanged;
                _subscribed.Add(new KeyValuePair<INotifyPropertyChanged, int>(npc, i));
            }
            if (i == _parts.Count - 1)
            {
                _leafOwner = current;
                _leaf = part;
            }
            if (!part.TryGetValue(current, out current))
            {
                return null;
            }
            if (current == null && i < _parts.Count - 1)
            {
                return null;
            }
        }
        _resolved = true;
        return current;
    }

    private void UpdateTarget(object value)
    {
        // When the path does not resolve and a Converter is set, the converter is called with null
        // and FallbackValue is ignored. Xamarin.Forms skips the converter in that case and uses
        // FallbackValue or the property default.
        if (_binding.Converter != null)
        {
            value = _binding.Converter.Convert(_resolved ? value : null, _property.ReturnType, _binding.ConverterParameter,
                CultureInfo.CurrentUICulture);
        }
        else if (!_resolved)
        {
            value = _binding.FallbackValue ?? _property.DefaultValue;
        }
        if (value == null && _binding.TargetNullValue != null)
        {
            value = _binding.TargetNullValue;
        }
        if (_binding.StringFormat != null && value != null)
        {
            value = string.Format(CultureInfo.CurrentCulture, _binding.StringFormat, value);
        }
        if (value == BindableProperty.UnsetValue)
        {
            value = _property.DefaultValue;
        }
        if (value != null && !_property.ReturnType.IsInstanceOfType(value))
        {
            try
            {
                value = TypeConversion.ConvertTo(value, _property.ReturnType);
            }
            catch (Exception)
            {
                value = _property.DefaultValue;
            }
        }
        _updatingTarget = true;
        try
        {
            _target.SetValueCore(_property, value, SetFlags.FromBinding);
        }
        finally
        {
            _updatingTarget = false;
        }
    }

    /// <summary>
    /// The target is updated on whichever thread raised the event. Xamarin.Forms moves the update
    /// to the main thread when it is raised elsewhere.
    /// </summary>
    private void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (!_applied)
        {
            return;
        }
        var name = e.PropertyName;
        var relevant = string.IsNullOrEmpty(name);
        foreach (var pair in _subscribed)
        {
            relevant |= pair.Key == sender && _parts[pair.Value].Matches(name);
        }
        if (!relevant)
        {
            return;
        }
        if (Mode == BindingMode.OneWayToSource)
        {
            Unsubscribe();
            Resolve(_binding.Source ?? _target.BindingContext, true);
            return;
        }
        Apply();
    }

    private void Unsubscribe()
    {
        foreach (var pair in _subscribed)
        {
            pair.Key.PropertyChanged -= OnSourcePropertyChanged;
        }
        _subscribed.Clear();
    }

    private sealed class PathPart
    {
        private string _name;
        private string _index;

        public static List<PathPart> Parse(string path)
        {
            var parts = new List<PathPart>();
            path = (path ?? "").Trim();
            if (path.Length == 0 || path == Binding.SelfPath)
            {
                return parts;
            }
            foreach (var segment in path.Split('.'))
            {
                var text = segment.Trim();
                var bracket = text.IndexOf('[');
                var name = bracket < 0 ? text : text.Substring(0, bracket);
                if (name.Length > 0)
                {
                    parts.Add(new PathPart { _name = name });
                }
                while (bracket >= 0)
                {
                    var close = text.IndexOf(']', bracket);
                    parts.Add(new PathPart { _index = text.Substring(bracket + 1, close - bracket - 1).Trim() });
                    bracket = text.IndexOf('[', close);
                }
            }
            return parts;
        }

        public bool Matches(string propertyName)
        {
            return _index != null
                ? propertyName == "Item[]" || propertyName == "Item" || propertyName.StartsWith("Item[", StringComparison.Ordinal)
                : propertyName == _name;
        }

        public bool TryGetValue(object owner, out object value)
        {
            value = null;
            if (_index == null)
            {
                var property = FindProperty(owner.GetType(), _name);
                if (property == null)
                {
                    return false;
                }
                value = property.GetValue(owner);
                return true;
            }
            if (owner is IList list && int.TryParse(_index, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i))
            {
                if (i < 0 || i >= list.Count)
                {
                    return false;
                }
                value = list[i];
                return true;
            }
            var indexer = FindIndexer(owner.GetType());
            if (indexer == null)
            {
                return false;
            }
            try
            {
                var key = TypeConversion.ConvertTo(_index, indexer.GetIndexParameters()[0].ParameterType);
                value = indexer.GetValue(owner, new[] { key });
                return true;
            }
            catch (Exception ex) when (ex is TargetInvocationException || ex is ArgumentException || ex is FormatException)
            {
                return false;
            }
        }

        public Type GetValueType(object owner)
        {
            if (_index == null)
            {
                return FindProperty(owner.GetType(), _name)?.PropertyType;
            }
            return FindIndexer(owner.GetType())?.PropertyType;
        }

        public void SetValue(object owner, object value)
        {
            if (_index == null)
            {
                var property = FindProperty(owner.GetType(), _name);
                if (property?.SetMethod != null)
                {
                    property.SetValue(owner, value);
                }
                return;
            }
            var indexer = FindIndexer(owner.GetType());
            if (indexer?.SetMethod != null)
            {
                indexer.SetValue(owner, value, new[] { TypeConversion.ConvertTo(_index, indexer.GetIndexParameters()[0].ParameterType) });
            }
        }

        private static PropertyInfo FindIndexer(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    if (p.GetIndexParameters().Length == 1)
                    {
                        return p;
                    }
                }
            }
            foreach (var iface in type.GetInterfaces())
            {
                foreach (var p in iface.GetProperties())
                {
                    if (p.GetIndexParameters().Length == 1)
                    {
                        return p;
                    }
                }
            }
            return null;
        }
    }

    internal static PropertyInfo FindProperty(Type type, string name)
    {
        for (var t = type; t != null; t = t.BaseType)
        {
            foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                if (p.Name == name && p.GetIndexParameters().Length == 0)
                {
                    return p;
                }
            }
        }
        if (type.IsInterface)
        {
            foreach (var iface in type.GetInterfaces())
            {
                var p = iface.GetProperty(name);
                if (p != null)
                {
                    return p;
                }
            }
        }
        return null;
    }
}
