// Stand-in for Microsoft.Xaml.Behaviors' Interaction.Triggers, EventTrigger and InvokeCommandAction: when the
// element raises the named event, each action of the trigger runs (the command gets the event's arguments
// when PassEventArgsToCommand). Triggers and actions are freezables held by the element, so their bindings
// resolve against it.
using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Microsoft.Xaml.Behaviors;

public static partial class Interaction
{
    private static readonly DependencyProperty TriggersProperty =
        DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction));

    public static TriggerCollection GetTriggers(DependencyObject obj)
    {
        var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
        if (triggers == null)
        {
            triggers = new TriggerCollection();
            obj.SetValue(TriggersProperty, triggers);
            ((INotifyCollectionChanged)triggers).CollectionChanged += (s, e) =>
            {
                // Removed triggers are never detached in this stub, unlike
                // Microsoft.Xaml.Behaviors, whose collection detaches a trigger when it leaves.
                foreach (TriggerBase trigger in e.NewItems ?? Array.Empty<TriggerBase>())
                    trigger.Attach(obj);
            };
        }
        return triggers;
    }
}

public class TriggerCollection : FreezableCollection<TriggerBase>
{
    protected override Freezable CreateInstanceCore() => new TriggerCollection();
}

public class TriggerActionCollection : FreezableCollection<TriggerAction>
{
    protected override Freezable CreateInstanceCore() => new TriggerActionCollection();
}

public abstract class TriggerBase : Animatable
{
    private static readonly DependencyPropertyKey ActionsKey = DependencyProperty.RegisterReadOnly(nameof(Actions),
        typeof(TriggerActionCollection), typeof(TriggerBase), new PropertyMetadata(null));

    protected TriggerBase() => SetValue(ActionsKey, new TriggerActionCollection());

    public TriggerActionCollection Actions => (TriggerActionCollection)GetValue(ActionsKey.DependencyProperty);

    public DependencyObject AssociatedObject { get; private set; }

    /// <summary>
    /// A trigger attached again silently moves to the new object here, unlike
    /// Microsoft.Xaml.Behaviors, which throws when the trigger is already hosted by another object.
    /// </summary>
    public void Attach(DependencyObject obj)
    {
        AssociatedObject = obj;
        OnAttached();
    }

    protected virtual void OnAttached()
    {
    }

    protected void InvokeActions(object parameter)
    {
        foreach (var action in Actions)
            action.Invoke(parameter);
    }
}

[System.Windows.Markup.ContentProperty(nameof(Actions))]
public class EventTrigger : TriggerBase
{
    public string EventName { get; set; } = "Loaded";

    protected override Freezable CreateInstanceCore() => new EventTrigger();

    protected override void OnAttached()
    {
        var evento = AssociatedObject.GetType().GetEvent(EventName)
            ?? throw new ArgumentException($"{AssociatedObject.GetType().Name} has no event {EventName}");
        var handler = GetType().GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);
        evento.AddEventHandler(AssociatedObject, Delegate.CreateDelegate(evento.EventHandlerType, this, handler));
    }

    private void OnEvent(object sender, EventArgs e) => InvokeActions(e);
}

public abstract class TriggerAction : Animatable
{
    public abstract void Invoke(object parameter);
}

public class InvokeCommandAction : TriggerAction
{
    public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(nameof(Command),
        typeof(ICommand), typeof(InvokeCommandAction));

    public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

    public bool PassEventArgsToCommand { get; set; }

    protected override Freezable CreateInstanceCore() => new InvokeCommandAction();

    /// <summary>
    /// Only Command is honoured here; the CommandName, CommandParameter and EventArgsConverter of
    /// Microsoft.Xaml.Behaviors are absent.
    /// </summary>
    public override void Invoke(object parameter)
    {
        var argomento = PassEventArgsToCommand ? parameter : null;
        if (Command?.CanExecute(argomento) == true)
            Command.Execute(argomento);
    }
}
