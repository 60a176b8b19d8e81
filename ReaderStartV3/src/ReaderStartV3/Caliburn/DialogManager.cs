/*
 * Shows MahApps Metro dialogs for Caliburn view models and closes them when the reader
 * disconnects. Each ShowDialogAsync call finds the view type for the view model, binds it, shows
 * it in a MetroWindow, and then waits on the view model's DialogTask until TryClose completes it
 * or its token is cancelled. After that wait it hides and deactivates the dialog. View models
 * shown with closeOnDisconnect stay in a shared list meanwhile, and HandleAsync cancels every
 * listed one when a ReaderDisconnected message arrives.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using ReaderStartV3.Interfaces;

namespace ReaderStartV3.Caliburn
{
    public class DialogManager : IDialogManager, IHandle<CaliburnMessageClass>
    {
        /// <summary>
        /// Holds the dialogs currently shown with closeOnDisconnect; entries are added before
        /// showing and removed after hiding.
        /// </summary>
        private readonly List<ICancelDialog> _visibleViewModels = new List<ICancelDialog>();
        private static int _constructorCounter = 0;

        public DialogManager(IEventAggregator eventAggregator)
        {
            // The static counter allows one construction per process; a second throws
            // NotSupportedException, and the counter still rises.
            if (++_constructorCounter > 1) throw new NotSupportedException();
            // Subscribing on the UI thread runs HandleAsync on the dispatcher thread, the same
            // thread ShowDialogAsync uses for the list.
            eventAggregator.SubscribeOnUIThread(this);
        }


        public async Task ShowDialogAsync(DialogViewModel viewModel,  MetroWindow parent = null, bool closeOnDisconnect = true)
        {
            // Awaits below resume on the captured dispatcher context, so this entry check keeps
            // the whole method on the UI thread; an attached debugger breaks before the throw.
            if (Thread.CurrentThread != Application.Current.Dispatcher.Thread)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
                throw new InvalidOperationException("Not on UI thread");

            }

            if (closeOnDisconnect)
                _visibleViewModels.Add(viewModel);

            var viewType = ViewLocator.LocateTypeForModelType(viewModel.GetType(), null, null);
            // Without a parent the first open MetroWindow is used; First throws when none is open.
            var firstMetroWindow = parent ?? Application.Current.Windows.OfType<MetroWindow>().First();

            var view = Activator.CreateInstance(viewType) as BaseMetroDialog;

            if (view == null)
                throw new InvalidOperationException(
                    $"The view {viewType} belonging to view model {viewModel.GetType()} does not inherit from {typeof(BaseMetroDialog)}");

            ViewModelBinder.Bind(viewModel, view, null);

            await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMetroDialogAsync(firstMetroWindow, view);

            await viewModel.ActivateAsync();

            try
            {
                // Completes through TryClose or is cancelled through the view model's token;
                // cancellation and any other exception are swallowed so the hide and deactivate
                // steps below still run.
                await viewModel.DialogTask;
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception)
            {
            }

            await MahApps.Metro.Controls.Dialogs.DialogManager.HideMetroDialogAsync(firstMetroWindow, view);

            // Passing true closes the screen rather than only deactivating it.
            await viewModel.DeactivateAsync(true);

            if (closeOnDisconnect)
                _visibleViewModels.Remove(viewModel);
        }


        public async Task<T> ShowDialogAsync<T>(DialogViewModel<T> viewModel, MetroWindow parent = null, bool closeOnDisconnect = true)
        {

            if (Thread.CurrentThread != Application.Current.Dispatcher.Thread)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
                throw new InvalidOperationException("Not on UI thread");

            }

            // Stays default(T) when the dialog is cancelled or faults, for example null for a
            // reference type or 0 for an int.
            var result = default(T);

            if (closeOnDisconnect)
                _visibleViewModels.Add(viewModel);

            var viewType = ViewLocator.LocateTypeForModelType(viewModel.GetType(), null, null);
            var firstMetroWindow = parent ?? Application.Current.Windows.OfType<MetroWindow>().First();

            var dialog = Activator.CreateInstance(viewType) as BaseMetroDialog;

            if (dialog == null)
                throw new InvalidOperationException(
                    $"The view {viewType} belonging to view model {viewModel.GetType()} does not inherit from {typeof(BaseMetroDialog)}");

            ViewModelBinder.Bind(viewModel, dialog, null);

            await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMetroDialogAsync(firstMetroWindow, dialog);

            await viewModel.ActivateAsync();

            try
            {
                result = await viewModel.DialogTask;
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception)
            {
            }

            await MahApps.Metro.Controls.Dialogs.DialogManager.HideMetroDialogAsync(firstMetroWindow, dialog);

            await viewModel.DeactivateAsync(true);

            if (closeOnDisconnect)
                _visibleViewModels.Remove(viewModel);

            return result;
        }

        public Task HandleAsync(CaliburnMessageClass message, CancellationToken cancellationToken)
        {
            if (message.MessageType == EnumMessageType.ReaderDisconnected)
            {
                // Cancelling fires the callback each view model registered on its token, which
                // cancels its DialogTask and lets the waiting ShowDialogAsync call hide the
                // dialog.
                foreach (var vm in _visibleViewModels)
                    vm?.CancellationTokenSource.Cancel();
            }

            return Task.CompletedTask;
        }
    }
}
