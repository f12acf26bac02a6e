/*
 * Wraps one input control for rendering. On initialization it subscribes to the shared app state's
 * change event so it re-renders, then sorts the control's hint into an inline or an expanded
 * title-and-body form; Dispose removes the subscription.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Metis.Domain.Common.Controls;
using SharedUI.Helpers;
using SharedUI.Localization;

namespace SharedUI.Shared.Methods.Controls;

public partial class MMControlContainer : IDisposable
{
    [Parameter]
    public bool IsLoading { get; set; } = false;
    
    [Inject]
    private MMAppState State { get; set; }
    
    [Inject]
    private IStringLocalizer<Resources> Localizer { get; set; }
    
    [Parameter]
    public InputControlBase InputControl { get; set; }
    
    [Parameter]
    public RenderFragment MethodControl { get; set; }

    /// <summary>
    /// These hint fields are filled once by ValidaHints during initialization; a later change to
    /// InputControl does not refresh them.
    /// </summary>
    private MarkupString? hintText = null;
    private bool hasHintText = false;

    private bool hasHintExpanded = false;
    private string hintExpandedTitle = "";
    private MarkupString? hintExpandedBody = null;

    protected override void OnInitialized()
    {
        State.ChangeState += StateHasChanged;
        ValidaHints();

    }

    public void Dispose()
    {
        State.ChangeState -= StateHasChanged;
    }

    private void ValidaHints()
    {
        if (InputControl?.HintDescription != null)
        {
            switch (InputControl?.HintType)
            {
                // Only the exact HintType "expanded" takes the title-and-body form; any other
                // value, null included, falls to the inline hint, and only that path sets
                // InputControl.HasHintText.
                case "expanded":
                    hintExpandedTitle = InputControl.HintTitle;
                    hintExpandedBody = (MarkupString)InputControl.HintDescription;
                    hasHintExpanded = true;
                    break;
                default:
                    hintText = (MarkupString)InputControl.HintDescription;
                    hasHintText = true;
                    InputControl.HasHintText = true;
                    break;
            }
        }
    }

    private bool IsHidden()
    {
        // Lowercasing lets "Hidden" or "HIDDEN" match; a null InputControl yields null, which is
        // not "hidden", so the control counts as visible.
        return InputControl?.Type.ToLower() == "hidden";
    }
}
