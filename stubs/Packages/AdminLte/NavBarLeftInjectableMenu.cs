// Stand-in for Blazor.AdminLte's NavBarLeftInjectableMenu: content a page puts into the left part of the top bar.
using Microsoft.AspNetCore.Components;

namespace Blazor.AdminLte;

public class NavBarLeftInjectableMenu
{
    public RenderFragment? Content { get; private set; }

    public event Action? OnChange;

    public void SetContent(RenderFragment? content)
    {
        Content = content;
        OnChange?.Invoke();
    }
}
