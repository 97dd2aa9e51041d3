/*
 * Chooses which cell renders each placeholder in a list, based on the placeholder's Type. The five
 * types are short text, long text, checkbox, options and instructions. Each template is built once
 * in the constructor, and the same instance is handed back for every matching item.
 */
using System;
using Xamarin.Forms;

namespace Alrerel.Controls

{
    public class PlaceHolderDataTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate longTextTemplate;
        private readonly DataTemplate shortTextTemplate;
        private readonly DataTemplate checkboxTemplate;
        private readonly DataTemplate optionsTemplate;
        private readonly DataTemplate instructionsTemplate;

        /// <summary>
        /// Building a new template on every call would stop the list from recycling cells of the
        /// same kind.
        /// </summary>
        public PlaceHolderDataTemplateSelector()
        {
            // Retain instances!
            this.longTextTemplate = new DataTemplate(typeof(LongTextViewCell));
            this.shortTextTemplate = new DataTemplate(typeof(ShortTextViewCell));
            this.checkboxTemplate = new DataTemplate(typeof(CheckboxViewCell));
            this.optionsTemplate = new DataTemplate(typeof(OptionsViewCell));
            this.instructionsTemplate = new DataTemplate(typeof(InstructionsViewCell));

        }

        /// <summary>
        /// Items must be NotificationPlaceHolder, because any other object throws at the cast. The
        /// item's Type selects the template; an OPTIONS item, for example, gets the OptionsViewCell
        /// template.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            Models.NotificationPlaceHolder _item = (Models.NotificationPlaceHolder)item;

            switch (_item.Type)
            {
                case Models.PlaceHolderType.TEXT:
                    return this.shortTextTemplate;
                case Models.PlaceHolderType.INSTRUCTIONS:
                    return this.instructionsTemplate;
                case Models.PlaceHolderType.LONG_TEXT:
                    return this.longTextTemplate;
                case Models.PlaceHolderType.CHECKBOX:
                    return this.checkboxTemplate;
                case Models.PlaceHolderType.OPTIONS:
                    return this.optionsTemplate;
            }
            // Any Type not matched above falls back to the short text cell, the same one TEXT
            // gets.
            return this.shortTextTemplate;
        }
    }
}
