/*
 * Shows validation errors that come from outside the form's own validators, such as a server
 * response, by writing them into a message store attached to the cascaded EditContext.
 * OnInitialized creates the store and subscribes it, so a full validation request clears all
 * stored messages and editing a field clears only that field's messages. DisplayErrors and
 * ClearErrors both notify the context afterward so bound summaries re-render.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using SharedUI;
using Blazor.AdminLte;
using Metis.WebUI.Shared.Authorization;

namespace SharedUI.Shared
{
    public class CustomValidation : ComponentBase
    {
        private ValidationMessageStore _messageStore;

        [CascadingParameter]
        private EditContext CurrentEditContext { get; set; } = null;

        protected override void OnInitialized()
        {
            if (CurrentEditContext == null)
            {
                throw new InvalidOperationException(
                    $"{nameof(CustomValidation)} requires a cascading " +
                    $"parameter of type {nameof(EditContext)}. " +
                    $"For example, you can use {nameof(CustomValidation)} " +
                    $"inside an {nameof(EditForm)}.");
            }

            _messageStore = new ValidationMessageStore(CurrentEditContext);

            CurrentEditContext.OnValidationRequested +=
                (s, e) => _messageStore.Clear();
            CurrentEditContext.OnFieldChanged +=
                (s, e) => _messageStore.Clear(e.FieldIdentifier);
        }

        public void DisplayErrors(IDictionary<string, string[]> errors)
        {
            foreach (var err in errors)
            {
                // Each key becomes a FieldIdentifier on the current model, so keys must match the
                // model's property names for messages to sit next to the right input.
                _messageStore.Add(CurrentEditContext.Field(err.Key), err.Value);
            }

            CurrentEditContext.NotifyValidationStateChanged();
        }

        public void ClearErrors()
        {
            _messageStore.Clear();
            CurrentEditContext.NotifyValidationStateChanged();
        }
    }
}
