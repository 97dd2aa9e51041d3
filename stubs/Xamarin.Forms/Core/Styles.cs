// Stand-in of Xamarin.Forms (Style, Setter, triggers, behaviors): only the members Alrerel calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms;

// What {DynamicResource key} gives where no bindable property takes it at once (e.g. a Setter's Value).
internal sealed class DynamicResourceValue
{
    public DynamicResourceValue(string key)
    {
        Key = key;
    }

    public string Key { get; }
}

[ContentProperty("Value")]
public sealed class Setter
{
    public BindableProperty Property { get; set; }

    public object Value { get; set; }

    /// <summary>
    /// A DynamicResourceValue is looked up only once, when the setter is applied. Later changes to
    /// that resource are not followed, and a key that is not found leaves the property untouched.
    /// Xamarin.Forms instead sets a dynamic resource on the target, which keeps tracking the key.
    /// </summary>
    internal void Apply(BindableObject target, SetFlags flags)
    {
        var value = Value;
        if (value is DynamicResourceValue dynamic)
        {
            if (!(target is Element element) || !element.TryFindResource(dynamic.Key, out value))
            {
                return;
            }
        }
        target.SetValueCore(Property, value, flags);
    }
}

[ContentProperty("Setters")]
public sealed class Style
{
    private readonly ConditionalWeakTable<BindableObject, List<BindableProperty>> _applied =
        new ConditionalWeakTable<BindableObject, List<BindableProperty>>();

    public Style(Type targetType)
    {
        TargetType = targetType ?? throw new ArgumentNullException(nameof(targetType));
    }

    public Type TargetType { get; }

    public IList<Setter> Setters { get; } = new List<Setter>();

    public IList<TriggerBase> Triggers { get; } = new List<TriggerBase>();

    public Style BasedOn { get; set; }

    /// <summary>
    /// This stub never reads this property, so a base style named here is not resolved. In
    /// Xamarin.Forms, this key sets the base style from a dynamic resource.
    /// </summary>
    public string BaseResourceKey { get; set; }

    public bool ApplyToDerivedTypes { get; set; }

    public bool CanCascade { get; set; }

    internal void Apply(BindableObject target)
    {
        var applied = new List<BindableProperty>();
        var chain = new List<Style>();
        for (var style = this; style != null; style = style.BasedOn)
        {
            chain.Insert(0, style);
        }
        foreach (var setter in chain.SelectMany(s => s.Setters))
        {
            if (setter.Property != null && !target.HasLocalValueOrBinding(setter.Property))
            {
                setter.Apply(target, SetFlags.FromStyle);
                applied.Add(setter.Property);
            }
        }
        _applied.AddOrUpdate(target, applied);
        foreach (var trigger in chain.SelectMany(s => s.Triggers))
        {
            trigger.AttachTo(target);
        }
    }

    internal void Unapply(BindableObject target)
    {
        for (var style = this; style != null; style = style.BasedOn)
        {
            foreach (var trigger in style.Triggers)
            {
                trigger.DetachFrom(target);
            }
        }
        if (_applied.TryGetValue(target, out var applied))
        {
            foreach (var property in applied.Where(p => target.IsSetBy(p, SetFlags.FromStyle)))
            {
                target.SetValueCore(property, BindableProperty.UnsetValue, SetFlags.FromStyle);
            }
            _applied.Remove(target);
        }
    }
}

public abstract class Condition
{
    public object Value { get; set; }

    internal abstract ConditionWatcher Watch(BindableObject target, Action changed);
}

public sealed class BindingCondition : Condition
{
    public BindingBase Binding { get; set; }

    internal override ConditionWatcher Watch(BindableObject target, Action changed)
    {
        return new BindingWatcher(target, Binding, Value, changed);
    }
}

public sealed class PropertyCondition : Condition
{
    public BindableProperty Property { get; set; }

    internal override ConditionWatcher Watch(BindableObject target, Action changed)
    {
        return new PropertyWatcher(target, Property, Value, changed);
    }
}

internal abstract class ConditionWatcher : IDisposable
{
    private readonly object _expected;

    protected ConditionWatcher(object expected)
    {
        _expected = expected;
    }

    public bool IsTrue => Matches(Current, _expected);

    protected abstract object Current { get; }

    public abstract void Dispose();

    internal static bool Matches(object current, object expected)
    {
        if (Equals(current, expected))
        {
            return true;
        }
        if (current == null || expected == null)
        {
            return false;
        }
        try
        {
            return Equals(current, TypeConversion.ConvertTo(expected, current.GetType()));
        }
        catch (Exception)
        {
            return false;
        }
    }
}

internal sealed class PropertyWatcher : ConditionWatcher
{
    private readonly BindableObject _target;
    private readonly BindableProperty _property;
    private readonly Action _changed;

    public PropertyWatcher(BindableObject target, BindableProperty property, object expected, Action changed)
        : base(expected)
    {
        _target = target;
        _property = property;
        _changed = changed;
        target.PropertyChanged += OnPropertyChanged;
    }

    protected override object Current => _target.GetValue(_property);

    public override void Dispose()
    {
        _target.PropertyChanged -= OnPropertyChanged;
    }

    private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == _property.PropertyName)
        {
            _changed();
        }
    }
}

internal sealed class BindingWatcher : ConditionWatcher
{
    private static readonly BindableProperty ValueProperty =
        BindableProperty.Create("Value", typeof(object), typeof(BindingWatcher), null);

    private readonly BindableObject _target;
    private readonly Probe _probe = new Probe();

    public BindingWatcher(BindableObject target, BindingBase binding, object expected, Action changed)
        : base(expected)
    {
        _target = target;
        _probe.BindingContext = target.BindingContext;
        _probe.SetBinding(ValueProperty, binding);
        _probe.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == "Value")
            {
                changed();
            }
        };
        target.BindingContextChanged += OnBindingContextChanged;
    }

    protected override object Current => _probe.GetValue(ValueProperty);

    public override void Dispose()
    {
        _target.BindingContextChanged -= OnBindingContextChanged;
        _probe.UnapplyBindings();
    }

    private void OnBindingContextChanged(object sender, EventArgs e)
    {
        _probe.BindingContext = _target.BindingContext;
    }

    private sealed class Probe : BindableObject
    {
    }
}

// Applies its setters while its conditions hold on an element, and puts the old values back after.
public abstract class TriggerBase : BindableObject
{
    private readonly Dictionary<BindableObject, Instance> _instances = new Dictionary<BindableObject, Instance>();

    internal TriggerBase(Type targetType)
    {
        TargetType = targetType;
    }

    public Type TargetType { get; }

    public IList<Setter> Setters { get; } = new List<Setter>();

    public bool IsSealed { get; private set; }

    internal abstract IEnumerable<ConditionWatcher> Watch(BindableObject target, Action changed);

    internal void AttachTo(BindableObject target)
    {
        if (_instances.ContainsKey(target))
        {
            return;
        }
        // This is only a flag here. Setters stays an ordinary list that can still be changed after
        // the trigger is attached, whereas Xamarin.Forms throws when a sealed trigger's setters
        // are changed.
        IsSealed = true;
        var instance = new Instance(this, target);
        _instances[target] = instance;
        instance.Evaluate();
    }

    internal void DetachFrom(BindableObject target)
    {
        if (_instances.TryGetValue(target, out var instance))
        {
            _instances.Remove(target);
            instance.Dispose();
        }
    }

    private sealed class Instance : IDisposable
    {
        private readonly TriggerBase _trigger;
        private readonly BindableObject _target;
        private readonly List<ConditionWatcher> _watchers;
        private readonly List<KeyValuePair<BindableProperty, object>> _saved = new List<KeyValuePair<BindableProperty, object>>();
        private bool _active;

        public Instance(TriggerBase trigger, BindableObject target)
        {
            _trigger = trigger;
            _target = target;
            _watchers = trigger.Watch(target, Evaluate).ToList();
        }

        public void Evaluate()
        {
            var active = _watchers.All(w => w.IsTrue);
            if (active == _active)
            {
                return;
            }
            _active = active;
            if (active)
            {
                foreach (var setter in _trigger.Setters)
                {
                    _saved.Add(new KeyValuePair<BindableProperty, object>(setter.Property, _target.GetValue(setter.Property)));
                    setter.Apply(_target, SetFlags.FromTrigger);
                }
            }
            else
            {
                Revert();
            }
        }

        public void Dispose()
        {
            _watchers.ForEach(w => w.Dispose());
            if (_active)
            {
                Revert();
            }
        }

        private void Revert()
        {
            for (var i = _saved.Count - 1; i >= 0; i--)
            {
                _target.SetValueCore(_saved[i].Key, _saved[i].Value, SetFlags.FromTrigger);
            }
            _saved.Clear();
        }
    }
}

[ContentProperty("Setters")]
public sealed class Trigger : TriggerBase
{
    public Trigger(Type targetType)
        : base(targetType)
    {
    }

    public BindableProperty Property { get; set; }

    public object Value { get; set; }

    internal override IEnumerable<ConditionWatcher> Watch(BindableObject target, Action changed)
    {
        yield return new PropertyWatcher(target, Property, Value, changed);
    }
}

[ContentProperty("Setters")]
public sealed class DataTrigger : TriggerBase
{
    public DataTrigger(Type targetType)
        : base(targetType)
    {
    }

    public BindingBase Binding { get; set; }

    public object Value { get; set; }

    internal override IEnumerable<ConditionWatcher> Watch(BindableObject target, Action changed)
    {
        yield return new BindingWatcher(target, Binding, Value, changed);
    }
}

[ContentProperty("Setters")]
public sealed class MultiTrigger : TriggerBase
{
    public MultiTrigger(Type targetType)
        : base(targetType)
    {
    }

    public IList<Condition> Conditions { get; } = new List<Condition>();

    internal override IEnumerable<ConditionWatcher> Watch(BindableObject target, Action changed)
    {
        return Conditions.Select(c => c.Watch(target, changed)).ToList();
    }
}

public abstract class Behavior : BindableObject
{
    protected Behavior()
        : this(typeof(BindableObject))
    {
    }

    internal Behavior(Type associatedType)
    {
        AssociatedType = associatedType;
    }

    protected Type AssociatedType { get; }

    /// <summary>
    /// There are no checks here. Xamarin.Forms throws ArgumentNullException for a null bindable and
    /// InvalidOperationException when it is not an instance of AssociatedType. In this stub, a
    /// wrong type fails only at the cast in Behavior&lt;T&gt;.
    /// </summary>
    internal void AttachTo(BindableObject bindable)
    {
        OnAttachedTo(bindable);
    }

    internal void DetachFrom(BindableObject bindable)
    {
        OnDetachingFrom(bindable);
    }

    protected virtual void OnAttachedTo(BindableObject bindable)
    {
    }

    protected virtual void OnDetachingFrom(BindableObject bindable)
    {
    }
}

public abstract class Behavior<T> : Behavior where T : BindableObject
{
    protected Behavior()
        : base(typeof(T))
    {
    }

    protected override void OnAttachedTo(BindableObject bindable)
    {
        base.OnAttachedTo(bindable);
        OnAttachedTo((T)bindable);
    }

    protected virtual void OnAttachedTo(T bindable)
    {
    }

    protected override void OnDetachingFrom(BindableObject bindable)
    {
        OnDetachingFrom((T)bindable);
        base.OnDetachingFrom(bindable);
    }

    protected virtual void OnDetachingFrom(T bindable)
    {
    }
}
