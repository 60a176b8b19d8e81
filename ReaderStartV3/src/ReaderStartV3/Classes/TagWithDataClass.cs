/*
 * Keeps the words read from a tag in Data and holds four text forms of them in step: plain hex,
 * spaced hex, UTF-8 and an ISO 17367 conversion. Every change to Data reruns the handler, which
 * rebuilds all four forms and raises their notifications. ReadAfterWrite and DataTAM2 have no such
 * handler.
 */
using System;
using System.Linq;
using System.Text;
using Caliburn.Micro;
using ReaderStartV3.Properties;
using RRU4DotNet;

namespace ReaderStartV3.Classes
{
  public class TagWithDataClass : TagClass
  {
    private string _dataAsString = string.Empty;
    private string _dataAsFormattedString = string.Empty;
    private string _dataAsUTF8 = string.Empty;
    private string _dataAsISO17367 = string.Empty;
    private string _dataMemoryBank = Resources.Data;
    private string _dataMemoryBankTAM2 = Resources.Data;
    private bool _multipleTag;

    public BindableCollection<TagDataClass> Data { get; } = new BindableCollection<TagDataClass>();
    public BindableCollection<TagDataClass> ReadAfterWrite { get; } = new BindableCollection<TagDataClass>();
    public BindableCollection<TagDataClass> DataTAM2 { get; } = new BindableCollection<TagDataClass>();

    public string DataAsString
    {
      get { return _dataAsString; }
      // Private setter, so only the Data handler writes the derived strings and they follow Data.
      private set { Set(ref _dataAsString, value); }
    }

    public string DataAsFormattedString
    {
      get { return _dataAsFormattedString; }
      private set { Set(ref _dataAsFormattedString, value); }
    }

    public string DataAsUTF8
    {
      get { return _dataAsUTF8; }
      private set { Set(ref _dataAsUTF8, value); }
    }

    public string DataAsISO17367
    {
      get { return _dataAsISO17367; }
      private set { Set(ref _dataAsISO17367, value); }
    }

    public string DataMemoryBank
    {
      get { return _dataMemoryBank; }
      set { Set(ref _dataMemoryBank, value); }
    }

    public string DataMemoryBankTAM2
    {
      get { return _dataMemoryBankTAM2; }
      set { Set(ref _dataMemoryBankTAM2, value); }
    }

    public bool MultipleTag
    {
      get { return _multipleTag; }
      set { Set(ref _multipleTag, value); }
    }

    public TagWithDataClass(CEPC epc, byte portAndProperty) : this(epc, portAndProperty, null)
    {
    }

    /// <summary>
    /// The two-argument constructor chains here with a null propertyAsString, and the handler is
    /// attached while Data is still empty.
    /// </summary>
    public TagWithDataClass(CEPC epc, byte portAndProperty, string propertyAsString) : base(epc, portAndProperty,
      (byte)0, null, null, 0, 0, 0, 0, propertyAsString, 0)
    {
      Data.CollectionChanged += OnDataOnCollectionChanged;
    }

    ~TagWithDataClass()
    {
      Data.CollectionChanged -= OnDataOnCollectionChanged;
    }

    private void OnDataOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
    {
      // Each value is written as at least four uppercase hex digits, and a null separator joins
      // them with nothing. Values 0x4142 and 0x0001 give "41420001" here and "4142 0001" on the
      // next line. Any change, including Clear, rebuilds all four strings from the whole
      // collection.
      DataAsString = string.Join(null, Data.Select(c => c.Data.ToString("X4")));
      DataAsFormattedString = string.Join(" ", Data.Select(c => c.Data.ToString("X4")));
      // On little-endian hardware BitConverter yields each value's bytes least significant first,
      // so reversing them puts the most significant byte first before UTF-8 decoding.
      DataAsUTF8 = Encoding.UTF8.GetString(Data.SelectMany(c => BitConverter.GetBytes(c.Data).Reverse()).ToArray());
      DataAsISO17367 = ConvertToISO17367Class.Convert(Data.Select(c => c.Data));
    }
  }
}
