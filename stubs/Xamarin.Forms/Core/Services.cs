// Stand-in of Xamarin.Forms (Device, MessagingCenter, DependencyService, Command, Animation, attributes): only the members Alrerel calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms;

public static class Device
{
    public const string iOS = "iOS";
    public const string Android = "Android";
    public const string UWP = "UWP";

    private static readonly HashSet<Timer> _timers = new HashSet<Timer>();

    public static string RuntimePlatform => Android;

    // The UI thread's context; the platform stand-in sets it. Without one, work runs at once on the calling thread.
    public static SynchronizationContext MainThreadContext { get; set; }

    public static bool IsInvokeRequired => MainThreadContext != null && SynchronizationContext.Current != MainThreadContext;

    public static void BeginInvokeOnMainThread(Action action)
    {
        var context = MainThreadContext;
        if (context == null)
        {
            action();
        }
        else
        {
            context.Post(_ => action(), null);
        }
    }

    // Calls back on the UI thread after each interval for as long as the callback returns true.
    public static void StartTimer(TimeSpan interval, Func<bool> callback)
    {
        Timer timer = null;
        var mainThread = MainThreadContext;
        timer = new Timer(_ => BeginInvokeOnMainThread(() =>
        {
            // A timer ends with the UI thread (the app's process) that started it.
            if (MainThreadContext != mainThread)
            {
                Stop(timer);
                return;
            }
            bool again;
            try
            {
                again = callback();
            }
            catch
            {
                Stop(timer);
                throw;
            }
            if (again)
            {
                timer.Change(interval, Timeout.InfiniteTimeSpan);
            }
            else
            {
                Stop(timer);
            }
        }), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        lock (_timers)
        {
            _timers.Add(timer);
        }
        timer.Change(interval, Timeout.InfiniteTimeSpan);
    }

    public static double GetNamedSize(NamedSize size, Element targetElement) => GetNamedSize(size, targetElement?.GetType());

    public static double GetNamedSize(NamedSize size, Type targetElementType)
    {
        switch (size)
        {
            case NamedSize.Micro:
                return 10;
            case NamedSize.Small:
                return 14;
            case NamedSize.Medium:
                return 17;
            case NamedSize.Large:
                return 22;
            case NamedSize.Body:
                return 16;
            case NamedSize.Header:
                return 96;
            case NamedSize.Title:
                return 24;
            case NamedSize.Subtitle:
                return 16;
            case NamedSize.Caption:
                return 12;
            default:
                return 14;
        }
    }

    private static void Stop(Timer timer)
    {
        lock (_timers)
        {
            _timers.Remove(timer);
        }
        timer.Dispose();
    }
}

public class MessagingCenter
{
    private static readonly List<Subscription> _subscriptions = new List<Subscription>();

    public static void Send<TSender>(TSender sender, string message) where TSender : class
    {
        Deliver(message, typeof(TSender), null, sender, null);
    }

    public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
    {
        Deliver(message, typeof(TSender), typeof(TArgs), sender, args);
    }

    public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null)
        where TSender : class
    {
        Add(subscriber, message, typeof(TSender), null, source, (s, a) => callback((TSender)s));
    }

    public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null)
        where TSender : class
    {
        Add(subscriber, message, typeof(TSender), typeof(TArgs), source, (s, a) => callback((TSender)s, (TArgs)a));
    }

    public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
    {
        Remove(subscriber, message, typeof(TSender), null);
    }

    public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
    {
        Remove(subscriber, message, typeof(TSender), typeof(TArgs));
    }

    private static void Add(object subscriber, string message, Type senderType, Type argsType, object source, Action<object, object> callback)
    {
        if (subscriber == null)
        {
            throw new ArgumentNullException(nameof(subscriber));
        }
        lock (_subscriptions)
        {
            _subscriptions.Add(new Subscription(subscriber, message, senderType, argsType, source, callback));
        }
    }

    private static void Remove(object subscriber, string message, Type senderType, Type argsType)
    {
        lock (_subscriptions)
        {
            _subscriptions.RemoveAll(s => s.Subscriber == subscriber && s.Matches(message, senderType, argsType));
        }
    }

    private static void Deliver(string message, Type senderType, Type argsType, object sender, object args)
    {
        if (sender == null)
        {
            throw new ArgumentNullException(nameof(sender));
        }
        List<Subscription> targets;
        lock (_subscriptions)
        {
            targets = _subscriptions.Where(s => s.Matches(message, senderType, argsType) && (s.Source == null || s.Source == sender)).ToList();
        }
        foreach (var subscription in targets)
        {
            subscription.Callback(sender, args);
        }
    }

    private sealed class Subscription
    {
        public Subscription(object subscriber, string message, Type senderType, Type argsType, object source, Action<object, object> callback)
        {
            Subscriber = subscriber;
            Message = message;
            SenderType = senderType;
            ArgsType = argsType;
            Source = source;
            Callback = callback;
        }

        public readonly object Subscriber;
        public readonly string Message;
        public readonly Type SenderType;
        public readonly Type ArgsType;
        public readonly object Source;
        public readonly Action<object, object> Callback;

        public bool Matches(string message, Type senderType, Type argsType)
        {
            return Message == message && SenderType == senderType && ArgsType == argsType;
        }
    }
}

public enum DependencyFetchTarget
{
    GlobalInstance,
    NewInstance
}

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
public class DependencyAttribute : Attribute
{
    public DependencyAttribute(Type implementorType)
    {
        Implementor = implementorType;
    }

    public Type Implementor { get; }
}

public static class DependencyService
{
    private static readonly Dictionary<Type, Type> _implementations = new Dictionary<Type, Type>();
    private static readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();
    private static readonly HashSet<Assembly> _scanned = new HashSet<Assembly>();

    public static void Register<T>() where T : class
    {
        Register(typeof(T), typeof(T));
    }

    public static void Register<T, TImpl>() where T : class where TImpl : class, T
    {
        Register(typeof(T), typeof(TImpl));
    }

    public static void RegisterSingleton<T>(T instance) where T : class
    {
        lock (_implementations)
        {
            _implementations[typeof(T)] = instance.GetType();
            _instances[typeof(T)] = instance;
        }
    }

    public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
    {
        lock (_implementations)
        {
            ScanAssemblies();
            if (!_implementations.TryGetValue(typeof(T), out var implementation))
            {
                implementation = _implementations.Values.FirstOrDefault(typeof(T).IsAssignableFrom);
                if (implementation == null)
                {
                    return null;
                }
            }
            if (fetchTarget == DependencyFetchTarget.NewInstance)
            {
                return (T)Activator.CreateInstance(implementation, true);
            }
            if (!_instances.TryGetValue(typeof(T), out var instance))
            {
                instance = Activator.CreateInstance(implementation, true);
                _instances[typeof(T)] = instance;
            }
            return (T)instance;
        }
    }

    private static void Register(Type service, Type implementation)
    {
        lock (_implementations)
        {
            _implementations[service] = implementation;
            _instances.Remove(service);
        }
    }

    private static void ScanAssemblies()
    {
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            if (assembly.IsDynamic || !_scanned.Add(assembly))
            {
                continue;
            }
            foreach (var attribute in assembly.GetCustomAttributes<DependencyAttribute>())
            {
                foreach (var service in attribute.Implementor.GetInterfaces().Append(attribute.Implementor))
                {
                    if (!_implementations.ContainsKey(service))
                    {
                        _implementations[service] = attribute.Implementor;
                    }
                }
            }
        }
    }
}

public class Command : ICommand
{
    private readonly Action<object> _execute;
    private readonly Func<object, bool> _canExecute;

    public Command(Action<object> execute)
        : this(execute, null)
    {
    }

    public Command(Action execute)
        : this(o => execute(), null)
    {
    }

    public Command(Action<object> execute, Func<object, bool> canExecute)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute;
    }

    public Command(Action execute, Func<bool> canExecute)
        : this(o => execute(), canExecute == null ? (Func<object, bool>)null : o => canExecute())
    {
    }

    public event EventHandler CanExecuteChanged;

    public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;

    public void Execute(object parameter) => _execute(parameter);

    public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}

public sealed class Command<T> : Command
{
    public Command(Action<T> execute)
        : base(o => execute(Cast(o)))
    {
    }

    public Command(Action<T> execute, Func<T, bool> canExecute)
        : base(o => execute(Cast(o)), o => canExecute(Cast(o)))
    {
    }

    private static T Cast(object value)
    {
        return value is T typed ? typed : value == null ? default(T) : (T)TypeConversion.ConvertTo(value, typeof(T));
    }
}

// Animations finish at once: every step jumps to its end value, then the finished callbacks run.
public class Animation : System.Collections.IEnumerable
{
    private readonly List<Animation> _children = new List<Animation>();
    private readonly Action<double> _step;
    private readonly double _start;
    private readonly double _end;
    private readonly Action _finished;

    public Animation()
    {
    }

    public Animation(Action<double> callback, double start = 0, double end = 1, Easing easing = null, Action finished = null)
    {
        _step = callback;
        _start = start;
        _end = end;
        _finished = finished;
    }

    public void Add(double beginAt, double finishAt, Animation animation)
    {
        _children.Add(animation);
    }

    public Animation WithConcurrent(Animation animation, double beginAt = 0, double finishAt = 1)
    {
        _children.Add(animation);
        return this;
    }

    public Animation WithConcurrent(Action<double> callback, double start = 0, double end = 1, Easing easing = null, double beginAt = 0,
        double finishAt = 1)
    {
        return WithConcurrent(new Animation(callback, start, end, easing), beginAt, finishAt);
    }

    public void Commit(IAnimatable owner, string name, uint rate = 16, uint length = 250, Easing easing = null,
        Action<double, bool> finished = null, Func<bool> repeat = null)
    {
        RunToEnd();
        finished?.Invoke(1.0, false);
    }

    public System.Collections.IEnumerator GetEnumerator() => _children.GetEnumerator();

    private void RunToEnd()
    {
        _step?.Invoke(_end);
        foreach (var child in _children)
        {
            child.RunToEnd();
        }
        _finished?.Invoke();
    }
}

public static class ViewExtensions
{
    public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null)
    {
        view.TranslationX = x;
        view.TranslationY = y;
        return Task.FromResult(false);
    }

    public static Task<bool> ScaleTo(this VisualElement view, double scale, uint length = 250, Easing easing = null)
    {
        view.Scale = scale;
        return Task.FromResult(false);
    }

    public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null)
    {
        view.Opacity = opacity;
        return Task.FromResult(false);
    }

}

public abstract class HandlerAttribute : Attribute
{
    protected HandlerAttribute(Type handler, Type target)
    {
        HandlerType = handler;
        TargetType = target;
    }

    public Type HandlerType { get; }

    public Type TargetType { get; }
}

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
public sealed class ExportRendererAttribute : HandlerAttribute
{
    public ExportRendererAttribute(Type handler, Type target)
        : base(handler, target)
    {
    }
}

[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public sealed class ContentPropertyAttribute : Attribute
{
    public ContentPropertyAttribute(string name)
    {
        Name = name;
    }

    public string Name { get; }
}

public abstract class TypeConverter
{
    public virtual bool CanConvertFrom(Type sourceType) => sourceType == typeof(string);

    public abstract object ConvertFromInvariantString(string value);
}

[AttributeUsage(AttributeTargets.All)]
public sealed class TypeConverterAttribute : Attribute
{
    public TypeConverterAttribute(Type type)
    {
        ConverterTypeName = type.AssemblyQualifiedName;
    }

    public TypeConverterAttribute(string typeName)
    {
        ConverterTypeName = typeName;
    }

    public string ConverterTypeName { get; }
}

public interface IConfigPlatform
{
}

public interface IConfigElement<out T> where T : Element
{
    T Element { get; }
}

public interface IPlatformElementConfiguration<out TPlatform, out TElement> : IConfigElement<TElement>
    where TPlatform : IConfigPlatform where TElement : Element
{
}

public interface IElementConfiguration<out TElement> where TElement : Element
{
    IPlatformElementConfiguration<T, TElement> On<T>() where T : IConfigPlatform;
}

internal sealed class PlatformElementConfiguration<TPlatform, TElement> : IPlatformElementConfiguration<TPlatform, TElement>
    where TPlatform : IConfigPlatform where TElement : Element
{
    public PlatformElementConfiguration(TElement element)
    {
        Element = element;
    }

    public TElement Element { get; }
}
