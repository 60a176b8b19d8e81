/*
 * Supplies the common base for tab view models, carrying an abbreviation, visibility, enabled
 * state and busy state. It also supplies a comparer that ranks tab view-model types by their
 * position in a fixed list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Caliburn.Micro;
using ReaderStartV3.ViewModels;

namespace ReaderStartV3.Classes
{
    public abstract class TabViewModelClass : Screen
    {
        public virtual string Abbreviation { get; set; } = "?";

        public virtual bool ShowTab { get; set; } = true;

        public virtual bool IsEnabled { get; set; } = true;

        /// <summary>
        /// This is abstract, so each tab must supply its own busy state; the other three properties
        /// have defaults.
        /// </summary>
        public abstract bool IsBusy { get; set; }
    }

    public class TabViewModelComparer : IComparer<Type>
    {
        private readonly List<Type> _typesInOrder =
        [
            typeof(TabConnectionViewModel),             typeof(TabApplicationViewModel),
            typeof(TabBasicReadingViewModel),           typeof(TabLEDViewModel),
            typeof(TabGPIOFunctionsViewModel),          typeof(TabExpertSettings1ViewModel),
            typeof(TabExpertSettings2ViewModel),        typeof(TabTestGen2FunctionsViewModel),
            typeof(TabGen2V3ViewModel),                 typeof(TabKRAIViewModel),
            typeof(TabAppManagerViewModel),             typeof(TabTagScanViewModel), typeof(TabSpectralScanViewModel),
            typeof(TabAuthenticateViewModel),           typeof(TabHSMViewModel),
            typeof(TabSJ5511ViewModel),                 typeof(TabDirectModeViewModel)
        ];

        /// <summary>
        /// A type's rank is its index in _typesInOrder, from TabConnectionViewModel at 0 to
        /// TabDirectModeViewModel at 16. Unlisted types get int.MaxValue, so they follow every
        /// listed type and compare equal to one another. For example, TabLEDViewModel (3) against
        /// TabHSMViewModel (14) gives a negative result. IndexOf matches exact Type equality, so a
        /// subclass of a listed type counts as unlisted.
        /// </summary>
        public int Compare(Type x, Type y)
        {
            var indexOfX = _typesInOrder.IndexOf(x);
            var indexOfY = _typesInOrder.IndexOf(y);
            if (indexOfX == -1) indexOfX = int.MaxValue;
            if (indexOfY == -1) indexOfY = int.MaxValue;
            return indexOfX.CompareTo(indexOfY);
        }
    }
}
