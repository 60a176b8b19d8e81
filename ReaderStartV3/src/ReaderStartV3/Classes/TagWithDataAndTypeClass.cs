/*
 * Extends the tag-with-data model with manufacturer text, type text and a selection flag. From
 * that text it derives two opposite visibilities, so a view shows either the manufacturer and type
 * or the button bound to ButtonGetManufacturerTypeVisibility.
 */
using System.Windows;
using RRU4DotNet;

namespace ReaderStartV3.Classes
{
  public class TagWithDataAndTypeClass : TagWithDataClass
  {
    private string _tagManufacturer;
    private string _tagType;
    private bool _isSelected;

    public TagWithDataAndTypeClass(CEPC epc, byte portAndProperty) : base(epc, portAndProperty)
    {
    }

    public string TagManufacturer
    {
      get { return _tagManufacturer; }
      set
      {
        Set(ref _tagManufacturer, value);
        // Both visibilities are computed from the two strings, so each setter must raise their
        // notifications itself; these lines run even when Set finds the value unchanged.
        NotifyOfPropertyChange(() => ButtonGetManufacturerTypeVisibility);
        NotifyOfPropertyChange(() => ManufacturerTypeVisibility);
      }
    }

    public string TagType
    {
      get { return _tagType; }
      set
      {
        Set(ref _tagType, value);
        NotifyOfPropertyChange(() => ButtonGetManufacturerTypeVisibility);
        NotifyOfPropertyChange(() => ManufacturerTypeVisibility);
      }
    }

    public bool IsSelected
    {
      get { return _isSelected; }
      set { Set(ref _isSelected, value); }
    }

    public Visibility ManufacturerTypeVisibility
    {
      get
      {
        // Collapsed only when both strings are null, empty or whitespace; a TagType of "Monza 4E"
        // with no manufacturer is enough to make it Visible.
        if (string.IsNullOrWhiteSpace(_tagManufacturer) && string.IsNullOrWhiteSpace(_tagType))
        {
          return Visibility.Collapsed;
        }

        return Visibility.Visible;
      }
    }

    public Visibility ButtonGetManufacturerTypeVisibility
    {
      get
      {
        // Exact inverse of ManufacturerTypeVisibility, so exactly one of the two is Visible at any
        // time.
        if (string.IsNullOrWhiteSpace(_tagManufacturer) && string.IsNullOrWhiteSpace(_tagType))
        {
          return Visibility.Visible;
        }

        return Visibility.Collapsed;
      }
    }
  }
}
