using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.AspNetCore.Components.WebAssembly.Http;
using Microsoft.JSInterop;
using System.Linq.Expressions;
using System.Net.NetworkInformation;
using System.Web;
using Newtonsoft.Json;
using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using System.Net.Mail;
using Blazored.LocalStorage;
using SharedUI;
using Blazored.Toast;

namespace SharedUI
{
    /// <summary>
    /// Names the SharedUI assembly for the client's router (App.razor); the using directives
    /// above apply to this file only.
    /// </summary>
    public class _Imports : ComponentBase
    {
        /// <summary>
        /// Renders nothing by design; the class exists only to carry the imports, so adding markup
        /// here would show up wherever it is used.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
        }
    }
}
