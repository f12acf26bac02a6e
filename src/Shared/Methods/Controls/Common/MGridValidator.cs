using Metis.Domain.Grid;
using Microsoft.AspNetCore.Components;

namespace SharedUI.Shared.Methods.Controls.Common;

/// <summary>
/// Handed by the grid editor to its cell editors: they report each changed or checked cell
/// through OnRowValidation, and the grid re-checks the row that owns it.
/// </summary>
public class MGridValidator
{
    public MGridValidator(EventCallback<CeldValue> onRowValidation)
    {
        OnRowValidation = onRowValidation;
    }

    public EventCallback<CeldValue> OnRowValidation { get; }
}
