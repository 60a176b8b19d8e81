// Stand-in for the WPF part of Caliburn.Micro (own code, not the real library): the Message.Attach attached property.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Caliburn.Micro
{
    /// <summary><c>"Method"</c> or <c>"[Event Name] = [Action Method]"</c>, ';'-separated: the event calls the public
    /// parameterless method on the element's DataContext; its bool <c>CanMethod</c> property drives IsEnabled.</summary>
    public static class Message
    {
        public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached(
            "Attach", typeof(string), typeof(Message), new PropertyMetadata(null, OnAttachChanged));
        static readonly DependencyProperty ActionsProperty = DependencyProperty.RegisterAttached(
            "Actions", typeof(List<ActionMessage>), typeof(Message));
        static readonly Regex Syntax = new Regex(@"^\s*(?:\[\s*Event\s+(\w+)\s*\]\s*=\s*\[\s*Action\s+(\w+)\s*(?:\(\s*\))?\s*\]|(\w+)\s*(?:\(\s*\))?)\s*$");

        public static string GetAttach(DependencyObject d) => (string)d.GetValue(AttachProperty);
        public static void SetAttach(DependencyObject d, string value) => d.SetValue(AttachProperty, value);

        static void OnAttachChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is FrameworkElement) || DesignerProperties.GetIsInDesignMode(d)) return;
            (d.GetValue(ActionsProperty) as List<ActionMessage>)?.ForEach(a => a.Detach());
            var actions = new List<ActionMessage>();
            foreach (var part in ((string)e.NewValue ?? "").Split(';'))
            {
                var m = Syntax.Match(part);
                if (m.Success && m.Groups[3].Success) actions.Add(new ActionMessage((FrameworkElement)d, DefaultEvent(d), m.Groups[3].Value));
                else if (m.Success) actions.Add(new ActionMessage((FrameworkElement)d, m.Groups[1].Value, m.Groups[2].Value));
            }
            d.SetValue(ActionsProperty, actions);
        }

        static string DefaultEvent(DependencyObject d) =>
            d is ButtonBase || d is MenuItem ? "Click" : d is Selector ? "SelectionChanged" : d is TextBox ? "TextChanged" : "MouseLeftButtonUp";

        sealed class ActionMessage
        {
            readonly FrameworkElement element;
            readonly string method;
            readonly EventInfo eventInfo;
            readonly Delegate handler;
            readonly EventHandler<PropertyChangedEventArgs> canChanged;
            INotifyPropertyChanged watched;
            bool enabledSet;

            public ActionMessage(FrameworkElement element, string eventName, string method)
            {
                this.element = element;
                this.method = method;
                canChanged = (s, e) => UpdateEnabled();
                eventInfo = element.GetType().GetEvent(eventName);
                if (eventInfo != null)
                {
                    handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, OnEventMethod);
                    eventInfo.AddEventHandler(element, handler);
                }
                element.DataContextChanged += OnDataContextChanged;
                Watch();
            }

            public void Detach()
            {
                eventInfo?.RemoveEventHandler(element, handler);
                element.DataContextChanged -= OnDataContextChanged;
                Unwatch();
                if (enabledSet) element.ClearValue(UIElement.IsEnabledProperty);
            }

            static readonly MethodInfo OnEventMethod = typeof(ActionMessage).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);
            string CanName => "Can" + method;

            void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) { Unwatch(); Watch(); }

            void Unwatch()
            {
                if (watched != null) PropertyChangedEventManager.RemoveHandler(watched, canChanged, CanName);
                watched = null;
            }

            void Watch()
            {
                watched = element.DataContext as INotifyPropertyChanged;
                if (watched != null) PropertyChangedEventManager.AddHandler(watched, canChanged, CanName);
                UpdateEnabled();
            }

            bool? CanExecute()
            {
                var target = element.DataContext;
                var p = target?.GetType().GetProperty(CanName, BindingFlags.Public | BindingFlags.Instance);
                return p != null && p.PropertyType == typeof(bool) && p.GetIndexParameters().Length == 0 ? (bool)p.GetValue(target) : (bool?)null;
            }

            void UpdateEnabled()
            {
                if (!element.Dispatcher.CheckAccess()) { element.Dispatcher.BeginInvoke(new Action(UpdateEnabled)); return; }
                var can = CanExecute();
                if (can.HasValue) element.SetValue(UIElement.IsEnabledProperty, can.Value);
                else if (enabledSet) element.ClearValue(UIElement.IsEnabledProperty);
                enabledSet = can.HasValue;
            }

            // Bound to any event whose handler is (object, EventArgs-derived); a returned Task is left to run.
            void OnEvent(object sender, EventArgs e)
            {
                var target = element.DataContext;
                var m = target?.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
                if (m == null || CanExecute() == false) return;
                try { m.Invoke(target, null); }
                catch (TargetInvocationException ex) when (ex.InnerException != null) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
            }
        }
    }
}
