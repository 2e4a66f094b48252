// Stand-in for Microsoft.Xaml.Behaviors' Interaction.Behaviors: the behaviors that XAML lists under an element,
// each attached to that element as it is added.
using System.Collections.ObjectModel;
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

public static partial class Interaction
{
    private static readonly DependencyProperty BehaviorsProperty =
        DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction));

    public static BehaviorCollection GetBehaviors(DependencyObject obj)
    {
        var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
        if (behaviors == null)
        {
            behaviors = new BehaviorCollection(obj);
            obj.SetValue(BehaviorsProperty, behaviors);
        }
        return behaviors;
    }
}

public class BehaviorCollection : Collection<Behavior>
{
    private readonly DependencyObject _owner;

    public BehaviorCollection(DependencyObject owner) => _owner = owner;

    /// <summary>
    /// Each behavior is attached to the owner as soon as it is inserted. Clear does not detach the
    /// behaviors in this stub, because ClearItems is not overridden; the library's collection
    /// detaches them.
    /// </summary>
    protected override void InsertItem(int index, Behavior item)
    {
        base.InsertItem(index, item);
        item.Attach(_owner);
    }

    protected override void RemoveItem(int index)
    {
        this[index].Detach();
        base.RemoveItem(index);
    }
}
