/*
 * An empty view model exported through MEF, derived from AppClass, with a new instance for each
 * import.
 */
using ReaderStartV3.Classes;
using System.ComponentModel.Composition;

namespace ReaderStartV3.ViewModels.Apps.CrossTalk
{
    [Export(typeof(AppCrossTalkViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class AppCrossTalkViewModel : AppClass
    {
        public AppCrossTalkViewModel()
        {
        }
    }
}
