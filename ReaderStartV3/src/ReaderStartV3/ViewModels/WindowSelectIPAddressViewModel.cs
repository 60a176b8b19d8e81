/*
 * Lets the user pick one of several (address, connectable) pairs. Pairs with a null address are
 * dropped, and the chosen pair is returned as a value tuple.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RRU4DotNet;
using ReaderStartV3.Caliburn;

namespace ReaderStartV3.ViewModels
{
    internal class WindowSelectIPAddressViewModel
        : DialogViewModel<ValueTuple<string, tConnectable>?>
    {
        public List<Tuple<string, tConnectable>> IPAddresses { get; } = new();

        public WindowSelectIPAddressViewModel(IEnumerable<ValueTuple<string, tConnectable>> ipAddresses)
        {
            // The value tuples are copied into Tuple objects, and Select converts the chosen one
            // back.
            IPAddresses.AddRange(ipAddresses.Where(c => c.Item1 != null)
                                            .Select(c => new Tuple<string, tConnectable>(c.Item1, c.Item2)));
        }

        public void Select(Tuple<string, tConnectable> searchForReader)
        {
            TryClose((searchForReader.Item1, searchForReader.Item2));
        }

        public void Cancel()
        {
            TryClose();
        }
    }
}
