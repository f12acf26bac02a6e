
/*
 * Plain settable properties that identify a method control: context identity and XPath, key,
 * alias, and the node and method ids.
 */
namespace SharedUI.Shared.Methods.Controls.Common.MethodControl
{

    public class ControlMethod
    {
        public string ContextIdentity { get; set; }

        public string ContextXPath { get; set; }

        public string Key { get; set; }

        public string Alias { get; set; }

        public int NodeOid { get; set; }

        public int MethodOid { get; set; }
    }
}
