/*
 * Holds the settings a dialog is built with: the text it shows and whether cancelling is offered,
 * both unset unless given.
 */
using Renrozo.Resources;
using System.Net.Http;

namespace Legacy.Dialogs
{
    public class DialogOptions
    {
        public string InnerText { get; set; }
        public bool EnableCancel { get; set; }

        public DialogOptions(string innerText = null, bool enableCancel = false)
        {
            InnerText = innerText;
            EnableCancel = enableCancel;
        }
    }
}
