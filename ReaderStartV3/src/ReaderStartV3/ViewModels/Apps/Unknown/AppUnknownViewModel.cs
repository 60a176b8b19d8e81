/*
 * MEF-exported app view model that adds no behavior beyond its base AppClass.
 */
using ReaderStartV3.Classes;
using System.ComponentModel.Composition;

namespace ReaderStartV3.ViewModels.Apps.Unknown
{
    [Export(typeof(AppUnknownViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class AppUnknownViewModel : AppClass
    {
        public AppUnknownViewModel()
        {
           
        }
    }
}
