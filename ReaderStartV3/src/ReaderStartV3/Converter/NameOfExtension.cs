/*
 * Turns a XAML binding into the last segment of its path as a string, e.g. "Settings.Port" yields
 * "Port".
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace ReaderStartV3.Converter
{
    public class NameOfExtension : MarkupExtension
    {
        private readonly PropertyPath _propertyPath;

        public NameOfExtension(Binding binding) => _propertyPath = binding.Path;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            int dotIndex = _propertyPath.Path.LastIndexOf('.');
            int bracketIndex = _propertyPath.Path.LastIndexOf(')');

            // With no dot, LastIndexOf gives -1, so the whole path is returned.
            return _propertyPath.Path.Substring(dotIndex + 1);
        }
    }
}
