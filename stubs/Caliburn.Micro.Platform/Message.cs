// Stand-in for the WPF part of Caliburn.Micro (own code, not the real library): the Message.Attach attached property.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Caliburn.Micro
{
    /// <summary><c>"Method(args)"</c> or <c>"[Event Name] = [Action Method(args)]"</c>, ';'-separated: the event calls the
    /// public method on the nearest DataContext (the element's, then its parents') that has it with that many parameters;
    /// its bool <c>CanMethod</c> property drives IsEnabled. An argument is <c>$dataContext</c>, <c>$eventArgs</c>,
    /// <c>$source</c> or a literal converted to the parameter's type.</summary>
    public static class Message
    {
        public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached(
            "Attach", typeof(string), typeof(Message), new PropertyMetadata(null, OnAttachChanged));
        static readonly DependencyProperty ActionsProperty = DependencyProperty.RegisterAttached(
            "Actions", typeof(List<ActionMessage>), typeof(Message));
        static readonly Regex Syntax = new Regex(@"^\s*(?:\[\s*Event\s+(\w+)\s*\]\s*=\s*\[\s*Action\s+(\w+)\s*(?:\(([^)]*)\))?\s*\]|(\w+)\s*(?:\(([^)]*)\))?)\s*$");

        public static string GetAttach(DependencyObject d) => (string)d.GetValue(AttachProperty);
        public static void SetAttach(DependencyObject d, string value) => d.SetValue(AttachProperty, value);

        /// <summary>
        /// Only these names are special here. Caliburn.Micro also knows $view and
        /// $executionContext, and turns ElementName.Property into a binding; this stub passes both
        /// on as literal text.
        /// </summary>
        static void OnAttachChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is FrameworkElement) || DesignerProperties.GetIsInDesignMode(d)) return;
            (d.GetValue(ActionsProperty) as List<ActionMessage>)?.ForEach(a => a.Detach());
            var actions = new List<ActionMessage>();
            foreach (var part in ((string)e.NewValue ?? "").Split(';'))
            {
                var m = Syntax.Match(part);
                if (m.Success && m.Groups[4].Success) actions.Add(new ActionMessage((FrameworkElement)d, DefaultEvent(d), m.Groups[4].Value, m.Groups[5].Value));
                else if (m.Success) actions.Add(new ActionMessage((FrameworkElement)d, m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value));
            }
            d.SetValue(ActionsProperty, actions);
        }

        static string DefaultEvent(DependencyObject d) =>
            d is ButtonBase || d is MenuItem ? "Click" : d is Selector ? "SelectionChanged" : d is TextBox ? "TextChanged" : "MouseLeftButtonUp";

        sealed class ActionMessage
        {
            readonly FrameworkElement element;
            readonly string method;
            readonly string[] args;
            readonly EventInfo eventInfo;
            readonly Delegate handler;
            readonly EventHandler<PropertyChangedEventArgs> canChanged;
            INotifyPropertyChanged watched;
            bool enabledSet;

            public ActionMessage(FrameworkElement element, string eventName, string method, string args)
            {
                this.element = element;
                this.method = method;
                this.args = string.IsNullOrWhiteSpace(args) ? Array.Empty<string>() : args.Split(',');
                canChanged = (s, e) => UpdateEnabled();
                eventInfo = element.GetType().GetEvent(eventName);
                if (eventInfo != null)
                {
                    handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, OnEventMethod);
                    eventInfo.AddEventHandler(element, handler);
                }
                element.DataContextChanged += OnDataContextChanged;
                element.Loaded += OnLoaded;
                Watch();
            }

            public void Detach()
            {
                eventInfo?.RemoveEventHandler(element, handler);
                element.DataContextChanged -= OnDataContextChanged;
                element.Loaded -= OnLoaded;
                Unwatch();
                if (enabledSet) element.ClearValue(UIElement.IsEnabledProperty);
            }

            static readonly MethodInfo OnEventMethod = typeof(ActionMessage).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);
            string CanName => "Can" + method;

            void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) { Unwatch(); Watch(); }
            void OnLoaded(object sender, RoutedEventArgs e) { Unwatch(); Watch(); }

            // the nearest DataContext, from the element up, with a public method of that name taking args.Length parameters
            (object Target, MethodInfo Method) Resolve()
            {
                for (DependencyObject d = element; d != null; d = (d is Visual ? VisualTreeHelper.GetParent(d) : null) ?? LogicalTreeHelper.GetParent(d))
                {
                    var target = (d as FrameworkElement)?.DataContext;
                    var m = target?.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                        .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length);
                    if (m != null) return (target, m);
                }
                return (null, null);
            }

            object Argument(string arg, Type type, EventArgs e)
            {
                arg = arg.Trim();
                object value = arg.ToLowerInvariant() switch
                {
                    "$datacontext" => element.DataContext,
                    "$eventargs" => e,
                    "$source" or "$this" => element,
                    _ => arg.Trim('\'', '"')
                };
                return value is string text && type != typeof(string) && type != typeof(object) ? TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text) : value;
            }

            void Unwatch()
            {
                if (watched != null) PropertyChangedEventManager.RemoveHandler(watched, canChanged, CanName);
                watched = null;
            }

            void Watch()
            {
                watched = Resolve().Target as INotifyPropertyChanged;
                if (watched != null) PropertyChangedEventManager.AddHandler(watched, canChanged, CanName);
                UpdateEnabled();
            }

            bool? CanExecute(object target)
            {
                // Only a bool CanX property acts as guard here. Caliburn.Micro also accepts a CanX
                // method that takes the action's parameters.
                var p = target?.GetType().GetProperty(CanName, BindingFlags.Public | BindingFlags.Instance);
                return p != null && p.PropertyType == typeof(bool) && p.GetIndexParameters().Length == 0 ? (bool)p.GetValue(target) : (bool?)null;
            }

            void UpdateEnabled()
            {
                if (!element.Dispatcher.CheckAccess()) { element.Dispatcher.BeginInvoke(new Action(UpdateEnabled)); return; }
                var can = CanExecute(Resolve().Target);
                if (can.HasValue) element.SetValue(UIElement.IsEnabledProperty, can.Value);
                else if (enabledSet) element.ClearValue(UIElement.IsEnabledProperty);
                enabledSet = can.HasValue;
            }

            // Bound to any event whose handler is (object, EventArgs-derived); a returned Task is left to run.
            void OnEvent(object sender, EventArgs e)
            {
                var (target, m) = Resolve();
                // A missing target method is silently ignored here, whereas Caliburn.Micro throws
                // an exception saying no target was found for the method.
                if (m == null || CanExecute(target) == false) return;
                var parameters = m.GetParameters();
                // The return value is dropped here, whereas Caliburn.Micro runs a returned Task or
                // IEnumerable<IResult> as a coroutine.
                try { m.Invoke(target, args.Select((a, i) => Argument(a, parameters[i].ParameterType, e)).ToArray()); }
                catch (TargetInvocationException ex) when (ex.InnerException != null) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
            }
        }
    }
}
