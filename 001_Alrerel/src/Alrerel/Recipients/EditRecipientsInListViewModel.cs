/*
 * Holds the recipient set and type edited by the add-recipients screen, with a Save command whose
 * action is empty.
 */
using Alrerel.Models;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Reactive;

namespace Alrerel.Recipients
{
    public class EditRecipientsInListViewModel : ReactiveObject
    {
        public HashSet<Recipient> List { get; set; }
        public RecipientType Type { get; set; }

        [Reactive]
        public ReactiveCommand<Unit, Unit> Save { get; private set; }

        public EditRecipientsInListViewModel()
        {
            Save = ReactiveCommand.Create(() => { });
        }
    }
}
