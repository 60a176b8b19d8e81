/*
 * Defines a closed set of four feature entries, each pairing a display description, a section and
 * key string, and an enum value. The private constructor means only the static instances exist,
 * and AllowedFeatures lists them in enum order for enumeration.
 */
namespace ReaderStartV3.Classes
{
    public class AllowedFeatureClass
    {
        private AllowedFeatureClass(string description, string section, string key, EnumAllowedFeature value)
        {
            Description = description;
            Section = section;
            Key = key;
            Value = value;
        }

        public string Description { get; }

        public string Section { get; }

        public string Key { get; }

        public EnumAllowedFeature Value { get; }

        public static AllowedFeatureClass UpdateAllowed { get; } =
            new AllowedFeatureClass(Properties.Resources.FirmwareUpdate, "FirmwareUpdate", "UpdateAllowed", EnumAllowedFeature.UpdateAllowed);

        public static AllowedFeatureClass DemoAllowed { get; } =
            new AllowedFeatureClass(Properties.Resources.Demo, "DemoVersion", "DemoAllowed", EnumAllowedFeature.DemoAllowed);

        /// <summary>
        /// Two descriptions come from localized resources, while SJ5511 and
        /// DirectReadAndAuthenticateAllowed use fixed text.
        /// </summary>
        public static AllowedFeatureClass SJ5511 { get; } =
            new AllowedFeatureClass("SJ5511", "Features", "SJ5511", EnumAllowedFeature.SJ5511);

        public static AllowedFeatureClass DirectReadAndAuthenticateAllowed { get; } =
            new AllowedFeatureClass("DirectReadAndAuthenticate", "OEM", "DirectReadAndAuthenticateAllowed", EnumAllowedFeature.DirectReadAndAuthenticateAllowed);

        /// <summary>
        /// Static initializers run in textual order, so this list must stay declared after the four
        /// instances or it would hold nulls.
        /// </summary>
        public static System.Collections.Generic.List<AllowedFeatureClass> AllowedFeatures { get; } =
            new System.Collections.Generic.List<AllowedFeatureClass>
            {
                UpdateAllowed,
                DemoAllowed,
                SJ5511,
                DirectReadAndAuthenticateAllowed
            };

        public enum EnumAllowedFeature
        {
            UpdateAllowed,
            DemoAllowed,
            SJ5511,
            DirectReadAndAuthenticateAllowed
        }
    }
}
