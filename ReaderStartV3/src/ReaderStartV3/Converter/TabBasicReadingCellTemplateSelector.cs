/*
 * Chooses one of six cell templates for a reading result, based on the view model of the nearest
 * UserControl above the cell. ReadDataChecked picks either the EPC-with-data family or the
 * EPC-only family. When IsShowDataAsChecked is set, the selected coding then picks the UTF-8, ISO
 * 17367 or plain template within that family. Templates are looked up once, in the static
 * constructor, and shared by all instances.
 */
using System.Windows;
using System.Windows.Controls;
using ReaderStartV3.Utilities;
using ReaderStartV3.ViewModels;

namespace ReaderStartV3.Converter
{
    public class TabBasicReadingCellTemplateSelector : DataTemplateSelector
    {
        public static DataTemplate EPCTemplate { get; set; }
        public static DataTemplate EPCUTF8Template { get; set; }
        public static DataTemplate EPCISO17367Template { get; set; }
        public static DataTemplate EPCDataTemplate { get; set; }
        public static DataTemplate EPCDataUTF8Template { get; set; }
        public static DataTemplate EPCDataISO17367Template { get; set; }

        /// <summary>
        /// Runs before the class is first used, so Application.Current and the template resources
        /// must exist by then; a missing key, or a resource that is not a DataTemplate, leaves that
        /// property null.
        /// </summary>
        static TabBasicReadingCellTemplateSelector()
        {
            EPCTemplate = Application.Current.TryFindResource("_epcTemplate") as DataTemplate;
            EPCUTF8Template = Application.Current.TryFindResource("_epcUTF8Template") as DataTemplate;
            EPCISO17367Template = Application.Current.TryFindResource("_epcISO17367Template") as DataTemplate;
            EPCDataTemplate = Application.Current.TryFindResource("_epcDataTemplate") as DataTemplate;
            EPCDataUTF8Template = Application.Current.TryFindResource("_epcDataUTF8Template") as DataTemplate;
            EPCDataISO17367Template = Application.Current.TryFindResource("_epcDataISO17367Template") as DataTemplate;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // If the parent's DataContext is not a TabBasicReadingViewModel, the plain EPC
            // template is kept.
            DataTemplate template = EPCTemplate;
            if (UtilityFunctions.TryFindParent<UserControl>(container)?.DataContext is TabBasicReadingViewModel viewModel)
            {
                if (viewModel.ReadDataChecked)
                {
                    if (viewModel.IsShowDataAsChecked)
                    {
                        // Example: coding UTF8 gives EPCDataUTF8Template; any coding other than
                        // UTF8 or ISO17367 falls back to EPCDataTemplate.
                        template = viewModel.ShowDataAsSelectedItem.Value switch
                        {
                            TabBasicReadingViewModel.EnumCoding.UTF8 => EPCDataUTF8Template,
                            TabBasicReadingViewModel.EnumCoding.ISO17367 => EPCDataISO17367Template,
                            _ => EPCDataTemplate
                        };
                    }
                    else
                    {
                        template = EPCDataTemplate;
                    }
                }
                else
                {
                    // Makes the same choice as above, but from the EPC-only templates.
                    if (viewModel.IsShowDataAsChecked)
                    {
                        template = viewModel.ShowDataAsSelectedItem.Value switch
                        {
                            TabBasicReadingViewModel.EnumCoding.UTF8 => EPCUTF8Template,
                            TabBasicReadingViewModel.EnumCoding.ISO17367 => EPCISO17367Template,
                            _ => EPCTemplate
                        };
                    }
                    else
                    {
                        template = EPCTemplate;
                    }
                }                
            }
            return template;
        }
    }
}
