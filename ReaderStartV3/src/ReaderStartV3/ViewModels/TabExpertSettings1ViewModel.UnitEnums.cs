/*
 * Adds two nested enums to the partial view model, listing unit choices for power and radiation.
 */
using Caliburn.Micro;
using ReaderFunctionsClass;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using RRU4DotNetEventHandlerClass;
using System;
using System.ComponentModel.Composition;

namespace ReaderStartV3.ViewModels
{
    public partial class TabExpertSettings1ViewModel
        : TabViewModelClass,
        IHandle<CaliburnMessageClass>
    {
        #region Enum

        /// <summary>
        /// Implicit values follow declaration order, so dBm is 0 and W is 1.
        /// </summary>
        public enum EnumPowerUnit
        {
            dBm,
            W,
        }

        /// <summary>
        /// Likewise, ERP is 0 and EIRP is 1.
        /// </summary>
        public enum EnumRadiationUnit
        {
            ERP,
            EIRP,
        }

        #endregion
    }
}
