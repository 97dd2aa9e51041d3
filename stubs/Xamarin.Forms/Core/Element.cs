// Stand-in of Xamarin.Forms (Element, name scopes, resources, effects, gestures): only the members Alrerel calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms;

public class ElementEventArgs : EventArgs
{
    public ElementEventArgs(Element element)
    {
        Element = element;
    }

    public Element Element { get; }
}

public interface IElementController
{
    void SetValueFromRenderer(BindableProperty property, object value);

    void SetValueFromRenderer(BindablePropertyKey propertyKey, object value);
}

// The logical tree: parent, children, inherited BindingContext and dynamic resources.
public abstract class Element : BindableObject, IElementController
{
    public static readonly BindableProperty AutomationIdProperty =
        BindableProperty.Create(nameof(AutomationId), typeof(string), typeof(Element), null);

    public static readonly BindableProperty ClassIdProperty =
        BindableProperty.Create(nameof(ClassId), typeof(string), typeof(Element), null);

    private readonly List<Element> _logicalChildren = new List<Element>();
    private Element _parent;
    private string _styleId;
    private ElementCollection<Effect> _effects;
    private IEffectControlProvider _effectControlProvider;

    public event EventHandler<ElementEventArgs> ChildAdded;

    public event EventHandler<ElementEventArgs> ChildRemoved;

    public event EventHandler<ElementEventArgs> DescendantAdded;

    public event EventHandler<ElementEventArgs> DescendantRemoved;

    public string AutomationId { get => (string)GetValue(AutomationIdProperty); set => SetValue(AutomationIdProperty, value); }

    public string ClassId { get => (string)GetValue(ClassIdProperty); set => SetValue(ClassIdProperty, value); }

    public string StyleId
    {
        get => _styleId;
        set
        {
            if (_styleId != value)
            {
                _styleId = value;
                OnPropertyChanged(nameof(StyleId));
            }
        }
    }

    public Element Parent
    {
        get => _parent;
        set
        {
            if (_parent == value)
            {
                return;
            }
            OnPropertyChanging(nameof(Parent));
            _parent = value;
            if (value != null)
            {
                SetInheritedBindingContext(this, value.BindingContext);
                ApplyDynamicResources(null);
            }
            OnParentSet();
            OnPropertyChanged(nameof(Parent));
        }
    }

    // Every child element: views, cells, pages, toolbar items, gesture recognizers.
    public IReadOnlyList<Element> LogicalChildren => _logicalChildren;

    public IList<Effect> Effects => _effects ?? (_effects = new ElementCollection<Effect>(e => e.Attach(this), e => e.Detach()));

    // The element's renderer: platform effects attach through it once it is there.
    public IEffectControlProvider EffectControlProvider
    {
        get => _effectControlProvider;
        // Unlike Xamarin.Forms, which detaches every effect from the old provider and then
        // attaches all of them to the new one, this stub never detaches anything. It only attaches
        // the effects that are not attached yet.
        set
        {
            _effectControlProvider = value;
            foreach (var effect in _effects?.Where(e => !e.IsAttached).ToList() ?? new List<Effect>())
            {
                effect.Attach(this);
            }
        }
    }

    internal virtual ResourceDictionary ResourcesOrNull => null;

    public object FindByName(string name)
    {
        for (Element e = this; e != null; e = e.Parent)
        {
            var scope = NameScope.GetNameScope(e);
            if (scope != null)
            {
                return scope.FindByName(name);
            }
        }
        return null;
    }

    public void SetDynamicResource(BindableProperty property, string key)
    {
        SetDynamicResourceKey(property, key);
        if (TryFindResource(key, out var value))
        {
            SetValueCore(property, value, SetFlags.FromDynamicResource);
        }
    }

    // Looks a resource up in this element, its ancestors and then the application.
    public bool TryFindResource(string key, out object value)
    {
        for (var e = this; e != null; e = e.Parent)
        {
            var resources = e.ResourcesOrNull;
            if (resources != null && resources.TryGetValue(key, out value))
            {
                return true;
            }
            if (e is Application)
            {
                value = null;
                return false;
            }
        }
        var app = Application.Current;
        if (app?.ResourcesOrNull != null && app.ResourcesOrNull.TryGetValue(key, out value))
        {
            return true;
        }
        value = null;
        return false;
    }

    public IEnumerable<Element> Descendants()
    {
        foreach (var child in _logicalChildren.ToArray())
        {
            yield return child;
            foreach (var descendant in child.Descendants())
            {
                yield return descendant;
            }
        }
    }

    void IElementController.SetValueFromRenderer(BindableProperty property, object value)
    {
        SetValueCore(property, value, SetFlags.FromRenderer);
    }

    void IElementController.SetValueFromRenderer(BindablePropertyKey propertyKey, object value)
    {
        SetValueCore(propertyKey.BindableProperty, value, SetFlags.FromRenderer);
    }

    protected virtual void OnParentSet()
    {
    }

    protected virtual void OnChildAdded(Element child)
    {
        child.Parent = this;
        ChildAdded?.Invoke(this, new ElementEventArgs(child));
        OnDescendantAdded(child);
        foreach (var descendant in child.Descendants())
        {
            OnDescendantAdded(descendant);
        }
    }

    protected virtual void OnChildRemoved(Element child, int oldLogicalIndex)
    {
        if (child.Parent == this)
        {
            child.Parent = null;
        }
        ChildRemoved?.Invoke(this, new ElementEventArgs(child));
        OnDescendantRemoved(child);
        foreach (var descendant in child.Descendants())
        {
            OnDescendantRemoved(descendant);
        }
    }

    protected override void OnBindingContextChanged()
    {
        foreach (var child in _logicalChildren.ToArray())
        {
            SetInheritedBindingContext(child, BindingContext);
        }
        base.OnBindingContextChanged();
    }

    internal void AddLogicalChild(Element child)
    {
        if (child == null || _logicalChildren.Contains(child))
        {
            return;
        }
        _logicalChildren.Add(child);
        OnChildAdded(child);
    }

    internal void RemoveLogicalChild(Element child)
    {
        var index = child == null ? -1 : _logicalChildren.IndexOf(child);
        if (index < 0)
        {
            return;
        }
        _logicalChildren.RemoveAt(index);
        OnChildRemoved(child, index);
    }

    internal void ReplaceLogicalChild(Element oldChild, Element newChild)
    {
        RemoveLogicalChild(oldChild);
        AddLogicalChild(newChild);
    }

    // Re-resolves dynamic resources (all, or only the given keys) here and below.
    internal void ApplyDynamicResources(ICollection<string> keys)
    {
        foreach (var pair in DynamicResources.ToList())
        {
            if ((keys == null || keys.Contains(pair.Value)) && TryFindResource(pair.Value, out var value))
            {
                SetValueCore(pair.Key, value, SetFlags.FromDynamicResource);
            }
        }
        foreach (var child in _logicalChildren.ToArray())
        {
            child.ApplyDynamicResources(keys);
        }
    }

    private void OnDescendantAdded(Element descendant)
    {
        DescendantAdded?.Invoke(this, new ElementEventArgs(descendant));
        _parent?.OnDescendantAdded(descendant);
    }

    private void OnDescendantRemoved(Element descendant)
    {
        DescendantRemoved?.Invoke(this, new ElementEventArgs(descendant));
        _parent?.OnDescendantRemoved(descendant);
    }
}

// A collection that tells its owner about each item added and removed.
public class ElementCollection<T> : ObservableCollection<T>
{
    private readonly Action<T> _added;
    private readonly Action<T> _removed;

    internal ElementCollection(Action<T> added, Action<T> removed)
    {
        _added = added;
        _removed = removed;
    }

    internal static ElementCollection<T> Logical(Element owner)
    {
        return new ElementCollection<T>(i => owner.AddLogicalChild(i as Element), i => owner.RemoveLogicalChild(i as Element));
    }

    protected override void InsertItem(int index, T item)
    {
        base.InsertItem(index, item);
        _added?.Invoke(item);
    }

    protected override void RemoveItem(int index)
    {
        var item = this[index];
        base.RemoveItem(index);
        _removed?.Invoke(item);
    }

    protected override void SetItem(int index, T item)
    {
        var old = this[index];
        base.SetItem(index, item);
        _removed?.Invoke(old);
        _added?.Invoke(item);
    }

    protected override void ClearItems()
    {
        var items = this.ToList();
        base.ClearItems();
        foreach (var item in items)
        {
            _removed?.Invoke(item);
        }
    }
}

public interface INameScope
{
    object FindByName(string name);

    void RegisterName(string name, object scopedElement);

    void UnregisterName(string name);
}

public class NameScope : INameScope
{
    public static readonly BindableProperty NameScopeProperty =
        BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), null);

    private readonly Dictionary<string, object> _names = new Dictionary<string, object>();

    internal INameScope ParentScope { get; set; }

    public static INameScope GetNameScope(BindableObject bindable)
    {
        return (INameScope)bindable.GetValue(NameScopeProperty);
    }

    public static void SetNameScope(BindableObject bindable, INameScope value)
    {
        bindable.SetValue(NameScopeProperty, value);
    }

    public object FindByName(string name)
    {
        return _names.TryGetValue(name, out var value) ? value : ParentScope?.FindByName(name);
    }

    public void RegisterName(string name, object scopedElement)
    {
        if (_names.ContainsKey(name))
        {
            throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope");
        }
        _names[name] = scopedElement;
    }

    public void UnregisterName(string name)
    {
        _names.Remove(name);
    }
}

public static class NameScopeExtensions
{
    public static T FindByName<T>(this Element element, string name)
    {
        var value = element.FindByName(name);
        return value is T typed ? typed : default(T);
    }
}

// Resources by key, with merged dictionaries; owners hear about changes so dynamic resources follow them.
public class ResourceDictionary : IEnumerable<KeyValuePair<string, object>>
{
    private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
    private readonly ObservableCollection<ResourceDictionary> _merged = new ObservableCollection<ResourceDictionary>();

    public ResourceDictionary()
    {
        _merged.CollectionChanged += (s, e) =>
        {
            foreach (ResourceDictionary added in e.NewItems ?? new ResourceDictionary[0])
            {
                added.ValuesChanged += OnMergedValuesChanged;
                OnMergedValuesChanged(added.AllKeys.ToList());
            }
            foreach (ResourceDictionary removed in e.OldItems ?? new ResourceDictionary[0])
            {
                removed.ValuesChanged -= OnMergedValuesChanged;
                OnMergedValuesChanged(removed.AllKeys.ToList());
            }
        };
    }

    internal event Action<ICollection<string>> ValuesChanged;

    public ICollection<ResourceDictionary> MergedDictionaries => _merged;

    public int Count => _values.Count;

    public ICollection<string> Keys => _values.Keys;

    public ICollection<object> Values => _values.Values;

    internal IEnumerable<string> AllKeys => _values.Keys.Concat(_merged.SelectMany(m => m.AllKeys)).Distinct();

    public object this[string key]
    {
        get
        {
            if (TryGetValue(key, out var value))
            {
                return value;
            }
            throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
        }
        set
        {
            _values[key] = value;
            ValuesChanged?.Invoke(new[] { key });
        }
    }

    public void Add(string key, object value)
    {
        if (_values.ContainsKey(key))
        {
            throw new ArgumentException($"A resource with the key '{key}' is already present in the ResourceDictionary.");
        }
        _values.Add(key, value);
        ValuesChanged?.Invoke(new[] { key });
    }

    public void Add(Style style)
    {
        Add(style.TargetType.FullName, style);
    }

    public bool Remove(string key)
    {
        var removed = _values.Remove(key);
        if (removed)
        {
            ValuesChanged?.Invoke(new[] { key });
        }
        return removed;
    }

    public void Clear()
    {
        var keys = _values.Keys.ToList();
        _values.Clear();
        ValuesChanged?.Invoke(keys);
    }

    public bool ContainsKey(string key)
    {
        return TryGetValue(key, out _);
    }

    public bool TryGetValue(string key, out object value)
    {
        if (key != null && _values.TryGetValue(key, out value))
        {
            return true;
        }
        for (var i = _merged.Count - 1; i >= 0; i--)
        {
            if (_merged[i].TryGetValue(key, out value))
            {
                return true;
            }
        }
        value = null;
        return false;
    }

    public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
    {
        return _values.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    private void OnMergedValuesChanged(ICollection<string> keys)
    {
        ValuesChanged?.Invoke(keys);
    }
}

public abstract class Effect
{
    internal Effect()
    {
    }

    public string ResolveId { get; internal set; }

    public Element Element { get; private set; }

    public bool IsAttached { get; private set; }

    // An effect exported by the platform assembly as [ResolutionGroupName] + "." + [ExportEffect] name, else one that does nothing.
    public static Effect Resolve(string name)
    {
        var type = AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(a => a.GetCustomAttributes(typeof(ExportEffectAttribute), false).Cast<ExportEffectAttribute>()
                .Select(e => (Name: a.GetCustomAttributes(typeof(ResolutionGroupNameAttribute), false).Cast<ResolutionGroupNameAttribute>().FirstOrDefault()?.ShortName + "." + e.Id, e.Type)))
            .FirstOrDefault(e => e.Name == name).Type;
        var effect = type == null ? new NullEffect() : (Effect)Activator.CreateInstance(type);
        effect.ResolveId = name;
        return effect;
    }

    protected virtual void OnAttached()
    {
    }

    protected virtual void OnDetached()
    {
    }

    internal void Attach(Element element)
    {
        Element = element;
        if (element.EffectControlProvider != null)
        {
            element.EffectControlProvider.RegisterEffect(this);
        }
        else if (this is IPlatformEffect)
        {
            return;
        }
        IsAttached = true;
        OnAttached();
    }

    internal void Detach()
    {
        if (IsAttached)
        {
            OnDetached();
        }
        IsAttached = false;
        Element = null;
    }

    private sealed class NullEffect : Effect
    {
    }
}

internal interface IPlatformEffect
{
}

// An effect of the platform: it works on the element's native views, which its renderer hands it.
public abstract class PlatformEffect<TContainer, TControl> : Effect, IPlatformEffect where TContainer : class where TControl : class
{
    public TContainer Container { get; protected set; }

    public TControl Control { get; protected set; }
}

public interface IEffectControlProvider
{
    void RegisterEffect(Effect effect);
}

[AttributeUsage(AttributeTargets.Assembly)]
public sealed class ResolutionGroupNameAttribute : Attribute
{
    public ResolutionGroupNameAttribute(string shortName)
    {
        ShortName = shortName;
    }

    public string ShortName { get; }
}

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
public sealed class ExportEffectAttribute : Attribute
{
    public ExportEffectAttribute(Type effectType, string uniqueName)
    {
        Type = effectType;
        Id = uniqueName;
    }

    internal Type Type { get; }

    internal string Id { get; }
}

public class RoutingEffect : Effect
{
    protected RoutingEffect(string effectId)
    {
        ResolveId = effectId;
    }
}

public interface IGestureRecognizer : System.ComponentModel.INotifyPropertyChanged
{
}

public class GestureRecognizer : Element, IGestureRecognizer
{
}

public class TappedEventArgs : EventArgs
{
    public TappedEventArgs(object parameter)
    {
        Parameter = parameter;
    }

    public object Parameter { get; }
}

public class TapGestureRecognizer : GestureRecognizer
{
    public static readonly BindableProperty CommandProperty =
        BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer), null);

    public static readonly BindableProperty CommandParameterProperty =
        BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TapGestureRecognizer), null);

    public static readonly BindableProperty NumberOfTapsRequiredProperty =
        BindableProperty.Create(nameof(NumberOfTapsRequired), typeof(int), typeof(TapGestureRecognizer), 1);

    public event EventHandler Tapped;

    public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

    public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

    public int NumberOfTapsRequired { get => (int)GetValue(NumberOfTapsRequiredProperty); set => SetValue(NumberOfTapsRequiredProperty, value); }

    // What the platform does when the user taps the view this recognizer is on.
    public void SendTapped(View sender)
    {
        var parameter = CommandParameter;
        if (Command != null && Command.CanExecute(parameter))
        {
            Command.Execute(parameter);
        }
        Tapped?.Invoke(sender, new TappedEventArgs(parameter));
    }
}
