// Stand-in for Blazor.AdminLte's NavBarLeftInjectableMenu: the content a page injects into the left of the top bar.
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
