using Xamarin.Forms;

namespace Alrerel.Core.Behaviors
{
    public class EntryLengthValidatorBehavior : Behavior<Entry>
    {
        public static readonly BindableProperty RemainingCharactersProperty = BindableProperty.Create(nameof(RemainingCharacters), typeof(int), typeof(EntryLengthValidatorBehavior), 0);

        public int MaxLength { get; set; }

        public int RemainingCharacters
        {
            get => (int)GetValue(RemainingCharactersProperty);
            set => SetValue(RemainingCharactersProperty, value);
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnTextChanged;
            Validate(bindable);
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(bindable);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            Validate((Entry)sender);
        }

        private void Validate(Entry entry)
        {
            if (entry.Text?.Length > MaxLength)
                entry.Text = entry.Text.Substring(0, MaxLength);
            RemainingCharacters = MaxLength - (entry.Text?.Length ?? 0);
        }
    }
}
