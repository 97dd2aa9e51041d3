/*
 * Recipient models for choosing notification targets: a recipient whose Selected raises
 * PropertyChanged, its user-or-group type, a lookup record, a label helper and the search field
 * choice.
 */
namespace Alrerel.Models
{
    public class Recipient : BaseModel
    {
        private bool _selected;

        public string Id { get; set; }
        public string Name { get; set; }
        public RecipientType Type { get; set; }

        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }
    }

    // XAML DataTriggers compare Type with "1" (User).
    public enum RecipientType
    {
        User = 1,
        GroupNormal = 2
    }

    public class RecipientInfo
    {
        public string EmployeeId { get; set; }
        public string UserName { get; set; }
        public string Division { get; set; }
    }

    public class RecipientHelper
    {
        /// <summary>
        /// Every type other than User, including numbers no member names, is labelled "Group".
        /// </summary>
        public string HumanizeRecipientType(RecipientType type)
        {
            return type == RecipientType.User ? "Individual" : "Group";
        }
    }

    // Sent as searchByTextId; XAML DataTriggers compare it with "1" and "2".
    public enum SearchField
    {
        RecipientName = 1,
        Group = 2
    }

    public class AdditionalRecipientSearchModel
    {
    }
}
