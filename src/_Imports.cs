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
using System.Net.Http.Json;
using System.Net.Http;
using System.Linq.Expressions;
using System.Net.NetworkInformation;
using System.Web;
using Newtonsoft.Json;
using System.Security.Claims;
using System.Text.Json;
using WebUI.Shared;
using Microsoft.AspNetCore.Components;
using SharedLibrary;
using System.Net.Mail;
using Brabenia.WebUI.Shared;
using Brabenia.WebUI.Shared.ObjectData;
using Brabenia.WebUI.Shared.ObjectHierarchy;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.AspNetCore.Components.WebAssembly.Http;
using Microsoft.JSInterop;
using SharedUI;
using SharedUI.Shared;
using Brabenia.Domain.Entities;
using Brabenia.WebUI.Shared;
using Brabenia.WebUI.Shared.Environment;
using Brabenia.WebUI.Shared.ObjectData;
using Brabenia.Domain.Common.Definitions;
using Brabenia.WebUI.Shared.Common;
using Brabenia.WebUI.Shared.ObjectHierarchy;
using Brabenia.WebUI.Shared.Menu;
using Brabenia.WebUI.Shared.Userprofile;
using AdminLTE;
using Blazored.Toast;
using Blazored.LocalStorage;
using Brabenia.WebUI.Shared.Common;
using Brabenia.Domain.Extended.Entities;
using Brabenia.WebUI.Shared.Method;
using Brabenia.WebUI.Shared.Authorization;
using Brabenia.Domain;
using Brabenia.Domain.Users.Entities;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.BarcodeGenerator;
using Syncfusion.Blazor.Maps;

namespace SharedUI
{
    /// <summary>
    /// Shared base for the component files in this folder; the using directives above apply to
    /// every file in the SharedUI namespace that needs them, so removing one can break pages
    /// elsewhere.
    /// </summary>
    public class _Imports : ComponentBase
    {
        /// <summary>
        /// Renders nothing by design; the class exists only to carry the imports, so adding markup
        /// here would show up wherever it is used.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
        }
    }
}
