using Xamarin.Forms;

namespace Alrerel.Core.Behaviors
{
    public class EditorLengthValidatorBehavior : Behavior<Editor>
    {
        public static readonly BindableProperty RemainingCharactersProperty = BindableProperty.Create(nameof(RemainingCharacters), typeof(int), typeof(EditorLengthValidatorBehavior), 0);

        public int MaxLength { get; set; }

        public int RemainingCharacters
        {
            get => (int)GetValue(RemainingCharactersProperty);
            set => SetValue(RemainingCharactersProperty, value);
        }

        protected override void OnAttachedTo(Editor bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnTextChanged;
            Validate(bindable);
        }

        protected override void OnDetachingFrom(Editor bindable)
        {
            bindable.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(bindable);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            Validate((Editor)sender);
        }

        private void Validate(Editor editor)
        {
            if (editor.Text?.Length > MaxLength)
                editor.Text = editor.Text.Substring(0, MaxLength);
            RemainingCharacters = MaxLength - (editor.Text?.Length ?? 0);
        }
    }
}
