// Stand-in for Microsoft.Xaml.Behaviors' Behavior and Behavior<T>: a behavior is attached to one object, which it
// keeps as AssociatedObject between OnAttached and OnDetaching.
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

public abstract class Behavior : DependencyObject
{
    public DependencyObject AssociatedObject { get; private set; }

    public void Attach(DependencyObject dependencyObject)
    {
        if (AssociatedObject != null) throw new InvalidOperationException("The behavior is already attached");
        AssociatedObject = dependencyObject;
        OnAttached();
    }

    public void Detach()
    {
        OnDetaching();
        AssociatedObject = null;
    }

    protected virtual void OnAttached()
    {
    }

    protected virtual void OnDetaching()
    {
    }
}

public abstract class Behavior<T> : Behavior where T : DependencyObject
{
    public new T AssociatedObject => (T)base.AssociatedObject;
}
