/*
 * Caps the text of an attached input view at MaxLength and publishes how many characters remain.
 * It validates once on attach and again on every text change, and removes its handler on detach.
 * MaxLength should be set before attaching: at 0, any non-empty text is cleared.
 */
using Xamarin.Forms;

namespace Alrerel.Core.Behaviors
{
    public abstract class LengthValidatorBehavior<T> : Behavior<T>
        where T : InputView
    {
        /// <summary>
        /// Bindable, so a view can bind a counter label to it.
        /// </summary>
        public static readonly BindableProperty RemainingCharactersProperty = BindableProperty.Create(nameof(RemainingCharacters), typeof(int), typeof(LengthValidatorBehavior<T>), 0);

        public int MaxLength { get; set; }

        public int RemainingCharacters
        {
            get => (int)GetValue(RemainingCharactersProperty);
            set => SetValue(RemainingCharactersProperty, value);
        }

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnTextChanged;
            Validate(bindable);
        }

        protected override void OnDetachingFrom(T bindable)
        {
            bindable.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(bindable);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            Validate((T)sender);
        }

        private void Validate(T input)
        {
            if (input.Text?.Length > MaxLength)
                input.Text = input.Text.Substring(0, MaxLength);
            // Null text counts as empty, so a cleared input shows the full MaxLength remaining.
            RemainingCharacters = MaxLength - (input.Text?.Length ?? 0);
        }
    }
}
