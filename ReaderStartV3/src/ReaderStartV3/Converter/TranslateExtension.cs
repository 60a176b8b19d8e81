/*
 * Markup extension that returns the localized string for ResourceKey from the resources in their
 * culture. It falls back to the key itself when no string exists, and returns null when no key is
 * set.
 */
using System;
using System.Windows.Markup;
using ReaderStartV3.Properties;

namespace ReaderStartV3.Converter
{
    [MarkupExtensionReturnType(typeof(string))]
    public class TranslateExtension : MarkupExtension
    {
        public string? Format { get; set; }

        [ConstructorArgument("ResourceKey")]
        public string? ResourceKey { get; set; }

        public TranslateExtension()
        {
        }

        public TranslateExtension(string resourceKey) => ResourceKey = resourceKey;

        public override object? ProvideValue(IServiceProvider serviceProvider)
        {
            if (ResourceKey is null)
                return null;


            var ret = Resources.ResourceManager.GetString(ResourceKey, Resources.Culture) ?? ResourceKey;
            // A non-blank Format receives the string as {0}, e.g. "{0}:" with "Port" gives
            // "Port:".
            if (!string.IsNullOrWhiteSpace(Format))
                ret = string.Format(Format, ret);
            return ret;
        }
    }
}
