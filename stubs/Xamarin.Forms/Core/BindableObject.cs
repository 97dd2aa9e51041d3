// Stand-in of Xamarin.Forms (BindableObject, BindableProperty): only the members Alrerel calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms;

public enum BindingMode
{
    Default,
    TwoWay,
    OneWay,
    OneWayToSource,
    OneTime
}

public interface IValueConverter
{
    object Convert(object value, Type targetType, object parameter, CultureInfo culture);

    object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
}

public sealed class BindablePropertyKey
{
    internal BindablePropertyKey(BindableProperty property)
    {
        BindableProperty = property;
    }

    public BindableProperty BindableProperty { get; }
}

public sealed class BindableProperty
{
    public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

    public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);

    public delegate object CoerceValueDelegate(BindableObject bindable, object value);

    public delegate bool ValidateValueDelegate(BindableObject bindable, object value);

    public delegate object CreateDefaultValueDelegate(BindableObject bindable);

    public static readonly object UnsetValue = new object();

    private BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue,
        BindingMode defaultBindingMode, ValidateValueDelegate validateValue, BindingPropertyChangedDelegate propertyChanged,
        BindingPropertyChangingDelegate propertyChanging, CoerceValueDelegate coerceValue,
        CreateDefaultValueDelegate defaultValueCreator, bool isReadOnly, bool isAttached)
    {
        PropertyName = propertyName ?? throw new ArgumentNullException(nameof(propertyName));
        ReturnType = returnType ?? throw new ArgumentNullException(nameof(returnType));
        // A null declaringType is accepted here, and ToString then prints "?" in its place;
        // Xamarin.Forms throws ArgumentNullException for a null declaringType.
        DeclaringType = declaringType;
        if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
        {
            defaultValue = Activator.CreateInstance(returnType);
        }
        else if (defaultValue != null && !returnType.IsInstanceOfType(defaultValue))
        {
            defaultValue = TypeConversion.ConvertTo(defaultValue, returnType);
        }
        DefaultValue = defaultValue;
        DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode;
        ValidateValue = validateValue;
        PropertyChanged = propertyChanged;
        PropertyChanging = propertyChanging;
        CoerceValue = coerceValue;
        DefaultValueCreator = defaultValueCreator;
        IsReadOnly = isReadOnly;
        IsAttached = isAttached;
    }

    public string PropertyName { get; }

    public Type ReturnType { get; }

    public Type DeclaringType { get; }

    public object DefaultValue { get; }

    public BindingMode DefaultBindingMode { get; }

    public bool IsReadOnly { get; }

    internal bool IsAttached { get; }

    internal ValidateValueDelegate ValidateValue { get; }

    internal BindingPropertyChangedDelegate PropertyChanged { get; }

    internal BindingPropertyChangingDelegate PropertyChanging { get; }

    internal CoerceValueDelegate CoerceValue { get; }

    internal CreateDefaultValueDelegate DefaultValueCreator { get; }

    public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
        BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
        BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
        CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
    {
        return new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue,
            propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false, false);
    }

    public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
        BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
        BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
        CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
    {
        return new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue,
            propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false, true);
    }

    public static BindablePropertyKey CreateReadOnly(string propertyName, Type returnType, Type declaringType, object defaultValue,
        BindingMode defaultBindingMode = BindingMode.OneWayToSource, ValidateValueDelegate validateValue = null,
        BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
        CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
    {
        return new BindablePropertyKey(new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode,
            validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, true, false));
    }

    public override string ToString()
    {
        return (DeclaringType?.Name ?? "?") + "." + PropertyName;
    }
}

[Flags]
internal enum SetFlags
{
    None = 0,
    FromBinding = 1,
    FromStyle = 2,
    FromTrigger = 4,
    FromDynamicResource = 8,
    FromRenderer = 16,
    Inherited = 32,
    Coerced = 64
}

// Holds property values, raises PropertyChanged for every change, owns the property's binding and dynamic resource.
public abstract class BindableObject : INotifyPropertyChanged
{
    public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object),
        typeof(BindableObject), null, propertyChanged: (b, o, n) => b.OnBindingContextPropertyChanged());

    private readonly Dictionary<BindableProperty, Slot> _values = new Dictionary<BindableProperty, Slot>();

    public event PropertyChangedEventHandler PropertyChanged;

    public event PropertyChangingEventHandler PropertyChanging;

    public event EventHandler BindingContextChanged;

    public object BindingContext { get => GetValue(BindingContextProperty); set => SetValue(BindingContextProperty, value); }

    public object GetValue(BindableProperty property)
    {
        if (property == null)
        {
            throw new ArgumentNullException(nameof(property));
        }
        if (_values.TryGetValue(property, out var slot) && slot.HasValue)
        {
            return slot.Value;
        }
        if (property.DefaultValueCreator != null)
        {
            slot = GetSlot(property);
            slot.Value = property.DefaultValueCreator(this);
            slot.Original = slot.Value;
            slot.HasValue = true;
            return slot.Value;
        }
        return property.DefaultValue;
    }

    public void SetValue(BindableProperty property, object value)
    {
        if (property == null)
        {
            throw new ArgumentNullException(nameof(property));
        }
        if (property.IsReadOnly)
        {
            throw new InvalidOperationException($"The BindableProperty \"{property.PropertyName}\" is readonly.");
        }
        SetValueCore(property, value, SetFlags.None);
    }

    public void SetValue(BindablePropertyKey propertyKey, object value)
    {
        // A null key ends in a NullReferenceException in this stub; Xamarin.Forms checks the key
        // and throws ArgumentNullException.
        SetValueCore(propertyKey.BindableProperty, value, SetFlags.None);
    }

    public void ClearValue(BindableProperty property)
    {
        // A null property ends in a NullReferenceException in this stub, unlike Xamarin.Forms,
        // which throws ArgumentNullException.
        if (property.IsReadOnly)
        {
            throw new InvalidOperationException($"The BindableProperty \"{property.PropertyName}\" is readonly.");
        }
        ClearValueCore(property);
    }

    public void ClearValue(BindablePropertyKey propertyKey)
    {
        // A null key ends in a NullReferenceException here; Xamarin.Forms throws
        // ArgumentNullException.
        ClearValueCore(propertyKey.BindableProperty);
    }

    public bool IsSet(BindableProperty property)
    {
        // Values given by a style, trigger, dynamic resource or inheritance count as unset here,
        // and a value made by defaultValueCreator counts as set. In Xamarin.Forms any given value
        // counts as set, and a created default does not.
        return _values.TryGetValue(property, out var slot) && slot.HasValue && slot.Source == SetFlags.None;
    }

    public void SetBinding(BindableProperty targetProperty, BindingBase binding)
    {
        if (binding == null)
        {
            throw new ArgumentNullException(nameof(binding));
        }
        RemoveBinding(targetProperty);
        var slot = GetSlot(targetProperty);
        slot.DynamicResourceKey = null;
        slot.Binding = new BindingExpression(this, targetProperty, binding);
        slot.Binding.Apply();
    }

    public void RemoveBinding(BindableProperty property)
    {
        if (_values.TryGetValue(property, out var slot) && slot.Binding != null)
        {
            slot.Binding.Unapply();
            slot.Binding = null;
        }
    }

    public void UnapplyBindings()
    {
        foreach (var slot in _values.Values)
        {
            slot.Binding?.Unapply();
        }
    }

    protected void ApplyBindings()
    {
        foreach (var slot in new List<Slot>(_values.Values))
        {
            if (slot.Binding != null && slot.Property != BindingContextProperty)
            {
                slot.Binding.Apply();
            }
        }
    }

    public static void SetInheritedBindingContext(BindableObject bindable, object value)
    {
        if (bindable._values.TryGetValue(BindingContextProperty, out var slot) && slot.HasValue
            && (slot.Source & SetFlags.Inherited) == 0)
        {
            return;
        }
        bindable.SetValueCore(BindingContextProperty, value, SetFlags.Inherited);
    }

    protected virtual void OnBindingContextChanged()
    {
        BindingContextChanged?.Invoke(this, EventArgs.Empty);
    }

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null)
    {
        PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
    }

    // Re-runs the property's coerceValue callback on the value last asked for.
    protected void CoerceValue(BindableProperty property)
    {
        var hasValue = _values.TryGetValue(property, out var slot) && slot.HasValue;
        var source = hasValue ? slot.Source : SetFlags.Coerced;
        SetValueCore(property, hasValue ? slot.Original : GetValue(property), SetFlags.FromRenderer);
        GetSlot(property).Source = source;
    }

    internal bool IsSetBy(BindableProperty property, SetFlags source)
    {
        return _values.TryGetValue(property, out var slot) && slot.HasValue && (slot.Source & source) != 0;
    }

    internal bool HasLocalValueOrBinding(BindableProperty property)
    {
        return _values.TryGetValue(property, out var slot)
            && (slot.Binding != null || slot.DynamicResourceKey != null || (slot.HasValue && slot.Source == SetFlags.None));
    }

    internal IEnumerable<KeyValuePair<BindableProperty, string>> DynamicResources
    {
        get
        {
            foreach (var slot in _values.Values)
            {
                if (slot.DynamicResourceKey != null)
                {
                    yield return new KeyValuePair<BindableProperty, string>(slot.Property, slot.DynamicResourceKey);
                }
            }
        }
    }

    internal void SetDynamicResourceKey(BindableProperty property, string key)
    {
        RemoveBinding(property);
        GetSlot(property).DynamicResourceKey = key;
    }

    internal void SetValueCore(BindableProperty property, object value, SetFlags flags)
    {
        var slot = GetSlot(property);
        if ((flags & (SetFlags.FromBinding | SetFlags.FromStyle | SetFlags.FromTrigger | SetFlags.FromDynamicResource
            | SetFlags.FromRenderer | SetFlags.Inherited)) == 0)
        {
            // a plain SetValue replaces one-way bindings and dynamic resources, as Xamarin.Forms does
            slot.DynamicResourceKey = null;
            if (slot.Binding != null && slot.Binding.Mode != BindingMode.TwoWay && slot.Binding.Mode != BindingMode.OneWayToSource)
            {
                RemoveBinding(property);
            }
        }
        if (value == BindableProperty.UnsetValue)
        {
            ClearValueCore(property);
            return;
        }
        value = ConvertValue(property, value);
        if (property.ValidateValue != null && !property.ValidateValue(this, value))
        {
            throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
        }
        var original = value;
        if (property.CoerceValue != null)
        {
            value = property.CoerceValue(this, value);
        }
        var oldValue = GetValue(property);
        slot.Original = original;
        if ((flags & SetFlags.FromRenderer) == 0)
        {
            slot.Source = flags & (SetFlags.FromStyle | SetFlags.FromTrigger | SetFlags.FromDynamicResource | SetFlags.Inherited);
        }
        if (slot.HasValue && Equals(oldValue, value))
        {
            return;
        }
        property.PropertyChanging?.Invoke(this, oldValue, value);
        OnPropertyChanging(property.PropertyName);
        slot.Value = value;
        slot.HasValue = true;
        if (Equals(oldValue, value))
        {
            return;
        }
        // As Xamarin.Forms: a two-way binding's source first, then PropertyChanged, then the property's own callback.
        if ((flags & SetFlags.FromBinding) == 0)
        {
            slot.Binding?.OnTargetChanged();
        }
        OnPropertyChanged(property.PropertyName);
        property.PropertyChanged?.Invoke(this, oldValue, value);
    }

    private void ClearValueCore(BindableProperty property)
    {
        if (!_values.TryGetValue(property, out var slot) || !slot.HasValue)
        {
            return;
        }
        var oldValue = slot.Value;
        // PropertyChanging is raised here even when the default equals the old value, and the
        // callback receives DefaultValue even where defaultValueCreator will supply the new value.
        // Xamarin.Forms raises it only for a real change and passes the value that is actually
        // restored.
        property.PropertyChanging?.Invoke(this, oldValue, property.DefaultValue);
        OnPropertyChanging(property.PropertyName);
        slot.HasValue = false;
        slot.Value = null;
        slot.Source = SetFlags.None;
        var newValue = GetValue(property);
        if (!Equals(oldValue, newValue))
        {
            // The property's own callback runs before PropertyChanged in this stub, which is the
            // reverse of SetValueCore. Xamarin.Forms raises PropertyChanged first when clearing as
            // well.
            property.PropertyChanged?.Invoke(this, oldValue, newValue);
            OnPropertyChanged(property.PropertyName);
        }
    }

    private object ConvertValue(BindableProperty property, object value)
    {
        if (value == null)
        {
            // Null for a non-nullable value type is replaced by the default value here.
            // Xamarin.Forms rejects it and throws ArgumentException.
            return property.ReturnType.IsValueType && Nullable.GetUnderlyingType(property.ReturnType) == null
                ? property.DefaultValue
                : null;
        }
        if (property.ReturnType.IsInstanceOfType(value))
        {
            return value;
        }
        try
        {
            return TypeConversion.ConvertTo(value, property.ReturnType);
        }
        catch (Exception ex)
        {
            throw new ArgumentException($"Value \"{value}\" ({value.GetType().Name}) is an invalid value for {property}", ex);
        }
    }

    private void OnBindingContextPropertyChanged()
    {
        ApplyBindings();
        OnBindingContextChanged();
    }

    private Slot GetSlot(BindableProperty property)
    {
        if (!_values.TryGetValue(property, out var slot))
        {
            slot = new Slot { Property = property };
            _values[property] = slot;
        }
        return slot;
    }

    private sealed class Slot
    {
        public BindableProperty Property;
        public object Value;
        public object Original;
        public bool HasValue;
        public SetFlags Source;
        public BindingExpression Binding;
        public string DynamicResourceKey;
    }
}

public static class BindableObjectExtensions
{
    public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path,
        BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null)
    {
        self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
    }
}

// Converts values between the types a XAML attribute, a binding or a setter delivers and a property's type.
internal static class TypeConversion
{
    public static object ConvertTo(object value, Type targetType)
    {
        if (value == null || targetType == null || targetType == typeof(object) || targetType.IsInstanceOfType(value))
        {
            return value;
        }
        var underlying = Nullable.GetUnderlyingType(targetType);
        if (underlying != null)
        {
            return ConvertTo(value, underlying);
        }
        if (targetType == typeof(string))
        {
            return string.Format(CultureInfo.CurrentCulture, "{0}", value);
        }
        if (value is string text)
        {
            return FromString(text, targetType);
        }
        var implicitOperator = FindImplicit(value.GetType(), targetType);
        if (implicitOperator != null)
        {
            return implicitOperator.Invoke(null, new[] { value });
        }
        if (targetType.IsEnum)
        {
            return Enum.ToObject(targetType, value);
        }
        if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(targetType))
        {
            return System.Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
        }
        throw new InvalidCastException($"Cannot convert {value.GetType().Name} to {targetType.Name}");
    }

    public static object FromString(string text, Type targetType)
    {
        var value = text.Trim();
        var underlying = Nullable.GetUnderlyingType(targetType);
        if (underlying != null)
        {
            return value.Length == 0 ? null : FromString(value, underlying);
        }
        if (targetType == typeof(string) || targetType == typeof(object))
        {
            return text;
        }
        if (targetType.IsEnum)
        {
            return Enum.Parse(targetType, value, true);
        }
        if (targetType == typeof(bool))
        {
            return bool.Parse(value);
        }
        if (targetType == typeof(double))
        {
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
            {
                return number;
            }
            if (Enum.TryParse<NamedSize>(value, true, out var named))
            {
                return Device.GetNamedSize(named, typeof(Label));
            }
        }
        if (targetType == typeof(Color))
        {
            return Color.Parse(value);
        }
        if (targetType == typeof(Thickness))
        {
            return Thickness.Parse(value);
        }
        if (targetType == typeof(LayoutOptions))
        {
            return LayoutOptions.Parse(value);
        }
        if (targetType == typeof(GridLength))
        {
            return GridLength.Parse(value);
        }
        if (targetType == typeof(CornerRadius))
        {
            return CornerRadius.Parse(value);
        }
        if (targetType == typeof(Keyboard) || targetType == typeof(Easing))
        {
            var member = targetType.GetProperty(value) ?? (System.Reflection.MemberInfo)targetType.GetField(value);
            return member is System.Reflection.PropertyInfo p ? p.GetValue(null)
                : member is System.Reflection.FieldInfo f ? f.GetValue(null)
                : throw new FormatException($"\"{value}\" is not a known {targetType.Name}");
        }
        if (targetType == typeof(TimeSpan))
        {
            return TimeSpan.Parse(value, CultureInfo.InvariantCulture);
        }
        if (targetType == typeof(Uri))
        {
            return new Uri(value, UriKind.RelativeOrAbsolute);
        }
        var implicitOperator = FindImplicit(typeof(string), targetType);
        if (implicitOperator != null)
        {
            return implicitOperator.Invoke(null, new object[] { value });
        }
        if (typeof(IConvertible).IsAssignableFrom(targetType))
        {
            return System.Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
        }
        throw new FormatException($"Cannot convert \"{text}\" to {targetType.Name}");
    }

    private static System.Reflection.MethodInfo FindImplicit(Type from, Type to)
    {
        foreach (var type in new[] { to, from })
        {
            foreach (var method in type.GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
            {
                if (method.Name == "op_Implicit" && method.ReturnType == to)
                {
                    var parameters = method.GetParameters();
                    if (parameters.Length == 1 && parameters[0].ParameterType.IsAssignableFrom(from))
                    {
                        return method;
                    }
                }
            }
        }
        return null;
    }
}
