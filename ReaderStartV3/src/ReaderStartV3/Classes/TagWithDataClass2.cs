/*
 * Adds a second data collection, a bindable image and a completion flag to the tag-with-data
 * model, and sets the inherited PC_T from its constructor.
 */
using System.Windows.Media.Imaging;
using Caliburn.Micro;
using RRU4DotNet;

namespace ReaderStartV3.Classes
{
  public class TagWithDataClass2 : TagWithDataClass
  {
    private BitmapImage _image;

    /// <summary>
    /// This is a plain field, so changing it raises no change notification.
    /// </summary>
    public bool ReadUSRAsJPGDone;

    public BindableCollection<TagDataClass2> Data2 { get; } = new BindableCollection<TagDataClass2>();

    public TagWithDataClass2(CEPC epc, byte portAndProperty, string propertyAsString, bool pc_T) : base(epc,
      portAndProperty, propertyAsString)
    {
      PC_T = pc_T;
    }

    public BitmapImage Image
    {
      get { return _image; }
      set { Set(ref _image, value); }
    }
  }
}
