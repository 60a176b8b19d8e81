/*
 * A dialog for editing one text value: OK returns the edited text and Cancel returns the original
 * text, both through TryClose. On activation it asks the reader, with
 * ReaderFunctions.TagBlowerTask and GetMagicWords, for groups of magic words and parses the XML
 * reply into MagicWordGroups for the view. Any reader failure or parse exception is swallowed. The
 * dialog still opens, showing the groups parsed before the problem, or none.
 */
using Caliburn.Micro;
using ReaderFunctionsClass;
using ReaderStartV3.Caliburn;
using RRU4DotNet;
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Xml;

namespace ReaderStartV3.ViewModels.Apps.TagBlower
{
    internal class DialogEditTextViewModel : DialogViewModel<string>
    {
        private string _text;
        /// <summary>
        /// The original text, kept for Cancel, so cancelling returns the input unchanged even after
        /// Text was edited.
        /// </summary>
        private readonly string _backUpText;

        public string Text
        {
            get
            {
                return _text;
            }

            set
            {
                Set(ref _text, value);
            }
        }

        private System.Collections.Generic.List<AppTagBlowerViewModel.MagicWordGroupClass> _magicWordGroups;
        public System.Collections.Generic.List<AppTagBlowerViewModel.MagicWordGroupClass> MagicWordGroups
        {
            get
            {
                return _magicWordGroups;
            }

            set
            {
                Set(ref _magicWordGroups, value);
            }
        }

        private AppTagBlowerViewModel.MagicWordGroupClass _magicWordGroup;
        public AppTagBlowerViewModel.MagicWordGroupClass MagicWordGroup
        {
            get
            {
                return _magicWordGroup;
            }

            set
            {
                Set(ref _magicWordGroup, value);
            }
        }

        public DialogEditTextViewModel(string text)
        {
            Text = text;
            _backUpText = text;
        }

        /// <summary>
        /// Builds a new group list and assigns it at the end on every path. Reader errors,
        /// timeouts, non-success flags and null data all skip parsing and leave the list empty.
        /// </summary>
        private async Task GetMagicWordsTask()
        {
            var magicWordGroups = new System.Collections.Generic.List<AppTagBlowerViewModel.MagicWordGroupClass>();
            ReaderFunctions.AppResultClass readerFunctionsResult = await ReaderFunctions.TagBlowerTask(ReaderFunctions.EnumTagBlower.GetMagicWords, null, -1, -1);
            if (readerFunctionsResult.ReaderErrorCode == tReaderErrorCode.RREC_Success)
            {
                if (!readerFunctionsResult.Timeout)
                {
                    if (readerFunctionsResult.ResultFlag == tResultFlag.OPERATION_SUCCESSFUL)
                    {
                        if (readerFunctionsResult.ResultData != null)
                        {
                            try
                            {
                                using (var memoryStream = new MemoryStream(readerFunctionsResult.ResultData))
                                {
                                    var xmlDocument = new XmlDocument();
                                    xmlDocument.Load(memoryStream);
                                    // Expected shape: TagBlowerConfiguration/Groups/Group with a
                                    // Name attribute. Each group holds MagicWord elements carrying
                                    // an Optional attribute, a Word element and a Values element
                                    // with Type and Default attributes and Value children.
                                    XmlNode groups = xmlDocument.SelectSingleNode("TagBlowerConfiguration/Groups");
                                    if (groups != null)
                                    {
                                        XmlNodeList groupNodeList = groups.SelectNodes("Group");
                                        if (groupNodeList != null)
                                        {
                                            foreach (XmlNode groupNode in groupNodeList)
                                            {
                                                string group = groupNode.Attributes?["Name"]?.InnerText;
                                                // A group without a Name attribute is skipped
                                                // together with its words. A named group is added
                                                // before its words are read, so an exception partway
                                                // through leaves it in the result with only the
                                                // words read so far.
                                                if (group != null)
                                                {
                                                    var magicWordGroup = new AppTagBlowerViewModel.MagicWordGroupClass(@group);
                                                    magicWordGroups.Add(magicWordGroup);
                                                    XmlNodeList magicWordNodes = groupNode.SelectNodes("MagicWord");
                                                    if (magicWordNodes != null)
                                                    {
                                                        foreach (XmlNode node in magicWordNodes)
                                                        {
                                                            // Converting a null string gives false for Optional
                                                            // and 0 for ValueType, so a MagicWord without Values
                                                            // gets type 0. Text that is not a valid boolean or
                                                            // number throws, and the catch below then ends the
                                                            // whole parse.
                                                            var magicWord = new AppTagBlowerViewModel.MagicWordClass
                                                            {
                                                                Optional = Convert.ToBoolean(node.Attributes?["Optional"]?.InnerText),
                                                                Word = node.SelectSingleNode("Word")?.InnerText,
                                                                ValueType = Convert.ToUInt32(node.SelectSingleNode("Values")?.Attributes?["Type"]?.InnerText),
                                                                Default = node.SelectSingleNode("Values")?.Attributes?["Default"]?.InnerText
                                                            };
                                                            XmlNode valuesNode = node.SelectSingleNode("Values");
                                                            if (valuesNode != null)
                                                            {
                                                                switch (magicWord.ValueType)
                                                                {
                                                                    case 1:
                                                                        // Type 1 is a range. Min and Max are looked up by Id
                                                                        // and converted with the invariant culture, so "2.5"
                                                                        // means 2.5 on any locale. A missing Min or Max
                                                                        // converts from null to 0.
                                                                        magicWord.Values.Add((Convert.ToDouble(valuesNode.SelectSingleNode("Value[@Id=\"Min\"]")?.InnerText, CultureInfo.InvariantCulture), "Min"));
                                                                        magicWord.Values.Add((Convert.ToDouble(valuesNode.SelectSingleNode("Value[@Id=\"Max\"]")?.InnerText, CultureInfo.InvariantCulture), "Max"));
                                                                        break;
                                                                    case 2:
                                                                        // Type 2 is a list: each Value child is added in
                                                                        // document order, labelled with its Id attribute.
                                                                        XmlNodeList valueNodes = valuesNode.SelectNodes("Value");
                                                                        if (valueNodes != null)
                                                                        {
                                                                            foreach (XmlNode valueNode in valueNodes)
                                                                            {
                                                                                magicWord.Values.Add((Convert.ToDouble(valueNode.InnerText, CultureInfo.InvariantCulture), valueNode.Attributes?["Id"]?.InnerText));
                                                                            }
                                                                        }
                                                                        break;
                                                                    default:
                                                                        break;
                                                                }
                                                            }
                                                            // Validity filter: type 1 needs exactly two values,
                                                            // type 2 at least one and type 3 none; any other
                                                            // type, such as 0 from a missing Values element,
                                                            // passes. For example, a type 2 word whose Values
                                                            // element has no Value children has a count of 0 and
                                                            // is dropped.
                                                            if ((magicWord.ValueType != 1 || magicWord.Values.Count == 2) &&
                                                                (magicWord.ValueType != 2 || magicWord.Values.Count > 0) &&
                                                                (magicWord.ValueType != 3 || magicWord.Values.Count == 0))
                                                            {
                                                                magicWordGroup.MagicWords.Add(magicWord);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (System.Exception)
                            {
                            }
                        }
                    }
                }
            }
            MagicWordGroups = magicWordGroups;
        }

        public void OK()
        {
            // Closes the dialog with the edited text as its result.
            TryClose(_text);
        }

        public void Cancel()
        {
            TryClose(_backUpText);
        }

        /// <summary>
        /// Loads the magic words each time the dialog is activated, replacing MagicWordGroups.
        /// </summary>
        protected override async Task OnActivateAsync(System.Threading.CancellationToken cancellationToken)
        {
            await GetMagicWordsTask();
        }
    }
}
