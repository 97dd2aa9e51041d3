using Alrerel.Droid.Renderers;
using Alrerel.UI.Controls;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(CustomEntry), typeof(CustomEntryRenderer))]
[assembly: ExportRenderer(typeof(CustomPicker), typeof(CustomPickerRenderer))]
[assembly: ExportRenderer(typeof(CustomSwitch), typeof(CustomSwitchRenderer))]
[assembly: ExportRenderer(typeof(RoundedBoxView), typeof(RoundedBoxViewRenderer))]
[assembly: ExportRenderer(typeof(RoundedContentView), typeof(RoundedContentViewRenderer))]
[assembly: ExportRenderer(typeof(RoundedLabel), typeof(RoundedLabelRenderer))]
[assembly: ExportRenderer(typeof(Seekbar), typeof(SeekbarRenderer))]
[assembly: ExportRenderer(typeof(SearchBar), typeof(CustomSearchBarRenderer))]
[assembly: ExportRenderer(typeof(NavigationPage), typeof(CustomNavigationPageRenderer))]
[assembly: ExportRenderer(typeof(Page), typeof(CustomPageRenderer))]
