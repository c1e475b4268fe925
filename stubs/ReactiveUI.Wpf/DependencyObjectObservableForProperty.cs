// Stand-in for the part of ReactiveUI.WPF (not served) that the program needs: observing changes
// of WPF dependency properties, so that WhenAnyValue and Bind follow controls.
using System;
using System.ComponentModel;
using Expression = System.Linq.Expressions.Expression;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;

namespace ReactiveUI
{
    public class DependencyObjectObservableForProperty : ICreatesObservableForProperty
    {
        public int GetAffinityForObject(Type type, string propertyName, bool beforeChanged = false)
        {
            // Only after-change notices exist for dependency properties.
            return !beforeChanged && typeof(DependencyObject).IsAssignableFrom(type) && FindDescriptor(type, propertyName) != null ? 4 : 0;
        }

        public IObservable<IObservedChange<object, object>> GetNotificationForProperty(object sender, Expression expression, string propertyName, bool beforeChanged = false, bool suppressWarnings = false)
        {
            var descriptor = FindDescriptor(sender.GetType(), propertyName);
            return Observable.Create<IObservedChange<object, object>>(observer =>
            {
                EventHandler handler = (s, e) => observer.OnNext(new ObservedChange<object, object>(sender, expression, default));
                descriptor.AddValueChanged(sender, handler);
                return Disposable.Create(() => descriptor.RemoveValueChanged(sender, handler));
            });
        }

        static DependencyPropertyDescriptor FindDescriptor(Type type, string propertyName) =>
            DependencyPropertyDescriptor.FromName(propertyName, type, type);
    }
}
