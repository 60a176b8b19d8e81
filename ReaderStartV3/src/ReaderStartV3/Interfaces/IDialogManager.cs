using MahApps.Metro.Controls;
using ReaderStartV3.Caliburn;
using System.Threading;
using System.Threading.Tasks;

namespace ReaderStartV3.Interfaces
{
    /// <summary>
    /// Shows a dialog view model in a MetroWindow; DialogManager implements it.
    /// </summary>
    public interface IDialogManager
    {
        Task ShowDialogAsync(DialogViewModel viewModel, MetroWindow parent = null, bool closeOnDisconnect = true);
        Task<T> ShowDialogAsync<T>(DialogViewModel<T> viewModel, MetroWindow parent = null, bool closeOnDisconnect = true);
    }

    /// <summary>
    /// A dialog that DialogManager cancels when the reader disconnects.
    /// </summary>
    public interface ICancelDialog
    {
        CancellationTokenSource CancellationTokenSource { get; }
    }

    /// <summary>
    /// A numbered choice that may be faulty, such as an LED or a GPIO of a card.
    /// </summary>
    public interface IKeyValue
    {
        int Value { get; }
        bool Faulty { get; }
    }
}
