/*
 * Builds a list row that binds a styled title to Name and wrapping text to DefaultValue of the
 * row's binding context.
 */
using Xamarin.Forms;

namespace Alrerel.Controls
{
    public class InstructionsViewCell : ViewCell
    {
        public InstructionsViewCell()
        {
            var title = new Label();
            title.SetBinding(Label.TextProperty, "Name");
            // Dynamic resources let a style swapped at runtime restyle rows already shown.
            title.SetDynamicResource(VisualElement.StyleProperty, "FormsPrimary");
            var instructions = new Label { LineBreakMode = LineBreakMode.WordWrap };
            instructions.SetBinding(Label.TextProperty, "DefaultValue");
            instructions.SetDynamicResource(VisualElement.StyleProperty, "MediumText");
            View = new StackLayout { Padding = new Thickness(0, 15, 0, 0), Children = { title, instructions } };
        }
    }
}
