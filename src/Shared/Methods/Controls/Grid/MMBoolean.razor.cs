/*
 * Renders a boolean grid cell as a checkbox that reads and writes its state through the shared
 * cell object. On initialization it loads the state from the stored value, or from the unsaved
 * edit first for recovered rows. It also takes the grid validator's row-validation callback when a
 * validator is supplied. Each change stores the new value as the cell's edit and marks the cell
 * dirty when it differs from the stored value. For required columns it revalidates the cell on
 * change and on blur.
 */
using System.Collections.Generic;
using System;
using SharedUI.Shared.Methods.Controls.Common;
using Microsoft.AspNetCore.Components;
using Metis.Domain.Grid;
using SharedUI.Localization;
using SharedUI.Shared.Methods.Controls.Common;
using SharedUI.Helpers;
using Microsoft.Extensions.Localization;

namespace SharedUI.Shared.Methods.Controls.Grid;

public partial class MMBoolean
{
    /// <summary>
    /// Built once at initialization, so later changes to DescribedBy do not reach the rendered
    /// attributes.
    /// </summary>
    private Dictionary<string, object> Atributos;

    [Parameter]
    public bool Valor { get; set; } = false;

    [Parameter]
    public string DescribedBy { get; set; }

    [Parameter]
    public string ControlId { get; set; }

    [Parameter]
    public bool ReadOnly { get; set; } = false;

    [Parameter]
    public CeldValue Celda { get; set; }

    [Parameter]
    public MetisColumn RowColumn { get; set; }

    [Parameter]
    public MGridValidator GridValidator { get; set; }

    [Parameter]
    public bool IsRecovered { get; set; }

    /// <summary>
    /// Not a parameter; without a GridValidator it stays at its default, so its InvokeAsync calls
    /// notify no one.
    /// </summary>
    EventCallback<CeldValue> OnBlurValidation{ get; set; }
    [Inject]
    IStringLocalizer<Resources> Localizer { get; set; } = null;
    [Inject]
    private MMAppState State { get; set; }

    protected override void OnInitialized()
    {
        Atributos = new Dictionary<string, object>() ;
        Atributos.Add("aria-labelledby", DescribedBy);

        if (IsRecovered)
        {
            // Recovered rows start from the unsaved edit, or from the stored value where the cell
            // was not edited; a null in both is treated as unchecked.
            Valor = Convert.ToBoolean(Celda.EditedValue ?? Celda.Value ?? false);
        }
        else
        {
            // A null stored value gives an unchecked box.
            Valor = Convert.ToBoolean(Celda.Value ?? false);
        }
        if(GridValidator is not null)
        {
            OnBlurValidation = GridValidator.OnRowValidation;
        }
    }

    private void ChangedValue(ChangeEventArgs valor)
    {
        Valor = Convert.ToBoolean(valor.Value);
        Celda.EditedValue = Valor;

        if(Celda.IsValueChanged<bool>()) {
            Celda.Dirty = true;
            OnBlurValidation.InvokeAsync(Celda);
        }

        if (RowColumn.Required)
            ValidaCelda();
    }

    private void OnBlur()
    {
        if (RowColumn.Required)
            ValidaCelda();
    }

    /// <summary>
    /// CSS class for the control: "e-error" while the cell is invalid, otherwise empty.
    /// </summary>
    private string csValidation = "";
    private void ValidaCelda()
    {
        // A cell not edited yet is checked by the stored value it shows.
        if (Convert.ToString(Celda.EditedValue ?? Celda.Value).Trim() == "")
        {
            Celda.Valid = false;
            Celda.ValidationMessage =$"{Localizer["Required Field"]}";
        }
        else
        {
            // A required boolean is valid only when checked: an EditedValue of false fails just
            // like an empty value.
            Celda.Valid = Convert.ToBoolean(Celda.EditedValue ?? Celda.Value);
            if (!Celda.Valid)
            {
                Celda.ValidationMessage = $"{Localizer["Required Field"]}";
            }
        }
        if (!Celda.Valid)
        {
            csValidation = "e-error";
        }
        else
        {
            csValidation = "";
            // A valid cell drops any earlier required-field message.
            Celda.ValidationMessage = null;
        }
        OnBlurValidation.InvokeAsync(Celda);
        // Re-renders so the new class and message show.
        StateHasChanged();
    }
}
