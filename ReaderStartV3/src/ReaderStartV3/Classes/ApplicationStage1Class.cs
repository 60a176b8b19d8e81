/*
 * Pairs a localized description with a list of stage-2 reader presets, and builds one dynamic and
 * one static entry for each of two generations, each entry holding a less-tags and a many-tags
 * preset. Each generation's list refers to entries declared above it, and static initializers run
 * in textual order, so moving a list above its entries would fill it with nulls.
 */
using System.Collections.Generic;

namespace ReaderStartV3.Classes
{
    public class ApplicationStage1Class
    {
        public ApplicationStage1Class(string description) => Description = description;

        public string Description { get; }

        /// <summary>
        /// Init-only, so it is set in the object initializer and stays fixed after that; an
        /// instance built without an initializer keeps null here.
        /// </summary>
        public List<ApplicationStage2Class> Stages2 { get; init; }

//*Gen3*
        public static ApplicationStage1Class ApplicationStage1DynamicGen3 { get; } = new ApplicationStage1Class(Properties.Resources.ApplicationDynamic)
        {
            Stages2 = new List<ApplicationStage2Class> { ApplicationStage2Class.ApplicationDynamicLessTagsGen3,ApplicationStage2Class.ApplicationDynamicManyTagsGen3}
        };

        public static ApplicationStage1Class ApplicationStage1StaticGen3 { get; } = new ApplicationStage1Class(Properties.Resources.ApplicationStatic)
        {
            Stages2 = new List<ApplicationStage2Class> { ApplicationStage2Class.ApplicationStaticLessTagsGen3, ApplicationStage2Class.ApplicationStaticManyTagsGen3}
        };

        public static List<ApplicationStage1Class> ApplicationsGen3 { get; } = new List<ApplicationStage1Class>{
            ApplicationStage1DynamicGen3,
            ApplicationStage1StaticGen3
        };

//*Gen4*
        public static ApplicationStage1Class ApplicationStage1DynamicGen4 { get; } = new ApplicationStage1Class(Properties.Resources.ApplicationDynamic)
        {
            Stages2 = new List<ApplicationStage2Class> { ApplicationStage2Class.ApplicationDynamicLessTagsGen4,ApplicationStage2Class.ApplicationDynamicManyTagsGen4}
        };

        /// <summary>
        /// Gen4 entries reuse the same description resources as Gen3, so only their stage-2 presets
        /// tell the generations apart.
        /// </summary>
        public static ApplicationStage1Class ApplicationStage1StaticGen4 { get; } = new ApplicationStage1Class(Properties.Resources.ApplicationStatic)
        {
            Stages2 = new List<ApplicationStage2Class> { ApplicationStage2Class.ApplicationStaticLessTagsGen4, ApplicationStage2Class.ApplicationStaticManyTagsGen4}
        };
        public static List<ApplicationStage1Class> ApplicationsGen4 { get; } = new List<ApplicationStage1Class>{
            ApplicationStage1DynamicGen4,
            ApplicationStage1StaticGen4
        };
    }
}
